using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class BarTests
{
	static readonly AppId_t ms_BarDlc = new AppId_t(3);

	// The game scene entered from a start with Steam (the title scene's SteamManager and DLCManager),
	// and the bar, not built yet: its parts hidden but the guest book.
	static BarManager OpenBar()
	{
		GameScene.Open();
		var steam = Object.FindObjectOfType<SteamManager>();
		var dlc = GameScene.Asleep<DLCManager>();
		SceneData.Set(dlc, "m_SteamManager", steam);
		SceneData.Set(dlc, "m_iDLCAppID_PimpMyCottage", 1);
		SceneData.Set(dlc, "m_iDLCAppID_SpreadTheBread", 2);
		SceneData.Set(dlc, "m_iDLCAppID_BoozeBitesBets", (int)ms_BarDlc.m_AppId);
		dlc.gameObject.SetActive(true);

		var book = GameScene.Asleep<GUIBarGuestBook>(); // closed
		book.transform.SetParent(GUIManager.Instance.transform.parent, false);
		SceneData.Set(GUIManager.Instance, "_guiBarGuestBook", book);

		var bar = GameScene.Asleep<BarManager>();
		SceneData.Set(bar, "m_bActive", true);
		SceneData.Set(bar, "m_CustomerDoors", new DoorNoPhysics[0]);
		SceneData.Set(bar, "m_DoorNMCs", new GameObject[0]);
		SceneData.Set(bar, "m_TemporaryCollider", new GameObject("TemporaryCollider"));
		SceneData.Set(bar, "m_tDoorParent", new GameObject("Doors").transform);
		SceneData.Set(bar, "m_Signboard", GameScene.Inactive<BarSignboard>("BarSignboard"));
		SceneData.Set(bar, "m_CallBell", GameScene.Inactive<BarCallBell>("BarCallBell"));
		SceneData.Set(bar, "m_Kitchen", GameScene.Inactive<KitchenExternal>("KitchenExternal"));
		SceneData.Set(bar, "m_MasterSwitch", GameScene.Inactive<BarMasterSwitch>("BarMasterSwitch"));
		new GameObject("GuestBook").AddComponent<BarGuestBook>().transform.SetParent(bar.transform, false);
		bar.gameObject.SetActive(true);
		GameScene.Frames(1);
		return bar;
	}

	// Unowned, the bar switches itself off; owned (the test's own call to the store), it stays on,
	// its reputation moves level and fill and what it earns adds to the day's and the year's takings.
	[Fact]
	public void RunsOnlyWhenOwned()
	{
		BarManager bar = OpenBar();
		Assert.False(DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_3_Booze_Bites_Bets));
		Assert.False(bar.gameObject.activeSelf);

		SteamApps.SetDlcOwnedForTests(ms_BarDlc, true);
		try
		{
			bar = OpenBar();
		}
		finally
		{
			SteamApps.SetDlcOwnedForTests(ms_BarDlc, false);
		}
		Assert.True(DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_3_Booze_Bites_Bets));
		Assert.False(DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_2_SpreadTheBread));
		Assert.True(bar.gameObject.activeSelf);

		bar.OnReputationChange(null, 130, "");
		Assert.Equal((2, 30), (bar.ReputationLevel, bar.ReputationFill));
		bar.OnReputationChange(null, -50, "");
		Assert.Equal((1, 80), (bar.ReputationLevel, bar.ReputationFill));

		bar.OnMoneyEarned(null, 40);
		bar.OnMoneyEarned(null, 25);
		Assert.Equal((65, 65), (bar.DailyEarnings, bar.AnnualEarnings));
		bar.OnNextDayReset();
		Assert.Equal((0, 65), (bar.DailyEarnings, bar.AnnualEarnings));
	}

	// A customer at a bar with nothing in stock gets a tray with no order on it; the save writes the
	// tray all the same, and it loads back with no order.
	[Fact]
	public void TrayWithNothingOrderedIsSavedAndLoaded()
	{
		GameScene.Open();
		BarOrderTray tray = Tray(), loaded = Tray();
		tray.GenerateOrder(new BarMenu());
		loaded.SetupFromData(tray.GetSaveData());
		Assert.Equal(0, loaded.OrderCount);
		Assert.Empty(Engine.Exceptions);
	}

	// A food heater on its stove, with a portion on a burning fire, is taken away; time passing after
	// that heats nothing and burns no fuel.
	[Fact]
	public void HeaterTakenAwayNoLongerHeats()
	{
		GameScene.Open();
		var go = new GameObject("BarFoodHeater");
		go.SetActive(false);
		var stove = go.AddComponent<Stove>();
		var heater = go.AddComponent<BarFoodHeater>();
		SceneData.Set(heater, "m_BigPot", GameScene.Child(go, "BigPot"));
		SceneData.Set(heater, "m_psBigPotSteamFX", GameScene.Child(go, "Steam").AddComponent<ParticleSystem>());
		go.SetActive(true);
		GameScene.Frames(1);
		stove.OnStarted();
		stove.AddFuel(4f);
		heater.AddPortion(GameScene.Kind("Stew"));
		Object.Destroy(go);
		GameScene.Time.SetTimePassMode(TimePassMode.Normal);
		GameScene.Frames(30);
		Assert.Equal(0f, heater.GetProgress());
		Assert.Equal(4f * 15f * 60f, stove.GetBurnTime);
		Assert.Empty(Engine.Exceptions);
	}

	// An order tray as its prefab holds it: one spot each for food, drink and smokes.
	static BarOrderTray Tray()
	{
		var tray = new GameObject("OrderTray").AddComponent<BarOrderTray>();
		foreach (string spots in new[] { "m_tFoodPoints", "m_tDrinkPoints", "m_tSmokePoints" })
			SceneData.Set(tray, spots, new[] { new GameObject("Spot").transform });
		return tray;
	}
}
