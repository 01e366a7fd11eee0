using System;
using System.Collections.Generic;
using System.Reflection;
using DigitalRuby.WeatherMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WeatherType = WeatherForecast.WeatherType;

// The common part of the game scene as the engine would load it for a new run: the managers, the
// weather, the windows the jobs open, the progress bar and the player with a backpack, its body and
// its walking. Each test of a job inside the game starts from Open() and builds what only its job
// needs in its own file.
static class GameScene
{
	static readonly List<GameObject> ms_Roots = new List<GameObject>();

	public static Player Player => Player.Instance;
	public static Inventory Inventory => Player.Instance.Inventory;
	public static ItemContainer Backpack => Player.Instance.Inventory.Backpack.ItemContainer;
	public static TimeController Time => TimeController.Instance;
	public static TimePeriodPreset[] Periods { get; private set; }
	// The line the player said last, as the dialogue printer shows it.
	public static string Said => ((Text)SceneData.Get(DialoguePrinter.Instance, "_text")).text;

	// A new start of the program on a fresh data folder, then the scene's objects created inactive,
	// their fields set, and woken in scene order.
	public static void Open()
	{
		Launch.FirstRun();
		Engine.RunInitializeOnLoadMethods(typeof(Player).Assembly, false);
		// What the title scene leaves to the game scene: its controller support, Steam, the quit manager, the settings
		// and the version.
		Inactive<ControllerSupport>("ControllerSupport");
		new GameObject("SteamManager").AddComponent<SteamManager>();
		new GameObject("QuitManager").AddComponent<QuitManager>();
		new Settings();
		Version.Instance = new Version(JsonUtility.FromJson<Version.VersionData>(Resources.Load<TextAsset>("VersionData").text), "", Version.VersionID.Steam);
		ms_Roots.Clear();

		Periods = new TimePeriodPreset[12];
		for (int i = 0; i < 12; i++)
			Periods[i] = Period(i);
		var timeController = Root("TimeController").AddComponent<TimeController>();
		SceneData.Set(timeController, "m_TimePeriods", Periods);

		// The weather system: the day/night cycle, the rain and the zone the forecast pushes profiles into.
		var weatherMaker = Root("WeatherMaker");
		weatherMaker.AddComponent<WeatherMakerScript>();
		Child(weatherMaker, "DayNightCycle").AddComponent<WeatherMakerDayNightCycleManagerScript>().DayNightProfile = ScriptableObject.CreateInstance<WeatherMakerDayNightCycleProfileScript>();
		var precipitation = Child(weatherMaker, "Precipitation");
		precipitation.AddComponent<WeatherMakerPrecipitationManagerScript>();
		Child(precipitation, "Rain").AddComponent<WeatherMakerFallingParticleScript3D>();
		var zone = Child(weatherMaker, "WeatherZone").AddComponent<WeatherMakerWeatherZoneScript>();

		var enviro = Root("EnviroManager").AddComponent<EnviroManager>();
		enviro.m_cDryOverTemperature = new AnimationCurve(new Keyframe(-10f, 0f), new Keyframe(30f, 1f));
		enviro.m_cSnowOverYear = new AnimationCurve(new Keyframe(0f, 0f));
		enviro.m_MircroSplatPropData = ScriptableObject.CreateInstance<MicroSplatPropData>();
		enviro.m_GrassTintOverYear = new Gradient();

		var forecast = Root("WeatherForecast").AddComponent<WeatherForecast>();
		SceneData.Set(forecast, "_weatherZone", zone);
		foreach (var profile in new[] { "_storm", "_clear", "_rain", "_heavy", "_lightClouds", "_foggySunny", "_snow", "_blizzard" })
			SceneData.Set(forecast, profile, SceneData.CreateAsset<WeatherMakerProfileScript>(profile.Substring(1), null));
		SceneData.Set(forecast, "_rainRipples", Child(forecast.gameObject, "RainRipples"));
		SceneData.Set(forecast, "m_WindZone", Child(forecast.gameObject, "Wind").AddComponent<WindZone>());

		var camera = Root("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<ScreenShotHandler>();

		Root("ItemsManager").AddComponent<ItemsManager>();
		var saves = Root("SaveFileManager");
		saves.AddComponent<SaveFileManager>();
		saves.AddComponent<CheatDetectionManager>();
		Root("CustomModeManager").AddComponent<CustomModeManager>();
		Root("SendInfoAnalytics").AddComponent<SendInfoAnalytics>();
		var printer = Root("DialoguePrinter").AddComponent<DialoguePrinter>();
		SceneData.Set(printer, "_text", Child(printer.gameObject, "Text").AddComponent<Text>());
		Root("BuildingAdministrator").AddComponent<BuildingAdministrator>();
		Root("AIHealthManager").AddComponent<AIHealthManager>();
		Root("EventSystem").AddComponent<EventSystem>();

		// Windows sit under the canvas, closed; the manager itself needs every window of the game in
		// its Awake, so it stays asleep and is registered with the windows the jobs open.
		var canvas = Root("GUI");
		canvas.AddComponent<Canvas>();
		var pauseMenu = Window<GUIPauseMenu>(canvas, "PauseMenu");
		var gui = Inactive<GUIManager>("GUIManager");
		SceneData.Set(gui, "_pauseMenu", pauseMenu);
		var wanted = Window<GUIReqMaterials>(canvas, "ReqMaterials");
		SceneData.Set(gui, "_guiReqMaterials", wanted);
		// The cells of the materials a build wants.
		var cells = new List<ReqMaterialCell>();
		for (int i = 0; i < 4; i++)
		{
			var cell = Root("Cell" + i).AddComponent<ReqMaterialCell>();
			SceneData.Set(cell, "_iconImage", cell.gameObject.AddComponent<Image>());
			SceneData.Set(cell, "_textMeshPro", cell.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
			cells.Add(cell);
		}
		SceneData.Set(wanted, "_requimentIconQuantity", cells);
		SceneData.Set(gui, "_allWindows", new List<GUIWindow> { pauseMenu });
		var interactions = Child(canvas, "Interactions").AddComponent<GUIInteractions>();
		Fill(interactions);
		Child((GameObject)SceneData.Get(interactions, "_SpaceAction"), "Key").AddComponent<Text>();
		Fill(Child(canvas, "ProgressBar").AddComponent<GUIProgressBar>());

		// Singletons whose Awake or Start needs far more of the scene than the jobs use (the quests:
		// the game's quests by name and the harvester).
		var quests = Inactive<QuestManager>("QuestManager");
		foreach (var list in new[] { "m_StartingQuests", "m_MainQuests", "m_ObsoleteQuests" })
			SceneData.Set(quests, list, new Quest[0]);
		Inactive<GameManager>("GameManager");
		var cameraController = Inactive<CameraController>("CameraController");
		Inactive<AmbientAudio>("AmbientAudio");
		Inactive<InfoAmountItemsInventory>("InfoAmountItemsInventory");
		Inactive<MultiSceneManager>("MultiSceneManager");
		Inactive<AchievementsManager>("AchievementsManager");
		Inactive<PlayerVision>("PlayerVision");
		Inactive<GUIQuestNotifier>("GUIQuestNotifier");
		var stateIcon = SceneData.CreatePrefab("StateIcon");
		stateIcon.AddComponent<Image>();
		SceneData.Set(Inactive<GUICharacterStates>("GUICharacterStates"), "m_Template", stateIcon);

		var player = Root("Player");
		BuildPlayer(player);
		// The point the camera follows on the player, as the controller's Awake would take it up.
		var cameraTarget = Root("PlayerCameraTarget").AddComponent<CameraTarget>();
		SceneData.Set(cameraTarget, "_follow", player.transform);
		SceneData.Set(cameraController, "_playerCameraTarget", cameraTarget);
		SceneData.Set(cameraController, "_target", cameraTarget);

		foreach (var root in ms_Roots)
			root.SetActive(true);
		SaveFileManager.Instance.ItemDatas.Add(Inventory.Backpack.ItemData);
		// The other prefabs the save system hands out: the gunk an animal leaves.
		SaveFileManager.Instance.LoadAssetsFromResource.PrefabsLoadByCategory.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Other", c => c.ListOfPrefabs.Add(SceneData.CreatePrefab("Gunk"))));
		Engine.RunInitializeOnLoadMethods(typeof(Player).Assembly, true);
		Engine.Run(1);
		// Registered once the player's start has applied the settings, which would need the
		// post-processing profiles that nothing ships.
		Inactive<PostProcessingManager>("PostProcessingManager");
	}

	// A kind of item, known to the save system, with a prefab that Instantiate copies into the world.
	public static ItemData Kind(string name, Action<ItemData> fill = null)
	{
		var data = NewKind(name, fill);
		SaveFileManager.Instance.ItemDatas.Add(data);
		return data;
	}

	static ItemData NewKind(string name, Action<ItemData> fill)
	{
		var prefab = SceneData.CreatePrefab(name);
		var item = prefab.AddComponent<Item>();
		var data = SceneData.CreateAsset<ItemData>(name, d =>
		{
			SceneData.Set(d, "_itemPrefab", item);
			fill?.Invoke(d);
		});
		SceneData.Set(item, "_itemData", data);
		return data;
	}

	// An item of that kind lying in the world.
	public static Item NewItem(ItemData kind, Vector3 position = default)
	{
		return UnityEngine.Object.Instantiate(kind.ItemPrefab, position, Quaternion.identity);
	}

	// The crop manager as the scene holds it, with its crops and one field projector, started.
	public static CropManager Fields(params CropData[] kinds)
	{
		var go = new GameObject("CropManager");
		go.SetActive(false);
		foreach (CropData kind in kinds)
			kind.transform.SetParent(go.transform);
		var field = new GameObject("Field");
		field.transform.SetParent(go.transform);
		field.AddComponent<BoxCollider>();
		field.AddComponent<MeshRenderer>();
		field.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f)) };
		var projector = field.AddComponent<FieldProjector>();
		SceneData.Set(projector, "m_iSowCropsChance", 0);
		// The terrain below the field, which a cast down from its corner finds.
		SceneData.Set(projector, "m_Terrain", new GameObject("Terrain").AddComponent<Terrain>());
		new GameObject("GrowingPlants").transform.SetParent(go.transform);
		var crops = go.AddComponent<CropManager>();
		var marker = SceneData.CreatePrefab("CellAreaMarker").AddComponent<CropCellMarker>();
		SceneData.Set(crops, "m_CropCellMarker", UnityEngine.Object.Instantiate(marker));
		SceneData.Set(crops, "m_CellAreaMarkerPrefab", marker.gameObject);
		SceneData.Set(crops, "m_iCellAreaMarkersCount", 2);
		SceneData.Set(crops, "m_tCellAreaMarkersParent", new GameObject("CellAreaMarkers").transform);
		SceneData.Set(crops, "m_tHighlightsParent", new GameObject("Highlights").transform);
		foreach (string material in new[] { "m_CropHighlightMat_Crops", "m_FullFertilityHighlightMat", "m_AverageFertilityHighlightMat", "m_LowFertilityHighlightMat" })
			SceneData.Set(crops, material, new Material((Shader)null));
		SceneData.Set(crops, "m_CropHighlightMat_Plants", new Material[0]);
		SceneData.Set(crops, "m_GrowingPlantPrefabs", new GrowingPlantObject[0]);
		SceneData.Set(Inactive<PlotAreaManager>("PlotAreaManager"), "m_PlotAreas", new PlotArea[0]);
		go.SetActive(true);
		Frames(1);
		return crops;
	}

	// Runs game time: frames of the engine, at its frame delta.
	public static void Frames(int frames)
	{
		Engine.Run(frames);
	}

	// The player's ragdoll (the puppet and its behaviour) and the point the camera follows, which the
	// walking takes up when a job wakes it.
	public static void Ragdoll()
	{
		var puppet = new GameObject("Puppet");
		puppet.transform.SetParent(Player.transform);
		SceneData.Set(Player, "_puppetMaster", puppet.AddComponent<RootMotion.Dynamics.PuppetMaster>());
		SceneData.Set(Player, "_puppetBehaviour", puppet.AddComponent<RootMotion.Dynamics.BehaviourPuppet>());
		SceneData.Set(Player.InputBasedMovementController, "m_tCameraFollow", new GameObject("CameraFollow").transform);
	}

	static void BuildPlayer(GameObject go)
	{
		go.AddComponent<Animator>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<PlayerHealth>();
		var voice = go.AddComponent<AudioSource>();
		SceneData.Set(go.AddComponent<SpeakAbility>(), "_audioSource", voice);
		SceneData.Set(go.AddComponent<Footsteps>(), "_audioSource", voice);
		// The body, asleep until a job lets its needs run (it asks for the character states then),
		// and the walking, asleep until a job gives it the ragdoll: the player's own fields take them up.
		go.AddComponent<SubmersionChecker>();
		var undershirt = NewKind("Undershirt", null);
		SceneData.Set(go.AddComponent<Clothing>(), "m_DefaultItemDatas", new[] { undershirt, undershirt, undershirt, undershirt });
		var body = go.AddComponent<Physiology>();
		SceneData.Set(body, "m_cTemperatureInfluence", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(body, "m_TooTiredSounds", new[] { new AudioClip() });
		body.enabled = false;
		go.AddComponent<InputBasedMovementController>().enabled = false;
		var sounds = Child(go, "AdditionalAudioSource").AddComponent<AdditionalAudioSource>();
		SceneData.Set(sounds, "_audioSource", sounds.gameObject.AddComponent<AudioSource>());
		var inventory = go.AddComponent<Inventory>();
		SceneData.Set(inventory, "m_RandomUseSounds", new[] { new AudioClip() });
		SceneData.Set(inventory, "_itemHolder", new GameObject("ItemHolder").transform);
		inventory.ItemHolder.SetParent(go.transform, false);

		var backpackKind = NewKind("Backpack", d => SceneData.Set(d, "_isContainter", true));
		var backpack = UnityEngine.Object.Instantiate(backpackKind.ItemPrefab, go.transform);
		backpack.name = "Backpack";
		SceneData.Set(inventory, "_backpack", backpack);
		var holder = Child(go, "AdditionalItemHolder").AddComponent<AdditionalItemHolder>();
		SceneData.Set(inventory, "_additionalItemHolder", holder);
		var player = go.AddComponent<Player>();
		SceneData.Set(player, "_additionalItemHolder", holder);
		SceneData.Set(player, "m_MoneySounds", new[] { new AudioClip() });
		SceneData.Set(player, "_additionalAudioSource", sounds);
	}

	// Periods run a month each from January; winter brings snow, the rest rain.
	static TimePeriodPreset Period(int month)
	{
		bool winter = month < 2 || month == 11;
		var season = winter ? TimePeriodPreset.Season.WINTER : (TimePeriodPreset.Season)((month - 2) / 3);
		return SceneData.CreateAsset<TimePeriodPreset>($"{month + 1:00}_{new DateTime(2000, month + 1, 1):MMMM}", p =>
		{
			SceneData.Set(p, "_periodSeason", season);
			SceneData.Set(p, "m_iAstroDate_Month", month + 1);
			SceneData.Set(p, "m_iAstroDate_Day", 15);
			SceneData.Set(p, "m_iEnviroDay", 30 * month + 15);
			SceneData.Set(p, "m_BaseWeatherType", winter ? WeatherType.LightClouds : WeatherType.ClearSunny);
			SceneData.Set(p, "_niceWeather", new[] { WeatherType.ClearSunny, WeatherType.FoggySunny });
			SceneData.Set(p, "_badWeather", winter ? new[] { WeatherType.Snow, WeatherType.Blizzard } : new[] { WeatherType.Rain, WeatherType.Storm });
			SceneData.Set(p, "m_iTemperatureDayMin", winter ? -10 : 10);
			SceneData.Set(p, "m_iTemperatureDayMax", winter ? 0 : 25);
			SceneData.Set(p, "m_fSnownessMax", winter ? 1f : 0f);
		});
	}

	// A window under the canvas, closed.
	internal static T Window<T>(GameObject canvas, string name) where T : Component
	{
		var go = Child(canvas, name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// A component that stays asleep, registered as its class's instance (if it has one) as the scene's
	// order would leave it. It is held outside the scene, so no search of the scene (a save) meets it
	// and nothing that switches its object on wakes it.
	public static T Inactive<T>(string name) where T : Component
	{
		var component = SceneData.CreatePrefab(name).AddComponent<T>();
		const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		var property = typeof(T).GetProperty("Instance", statics);
		if (property != null)
			property.SetValue(null, component);
		else
			(typeof(T).GetField("Instance", statics) ?? typeof(T).GetField("ms_Instance", statics))?.SetValue(null, component);
		return component;
	}

	// A scene object created asleep, to be filled with its scene data before it wakes.
	internal static T Asleep<T>() where T : Component
	{
		return Asleep(typeof(T).Name).AddComponent<T>();
	}

	internal static GameObject Asleep(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	// A UI script's unset serialized references, each to a child of its own as its scene object holds
	// them: objects and graphics live, other scripts asleep but for the item slots the windows fill;
	// arrays of engine parts get two, of the game's parts none. The game's scripts among them are
	// filled in turn, `levels` deep; an item slot is a button the gamepad reaches.
	internal static T Fill<T>(T ui, int levels = 0) where T : MonoBehaviour
	{
		if (ui is GUIItemSlot)
		{
			ui.gameObject.AddComponent<Button>();
			ui.gameObject.AddComponent<ControllerNavigationElement>();
		}
		for (Type t = ui.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				Type type = field.FieldType;
				if (field.GetCustomAttribute<SerializeField>() == null || field.GetValue(ui) != null)
					continue;
				if (type.IsArray && (type == typeof(GameObject[]) || typeof(Component).IsAssignableFrom(type.GetElementType())))
				{
					int count = type.GetElementType().Assembly == typeof(Player).Assembly ? 0 : 2;
					var parts = Array.CreateInstance(type.GetElementType(), count);
					for (int i = 0; i < count; i++)
					{
						var go = UIChild(ui.gameObject, field.Name + i);
						parts.SetValue(type == typeof(GameObject[]) ? go.AddComponent<Button>().gameObject : go.AddComponent(type.GetElementType()), i);
					}
					field.SetValue(ui, parts);
				}
				else if (type == typeof(GameObject))
					field.SetValue(ui, UIChild(ui.gameObject, field.Name));
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				{
					var child = UIChild(ui.gameObject, field.Name);
					child.SetActive(!typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(Graphic).IsAssignableFrom(type) || type == typeof(GUIItemSlot));
					var part = child.AddComponent(type);
					field.SetValue(ui, part);
					if (part is MonoBehaviour script && type.Assembly == typeof(Player).Assembly && levels > 0)
						Fill(script, levels - 1);
				}
			}
		return ui;
	}

	internal static GameObject UIChild(GameObject parent, string name)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		ms_Roots.Add(go);
		return go;
	}

	internal static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}
