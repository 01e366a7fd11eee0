using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// A deer shot and slaughtered into meat and skin; two baited traps, the one in the forest
// catches its animal after the days and the wake-up, the one in the meadow nothing.
public class HuntingTests
{
	[Fact]
	public void ShootAndSlaughterADeerAndTrapAnother()
	{
		GameScene.Open();
		Hud();
		ItemData carcass = GameScene.Kind("DeadDeer"), meat = GameScene.Kind("Venison"), skin = GameScene.Kind("DeerSkin");
		ItemData bullet = GameScene.Kind("Bullet"), apple = GameScene.Kind("Apple");
		GameObject deerPrefab = Deer(carcass, apple);
		var animals = Wild(deerPrefab);
		var deer = UnityEngine.Object.Instantiate(deerPrefab, new Vector3(0f, 0f, 30f), Quaternion.identity);
		var gun = (Gun)GameScene.Inventory.Equip(Gun(bullet));
		var bench = Bench(carcass, meat, skin);
		GameScene.Frames(2);

		// One shot from the loaded rifle; what the bullet's hit on the deer deals kills it.
		gun.Use();
		Assert.Equal(0, gun.GetNumberOfBulletsInMagazine);
		var health = deer.GetComponent<AIHealth>();
		Assert.True(health.DealDamage(health.HP, AIHealth.Mode.Bullet, true));
		// Refused: a second after, the empty rifle does not fire, the player says he is out of ammunition.
		GameScene.Frames(70);
		gun.Use();
		Assert.Equal(LocalizedTexts.Get("OutOfAmmo"), GameScene.Said);

		// The carcass on the bench: the work runs its hour of game time, then the meat and the skin are in the backpack.
		bench.ForceUsingAnimalDead(deer.GetComponent<AnimalDead>());
		bench.OnBegin();
		GameScene.Frames(600);
		Assert.Equal(SlaughterBench.Mode.Empty, bench.CurrentMode);
		Assert.Equal(4, GameScene.Inventory.GetNumberOfItems(meat));
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(skin));
		Assert.False(deer);

		// Two traps baited with apples, one in the forest, one in the meadow; four months on, the
		// morning after finds a deer dead in the forest trap and the meadow trap still waiting.
		var traps = new[] { new Vector3(150f, 0f, 150f), new Vector3(-150f, 0f, -150f) }.Select(at => Trap(at, apple)).ToArray();
		Assert.Equal(traps, animals.GetTrapManager.GetActiveTraps);
		GameScene.Time.ForceTimePeriodChange(4);
		foreach (var trap in traps)
			trap.OnGetUp();
		Assert.False(traps[0].GetIsActive);
		Assert.Null(traps[0].Bait);
		var caught = Assert.Single(UnityEngine.Object.FindObjectsOfType<AIDeer>());
		Assert.Equal(traps[0].transform.position, caught.transform.position);
		Assert.Equal(AIHealth.HealthState.Dead, caught.GetComponent<AIHealth>().StateHealth);
		// Refused: out of the forest the trap catches nothing, however long it waits.
		Assert.True(traps[1].GetIsActive);
		Assert.Equal(1, traps[1].GetoverallStatus);
		Assert.Empty(Engine.Exceptions);
	}

	// A rifle holding two rounds fires one; reload pressed with no ammunition in the backpack, the
	// round left still fires.
	[Fact]
	public void ReloadWithNoAmmunitionLeavesTheLastRoundToFire()
	{
		GameScene.Open();
		Hud();
		ItemData rifle = Gun(GameScene.Kind("Bullet"));
		SceneData.Set(rifle.ItemPrefab, "_bulletsPerMagazine", 2);
		var gun = (Gun)GameScene.Inventory.Equip(rifle);
		GameScene.Frames(2);

		gun.Use();
		Assert.Equal(1, gun.GetNumberOfBulletsInMagazine);
		gun.TryReload();
		GameScene.Frames(70);
		gun.Use();
		Assert.Equal(0, gun.GetNumberOfBulletsInMagazine);
		Assert.Empty(Engine.Exceptions);
	}

	// A trap in the forest set with no bait catches after the months; set again on the spot, still
	// with no bait, it waits afresh instead of catching the next morning.
	[Fact]
	public void TrapSetAgainAfterACatchWaitsAgain()
	{
		GameScene.Open();
		Hud();
		var animals = Wild(Deer(GameScene.Kind("DeadDeer"), GameScene.Kind("Apple")));
		// A forest where only deer are to be had.
		animals.AnimalsPossibleSpawn.RemoveAll(a => a.NameOfAnimal != "stag");
		GameScene.Frames(10);
		var trap = Trap(new Vector3(150f, 0f, 150f), null);
		GameScene.Time.ForceTimePeriodChange(4);
		trap.OnGetUp();
		Assert.False(trap.GetIsActive);
		trap.SetTrap();
		GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.AddDays(1));
		trap.OnGetUp();
		Assert.True(trap.GetIsActive);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<AIDeer>());
		Assert.Empty(Engine.Exceptions);
	}

	// Work on the bench broken off (the windows closed) is on hold; saved and loaded, the bench is on
	// hold again, keeps the carcass, and resumed gives the meat.
	[Fact]
	public void SlaughterOnHoldIsLoadedOnHold()
	{
		GameScene.Open();
		Hud();
		ItemData carcass = GameScene.Kind("DeadDeer"), meat = GameScene.Kind("Venison"), skin = GameScene.Kind("DeerSkin");
		GameObject deerPrefab = Deer(carcass, GameScene.Kind("Apple"));
		Wild(deerPrefab);
		// The save system's categories the bench finds the loaded carcass and its animal in.
		var categories = SaveFileManager.Instance.LoadAssetsFromResource.PrefabsLoadByCategory;
		categories.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Forest Animals", c => c.ListOfPrefabs.Add(deerPrefab)));
		categories.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Dead Animals", c => c.ListOfPrefabs.Add(carcass.ItemPrefab.gameObject)));
		var deer = UnityEngine.Object.Instantiate(deerPrefab, new Vector3(0f, 0f, 30f), Quaternion.identity);
		var bench = Bench(carcass, meat, skin);
		GameScene.Frames(2);
		bench.ForceUsingAnimalDead(deer.GetComponent<AnimalDead>());
		bench.OnBegin();
		GameScene.Frames(30);
		GUIManager.Instance.CloseAllWindows();
		Assert.Equal(SlaughterBench.Mode.OnHold, bench.CurrentMode);

		var loaded = Bench(carcass, meat, skin);
		GameScene.Frames(1);
		loaded.LoadInformation(bench.SaveInformation());
		Assert.Equal(SlaughterBench.Mode.OnHold, loaded.CurrentMode);
		var use = new List<Interaction>();
		loaded.GetInteractions(use);
		GameScene.Player.OnInteraction(Assert.Single(use));
		GUIManager.Instance.CloseAllWindows();
		Assert.NotNull(loaded.CurrentAnimal);
		GameScene.Player.OnInteraction(use[0]);
		loaded.OnResume();
		GameScene.Frames(600);
		Assert.Equal(SlaughterBench.Mode.Empty, loaded.CurrentMode);
		Assert.Equal(4, GameScene.Inventory.GetNumberOfItems(meat));
		Assert.Empty(Engine.Exceptions);
	}

	// The wild: the world grid of 4 x 4 cells with a forest in its far corner, out of the player's
	// reach, what animals live by (health, time slicing, paths), and the animals manager with its
	// pools (in a holder asleep) and the deer among them.
	static AnimalsManager Wild(GameObject deer)
	{
		BiomCellScriptableObject forest = ForagingTests.Biom("Forest"), meadow = ForagingTests.Biom("Field");
		var cells = Enumerable.Repeat(meadow, 16).ToArray();
		cells[15] = forest;
		ForagingTests.World(cells);
		new GameObject("TimeSlicerAnimals").AddComponent<TimeSlicerAnimals>();
		var paths = new GameObject("AStarPathManager");
		paths.SetActive(false);
		SceneData.Set(paths.AddComponent<AStarPathManager>(), "_animalStuckHandler", paths.AddComponent<AnimalsStuckHandler>());
		paths.SetActive(true);
		new GameObject("AStarGraphMask").AddComponent<AStarGraphMask>().Graphs = new List<AStarGraphMask.GraphCordinatesAndMask>();
		var days = new[] { typeof(FirstDayDirector), typeof(SecondDayDirector), typeof(ThirdDayDirector), typeof(FourthDayDirector), typeof(FifthDayDirector) };
		for (int i = 0; i < days.Length; i++)
			SceneData.Set(GameManager.Instance, "_day0" + (i + 1), GameScene.Asleep(days[i].Name).AddComponent(days[i]));
		SceneData.Set(GameScene.Player.gameObject.AddComponent<MoralitySystem>(), "m_AllActions", new[] { new MoralityAction { m_iType = MoralityActionType.KillAnimalWithTrap, m_iInfluence = -1 } });
		SaveFileManager.Instance.LoadAssetsFromResource.PrefabsLoadByCategory.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Home Animals", null));
		var go = new GameObject("AnimalsManager");
		go.SetActive(false);
		GameScene.UIChild(go, "HomePosition");
		var pools = GameScene.UIChild(go, "Pools");
		pools.SetActive(false);
		var manager = go.AddComponent<AnimalsManager>();
		var wild = new List<AnimalsManager.AnimalInfoPossibleToSpawn>();
		foreach (string pool in new[] { "boar", "crow", "stag", "doe", "fox" })
		{
			SceneData.Set(manager, "_bufor" + char.ToUpper(pool[0]) + pool.Substring(1), GameScene.UIChild(pools, pool).transform);
			wild.Add(new AnimalsManager.AnimalInfoPossibleToSpawn { NameOfAnimal = pool, GameObjectAnimal = pool == "stag" ? deer : Other(pool) });
		}
		SceneData.Set(manager, "_animalsPossibleSpawn", wild);
		SceneData.Set(manager, "_specialAnimalPrefabs", new[] { Other("BoarWhite"), Other("DeerStagWhite"), Other("FoxWhite") });
		go.SetActive(true);
		return manager;
	}

	static GameObject Other(string name)
	{
		var prefab = SceneData.CreatePrefab(name);
		prefab.SetActive(false);
		SceneData.Set(prefab.AddComponent<AIBoarV2>(), "_favouriteFood", new ItemData[0]);
		return prefab;
	}

	// A deer of the forest with the carcass it leaves and the food it likes.
	static GameObject Deer(ItemData carcass, ItemData food)
	{
		var prefab = SceneData.CreatePrefab("Deer");
		prefab.AddComponent<Animator>();
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<AudioSource>();
		prefab.AddComponent<Pathfinding.Seeker>();
		SceneData.Set(prefab.AddComponent<CustomAIPath>(), "_pointRaycast", prefab.transform);
		GameScene.UIChild(prefab, "DebugState").AddComponent<DebugAnimalState>().gameObject.SetActive(false);
		var dead = prefab.AddComponent<AnimalDead>();
		dead.DeadItemData = carcass;
		SceneData.Set(dead, "m_Loot", new Ingredient[0]);
		var health = prefab.AddComponent<AnimalHealth>();
		SceneData.Set(health, "_maxHP", 100);
		foreach (var part in new[] { typeof(HeadAnimal), typeof(TorsoAnimal), typeof(LegsAnimal) })
		{
			var go = GameScene.UIChild(prefab, part.Name);
			go.AddComponent<BoxCollider>();
			var bodyPart = go.AddComponent(part);
			SceneData.Set(bodyPart, "_animalDamage", go.AddComponent<AnimalDamage>());
			SceneData.Set(health, "_" + part.Name.Replace("Animal", "").ToLower(), bodyPart);
		}
		var deer = prefab.AddComponent<AIDeer>();
		SceneData.Set(deer, "_nameOfAnimal", "stag");
		SceneData.Set(deer, "_favouriteFood", new[] { food });
		SceneData.Set(deer, "_dirtLevelMaterial", new object[0]);
		SceneData.Set(deer, "_isWild", true);
		return prefab;
	}

	// A trap set at a spot and baited (if a bait is given), as the player's setting and the trap
	// window's bait slot do.
	static Trap Trap(Vector3 at, ItemData bait)
	{
		var prefab = SceneData.CreatePrefab("HuntingTrap");
		var trap = prefab.AddComponent<Trap>();
		SceneData.Set(trap, "_clavsAnimator", prefab.AddComponent<Animator>());
		SceneData.Set(trap, "_collider", prefab.AddComponent<BoxCollider>());
		SceneData.Set(trap, "_animalInfo", new GameObject[0]);
		var data = SceneData.CreateAsset<ItemData>("HuntingTrap", d =>
		{
			SceneData.Set(d, "_itemPrefab", trap);
			SceneData.Set(d, "_isContainter", true);
		});
		SaveFileManager.Instance.ItemDatas.Add(data);
		SceneData.Set(trap, "_itemData", data);
		trap = UnityEngine.Object.Instantiate(trap, at, Quaternion.identity);
		GameScene.Frames(1);
		trap.SetTrap();
		if (bait == null)
			return trap;
		var food = GameScene.NewItem(bait);
		trap.ItemContainer.AddItem(food);
		trap.SetBait(food);
		return trap;
	}

	// A hunting rifle that holds one round and starts loaded.
	static ItemData Gun(ItemData ammunition)
	{
		var prefab = SceneData.CreatePrefab("Rifle");
		prefab.AddComponent<AudioSource>();
		var gun = prefab.AddComponent<Gun>();
		var data = SceneData.CreateAsset<ItemData>("Rifle", d => SceneData.Set(d, "_itemPrefab", gun));
		SaveFileManager.Instance.ItemDatas.Add(data);
		SceneData.Set(gun, "_itemData", data);
		SceneData.Set(gun, "_startsLoaded", true);
		SceneData.Set(gun, "_ammunitionItem", ammunition);
		SceneData.Set(gun, "_muzzleFlashEffect", GameScene.UIChild(prefab, "MuzzleFlash").AddComponent<ParticleSystem>().gameObject);
		SceneData.Set(gun, "_recoilCurve", new AnimationCurve(new Keyframe(0f, 1f)));
		return data;
	}

	// The slaughter bench with its table slot, and its recipe for the deer (the game's resources).
	static SlaughterBench Bench(ItemData carcass, ItemData meat, ItemData skin)
	{
		Engine.RegisterResource("Recipes/Slaughter/Deer", SceneData.CreateAsset<CraftingRecipe>("Deer", r =>
		{
			SceneData.Set(r, "_craftingStationType", CraftingStation.Type.Slaughter);
			SceneData.Set(r, "m_RequiredIngredients", new[] { new Ingredient(carcass, 1) });
			SceneData.Set(r, "m_ResultingItems", new[] { new Ingredient(meat, 4), new Ingredient(skin, 1) });
		}));
		var go = new GameObject("SlaughterBench");
		go.SetActive(false);
		var table = GameScene.UIChild(go, "Table");
		table.AddComponent<AudioSource>();
		var bench = go.AddComponent<SlaughterBench>();
		SceneData.Set(bench, "m_Slots", new[] { table.AddComponent<CraftingSlot>() });
		SceneData.Set(bench, "m_tCamPoints", new[] { GameScene.UIChild(go, "CamPoint").transform });
		go.SetActive(true);
		return bench;
	}

	// What hunting and fishing go through beyond the common scene: the knowledge base (its hints
	// off), the item grabber, the rifle's crosshair, and the inventory and slaughter windows.
	internal static void Hud()
	{
		GUIKnowledgeBase.Instance = GameScene.Asleep<GUIKnowledgeBase>();
		SceneData.Set(GUIKnowledgeBase.Instance, "m_bStopShowing", true);
		GUIItemContextMenu.Instance = GameScene.Asleep<GUIItemContextMenu>();
		Engine.RegisterResource("CameraProfiles/GunFPP", ScriptableObject.CreateInstance<CameraProfile>());
		// The first-person profile the camera goes back to when the gun is put away.
		SceneData.Set(CameraController.Instance, "_fpp", ScriptableObject.CreateInstance<CameraProfile>());
		var gui = GUIManager.Instance;
		var canvas = GUIInteractions.Instance.transform.parent.gameObject;
		var grabber = GameScene.Fill(GameScene.Asleep<GUIItemGrabber>(), 2);
		grabber.transform.SetParent(canvas.transform);
		grabber.gameObject.SetActive(true);
		var crosshair = GameScene.Fill(GameScene.UIChild(canvas, "Crosshair").AddComponent<GUICrosshairGun>(), 2);
		foreach (string arm in new[] { "_top", "_right", "_down", "_left" })
			((Component)SceneData.Get(crosshair, arm)).gameObject.AddComponent<Image>();
		crosshair.StartInit();
		SceneData.Set(gui, "_guiCrosshairGun", crosshair);
		var windows = new GUIWindow[] { Window<GUIInventory>(canvas, "Inventory"), Window<GUISlaughter>(canvas, "Slaughter"), Window<GUIAmountSlider>(canvas, "AmountSlider", false), Window<GUIShop>(canvas, "Shop", false) };
		SceneData.Set(gui, "_gUIItemContextMenu", GUIItemContextMenu.Instance);
		GameScene.UIChild((GameObject)SceneData.Get(windows[0], "m_CarriedWeight"), "Stats").AddComponent<TextMeshProUGUI>();
		SceneData.Set(windows[0], "m_OptionButtons", new[] { GameScene.UIChild(windows[0].gameObject, "Option0"), GameScene.UIChild(windows[0].gameObject, "Option1") }.Select(o => o.AddComponent<Button>().gameObject).ToArray());
		SceneData.Set(gui, "_inventory", windows[0]);
		SceneData.Set(gui, "_guiSlaughter", windows[1]);
		SceneData.Set(gui, "_guiAmountSlider", windows[2]);
		SceneData.Set(gui, "_guiShop", windows[3]);
		((List<GUIWindow>)SceneData.Get(gui, "_allWindows")).AddRange(windows);
		foreach (var panel in new[] { "m_ReadyToWork", "m_Progress" })
		{
			var results = GameScene.UIChild((GameObject)SceneData.Get(windows[1], panel), "Results");
			GameScene.UIChild(GameScene.UIChild(results, "TopBar"), "Label").AddComponent<TextMeshProUGUI>();
			GameScene.UIChild(results, "FabTimeValue").AddComponent<TextMeshProUGUI>();
			GameScene.UIChild(results, "Cancel").AddComponent<ControllerNavigationElement>();
			GameScene.UIChild(results, "Resume").AddComponent<ControllerNavigationElement>();
			var items = GameScene.UIChild(results, "Items");
			for (int i = 0; i < 2; i++)
			{
				var item = GameScene.UIChild(items, "Item" + i);
				GameScene.UIChild(item, "Icon").AddComponent<Image>();
				GameScene.UIChild(item, "Amount").AddComponent<TextMeshProUGUI>();
			}
		}
	}

	static T Window<T>(GameObject canvas, string name, bool fill = true) where T : GUIWindow
	{
		var go = GameScene.UIChild(canvas, name);
		go.SetActive(false);
		go.AddComponent<ControllerNavigation>();
		var window = go.AddComponent<T>();
		if (fill)
			GameScene.Fill(window, 1);
		window.StartInit();
		return window;
	}
}
