/*
 * Market and farm-management cheats. Each one forwards to a singleton manager: new yearly prices,
 * a player impact on a price for a given item, a forced contract or its required items, the
 * board-checked flag, and idle-farm unlocks or permits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarketCheats : CheatCategory
{
    public override string GetNameOfCategory => "Market";

    public override List<(string, Action)> ReturnActions()
    {
        return new List<(string, Action)>()
        {
            ("GenerateNewPrices", GenerateNewPrices),
            ("GiveItemsReqForContract", GiveItemsReqForContract),
            ("TakeSpecialContractAnimalsGender", TakeSpecialContractAnimalsGender),
            ("PlayerImpact100ApplesToPGR", PlayerImpact100ApplesToPGR),
            ("PlayerImpactCowToPGR", PlayerImpactCowToPGR),
            ("PlayerCheckedBoard", PlayerCheckedBoard),

            ("GiveAllPermits", GiveAllPermits),
            ("UnlockIdleFarms", UnlockIdleFarms),
            ("ActivateDirectorModeForIdleFarms", ActivateDirectorModeForIdleFarms)
        };
    }

    private void GenerateNewPrices()
    {
        MarketManager.Instance.GeneratePricesForNewYear();
    }

    /// <summary>
    /// Copies the current contract's required items into the inventory, so that the contract can
    /// then be fulfilled.
    /// </summary>
    private void GiveItemsReqForContract()
    {
        // The contract is a nullable value. When no contract is active, the action does nothing.
        if (ContractManager.Instance.GetCurrentContract.HasValue)
        {
            foreach (var item in ContractManager.Instance.GetCurrentContract.Value.ItemAmount)
            {
                // Item1 is the item data and Item2 the required amount, and both are passed
                // straight to the inventory.
                Player.Instance.Inventory.AddItemsToInventory(item.Item1, item.Item2);
            }
        }
    }

    /// <summary>
    /// Builds a contract by hand with two bulls, two cows and thirty apples, plus a fixed deadline
    /// tuple and reward, then hands it to the manager so it skips the normal offer flow.
    /// </summary>
    private void TakeSpecialContractAnimalsGender()
    {
        List<(ItemData, int)> itemAmounts = new()
        {
            (SaveFileManager.Instance.GetItemDataByString("LivestockBull"), 2),
            (SaveFileManager.Instance.GetItemDataByString("LivestockCow"), 2),
            (SaveFileManager.Instance.GetItemDataByString("Apple"), 30)
        };
        Contract c = new Contract()
        {
            ItemAmount = itemAmounts,
            Deadline = new ValueTuple<int, int>(11, 1950),
            SetReward = 10000
        };
        ContractManager.Instance.TakeContractArtificial(c);
    }

    private void PlayerImpact100ApplesToPGR()
    {
        ItemData applies = SaveFileManager.Instance.GetItemDataByString("Apple");
        // Reports a player impact of 100 apples to the market manager. The cow action below
        // reports one animal in the same way.
        MarketManager.Instance.UpdateImpactPlayer(applies, 100);
    }

    private void PlayerImpactCowToPGR()
    {
        var cow = SaveFileManager.Instance.GetItemDataByString("LivestockCow");
        MarketManager.Instance.UpdateImpactPlayer(cow, 1);
    }

    private void PlayerCheckedBoard()
    {
        MarketManager.Instance.SetPlayerCheckedBoard = true;
    }

    /// <summary>
    /// Idle farms are unlocked first, and then the plot manager grants every permission.
    /// </summary>
    private void GiveAllPermits()
    {
        UnlockIdleFarms();
        PlotAreaManager.Instance.CheatGiveAllPermissions();
    }

    private void UnlockIdleFarms()
    {
        PlotAreaManager.Instance.UnlockIdleFarmsGlobally();
    }

    /// <summary>
    /// Public, unlike the other actions. It unlocks idle farms before turning on their director
    /// mode.
    /// </summary>
    public void ActivateDirectorModeForIdleFarms()
    {
        UnlockIdleFarms();
        PlotAreaManager.Instance.SetDirectorModeForIdleFarms = true;
    }
}
