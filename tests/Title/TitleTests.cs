using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Michsky.UI.Dark;
using Xunit;

// The title scene's jobs, driven as a user would: the scene the host builds, clicks and frames.
[Collection("Title")]
public class TitleTests : IDisposable
{
	const string Menu = "Preloader/Canvas/MainMenu/";
	const string Settings = Menu + "Settings/";
	const string SaveName = "01_05_2024_08_30_00.save";

	static TitleTests()
	{
		// Runs once, before the first test, so every save and stored setting of these tests lands
		// under a fresh temp directory for this run.
		Environment.SetEnvironmentVariable("GAME_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "title-tests-" + Guid.NewGuid().ToString("N")));
	}

	public TitleTests()
	{
		// Engine and statics are reset first; then the save folder is deleted recursively if
		// present and PlayerPrefs cleared, so each test starts with no saves and default settings.
		FreshStart();
		if (Directory.Exists(SaveSystemGame.Path))
			Directory.Delete(SaveSystemGame.Path, true);
		PlayerPrefs.DeleteAll();
	}

	// No script may have thrown on the way.
	public void Dispose()
	{
		Assert.Empty(Engine.Exceptions);
	}

	// What a new run of the program starts with.
	static void FreshStart()
	{
		Engine.Reset();
		// Qualified with global:: because inside this class the constant Settings would hide the
		// Settings type.
		global::Settings.Instance = null;
		// These statics are the ones a click on NewGame, Continue or a save row sets; the continue
		// and settings tests call this mid-test so their second start begins as a new run.
		GameManager.ms_iMode = GameManager.Mode.Default;
		GameManager.ms_sSelectedSavefileName = "";
		CustomModeManager.CustomModeActivated = false;
	}

	static void StartToMenu()
	{
		TitleScene.Load();
		// 120 frames covers the fade-in: after 5 frames the fade screen is still over half opaque,
		// after 120 it is clear and Home is active.
		Engine.Run(120);
	}

	static GameObject Find(string path) => TitleScene.Find(path);

	// A save as the game writes it; its constructor gathers the game scene, which a load skips too.
	static void WriteSave()
	{
		var save = (SaveFileIO)RuntimeHelpers.GetUninitializedObject(typeof(SaveFileIO));
		save.Date = new[] { 1880, 5, 1, 8, 30 };
		// 7380 seconds is 2 × 3600 + 180, which the LoadGame stats show as "2 h 3 m"; the money
		// 250 and age 31 are checked there too.
		save.InGameTime = 7380;
		save.EQAmountOfMoney = 250;
		save.Age = 31;
		// Stored under SaveName, which the LoadGame list uses as the row's object name.
		SaveSystemGame.Save(save, SaveName);
	}

	[Fact]
	public void TitleFadesInAndOpensTheMainMenu()
	{
		TitleScene.Load();
		Engine.Run(5);
		Assert.True(Find("Preloader/Canvas/FadeScreen").GetComponent<Image>().color.a > 0.5f);

		Engine.Run(115);

		Assert.Equal(0f, Find("Preloader/Canvas/FadeScreen").GetComponent<Image>().color.a);
		Assert.True(Find(Menu + "Home").activeInHierarchy);
		Assert.Equal("v1.0.0", Find(Menu + "Home/Version").GetComponent<Text>().text);
		Assert.StartsWith("Save your game", Find(Menu + "TipsAndTricks/Bkg/Text").GetComponent<Text>().text);
		Assert.False(Find("Preloader/Canvas/Loading").activeSelf);
	}

	[Fact]
	public void NewGameSetsTheModeAndLoadsTheGameScene()
	{
		StartToMenu();
		Commands.Click(Menu + "Home/NewGame");
		var menu = Find(Menu).GetComponent<GUIMainMenu>();
		Assert.Equal(TitleScene.NewGamePanel, menu.currentPanelIndex);
		Assert.True(Find(Menu + "NewGameSetup/Introduction").GetComponent<SwitchManager>().isOn);
		Assert.False(Find(Menu + "NewGameSetup/OldAgeRow").activeSelf);
		Assert.True(Find(Menu + "NewGameSetup/OwnRulesRow").activeSelf);

		Commands.Click(Menu + "NewGameSetup/Introduction");
		Commands.Click(Menu + "NewGameSetup/OwnRulesRow/CustomMode");
		Commands.Click(Menu + "NewGameSetup/Start");

		Assert.True(Find("Preloader/Canvas/Loading").activeSelf);
		Assert.Equal(GameManager.Mode.AutostartNewGame, GameManager.ms_iMode);
		// The -1 fallback tells an unset key apart from the 0 that starting a new game stores.
		Assert.Equal(0, PlayerPrefs.GetInt("Checkpoint", -1));
		Assert.True(CustomModeManager.CustomModeActivated);
		Engine.Run(120);
		Assert.Equal(TitleScene.GameSceneName, SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ContinueAndLoadAreShownOnlyWithASave()
	{
		StartToMenu();
		Assert.False(Find(Menu + "Home/Continue").activeSelf);
		Assert.False(Find(Menu + "Home/LoadGame").activeSelf);

		FreshStart();
		TitleScene.Load();
		Engine.Frame();
		WriteSave();
		Engine.Run(120);
		Assert.True(Find(Menu + "Home/Continue").activeSelf);
		Assert.True(Find(Menu + "Home/LoadGame").activeSelf);

		Commands.Click(Menu + "Home/Continue");
		Assert.Equal(GameManager.Mode.AutostartContinueFromSavegame, GameManager.ms_iMode);
		Engine.Run(120);
		Assert.Equal(TitleScene.GameSceneName, SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void LoadGameListsTheSaveWithItsStatsAndLoadsIt()
	{
		TitleScene.Load();
		Engine.Frame();
		WriteSave();
		Engine.Run(120);

		Commands.Click(Menu + "Home/LoadGame");
		// Each save is a child of Content named by its file name.
		string row = Menu + "LoadGame/List/Viewport/Content/" + SaveName;
		Commands.Hover(row);
		string stats = Find(Menu + "LoadGame/StatsValues").GetComponent<TMPro.TextMeshProUGUI>().text;
		Assert.Contains("2 h 3 m", stats);
		Assert.Contains("250", stats);
		Assert.Contains("31", stats);

		Commands.Click(row);
		Assert.Equal(SaveName, GameManager.ms_sSelectedSavefileName);
		Assert.Equal(GameManager.Mode.AutostartFromSelectedSavegame, GameManager.ms_iMode);
		Engine.Run(120);
		Assert.Equal(TitleScene.GameSceneName, SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void HoldingTheRingDeletesTheSave()
	{
		TitleScene.Load();
		Engine.Frame();
		WriteSave();
		Engine.Run(120);

		Commands.Click(Menu + "Home/LoadGame");
		// After 60 held frames the file is gone, the list is empty and Continue is hidden, as no
		// save remains.
		Commands.Hold(Menu + "LoadGame/List/Viewport/Content/" + SaveName + "/DeleteRing", 60);

		Assert.False(File.Exists(Path.Combine(SaveSystemGame.Path, SaveName)));
		Assert.Equal(0, Find(Menu + "LoadGame/List/Viewport/Content").transform.childCount);
		Assert.False(Find(Menu + "Home/Continue").activeSelf);
	}

	[Fact]
	public void SettingsAreStoredOnCloseAndReadAtTheNextStart()
	{
		StartToMenu();
		Commands.Click(Menu + "Home/Settings");
		Commands.SetSlider(Settings + "Visuals/Brightness", 70);
		Commands.Click(Settings + "Visuals/Quality");
		Commands.Click(Settings + "Visuals/Quality/Items/Very low");
		Commands.Click(Settings + "Tabs/Audio");
		Commands.SetSlider(Settings + "Audio/MasterVolume", 40);
		Commands.Click(Settings + "Tabs/Game");
		Commands.Click(Settings + "Game/AutoSave");
		Commands.Click(Settings + "Tabs/Controls");
		Commands.SetSlider(Settings + "Controls/LookSensitivity", 150);
		Commands.Click(Settings + "Back");

		Assert.Equal(70f, PlayerPrefs.GetFloat("SettingsVisual_Brightness"));
		// Level 0 is the "Very low" item, which the dropdown shows again after the restart.
		Assert.Equal(0, PlayerPrefs.GetInt("SettingsVisual_QualityLevel"));
		// Sliders store their percentage divided by 100: volume 40 becomes "0.4", sensitivity 150
		// becomes "1.5".
		Assert.Contains("\"master_volume\":\"0.4\"", PlayerPrefs.GetString("SettingsAudio_Data"));
		Assert.Equal(0, PlayerPrefs.GetInt("SettingsGame_AutoSave"));
		Assert.Contains("\"look_sensitivity\":\"1.5\"", PlayerPrefs.GetString("SettingsControls_Data"));

		// PlayerPrefs is not cleared here, so this second start reads what the first one stored on
		// Back.
		FreshStart();
		StartToMenu();
		Assert.Equal(70f, Find(Settings + "Visuals/Brightness").GetComponent<Slider>().value);
		Assert.Equal("Very low", Find(Settings + "Visuals/Quality").GetComponent<CustomDropdown>().selectedText.text);
		Assert.Equal(40f, Find(Settings + "Audio/MasterVolume").GetComponent<Slider>().value, 3);
		Assert.False(Find(Settings + "Game/AutoSave").GetComponent<SwitchManager>().isOn);
		Assert.Equal(150f, Find(Settings + "Controls/LookSensitivity").GetComponent<Slider>().value, 3);
	}

	[Fact]
	public void CreditsOpenAndCloseAndQuitEnds()
	{
		StartToMenu();
		var menu = Find(Menu).GetComponent<GUIMainMenu>();
		Commands.Click(Menu + "Home/Credits");
		Assert.Equal(TitleScene.CreditsPanel, menu.currentPanelIndex);
		Commands.Click(Menu + "Credits/Back");
		Assert.Equal(TitleScene.HomePanel, menu.currentPanelIndex);

		Commands.Click(Menu + "Home/Quit");
		Assert.True(Engine.QuitRequested);
	}
}
