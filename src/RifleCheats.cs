using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu category that gives rifles and ammunition.
/// </summary>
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

    /// <summary>
    /// Gives 100 Ammunition. Unlike ItemCheats, the lookup result is not checked.
    /// </summary>
    private void AddBulletsToInv()
    {
        ItemData data = SaveFileManager.Instance.GetItemDataByString("Ammunition");
        Player.Instance.Inventory.AddItemsToInventory(data, 100);
    }

    private void AddRiflesToInv()
    {
        var data = SaveFileManager.Instance.GetItemDataByString("Bar_1918");
        var data2 = SaveFileManager.Instance.GetItemDataByString("Ge_43");
        var data3 = SaveFileManager.Instance.GetItemDataByString("Rifle");
        var Inventory = Player.Instance.Inventory;
        Inventory.AddItemToInventory(data);
        Inventory.AddItemToInventory(data2);
        Inventory.AddItemToInventory(data3);
    }
}
