/*
 * Supplies the "Tractor" cheat category. One action adds a Wrench item by name to the player's
 * inventory. The others scan the scene with FindObjectsOfType each time they are called. They
 * repair every RepairAbleMachine, fill every tractor's fuel, damage a random element on each
 * tractor, or make each tractor available and fuelled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TractorCheats : CheatCategory
{
    public override string GetNameOfCategory
    {
        get
        {
            return "Tractor";
        }
    }

    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> result = new List<(string, Action)>();

        result.Add(("AddWrench", AddWrench));
        result.Add(("RepairTractor", RepairTractor));
        result.Add(("AddMaxFuel", AddMaxFuel));
        result.Add(("DamageRandomFreeElement", DamageRandomFreeElement));
        result.Add(("UnlockNewTractor", UnlockNewTractor));

        return result;
    }

    void AddWrench()
    {
        Player.Instance.Inventory.AddItemToInventory(SaveFileManager.Instance.GetItemDataByString("Wrench"));
    }

    void RepairTractor()
    {
        // This finds every active RepairAbleMachine in the scene, not only tractors, and repairs
        // all of them.
        RepairAbleMachine[] repairAbleMachines = (RepairAbleMachine[])UnityEngine.Object.FindObjectsOfType(typeof(RepairAbleMachine));

        foreach (RepairAbleMachine repairAble in repairAbleMachines)
        {
            repairAble.RepairAll();
        }
    }

    void AddMaxFuel()
    {
        Tractor[] tractors = (Tractor[])UnityEngine.Object.FindObjectsOfType(typeof(Tractor));
        foreach (Tractor tractor in tractors)
        {
            tractor.AddMaxFuel();
        }
    }

    void DamageRandomFreeElement()
    {
        Tractor[] tractors = (Tractor[])UnityEngine.Object.FindObjectsOfType(typeof(Tractor));
        foreach (Tractor tractor in tractors)
        {
            // The damage goes through each tractor's own RepairAbleMachine component.
            tractor.GetComponent<RepairAbleMachine>().DamageRandomFreeElement();
        }
    }

    void UnlockNewTractor()
    {
        Tractor[] tractors = (Tractor[])UnityEngine.Object.FindObjectsOfType(typeof(Tractor));
        foreach (Tractor tractor in tractors)
        {
            // Unlocking also fills the fuel, so a newly available tractor can be driven at once.
            tractor.SetAvailable(true);
            tractor.AddMaxFuel();
        }
    }
}
