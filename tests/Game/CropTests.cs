using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class CropTests
{
	// Ploughed cells are sown with two crops (a seed bag's marked cells, a seeder's area), a day grows each by its hours,
	// a scythe cut puts the ripe and the unripe harvest into a container and manure restores the soil the crops used;
	// an unploughed cell is not sown.
	[Fact]
	public void PloughSowGrowCutAndFertilise()
	{
		GameScene.Open();
		ItemData wheatItem = GameScene.Kind("Wheat"), oatItem = GameScene.Kind("OatGreen");
		var crops = GameScene.Fields(Crop("Wheat", 24, wheatItem, null), Crop("Oat", 48, null, oatItem));
		var projector = crops.GetComponentInChildren<FieldProjector>();

		// The projector's raycasts find no terrain here: the points they would give are the scene's data, a row of three cells.
		var cells = new List<Vector3>();
		for (int i = 0; i < 3; i++)
			cells.Add(new Vector3(CropCell.ToFloat(i) + CropCell.ms_vWorldOffset.x + 0.3f, 0f, CropCell.ms_vWorldOffset.z + 0.3f));
		SceneData.Set(projector, "m_Points", cells);
		crops.ActivateProjectors();
		CropCell a = crops.GetCellAt(0, 0), b = crops.GetCellAt(1, 0), c = crops.GetCellAt(2, 0);

		crops.OnPointPlowed(a.GetCenter());
		crops.OnPointPlowed(b.GetCenter());
		// A seed bag sows the cells its markers stand on (set where the terrain ray would hit): the ploughed one and the one left barren.
		var markers = (List<CropCellMarker>)SceneData.Get(crops, "m_CellAreaMarkers");
		markers[0].SetAt(0, 0, 0f);
		markers[0].SetVisible(true);
		markers[1].SetAt(2, 0, 0f);
		markers[1].SetVisible(true);
		crops.OnSowMarkedCellArea("Wheat");
		var seeder = new GameObject("SeedingCenter").transform;
		seeder.position = b.GetCenter();
		crops.OnSowArea(GameScene.Kind("OatSeedBag"), seeder, 0.3f, 0.3f, 10, out int seedsUsed);
		Assert.Equal(1, seedsUsed);
		Assert.True(a.HasCrops() && b.HasCrops());
		Assert.False(c.HasCrops());
		Assert.Equal(75, a.m_iFertility);

		// A day passes, an hour at a time: the wheat (24 hours) is ripe, the oat (48) half grown.
		for (int hour = 0; hour < 24; hour++)
			GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.AddHours(1));
		Assert.Equal(1f, a.GetProgress());
		Assert.Equal(0.5f, b.GetProgress());

		// A cut over the row puts the ripe wheat and the unripe oat into the harvester's container.
		var bin = new ItemContainer(new GameObject("Harvester").transform, false);
		crops.OnCutDownArea(b.GetCenter(), Vector3.right, Vector3.forward, 1f, 0.3f, bin, "Scythe", true);
		Assert.Equal(1, bin.GetNumberOfItems(wheatItem));
		Assert.Equal(1, bin.GetNumberOfItems(oatItem));
		Assert.False(a.HasCrops() || b.HasCrops());

		// Manure on the wheat's cell gives back the fertility its sowing took.
		seeder.position = a.GetCenter();
		crops.OnFertilizeArea(Fluid.Type.Manure, seeder, 0.3f, 0.3f);
		Assert.Equal(100, a.m_iFertility);
		Assert.Equal(75, b.m_iFertility);
		Assert.Empty(Engine.Exceptions);
	}

	// Two fields, each with a sown cell, are saved; a new start that loads the save has the crops of both fields back.
	[Fact]
	public void TheCropsOfTwoFieldsComeBackFromASave()
	{
		string save = null;
		for (int run = 0; run < 2; run++)
		{
			GameScene.Open();
			var crops = GameScene.Fields(Crop("Wheat", 24, GameScene.Kind("Wheat"), null));
			var first = crops.GetComponentInChildren<FieldProjector>();
			// The scene's second field, two cells further on, started as the manager starts its fields.
			var field = new GameObject("Field2");
			field.transform.SetParent(crops.transform);
			field.AddComponent<BoxCollider>();
			field.AddComponent<MeshRenderer>();
			field.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f)) };
			var second = field.AddComponent<FieldProjector>();
			SceneData.Set(second, "m_iSowCropsChance", 0);
			SceneData.Set(second, "m_Terrain", SceneData.Get(first, "m_Terrain"));
			second.Init(crops);
			SceneData.Set(crops, "m_FieldProjectors", new[] { first, second });
			Vector3 offset = CropCell.ms_vWorldOffset + new Vector3(0.3f, 0f, 0.3f);
			SceneData.Set(first, "m_Points", new List<Vector3> { offset });
			SceneData.Set(second, "m_Points", new List<Vector3> { offset + Vector3.forward * CropCell.ToFloat(2) });
			crops.ActivateProjectors();
			CropCell a = crops.GetCellAt(0, 0), b = crops.GetCellAt(0, 2);

			if (save == null)
			{
				crops.OnPointPlowed(a.GetCenter());
				crops.OnPointPlowed(b.GetCenter());
				var markers = (List<CropCellMarker>)SceneData.Get(crops, "m_CellAreaMarkers");
				markers[0].SetAt(0, 0, 0f);
				markers[0].SetVisible(true);
				markers[1].SetAt(0, 2, 0f);
				markers[1].SetVisible(true);
				crops.OnSowMarkedCellArea("Wheat");
				Assert.True(a.HasCrops() && b.HasCrops());
				save = crops.SaveInformation();
			}
			else
			{
				crops.LoadInformation(save);
				crops.PostLoad();
				Assert.True(a.HasCrops());
				Assert.True(b.HasCrops());
			}
		}
		Assert.Empty(Engine.Exceptions);
	}

	// A save holds a cell sown with a crop that the game loading it no longer has: the cell still ploughs, and is left empty.
	[Fact]
	public void ACellOfACropNoLongerKnownPloughsAfterLoading()
	{
		string save = null;
		foreach (string kind in new[] { "Rye", "Wheat" })
		{
			GameScene.Open();
			var crops = GameScene.Fields(Crop(kind, 24, null, null));
			var projector = crops.GetComponentInChildren<FieldProjector>();
			SceneData.Set(projector, "m_Points", new List<Vector3> { CropCell.ms_vWorldOffset + new Vector3(0.3f, 0f, 0.3f) });
			crops.ActivateProjectors();
			CropCell cell = crops.GetCellAt(0, 0);

			if (save == null)
			{
				crops.OnPointPlowed(cell.GetCenter());
				var markers = (List<CropCellMarker>)SceneData.Get(crops, "m_CellAreaMarkers");
				markers[0].SetAt(0, 0, 0f);
				markers[0].SetVisible(true);
				crops.OnSowMarkedCellArea(kind);
				Assert.True(cell.HasCrops());
				save = crops.SaveInformation();
			}
			else
			{
				crops.LoadInformation(save);
				crops.PostLoad();
				crops.OnPointPlowed(cell.GetCenter());
				Assert.Equal(CropCell.GrowthType.None, cell.m_iGrowthType);
				Assert.True(cell.IsState(CropCell.State.Plowed));
			}
		}
		Assert.Empty(Engine.Exceptions);
	}

	static CropData Crop(string name, int hours, ItemData ripe, ItemData unripe)
	{
		var crop = new GameObject(name).AddComponent<CropData>();
		crop.m_iHoursToFullyGrown = hours;
		crop.m_Materials = new[] { new Material((Shader)null) };
		crop.m_vPhasesUVs = new Vector4[1];
		crop.m_FXPrefabs = new[] { SceneData.CreatePrefab(name + "FX") };
		crop.m_RipeHarvestPrefab = ripe?.ItemPrefab.gameObject;
		crop.m_NotRipeHarvestPrefab = unripe?.ItemPrefab.gameObject;
		return crop;
	}
}
