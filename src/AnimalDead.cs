/*
 * Turns a dead animal into something the player can use: once Activate has run it offers to
 * harvest the loot on site, use a nearby slaughter bench, and lift or pick up the carcass. The
 * loot is a per-instance copy of the matching prefab's ingredients, halved when the animal died
 * hungry. Lifting or picking replaces this object with the item version and moves the hungry and
 * harvested state across through CloneLoot. The loot, prefab name and flags are also written to
 * and read back from '&', '|' and '^'-separated save strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimalDead : MonoBehaviour, IInteractive
{
	private bool m_bActive;

	private bool m_bHarvested;

	[Header("This item data will be put to EQ when Player picks carcass up")]
	[SerializeField]
	private ItemData m_DeadItemData;

	[Header("Items below will be added to EQ if player harvests carcass on site")]
	[SerializeField]
	private Ingredient[] m_Loot;

	private Item m_Item;

	public ItemData DeadItemData
	{
		get
		{
			return m_DeadItemData;
		}
		set
		{
			m_DeadItemData = value;
		}
	}

	public bool IsHarvested => m_bHarvested;

	public bool IsActive => m_bActive;

	public Ingredient[] Loot => m_Loot;

	public bool SetHungry
	{
		set
		{
			IsHungry = value;
		}
	}

	public bool IsHungry { get; private set; }

	public string SetPrefabAnimalName
	{
		set
		{
			PrefabAnimalName = value;
		}
	}

	public string PrefabAnimalName { get; set; }

	private void Awake()
	{
		if (!string.IsNullOrEmpty(PrefabAnimalName))
		{
			return;
		}
		AIAnimal2_0 aiAnimal = GetComponent<AIAnimal2_0>();
		if (aiAnimal != null)
		{
			PrefabAnimalName = aiAnimal.NameOfAnimal;
		}
	}

	public void GetInteractions(List<Interaction> list)
	{
		if (!m_bActive)
		{
			return;
		}
		// Once harvested, an entry with an empty label and no action stands in place of the
		// harvest option.
		if (!m_bHarvested)
		{
			list.Add(new Interaction("HarvestAnimalOnSite", null, base.gameObject, OnHarvestedOnSite));
		}
		else
		{
			list.Add(new Interaction("", null, base.gameObject, null));
		}
		if (CheckForSlaughterBench() != null)
		{
			list.Add(new Interaction("Use", null, base.gameObject, ForceSlaughterBenchUse));
		}
		if (m_Item == null)
		{
			if (m_DeadItemData.MustBeCarried)
			{
				list.Add(new Interaction("Lift", null, base.gameObject, OnLifted));
			}
			else
			{
				list.Add(new Interaction("Pick", null, base.gameObject, OnPicked));
			}
		}
		else
		{
			// When the object is already an Item, no lift or pick is added and the whole list is
			// reversed, including entries added by earlier callers.
			list.Reverse();
		}
	}

	private void OnEnable()
	{
		m_Item = GetComponent<Item>();
		if (m_Loot == null)
		{
			// A one-slot array holding null; harvest, loot counts and saving all skip null
			// entries.
			m_Loot = new Ingredient[1];
		}
	}

	/// <summary>
	/// IsHungry is set even if the prefab is not found, but PrefabAnimalName changes only on
	/// success.
	/// </summary>
	public void MakeStarve(bool starve, string nameOfPrefabAI = null)
	{
		string prefabName = (string.IsNullOrEmpty(nameOfPrefabAI) ? PrefabAnimalName : nameOfPrefabAI);
		GameObject prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName(prefabName, null);
		IsHungry = starve;
		if (prefab != null)
		{
			AnimalDead animalDead = prefab.GetComponent<AnimalDead>();
			if (animalDead == null)
			{
				DeadAnimalItem deadAnimalItem = prefab.GetComponent<DeadAnimalItem>();
				if (deadAnimalItem != null)
				{
					// An item prefab without this component points at its living prefab, whose
					// loot is used.
					animalDead = deadAnimalItem.AlivePrefab.GetComponent<AnimalDead>();
				}
			}
			if (animalDead == null)
			{
				Debug.Log("Exception: Animal dead prefab null");
				return;
			}
			m_Loot = new Ingredient[animalDead.m_Loot.Length];
			for (int i = 0; i < m_Loot.Length; i++)
			{
				Ingredient ingredient = animalDead.m_Loot[i];
				// New Ingredient objects, so halving below never alters the prefab's own loot.
				m_Loot[i] = new Ingredient(ingredient._itemData, ingredient._fAmount);
			}
			PrefabAnimalName = prefabName;
			for (int j = 0; j < m_Loot.Length; j++)
			{
				float fAmount = animalDead.Loot[j]._fAmount;
				// Example: a prefab amount of 5 becomes 2.5 when starving, and harvest truncates
				// it to 2.
				m_Loot[j]._fAmount = (starve ? (fAmount / 2f) : fAmount);
			}
		}
		else
		{
			Debug.Log("Exception: prefab '" + prefabName + "' not found");
		}
	}

	private void OnHarvestedOnSite()
	{
		Inventory inventory = Player.Instance.Inventory;
		if (m_Loot == null)
		{
			Debug.Log("Array is empty");
			return;
		}
		foreach (Ingredient ingredient in m_Loot)
		{
			if (ingredient == null)
			{
				continue;
			}
			if (inventory.Backpack.ItemContainer.IsEnoughSpaceForItems(ingredient._itemData, (int)ingredient._fAmount))
			{
				inventory.AddItemsToInventory(ingredient._itemData, (int)ingredient._fAmount);
				InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, (int)ingredient._fAmount, true);
				QuestManager.Instance.OnPlayerBoughtItem(ingredient._itemData, (int)ingredient._fAmount);
				// Set as soon as any ingredient fits; after that harvest is no longer offered and
				// GetLootCount returns 0, including for ingredients that did not fit.
				m_bHarvested = true;
			}
			else
			{
				SpeakAbility.SpeakNoMoreSpace();
			}
		}
	}

	private void OnLifted()
	{
		GameObject itemObject = SwitchToItemNow();
		Player.Instance.ForceSetActivity(typeof(CarryingActivity), itemObject);
	}

	private void ForceSlaughterBenchUse()
	{
		SlaughterBench slaughterBench = CheckForSlaughterBench();
		if (slaughterBench != null)
		{
			slaughterBench.ForceUsingAnimalDead(this);
		}
	}

	public GameObject SwitchToItemNow()
	{
		GameObject itemObject = UnityEngine.Object.Instantiate(m_DeadItemData.ItemPrefab.gameObject);
		itemObject.transform.position = base.transform.position;
		itemObject.transform.rotation = base.transform.rotation;
		// The item takes this carcass's pose and parent before this object is destroyed.
		itemObject.transform.parent = base.transform.parent;
		AnimalDead animalDead = itemObject.GetComponent<AnimalDead>();
		if (animalDead == null)
		{
			animalDead = itemObject.AddComponent<AnimalDead>();
		}
		animalDead.CloneLoot(this);
		animalDead.Activate();
		UnityEngine.Object.Destroy(base.gameObject);
		return itemObject;
	}

	private void OnPicked()
	{
		Inventory inventory = Player.Instance.Inventory;
		if (!inventory.Backpack.ItemContainer.IsEnoughSpaceForItems(m_DeadItemData, 1))
		{
			SpeakAbility.SpeakNoMoreSpace();
			return;
		}
		Rigidbody body = GetComponent<Rigidbody>();
		// Heavier carcasses than the inventory allows are refused with a spoken line.
		if (body != null && body.mass > inventory.MaxMassToPickUp)
		{
			Player.Instance.SpeakAbility.Speak("TooHeavyToPickUp");
			return;
		}
		ISlotSnapper slotSnapper = GetComponentInParent<ISlotSnapper>();
		if (slotSnapper != null)
		{
			slotSnapper.OnObjectRemoved(base.gameObject);
		}
		Utils.DebugGreen("PICKED UP " + base.name + " " + (slotSnapper != null));
		Item item = inventory.AddItemToInventory(m_DeadItemData);
		AnimalDead animalDead = item.GetComponent<AnimalDead>();
		if (animalDead == null)
		{
			animalDead = item.gameObject.AddComponent<AnimalDead>();
		}
		animalDead.CloneLoot(this);
		animalDead.Activate();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Loot is rebuilt from the prefab via MakeStarve instead of copying the source's array, so
	/// amounts loaded from a save string are replaced by prefab amounts.
	/// </summary>
	public void CloneLoot(AnimalDead source)
	{
		m_bHarvested = source.m_bHarvested;
		m_DeadItemData = source.m_DeadItemData;
		Debug.Log("Clone loot dead animal prefab name: " + source.PrefabAnimalName);
		MakeStarve(source.IsHungry, source.PrefabAnimalName);
	}

	/// <summary>
	/// Expects "name|amount" entries joined by '&amp;', the shape GiveIngredientsInfo writes.
	/// </summary>
	public void SetLootWithString(string set)
	{
		if (string.IsNullOrEmpty(set))
		{
			return;
		}
		string[] entries = set.Split('&');
		int entryCount = entries.Length;
		m_Loot = new Ingredient[entryCount];
		for (int i = 0; i < entryCount; i++)
		{
			string[] parts = entries[i].Split('|');
			ItemData itemDataByString = SaveFileManager.Instance.GetItemDataByString(parts[0]);
			float amount = Utils.GetFloat(parts[1]);
			m_Loot[i] = new Ingredient(itemDataByString, amount);
		}
	}

	public void Activate()
	{
		m_bActive = true;
	}

	public int GetLootCount(ItemData itemData)
	{
		if (m_bHarvested)
		{
			return 0;
		}
		if (m_Loot == null)
		{
			return 0;
		}
		if (m_Loot.Length == 0)
		{
			return 0;
		}
		foreach (Ingredient ingredient in m_Loot)
		{
			if (ingredient != null && ingredient._itemData == itemData)
			{
				// Returns the first matching entry only, truncated to a whole number.
				return (int)ingredient._fAmount;
			}
		}
		return 0;
	}

	public void SetHarvested(bool b)
	{
		m_bHarvested = b;
	}

	public string GiveInfoForSave()
	{
		// Result looks like "A|2&B|1.5^Name|True|False^"; with no loot the ingredient part is
		// empty.
		string saveString = null;
		if (Loot != null)
		{
			saveString = GiveIngredientsInfo();
		}
		saveString = saveString + "^" + PrefabAnimalName;
		saveString = saveString + "|" + IsHungry;
		return saveString + "|" + IsHarvested + "^";
	}

	public string GiveIngredientsInfo()
	{
		string ingredientsInfo = null;
		foreach (Ingredient ingredient in Loot)
		{
			if (ingredient != null)
			{
				ingredientsInfo = ingredientsInfo + ingredient._itemData.name + "|" + ingredient._fAmount + "&";
			}
		}
		if (ingredientsInfo != null)
		{
			// Drops the trailing '&'; returns null when there are no non-null entries.
			ingredientsInfo = ingredientsInfo.Remove(ingredientsInfo.Length - 1, 1);
		}
		return ingredientsInfo;
	}

	private SlaughterBench CheckForSlaughterBench()
	{
		// Half extents give a 2 by 2 by 4 box turned with the carcass; trigger colliders on the
		// placement layer count, and the first bench found wins.
		Collider[] colliders = Physics.OverlapBox(base.transform.position, new Vector3(1f, 1f, 2f), base.transform.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Collide);
		foreach (Collider collider in colliders)
		{
			SlaughterBench slaughterBench = collider.GetComponent<SlaughterBench>();
			if (slaughterBench != null)
			{
				return slaughterBench;
			}
		}
		return null;
	}
}
