using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class CraftingTests
{
	// At the sewing station the player picks a recipe with the gamepad and confirms: a shirt (two
	// cloths, a thread), then a bag (a cloth); a second shirt, with one cloth and no thread left,
	// is refused and takes nothing. At the workshop a worn saw dropped on the repair slot is
	// refused with one plank of the two it needs, and repaired with two.
	[Fact]
	public void SewingStationCraftsAndTheWorkshopRepairs()
	{
		GameScene.Open();
		Windows.Open();
		ItemData cloth = GameScene.Kind("Cloth"), thread = GameScene.Kind("Thread"), plank = GameScene.Kind("Plank");
		ItemData shirt = GameScene.Kind("Shirt"), bag = GameScene.Kind("Bag");
		Recipe(shirt, new Ingredient(cloth, 2), new Ingredient(thread, 1));
		Recipe(bag, new Ingredient(cloth, 1));
		GameScene.Inventory.AddItemsToInventory(cloth, 3);
		GameScene.Inventory.AddItemsToInventory(thread, 1);

		var station = new GameObject("SewingStation");
		station.SetActive(false);
		SceneData.Set(station.AddComponent<SewingStation>(), "m_UseClips", new[] { new AudioClip() });
		station.SetActive(true);
		Interact(station, "UseStation");
		Craft("Shirt");
		Craft("Shirt");
		Assert.Equal(LocalizedTexts.Get("SewingNotPossible"), GameScene.Said);
		Craft("Bag");
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(shirt));
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(bag));
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(cloth));
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(thread));

		var saw = GameScene.Inventory.AddItemToInventory(GameScene.Kind("Saw", d =>
		{
			SceneData.Set(d, "m_iUsesBeforeBreak", 4);
			SceneData.Set(d, "m_iUsesBeforeWorn", 2);
			SceneData.Set(d, "m_RepairReqsBroken", new[] { new Ingredient(plank, 3) });
			SceneData.Set(d, "m_RepairReqsWorn", new[] { new Ingredient(plank, 2) });
		}));
		saw.OnForcedDamagingUsage(2);
		GameScene.Inventory.AddItemsToInventory(plank, 1);
		var workshop = new GameObject("Workshop");
		workshop.AddComponent<Workshop>();
		Interact(workshop, "UseStation");
		var window = (GUIWorkshop)SceneData.Get(GUIManager.Instance, "_guiWorkshop");
		var repairSlot = (GUIItemSlot)SceneData.Get(window, "m_RepairSlot");
		window.OnItemAdded(saw, 1, GUIManager.Instance.Inventory.ItemContainer, repairSlot);
		Assert.True(saw.IsWorn());
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(plank));
		Assert.Equal(LocalizedTexts.Get("Build_MissingMaterial"), GameScene.Said);

		GameScene.Inventory.AddItemsToInventory(plank, 1);
		window.OnItemAdded(saw, 1, GUIManager.Instance.Inventory.ItemContainer, repairSlot);
		Assert.False(saw.IsWorn());
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(plank));
		Assert.Empty(Engine.Exceptions);
	}

	// A table saw saved while it cut a log of a tree that the load no longer finds: the load goes on
	// and the saw holds no log.
	[Fact]
	public void ATableSawLoadsWithoutTheTreeOfItsLog()
	{
		GameScene.Open();
		var go = new GameObject("TableSaw");
		go.SetActive(false);
		go.AddComponent<EnginePropelledMachine>();
		var saw = go.AddComponent<TableSaw>();
		SceneData.Set(saw, "_itemData", GameScene.Kind("TableSaw"));
		SceneData.Set(saw, "m_tWorkingParticlesParent", go.transform);
		SceneData.Set(saw, "m_AudioSourceLoop", go.AddComponent<AudioSource>());
		go.SetActive(true);
		GameScene.Frames(1);
		saw.ReadAdditionaInfoFromSave("Basic>0:0:0|0:0:0:1<BasicConn>0<ConnWork>7woodW2|0|1|0.5|1|0:0:0|0:0:0:1|0:0:0|0:0:0|<Work");
		saw.PostLoad();
		GameScene.Frames(1);
		Assert.Null(SceneData.Get(saw, "m_CurrentWWI"));
		Assert.Empty(Engine.Exceptions);
	}

	// The gamepad's selection on the recipe's button, a frame for the window to read it, then the
	// confirm button.
	static void Craft(string recipe)
	{
		var list = (RectTransform)SceneData.Get(SceneData.Get(GUIManager.Instance, "_guiSewingStation"), "m_rtRecipeListContent");
		foreach (Transform button in list)
			if (button.GetComponent<GUIRecipeSlot>().Recipe.name == recipe)
				EventSystem.current.SetSelectedGameObject(button.gameObject);
		GameScene.Frames(1);
		ControllerSupport.Instance.OnConfirmActionEvent();
	}

	static void Recipe(ItemData product, params Ingredient[] ingredients)
	{
		Engine.RegisterResource("Recipes/Sewing/" + product.name, SceneData.CreateAsset<CraftingRecipe>(product.name, r =>
		{
			SceneData.Set(r, "m_ResultingItems", new[] { new Ingredient(product, 1) });
			SceneData.Set(r, "m_RequiredIngredients", ingredients);
		}));
	}

	static void Interact(GameObject target, string name)
	{
		var offered = new List<Interaction>();
		target.GetComponent<IInteractive>().GetInteractions(offered);
		GameScene.Player.OnInteraction(offered.Find(i => i.Name == name));
	}
}

// The windows crafting goes through: the inventory, the sewing station's and the workshop's, with
// the grabber, the context menu and the knowledge base they call, and a gamepad in use.
static class Windows
{
	public static void Open()
	{
		GameScene.Inactive<MoralitySystem>("MoralitySystem");
		SceneData.Set(ControllerSupport.Instance, "m_bActive", true);
		var canvas = GUIManager.Instance.PauseMenu.transform.parent.gameObject;
		var inventory = Window<GUIInventory>(canvas, "Inventory");
		var sewing = Window<GUISewingStation>(canvas, "SewingStation");
		var button = SceneData.CreatePrefab("RecipeButton");
		button.AddComponent<Button>();
		button.AddComponent<GUIRecipeSlot>();
		button.AddComponent<ControllerNavigationElement>();
		foreach (var path in new[] { "Highlighted", "Normal" })
			GameScene.UIChild(GameScene.UIChild(button, path), "Text").AddComponent<TextMeshProUGUI>();
		SceneData.Set(sewing, "m_RecipeButtonPrefab", button);
		var info = (GameObject)SceneData.Get(sewing, "m_RecipeInfo");
		var requirements = GameScene.UIChild(info, "Requirements");
		foreach (var text in new[] { "Name", "Description" })
			GameScene.UIChild(info, text).AddComponent<TextMeshProUGUI>();
		foreach (var text in new[] { "StoveMustBurn", "WaterRequired", "Locked", "Ingredient0", "Ingredient1" })
			GameScene.UIChild(requirements, text).AddComponent<TextMeshProUGUI>();
		var workshop = Window<GUIWorkshop>(canvas, "Workshop");
		GameScene.UIChild((GameObject)SceneData.Get(inventory, "m_CarriedWeight"), "Stats").AddComponent<TextMeshProUGUI>();
		var menu = Window<GUIItemContextMenu>(canvas, "ItemContextMenu");
		GUIItemContextMenu.Instance = menu;
		GUIItemGrabber.Instance = Window<GUIItemGrabber>(canvas, "ItemGrabber");
		// The player has ticked "stop showing" the knowledge base's topics.
		GUIKnowledgeBase.Instance = Window<GUIKnowledgeBase>(canvas, "KnowledgeBase");
		SceneData.Set(GUIKnowledgeBase.Instance, "m_bStopShowing", true);
		var gui = GUIManager.Instance;
		SceneData.Set(gui, "_gUIItemContextMenu", menu);
		SceneData.Set(gui, "_guiAmountSlider", Window<GUIAmountSlider>(canvas, "AmountSlider"));
		SceneData.Set(gui, "_inventory", inventory);
		SceneData.Set(gui, "_guiSewingStation", sewing);
		SceneData.Set(gui, "_guiWorkshop", workshop);
		var windows = (List<GUIWindow>)SceneData.Get(gui, "_allWindows");
		windows.AddRange(new GUIWindow[] { inventory, sewing, workshop });
		foreach (var w in new GUIWindow[] { inventory, sewing, workshop })
			w.StartInit();
	}

	static T Window<T>(GameObject canvas, string name) where T : MonoBehaviour
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(canvas.transform, false);
		go.AddComponent<ControllerNavigation>();
		var window = go.AddComponent<T>();
		GameScene.Fill(window, 1);
		return window;
	}
}
