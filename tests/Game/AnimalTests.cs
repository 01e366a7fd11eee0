using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class AnimalTests
{
	[Fact]
	public void BuyBreedFeedCollectMilkAndSicken()
	{
		GameScene.Open();
		object energy = new NutritionalValues();
		SceneData.Set(energy, "_energy", 10f);
		ItemData grain = GameScene.Kind("Grain", d => SceneData.Set(d, "_nutritionValues", energy));
		GameObject hen = Animal<AIChickenV2>("Hen", AIBasic.Sex.Female, grain), rooster = Animal<AIChickenV2>("Rooster", AIBasic.Sex.Male, grain);
		GameObject chick = Animal<AIChickenV2>("Chick", AIBasic.Sex.Female, grain);
		SceneData.Set(hen.GetComponent<AIChickenV2>(), "m_ChildPrefab", chick);
		var manager = Farm(hen, rooster, chick);
		Engine.Run(5);

		// The shop sells the two chickens as livestock: each comes out at a free spot, the price leaves the player's purse.
		ItemData[] wares = { Livestock(hen, 30), Livestock(rooster, 40) };
		var shop = Shop(wares);
		GameScene.Player.ForceAmountMoney(500);
		int money = GameScene.Player.GetMoney;
		foreach (ItemData ware in wares)
		{
			GameScene.Inventory.AddItemsToInventory(ware, 1);
			shop.OnItemsSoldToPlayer(ware, 1);
		}
		Engine.Run(2);
		var chickens = manager.GetLisOfActivesChikens;
		Assert.Equal(2, chickens.Count);
		Assert.Equal(money - 42 - 56, GameScene.Player.GetMoney);
		AIHealth henHealth = chickens[0].GetComponent<AIHealth>();

		// At sleep the rooster makes the hen pregnant; nine days later she wakes with a chick. The feeder stands empty: their hunger grows.
		var feeder = Feeder(hen);
		Sleep(9);
		Assert.Equal(3, chickens.Count);
		Assert.True(henHealth.IsStarving());

		// Grain in the feeder: waking after a night they eat it.
		feeder.ItemContainers[0].AddItemsFromData(grain, 10);
		Sleep(1);
		Assert.True(henHealth.GetHunger < henHealth.MaxHunger / 2);
		Assert.True(feeder.ItemContainers[0].GetNumberOfItems(grain) < 10);

		// At night the hen asks for a place to sleep and is given the nest; waking there fed, she lays four eggs in it, which the player gathers.
		ItemData egg = GameScene.Kind("Egg");
		var nest = Nest(hen, egg);
		var henAI = chickens[0].GetComponent<AIChickenV2>();
		manager.SendPlaceToSleepRequest(henAI);
		Engine.Run(1);
		henAI.RegenResource();
		nest.Harvest();
		Assert.Equal(4, GameScene.Backpack.GetNumberOfItems(egg));

		// A cow in a strawed pen: without an empty bucket in hand she is not milked.
		ItemData milk = GameScene.Kind("MilkBottle");
		var cow = Cow(grain, milk);
		var pen = Pen(cow);
		pen.OnZoneEntered(pen.gameObject, new GameObject("StrawCut"));
		pen.SetArtificialAnimal(cow);
		Engine.Run(5);
		Assert.True(cow.IsInsideStrawedPen());
		var interactions = new List<Interaction>();
		cow.GetInteractions(interactions);
		Interaction milking = interactions.Single(i => i.ActivityType == typeof(MilkingCowActivity));
		GameScene.Player.OnInteraction(milking);
		Engine.Run(1);
		Assert.Null(GameScene.Player.GetComponent<MilkingCowActivity>());
		Assert.True(cow.HasMilk);

		// With one the player kneels by her; once the camera has settled, pulls on alternate udders fill the pail:
		// three bottles, as the pen is strawed.
		GameScene.Inventory.Equip(MilkingScene());
		GameScene.Player.OnInteraction(milking);
		Engine.Run(600);
		for (int pull = 0; cow.HasMilk && pull < 100; pull++)
		{
			Input.TapKey(pull % 2 == 0 ? KeyCode.Mouse0 : KeyCode.Mouse1);
			Engine.Run(30);
		}
		Assert.Equal(3, GameScene.Backpack.GetNumberOfItems(milk));
		Assert.False(cow.HasMilk);

		// A flock of 140 hens (twice the limit) at a new period: about a tenth fall ill, with four days left to live.
		for (int i = 0; i < 140; i++)
			Object.Instantiate(hen);
		Engine.Run(1);
		GameScene.Time.BlockTimePeriods(false);
		GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.Date.AddDays(1).AddHours(7));
		var sick = chickens.Select(c => c.GetComponent<AIAnimal2_0>()).Where(c => c.GetSick).ToList();
		Assert.InRange(sick.Count, 1, 40);
		Assert.All(sick, c => Assert.Equal(AnimalsDiseaseManager.DiseaseLifeExpectency, c.GetCurrentLifeExpectancy));

		Assert.Empty(Engine.Exceptions);
	}

	// A bag of grain used on the feeder it is aimed at is used up into the feeder: one grain in it.
	[Fact]
	public void BagUsedOnAFeederFillsIt()
	{
		GameScene.Open();
		HuntingTests.Hud();
		ItemData grain = GameScene.Kind("Grain");
		GameObject hen = Animal<AIChickenV2>("Hen", AIBasic.Sex.Female, grain);
		Farm(hen);
		var feeder = Feeder(hen);
		var prefab = SceneData.CreatePrefab("GrainBag");
		var bag = prefab.AddComponent<Bag>();
		SceneData.Set(bag, "_animalFood", grain);
		SceneData.Set(bag, "_debugText", new GameObject("DebugText"));
		SceneData.Set(bag, "_nameOfContent", new GameObject("Content").AddComponent<UnityEngine.UI.Text>());
		ItemData kind = GameScene.Kind("GrainBag", d => SceneData.Set(d, "_itemPrefab", bag));
		SceneData.Set(bag, "_itemData", kind);
		Engine.Run(5);

		GameScene.Backpack.AddItemsFromData(kind, 2);
		var held = GameScene.Inventory.Equip(kind);
		SceneData.Set(CameraController.Instance, "AimedAt", feeder.gameObject);
		GameScene.Frames(2);
		held.Use();
		Assert.Equal(1, GameScene.Backpack.GetNumberOfItems(kind));
		Assert.Equal(1, feeder.ItemContainers[0].GetNumberOfItems(grain));
		Assert.Empty(Engine.Exceptions);
	}

	// Saved at night and loaded, the manager keeps the saved night until the clock has run on; once
	// the player has slept through to the morning it is day again.
	[Fact]
	public void NightLoadedEndsAfterSleepingToMorning()
	{
		GameScene.Open();
		var manager = Farm();
		Engine.Run(5);
		GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.Date.AddHours(23));
		Engine.Run(1);
		Assert.True(manager.IsNight);
		manager.LoadInformation(manager.SaveInformation());
		GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.Date.AddDays(1).AddHours(7));
		Engine.Run(1);
		Assert.False(manager.IsNight);
		Assert.Empty(Engine.Exceptions);
	}

	// A nest's stork that died stays dead: waking in autumn and again in spring, no new stork comes
	// to the nest.
	[Fact]
	public void DeadStorkDoesNotComeBack()
	{
		GameScene.Open();
		var prefab = SceneData.CreatePrefab("Stork");
		Body<AIStork>(prefab, "Stork", new ItemData[0]);
		SaveFileManager.Instance.LoadAssetsFromResource.PrefabsLoadByCategory.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Forest Animals", c => c.ListOfPrefabs.Add(prefab)));
		// What a flying animal goes by: the height map (none shipped) and the path managers.
		new GameObject("TerrainHeightMapManager").AddComponent<TerrainHeightMapManager>();
		Paths();
		new GameObject("StorkNest").AddComponent<StorkNest>();
		Engine.Run(2);
		var stork = Assert.Single(Object.FindObjectsOfType<AIStork>());
		stork.GetComponent<AIHealth>().Kill();
		// The player wakes in October, then in April of the year after.
		foreach (var (period, year) in new[] { (9, 1950), (3, 1951) })
		{
			GameScene.Time.SetTimePeriod(period, 7, year);
			Sleep(0);
		}
		Assert.Same(stork, Assert.Single(Object.FindObjectsOfType<AIStork>()));
		Assert.Empty(Engine.Exceptions);
	}

	// Fluffy showing the player a place on day 3 stops and waits for a player who falls 21 units
	// behind, rather than going on to the place.
	[Fact]
	public void FluffyWaitsForAPlayerFallingBehind()
	{
		GameScene.Open();
		var fluffy = Object.Instantiate(Animal<AIFluffy>("Fluffy", AIBasic.Sex.Female, GameScene.Kind("Grain"))).GetComponent<AIFluffy>();
		Farm();
		Engine.Run(5);
		fluffy.Day3Special(true);
		fluffy.SetPointOfInterest(new Vector3(0f, 0f, 100f));
		GameScene.Player.transform.position = new Vector3(0f, 0f, -21f);
		Engine.Run(60);
		Assert.False(fluffy.GetComponent<CustomAIPath>().CanMove);
		Assert.Empty(Engine.Exceptions);
	}

	static AICowV2_0 Cow(ItemData food, ItemData milk)
	{
		var cow = Object.Instantiate(Animal<AICowV2_0>("Cow", AIBasic.Sex.Female, food, false)).GetComponent<AICowV2_0>();
		foreach (string side in new[] { "L", "R" })
		{
			var udder = new GameObject("Udder" + side, typeof(ParticleSystem));
			udder.transform.SetParent(cow.transform);
			SceneData.Set(cow, "_udder" + side, udder.transform);
			SceneData.Set(cow, "_particleUdder" + side, udder.GetComponent<ParticleSystem>());
		}
		SceneData.Set(cow, "_additionalAudioSource", cow.gameObject.AddComponent<AdditionalAudioSource>());
		SceneData.Set(cow, "_milkBottleItemData", milk);
		return cow;
	}

	// What milking goes through: the player's walking (stopped while kneeling), the windows an activity locks, the crop
	// manager a held bucket asks, the activity's preset (the pail and the udder bars) and the milk resources; it
	// gives the empty bucket to hold.
	static ItemData MilkingScene()
	{
		GameScene.Ragdoll();
		GameScene.Player.InputBasedMovementController.enabled = true;
		SceneData.Set(GUIManager.Instance, "_guiMap", GameScene.Inactive<GUIMap>("GUIMap"));
		SceneData.Set(GUIManager.Instance, "_guiBuilding", GameScene.Inactive<GUIBuilding>("GUIBuilding"));
		var crops = GameScene.Inactive<CropManager>("CropManager");
		SceneData.Set(crops, "m_tCellAreaMarkersParent", crops.transform);

		var prefab = SceneData.CreatePrefab("Bucket");
		prefab.AddComponent<BoxCollider>();
		prefab.AddComponent<Rigidbody>();
		var contents = new GameObject("Contents", typeof(Animator));
		contents.transform.SetParent(prefab.transform);
		var bucket = prefab.AddComponent<Bucket>();
		SceneData.Set(bucket, "m_tContentsParent", contents.transform);
		SceneData.Set(bucket, "m_tContentsParentEmpty", contents.transform);
		var data = SceneData.CreateAsset<ItemData>("Bucket", d => SceneData.Set(d, "_itemPrefab", bucket));
		SceneData.Set(bucket, "_itemData", data);
		Engine.RegisterResource("Various/Bucket/BucketContents_Milk", SceneData.CreatePrefab("BucketContents_Milk"));
		Engine.RegisterResource("Various/Bucket/SplashFX_Milk", SceneData.CreatePrefab("SplashFX_Milk").AddComponent<ParticleSystem>().gameObject);

		var preset = ScriptableObject.CreateInstance<MilkingCowActivityPreset>();
		preset.Bucket = prefab;
		preset.UI = SceneData.CreatePrefab("MilkingUI");
		foreach (string side in new[] { "BackGroundLeft", "BackGroundRight" })
		{
			var bar = new GameObject(side);
			bar.transform.SetParent(preset.UI.transform);
			new GameObject("Image", typeof(UnityEngine.UI.Image)).transform.SetParent(bar.transform);
		}
		GameScene.Player.ActivityPresetsByActivityType[typeof(MilkingCowActivity)] = preset;
		return data;
	}

	static AnimalPen Pen(AIAnimal2_0 animal)
	{
		var go = new GameObject("AnimalPen", typeof(Rigidbody), typeof(HingeJoint));
		go.SetActive(false);
		go.AddComponent<Door>();
		var bed = new GameObject("Bed");
		bed.transform.SetParent(go.transform);
		SceneData.Set(bed.AddComponent<PlaceToSleep>(), "_typeOfAnimalPrefab", new[] { animal.gameObject });
		var pen = go.AddComponent<AnimalPen>();
		SceneData.Set(pen, "_placeToSleep", bed.GetComponent<PlaceToSleep>());
		SceneData.Set(pen, "_returnPoint", go.transform);
		SceneData.Set(pen, "_stayPoint", go.transform);
		var straw = new GameObject("StrawFloor", typeof(MeshRenderer));
		straw.transform.SetParent(go.transform);
		SceneData.Set(pen, "m_StrawFloor", straw.GetComponent<MeshRenderer>());
		SceneData.Set(pen, "m_StrawFloorMats", new[] { new Material((Shader)null) });
		go.SetActive(true);
		return pen;
	}

	// What a bed does: the sleep listeners are told, the nights pass, and those there in the morning are told the player got up.
	static void Sleep(int days)
	{
		foreach (var listener in Object.FindObjectsOfType<MonoBehaviour>().OfType<IOnPlayerSleepListener>())
			listener.OnSleep(true);
		for (int day = 0; day < days; day++)
			GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.AddDays(1));
		foreach (var listener in Object.FindObjectsOfType<MonoBehaviour>().OfType<IOnPlayerSleepListener>())
			listener.OnGetUp();
		Engine.Run(2);
	}

	static HarvestAble Nest(GameObject layer, ItemData egg)
	{
		var go = new GameObject("Nest");
		go.SetActive(false);
		SceneData.Set(go.AddComponent<PlaceToSleep>(), "_typeOfAnimalPrefab", new[] { layer });
		var nest = go.AddComponent<HarvestAble>();
		SceneData.Set(nest, "_itemData", egg);
		var eggs = new GameObject("Eggs");
		eggs.transform.SetParent(go.transform);
		SceneData.Set(nest, "_visualRepresentationHarvest", eggs);
		go.SetActive(true);
		return nest;
	}

	static AnimalFoodContainer Feeder(params GameObject[] eaters)
	{
		var go = new GameObject("Feeder");
		go.SetActive(false);
		go.AddComponent<Rigidbody>().isKinematic = true;
		var feeder = go.AddComponent<AnimalFoodContainer>();
		SceneData.Set(feeder, "_itemData", GameScene.Kind("Feeder"));
		SceneData.Set(feeder, "_positionsToEat", new GameObject("PositionsToEat").transform);
		SceneData.Set(feeder, "_animals", eaters);
		SceneData.Set(feeder, "_itemContainerTransforms", new[] { go.transform });
		go.SetActive(true);
		return feeder;
	}

	static AnimalShop Shop(params ItemData[] wares)
	{
		var go = new GameObject("AnimalShop");
		go.SetActive(false);
		var shop = go.AddComponent<AnimalShop>();
		var stock = GameScene.NewItem(GameScene.Kind("AnimalShopStock", d => SceneData.Set(d, "_isContainter", true)));
		stock.name = "AnimalShopStock";
		stock.transform.SetParent(go.transform);
		var spots = new List<Transform>();
		for (int i = 0; i < wares.Length; i++)
		{
			spots.Add(new GameObject("Spot" + i).transform);
			spots[i].SetParent(go.transform);
		}
		SceneData.Set(shop, "m_tAnimalSpawnPoints", spots);
		var stockList = new List<Ingredient>();
		foreach (ItemData ware in wares)
			stockList.Add(new Ingredient(ware, 1));
		SceneData.Set(shop, "m_DefaultStock", stockList);
		SceneData.Set(shop, "m_ImprovedStock", new Ingredient[0]);
		SceneData.Set(shop, "m_BestStock", new Ingredient[0]);
		// The shop's area, loaded with it: a setup with no trader.
		var setup = new GameObject("AnimalShopSetup").AddComponent<AnimalShopSetup>();
		foreach (string objects in new[] { "m_TraderNPCs", "m_InternalLights", "m_ExternalLights" })
			SceneData.Set(setup, objects, new GameObject[0]);
		SceneData.Set(GUIManager.Instance, "_guiShop", GameScene.Inactive<GUIShop>("GUIShop"));
		SceneData.Set(shop, "m_Setup", setup);
		go.SetActive(true);
		Engine.Run(1);
		return shop;
	}

	static ItemData Livestock(GameObject animal, int price)
	{
		var prefab = SceneData.CreatePrefab("LIVESTOCK_" + animal.name);
		var trade = prefab.AddComponent<LivestockTradeItem>();
		SceneData.Set(trade, "m_SpawnPrefab", animal);
		var data = SceneData.CreateAsset<ItemData>(prefab.name, d =>
		{
			SceneData.Set(d, "_itemPrefab", trade);
			SceneData.Set(d, "_price", price);
		});
		SceneData.Set(trade, "_itemData", data);
		SaveFileManager.Instance.ItemDatas.Add(data);
		return data;
	}

	// A farm animal's prefab as the scene's save categories hold it.
	static GameObject Animal<T>(string name, AIBasic.Sex sex, ItemData food, bool small = true) where T : AIAnimal2_0
	{
		var prefab = SceneData.CreatePrefab(name);
		var animal = Body<T>(prefab, name, new[] { food }, small);
		SceneData.Set(animal, "_sex", sex);
		if (!small)
		{
			var stimpack = new GameObject("Stimpack", typeof(ParticleSystem));
			stimpack.transform.SetParent(prefab.transform);
			var fog = stimpack.AddComponent<ParticleSystemRenderer>();
			fog.sharedMaterial = new Material((Shader)null);
			stimpack.SetActive(false);
			SceneData.Set(stimpack.AddComponent<StimpackParticles>(), "_particleRenderer", fog);
			stimpack.SetActive(true);
			SceneData.Set(animal, "_stimpackParticles", stimpack.GetComponent<StimpackParticles>());
		}
		return prefab;
	}

	// An animal's parts on its object: movement, path, health with its body parts, and its script.
	internal static T Body<T>(GameObject go, string name, ItemData[] food, bool small = true) where T : AIAnimal2_0
	{
		go.AddComponent<Animator>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<AudioSource>();
		go.AddComponent<Pathfinding.Seeker>();
		SceneData.Set(go.AddComponent<CustomAIPath>(), "_pointRaycast", go.transform);
		SceneData.Set(go.AddComponent<AnimalDead>(), "m_Loot", new Ingredient[0]);
		var debug = new GameObject("DebugState");
		debug.transform.SetParent(go.transform);
		debug.SetActive(false);
		debug.AddComponent<DebugAnimalState>();
		var health = go.AddComponent<AIHealth>();
		SceneData.Set(health, "_maxHP", 100);
		foreach (var part in new[] { typeof(HeadAnimal), typeof(TorsoAnimal), typeof(LegsAnimal) })
		{
			var child = new GameObject(part.Name);
			child.transform.SetParent(go.transform);
			child.AddComponent<BoxCollider>();
			var bodyPart = child.AddComponent(part);
			SceneData.Set(bodyPart, "_animalDamage", child.AddComponent<AnimalDamage>());
			SceneData.Set(health, "_" + part.Name.Replace("Animal", "").ToLower(), bodyPart);
		}
		var animal = go.AddComponent<T>();
		SceneData.Set(animal, "_dirtLevelMaterial", new object[0]);
		SceneData.Set(animal, "_nameOfAnimal", name);
		SceneData.Set(animal, "_favouriteFood", food);
		SceneData.Set(animal, "_isSmall", small);
		return animal;
	}

	// What the farm holds for its animals: the managers, the wild animals' pools and the save categories.
	static AnimalsManager Farm(params GameObject[] homeAnimals)
	{
		SaveFileManager.Instance.LoadAssetsFromResource.PrefabsLoadByCategory.Add(SceneData.CreateAsset<PrefabsLoadByCategory>("Home Animals", c => c.ListOfPrefabs.AddRange(homeAnimals)));
		new GameObject("TimeSlicerAnimals").AddComponent<TimeSlicerAnimals>();
		var states = new GameObject("KazioStates");
		states.SetActive(false);
		states.AddComponent<CharacterState_LeadingHorse>();
		states.AddComponent<KazioStates>();
		states.SetActive(true);
		GameScene.Inactive<MarketManager>("MarketManager");
		var days = new[] { typeof(FirstDayDirector), typeof(SecondDayDirector), typeof(ThirdDayDirector), typeof(FourthDayDirector), typeof(FifthDayDirector) };
		for (int i = 0; i < days.Length; i++)
		{
			var day = new GameObject(days[i].Name);
			day.SetActive(false);
			SceneData.Set(GameManager.Instance, "_day0" + (i + 1), day.AddComponent(days[i]));
		}
		Paths();
		new GameObject("AnimalsDiseaseManager").AddComponent<AnimalsDiseaseManager>();
		SceneData.Set(GUIManager.Instance, "_guiTwitter", GameScene.Inactive<GUITwitter>("GUITwitter"));
		GameScene.Player.Physiology.enabled = true;
		var go = new GameObject("AnimalsManager");
		go.SetActive(false);
		new GameObject("HomePosition").transform.SetParent(go.transform);
		var manager = go.AddComponent<AnimalsManager>();
		var wild = new List<AnimalsManager.AnimalInfoPossibleToSpawn>();
		foreach (string pool in new[] { "boar", "crow", "stag", "doe", "fox" })
		{
			var t = new GameObject(pool).transform;
			t.SetParent(go.transform);
			SceneData.Set(manager, "_bufor" + char.ToUpper(pool[0]) + pool.Substring(1), t);
			wild.Add(new AnimalsManager.AnimalInfoPossibleToSpawn { NameOfAnimal = pool, GameObjectAnimal = Wild(pool) });
		}
		SceneData.Set(manager, "_animalsPossibleSpawn", wild);
		SceneData.Set(manager, "_specialAnimalPrefabs", new[] { Wild("BoarWhite"), Wild("DeerStagWhite"), Wild("FoxWhite") });
		go.SetActive(true);
		return manager;
	}

	// The path manager and the graph mask the animals' paths use.
	static void Paths()
	{
		var paths = new GameObject("AStarPathManager");
		paths.SetActive(false);
		SceneData.Set(paths.AddComponent<AStarPathManager>(), "_animalStuckHandler", paths.AddComponent<AnimalsStuckHandler>());
		paths.SetActive(true);
		new GameObject("AStarGraphMask").AddComponent<AStarGraphMask>().Graphs = new List<AStarGraphMask.GraphCordinatesAndMask>();
	}

	// The wild animals' pools are filled at the start; they stay asleep in them here.
	static GameObject Wild(string name)
	{
		var prefab = SceneData.CreatePrefab(name);
		prefab.SetActive(false);
		prefab.AddComponent<AIBoarV2>();
		return prefab;
	}
}
