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

		var go = new GameObject("ScenePreparator");
		go.SetActive(false);
		ScenePreparator preparator = go.AddComponent<ScenePreparator>();
		SceneData.Set(preparator, "_dataFile", new TextAsset("{\"EnableAchievements\": true}"));
		SceneData.Set(preparator, "_versionKeys", new ScenePreparator.VersionKey[0]);
		go.SetActive(true);

		new GameObject("SteamManager").AddComponent<SteamManager>();
		if (withCloud)
			new GameObject("SteamCloud").AddComponent<SteamCloud>();
	}
}
