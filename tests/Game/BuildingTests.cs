using System.Collections.Generic;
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
		Hud.Open();
		ItemData plank = GameScene.Kind("Plank"), nail = GameScene.Kind("Nail");
		var shed = new GameObject("Shed");
		shed.SetActive(false);
		var manager = shed.AddComponent<BuildingManager>();
		var paintable = shed.AddComponent<Paintable>();
		shed.AddComponent<MeshRenderer>();
		Child(shed, "GoodPivot");
		Child(shed, "RepairFinishedFX_BarnWall").AddComponent<AudioSource>();
		var wall = Child(shed, "Wall").AddComponent<BuildingRepairElement>();
		wall.Requiments = new[] { Pieces(wall, plank, 2, 2), Pieces(wall, nail, 2, 1) };
		SceneData.Set(manager, "_buildingRepairElementsToDestroy", new List<BuildingRepairElement> { wall });
		var built = new List<GameObject>();
		BuildingAdministrator.Instance.OnBuild += built.Add;
		shed.SetActive(true);
		GameScene.Frames(12);
		Assert.Equal(0f, wall.CheckProgress());

		Assert.False(paintable.Paint(Paintable.PaintMode.Red));
		Assert.Equal(LocalizedTexts.Get("Paint_NotBuiltYet"), Hud.Said);
		var hammer = (Hammer)GameScene.Inventory.Equip(GameScene.Kind("Hammer", d => Hammer(d)));
		SceneData.Set(CameraController.Instance, "AimedAt", wall.gameObject);
		GameScene.Inventory.AddItemsToInventory(plank, 1);
		GameScene.Frames(2);
		hammer.OnHit();
		Assert.Equal(0.5f, wall.CheckProgress());
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(plank));

		hammer.OnHit();
		Assert.Equal(0.5f, wall.CheckProgress());
		Assert.Equal(LocalizedTexts.Get("MissingMaterial_Nail"), Hud.Said);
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

	static BuildingRepairElement.Requiment Pieces(BuildingRepairElement element, ItemData kind, int count, int divider)
	{
		var parent = Child(element.transform.parent.gameObject, kind.name + "s");
		for (int i = 0; i < count; i++)
			Child(parent, kind.name + i);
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

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}

// What building, crafting and electricity report to beyond the common scene: the progress bar, the
// cells of the materials wanted, the sounds of handling items, and the player's walking and needs.
static class Hud
{
	public static string Said => ((UnityEngine.UI.Text)SceneData.Get(DialoguePrinter.Instance, "_text")).text;

	public static void Open()
	{
		var bar = new GameObject("ProgressBar");
		bar.SetActive(false);
		var progress = bar.AddComponent<GUIProgressBar>();
		SceneData.Set(progress, "_background", bar.AddComponent<UnityEngine.UI.Image>());
		SceneData.Set(progress, "_fillAmountImage", new GameObject("Fill").AddComponent<UnityEngine.UI.Image>());
		SceneData.Set(progress, "_fillAmountText", new GameObject("Text").AddComponent<UnityEngine.UI.Text>());
		bar.SetActive(true);
		SceneData.Set(GameScene.Inventory, "m_RandomUseSounds", new[] { new AudioClip() });
		// The walking controller needs the ragdoll, and the needs run on their own: what the jobs
		// here read is whether walking is on and the player's age.
		GameScene.Player.gameObject.SetActive(false);
		var walking = GameScene.Player.gameObject.AddComponent<InputBasedMovementController>();
		var physiology = GameScene.Player.gameObject.AddComponent<Physiology>();
		walking.enabled = physiology.enabled = false;
		GameScene.Player.gameObject.SetActive(true);
		SceneData.Set(GameScene.Player, "InputBasedMovementController", walking);
		SceneData.Set(GameScene.Player, "Physiology", physiology);
		var cells = new List<ReqMaterialCell>();
		for (int i = 0; i < 4; i++)
		{
			var cell = new GameObject("Cell" + i).AddComponent<ReqMaterialCell>();
			SceneData.Set(cell, "_iconImage", cell.gameObject.AddComponent<UnityEngine.UI.Image>());
			SceneData.Set(cell, "_textMeshPro", cell.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
			cells.Add(cell);
		}
		SceneData.Set(GUIManager.Instance.GUIReqMaterials, "_requimentIconQuantity", cells);
	}
}
