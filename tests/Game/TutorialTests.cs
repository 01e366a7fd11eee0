using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
	// The tutorial's panel with a layout per step, and the manager that runs the steps.
	static TutorialGUI TutorialPanel(params string[] layouts)
	{
		var go = new GameObject("TutorialGUI");
		go.SetActive(false);
		foreach (string name in layouts)
		{
			var layout = new GameObject(name).AddComponent<TutorialLayout>();
			layout.transform.SetParent(go.transform, false);
			SceneData.Set(layout, "_animators", new List<Animator>());
		}
		var panel = GameScene.Fill(go.AddComponent<TutorialGUI>());
		// The labels the panel shows sit in its layouts.
		foreach (Transform child in go.transform.Cast<Transform>().ToArray())
			if (!child.GetComponent<TutorialLayout>())
				child.SetParent(go.transform.GetChild(0), false);
		go.SetActive(true);
		new GameObject("TutorialManager").AddComponent<TutorialManager>();
		return panel;
	}

	// The knowledge base window as the scene holds it, with its topics' slides as resources.
	static GUIKnowledgeBase KnowledgeBase(params string[] topics)
	{
		foreach (string topic in topics)
			Engine.RegisterResource("KnowledgeBase/" + topic, SceneData.CreateAsset<KnowledgeBaseData>(topic, d => SceneData.Set(d, "m_SlideImages", new Texture2D[1])));
		var button = SceneData.CreatePrefab("TopicButton");
		button.AddComponent<RectTransform>();
		button.AddComponent<Button>();
		new GameObject("Title").AddComponent<TextMeshProUGUI>().transform.SetParent(button.transform, false);
		var go = new GameObject("KnowledgeBase");
		go.SetActive(false);
		go.AddComponent<CanvasGroup>();
		go.AddComponent<ControllerNavigation>();
		var window = GameScene.Fill(go.AddComponent<GUIKnowledgeBase>());
		GameScene.Fill((TutorialLayoutSlides)SceneData.Get(window, "m_SlideLayout"));
		SceneData.Set(window, "m_ListButtonPrefab", button);
		window.Init();
		return window;
	}

	// The steps run in turn: the welcome screen waits its reading time, then any key moves on to
	// looking around, whose layout and objective show. A topic of the knowledge base opens the first
	// time a job meets it, stopping time, and is known from then on; it does not open again.
	[Fact]
	public void StepsAdvanceOnTheirEventsAndTopicsUnlock()
	{
		GameScene.Open();
		TutorialGUI panel = TutorialPanel("WelcomeScreen", "Mouse");
		GameScene.Frames(1);
		var steps = new Queue<TutorialManager.TutorialConditionInfo>();
		steps.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(WelcomeScreenCondition)));
		steps.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(MouseCondition)));
		TutorialManager.Instance.CreateConditionsQueue(steps);
		GameScene.Frames(60);
		Transform welcome = panel.transform.Find("WelcomeScreen"), mouse = panel.transform.Find("Mouse");
		Input.TapKey(KeyCode.Return);
		GameScene.Frames(1);
		Assert.True(welcome.gameObject.activeSelf);
		GameScene.Frames(90);
		Input.TapKey(KeyCode.Return);
		GameScene.Frames(2);
		Assert.False(welcome.gameObject.activeSelf);
		Assert.True(mouse.gameObject.activeSelf);
		Assert.Equal("?Tutorial_objective_look_around?", ((TextMeshProUGUI)SceneData.Get(panel, "_currentObjectiveText")).text);

		GUIKnowledgeBase knowledge = KnowledgeBase("Welcome", "Workshop");
		Assert.False(knowledge.HasShownTopic("Workshop"));
		knowledge.TryToShowTopic("Workshop");
		Assert.True(knowledge.IsOpened);
		Assert.True(knowledge.HasShownTopic("Workshop"));
		Assert.Equal(0f, Time.timeScale);
		knowledge.Close();
		knowledge.TryToShowTopic("Workshop");
		Assert.False(knowledge.IsOpened);
		Assert.Empty(Engine.Exceptions);
	}

	// The game manager with its eight day directors, asleep until their day, and what the opening day
	// and the free-roam day put in place; the player's body, walking and ragdoll that a day resets.
	static GameManager Directors()
	{
		PhysiologyTests.Body();
		GameScene.Fill(GUIManager.Instance.Map);
		SceneData.Set(GUIManager.Instance, "_inventory", GameScene.Fill(GameScene.Asleep<GUIInventory>()));
		// The player's ragdoll, the walking's camera point and inverse-kinematics parts, which a new day resets.
		Player player = GameScene.Player;
		GameScene.Ragdoll();
		player.gameObject.SetActive(false);
		player.FinalIkInteractionSystem = player.gameObject.AddComponent<RootMotion.FinalIK.InteractionSystem>();
		player.FinalIkGrounder = player.gameObject.AddComponent<RootMotion.FinalIK.Grounder>();
		player.gameObject.SetActive(true);
		// The camera's dolly ride as the asleep camera controller would find it on waking (its ride runs
		// nowhere here: the test calls its stops), the intro's camera profile, the date card, and the
		// windows the game manager hooks.
		SceneData.Set(CameraController.Instance, "_cameraDollyEffect", CameraController.Instance.gameObject.AddComponent<CameraDollyEffect>());
		Engine.RegisterResource("CameraProfiles/Sleeping", SceneData.CreateAsset<CameraProfile>("Sleeping", null));
		var printer = GameScene.Fill(GameScene.Asleep<DatePrinter>());
		var dates = new CanvasGroup[9];
		for (int i = 0; i < dates.Length; i++)
			dates[i] = new GameObject("Day" + i).AddComponent<CanvasGroup>();
		SceneData.Set(printer, "m_Dates", dates);
		SceneData.Set(GUIManager.Instance, "_datePrinter", printer);
		printer.gameObject.SetActive(true);
		SceneData.Set(GUIManager.Instance, "_mainMenu", GameScene.Asleep<GUIMainMenu>());
		SceneData.Set(GUIManager.Instance, "_thankYou", GameScene.Asleep<GUIThankYou>());

		var go = new GameObject("GameManager");
		go.SetActive(false);
		var types = new[] { typeof(ZeroDayDirector), typeof(TutorialDayDirector), typeof(FirstDayDirector), typeof(SecondDayDirector), typeof(ThirdDayDirector), typeof(FourthDayDirector), typeof(FifthDayDirector), typeof(SixthDayDirector) };
		var fields = new[] { "_day00", "_dayTutorial", "_day01", "_day02", "_day03", "_day04", "_day05", "_day06" };
		var manager = go.AddComponent<GameManager>();
		for (int i = 0; i < types.Length; i++)
		{
			var day = new GameObject(types[i].Name);
			day.SetActive(false);
			day.transform.SetParent(go.transform, false);
			SceneData.Set(manager, fields[i], day.AddComponent(types[i]));
		}
		// What every day puts in place: the player's start, the house storage and fridge, the pig and
		// the barn; the free-roam day also its field, terrain and loose items, the sleeping places
		// and the windows and parts it unlocks.
		var pig = Pig();
		var barn = GameScene.Asleep<BarnManager>();
		foreach (DayDirector day in new DayDirector[] { manager.Day00, manager.DayTutorial, manager.Day05 })
		{
			SceneData.Set(day, "playerStartingPosition", new GameObject("PlayerStart").transform);
			SceneData.Set(day, "pigStartingPosition", new GameObject("PigStart").transform);
			SceneData.Set(day, "m_ItemsToEQ", new Ingredient[0]);
			SceneData.Set(day, "m_ItemsToStorage", new Ingredient[0]);
			SceneData.Set(day, "_fridge", GameScene.NewItem(GameScene.Kind("Fridge" + day.name, d => SceneData.Set(d, "_isContainter", true))));
			SceneData.Set(day, "m_HouseStorage", GameScene.NewItem(GameScene.Kind("Storage" + day.name, d => SceneData.Set(d, "_isContainter", true))));
			SceneData.Set(day, "_aiFluffy", pig);
			SceneData.Set(day, "barn", barn);
		}
		FifthDayDirector free = manager.Day05;
		foreach (string part in new[] { "m_StartingItems", "m_FieldMask", "_demoInvisWalls" })
			SceneData.Set(free, part, new GameObject(part));
		var field = new GameObject("FieldModifier");
		field.AddComponent<BoxCollider>();
		SceneData.Set(free, "m_FieldModifier", field.AddComponent<FieldModifier>());
		SceneData.Set(field.GetComponent<FieldModifier>(), "m_iActions", new FieldModifier.Action[0]);
		new GameObject("TerrainManager").AddComponent<TerrainManager>();
		new GameObject("AstarPath").AddComponent<AstarPath>();
		SceneData.Set(manager.DayTutorial, "_placesToSleep", new PlaceToSleep[0]);
		SceneData.Set(GUIManager.Instance, "_guiBuilding", GameScene.Asleep<GUIBuilding>());
		GameScene.Player.gameObject.SetActive(false);
		var alcoholism = GameScene.Player.gameObject.AddComponent<Alcoholism>();
		foreach (string curve in new[] { "m_cNeedToDrinkOverIntensity", "m_cLiverDamageOveralcoholLevel" })
			SceneData.Set(alcoholism, curve, new AnimationCurve(new Keyframe(0f, 0f)));
		GameScene.Player.gameObject.SetActive(true);
		var crops = GameScene.Inactive<CropManager>("CropManager");
		SceneData.Set(crops, "m_Datas", new CropData[0]);
		SceneData.Set(crops, "m_FieldProjectors", new FieldProjector[0]);
		// What the title scene leaves behind: its preloader, which the new game removes.
		GameScene.Inactive<Preloader>("Preloader");
		// This game manager, not the common scene's asleep one, is the scene's.
		typeof(GameManager).GetProperty("Instance").SetValue(null, null);
		return manager;
	}

	// Fluffy the pig, alive in the farm as the animals are.
	static AIFluffy Pig()
	{
		new GameObject("TimeSlicerAnimals").AddComponent<TimeSlicerAnimals>();
		var paths = new GameObject("AStarPathManager");
		paths.SetActive(false);
		SceneData.Set(paths.AddComponent<AStarPathManager>(), "_animalStuckHandler", paths.AddComponent<AnimalsStuckHandler>());
		paths.SetActive(true);
		new GameObject("AStarGraphMask").AddComponent<AStarGraphMask>().Graphs = new List<AStarGraphMask.GraphCordinatesAndMask>();
		var animals = new GameObject("AnimalsManager");
		animals.SetActive(false);
		new GameObject("HomePosition").transform.SetParent(animals.transform);
		var manager = animals.AddComponent<AnimalsManager>();
		foreach (string pool in new[] { "Boar", "Crow", "Stag", "Doe", "Fox" })
		{
			var t = new GameObject(pool).transform;
			t.SetParent(animals.transform);
			SceneData.Set(manager, "_bufor" + pool, t);
		}
		var wild = new List<AnimalsManager.AnimalInfoPossibleToSpawn>();
		foreach (string pool in new[] { "boar", "crow", "stag", "doe", "fox" })
			wild.Add(new AnimalsManager.AnimalInfoPossibleToSpawn { NameOfAnimal = pool, GameObjectAnimal = Wild(pool) });
		SceneData.Set(manager, "_animalsPossibleSpawn", wild);
		SceneData.Set(manager, "_specialAnimalPrefabs", new[] { Wild("BoarWhite"), Wild("DeerStagWhite"), Wild("FoxWhite") });
		SaveFileManager.Instance.LoadAssetsFromResource.PrefabsLoadByCategory.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Home Animals", null));
		animals.SetActive(true);

		var go = new GameObject("Fluffy");
		go.SetActive(false);
		var pig = AnimalTests.Body<AIFluffy>(go, "Fluffy", new ItemData[0]);
		go.SetActive(true);
		return pig;
	}

	// The wild animals' pools are filled at the start; they stay asleep in them.
	static GameObject Wild(string name)
	{
		var prefab = SceneData.CreatePrefab(name);
		prefab.SetActive(false);
		prefab.AddComponent<AIBoarV2>();
		return prefab;
	}

	// A new game with the introduction on starts the opening day: its date, quests and map locked, the
	// date card, then the camera's ride whose stops tell the intro story; at its end the days move on
	// to the tutorial day. Refused: Space does not skip the intro while its button is hidden.
	[Fact]
	public void TheIntroductionRunsTheDaysFromDayZero()
	{
		GameScene.Open();
		ZeroDayDirector zero = Directors().Day00;
		GameManager.ms_iMode = GameManager.Mode.AutostartTutorial;
		try
		{
			zero.transform.parent.gameObject.SetActive(true);
			GameScene.Frames(30);
			GameManager days = GameManager.Instance;
			Assert.True(zero.gameObject.activeSelf);
			Assert.Equal(new DateTime(1954, 5, 20, 12, 0, 0), GameScene.Time.CurrentDate, TimeSpan.FromMinutes(1));
			Assert.True(QuestManager.Instance.IsLocked());

			GameScene.Frames(400);
			Input.TapKey(KeyCode.Space);
			GameScene.Frames(1);
			Assert.True(zero.gameObject.activeSelf);
			var dolly = CameraController.Instance.GetComponent<CameraDollyEffect>();
			Assert.NotNull(dolly.OnCamPositionChanged);
			dolly.OnCamPositionChanged();
			Assert.False(zero.gameObject.activeSelf);
			Assert.False(days.DayTutorial.gameObject.activeSelf);
			Assert.Equal(1, SceneData.Get(DatePrinter.Instance, "m_iDayID"));
			Assert.Empty(Engine.Exceptions);
		}
		finally
		{
			GameManager.ms_iMode = GameManager.Mode.Default;
		}
	}

	// With the introduction off a new game starts at the free-roam day: its date and checkpoint, while
	// the opening and tutorial days stay idle.
	[Fact]
	public void WithoutTheIntroductionTheOpeningDaysStayIdle()
	{
		GameScene.Open();
		GameManager days = Directors();
		GameManager.ms_iMode = GameManager.Mode.AutostartNewGame;
		try
		{
			days.gameObject.SetActive(true);
			GameScene.Frames(30);
			Assert.True(days.Day05.gameObject.activeSelf);
			Assert.False(days.Day00.gameObject.activeSelf || days.DayTutorial.gameObject.activeSelf);
			Assert.Equal(new DateTime(1946, 6, 1, 6, 0, 0), GameScene.Time.CurrentDate, TimeSpan.FromMinutes(1));
			Assert.Equal(Checkpoint.None, days.CurrentCheckpoint);
			Assert.Empty(Engine.Exceptions);
		}
		finally
		{
			GameManager.ms_iMode = GameManager.Mode.Default;
		}
	}

	// The tutorial day's own parts: its lesson manager and panel, the horse in its pen, the field it
	// plows.
	static void TutorialDay(TutorialDayDirector day)
	{
		TutorialPanel("WelcomeScreen");
		SceneData.Set(day, "_tutorialManager", TutorialManager.Instance);
		var horse = GameScene.Asleep("Horse");
		horse.AddComponent<MalbersAnimations.Controller.MAnimal>();
		var ai = AnimalTests.Body<AIHorseV2_0>(horse, "Horse", new ItemData[0], false);
		var stimpack = GameScene.Child(horse, "Stimpack").AddComponent<StimpackParticles>();
		var fog = stimpack.gameObject.AddComponent<ParticleSystemRenderer>();
		fog.sharedMaterial = new Material((Shader)null);
		stimpack.gameObject.AddComponent<ParticleSystem>();
		SceneData.Set(stimpack, "_particleRenderer", fog);
		SceneData.Set(ai, "_stimpackParticles", stimpack);
		SceneData.Set(day, "AIHorse", ai);
		horse.SetActive(true);
		// The player's states, leading the horse among them.
		var states = GameScene.Asleep("KazioStates");
		states.AddComponent<CharacterState_LeadingHorse>();
		states.AddComponent<KazioStates>();
		states.SetActive(true);
		var pen = GameScene.Asleep("AnimalPen");
		pen.AddComponent<BoxCollider>();
		var bed = GameScene.Child(pen, "Bed").AddComponent<PlaceToSleep>();
		SceneData.Set(bed, "_typeOfAnimalPrefab", new[] { horse });
		var stall = pen.AddComponent<AnimalPen>();
		SceneData.Set(stall, "_placeToSleep", bed);
		SceneData.Set(stall, "_returnPoint", pen.transform);
		SceneData.Set(stall, "_stayPoint", pen.transform);
		SceneData.Set(day, "_animalPen", stall);
		SceneData.Set(day, "_allAnimalPens", new[] { stall });
		foreach (string doors in new[] { "_barnDoors", "_houseDoors", "_fenceDoors" })
			SceneData.Set(day, doors, new Door[0]);
		var field = new GameObject("TutorialField");
		field.AddComponent<BoxCollider>();
		SceneData.Set(day, "m_FieldModifier", field.AddComponent<FieldModifier>());
		SceneData.Set(field.GetComponent<FieldModifier>(), "m_iActions", new FieldModifier.Action[0]);
	}

	// A delayed load that finishes after the opening days have ended touches neither: the intro's skip
	// button stays hidden and the item stacks stay usable.
	[Fact]
	public void ALateDelayedLoadLeavesTheEndedOpeningDays()
	{
		GameScene.Open();
		GameManager days = Directors();
		TutorialDay(days.DayTutorial);
		// A stack of the farm's, kept when emptied, with the manager that checks stacks.
		new GameObject("ItemStackManager").AddComponent<ItemStackManager>();
		var stack = GameScene.Asleep<ItemStack>();
		SceneData.Set(stack, "m_bPermanent", true);
		stack.gameObject.SetActive(true);
		GameManager.ms_iMode = GameManager.Mode.AutostartTutorial;
		try
		{
			days.gameObject.SetActive(true);
			GameScene.Frames(430);
			CameraController.Instance.GetComponent<CameraDollyEffect>().OnCamPositionChanged();
			GameScene.Frames(30);
			Assert.True(days.DayTutorial.gameObject.activeSelf);
			Assert.False(stack.ReturnInteraction);
			days.DayTutorial.OnSleep(true);
			MultiSceneManager.Instance.OnDelayedLodingDoneEvent?.Invoke();
			Assert.True(stack.ReturnInteraction);
			Assert.False(GUIInteractions.Instance.IsSpaceActionSet());
			Assert.Empty(Engine.Exceptions);
		}
		finally
		{
			GameManager.ms_iMode = GameManager.Mode.Default;
		}
	}
}
