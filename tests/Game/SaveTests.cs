using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using WeatherType = WeatherForecast.WeatherType;

public class SaveTests
{
	// A save written in the game brings back, through the load the scene's start runs for a
	// selected save, the date, period, weather, money, a backpack item and a manager's string (the
	// income); the autosave is written when its timer runs out, but put off while an activity runs.
	[Fact]
	public void SaveLoadsBackAndAutosaveWaitsForActivities()
	{
		GameScene.Open();
		BuildSavePart();
		var potato = GameScene.Kind("Potato");
		GameScene.Inventory.AddItemsToInventory(potato, 3);
		GameScene.Player.ChangeMoneyViaGameMechanic(250);
		GameScene.Time.SetTimePeriod(6, 14, 1951, 30);
		WeatherForecast.Instance.ForceWeather(WeatherType.Storm);

		string name = SaveFileManager.Instance.SaveGame();
		Assert.True(File.Exists(SaveSystemGame.Path + "/" + name));

		GameScene.Inventory.Clear();
		GameScene.Player.ChangeMoneyViaGameMechanic(50);
		GameScene.Time.ForceTimePeriodChange(-1);
		WeatherForecast.Instance.ForceWeather(WeatherType.ClearSunny);
		SaveFileManager.Instance.LoadSaveFile(name);
		for (int i = 0; i < 1000 && SaveFileManager.IsLoading; i++)
			Engine.Run(1);
		Engine.Run(120); // the loaded weather holds past the forecast's next tick

		Assert.False(SaveFileManager.IsLoading);
		Assert.Equal(6, GameScene.Time.CurrentTimePeriodID);
		Assert.Equal("1951-07-01 14:30", GameScene.Time.CurrentDate.ToString("yyyy-MM-dd HH:mm"));
		Assert.Equal(WeatherType.Storm, WeatherForecast.Instance.CurrentWeatherType);
		Assert.Equal(250, GameScene.Player.GetMoney);
		Assert.Equal(3, GameScene.Backpack.GetNumberOfItems(potato));
		Assert.Equal("0|250|0|0|0|0|0", SendInfoAnalytics.Instance.SaveInformation());

		// The autosave timer runs out: a save marked AutoSave is written and the timer starts again.
		var saves = SaveFileManager.Instance;
		foreach (var file in Directory.GetFiles(SaveSystemGame.Path))
			SaveSystemGame.DeleteSaveFile(Path.GetFileName(file));
		saves.SetTimeAutoSave = 1200f;
		Engine.Run(1);
		var autosave = Assert.Single(Directory.GetFiles(SaveSystemGame.Path));
		Assert.True(SaveSystemGame.Load(Path.GetFileName(autosave)).AutoSave);
		Assert.True((float)SceneData.Get(saves, "_timeAutoSave") < 1f);

		// Refused: while the player holds a bucket of water, the autosave is put off two minutes.
		SaveSystemGame.DeleteSaveFile(Path.GetFileName(autosave));
		GameScene.Player.ForceSetActivity(typeof(HoldingBucketWaterActivity), GameScene.NewItem(GameScene.Kind("BucketWater")).gameObject);
		saves.SetTimeAutoSave = 1200f;
		Engine.Run(1);
		Assert.Empty(Directory.GetFiles(SaveSystemGame.Path));
		Assert.Equal(1080f, (float)SceneData.Get(saves, "_timeAutoSave"), 0.1f);
		Assert.Empty(Engine.Exceptions);
	}

	// A bag that wears with use, raised one level in the backpack, comes back from the save at that
	// level with the room it gives.
	[Fact]
	public void AWearingBagComesBackAtItsLevel()
	{
		GameScene.Open();
		BuildSavePart();
		var bag = GameScene.Kind("Bag", d =>
		{
			SceneData.Set(d, "_isContainter", true);
			SceneData.Set(d, "_isStackable", false);
			SceneData.Set(d, "m_iUsesBeforeBreak", 20);
		});
		SceneData.Set(bag.ItemPrefab, "_unlocksContainerLvl", new[] { new ContainerLvlCost(), new ContainerLvlCost { Cost = 100, CapacityIncrease = 50f } });
		GameScene.Inventory.AddItemToInventory(bag).IncreaseLevel();

		string name = SaveFileManager.Instance.SaveGame();
		GameScene.Inventory.Clear();
		SaveFileManager.Instance.LoadSaveFile(name);
		for (int i = 0; i < 1000 && SaveFileManager.IsLoading; i++)
			Engine.Run(1);

		Item loaded = GameScene.Backpack.GetItemByData(bag);
		Assert.Equal(1, loaded.GetCurrentContainerLvl);
		Assert.Equal(250f, loaded.ItemContainer.GetMaxCapacity);
		Assert.Empty(Engine.Exceptions);
	}

	// The player's morality (40, earned by good deeds) comes back with the save rather than as zero.
	[Fact]
	public void MoralityComesBackWithTheSave()
	{
		GameScene.Open();
		BuildSavePart();
		MoralitySystem morality = GameScene.Player.MoralitySystem;
		SceneData.Set(morality, "m_iMoralityLevel", 40);
		string name = SaveFileManager.Instance.SaveGame();

		SceneData.Set(morality, "m_iMoralityLevel", -20);
		SaveFileManager.Instance.LoadSaveFile(name);
		for (int i = 0; i < 1000 && SaveFileManager.IsLoading; i++)
			Engine.Run(1);

		Assert.False(SaveFileManager.IsLoading);
		Assert.Equal(40, morality.GetMoralityLevel());
		Assert.Empty(Engine.Exceptions);
	}

	// A load begun while a streamed area is still unloading (the player has gone far from it) waits
	// for the unload and then goes on.
	[Fact]
	public void ALoadGoesOnOnceAnUnloadingAreaIsGone()
	{
		GameScene.Open();
		BuildSavePart();
		var streamer = GameScene.Asleep("AreaStreamer");
		SceneData.Set(streamer.AddComponent<MultiSceneManager>(), "m_sSceneNames", new string[0]);
		var area = GameScene.Child(streamer, "ForestArea").AddComponent<MultiSceneArea>();
		SceneData.Set(area, "m_sSceneName", "Forest");
		SceneData.Set(area, "m_ObjectsToNotify", new GameObject[0]);
		SceneData.Set(area, "m_FarObjects", new GameObject[0]);
		streamer.SetActive(true);
		GameScene.Frames(300); // the area by the camera loads and the streamer's start sequence ends
		Assert.Equal(MultiSceneArea.State.Loaded, area.GetState);

		CameraController.Instance.transform.position = new Vector3(1000f, 0f, 0f);
		string name = SaveFileManager.Instance.SaveGame();
		area.Check(CameraController.Instance.transform.position); // the streamer's next poll
		SaveFileManager.Instance.LoadSaveFile(name);
		for (int i = 0; i < 1000 && SaveFileManager.IsLoading; i++)
			Engine.Run(1);

		Assert.False(SaveFileManager.IsLoading);
		Assert.Empty(Engine.Exceptions);
	}

	// The world items grid on a first start with no grid file: the cells are read from the terrain
	// (none is hit here, so each gets the NULL biom) and the grid file is written; the save button
	// builds the same grid again.
	[Fact]
	public void AMissingWorldGridIsGeneratedAndSaved()
	{
		GameScene.Open();
		ForagingTests.Biom("NULL");
		// The grid file's path is fixed when the class is first used, maybe in an earlier test's folder.
		string file = (string)typeof(WorldItemsManager.SaveSystemGrid).GetField("_path", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.Delete(file);
		var go = new GameObject("WorldItemsManager");
		go.SetActive(false);
		var world = go.AddComponent<WorldItemsManager>();
		SceneData.Set(world, "_densityOfGrid", 2);
		SceneData.Set(world, "_origin", 100f);
		SceneData.Set(world, "_isDebugOn", false);
		SceneData.Set(world, "_currentCellDebugPrefab", SceneData.CreatePrefab("CurrentCell"));
		SceneData.Set(world, "_neighboursPrefab", SceneData.CreatePrefab("Neighbour"));
		SceneData.Set(world, "_itemsHandler", GameScene.Child(go, "Items").transform);
		SceneData.Set(world, "_playerExample", GameScene.Player.transform);
		go.SetActive(true);
		GameScene.Frames(2);

		Assert.True(File.Exists(file));
		Assert.All(world.Grid, cell => Assert.Equal("NULL", cell.TypeOfBiom.name));
		Assert.Empty(Engine.Exceptions);

		world.ButtonSaveProcedure();
		Assert.Equal(4, world.Grid.Count);
		Assert.Same(world.Grid[1], world.Grid[0].NeighbourCells[4]);
	}

	// What saving and loading pass through besides the common part: the player's body, the title
	// scene's cloud, the world's item and animal managers, and the area streamer woken as the load
	// needs it.
	static void BuildSavePart()
	{
		var player = GameScene.Player.gameObject;
		var states = new GameObject("KazioStates");
		states.SetActive(false);
		new GameObject("Overburden").AddComponent<CharacterState_Overburden>().transform.SetParent(states.transform);
		states.AddComponent<KazioStates>();
		states.SetActive(true);
		GameScene.Player.Physiology.enabled = true;
		var alcoholism = player.AddComponent<Alcoholism>();
		SceneData.Set(alcoholism, "m_cNeedToDrinkOverIntensity", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(alcoholism, "m_cLiverDamageOveralcoholLevel", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(GameScene.Player, "MoralitySystem", player.AddComponent<MoralitySystem>());
		new GameObject("SteamCloud").AddComponent<SteamCloud>();
		GameScene.Inactive<WorldItemsManager>("WorldItemsManager");
		GameScene.Inactive<AnimalsManager>("AnimalsManager");
		GameScene.Inactive<AnimalDelayedBuffer>("AnimalDelayedBuffer");
		var streamer = new GameObject("MultiSceneManager");
		streamer.SetActive(false);
		SceneData.Set(streamer.AddComponent<MultiSceneManager>(), "m_sSceneNames", new string[0]);
		streamer.SetActive(true);
		Engine.Run(1);
	}
}
