using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cart or trailer whose load a shop can buy.
/// </summary>
public interface IItemCarryingVehicle
{
	string GetName();

	Dictionary<Item, int> GetAllCarriedItems();

	Dictionary<ItemData, int> GetAllCarriedItemDatas();

	void RemoveAndDestoyItems(ItemData itemData, int iCount);

	void AutoDropContents();

	bool EnableSellingDirectly();

	GameObject GetGO();
}
