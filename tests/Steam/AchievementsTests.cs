using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[Collection("Steam")]
public class AchievementsTests
{
	// An achievement reaches the store once a session: after the cheats reset it, the same session does not send it again.
	[Fact]
	public void UnlocksAnAchievementOncePerSession()
	{
		SteamScene.Open(withCloud: false);
		AchievementsManager manager = new GameObject("AchievementsManager").AddComponent<AchievementsManager>();
		Engine.Frame();

		manager.UnlockAchievement(AchievementNames.Saint);
		SteamUserStats.GetAchievement(AchievementNames.Saint, out bool unlocked);
		Assert.True(unlocked);
		Assert.True(manager.CheckAchievementLocal(AchievementNames.Saint));

		manager.ResetAllAchievements();
		manager.UnlockAchievement(AchievementNames.Saint);
		SteamUserStats.GetAchievement(AchievementNames.Saint, out unlocked);
		Assert.False(unlocked);
	}
}
