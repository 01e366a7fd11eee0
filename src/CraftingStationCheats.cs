/*
 * Grants crafting-related items: a portable crafting station, tobacco, and a set of explosives
 * plus junk. Every item is added as a counted stack through the player's inventory, using keys
 * resolved by SaveFileManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class CraftingStationCheats : CheatCategory
{
    public override string GetNameOfCategory => "Crafting Station";

    public override List<(string, System.Action)> ReturnActions()
    {
        List<(string, System.Action)> voidList = new List<(string, System.Action)>();

        voidList.Add(("AddCraftingStation", AddCraftingStation));
        voidList.Add(("AddIngsForCigarette", AddIngsForCigarette));
        voidList.Add(("AddIngsForBomb", AddIngsForBomb));

        return voidList;
    }

    void AddCraftingStation()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("CraftingStationPortable"), 1);
    }

    void AddIngsForCigarette()
    {
        // Adds a single item, which must match its key exactly as spelled here, "Tabacco".
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Tabacco"), 1);
    }

    void AddIngsForBomb()
    {
        // The inventory is read once and reused for four adds, which run in order: three LandMine,
        // then one each of the two grenades and one Junk.
        Inventory inventory = Player.Instance.Inventory;
        inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("LandMine"), 3);
        inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("RussianGrenade"), 1);
        inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("GermanGrenade"), 1);
        inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Junk"), 1);
    }
}
