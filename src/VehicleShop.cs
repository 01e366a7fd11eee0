/*
 * Extends Shop for goods that exist as world objects. Buying a vehicle or a carried item spawns it
 * at the first spawn point with clear space. If no point is clear, the sale is refused with a
 * spoken message. Objects in the shop's zone that match a stock entry are listed in
 * m_PlayersVehiclesForSale, which the UI reads by index. The two bought-from-player methods then
 * detach, unload, and destroy or hide the listed object, remove the item from stock and return its
 * price.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleShop : Shop
{
	[SerializeField] private Transform[] m_tVehicleSpawnPoints;

	private bool[] m_bSlots;

	private List<GameObject> m_PlayersVehiclesForSale = new List<GameObject>();

	protected override void Start()
	{
		base.Start();

		m_bSlots = new bool[m_tVehicleSpawnPoints.Length];
		for (int i = 0; i < m_bSlots.Length; i++) { m_bSlots[i] = false; }
	}

	public override void OnItemsSoldToPlayer(ItemData data, int iQuantity)
	{
		// An exact type comparison, so a subclass of VehicleTradeItem falls through to the other
		// branches.
		if (data.ItemPrefab.GetType() == typeof(VehicleTradeItem))
		{
			Transform freeSlot = GetFreeSlot();

			if (freeSlot != null)
			{
				// The base sale runs only after a free slot is found, so nothing is sold when
				// there is no space.
				base.OnItemsSoldToPlayer(data, iQuantity);

				VehicleTradeItem vti = ((VehicleTradeItem)data.ItemPrefab);
				GameObject purchasedVehicle = Instantiate(vti.VehicleSpawnPrefab);
				purchasedVehicle.name              = vti.VehicleSpawnPrefab.name;
				purchasedVehicle.transform.position = freeSlot.position;
				purchasedVehicle.transform.rotation = freeSlot.rotation;
				Speak("VehicleTrade_Success");
				// One unit is taken back out of the player's inventory, since the purchase now
				// exists as the spawned object.
				Player.Instance.Inventory.RemoveItem(data, 1);

				// Keeps the world position; this parent is what OnVehicleBoughtFromPlayer later
				// checks to choose between destroying and deactivating.
				purchasedVehicle.transform.SetParent(DynamicsHolder.Instance.transform, true);
				CameraController.LookAtAndHighlight(purchasedVehicle, Color.green);
			}
			else
			{
				Speak("VehicleTrade_NoSpace");
			}
		}
		else if (data.MustBeCarried)
		{
			Transform freeSlot = GetFreeSlot();

			if (freeSlot != null)
			{
				base.OnItemsSoldToPlayer(data, iQuantity);

				Item purchasedItem = Instantiate(data.ItemPrefab);
				purchasedItem.name             = data.ItemPrefab.name;
				purchasedItem.transform.position = freeSlot.position;
				purchasedItem.transform.rotation = freeSlot.rotation;

				Speak("VehicleTrade_Success");
				Player.Instance.Inventory.RemoveItem(data, 1);

				purchasedItem.transform.SetParent(DynamicsHolder.Instance.transform, true);
				CameraController.LookAtAndHighlight(purchasedItem.gameObject, Color.green);
			}
			else
			{
				Speak("VehicleTrade_NoSpace");
			}
		}
		else
		{
			base.OnItemsSoldToPlayer(data, iQuantity);
		}
	}

	public Transform GetFreeSlot()
	{
		for (int i = 0; i < m_tVehicleSpawnPoints.Length; i++)
		{
			// A point is free when a 1.5-radius sphere centred 0.5 above it overlaps no collider
			// on the placement mask, ignoring triggers; the first free point in array order wins.
			if (Physics.OverlapSphere(m_tVehicleSpawnPoints[i].position + Vector3.up * 0.5f, 1.5f, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore).Length == 0)
			{
				return m_tVehicleSpawnPoints[i];
			}
		}

		return null;
	}

	public override bool CanMakeTransaction(ItemData data, int iItemCount, out string sReasonWhyNot)
	{
		// Only vehicle items get a space check here; carried items are checked for space only when
		// sold.
		if (data.ItemPrefab.GetType() == typeof(VehicleTradeItem))
		{
			if (GetFreeSlot() != null)
			{
				return base.CanMakeTransaction(data, iItemCount,  out sReasonWhyNot);
			}
			else
			{
				sReasonWhyNot = "VehicleTrade_NoSpace";
				return false;
			}
		}
		else
		{
			return base.CanMakeTransaction(data, iItemCount,  out sReasonWhyNot);
		}
	}

	public override void OpenUI()
	{
		// When the version data locks shops, the NPC speaks instead of opening the trade window.
		if (Version.Instance.GetVersionData.LockShops)
		{
			Speak("Demo_ShopsLocked");
		}
		else
		{
			GUIManager.Instance.OpenVehicleTraderWindow(this);
		}
	}

	public int GetVehiclesForSaleCount()
	{
		return m_PlayersVehiclesForSale.Count;
	}

	public GameObject GetVehicleForSale(int idx)
	{
		return m_PlayersVehiclesForSale[idx];
	}

	public override void OnZoneEntered(GameObject zone, GameObject who)
	{
		base.OnZoneEntered(zone, who);

		// An object is listed once, and only if its name matches a vehicle in stock or its Item
		// data is stocked.
		if (!m_PlayersVehiclesForSale.Contains(who))
		{
			if (FindVehicleTradeItem(who) != null)
			{
				m_PlayersVehiclesForSale.Add(who);
			}
			else if (FindNonVehicleTradeItem(who) != null)
			{
				m_PlayersVehiclesForSale.Add(who);
			}
		}
	}

	public override void OnZoneLeft(GameObject zone, GameObject who)
	{
		base.OnZoneLeft(zone, who);

		// An object is unlisted only if it still matches a stock entry when it leaves.
		if (m_PlayersVehiclesForSale.Contains(who))
		{
			if (FindVehicleTradeItem(who) != null)
			{
				m_PlayersVehiclesForSale.Remove(who);
			}
			else if (FindNonVehicleTradeItem(who) != null)
			{
				m_PlayersVehiclesForSale.Remove(who);
			}
		}
	}

	public VehicleTradeItem FindVehicleTradeItem(GameObject vehicle)
	{
		// Searches default, improved and best stock together; the first match wins.
		List<Ingredient> allIngridients = new List<Ingredient>();
		allIngridients.AddRange(m_DefaultStock);
		allIngridients.AddRange(m_ImprovedStock);
		allIngridients.AddRange(m_BestStock);

		// Strips "(Clone)" and then "_0" through "_9", so "Truck_2(Clone)" becomes "Truck".
		string vehicleName = vehicle.name.Replace("(Clone)", "");
		for (int i = 0; i < 10; i++)
		{
			vehicleName = vehicleName.Replace("_"+i, "");
		}

		// exception for motorcycles
		if (vehicle.name.Contains("Motorcycle"))
		{
			vehicleName = "Motorcycle_3w";
		}

		foreach (Ingredient ig in allIngridients)
		{
			VehicleTradeItem vti = ig._itemData.ItemPrefab.GetComponent<VehicleTradeItem>();

			if (vti != null && vehicleName == vti.VehicleSpawnPrefab.name)
			{
				return vti;
			}
		}

		return null;
	}

	public ItemData FindNonVehicleTradeItem(GameObject obj)
	{
		List<Ingredient> allIngridients = new List<Ingredient>();
		allIngridients.AddRange(m_DefaultStock);
		allIngridients.AddRange(m_ImprovedStock);
		allIngridients.AddRange(m_BestStock);

		Item item = obj.GetComponent<Item>();

		if (item == null) { return null; }

		foreach (Ingredient ig in allIngridients)
		{
			// A reference comparison of the object's ItemData with each stocked entry.
			if (ig._itemData == item.ItemData)
			{
				return ig._itemData;
			}
		}

		return null;
	}

	public int OnVehicleBoughtFromPlayer(int iVehicleID, VehicleTradeItem vti)
	{
		// iVehicleID indexes the for-sale list, so it must be read before the entry is removed
		// below.
		GameObject vehicle = m_PlayersVehiclesForSale[iVehicleID];
		int iPrice = GetSellPrice(vti.ItemData);
		QuestManager.Instance.OnQuestEvent(Quest.Event.VehicleSold);

		m_PlayersVehiclesForSale.Remove(vehicle);

		// Joints are released on both sides and carried contents dropped before the vehicle
		// disappears.
		IJointConnectee conn2car = vehicle.GetComponent<IJointConnectee>();
		if (conn2car != null){ conn2car.AutoDisconnect(); }

		IJointConnector conn4car = vehicle.GetComponent<IJointConnector>();
		if (conn4car != null){ conn4car.AutoDisconnect(); }

		IItemCarryingVehicle carrier = vehicle.GetComponent<IItemCarryingVehicle>();
		if (carrier != null)
		{
			carrier.AutoDropContents();
			GUIManager.Instance.Shop.OnItemCarriedDestroyed(carrier);
		}

		// Objects spawned by this shop sit under DynamicsHolder and are destroyed; any other
		// object is only deactivated.
		if (vehicle.transform.parent == DynamicsHolder.Instance.transform)
		{
			Destroy(vehicle.gameObject);
		}
		else
		{
			vehicle.gameObject.SetActive(false);
		}

		// The trade item is removed from stock and its object destroyed; the price read earlier is
		// returned.
		m_Stock.RemoveItem(vti, 1, false);

		Destroy(vti.gameObject);

		return iPrice;
	}

	public int OnObjectBoughtFromPlayer(int iID, Item item)
	{
		GameObject vehicleForSale = m_PlayersVehiclesForSale[iID];
		int iPrice = GetSellPrice(item.ItemData);
		// Raises the same VehicleSold quest event as a vehicle sale.
		QuestManager.Instance.OnQuestEvent(Quest.Event.VehicleSold);

		m_PlayersVehiclesForSale.Remove(vehicleForSale);

		IJointConnectee conn2car = vehicleForSale.GetComponent<IJointConnectee>();
		if (conn2car != null){ conn2car.AutoDisconnect(); }

		IJointConnector conn4car = vehicleForSale.GetComponent<IJointConnector>();
		if (conn4car != null){ conn4car.AutoDisconnect(); }

		IItemCarryingVehicle carrier = vehicleForSale.GetComponent<IItemCarryingVehicle>();
		if (carrier != null)
		{
			carrier.AutoDropContents();
			GUIManager.Instance.Shop.OnItemCarriedDestroyed(carrier);
		}

		if (vehicleForSale.transform.parent == DynamicsHolder.Instance.transform)
		{
			Destroy(vehicleForSale.gameObject);
		}
		else
		{
			vehicleForSale.gameObject.SetActive(false);
		}

		m_Stock.RemoveItem(item, 1, false);

		Destroy(item.gameObject);

		return iPrice;
	}
}
