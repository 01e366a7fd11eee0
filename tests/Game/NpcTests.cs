using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class NpcTests
{
	// A villager with the gifts she likes and their worth, her AI parts as her prefab holds them.
	static AINPC Villager(string name, params Ingredient[] gifts)
	{
		Engine.RegisterResource("NPCProperties/Default", SceneData.CreateAsset<NPCPropertiesScriptableObject>("Default", p =>
		{
			p.TurnRateCurve = new AnimationCurve(new Keyframe(0f, 90f));
			p.RequiredDistance = 0.5f;
		}));
		var go = new GameObject(name);
		go.SetActive(false);
		go.AddComponent<CapsuleCollider>();
		var debug = new GameObject("DebugState");
		debug.transform.SetParent(go.transform, false);
		debug.SetActive(false);
		debug.AddComponent<DebugAnimalState>();
		go.AddComponent<Animator>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<Pathfinding.Seeker>();
		SceneData.Set(go.AddComponent<RMCustomAIPath>(), "_pointRaycast", go.transform);
		var health = go.AddComponent<AIHealth>();
		foreach (var part in new[] { typeof(HeadAnimal), typeof(TorsoAnimal), typeof(LegsAnimal) })
		{
			var body = new GameObject(part.Name);
			body.transform.SetParent(go.transform, false);
			body.AddComponent<BoxCollider>();
			var bodyPart = body.AddComponent(part);
			SceneData.Set(bodyPart, "_animalDamage", body.AddComponent<AnimalDamage>());
			SceneData.Set(health, "_" + part.Name.Replace("Animal", "").ToLower(), bodyPart);
		}
		SceneData.Set(go.AddComponent<NPCLookAtPlayer>(), "m_tHead", go.transform.Find("HeadAnimal"));
		go.AddComponent<BodyConnect>().enabled = false;
		var voice = go.AddComponent<NPCSpeakingAbility>();
		SceneData.Set(voice, "m_asMouth", go.AddComponent<AudioSource>());
		SceneData.Set(voice, "m_acMumbles", new AudioClip[1]);
		SceneData.Set(voice, "m_acMumblesShort", new AudioClip[1]);
		var npc = go.AddComponent<AINPC>();
		SceneData.Set(npc, "m_PotentialGifts", gifts);
		return npc;
	}

	// The conversation window, opened for the villager as the player's talk opens it.
	static void Talk(AINPC npc)
	{
		var window = GameScene.Fill(GameScene.Asleep<GUINPCInteraction>());
		window.gameObject.AddComponent<ControllerNavigation>();
		window.gameObject.AddComponent<RectTransform>();
		var button = SceneData.CreatePrefab("ListButton");
		button.AddComponent<Button>();
		foreach (string state in new[] { "Normal", "Highlighted" })
		{
			var part = new GameObject(state);
			part.transform.SetParent(button.transform, false);
			new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(part.transform, false);
		}
		SceneData.Set(window, "m_ListButtonPrefab", button);
		SceneData.Set(GameScene.Inactive<RaceManager>("RaceManager"), "m_AllRaces", new Race[0]);
		SceneData.Set(GUIManager.Instance, "_guiNPCInteraction", window);
		GUIRacing.Instance = GameScene.Fill(GameScene.Asleep<GUIRacing>());
		window.StartInit();
		GUIManager.Instance.OpenNPCInteractionsWindow(npc);
	}

	// The wife's household as the scene holds it: her spots by the house, the pantry her fuel chore
	// fills, the NPC buffer that names her and the messages her chores send.
	static Item Household(AINPC wife, ItemData fuel)
	{
		var buffer = GameScene.Asleep<NPCDelayedBuffer>();
		NPCDelayedBuffer.Instance = buffer;
		SceneData.Set(buffer, "_listOfNPCs", new[] { new NPCDelayedBuffer.NPCByString { NPCGO = wife.gameObject, NPCName = "Maria" } });
		SceneData.Set(GUIManager.Instance, "_guiTwitter", GameScene.Fill(GameScene.Asleep<GUITwitter>()));
		SceneData.Set(GUIManager.Instance.GUITwitter, "_categoriesSprites", new GUITwitter.CategorySprite[0]);
		var home = new GameObject("HomePosition");
		SceneData.Set(GameScene.Inactive<AnimalsManager>("AnimalsManager"), "_homePosition", home.transform);
		var crops = GameScene.Inactive<CropManager>("CropManager");
		SceneData.Set(crops, "m_tGrowingParent", crops.transform);
		GameScene.Inactive<AchievementCounter>("AchievementCounter");
		new GameObject("NPCManager").AddComponent<NPCManager>();
		var paths = new GameObject("AStarPathManager");
		paths.SetActive(false);
		SceneData.Set(paths.AddComponent<AStarPathManager>(), "_animalStuckHandler", paths.AddComponent<AnimalsStuckHandler>());
		paths.SetActive(true);
		new GameObject("AStarGraphMask").AddComponent<AStarGraphMask>().Graphs = new System.Collections.Generic.List<AStarGraphMask.GraphCordinatesAndMask>();

		var go = new GameObject("WifeManager");
		go.SetActive(false);
		var manager = go.AddComponent<WifeManager>();
		foreach (string spots in new[] { "_positionsWifeOutside", "_positionsWifeInside" })
		{
			var root = new GameObject(spots);
			new GameObject("Spot").transform.SetParent(root.transform, false);
			SceneData.Set(manager, spots, root.transform);
		}
		var pantry = GameScene.NewItem(GameScene.Kind("Pantry", d => SceneData.Set(d, "_isContainter", true)));
		SceneData.Set(manager, "_storage", pantry);
		go.SetActive(true);
		var task = new GameObject("FuelPantryTask").AddComponent<FuelPantryTask>();
		task.transform.SetParent(wife.transform, false);
		SceneData.Set(wife, "_tasksForWife", new TaskWife[] { task });
		return pantry;
	}

	// What a fist fight brings in: the player's fighting model and the villager's fight moves (the
	// activity's preset), the camera's shaker and its punch presets, the fight bar, the player's body
	// parts the model copies, and the bar that may hold the villager.
	static void FightScene(AINPC npc)
	{
		PhysiologyTests.Body();
		var body = new GameObject("Body");
		foreach (string part in new[] { "Tank_top", "Underwear_bottoms" })
			new GameObject(part).transform.SetParent(body.transform, false);
		SceneData.Set(GameScene.Player.Clothing, "m_tBodyParent", body.transform);
		var model = SceneData.CreatePrefab("KazekFighting");
		model.AddComponent<Animator>();
		model.AddComponent<FightAnimatorEventHandler>();
		foreach (string part in new[] { "Tank_top", "Underwear_Bottoms" })
			new GameObject(part).transform.SetParent(model.transform, false);
		npc.gameObject.AddComponent<FightAnimatorEventHandler>().enabled = false;
		GameScene.Player.ActivityPresetsByActivityType[typeof(FightActivity)] = SceneData.CreateAsset<FightActivityPreset>("Fight", p =>
		{
			p.KazekFightingModel = model;
			p.SuccessPunch = new System.Collections.Generic.List<AudioClip>();
			p.FailPunch = new System.Collections.Generic.List<AudioClip>();
		});
		// The camera the fight moves into the scene wakes there: its crosshair and the intro's ride points.
		CameraController.Instance.gameObject.AddComponent<MilkShake.Shaker>();
		SceneData.Set(CameraController.Instance, "_crosshair", new GameObject("Crosshair"));
		new GameObject("IntroStoryCamPoints");
		var other = SceneData.CreateAsset<PrefabsLoadByCategory>("Other", c =>
		{
			c.ListShakePresets.Add(SceneData.CreateAsset<MilkShake.ShakePreset>("PunchFight", null));
			c.ListShakePresets.Add(SceneData.CreateAsset<MilkShake.ShakePreset>("PunchFightSmall", null));
		});
		SceneData.Set(SaveFileManager.Instance.LoadAssetsFromResource, "_other", other);
		var fightBar = GameScene.Fill(GameScene.Asleep<GUIFight>());
		SceneData.Set(GUIManager.Instance, "GUIFight", fightBar);
		GameScene.Inactive<BarManager>("BarManager");
	}

	// Gifts the villager likes raise relations by their worth and leave the backpack, moving her up the
	// bands; a gift not carried changes nothing. Married, her morning chore is done after its hours,
	// its yield by her relations; a fight with her lowers them.
	[Fact]
	public void GiftsFightsAndTasksMoveRelations()
	{
		GameScene.Open();
		var flowers = GameScene.Kind("Flowers");
		var brandy = GameScene.Kind("Brandy");
		AINPC npc = Villager("Maria_PGR", new Ingredient(flowers, 40f), new Ingredient(brandy, 15f));
		npc.gameObject.SetActive(true);
		Talk(npc);
		Assert.Equal(AINPC.PlayerRelationsLevel.Neutral, npc.GetPlayerRelationsLevel());

		npc.OnGiftFromPlayer(flowers);
		Assert.Equal(0, npc.PlayerRelations);
		GameScene.Backpack.AddItemsFromData(flowers, 2);
		GameScene.Backpack.AddItemsFromData(brandy, 1);
		npc.OnGiftFromPlayer(flowers);
		Assert.Equal(40, npc.PlayerRelations);
		Assert.Equal(AINPC.PlayerRelationsLevel.Friendly, npc.GetPlayerRelationsLevel());
		npc.OnGiftFromPlayer(flowers);
		npc.OnGiftFromPlayer(brandy);
		Assert.Equal(95, npc.PlayerRelations);
		Assert.Equal(AINPC.PlayerRelationsLevel.Cordial, npc.GetPlayerRelationsLevel());
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(flowers) + GameScene.Inventory.GetNumberOfItems(brandy));

		// Married, she does her morning chore after the hours it takes: 50 fuel, 65 when relations are cordial.
		var fuel = GameScene.Kind("Fuel");
		Item pantry = Household(npc, fuel);
		GameScene.Frames(2);
		npc.MakeWife();
		GameScene.Time.BlockTimePeriods(true);
		GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.Date.AddHours(29));
		GameScene.Time.SetTimePassMode(TimePassMode.Sleeping);
		while (GameScene.Time.CurrentDate.Hour < 6)
			GameScene.Frames(1);
		Assert.Equal(0, pantry.ItemContainer.GetNumberOfItems(fuel));
		while (GameScene.Time.CurrentDate.Hour < 7)
			GameScene.Frames(1);
		Assert.Equal(65, pantry.ItemContainer.GetNumberOfItems(fuel));
		Assert.Empty(Engine.Exceptions);

		// A fight picked with her lowers relations by her reaction to it (25): cordial to friendly. (The
		// fight moves the camera under its own point, which wakes the common scene's asleep camera
		// controller; what that needs is none of this job's.)
		FightScene(npc);
		int before = npc.PlayerRelations;
		GameScene.Player.OnInteraction(new Interaction("NPC_Fight", typeof(FightActivity), npc.gameObject));
		Assert.IsType<FightActivity>(GameScene.Player.CurrentActivity);
		Assert.Equal(before - 25, npc.PlayerRelations);
		Assert.Equal(AINPC.PlayerRelationsLevel.Friendly, npc.GetPlayerRelationsLevel());
	}

	// The wife's task window as the game's windows hold it, with the row prefab it makes a row of for
	// each task: icon, name and on/off switch.
	static GUIWife WifeWindow()
	{
		var row = SceneData.CreatePrefab("TaskRow");
		GameScene.UIChild(row, "Icon").AddComponent<Image>();
		GameScene.UIChild(row, "TaskName").AddComponent<TextMeshProUGUI>();
		GameScene.UIChild(row, "Switch").AddComponent<Michsky.UI.Dark.SwitchManager>();
		row.AddComponent<ControllerNavigationElement>();
		var window = GameScene.Asleep<GUIWife>();
		SceneData.Set(window, "_content", GameScene.UIChild(window.gameObject, "Content").transform);
		SceneData.Set(window, "_guiTaskPrefab", row);
		GameScene.Fill(window);
		window.gameObject.AddComponent<ControllerNavigation>();
		((Component)SceneData.Get(window, "_backButton")).gameObject.AddComponent<ControllerNavigationElement>();
		window.StartInit();
		return window;
	}

	// A task switched off in the wife's window is off once the window is closed.
	[Fact]
	public void WifeWindowSwitchesATaskOff()
	{
		GameScene.Open();
		AINPC wife = Villager("Maria_PGR");
		wife.gameObject.SetActive(true);
		Household(wife, GameScene.Kind("Fuel"));
		GameScene.Frames(2);
		wife.MakeWife();
		GUIWife window = WifeWindow();
		window.Open();
		window.GetComponentInChildren<Michsky.UI.Dark.SwitchManager>().isOn = false;
		window.Close();
		Assert.False(wife.GetTasksForWife[0].GetIsTaskActivated);
		Assert.Empty(Engine.Exceptions);
	}

	// The wife's task window, opened for one wife and again after the player has married another with
	// more tasks, shows the new wife's tasks: a row each, and a row switched off switches off her task.
	[Fact]
	public void WifeWindowFollowsANewWife()
	{
		GameScene.Open();
		AINPC first = Villager("Maria_PGR"), second = Villager("Ann_Fruit");
		first.gameObject.SetActive(true);
		second.gameObject.SetActive(true);
		Household(first, GameScene.Kind("Fuel"));
		SceneData.Set(NPCDelayedBuffer.Instance, "_listOfNPCs", new[] { new NPCDelayedBuffer.NPCByString { NPCGO = first.gameObject, NPCName = "Maria" }, new NPCDelayedBuffer.NPCByString { NPCGO = second.gameObject, NPCName = "Ann" } });
		var tasks = new[] { new GameObject("Task1").AddComponent<FuelPantryTask>(), new GameObject("Task2").AddComponent<FuelPantryTask>() };
		SceneData.Set(second, "_tasksForWife", tasks);
		GameScene.Frames(2);
		GUIWife window = WifeWindow();

		first.MakeWife();
		window.Open();
		window.Close();
		second.MakeWife();
		window.Open();
		var switches = window.GetComponentsInChildren<Michsky.UI.Dark.SwitchManager>();
		Assert.Equal(2, switches.Length);
		switches[1].isOn = false;
		window.Close();
		Assert.True(tasks[0].GetIsTaskActivated);
		Assert.False(tasks[1].GetIsTaskActivated);
		Assert.Empty(Engine.Exceptions);
	}
}
