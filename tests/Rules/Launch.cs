using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

// Starts the program as a player would: the title scene of a first run (its own data folder, so no
// saves, settings or cloud files of another test), or of a later run on the same machine.
static class Launch
{
	public const string Menu = "Preloader/Canvas/MainMenu/";
	public const string SaveList = Menu + "LoadGame/List/Viewport/Content";

	// The data folders of this test run, under one folder that goes when the run ends.
	static readonly string ms_sRunFolder = Path.Combine(Path.GetTempPath(), "rules-tests-" + Guid.NewGuid().ToString("N"));

	static Launch()
	{
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (Directory.Exists(ms_sRunFolder)) Directory.Delete(ms_sRunFolder, true); };
	}

	public static void FirstRun()
	{
		Engine.Reset();
		Environment.SetEnvironmentVariable(Application.DataFolderVariable, Path.Combine(ms_sRunFolder, Guid.NewGuid().ToString("N")));
		SaveSystemGame.Clear();
		NextRun();
	}

	// A new start of the program: the statics the engine would load afresh.
	public static void NextRun()
	{
		Engine.Reset();
		// The game's singletons of the last run are gone with its objects.
		foreach (Type type in typeof(Settings).Assembly.GetTypes())
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!type.ContainsGenericParameters && !field.IsInitOnly && typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
					field.SetValue(null, null);
		Settings.Instance = null;
		GameManager.ms_iMode = GameManager.Mode.Default;
		GameManager.ms_sSelectedSavefileName = "";
		CustomModeManager.CustomModeActivated = false;
		QuitManager.SetIsApplicationQuitting = false;
	}

	public static void ToMenu()
	{
		TitleScene.Load();
		Engine.Run(120);
	}

	// A save as the game writes it; its constructor gathers the game scene, which the title scene lacks.
	public static void WriteSave(string name, bool autoSave = false)
	{
		var save = (SaveFileIO)RuntimeHelpers.GetUninitializedObject(typeof(SaveFileIO));
		save.Date = new[] { 1880, 5, 1, 8, 30 };
		save.AutoSave = autoSave;
		SaveSystemGame.Save(save, name);
	}

	// Runs the rest of a test under a culture, as on a player's machine set to it.
	public static IDisposable Culture(string name)
	{
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo(name);
		return new Restore(() => CultureInfo.CurrentCulture = before);
	}

	sealed class Restore : IDisposable
	{
		readonly Action m_Undo;
		public Restore(Action undo) { m_Undo = undo; }
		public void Dispose() { m_Undo(); }
	}
}
