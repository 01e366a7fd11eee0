using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class BuildingTests
{
	// A shed left as scaffolding: one wall of two plank pieces (one plank lays both) and two nails.
	// Hammer hits on the aimed wall lay planks until nails are wanted; with none, a hit builds
	// nothing and the player says so; with nails the shed completes and OnBuild fires. Paint is
	// refused before completion, and three strokes of a colour paint it after.
	[Fact]
	public void HammerBuildsTheShedAndTheBrushPaintsIt()
	{
		GameScene.Open();
		ItemData plank = GameScene.Kind("Plank"), nail = GameScene.Kind("Nail");
		var shed = new GameObject("Shed");
		shed.SetActive(false);
		var manager = shed.AddComponent<BuildingManager>();
		var paintable = shed.AddComponent<Paintable>();
		shed.AddComponent<MeshRenderer>();
		GameScene.Child(shed, "GoodPivot");
		GameScene.Child(shed, "RepairFinishedFX_BarnWall").AddComponent<AudioSource>();
		var wall = GameScene.Child(shed, "Wall").AddComponent<BuildingRepairElement>();
		wall.Requiments = new[] { Pieces(wall, plank, 2, 2), Pieces(wall, nail, 2, 1) };
		SceneData.Set(manager, "_buildingRepairElementsToDestroy", new List<BuildingRepairElement> { wall });
		var built = new List<GameObject>();
		BuildingAdministrator.Instance.OnBuild += built.Add;
		shed.SetActive(true);
		GameScene.Frames(12);
		Assert.Equal(0f, wall.CheckProgress());

		Assert.False(paintable.Paint(Paintable.PaintMode.Red));
		Assert.Equal(LocalizedTexts.Get("Paint_NotBuiltYet"), GameScene.Said);
		var hammer = (Hammer)GameScene.Inventory.Equip(GameScene.Kind("Hammer", d => Hammer(d)));
		SceneData.Set(CameraController.Instance, "AimedAt", wall.gameObject);
		GameScene.Inventory.AddItemsToInventory(plank, 1);
		GameScene.Frames(2);
		hammer.OnHit();
		Assert.Equal(0.5f, wall.CheckProgress());
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(plank));

		hammer.OnHit();
		Assert.Equal(0.5f, wall.CheckProgress());
		Assert.Equal(LocalizedTexts.Get("MissingMaterial_Nail"), GameScene.Said);
		Assert.Empty(built);

		GameScene.Inventory.AddItemsToInventory(nail, 2);
		hammer.OnHit();
		hammer.OnHit();
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(nail));
		Assert.True(manager.Repaired);
		Assert.Equal(new[] { shed }, built);

		for (int i = 0; i < 3; i++)
			Assert.True(paintable.Paint(Paintable.PaintMode.Red));
		Assert.Equal(Paintable.PaintMode.Red, paintable.CurrentMode);
		Assert.Empty(Engine.Exceptions);
	}

	// With the cottage add-on owned (the test's own call to the store), a floor painted red and then
	// given oak flooring is saved; the floor loaded from that save shows the oak over the paint and
	// saves it again.
	[Fact]
	public void FlooringOverPaintIsLoadedBack()
	{
		GameScene.Open();
		var dlc = GameScene.Asleep<DLCManager>();
		SceneData.Set(dlc, "m_SteamManager", Object.FindObjectOfType<SteamManager>());
		SceneData.Set(dlc, "m_iDLCAppID_PimpMyCottage", 1);
		SteamApps.SetDlcOwnedForTests(new AppId_t(1), true);
		try
		{
			dlc.gameObject.SetActive(true);
		}
		finally
		{
			SteamApps.SetDlcOwnedForTests(new AppId_t(1), false);
		}
		var oak = new Material((Shader)null) { name = "Oak" };
		Engine.RegisterResource("FloorsWallpapers/Oak", oak);
		Paintable floor = Floor(), loaded = Floor();
		for (int i = 0; i < 3; i++)
			floor.Paint(Paintable.PaintMode.Red);
		floor.ApplyFlooring(oak);

		loaded.ReadAdditionaInfoFromSave(floor.GiveAdditionalInfoSave());
		loaded.PostLoad();
		Assert.Same(oak, loaded.GetRenderers[0].sharedMaterial);
		Assert.Equal(floor.GiveAdditionalInfoSave(), loaded.GiveAdditionalInfoSave());
	}

	// A floor of planks that takes flooring on its one material.
	static Paintable Floor()
	{
		var go = new GameObject("Floor");
		go.SetActive(false);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Planks" };
		var floor = go.AddComponent<Paintable>();
		SceneData.Set(floor, "m_bSupportFlooring", true);
		SceneData.Set(floor, "m_Flooring_MatIDs", new[] { 0 });
		go.SetActive(true);
		return floor;
	}

	// A player's building still in scaffolding and with no repair pieces is saved with the rest and
	// placed again from its recipe when the save is loaded.
	[Fact]
	public void AnUnfinishedBuildingWithoutPiecesIsSavedAndLoaded()
	{
		GameScene.Open();
		var recipe = ScriptableObject.CreateInstance<BuildingRecipie>();
		recipe.name = "Fence";
		recipe.BuildingPrefab = SceneData.CreatePrefab("Fence");
		recipe.BuildingPrefab.AddComponent<BuildingManager>();
		recipe.BuildingPrefab.AddComponent<Building>();
		SceneData.Set(BuildingAdministrator.Instance, "_recipies", new List<BuildingRecipie> { recipe });
		var fence = Object.Instantiate(recipe.BuildingPrefab).GetComponent<Building>();
		SceneData.Set(fence, "_buildingRec", recipe);
		fence.transform.position = new Vector3(12.345f, 0f, 7.891f);
		BuildingAdministrator.Instance.AddBuildingToList(fence);

		string saved = BuildingAdministrator.Instance.SaveInformation();
		Object.Destroy(fence.gameObject);
		BuildingAdministrator.Instance.LoadInformation(saved);
		GameScene.Frames(10);

		var loaded = BuildingAdministrator.Instance.GetComponentInChildren<Building>();
		Assert.Equal(new Vector3(12.345f, 0f, 7.891f), loaded.transform.position);
		Assert.Empty(Engine.Exceptions);
	}

	static BuildingRepairElement.Requiment Pieces(BuildingRepairElement element, ItemData kind, int count, int divider)
	{
		var parent = GameScene.Child(element.transform.parent.gameObject, kind.name + "s");
		for (int i = 0; i < count; i++)
			GameScene.Child(parent, kind.name + i);
		return new BuildingRepairElement.Requiment(kind, 0, parent.transform, divider);
	}

	static void Hammer(ItemData kind)
	{
		var prefab = SceneData.CreatePrefab(kind.name);
		prefab.AddComponent<AudioSource>();
		var hammer = prefab.AddComponent<Hammer>();
		hammer._audioClips.Add(new AudioClip());
		SceneData.Set(hammer, "_itemData", kind);
		SceneData.Set(kind, "_itemPrefab", hammer);
	}
}
