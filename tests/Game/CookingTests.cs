using System;
using System.Collections.Generic;
using FLProject;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// A recipe cooked at an outdoor kitchen from the backpack, and food rotting at a new period.
public class CookingTests
{
	// The salad takes two potatoes and either oil; the player has the second oil.
	[Fact]
	public void CookFromTheBackpackAndFoodRots()
	{
		GameScene.Open();
		ItemData potato = GameScene.Kind("Potato", d => SceneData.Set(d, "_isRaw", true));
		ItemData salad = GameScene.Kind("Salad", d => SceneData.Set(d, "_isConsumable", true));
		ItemData rotten = GameScene.Kind("RottenFood");
		ItemData oliveOil = GameScene.Kind("OliveOil"), sunflowerOil = GameScene.Kind("SunflowerOil");
		ItemData stew = GameScene.Kind("Stew", d => { SceneData.Set(d, "_isConsumable", true); SceneData.Set(d, "_isStackable", false); });
		Engine.RegisterResource("Recipes/Cooking/Salad", SceneData.CreateAsset<CookingRecipe>("Salad", r =>
		{
			SceneData.Set(r, "m_RequiredIngredients", new[] { new Ingredient(potato, 2) });
			SceneData.Set(r, "m_RequiredMultiIngredients", new[] { new MultiIngredient("Oil", new[] { new Ingredient(oliveOil, 1), new Ingredient(sunflowerOil, 1) }) });
			SceneData.Set(r, "m_ResultingItems", new[] { new Ingredient(salad, 1) });
		}));
		Scene.Open();
		GameScene.Inventory.AddItemsToInventory(potato, 3);
		GameScene.Inventory.AddItemsToInventory(sunflowerOil, 1);
		var kitchen = Scene.Station<KitchenExternal>("KitchenExternal");
		GameScene.Frames(1);

		var offered = new List<Interaction>();
		kitchen.GetInteractions(offered);
		GameScene.Player.OnInteraction(offered[0]);
		GUIKitchen window = GUIManager.Instance.Kitchen;
		Assert.True(window.IsOpened);
		window.PrepareCold();
		Scene.Choose("Salad");
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(potato));
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(sunflowerOil));
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(salad));

		// One potato short: the player says it can't be done, and nothing is taken or made.
		Scene.Choose("Salad");
		Assert.Equal(LocalizedTexts.Get("CookingNotPossible"), GameScene.Said);
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(potato));
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(salad));

		// The next period is the one of the wipe: the food in the backpack (two stews, each kept on
		// its own) and in the world rots.
		window.Close();
		GameScene.Inventory.AddItemsToInventory(stew, 2);
		Item dropped = GameScene.Inventory.DropItem(GameScene.Inventory.FindItem(salad), 1, true);
		GameScene.Time.SetTimePeriod(1, 23, GameScene.Time.CurrentDate.Year, 59);
		GameScene.Time.BlockTimePeriods(false);
		GameScene.Time.SetTimePassMode(TimePassMode.Normal);
		GameScene.Frames(120);
		Assert.Equal(2, GameScene.Time.CurrentTimePeriodID);
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(potato));
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(stew));
		Assert.Equal(3, GameScene.Inventory.GetNumberOfItems(rotten));
		Assert.False(dropped);
		Assert.Single(DynamicsHolder.Instance.GetComponentsInChildren<Item>(), i => i.ItemData == rotten);
	}

	// A soup of a quarter hour put on the burning stove with its fireplate opened one ring is done
	// in that time.
	[Fact]
	public void SoupOnTheStoveIsDoneInItsCookingTime()
	{
		GameScene.Open();
		var soup = SceneData.CreateAsset<CookingRecipe>("Soup", r =>
		{
			SceneData.Set(r, "m_fFabricationTime", 0.25f);
			SceneData.Set(r, "m_RequiredIngredients", new Ingredient[0]);
			SceneData.Set(r, "m_RequiredMultiIngredients", new MultiIngredient[0]);
		});
		Scene.Open();
		SceneData.Set(Kitchen.Instance, "m_SmallPots", new[] { SceneData.CreatePrefab("SmallPot") });
		SceneData.Set(Kitchen.Instance, "m_CookingFX", new[] { SceneData.CreatePrefab("Steam"), SceneData.CreatePrefab("Smoke") });
		SceneData.Set(Kitchen.Instance, "m_CookingAudioClips", new[] { new AudioClip { name = "Boil" } });
		var kitchen = Scene.Station<KitchenExternal>("KitchenExternal", hotSlots: 1);
		GameScene.Frames(1);

		kitchen.GetStove().OnStarted();
		kitchen.GetStove().AddFuel(10f);
		kitchen.ChangeFireplateRadius(1, 1);
		kitchen.StartCooking(0, soup);
		GameScene.Time.SetTimePassMode(TimePassMode.Normal);
		GameScene.Frames(60 * 20);
		CraftingSlot slot = ((CraftingSlot[])SceneData.Get(kitchen, "m_Slots"))[0];
		Assert.True(slot.IsDone());
		Assert.Empty(Engine.Exceptions);
	}

	// What cooking and the wipe go through beyond the common scene: the house kitchen that holds
	// the recipes, the inventory and kitchen windows, the container, feeder and news windows the
	// wipe closes or posts to, the vehicles the wipe asks, and a gamepad in use.
	static class Scene
	{
		public static void Open()
		{
			SceneData.Set(ControllerSupport.Instance, "m_bActive", true);
			Station<Kitchen>("Kitchen");
			new GameObject("VehiclesManager").AddComponent<VehiclesManager>();
			new GameObject("SeasonFoodManager").AddComponent<SeasonFoodManager>();

			var canvas = UnityEngine.Object.FindObjectOfType<Canvas>().gameObject;
			var kitchen = Window<GUIKitchen>(canvas, "Kitchen", go =>
			{
				var main = GameScene.UIChild(go, "Main");
				for (int i = 1; i <= 4; i++)
				{
					var slot = GameScene.UIChild(main, "HotSlot" + i);
					GameScene.UIChild(slot, "Cook");
					GameScene.UIChild(slot, "TakeOff");
					Label(slot, "CookingStats");
					Label(GameScene.UIChild(slot, "TopBar"), "Label");
				}
				var cold = GameScene.UIChild(main, "ColdSlot");
				GameScene.UIChild(cold, "PrepareCold");
				GameScene.UIChild(cold, "TakeOff");
				Label(cold, "CookingStats");
				var selection = GameScene.UIChild(go, "RecipeSelection");
				var info = GameScene.UIChild(selection, "Info");
				foreach (var name in new[] { "Name", "Description", "PrepTimeVal" })
					Label(info, name);
				var requirements = GameScene.UIChild(info, "Requirements");
				foreach (var name in new[] { "StoveMustBurn", "WaterRequired", "Locked", "Ingredient0", "Ingredient1" })
					Label(requirements, name);
				var button = SceneData.CreatePrefab("RecipeButton");
				button.AddComponent<Button>();
				button.AddComponent<GUIRecipeSlot>();
				Label(GameScene.UIChild(button, "Highlighted"), "Text");
				Label(GameScene.UIChild(button, "Normal"), "Text");
				return new Dictionary<string, object> { { "m_Main", main }, { "m_RecipeSelection", selection }, { "m_RecipeButtonPrefab", button } };
			});
			var windows = new GUIWindow[]
			{
				Window<GUIInventory>(canvas, "Inventory", go =>
				{
					var slot = SceneData.CreatePrefab("ItemSlot");
					var options = new[] { GameScene.UIChild(go, "Option0"), GameScene.UIChild(go, "Option1") };
					foreach (var option in options)
						option.AddComponent<Button>();
					return new Dictionary<string, object>
					{
						{ "_gUIItemSlotPrefab", GameScene.Fill(slot.AddComponent<GUIItemSlot>()) }, { "m_OptionButtons", options },
						{ "m_QuickBarSlots", new GUIQuickItemSlot[0] }, { "m_MainElements", new GameObject[0] },
						{ "m_TakeAllKeys", new TextMeshProUGUI[0] }, { "m_TakeAllButtons", new TextMeshProUGUI[0] },
					};
				}), kitchen, Window<GUIContainerWindow>(canvas, "Container"),
				Window<GUIAnimalsFoodContainer>(canvas, "AnimalFoodContainer"), Window<GUIItemContextMenu>(canvas, "ItemContextMenu"),
			};
			Label((GameObject)SceneData.Get(windows[0], "m_CarriedWeight"), "Stats");
			GameScene.Inactive<MoralitySystem>("MoralitySystem");
			GUIItemContextMenu.Instance = (GUIItemContextMenu)windows[4];
			GUIItemGrabber.Instance = Window<GUIItemGrabber>(canvas, "ItemGrabber");
			// The player has ticked "stop showing" the knowledge base's topics.
			GUIKnowledgeBase.Instance = Window<GUIKnowledgeBase>(canvas, "KnowledgeBase");
			SceneData.Set(GUIKnowledgeBase.Instance, "m_bStopShowing", true);
			var gui = GUIManager.Instance;
			SceneData.Set(gui, "_gUIItemContextMenu", windows[4]);
			SceneData.Set(gui, "_guiAmountSlider", Window<GUIAmountSlider>(canvas, "AmountSlider"));
			SceneData.Set(gui, "_inventory", windows[0]);
			SceneData.Set(gui, "_guiKitchen", windows[1]);
			SceneData.Set(gui, "_guiContainerWindow", windows[2]);
			SceneData.Set(gui, "_guiAnimalFoodContainer", windows[3]);
			// The item-info panel the inventory shows is a window of its own, which the manager starts too.
			windows = new List<GUIWindow>(windows) { (GUIWindow)SceneData.Get(windows[0], "_guiItemInfo") }.ToArray();
			((List<GUIWindow>)SceneData.Get(gui, "_allWindows")).AddRange(windows);
			foreach (var w in windows)
				w.StartInit();
			var news = GameScene.UIChild(canvas, "Twitter").AddComponent<GUITwitter>();
			SceneData.Set(news, "_categoriesSprites", new GUITwitter.CategorySprite[0]);
			GameScene.Fill(news, 2);
			SceneData.Set(gui, "_guiTwitter", news);
		}

		// A cooking station as the scene holds it: its stove, cold slot, chimney smoke and slot light,
		// and its hot slots, each with a fireplate of four rings.
		public static T Station<T>(string name, int hotSlots = 0) where T : CraftingStation
		{
			var go = new GameObject(name);
			go.SetActive(false);
			var cold = GameScene.UIChild(go, "ColdSlot");
			cold.AddComponent<AudioSource>();
			cold.AddComponent<CraftingSlot>();
			GameScene.UIChild(go, "ChimneySmokeFX").AddComponent<ParticleSystem>();
			GameScene.UIChild(go, "StoveSlotsLight").AddComponent<Light>();
			SceneData.Set(go.AddComponent<Stove>(), "m_FireLight", GameScene.UIChild(go, "FireLight").AddComponent<Light>());
			var station = go.AddComponent<T>();
			var slots = new CraftingSlot[hotSlots];
			for (int i = 0; i < hotSlots; i++)
			{
				var hot = GameScene.UIChild(go, "HotSlot" + i);
				hot.AddComponent<AudioSource>();
				slots[i] = hot.AddComponent<CraftingSlot>();
				GameScene.UIChild(hot, "RingsAnimation").AddComponent<Animator>();
				var rings = new GameObject[4];
				for (int r = 0; r < rings.Length; r++)
					rings[r] = GameScene.UIChild(hot, "Ring" + r);
				SceneData.Set(hot.AddComponent<StoveFireplate>(), "m_Rings", rings);
			}
			SceneData.Set(station, "m_Slots", slots);
			go.SetActive(true);
			return station;
		}

		// The gamepad's selection on the recipe's button, a frame for the window to read it, then the
		// confirm button.
		public static void Choose(string recipe)
		{
			var list = (RectTransform)SceneData.Get(GUIManager.Instance.Kitchen, "m_rtRecipeListContent");
			foreach (Transform button in list)
				if (button.gameObject.activeSelf && button.GetComponent<GUIRecipeSlot>().Recipe.name == recipe)
					EventSystem.current.SetSelectedGameObject(button.gameObject);
			GameScene.Frames(1);
			ControllerSupport.Instance.OnConfirmActionEvent();
			GameScene.Frames(1);
		}

		static T Window<T>(GameObject canvas, string name, Func<GameObject, Dictionary<string, object>> layout = null) where T : MonoBehaviour
		{
			var go = GameScene.UIChild(canvas, name);
			go.SetActive(false);
			go.AddComponent<ControllerNavigation>();
			var window = go.AddComponent<T>();
			if (layout != null)
				foreach (var field in layout(go))
					SceneData.Set(window, field.Key, field.Value);
			GameScene.Fill(window, 2);
			return window;
		}

		static void Label(GameObject parent, string name)
		{
			GameScene.UIChild(parent, name).AddComponent<TextMeshProUGUI>();
		}
	}
}
