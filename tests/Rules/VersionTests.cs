using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The version the title scene's ScenePreparator sets up from the shipped version data: the key of
// the running edition, and whether it lies in a beta range (a save made with it is marked beta).
[Collection("Title")]
public class VersionTests
{
	static Version Prepare(Version.VersionID edition, string versionNumber, string dataJson)
	{
		Engine.Reset();
		var go = new GameObject("ScenePreparator");
		go.SetActive(false);
		ScenePreparator preparator = go.AddComponent<ScenePreparator>();
		SceneData.Set(preparator, "_dataFile", new TextAsset(dataJson));
		SceneData.Set(preparator, "_currentVersionID", edition);
		SceneData.Set(preparator, "_versionKeys", new[]
		{
			new ScenePreparator.VersionKey { VersionID = Version.VersionID.Steam, NameOfKey = "steam_" },
			new ScenePreparator.VersionKey { VersionID = Version.VersionID.SteamDemo, NameOfKey = "demo_" },
		});
		SceneData.Set(preparator, "_versionNumber", versionNumber);
		go.SetActive(true);
		return Version.Instance;
	}

	static string Ranges(string ranges)
	{
		string json = "";
		foreach (string range in ranges.Split(' '))
		{
			string[] ends = range.Split('-');
			json += (json.Length > 0 ? "," : "") + "{\"FromKey\":\"" + ends[0] + "\",\"ToKey\":\"" + ends[1] + "\"}";
		}
		return "{\"EnableDevConsole\":false,\"BetaVersions\":[" + json + "]}";
	}

	// Every field of the version lies within its range's bounds, the bounds included; any one of
	// the ranges will do.
	[Theory]
	[InlineData("1.5.0-1.6.0 1.4.0-1.4.9", true)]
	[InlineData("1.4.2-1.4.2", true)]
	[InlineData("1.3.0-1.4.1 1.4.3-1.5.0", false)]
	public void AVersionIsBetaWithinAnyOfTheRanges(string ranges, bool beta)
	{
		Assert.Equal(beta, Prepare(Version.VersionID.Steam, "1.4.2", Ranges(ranges)).CheckCurrentWithBetaVersion());
	}

	// The demo takes its own key; with the developer console the key gets a mark, which the beta
	// check reads past.
	[Fact]
	public void TheDemoKeyWithTheConsoleMarkStaysInItsBetaRange()
	{
		Version version = Prepare(Version.VersionID.SteamDemo, "1.4.2",
			"{\"EnableDevConsole\":true,\"BetaVersions\":[{\"FromKey\":\"1.4.2\",\"ToKey\":\"1.4.2\"}]}");

		Assert.True(version.IsDemo());
		Assert.Equal("demo_1.4.2b", version.CurrentAsString);
		Assert.True(version.CheckCurrentWithBetaVersion());
	}
}
