using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class PlotTests
{
	static PlotArea Plot(GameObject manager, string name, int farmingPrice, bool idleFarm)
	{
		var go = new GameObject(name);
		go.transform.SetParent(manager.transform, false);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>();
		var plot = go.AddComponent<PlotArea>();
		SceneData.Set(plot, "m_bFarming", true);
		SceneData.Set(plot, "m_iFarmingPrice", farmingPrice);
		SceneData.Set(plot, "_idleFarm", idleFarm);
		SceneData.Set(plot, "_idleFarmType", PlotArea.IdleFarmType.Field);
		return plot;
	}

	static GameObject Row(GameObject parent, string name)
	{
		var row = new GameObject(name);
		row.transform.SetParent(parent.transform, false);
		foreach (var part in new[] { "Icon", "Buy", "Value" })
			new GameObject(part).transform.SetParent(row.transform, false);
		row.transform.Find("Icon").gameObject.AddComponent<Image>();
		row.transform.Find("Value").gameObject.AddComponent<TextMeshProUGUI>();
		return row;
	}

	// The idle farm panel: a field farm's products in its dropdown, each option made from its prefab.
	static IdleFarmGUI IdleFarmPanel(ItemData product)
	{
		var panel = GameScene.Asleep<IdleFarmGUI>();
		panel.gameObject.AddComponent<ControllerNavigation>();
		SceneData.Set(panel, "_idleProductField", new[] { product });
		var dropdown = (MyDropdown)SceneData.Get(GameScene.Fill(panel), "_dropDown");
		var option = SceneData.CreatePrefab("Option");
		GameScene.Fill(option.AddComponent<PanelButton>());
		option.AddComponent<ControllerNavigationElement>();
		SceneData.Set(dropdown, "_buttonPrefab", option);
		GameScene.Fill(((Button)SceneData.Get(GameScene.Fill(dropdown), "_dropButton")).gameObject.AddComponent<PanelButton>());
		return panel;
	}

	// The mayor's map: the selected plot's permission rows and idle farm panel, as the map's start
	// would leave them.
	static GUIMap MayorMap(ItemData product)
	{
		var map = GameScene.Asleep<GUIMap>();
		map.transform.SetParent(GUIManager.Instance.transform.parent, false);
		map.m_iMode = GUIMap.Mode.MayorMap;
		var selected = new GameObject("SelectedArea");
		selected.transform.SetParent(map.transform, false);
		SceneData.Set(map, "m_SelectedArea", selected);
		SceneData.Set(map, "m_cnSelectedPlot", selected.AddComponent<ControllerNavigation>());
		foreach (var row in new[] { "m_ForestryPermission", "m_FarmingPermission", "m_BuildingPermission", "m_ElectricityPermission", "_idleFarmPermission" })
			SceneData.Set(map, row, Row(selected, row));
		SceneData.Set(map, "_permissionsHint", new GameObject("PermissionsHint"));
		SceneData.Set(map, "_idleFarmPanel", IdleFarmPanel(product));
		SceneData.Set(map, "_farmSizeIcons", new[] { new GameObject("Size1").AddComponent<Image>(), new GameObject("Size2").AddComponent<Image>(), new GameObject("Size3").AddComponent<Image>() });
		SceneData.Set(map, "m_tAreaIconSetsParent", new GameObject("AreaIcons").AddComponent<RectTransform>());
		SceneData.Set(map, "m_Player", GameScene.Player);
		SceneData.Set(GUIManager.Instance, "_guiMap", map);
		return map;
	}

	// What a click on the mayor's map leads to once its ray hits a plot.
	static void Select(PlotArea plot)
	{
		typeof(PlotAreaManager).GetMethod("SelectArea", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(PlotAreaManager.Instance, new object[] { plot });
	}

	// The mayor sells farming on a plot for its price, then an idle farm there; given a product, it
	// pays its income at the next period. Refused: a plot too dear stays locked and the money stays.
	[Fact]
	public void SellsPermissionsAndIdleFarmsPay()
	{
		GameScene.Open();
		var wheat = GameScene.Kind("Wheat", d => SceneData.Set(d, "_price", 50));
		MarketTests.OpenMarket(new[] { wheat });
		GUIMap map = MayorMap(wheat);
		var plots = GameScene.Asleep<PlotAreaManager>();
		SceneData.Set(plots, "m_Camera", new GameObject("PlotCamera").AddComponent<Camera>());
		PlotArea cheap = Plot(plots.gameObject, "Plot_2", 500, true), dear = Plot(plots.gameObject, "Plot_3", 5000, false);
		plots.gameObject.SetActive(true);
		GameScene.Frames(1);
		GameScene.Player.ChangeMoneyViaGameMechanic(2000);
		map.gameObject.SetActive(true); // shown; no frame runs while it is open

		Select(cheap);
		map.OnBuyPermissionFarming();
		Assert.True(cheap.FarmingUnlocked);
		Assert.Equal(1500, GameScene.Player.GetMoney);

		Select(dear);
		map.OnBuyPermissionFarming();
		Assert.False(dear.FarmingUnlocked);
		Assert.Equal(1500, GameScene.Player.GetMoney);

		PlotAreaManager.Instance.UnlockIdleFarmsGlobally(); // as the quest that brings them does
		Select(cheap);
		map.OnBuyPermissionIdleFarm();
		Assert.True(cheap.IdleFarmUnlocked);
		Assert.Equal(500, GameScene.Player.GetMoney);
		var dropdown = (MyDropdown)SceneData.Get(SceneData.Get(map, "_idleFarmPanel"), "_dropDown");
		((GameObject)SceneData.Get(dropdown, "_listContent")).GetComponentInChildren<PanelButton>(true).OnPointerClick(null);
		Assert.Equal(wheat, cheap.GetIdleFarmLogic.GetCurrentProduct);
		int price = MarketManager.Instance.GetCurrentPriceForItemData(wheat);
		GameScene.Time.BlockTimePeriods(false); // as the introduction days leave it
		GameScene.Time.SetCurrentDate(GameScene.Time.CurrentDate.AddDays(1)); // full efficiency: a small farm makes 900 / 50 = 18 wheat
		Assert.Equal(500 + price * 18, GameScene.Player.GetMoney);
		Assert.Equal(price * 18, cheap.GetIdleFarmLogic.GetEarnings);
	}
}
