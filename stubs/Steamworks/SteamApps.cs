// Stand-in for the Steamworks.NET package: SteamApps, DLC ownership (nothing is owned unless a test says so).
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamApps
	{
		static readonly HashSet<AppId_t> s_ownedByTest = new HashSet<AppId_t>();

		public static bool BIsDlcInstalled(AppId_t appID)
		{
			SteamAPI.TestIfAvailable();
			return s_ownedByTest.Contains(appID);
		}

		/// <summary>For tests only: marks a DLC as owned or not owned.</summary>
		public static void SetDlcOwnedForTests(AppId_t appID, bool owned)
		{
			if (owned)
				s_ownedByTest.Add(appID);
			else
				s_ownedByTest.Remove(appID);
		}
	}
}
