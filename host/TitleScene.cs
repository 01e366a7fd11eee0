/*
 * Builds the title scene in code and wires it the way the scene holds it. Root sets up the build
 * scene list and resets the engine. It makes each root object inactive, and Child hangs UI objects
 * below them. Private serialized fields are then filled through Set, and button listeners are
 * attached to the components' methods. Load then activates the roots in creation order, so every
 * behaviour wakes with its fields already set. Find resolves slash paths against the loaded
 * objects, so it only works after Load.
 */
using System;
using System.Collections.Generic;
using Michsky.UI.Dark;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

// The title scene as the engine would load it: its objects, their serialized fields and the
// button listeners the scene holds. Shared by the host and the tests.
public static class TitleScene
{
	public const string SceneName = "Preloader";
	/// <summary>
	/// The name Preloader is given as m_sSceneName. It is also the second entry of the build scene
	/// list.
	/// </summary>
	public const string GameSceneName = "Kazek Valley";

	// Panel order of the main menu: GUIMainMenu treats 0 as home and 4 as the settings.
	public const int HomePanel = 0, NewGamePanel = 1, LoadGamePanel = 2, CreditsPanel = 3, SettingsPanel = 4;

	/// <summary>
	/// Every root made by Root, in creation order. Load activates them in this order, so the order
	/// of Root calls in Load is the wake order of the scene.
	/// </summary>
	static readonly List<GameObject> ms_Roots = new List<GameObject>();

	// Creates the scene's objects inactive, sets their fields, then wakes them in scene order.
	public static void Load()
	{
		// Index 0 of the build list is the title scene and index 1 the game scene. Clearing first
		// keeps repeated Load calls from piling up entries.
		Engine.BuildScenes.Clear();
		Engine.BuildScenes.Add(SceneName);
		Engine.BuildScenes.Add(GameSceneName);
		Engine.Reset();
		// The initialize-on-load methods of the game assembly run twice: here with false before
		// any object exists, and again with true after the roots are active.
		Engine.RunInitializeOnLoadMethods(typeof(Preloader).Assembly, false);
		// Cleared so that a later Load activates only the roots it creates itself.
		ms_Roots.Clear();

		// Created first, so it is the first root to wake once activation starts.
		var scenePreparator = Root("ScenePreparator").AddComponent<ScenePreparator>();
		Set(scenePreparator, "_dataFile", Resources.Load<TextAsset>("VersionData"));
		Set(scenePreparator, "_currentVersionID", Version.VersionID.Steam);
		Set(scenePreparator, "_betaVersions", new ScenePreparator.BetaVersions[0]);
		Set(scenePreparator, "_versionKeys", new[] { new ScenePreparator.VersionKey { VersionID = Version.VersionID.Steam, NameOfKey = "v" } });
		Set(scenePreparator, "_versionNumber", "1.0.0");

		var steamManager = Root("SteamManager").AddComponent<SteamManager>();
		var dlcManager = Root("DLCManager").AddComponent<DLCManager>();
		Set(dlcManager, "m_SteamManager", steamManager);
		Root("SteamCloud").AddComponent<SteamCloud>();

		var controllerSupport = Root("ControllerSupport").AddComponent<ControllerSupport>();
		var buttons = new List<ControllerSupport.Button>();
		// Collects every Button value from Gamepad_A up to, but not including, None. This relies
		// on those enum values being contiguous.
		for (var b = ControllerSupport.Button.Gamepad_A; b < ControllerSupport.Button.None; b++)
			buttons.Add(b);
		Set(controllerSupport, "m_Buttons", buttons.ToArray());
		Set(controllerSupport, "m_Axis", new[] { ControllerSupport.Axis.Gamepad_L_H, ControllerSupport.Axis.Gamepad_L_V, ControllerSupport.Axis.Gamepad_R_H, ControllerSupport.Axis.Gamepad_R_V });
		Set(controllerSupport, "m_LeftRightAxis", new[] { ControllerSupport.Axis.Gamepad_L_H, ControllerSupport.Axis.Gamepad_DPad_H });
		Set(controllerSupport, "m_UpDownAxis", new[] { ControllerSupport.Axis.Gamepad_L_V, ControllerSupport.Axis.Gamepad_DPad_V });
		Set(controllerSupport, "m_AxialButtons", new ControllerSupportAxialButton[0]);
		// The button IDs are positions in the collected list, not enum values. IndexOf gives -1
		// for a value outside the range.
		Set(controllerSupport, "m_iConfirmButtonID", buttons.IndexOf(ControllerSupport.Button.Gamepad_A));
		Set(controllerSupport, "m_iCancelButtonID", buttons.IndexOf(ControllerSupport.Button.Gamepad_B));
		Set(controllerSupport, "m_iLeftBumperButtonID", buttons.IndexOf(ControllerSupport.Button.Gamepad_LB));
		Set(controllerSupport, "m_iRightBumperButtonID", buttons.IndexOf(ControllerSupport.Button.Gamepad_RB));
		Set(controllerSupport, "m_iOptionsButtonID", buttons.IndexOf(ControllerSupport.Button.Gamepad_Start));

		BuildBugReporter(Root("BugReporter"));

		var audioManager = Root("AudioManager").AddComponent<AudioManager>();
		Set(audioManager, "_masterMixer", Mixer("Master"));
		Set(audioManager, "_musicMixer", Mixer("Music"));
		Set(audioManager, "_sfxMixer", Mixer("SFX"));

		Root("QuitManager").AddComponent<QuitManager>();

		var camera = Root("Main Camera");
		// The MainCamera tag is what Camera.main looks for.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();

		// The event system that pointer events sent by the input commands are built against.
		Root("EventSystem").AddComponent<EventSystem>();

		// Built last, so the preloader wakes after all the managers created above it.
		BuildPreloader(Root("Preloader"));

		// Activating a root also activates everything built under it. The deferred Awake calls run
		// here.
		foreach (var root in ms_Roots)
			root.SetActive(true);
		Engine.RunInitializeOnLoadMethods(typeof(Preloader).Assembly, true);
	}

	// The object at a hierarchy path such as "Preloader/Canvas/MainMenu/Home/NewGame", or null.
	public static GameObject Find(string path)
	{
		// For "Preloader/Canvas/MainMenu/Home/NewGame" the root name is "Preloader" and the rest,
		// "Canvas/MainMenu/Home/NewGame", is looked up below it.
		int slash = path.IndexOf('/');
		// GameObject.Find only returns active objects, so a path under an inactive root gives
		// null.
		var root = GameObject.Find(slash < 0 ? path : path.Substring(0, slash));
		// A path without a slash names the root itself.
		if (root == null || slash < 0)
			return root;
		// Transform.Find walks the remaining segments and also finds inactive children. Callers
		// that need a visible object must check activeInHierarchy themselves.
		var t = root.transform.Find(path.Substring(slash + 1));
		return t != null ? t.gameObject : null;
	}

	static void BuildPreloader(GameObject go)
	{
		var preloader = go.AddComponent<Preloader>();
		var music = go.AddComponent<AudioSource>();
		// This same source is assigned below as the preloader's m_asMainLoop field.
		music.volume = 0;

		var canvas = Child(go, "Canvas");
		canvas.AddComponent<Canvas>();
		var background1 = Child(canvas, "Background1").AddComponent<RawImage>();
		var background2 = Child(canvas, "Background2").AddComponent<RawImage>();

		var loading = Child(canvas, "Loading");
		loading.AddComponent<CanvasGroup>();
		Child(loading, "Spinner").AddComponent<Image>();
		Child(loading, "LoadingText").AddComponent<TextMeshProUGUI>().text = "Loading";
		Child(canvas, "SplashScreen");
		Child(canvas, "FadeScreen").AddComponent<Image>();

		BuildMainMenu(Child(canvas, "MainMenu"));

		var prologueButton = Child(canvas, "PrologueButton");
		// Listeners are attached directly to the preloader's methods. A simulated click on
		// PrologueButton ends in OnPrologue.
		prologueButton.AddComponent<Button>().onClick.AddListener(preloader.OnPrologue);
		var prologueInfo = Child(prologueButton, "Info").AddComponent<Text>();
		var wishlistButton = Child(canvas, "WishlistButton");
		wishlistButton.AddComponent<Button>().onClick.AddListener(preloader.OnWishlist);
		var wishlistInfo = Child(wishlistButton, "Info").AddComponent<Text>();
		var social = Child(canvas, "SocialButtons");
		Child(social, "Facebook").AddComponent<Button>().onClick.AddListener(preloader.OnFacebook);
		Child(social, "Discord").AddComponent<Button>().onClick.AddListener(preloader.OnDiscord);
		Child(social, "Twitter").AddComponent<Button>().onClick.AddListener(preloader.OnTwitter);

		var survey = Child(canvas, "Survey");
		survey.AddComponent<Animation>();
		survey.AddComponent<AudioSource>();
		var surveyManager = survey.AddComponent<SurveyManager>();
		var pig = Child(survey, "PigButton");
		pig.AddComponent<Button>().onClick.AddListener(surveyManager.OnPigButtonClicked);
		Set(surveyManager, "m_iSurveyID", 1);
		Set(surveyManager, "m_sSurveyLink", "https://example.com/survey");
		Set(surveyManager, "m_sSurveyLink_PL", "https://example.com/survey?lang=pl");
		Set(surveyManager, "m_PigButton", pig);
		Set(surveyManager, "m_acOinks", new AudioClip[0]);

		var newsBarObject = Child(canvas, "NewsBar");
		var newsBar = newsBarObject.AddComponent<NewsBar>();
		var news = new List<GameObject>();
		// The three entries keep this order. Listeners below are attached by index, and m_AllNews
		// receives the same order.
		foreach (var name in new[] { "DLC_1_PimpMyCottageButton", "DLC_2_SpreadTheBreadButton", "FarmersFatherButton" })
			news.Add(Child(newsBarObject, name));
		news[0].AddComponent<Button>().onClick.AddListener(preloader.OnNewDLC);
		news[1].AddComponent<Button>().onClick.AddListener(preloader.OnNewDLC2);
		news[2].AddComponent<Button>().onClick.AddListener(preloader.OnFarmersFather);
		Set(newsBar, "m_AllNews", news.ToArray());
		Set(newsBar, "m_fInterval", 4f);

		Set(preloader, "m_sSceneName", GameSceneName);
		Set(preloader, "m_fFadeSpeed", 1f);
		Set(preloader, "m_asMusic", music);
		Set(preloader, "m_fSpinnerSpeedMul", 1f);
		Set(preloader, "m_Background1", background1);
		Set(preloader, "m_Background2", background2);
		Set(preloader, "m_DemoSuffix", Child(canvas, "DemoSuffix"));
		Set(preloader, "m_PrologueSuffix", Child(canvas, "PrologueSuffix"));
		Set(preloader, "m_EarlyAccessSuffix", Child(canvas, "EarlyAccessSuffix"));
		Set(preloader, "_betaSuffix", Child(canvas, "BetaSuffix"));
		Set(preloader, "m_PrologueButton", prologueButton);
		Set(preloader, "m_PrologueInfoText", prologueInfo);
		Set(preloader, "m_WishlistButton", wishlistButton);
		Set(preloader, "m_WishlistInfoText", wishlistInfo);
		Set(preloader, "m_SocialButtonsParent", social);
		// Two small textures fill the list of loading screens.
		Set(preloader, "m_LoadingScreens", new Texture[] { new Texture2D(2, 2), new Texture2D(2, 2) });
		Set(preloader, "m_Survey", surveyManager);
		Set(preloader, "m_NewsBar", newsBar);
	}

	static void BuildMainMenu(GameObject go)
	{
		// The menu object carries an Animator next to GUIMainMenu.
		go.AddComponent<Animator>();
		var menu = go.AddComponent<GUIMainMenu>();
		var blur = Child(go, "Blur").AddComponent<BlurManager>();

		var tipsObject = Child(go, "TipsAndTricks");
		var tips = tipsObject.AddComponent<GUITipsAndTricks>();
		Child(Child(tipsObject, "Bkg"), "Text").AddComponent<Text>();
		Child(tipsObject, "Next").AddComponent<Button>().onClick.AddListener(tips.OnNextTip);
		Child(tipsObject, "Previous").AddComponent<Button>().onClick.AddListener(tips.OnPreviousTip);

		// Home
		var home = Panel(go, "Home");
		var continueButton = Child(home, "Continue");
		continueButton.AddComponent<Button>().onClick.AddListener(menu.ContinueGame);
		var loadButton = Child(home, "LoadGame");
		// The lambdas capture the panel constants. These must match positions in the panels list
		// assigned at the end of this method.
		loadButton.AddComponent<Button>().onClick.AddListener(() => menu.PanelAnim(LoadGamePanel));
		Child(home, "NewGame").AddComponent<Button>().onClick.AddListener(menu.OnNewGamePressed);
		var settingsButton = Child(home, "Settings").AddComponent<Button>();
		settingsButton.onClick.AddListener(() => menu.PanelAnim(SettingsPanel));
		Child(home, "Credits").AddComponent<Button>().onClick.AddListener(() => menu.PanelAnim(CreditsPanel));
		Child(home, "Quit").AddComponent<Button>().onClick.AddListener(menu.Quit);
		var version = Child(home, "Version").AddComponent<Text>();

		// New game setup
		var newGame = Panel(go, "NewGameSetup");
		// The new game switches share the menu's on and off handlers. Each handler gets the
		// switch's own button.
		Switch(newGame, "Introduction", true, menu.OnSwitchOn, menu.OnSwitchOff);
		var oldAge = Child(newGame, "OldAgeRow");
		Switch(oldAge, "OldAge", false, menu.OnSwitchOn, menu.OnSwitchOff);
		var ownRules = Child(newGame, "OwnRulesRow");
		Switch(ownRules, "CustomMode", false, menu.OnSwitchOn, menu.OnSwitchOff);
		Child(newGame, "Start").AddComponent<Button>().onClick.AddListener(menu.StartNewGame);
		Child(newGame, "Back").AddComponent<Button>().onClick.AddListener(() => menu.PanelAnim(HomePanel));

		var loadGame = Panel(go, "LoadGame");
		BuildLoadGameList(loadGame, menu);

		var credits = Panel(go, "Credits");
		var creditsList = Child(credits, "Backers").AddComponent<ScrollRect>();
		// GUICredits sits on the credits panel itself and gets the backers ScrollRect as its list.
		Set(credits.AddComponent<GUICredits>(), "m_BackersList", creditsList);
		Child(credits, "Back").AddComponent<Button>().onClick.AddListener(() => menu.PanelAnim(HomePanel));

		var settings = Panel(go, "Settings");
		var tabs = BuildSettings(settings, menu);

		Set(menu, "_gUITipsAndTricks", tips);
		Set(menu, "_gUISettingsButton", settingsButton);
		Set(menu, "_gUISettings", tabs);
		Set(menu, "m_uiContinue", continueButton);
		Set(menu, "m_uiLoad", loadButton);
		// Wishlist and Prologue start inactive. They stay hidden until something in the menu turns
		// them on.
		Set(menu, "m_uiWishlist", Hidden(Child(home, "Wishlist")));
		Set(menu, "m_uiPrologue", Hidden(Child(home, "Prologue")));
		Set(menu, "m_uiVersion", version);
		Set(menu, "_olgAge", oldAge);
		Set(menu, "_ownRules", ownRules);
		// The order here is the order of the HomePanel to SettingsPanel constants. For example,
		// PanelAnim(4) selects settings. The show command also hides every panel whose index is
		// not currentPanelIndex.
		menu.panels = new List<GameObject> { home, newGame, loadGame, credits, settings };
		menu.homeBlurManager = blur;
	}

	static void BuildLoadGameList(GameObject panel, GUIMainMenu menu)
	{
		// The save list component lives on the LoadGame panel. Its rows are laid out under the
		// Content RectTransform.
		var list = panel.AddComponent<GUILoadGameList>();
		var scroll = Child(panel, "List");
		scroll.AddComponent<ScrollRect>();
		var viewport = Child(scroll, "Viewport");
		var content = Child(viewport, "Content");
		var contentRect = content.GetComponent<RectTransform>();

		var selectAll = Child(panel, "SelectAll");
		selectAll.AddComponent<Button>().onClick.AddListener(list.ToggleSelectAll);
		var deleteSelected = Child(panel, "DeleteSelected");
		deleteSelected.AddComponent<Button>().onClick.AddListener(list.DeleteSelectedFiles);
		Child(panel, "Back").AddComponent<Button>().onClick.AddListener(() => menu.PanelAnim(HomePanel));

		// The list is given the row prefab built by LoadGameListButtonPrefab instead of a scene
		// object.
		Set(list, "m_ListButtonPrefab", LoadGameListButtonPrefab());
		Set(list, "m_uiScreenshot", Child(panel, "Screenshot").AddComponent<RawImage>());
		Set(list, "m_MainMenu", menu);
		Set(list, "m_rtList", contentRect);
		Set(list, "m_SelectAllTick", Child(selectAll, "Tick").AddComponent<Image>());
		Set(list, "m_SelectAllRing", Child(selectAll, "Ring").AddComponent<Image>());
		Set(list, "m_DeleteSelectedButton", deleteSelected);
		Set(list, "m_DeleteConfirmationMessage", Child(deleteSelected, "Confirmation").AddComponent<TextMeshProUGUI>());
		Set(list, "m_uiStatsNames", Child(panel, "StatsNames").AddComponent<TextMeshProUGUI>());
		Set(list, "m_uiStatsValues", Child(panel, "StatsValues").AddComponent<TextMeshProUGUI>());
		Set(list, "_autoSaveUI", Child(panel, "AutoSave").AddComponent<TextMeshProUGUI>());
		Set(list, "_cloudUI", Child(panel, "Cloud").AddComponent<TextMeshProUGUI>());
		Set(list, "_customMode", Child(panel, "CustomMode").AddComponent<TextMeshProUGUI>());
		// One small texture fills m_TempScreenshots.
		Set(list, "m_TempScreenshots", new Texture[] { new Texture2D(2, 2) });
		panel.AddComponent<ControllerNavigation>();
	}

	// The row prefab of the save list.
	static GameObject LoadGameListButtonPrefab()
	{
		// Every part of a save row is built as a child of this prefab object and assigned to the
		// row's fields.
		var row = SceneData.CreatePrefab("LoadGameListButton");
		var button = row.AddComponent<GUILoadGameListButton>();
		Set(button, "m_uiNormalText", Child(row, "NormalText").AddComponent<TextMeshProUGUI>());
		Set(button, "m_uiHighText", Child(row, "HighText").AddComponent<TextMeshProUGUI>());
		Set(button, "_deleteSaveButton", Child(row, "Delete").AddComponent<Image>());
		Set(button, "m_DeleteDelayRing", Child(row, "DeleteRing").AddComponent<Image>());
		Set(button, "_cloudImage", Child(row, "Cloud").AddComponent<Image>());
		Set(button, "_betaImage", Child(row, "Beta").AddComponent<Image>());
		Set(button, "_customModeImage", Child(row, "CustomMode").AddComponent<Image>());
		// The selection box and tick are children of the selection area, not of the row.
		var area = Child(row, "SelectionArea");
		Set(button, "m_SelectionArea", area.AddComponent<Image>());
		Set(button, "m_SelectionBox", Child(area, "Box").AddComponent<Image>());
		Set(button, "m_SelectionTick", Child(area, "Tick").AddComponent<Image>());
		return row;
	}

	/// <summary>
	/// Returns the tab manager, which the main menu stores as its settings field.
	/// </summary>
	static PanelTabManager BuildSettings(GameObject panel, GUIMainMenu menu)
	{
		var settings = panel.AddComponent<GUISettings>();
		var tabs = panel.AddComponent<PanelTabManager>();
		var navigation = panel.AddComponent<ControllerNavigation>();

		var visuals = Child(panel, "Visuals");
		var audio = Child(panel, "Audio");
		var game = Child(panel, "Game");
		var controls = Child(panel, "Controls");
		var pages = new[] { visuals, audio, game, controls };
		var tabButtons = Child(panel, "Tabs");
		// Each page gets a tab button of the same name under Tabs. It also gets a PanelItem in the
		// same order, so index i of the pages array is tab i.
		for (int i = 0; i < pages.Length; i++)
		{
			// The loop variable is shared across iterations. Capturing i directly would make every
			// tab open panel 4, the value it holds after the loop. This per-iteration copy makes
			// tab 2 open "Game".
			int index = i;
			var tabButton = Child(tabButtons, pages[i].name);
			tabButton.AddComponent<Button>().onClick.AddListener(() => tabs.OpenPanel(index));
			tabs.panels.Add(new PanelTabManager.PanelItem { panelName = pages[i].name, panelObject = pages[i], buttonObject = tabButton });
		}

		// Visuals
		var sv = visuals.AddComponent<GUISettingsVisuals>();
		Set(sv, "m_Slider_DrawDistance", Child(visuals, "DrawDistance").AddComponent<Slider>());
		// Brightness and the volume sliders run from 0 to 100. The draw distance slider keeps the
		// Slider defaults.
		Set(sv, "m_Slider_Brightness", Slider(visuals, "Brightness", 0, 100));
		Set(sv, "m_DropDown_Resolution", Dropdown<GUIResolutionDropdown>(visuals, "Resolution"));
		Set(sv, "m_DropDown_FSMode", Dropdown<GUIFullscreenModeDropdown>(visuals, "ScreenMode"));
		Set(sv, "m_DropDown_Quality", Dropdown<GUIQualityDropdown>(visuals, "Quality"));
		Set(sv, "m_DropDown_PP", Dropdown<GUIPostProcessQualityDropdown>(visuals, "PostProcess"));
		Set(sv, "m_DropDown_TextureQuality", Dropdown<GUITextureQualityDropdown>(visuals, "TextureQuality"));
		Set(sv, "m_DropDown_LampShadowsMode", Dropdown<GUILampShadowsDropdown>(visuals, "LampShadows"));
		Set(sv, "m_DropDown_ShadowQuality", Dropdown<GUIShadowsQualityDropdown>(visuals, "ShadowQuality"));
		Set(sv, "m_DropDown_AA", Dropdown<GUIAntialiasingDropdown>(visuals, "Antialiasing"));
		Set(sv, "m_Switch_VSync", Switch(visuals, "V-Sync", true, sv.OnSwitchOn, sv.OnSwitchOff));

		// Audio
		var sa = audio.AddComponent<GUISettingsAudio>();
		Set(sa, "m_Slider_MasterVolume", Slider(audio, "MasterVolume", 0, 100));
		Set(sa, "m_Slider_SFXVolume", Slider(audio, "SFXVolume", 0, 100));
		Set(sa, "m_Slider_VoiceVolume", Slider(audio, "VoiceVolume", 0, 100));
		Set(sa, "m_Slider_StepsVolume", Slider(audio, "StepsVolume", 0, 100));

		// Game
		var sg = game.AddComponent<GUISettingsGame>();
		var language = Dropdown<GUILanguageDropdown>(game, "Language");
		// The language dropdown is given a single locale.
		Set(language, "m_sLocales", new[] { "EN" });
		Set(sg, "m_DropDown_Language", language);
		Set(sg, "m_Switch_Mumble", Switch(game, "SilentProtagonist", false, sg.OnSwitchOn, sg.OnSwitchOff));
		Set(sg, "m_Switch_AutoSave", Switch(game, "AutoSave", true, sg.OnSwitchOn, sg.OnSwitchOff));
		Set(sg, "m_Switch_ErrorBox", Switch(game, "ShowErrorBox", false, sg.OnSwitchOn, sg.OnSwitchOff));
		Set(sg, "m_Switch_FPS", Switch(game, "FPSCounter", false, sg.OnSwitchOn, sg.OnSwitchOff));
		// Field of view is limited to the range 50 to 90.
		Set(sg, "m_Slider_FieldOfView", Slider(game, "FieldOfView", 50, 90));
		Child(game, "RestoreDefaults").AddComponent<Button>().onClick.AddListener(sg.OnRestoreDefaultSettings);

		// Controls
		var sc = controls.AddComponent<GUISettingsControls>();
		// Both sensitivity sliders range from 1 to 300.
		Set(sc, "m_Slider_LookSens", Slider(controls, "LookSensitivity", 1, 300));
		Set(sc, "m_Slider_AimSens", Slider(controls, "AimSensitivity", 1, 300));
		Set(sc, "m_Switch_VSync", Switch(controls, "InvertYAxis", false, sc.OnSwitchOn, sc.OnSwitchOff));
		// The handlers are told the option by the button's object name, so this name stays as
		// written.
		Set(sc, "m_Switch_DetectControllers", Switch(controls, "DetectControlller", true, sc.OnSwitchOn, sc.OnSwitchOff));
		Set(sc, "m_DropDown_ButtonLayout", Dropdown<GUIButtonLayoutDropdown>(controls, "ButtonLayout"));
		var waiting = Child(controls, "WaitingForInput").AddComponent<ModalWindowManager>();
		Set(sc, "m_Modal_Waiting", waiting);
		var list = Child(controls, "Bindings");
		list.AddComponent<ScrollRect>();
		var bindings = Child(list, "Content");
		// One binding row per action from MoveForward up to, but not including, _MAX. Each row is
		// named after its action, for example "Bindings/Content/MoveForward/Primary".
		for (var action = SettingsControls.InputAction.MoveForward; action < SettingsControls.InputAction._MAX; action++)
		{
			// Declared inside the loop body, so each row's listeners capture their own action
			// name.
			string actionName = action.ToString();
			var row = Child(bindings, actionName);
			Child(row, "Title").AddComponent<TextMeshProUGUI>().text = actionName;
			var primary = Child(row, "Primary");
			// A click first shows the waiting modal and then starts binding the primary input for
			// this action.
			primary.AddComponent<Button>().onClick.AddListener(() => { waiting.ModalWindowIn(); sc.OnBindInputAction_Primary(actionName); });
			Child(primary, "Title").AddComponent<TextMeshProUGUI>();
			var secondary = Child(row, "Secondary");
			secondary.AddComponent<Button>().onClick.AddListener(() => { waiting.ModalWindowIn(); sc.OnBindInputAction_Secondary(actionName); });
			Child(secondary, "Title").AddComponent<TextMeshProUGUI>();
		}
		Set(sc, "m_rtBindingListParent", bindings.GetComponent<RectTransform>());
		Set(sc, "m_rtList", list.GetComponent<RectTransform>());

		// The back button calls the settings screen's own back action instead of switching the
		// menu panel directly.
		Child(panel, "Back").AddComponent<Button>().onClick.AddListener(() => settings.OnBackAction());

		Set(settings, "m_MainMenu", menu);
		Set(settings, "m_TabManager", tabs);
		// Sub-parents are given in the same order as the tabs: visuals, audio, game, controls.
		Set(settings, "m_tSettingsSubParents", new[] { visuals.transform, audio.transform, game.transform, controls.transform });
		return tabs;
	}

	/// <summary>
	/// Every menu panel carries an Animator and a PanelBrushManager next to its content.
	/// </summary>
	static GameObject Panel(GameObject menu, string name)
	{
		var panel = Child(menu, name);
		panel.AddComponent<Animator>();
		panel.AddComponent<PanelBrushManager>();
		return panel;
	}

	/// <summary>
	/// Sets both limits on a new Slider under the parent and leaves its value at the component's
	/// default.
	/// </summary>
	static Slider Slider(GameObject parent, string name, float min, float max)
	{
		var slider = Child(parent, name).AddComponent<Slider>();
		slider.minValue = min;
		slider.maxValue = max;
		return slider;
	}

	/// <summary>
	/// Builds a dropdown as a Button plus a CustomDropdown with a "Selected" text and an "Items"
	/// parent. The show command hides Items while the dropdown is closed. The GUI component T
	/// receives the CustomDropdown and is returned, so callers store the GUI behaviour.
	/// </summary>
	static T Dropdown<T>(GameObject parent, string name) where T : MonoBehaviour
	{
		var go = Child(parent, name);
		go.AddComponent<Button>();
		var dropdown = go.AddComponent<CustomDropdown>();
		dropdown.selectedText = Child(go, "Selected").AddComponent<TextMeshProUGUI>();
		dropdown.itemParent = Child(go, "Items").transform;
		var gui = go.AddComponent<T>();
		Set(gui, "_customDropdown", dropdown);
		return gui;
	}

	// A switch of the settings screens: its button's name tells the handlers which option it is.
	static SwitchManager Switch(GameObject parent, string name, bool isOn, Action<Button> onSwitchOn, Action<Button> onSwitchOff)
	{
		var go = Child(parent, name);
		var button = go.AddComponent<Button>();
		var sw = go.AddComponent<SwitchManager>();
		sw.isOn = isOn;
		sw.OnEvents.AddListener(() => onSwitchOn(button));
		sw.OffEvents.AddListener(() => onSwitchOff(button));
		return sw;
	}

	/// <summary>
	/// The bug reporter gets its own canvas with Main, MessageBox and Errors areas, and its
	/// recipient list is empty.
	/// </summary>
	static void BuildBugReporter(GameObject go)
	{
		var reporter = go.AddComponent<BugReporter>();
		var canvas = Child(go, "Canvas");
		var main = Child(canvas, "Main");
		var messageBox = Child(canvas, "MessageBox");
		var errors = Child(canvas, "Errors");
		// Controls are created under Main, except the work-in-progress object and the two texts
		// under MessageBox and Errors.
		Set(reporter, "m_sRecipientAddresses", new string[0]);
		Set(reporter, "m_sGameTitle", "Game");
		Set(reporter, "m_Canvas", canvas);
		Set(reporter, "m_Main", main);
		Set(reporter, "m_MessageBox", messageBox);
		Set(reporter, "m_Errors", errors);
		Set(reporter, "m_Header", Child(main, "Header").AddComponent<Text>());
		Set(reporter, "m_Username", Child(main, "Username").AddComponent<InputField>());
		Set(reporter, "m_Category", Child(main, "Category").AddComponent<Dropdown>());
		Set(reporter, "m_Description", Child(main, "Description").AddComponent<InputField>());
		Set(reporter, "m_IncludeScreenshot", Child(main, "IncludeScreenshot").AddComponent<Toggle>());
		Set(reporter, "m_IncludeLog", Child(main, "IncludeLog").AddComponent<Toggle>());
		Set(reporter, "m_IncludeSavegame", Child(main, "IncludeSavegame").AddComponent<Toggle>());
		Set(reporter, "m_Submit", Child(main, "Submit"));
		Set(reporter, "m_WorkInProgress", Child(canvas, "WorkInProgress"));
		Set(reporter, "m_Message", Child(messageBox, "Message").AddComponent<Text>());
		Set(reporter, "m_ErrorsCount", Child(errors, "Count").AddComponent<Text>());
	}

	/// <summary>
	/// Deactivates and returns the object so it can be used inline when assigning a field.
	/// </summary>
	static GameObject Hidden(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Each mixer exposes a single parameter, "Volume", starting at 0.
	/// </summary>
	static AudioMixer Mixer(string name)
	{
		var mixer = new AudioMixer { name = name };
		mixer.ExposeParameter("Volume", 0);
		return mixer;
	}

	/// <summary>
	/// Roots start inactive so that components added to them do not wake before Load has set their
	/// fields. Load activates them later through ms_Roots.
	/// </summary>
	static GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		ms_Roots.Add(go);
		return go;
	}

	// Objects below the roots are UI objects, laid out by a RectTransform.
	static GameObject Child(GameObject parent, string name)
	{
		// Children get a RectTransform from the constructor. Parenting with worldPositionStays
		// false keeps their local layout values. They inherit the inactive state of their root
		// until Load activates it.
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>
	/// Field names are passed as strings, so a renamed serialized field needs the same name here.
	/// </summary>
	static void Set(Component component, string field, object value)
	{
		SceneData.Set(component, field, value);
	}
}
