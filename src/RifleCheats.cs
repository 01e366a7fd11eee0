/*
 * Weapon cheats that look up item data by name and add 100 rounds of ammunition, or one of each of
 * three rifles, to the player's inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RifleCheats : CheatCategory
{
    public override string GetNameOfCategory => "Rifle";

    public override List<(string, Action)> ReturnActions()
    {
        return new List<(string, Action)>()
        {
            (nameof(AddBulletsToInv), AddBulletsToInv),
            (nameof(AddRiflesToInv), AddRiflesToInv)
        };
    }

    private void AddBulletsToInv()
    {
        ItemData data = SaveFileManager.Instance.GetItemDataByString("Ammunition");
        // The whole stack of 100 is added in one call with a count, rather than one item at a
        // time.
        Player.Instance.Inventory.AddItemsToInventory(data, 100);
    }

    private void AddRiflesToInv()
    {
        var bar1918Data = SaveFileManager.Instance.GetItemDataByString("Bar_1918");
        var ge43Data = SaveFileManager.Instance.GetItemDataByString("Ge_43");
        var rifleData = SaveFileManager.Instance.GetItemDataByString("Rifle");
        var inventory = Player.Instance.Inventory;
        // Each rifle is added once per run, through the single-item call.
        inventory.AddItemToInventory(bar1918Data);
        inventory.AddItemToInventory(ge43Data);
        inventory.AddItemToInventory(rifleData);
    }
}
