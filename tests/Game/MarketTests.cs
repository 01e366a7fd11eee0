using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class MarketTests
{
	// The market built from a shop's stock; the scene's managers start, then the streamed areas finish
	// loading and the shop binds to its setup as its area's load tells it. `more` adds to the market's object.
	internal static Shop OpenMarket(ItemData[] goods, Action<GameObject> more = null)
	{
		var shopObject = new GameObject("Shop_Grocer");
		shopObject.SetActive(false);
		var shop = shopObject.AddComponent<Shop>();
		SceneData.Set(shop, "m_DefaultStock", goods.Select(g => new Ingredient(g, 5f)));
		SceneData.Set(shop, "m_ImprovedStock", new Ingredient[0]);
		SceneData.Set(shop, "m_BestStock", new Ingredient[0]);
		GameScene.NewItem(GameScene.Kind("Stock", d => SceneData.Set(d, "_isContainter", true))).transform.SetParent(shopObject.transform, false);

		var marketObject = new GameObject("Market");
		marketObject.SetActive(false);
		var market = marketObject.AddComponent<MarketManager>();
		SceneData.Set(market, "_shopItemsIncject", new[] { shop });
		SceneData.Set(market, "_marketDebug", new GameObject("MarketDebug").AddComponent<MarketManagerDebug>());
		more?.Invoke(marketObject);
		marketObject.SetActive(true);
		shopObject.SetActive(true);
		GameScene.Inactive<WifeManager>("WifeManager");
		GameScene.Frames(1);

		SceneData.Set(MultiSceneManager.Instance, "m_iMode", MultiSceneManager.Mode.Done);
		var setup = new GameObject("Grocer").AddComponent<ShopSetup>();
		SceneData.Set(setup, "_npcRequest", new string[0]);
		var area = new GameObject("GrocerArea").AddComponent<MultiSceneArea>();
		SceneData.Set(area, "m_Root", setup.gameObject);
		GameScene.Frames(1);
		shop.OnSceneLoadedByArea(area.gameObject);
		return shop;
	}

	// Selling pays the market price and buying costs it plus the base price; many sold of one good
	// lower its price at the next period. Refused: no money, nothing affordable.
	[Fact]
	public void TradesAtMarketPricesThatFallWithSales()
	{
		GameScene.Open();
		var grain = GameScene.Kind("Grain", d => SceneData.Set(d, "_price", 100));
		var milk = GameScene.Kind("Milk", d => SceneData.Set(d, "_price", 40));
		Shop shop = OpenMarket(new[] { grain, milk });
		MarketManager market = MarketManager.Instance;
		int grainPrice = market.GetCurrentPriceForItemData(grain), milkPrice = market.GetCurrentPriceForItemData(milk);
		Assert.False(shop.CanPlayerAfford(milk, 1));

		shop.OnItemsBoughtFromPlayer(grain, 250);
		shop.OnItemsBoughtFromPlayer(milk, 3);
		int money = 250 * grainPrice + 3 * milkPrice;
		Assert.Equal(money, GameScene.Player.GetMoney);

		Assert.True(shop.CanPlayerAfford(grain, 2));
		shop.OnItemsSoldToPlayer(grain, 2);
		shop.OnItemsSoldToPlayer(milk, 1);
		Assert.Equal(money - 2 * (grainPrice + 100) - (milkPrice + 40), GameScene.Player.GetMoney);

		Assert.Equal(grainPrice, market.GetCurrentPriceForItemData(grain));
		GameScene.Time.ForceTimePeriodChange(1);
		Assert.Equal(grainPrice - 20, market.GetCurrentPriceForItemData(grain));
		Assert.Equal(milkPrice, market.GetCurrentPriceForItemData(milk));
	}
}
