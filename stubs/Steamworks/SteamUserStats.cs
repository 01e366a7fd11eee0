// Stand-in for the Steamworks.NET package: SteamUserStats, achievements kept in memory for the session.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		static readonly HashSet<string> s_achieved = new HashSet<string>();

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			SteamAPI.TestIfAvailable();
			pbAchieved = s_achieved.Contains(pchName);
			return !string.IsNullOrEmpty(pchName);
		}

		public static bool SetAchievement(string pchName)
		{
			SteamAPI.TestIfAvailable();
			if (string.IsNullOrEmpty(pchName))
				return false;
			s_achieved.Add(pchName);
			return true;
		}

		// Nothing to upload: what is set is already kept.
		public static bool StoreStats()
		{
			SteamAPI.TestIfAvailable();
			return true;
		}

		// bAchievementsToo clears the achievements as well; the stand-in keeps no other stats.
		public static bool ResetAllStats(bool bAchievementsToo)
		{
			SteamAPI.TestIfAvailable();
			if (bAchievementsToo)
				s_achieved.Clear();
			return true;
		}
	}
}
