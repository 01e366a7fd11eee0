using System;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The achievement counters as a save holds them: '|'-joined, read back field by field.
[Collection("Title")]
public class SaveStringTests
{
	static AchievementCounter Counter()
	{
		return new GameObject("AchievementCounter").AddComponent<AchievementCounter>();
	}

	// A save from an older version lacks the later fields, and a field may not read as a number:
	// those counters keep what they held.
	[Fact]
	public void MissingOrUnreadableFieldsKeepTheirCounts()
	{
		Engine.Reset();
		AchievementCounter counter = Counter();
		counter.LoadInformation("3|4|5|6|7|8|");

		counter.LoadInformation("9|x");

		Assert.Equal("9|4|5|6|7|8|", counter.SaveInformation());
	}

	// A save written where the decimal mark is ',' loads where it is '.', and the other way round.
	[Fact]
	public void AwakeTimeSurvivesAMoveBetweenDecimalMarks()
	{
		Engine.Reset();
		string saved;
		using (Player.Culture("de-DE"))
		{
			AchievementCounter german = Counter();
			german.LoadInformation("0|0|0|0|0|1.5|");
			saved = german.SaveInformation();
		}
		Assert.Equal("0|0|0|0|0|1,5|", saved);

		using (Player.Culture("en-US"))
		{
			AchievementCounter english = Counter();
			english.LoadInformation(saved);
			Assert.Equal("0|0|0|0|0|1.5|", english.SaveInformation());
		}
	}
}
