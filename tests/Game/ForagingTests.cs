using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static HuntingTests;

// Bushes harvested and grown back, a tree chopped into logs, loot crates, and the world
// items spawned by biome and refreshed by season.
public class ForagingTests
{
	[Fact]
	public void HarvestTwoBushesChopATreeAndOpenLoot()
	{
		GameScene.Open();
		ItemData berry = GameScene.Kind("Berry");
		var bushes = new List<HarvestAble>();
		foreach (string name in new[] { "Raspberry", "Blueberry" })
			bushes.Add(Spawn<HarvestAble>(name, null, bush =>
			{
				var fruit = new GameObject("Fruit");
				fruit.transform.SetParent(bush.transform);
				SceneData.Set(bush, "_visualRepresentationHarvest", fruit);
				SceneData.Set(bush, "_howManyItemsGet", 2);
				SceneData.Set(bush, "m_Additionals", new[] { new Ingredient(berry, 1) });
				SceneData.Set(bush, "_refreshEverySeason", true);
				SceneData.Set(bush, "_restartEveryDay", true);
				SceneData.Set(bush, "_seasonUpdate", TimePeriodPreset.Season.SUMMER);
			}));
		GameScene.Frames(1);

		foreach (var bush in bushes)
		{
			Assert.Equal(typeof(HarvestActivity), Offered(bush).ActivityType);
			bush.Harvest();
			// Refused: an emptied bush offers nothing to harvest, only the line that says so.
			var empty = Offered(bush);
			Assert.Null(empty.ActivityType);
			empty.Action();
			Assert.Equal(LocalizedTexts.Get("Default_Harvest_Info"), GameScene.Said);
			Assert.Equal(2, GameScene.Inventory.GetNumberOfItems(bush.ItemData));
		}
		Assert.Equal(2, GameScene.Inventory.GetNumberOfItems(berry));
		GameScene.Time.ForceTimePeriodChange(1);
		Assert.All(bushes, bush => Assert.True(bush.IsThereObjectsToHarvest()));

		// A tree in front of the player: both notches chopped it falls, both joints cut it lies in logs.
		var tree = Tree(new Vector3(0f, 0f, 2f));
		foreach (var notch in new[] { -0.1f, 0.1f })
			tree.Chop(new Vector3(notch, 1f, 1.7f));
		GameScene.Frames(40);
		Assert.Equal(TreeCutDown.StateOfTree.NoBranches, tree.TreeState);
		foreach (var joint in UnityEngine.Object.FindObjectsOfType<ConnectionTree>())
			foreach (Transform part in joint.transform)
				joint.ChopPart(part.position);
		GameScene.Frames(1);
		Assert.Equal(TreeCutDown.StateOfTree.End, tree.TreeState);
		Assert.Equal(3, DynamicsHolder.Instance.GetComponentsInChildren<WoodworkItem>().Length);

		// A crate rolls one of its random goods and always holds its certain ones; the player takes them.
		ItemData nail = GameScene.Kind("Nail"), bolt = GameScene.Kind("Bolt"), crowbar = GameScene.Kind("Crowbar");
		var crate = Spawn<RandomLoot>("Crate", d => SceneData.Set(d, "_isContainter", true), loot =>
		{
			SceneData.Set(loot, "m_RandomItems", new[] { new Ingredient(nail, 3), new Ingredient(nail, 3) });
			SceneData.Set(loot, "m_iNumberOfItemsToChoose", 1);
			SceneData.Set(loot, "m_CertainItems", new[] { new Ingredient(bolt, 2) });
		});
		Assert.Equal(typeof(OpeningItemContainerActivity), Offered(crate).ActivityType);
		GameScene.Backpack.AddItemsFromContainer(crate.ItemContainer);
		Assert.Equal(3, GameScene.Inventory.GetNumberOfItems(nail));
		Assert.Equal(2, GameScene.Inventory.GetNumberOfItems(bolt));
		// Refused: a chest that needs a crowbar stays shut without one in hand.
		var chest = Spawn<RandomLoot>("Chest", d => SceneData.Set(d, "_isContainter", true), loot =>
		{
			SceneData.Set(loot, "m_RandomItems", new Ingredient[0]);
			SceneData.Set(loot, "m_CertainItems", new[] { new Ingredient(bolt, 1) });
			SceneData.Set(loot, "m_OpenerItem", crowbar);
		});
		var shut = Offered(chest);
		Assert.Null(shut.ActivityType);
		shut.Action();
		Assert.Equal(LocalizedTexts.Get("Require_Crowbar"), GameScene.Said);

		// The world grid: the forest cell holds the summer goods of its biom, the field cells none;
		// waking in a new season takes the autumn goods in their place.
		GameObject summer = SceneData.CreatePrefab("Mushroom"), autumn = SceneData.CreatePrefab("Chanterelle");
		BiomCellScriptableObject forest = Biom("Forest", (TimePeriodPreset.Season.SUMMER, summer), (TimePeriodPreset.Season.AUTUMN, autumn)), field = Biom("Field");
		var world = World(forest, field, field, field);
		Assert.Equal(2, world.GetComponentsInChildren<Transform>().Count(t => t.name == "Mushroom"));
		Assert.Empty(world.Grid[1].PositionsInUse);
		world.IsRefreshPerSeason = true;
		GameScene.Time.ForceTimePeriodChange(2);
		world.OnGetUp();
		Assert.Equal(autumn, Assert.Single(world.Grid[0].PositionsInUse).ItemToSpawn);
		Assert.Empty(Engine.Exceptions);
	}

	// The player south of a tree chops it: the trunk is pushed north, away from them. Felled into logs
	// and saved, the tree loads as it was left: no trunk and no collider of the standing tree.
	[Fact]
	public void ATreeFallsAwayFromThePlayerAndLoadsFelled()
	{
		GameScene.Open();
		var tree = Tree(new Vector3(0f, 0f, 2f));
		foreach (var notch in new[] { -0.1f, 0.1f })
			tree.Chop(new Vector3(notch, 1f, 1.7f));
		GameScene.Frames(40);
		Assert.True(tree.PartToFallRigidbody.velocity.z > 0f);
		foreach (var joint in UnityEngine.Object.FindObjectsOfType<ConnectionTree>())
			foreach (Transform part in joint.transform)
				joint.ChopPart(part.position);
		GameScene.Frames(1);

		var loaded = Tree(new Vector3(10f, 0f, 2f));
		GameScene.Frames(1);
		loaded.ReadAdditionaInfoFromSave(tree.GiveAdditionalInfoSave());
		GameScene.Frames(1);
		Assert.True(loaded.PartToFallRigidbody == null);
		Assert.False(loaded.GetComponent<Collider>().enabled);
		Assert.Empty(Engine.Exceptions);
	}

	// The forest's spawn box at its default size, with a plant already standing in it: a tree that
	// wants 5 m of room finds no spot, and the spawn gives up instead of searching for ever.
	[Fact]
	public void AFullForestSpawnsNoMoreTrees()
	{
		GameScene.Open();
		var forest = new GameObject("Forest");
		forest.SetActive(false);
		var life = forest.AddComponent<ForestPlantsLife>();
		life.Center = forest.transform;
		life.PlantsList.Add(GameScene.Child(forest, "Bush"));
		var spawn = System.Threading.Tasks.Task.Run(() => life.SpawnPlant(SceneData.CreatePrefab("Tree"), 5f));
		Assert.True(spawn.Wait(TimeSpan.FromSeconds(10)));
		Assert.Null(spawn.Result);
		Assert.Single(life.PlantsList);
	}

	public static BiomCellScriptableObject Biom(string name, params (TimePeriodPreset.Season season, GameObject prefab)[] goods)
	{
		var biom = SceneData.CreateAsset<BiomCellScriptableObject>(name, b =>
		{
			foreach (var good in goods)
				b.ListOfSpawn.Add(new BiomCellScriptableObject.ObjectsDensity { seasonBeginning = good.season, seasongEnding = good.season, sizeOfItem = BiomCellScriptableObject.ObjectsDensity.SizeOfItem.BIG, SpawnPrefab = { good.prefab }, Density = 2 });
		});
		Engine.RegisterResource("Bioms/" + name, biom);
		return biom;
	}

	// The world items grid round the player, a square of cells of 100 m with the given bioms row by
	// row from its lowest corner, each with three spots. The grid file it loads is written through
	// the game's own grid save, as the editor does.
	public static WorldItemsManager World(params BiomCellScriptableObject[] cells)
	{
		int density = (int)Math.Sqrt(cells.Length);
		var go = new GameObject("WorldItemsManager");
		go.SetActive(false);
		var world = go.AddComponent<WorldItemsManager>();
		SceneData.Set(world, "_densityOfGrid", density);
		SceneData.Set(world, "_origin", density * 50f);
		SceneData.Set(world, "_isDebugOn", false);
		SceneData.Set(world, "_currentCellDebugPrefab", SceneData.CreatePrefab("CurrentCell"));
		SceneData.Set(world, "_neighboursPrefab", SceneData.CreatePrefab("Neighbour"));
		SceneData.Set(world, "_itemsHandler", Part(go, "Items", Vector3.zero).transform);
		SceneData.Set(world, "_playerExample", GameScene.Player.transform);
		go.SetActive(true);

		var grid = new WorldItemsManager.SaveDataGrid(WorldItemsManager.PositionSaveFileSize);
		grid.SaveBioms(cells.Select(b => b.name).ToArray());
		foreach (var cell in world.Grid)
			for (int i = 0; i < 3; i++)
				grid.AddPositionToSaveData(new PossiblePositionToSpawn(cell.ID, i, BiomCellScriptableObject.ObjectsDensity.SizeOfItem.BIG, cell.Center + Vector3.right * i * 5f, Vector3.zero));
		Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "ItemGridSave"));
		WorldItemsManager.SaveSystemGrid.Save(grid);
		GameScene.Frames(1);
		return world;
	}

	static Interaction Offered(Item item)
	{
		var list = new List<Interaction>();
		item.GetInteractions(list);
		return Assert.Single(list);
	}

	// A standing tree of the scene: two notches to chop, a trunk that falls and two joints that part
	// it into two logs and the main log.
	static TreeCutDown Tree(Vector3 position)
	{
		var go = new GameObject("Tree");
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<BoxCollider>();
		var tree = go.AddComponent<TreeCutDown>();
		SceneData.Set(tree, "_fromScene", true);
		SceneData.Set(tree, "_audioSource", go.AddComponent<AudioSource>());
		SceneData.Set(tree, "_woodChopParticlePrefab", SceneData.CreatePrefab("WoodChop"));
		SceneData.Set(tree, "_root", Part(go, "Root", Vector3.zero));
		SceneData.Set(tree, "_parentPieces", go.transform);
		SceneData.Set(tree, "_piecesCutOff", new[] { Part(go, "Notch", new Vector3(-0.1f, 1f, -0.3f)), Part(go, "Notch", new Vector3(0.1f, 1f, -0.3f)) });
		var trunk = Part(go, "Trunk", Vector3.up * 5f);
		trunk.AddComponent<BoxCollider>();
		SceneData.Set(tree, "_partOfTreeToFall", trunk.AddComponent<Rigidbody>());
		ItemData wood = GameScene.Kind("Log");
		SceneData.Set(tree, "_mainLogTree", Log(trunk, wood));
		var joints = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			joints[i] = Part(trunk, "Joint", Vector3.up * (i * 4f - 2f));
			joints[i].AddComponent<BoxCollider>();
			for (int p = 0; p < 2; p++)
				Part(joints[i], "Cut", Vector3.right * p).AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
			SceneData.Set(joints[i].AddComponent<ConnectionTree>(), "_partToFallOff", Log(trunk, wood));
		}
		SceneData.Set(tree, "_connections", joints);
		SceneData.Set(tree, "_branches", new GameObject[0]);
		SceneData.Set(tree, "_rayPos", new Transform[0]);
		go.SetActive(true);
		return tree;
	}

	static GameObject Log(GameObject trunk, ItemData wood)
	{
		var log = Part(trunk, "Log", Vector3.zero);
		log.AddComponent<BoxCollider>();
		var woodwork = log.AddComponent<WoodworkItem>();
		SceneData.Set(woodwork, "_itemData", wood);
		SceneData.Set(woodwork, "m_AxeEffect", new Ingredient(wood, 2));
		SceneData.Set(woodwork, "m_HandsawEffect", new Ingredient(wood, 2));
		return log;
	}

	static GameObject Part(GameObject parent, string name, Vector3 localPosition)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	// An item of the scene of its own kind, with its serialized fields set on the prefab.
	static T Spawn<T>(string name, Action<ItemData> fill, Action<T> setup) where T : Item
	{
		var prefab = SceneData.CreatePrefab(name);
		var item = prefab.AddComponent<T>();
		var data = SceneData.CreateAsset<ItemData>(name, d =>
		{
			SceneData.Set(d, "_itemPrefab", item);
			fill?.Invoke(d);
		});
		SaveFileManager.Instance.ItemDatas.Add(data);
		SceneData.Set(item, "_itemData", data);
		setup(item);
		return UnityEngine.Object.Instantiate(item);
	}
}
