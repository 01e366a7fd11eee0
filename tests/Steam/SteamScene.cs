using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

// Starts play as the engine does and creates the Steam objects of the title scene.
static class SteamScene
{
	// A fresh data folder, so the cloud folder under persistentDataPath starts empty.
	public static void UseNewDataFolder()
	{
		Environment.SetEnvironmentVariable(Application.DataFolderVariable, Path.Combine(Path.GetTempPath(), "steam-tests-" + Guid.NewGuid().ToString("N")));
	}

	// Ends the last session, runs the game's [RuntimeInitializeOnLoadMethod] methods as entering play does, and wakes the scene's Steam objects.
	public static void Open(bool withCloud)
	{
		Engine.Reset();
		Engine.RunInitializeOnLoadMethods(typeof(SteamManager).Assembly, false);
		Engine.RunInitializeOnLoadMethods(typeof(SteamManager).Assembly, true);

		var preparator = new GameObject("ScenePreparator");
		preparator.SetActive(false);
		ScenePreparator data = preparator.AddComponent<ScenePreparator>();
		SceneData.Set(data, "_dataFile", new TextAsset("{\"EnableAchievements\": true}"));
		SceneData.Set(data, "_versionKeys", new ScenePreparator.VersionKey[0]);
		preparator.SetActive(true);

		new GameObject("SteamManager").AddComponent<SteamManager>();
		if (withCloud)
			new GameObject("SteamCloud").AddComponent<SteamCloud>();
	}
}
