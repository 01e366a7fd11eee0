using System;
using System.Collections.Generic;
using System.Reflection;
using DigitalRuby.WeatherMaker;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WeatherType = WeatherForecast.WeatherType;

// The common part of the game scene as the engine would load it for a new run: the managers, the
// weather, the windows the jobs open and the player with a backpack. Each test of a job inside the
// game starts from Open() and builds what only its job needs in its own file.
static class GameScene
{
	static readonly List<GameObject> ms_Roots = new List<GameObject>();

	public static Player Player => Player.Instance;
	public static Inventory Inventory => Player.Instance.Inventory;
	public static ItemContainer Backpack => Player.Instance.Inventory.Backpack.ItemContainer;
	public static TimeController Time => TimeController.Instance;
	public static TimePeriodPreset[] Periods { get; private set; }

	// A new start of the program on a fresh data folder, then the scene's objects created inactive,
	// their fields set, and woken in scene order.
	public static void Open()
	{
		Launch.FirstRun();
		Engine.RunInitializeOnLoadMethods(typeof(Player).Assembly, false);
		// What the title scene leaves to the game scene: its controller support, the settings and the version.
		Inactive<ControllerSupport>("ControllerSupport");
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

		// Windows sit under the canvas, closed; the manager itself needs every window of the game in
		// its Awake, so it stays asleep and is registered with the windows the jobs open.
		var canvas = Root("GUI");
		canvas.AddComponent<Canvas>();
		var pauseMenu = Window<GUIPauseMenu>(canvas, "PauseMenu");
		var gui = Inactive<GUIManager>("GUIManager");
		SceneData.Set(gui, "_pauseMenu", pauseMenu);
		SceneData.Set(gui, "_guiReqMaterials", Window<GUIReqMaterials>(canvas, "ReqMaterials"));
		SceneData.Set(gui, "_allWindows", new List<GUIWindow> { pauseMenu });
		var interactions = Child(canvas, "Interactions").AddComponent<GUIInteractions>();
		Fill(interactions);
		Child(((GameObject)SceneData.Get(interactions, "_SpaceAction")), "Key").AddComponent<Text>();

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

	// Runs game time: frames of the engine, at its frame delta.
	public static void Frames(int frames)
	{
		Engine.Run(frames);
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
		var inventory = go.AddComponent<Inventory>();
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

	static T Window<T>(GameObject canvas, string name) where T : Component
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

	// A UI script's unset serialized references, each to a child of its own: objects and texts live,
	// other scripts asleep until the job opens them.
	static void Fill(MonoBehaviour ui)
	{
		foreach (var field in ui.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
		{
			if (field.GetCustomAttribute<SerializeField>() == null || field.GetValue(ui) != null)
				continue;
			if (field.FieldType == typeof(GameObject))
				field.SetValue(ui, Child(ui.gameObject, field.Name));
			else if (typeof(Component).IsAssignableFrom(field.FieldType))
			{
				var child = Child(ui.gameObject, field.Name);
				child.SetActive(!typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) || typeof(Graphic).IsAssignableFrom(field.FieldType));
				field.SetValue(ui, child.AddComponent(field.FieldType));
			}
		}
	}

	static GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		ms_Roots.Add(go);
		return go;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}
