using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class UtilsSaveStringTests
{
	// The achievement counters are saved as '|'-joined numbers with a trailing '|', and a loaded
	// counter reads each back by its index through Utils.CheckParamWithIndex.
	[Fact]
	public void AchievementCountersComeBackFromTheirSaveString()
	{
		Engine.Reset();
		AchievementCounter written = new GameObject("AchievementCounter").AddComponent<AchievementCounter>();
		written.AddAlcoholProducedInOneDay();
		written.AddJoker();
		written.AddJoker();
		written.AddAppleProducedInYear(7);
		written.AddStolenObject();
		written.AddFishGatheredByBombs(4);
		string save = written.SaveInformation();

		AchievementCounter read = new GameObject("AchievementCounter").AddComponent<AchievementCounter>();
		read.LoadInformation(save);

		Assert.Equal("1|2|7|1|4|0|", save);
		Assert.Equal(save, read.SaveInformation());
	}
}
