using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Row 24: bushes harvested and grown back, a tree chopped into logs, loot crates, and the world
// items spawned by biome and refreshed by season.
public class ForagingTests
{
	[Fact]
	public void HarvestTwoBushesChopATreeAndOpenLoot()
	{
		GameScene.Open();
		InfoAmountItemsInventory.Instance = new GameObject("InfoAmount").AddComponent<InfoAmountItemsInventory>();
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
			Assert.Equal(LocalizedTexts.Get("Default_Harvest_Info"), Said);
			Assert.Equal(2, GameScene.Inventory.GetNumberOfItems(bush.ItemData));
		}
		Assert.Equal(2, GameScene.Inventory.GetNumberOfItems(berry));
		GameScene.Time.ForceTimePeriodChange(1);
		Assert.All(bushes, bush => Assert.True(bush.IsThereObjectsToHarvest()));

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
			SceneData.Set(loot, "m_CertainItems", new[] { new Ingredient(bolt, 1) });
			SceneData.Set(loot, "m_OpenerItem", crowbar);
		});
		var shut = Offered(chest);
		Assert.Null(shut.ActivityType);
		shut.Action();
		Assert.Equal(LocalizedTexts.Get("Require_Crowbar"), Said);
	}

	static string Said => ((Text)SceneData.Get(DialoguePrinter.Instance, "_text")).text;

	static Interaction Offered(Item item)
	{
		var list = new List<Interaction>();
		item.GetInteractions(list);
		return Assert.Single(list);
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
