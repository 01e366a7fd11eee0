using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Machines and vehicles.
public class MachineTests
{
	[Fact]
	public void TractorIsFuelledDrivenPullsASeederAndIsRepairedWithBolts()
	{
		GameScene.Open();
		Machines.Driving();
		ItemData fuel = GameScene.Kind("Fuel"), bolts = GameScene.Kind("Bolts");
		Tractor tractor = Machines.Tractor(GameScene.Asleep("Tractor"), fuel);
		GameObject engine = Machines.Repairable(tractor.gameObject, bolts, 2);
		tractor.gameObject.SetActive(true);
		GameScene.Frames(2);

		tractor.AddFuelFromPlayer();
		Assert.Contains("Tractor_PlayerHasNoFuelOnHim", GameScene.Said);
		Assert.Equal(0f, tractor.GetFuel());

		GameScene.Backpack.AddItemsFromData(fuel, 3);
		tractor.AddFuelFromPlayer();
		Assert.Equal(3f, tractor.GetFuel());
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItemsInBackpack(fuel));

		// Driven as the driver's controls do it (TractorDrivingActivity): engine on, full throttle.
		tractor.SetActive(true, null);
		tractor.SetThrottleBrake(1f);
		GameScene.Frames(60);
		Assert.InRange(tractor.GetFuel(), 2.5f, 2.999f);
		var wheel = (WheelCollider)SceneData.Get(tractor, "m_RearLeftCollider");
		Assert.True(wheel.motorTorque > 1f);

		// A seeder hitched behind (its Connect interaction) and lowered (the driver's first command)
		// sows the ploughed cells it is pulled over, as the physics would move it.
		CropCell[] cells = Machines.Field(3);
		CropManager.GetInstance().OnPointPlowed(cells[0].GetCenter());
		CropManager.GetInstance().OnPointPlowed(cells[1].GetCenter());
		Seeder seeder = Machines.Seeder(tractor, cells[0].GetCenter());
		var interactions = new List<Interaction>();
		seeder.GetInteractions(interactions);
		GameScene.Player.OnInteraction(interactions.Find(i => i.Name == "Connect"));
		Assert.Same(seeder.gameObject, tractor.GetConnected());
		seeder.ItemContainer.AddItemsFromData(GameScene.Kind("WheatSeedBag"), 10);
		GameScene.Frames(1);
		tractor.OnExternalCommand(0);
		Assert.True(seeder.IsSeederDown());
		for (int i = 0; i < 8; i++)
		{
			tractor.transform.position += Vector3.forward * 0.6f;
			seeder.transform.position += Vector3.forward * 0.6f;
			GameScene.Frames(1);
		}
		Assert.True(cells[0].HasCrops() && cells[1].HasCrops());
		Assert.False(cells[2].HasCrops());
		Assert.InRange(seeder.ItemContainer.GetNumberOfAllItems(), 1, 9);

		// A crash into a wall (what the physics contact leads to) damages a part, and the engine stops.
		var wall = new GameObject("Wall").AddComponent<BoxCollider>();
		tractor.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = Vector3.forward * 10f, impulse = Vector3.back * 5000f, collider = wall });
		GameScene.Frames(2);
		Assert.True(tractor.IsDamaged());
		Assert.Equal(0.00001f, wheel.motorTorque);

		// The part's Repair interaction with a wrench in hand takes the bolts when its time is up.
		GameScene.Backpack.AddItemsFromData(bolts, 3);
		GameScene.Inventory.Equip(Machines.Wrench());
		var repair = new List<Interaction>();
		engine.GetComponent<RepairElement>().GetInteractions(repair);
		GameScene.Player.OnInteraction(repair[0]);
		GameScene.Frames(60 * 4);
		Assert.False(tractor.IsDamaged());
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItemsInBackpack(bolts));

		tractor.SetFuel(0f);
		GameScene.Frames(2);
		Assert.False(tractor.HasFuel());
		Assert.Equal(0.00001f, wheel.motorTorque);
		Assert.Empty(Engine.Exceptions);
	}

	// A fuelled motorcycle ridden at full throttle in first gear drives its wheels.
	[Fact]
	public void MotorcycleWithFuelDrivesItsWheelsAtThrottle()
	{
		GameScene.Open();
		Machines.Driving();
		ItemData fuel = GameScene.Kind("Fuel");
		var go = GameScene.Asleep("Motorcycle");
		go.AddComponent<Rigidbody>();
		go.AddComponent<SubmersionChecker>();
		Machines.Wire(go.AddComponent<AudioTires>());
		var states = GameScene.Asleep("KazioStates");
		states.AddComponent<CharacterState_LeadingHorse>();
		states.AddComponent<KazioStates>();
		states.SetActive(true);
		var bike = go.AddComponent<Motorcycle>();
		var audio = GameScene.Child(go, "Audio");
		GameScene.Child(audio, "EngineAudio").AddComponent<AudioSource>();
		GameScene.Child(audio, "TurboAudio").AddComponent<AudioSource>();
		SceneData.Set(bike, "m_MainAudio", audio);
		SceneData.Set(bike, "m_FuelItemData", fuel);
		SceneData.Set(bike, "m_acSteeringVelocityCurve", new AnimationCurve(new Keyframe(0f, 1f)));
		Item trunk = GameScene.NewItem(GameScene.Kind("Trunk", d => SceneData.Set(d, "_isContainter", true)));
		trunk.transform.SetParent(go.transform);
		SceneData.Set(bike, "m_Trunk", trunk);
		Machines.Wire(bike);
		go.SetActive(true);
		GameScene.Frames(2);

		GameScene.Backpack.AddItemsFromData(fuel, 3);
		bike.AddFuelFromPlayer();
		bike.SetActive(true);
		bike.SetControls(0f, 1f, 0f);
		GameScene.Frames(60);
		Assert.Equal(1, bike.GetGear());
		var wheel = (WheelCollider)SceneData.Get(bike, "m_WheelColliderRear");
		Assert.True(wheel.motorTorque > 1f);
		Assert.Empty(Engine.Exceptions);
	}

	// On the river, the boat probes its four water-check points in turn, each by its own direction:
	// north-west, north-east, south-west, south-east.
	[Fact]
	public void BoatNamesEachWaterCheckPointByItsDirection()
	{
		GameScene.Open();
		new GameObject("River Polygon").AddComponent<BoxCollider>();
		var go = GameScene.Asleep("Boat");
		var boat = go.AddComponent<Boat>();
		SceneData.Set(boat, "_rigidbody", go.AddComponent<Rigidbody>());
		Machines.Wire(boat);
		foreach (string side in new[] { "_paddleLeft", "_paddleRight" })
			SceneData.Set(boat, side, GameScene.Child(go, side).AddComponent<Paddle>());
		foreach (string side in new[] { "_left", "_right" })
			GameScene.Child(((Component)SceneData.Get(boat, side)).gameObject, "Paddle");
		var quest = GameScene.Child(go, "Quest").AddComponent<QuestRelatedObject>();
		Machines.Wire(quest);
		SceneData.Set(boat, "_questRelatedObject", quest);
		SceneData.Set(boat, "_upDownCurve", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(boat, "_rotationCurve", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(boat, "_placesRaycastCheckingWater", new[] { "NW", "NE", "SW", "SE" }.Select(p => GameScene.Child(go, p).transform).ToArray());
		go.SetActive(true);
		GameScene.Frames(3 * 60);

		var probed = Enumerable.Range(0, 5).Select(i => boat.CheckDirections().Item1);
		Assert.Equal(new[] { SailBoatActivity.Direction.NorthWest, SailBoatActivity.Direction.NorthEast, SailBoatActivity.Direction.SouthWest, SailBoatActivity.Direction.SouthEast, SailBoatActivity.Direction.NorthWest }, probed);
		Assert.Empty(Engine.Exceptions);
	}

	// Five potatoes loaded on a cart (four on its stack's places, one over them) sell for five at a
	// shop.
	[Fact]
	public void CartSellsEachCarriedPotatoOnce()
	{
		GameScene.Open();
		ItemData potato = GameScene.Kind("Potato", d =>
		{
			SceneData.Set(d, "_price", 10);
			d.ItemPrefab.gameObject.AddComponent<BoxCollider>();
			d.ItemPrefab.gameObject.AddComponent<Rigidbody>();
		});

		var (cart, stack, shop, shopWindow, cartWindow) = CartAtShop(potato, new[] { new Ingredient(potato, 5f) });

		// Dropped into the cart (what their fall into its stack's trigger leads to).
		for (int i = 0; i < 5; i++)
			stack.gameObject.SendMessage("OnTriggerEnter", GameScene.NewItem(potato).GetComponent<Collider>());
		GameScene.Frames(60);
		Assert.Equal(5, cart.GetAllCarriedItemDatas()[potato]);

		GUIManager.Instance.OpenCartWindow(cart, shop);
		Assert.Equal(25, cartWindow.GetTotalSellMoney());
		int money = GameScene.Player.GetMoney;
		cartWindow.SellAllFromVehicle();
		Assert.Equal(money + 25, GameScene.Player.GetMoney);
		Assert.Equal(5, shopWindow.ItemContainer.GetNumberOfItems(potato));
		Assert.Equal(0, stack.GetItemsCount());
		Assert.Empty(Engine.Exceptions);
	}

	// Sell all at a shop that takes carrots but not from a vehicle: the potatoes are paid and sold,
	// the carrot lying in the cart stays there and the shop gets none.
	[Fact]
	public void CartSellAllLeavesGoodsTheShopBlocksFromVehicles()
	{
		GameScene.Open();
		ItemData potato = GameScene.Kind("Potato", d =>
		{
			SceneData.Set(d, "_price", 10);
			d.ItemPrefab.gameObject.AddComponent<BoxCollider>();
			d.ItemPrefab.gameObject.AddComponent<Rigidbody>();
		});
		ItemData carrot = GameScene.Kind("Carrot", d => SceneData.Set(d, "_price", 10));

		var (cart, stack, shop, shopWindow, cartWindow) = CartAtShop(potato, new[] { new Ingredient(potato, 5f), new Ingredient(carrot, 5f) });
		SceneData.Set(shop, "m_ItemDatasBlockedForSaleFromVehicle", new[] { carrot });

		// Potatoes dropped into the cart's stack, a carrot lying loose in its load zone.
		for (int i = 0; i < 4; i++)
			stack.gameObject.SendMessage("OnTriggerEnter", GameScene.NewItem(potato).GetComponent<Collider>());
		GameScene.NewItem(carrot).transform.SetParent(cart.transform.Find("LoadZone"), true);
		GameScene.Frames(60);
		Assert.Equal(1, cart.GetAllCarriedItemDatas()[carrot]);

		GUIManager.Instance.OpenCartWindow(cart, shop);
		int money = GameScene.Player.GetMoney;
		cartWindow.SellAllFromVehicle();
		Assert.Equal(money + 20, GameScene.Player.GetMoney);
		Assert.Equal(4, shopWindow.ItemContainer.GetNumberOfItems(potato));
		Assert.Equal(0, shopWindow.ItemContainer.GetNumberOfItems(carrot));
		Assert.Equal(1, cart.GetAllCarriedItemDatas()[carrot]);
		Assert.Empty(Engine.Exceptions);
	}

	// A horse hitched to a cart (its own AI, which the hitch turns off, left asleep), driven forward
	// at the first step with the strafe-right key held: the horse is sent to the right of straight
	// ahead.
	[Fact]
	public void CartDrivenForwardTurnsWhenSteered()
	{
		GameScene.Open();
		var (cart, _, _, _, _) = CartAtShop(GameScene.Kind("Potato"), new Ingredient[0]);
		Machines.Driving();
		var (animal, ai) = Machines.Horse(cart, Vector3.zero, "m_StripeHangeCurve", "m_StripeBendCurveLeft", "m_StripeBendCurveRight");
		cart.SetupHorse(ai);

		GameScene.Player.OnInteraction(new Interaction("Use", typeof(CartDrivingActivity), cart.gameObject));
		ControllerSupport.Instance.OnUpActionEvent();
		Input.PressKey(KeyCode.D);
		GameScene.Frames(60);
		Assert.True(animal.MoveDirection.x > 0.1f);
		Assert.Empty(Engine.Exceptions);
	}

	// A horse standing just ahead of a manure spreader, hitched by the spreader's Connect, driven
	// forward at the first step with the strafe-right key held: the horse is sent to the right.
	[Fact]
	public void ManureSpreaderDrivenForwardTurnsWhenSteered()
	{
		GameScene.Open();
		Machines.Driving();
		Assert.True(HitchAndSteerRight<ManureSpreader>("ManureSpreader").MoveDirection.x > 0.1f);
		Assert.Empty(Engine.Exceptions);
	}

	// The same with a horse-drawn mower: the horse is sent to the right.
	[Fact]
	public void MowerDrivenForwardTurnsWhenSteered()
	{
		GameScene.Open();
		Machines.Driving();
		Machines.Asleep<SeasonFoodManager>();
		new GameObject("VehiclesManager").AddComponent<VehiclesManager>();
		Assert.True(HitchAndSteerRight<Mower>("Mower").MoveDirection.x > 0.1f);
		Assert.Empty(Engine.Exceptions);
	}

	// A horse-drawn machine with a horse 1.5 ahead of its connection check point and the cart
	// driving preset the game's resources hold, which horse-drawn machines drive with; the horse is
	// hitched by the machine's Connect, and the machine is used and driven forward at the first
	// step with the strafe-right key held for a second.
	static MalbersAnimations.Controller.MAnimal HitchAndSteerRight<T>(string name) where T : Component, IInteractive
	{
		GameScene.Player.ActivityPresetsByActivityType[typeof(CartDrivingActivity)] = SceneData.CreateAsset<CartDrivingActivityPreset>("Driving cart preset", p =>
		{
			SceneData.Set(p, "m_acSpeedUpClips", new AudioClip[1]);
			SceneData.Set(p, "m_acSpeedDownClips", new AudioClip[1]);
		});
		var go = GameScene.Asleep(name);
		go.AddComponent<Rigidbody>();
		foreach (var type in new[] { typeof(VehicleConnectionLimitter), typeof(WheelDriftHelper) })
			Machines.Wire(go.AddComponent(type));
		var machine = go.AddComponent<T>();
		Machines.Wire(machine);
		go.SetActive(true);
		var ahead = ((Transform)SceneData.Get(machine, "m_tConnectionCheckPoint")).position + Vector3.forward * 1.5f;
		var (animal, _) = Machines.Horse(machine, ahead, "m_StripeHangeCurve", "m_StripeBendCurve");

		foreach (string use in new[] { "Connect", "Use" })
		{
			var interactions = new List<Interaction>();
			machine.GetInteractions(interactions);
			GameScene.Player.OnInteraction(interactions.Find(i => i.Name == use));
		}
		ControllerSupport.Instance.OnUpActionEvent();
		Input.PressKey(KeyCode.D);
		GameScene.Frames(60);
		return animal;
	}

	// A cart with a stack of four places for the given kind, a shop with that stock, and the windows
	// that selling from the cart opens.
	static (Cart, DynamicItemStack, Shop, GUIShop, GUICart) CartAtShop(ItemData kind, Ingredient[] stock)
	{
		var cart = Machines.Cart();
		var go = cart.gameObject;
		SceneData.Set(cart, "m_LoadZone", GameScene.Child(go, "LoadZone").AddComponent<HelperZone>());
		var stackObject = GameScene.Child(go, "Stack");
		for (int i = 0; i < 4; i++)
			GameScene.Child(stackObject, "Place" + i);
		var stack = stackObject.AddComponent<DynamicItemStack>();
		stack.m_ApplicableItemDatas = new[] { kind };
		stack.m_iOvercapacity = 5;
		SceneData.Set(cart, "m_DynamicStack", stack);
		Machines.Wire(cart);
		go.SetActive(true);

		var shop = GameScene.Asleep("Shop").AddComponent<Shop>();
		Machines.Wire(shop);
		SceneData.Set(shop, "m_DefaultStock", stock);
		SceneData.Set(shop, "m_Setup", GameScene.Asleep("ShopSetup").AddComponent<ShopSetup>());
		var shopWindow = GameScene.Asleep("GUIShop").AddComponent<GUIShop>();
		SceneData.Set(shopWindow, "ItemContainer", new ItemContainer(shop.transform, false));
		var cartWindow = GameScene.Asleep("GUICart").AddComponent<GUICart>();
		Machines.Wire(cartWindow);
		var slot = SceneData.CreatePrefab("ItemSlot");
		slot.AddComponent<UnityEngine.UI.Button>();
		Machines.Wire(slot.AddComponent<GUIItemSlot>());
		SceneData.Set(cartWindow, "_gUIItemSlotPrefab", slot.GetComponent<GUIItemSlot>());
		SceneData.Set(cartWindow, "_guiItemInfo", GameScene.Asleep("ItemInfo").AddComponent<GUIItemInfo>());
		SceneData.Set(GUIManager.Instance, "_guiShop", shopWindow);
		SceneData.Set(GUIManager.Instance, "_guiCart", cartWindow);
		var inventory = GameScene.Asleep("GUIInventory").AddComponent<GUIInventory>();
		SceneData.Set(inventory, "nl", inventory.gameObject.AddComponent<ControllerNavigation>());
		SceneData.Set(GUIManager.Instance, "_inventory", inventory);
		GameScene.Frames(2);
		return (cart, stack, shop, shopWindow, cartWindow);
	}

	// A tractor with no repairable parts and no paints: it is offered for driving, and its
	// save loads back past the empty paint block to its toggled parts.
	[Fact]
	public void TractorWithoutRepairsOrPaintsIsDrivenAndLoadsItsSave()
	{
		GameScene.Open();
		Tractor tractor = Machines.Tractor(GameScene.Asleep("Tractor"), GameScene.Kind("Fuel"));
		var part = GameScene.Child(tractor.gameObject, "Roof").AddComponent<VehicleToggleablePart>();
		Machines.Wire(part);
		SceneData.Set(tractor, "m_ToggleableParts", new[] { part });
		tractor.gameObject.SetActive(true);
		GameScene.Frames(2);

		var interactions = new List<Interaction>();
		tractor.GetInteractions(interactions);
		Assert.Equal(typeof(TractorDrivingActivity), interactions.Find(i => i.Name == "Use").ActivityType);

		part.Set(false);
		string save = tractor.GiveAdditionalInfoSave();
		part.Set(true);
		tractor.ReadAdditionaInfoFromSave(save);
		Assert.False(part.IsOn());
	}

	// Three loads hitched behind a tractor, the centre one unhitched, then a fourth hitched: it takes
	// the free centre anchor, not one in use.
	[Fact]
	public void TractorHitchesANewLoadOnTheFreedAnchor()
	{
		GameScene.Open();
		Tractor tractor = Machines.Tractor(GameScene.Asleep("Tractor"), GameScene.Kind("Fuel"));
		GameScene.Child(tractor.gameObject, "RearConnectorPoint");
		tractor.gameObject.SetActive(true);
		Engine.RegisterResource("Various/Connections/Connection_LeatherStipes", Machines.Strap());
		var loads = new Towable[4];
		for (int i = 0; i < loads.Length; i++)
			loads[i] = Machines.Load("Load" + i);
		GameScene.Frames(1);

		// What the Connect interaction's search around each load finds: the tractor.
		for (int i = 0; i < 3; i++)
			Assert.True(loads[i].TryToConnectTo(tractor, loads[i].GetFreeConnectPoint()));
		var interactions = new List<Interaction>();
		loads[0].GetInteractions(interactions);
		GameScene.Player.OnInteraction(interactions.Find(i => i.Name == "Disconnect"));
		GameScene.Frames(1);
		Assert.True(loads[3].TryToConnectTo(tractor, loads[3].GetFreeConnectPoint()));

		SpringJoint[] joints = tractor.GetComponents<SpringJoint>();
		Assert.Equal(new Vector3(0f, 0.4f, -2f), Array.Find(joints, j => j.connectedBody.gameObject == loads[3].gameObject).anchor);
		Assert.Equal(3, new HashSet<Vector3>(Array.ConvertAll(joints, j => j.anchor)).Count);
		Assert.Empty(Engine.Exceptions);
	}

	// Loads dropped on a trailer: an item that saving ignores is not listed, and a stack
	// taken off again is neither listed nor carried.
	[Fact]
	public void TrailerListsOnlySavedLoadsThatStayOnIt()
	{
		GameScene.Open();
		new GameObject("ItemStackManager").AddComponent<ItemStackManager>();
		ItemData log = GameScene.Kind("Log", d => d.ItemPrefab.gameObject.AddComponent<BoxCollider>());
		var trailer = GameScene.Asleep("Trailer").AddComponent<TrailerTest>();
		Machines.Wire(trailer);
		trailer.gameObject.SetActive(true);
		Item kept = GameScene.NewItem(log), ignored = GameScene.NewItem(log);
		ignored.IgnoreSave = true;
		var stackObject = GameScene.Asleep("Stack");
		stackObject.AddComponent<BoxCollider>();
		var stack = stackObject.AddComponent<ItemStack>();
		SceneData.Set(stack, "_storedItemData", log);
		SceneData.Set(stack, "_itemsStartCount", 2);
		stackObject.SetActive(true);
		GameScene.Frames(2);

		// What their falls into and out of the trailer's trigger lead to.
		foreach (Component load in new Component[] { kept, ignored, stack })
			trailer.gameObject.SendMessage("OnTriggerEnter", load.GetComponent<Collider>());
		trailer.gameObject.SendMessage("OnTriggerExit", stack.Collider);
		Assert.Equal(kept.SaveID.ToString(), trailer.GiveAdditionalInfoSave());
		Assert.Same(DynamicsHolder.Instance.transform, stack.transform.parent);
		Assert.Empty(Engine.Exceptions);
	}
}

// What the game scene holds for the machines, built as the engine would load it.
static class Machines
{
	// A machine's part that breaks and is repaired with some of a kind of item.
	public static GameObject Repairable(GameObject machine, ItemData kind, int count)
	{
		var part = GameScene.Child(machine, "Engine");
		part.AddComponent<MeshRenderer>();
		part.AddComponent<BoxCollider>();
		var detector = GameScene.Child(machine, "Presence");
		detector.AddComponent<BoxCollider>();
		var repairs = machine.AddComponent<RepairAbleMachine>();
		Wire(repairs);
		SceneData.Set(repairs, "_playerPresenceDetector", detector.AddComponent<ObjectPresenceDetector>());
		var info = SceneData.CreateAsset<RepairObjectScriptableObject>("Engine repair", r => r.RequiredItemsWhenDamaged = new List<RepairObjectScriptableObject.Requirement> { new RepairObjectScriptableObject.Requirement { ItemData = kind, NumberOfItems = count } });
		repairs.ObjectToRepairInfoList.Add(new RepairAbleMachine.ObjectToRepairInfo { ObjectSetup = part, Info = info, CustomMeshRenderer = new MeshRenderer[0], Fault = RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Working });
		return part;
	}

	// A field of a row of cells along the z axis, each a place the field projector's terrain ray
	// would give, with wheat to sow on it.
	public static CropCell[] Field(int count)
	{
		var wheat = new GameObject("Wheat").AddComponent<CropData>();
		wheat.m_Materials = new[] { new Material((Shader)null) };
		wheat.m_vPhasesUVs = new Vector4[1];
		wheat.m_cGrowthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		wheat.m_FXPrefabs = new[] { SceneData.CreatePrefab("WheatFX") };
		var crops = GameScene.Fields(wheat);
		var points = new List<Vector3>();
		for (int i = 0; i < count; i++)
			points.Add(new Vector3(CropCell.ms_vWorldOffset.x + 0.3f, 0f, CropCell.ToFloat(i) + CropCell.ms_vWorldOffset.z + 0.3f));
		SceneData.Set(crops.GetComponentInChildren<FieldProjector>(), "m_Points", points);
		crops.ActivateProjectors();
		var cells = new CropCell[count];
		for (int i = 0; i < count; i++)
			cells[i] = crops.GetCellAt(0, i);
		return cells;
	}

	// A seeder standing behind the tractor, facing the same way, its seeding centre behind the point;
	// the player stands by them.
	public static Seeder Seeder(Tractor tractor, Vector3 before)
	{
		Asleep<SeasonFoodManager>();
		new GameObject("VehiclesManager").AddComponent<VehiclesManager>();
		var go = GameScene.Asleep("Seeder");
		go.AddComponent<Rigidbody>();
		Wire(go.AddComponent<VehicleConnectionLimitter>());
		Wire(go.AddComponent<WheelDriftHelper>());
		var seeder = go.AddComponent<Seeder>();
		Wire(seeder);
		((Transform)SceneData.Get(seeder, "m_tConnectionCheckPoint")).localPosition = new Vector3(0f, 0f, 1.5f);
		((Transform)SceneData.Get(seeder, "m_tSeedingCenter")).localPosition = new Vector3(0f, 0f, -1f);
		go.transform.position = before + new Vector3(0f, 0f, 0.5f);
		tractor.transform.position = go.transform.position + new Vector3(0f, 0f, 4f);
		tractor.RearConnector.localPosition = new Vector3(0f, 0f, -2f);
		GameScene.Player.transform.position = tractor.transform.position + Vector3.right * 2f;
		go.SetActive(true);
		return seeder;
	}

	// A load the player can hitch, with a connect point at each end.
	public static Towable Load(string name)
	{
		var go = GameScene.Asleep(name);
		go.AddComponent<Rigidbody>();
		go.AddComponent<BoxCollider>();
		var load = go.AddComponent<Towable>();
		SceneData.Set(load, "m_tConnectPoints", new[] { GameScene.Child(go, "Front").transform, GameScene.Child(go, "Back").transform });
		go.SetActive(true);
		return load;
	}

	// The strap prefab drawn between a load and its puller: two stripes with their points.
	public static GameObject Strap()
	{
		var prefab = SceneData.CreatePrefab("Connection_LeatherStipes");
		var strap = prefab.AddComponent<ConnectionVisualizer>();
		foreach (string side in new[] { "m_StripeLeft", "m_StripeRight" })
		{
			var stripe = GameScene.Child(prefab, side);
			foreach (string point in new[] { "Stripe_Start", "Stripe_Target", "Stripe_Mid" })
				GameScene.Child(stripe, point);
			SceneData.Set(strap, side, stripe.transform);
		}
		SceneData.Set(strap, "m_StripeHangCurve", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(strap, "m_StripeBendCurve", new AnimationCurve(new Keyframe(0f, 0f)));
		return prefab;
	}

	// A wrench as its prefab holds it, lying in the world.
	public static Item Wrench()
	{
		var prefab = SceneData.CreatePrefab("Wrench");
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<BoxCollider>();
		var wrench = prefab.AddComponent<Wrench>();
		SceneData.Set(wrench, "_audioClips", new List<AudioClip> { null });
		SceneData.Set(wrench, "_itemData", SceneData.CreateAsset<ItemData>("Wrench", d => SceneData.Set(d, "_itemPrefab", wrench)));
		return UnityEngine.Object.Instantiate(wrench);
	}

	// What driving a tractor reaches besides: its dashboard, the inventory window, the player's
	// IK, and the first-person view chosen.
	// A hand-pulled cart with its two front wheels, asleep and not yet wired.
	public static Cart Cart()
	{
		var go = GameScene.Asleep("Cart");
		go.AddComponent<Rigidbody>();
		foreach (var type in new[] { typeof(VehicleConnectionLimitter), typeof(WheelDriftHelper), typeof(AudioTires), typeof(HandPulledVehicle) })
			Wire(go.AddComponent(type));
		var cart = go.AddComponent<Cart>();
		SceneData.Set(cart, "m_WheelColliders", new[] { GameScene.Child(go, "WheelFL").AddComponent<WheelCollider>(), GameScene.Child(go, "WheelFR").AddComponent<WheelCollider>() });
		SceneData.Set(cart, "m_Wheels", new[] { GameScene.Child(go, "ModelFL").transform, GameScene.Child(go, "ModelFR").transform });
		return cart;
	}

	// A horse with its collar (its own AI left asleep) standing at a place, the player's states
	// for leading it, and the stripes and curves that a horse-drawn machine draws to it.
	public static (MalbersAnimations.Controller.MAnimal, AIHorseV2_0) Horse(Component machine, Vector3 position, params string[] curves)
	{
		var states = GameScene.Asleep("KazioStates");
		states.AddComponent<CharacterState_LeadingHorse>();
		states.AddComponent<KazioStates>();
		states.SetActive(true);
		var horse = GameScene.Asleep("Horse");
		horse.transform.position = position;
		var animal = horse.AddComponent<MalbersAnimations.Controller.MAnimal>();
		var ai = AnimalTests.Body<AIHorseV2_0>(horse, "Horse", new ItemData[0], false);
		SceneData.Set(ai, "m_ReinsRenderers", new Renderer[0]);
		var collar = GameScene.Child(horse, "HorseCollar");
		GameScene.Child(collar, "Connection_L");
		GameScene.Child(collar, "Connection_R");
		foreach (string side in new[] { "m_StripeLeft", "m_StripeRight" })
			foreach (string point in new[] { "Stripe_Horse", "Stripe_Mid" })
				GameScene.Child(((Transform)SceneData.Get(machine, side)).gameObject, point);
		foreach (string curve in curves)
			SceneData.Set(machine, curve, new AnimationCurve(new Keyframe(0f, 0f)));
		return (animal, ai);
	}

	public static void Driving()
	{
		var dashboard = Asleep<GUITractor>();
		Wire(dashboard);
		SceneData.Set(dashboard, "m_ExternalCommandsKeys", new[] { GameScene.Child(dashboard.gameObject, "Key1").AddComponent<TMPro.TextMeshProUGUI>(), GameScene.Child(dashboard.gameObject, "Key2").AddComponent<TMPro.TextMeshProUGUI>() });
		SceneData.Set(dashboard, "m_ExternalCommandsNames", new[] { GameScene.Child(dashboard.gameObject, "Name1").AddComponent<UnityEngine.UI.Text>(), GameScene.Child(dashboard.gameObject, "Name2").AddComponent<UnityEngine.UI.Text>() });
		var inventory = GameScene.Asleep("GUIInventory").AddComponent<GUIInventory>();
		Wire(inventory);
		SceneData.Set(GUIManager.Instance, "_inventory", inventory);
		PlayerPrefs.SetInt("CameraMode", 0);
		GameObject player = GameScene.Player.gameObject;
		player.AddComponent<RootMotion.FinalIK.Grounder>();
		player.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
	}

	// A tractor as its prefab holds it: wheels, audio, exhaust and its fuel kind.
	public static Tractor Tractor(GameObject go, ItemData fuel)
	{
		go.AddComponent<Rigidbody>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<SubmersionChecker>();
		Tractor tractor = go.AddComponent<Tractor>();
		var audio = GameScene.Child(go, "Audio");
		GameScene.Child(audio, "EngineAudio").AddComponent<AudioSource>();
		GameScene.Child(audio, "TurboAudio").AddComponent<AudioSource>();
		SceneData.Set(tractor, "m_MainAudio", audio);
		SceneData.Set(tractor, "m_fTransmissions", new[] { -1f, 1f, 2f });
		SceneData.Set(tractor, "m_FuelItemData", fuel);
		Wire(tractor);
		return tractor;
	}

	// Sets each serialized engine reference that the scene would hold (a child object with that
	// component) and each list or array to an empty one, as the engine loads them.
	public static void Wire(Component c)
	{
		for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.GetValue(c) != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
					continue;
				Type ft = f.FieldType;
				if (ft.IsArray)
					f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(c, Activator.CreateInstance(ft));
				else if (ft == typeof(GameObject))
					f.SetValue(c, GameScene.Child(c.gameObject, f.Name));
				else if (ft == typeof(Transform))
					f.SetValue(c, GameScene.Child(c.gameObject, f.Name).transform);
				else if (typeof(Component).IsAssignableFrom(ft) && (ft.Namespace?.StartsWith("UnityEngine") == true || ft.Namespace == "TMPro"))
					f.SetValue(c, GameScene.Child(c.gameObject, f.Name).AddComponent(ft));
			}
	}

	// A singleton whose Awake needs far more of the scene than the job uses, asleep and registered.
	public static T Asleep<T>() where T : Component
	{
		T c = GameScene.Asleep<T>();
		const BindingFlags statics = BindingFlags.Static | BindingFlags.Public;
		if (typeof(T).GetField("Instance", statics) is FieldInfo field)
			field.SetValue(null, c);
		else
			typeof(T).GetProperty("Instance", statics).SetValue(null, c);
		return c;
	}
}
