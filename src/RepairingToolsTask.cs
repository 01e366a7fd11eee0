/*
 * Repairs breakable items in the home chest, the wife's storage and the player's inventory, with
 * one repair limit shared through a ref counter. CompleteTask first repairs only items whose
 * normalized damage is above 0.1. If repairs are left over, it makes a second pass over the same
 * three sources and repairs anything with damage above zero. Because the sources are visited in
 * the order chest, storage, inventory, the earlier ones get repairs first when the limit runs out.
 */
using UnityEngine;

public class RepairingToolsTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Repaired_Tools";

    public override void CompleteTask()
    {
        // The base limit is 3 repairs. Cordial relations raise it to 6 and friendly relations
        // raise it to 4.
        int repairLimitItems = 3;

        BonusBasedOnReliations(
        cordial: () => repairLimitItems = repairLimitItems + 3,
        friendly: () => repairLimitItems++);

        var _wifeManager = WifeManager.Instance;
        // All three calls decrement the same counter, so a chest with many damaged items can use
        // up the whole limit before storage or inventory are reached.
        CheckItemsToRepair(_wifeManager.GetChestInHome, ref repairLimitItems);
        CheckItemsToRepair(_wifeManager.GetStorage, ref repairLimitItems);
        Inventory inventory = Player.Instance.Inventory;
        CheckItemsToRepair(inventory, ref repairLimitItems);

        // The second pass runs only when repairs remain after the first. It catches items whose
        // damage is above 0 but no more than 0.1.
        if(repairLimitItems > 0)
        {
            CheckItemsToRepair(_wifeManager.GetChestInHome, ref repairLimitItems, true);
            CheckItemsToRepair(_wifeManager.GetStorage, ref repairLimitItems, true);
            CheckItemsToRepair(inventory, ref repairLimitItems, true);
        }           
    }

    private void CheckItemsToRepair(Item storageItem, ref int repairLimit, bool evenLittleDamage = false)
    {
        // The limit check comes first in each iteration, so a limit of zero returns before any
        // item is touched.
        foreach(var item in storageItem.ItemContainer.ContainedItems)
        {
            if (repairLimit == 0)
                return;

            if (item.Key.ItemData.CanBeBroken)
            {
                if (evenLittleDamage == false)
                {
                    // For example, damage 0.05 is skipped here but repaired in the second pass,
                    // where only damage of exactly 0 or less is skipped.
                    if (item.Key.GetDamageNormalized() <= 0.1f)
                        continue;
                    else
                    {
                        item.Key.OnRepaired();
                        repairLimit--;
                    }
                }
                else
                {
                    if (item.Key.GetDamageNormalized() <= 0f)
                        continue;
                    else
                    {
                        item.Key.OnRepaired();
                        repairLimit--;
                    }
                }
            }
        }
    }
    private void CheckItemsToRepair(Inventory inv, ref int repairLimit, bool evenLittleDamage = false)
    {
        // The equipped item is handled before the backpack and uses the same thresholds. If
        // nothing is equipped, the existence test skips it.
        var equippedItem = inv.EquippedItem;
        if (equippedItem && repairLimit > 0)
        {
            if (equippedItem.ItemData.CanBeBroken)
            {
                if(evenLittleDamage == false)
                {
                    if (equippedItem.GetDamageNormalized() > 0.1f)
                    {
                        equippedItem.OnRepaired();
                        repairLimit--;
                    }
                }
                else
                {
                    if (equippedItem.GetDamageNormalized() > 0f)
                    {
                        equippedItem.OnRepaired();
                        repairLimit--;
                    }
                }
            }
        }

        // This returns before the backpack if repairing the equipped item used the last repair.
        if (repairLimit == 0)
            return;

        foreach (var item in inv.Backpack.ItemContainer.ContainedItems)
        {
            if (repairLimit == 0)
                return;

            if (item.Key.ItemData.CanBeBroken)
            {
                if (evenLittleDamage == false)
                {
                    if (item.Key.GetDamageNormalized() <= 0.1f)
                        continue;
                    else
                    {
                        item.Key.OnRepaired();
                        repairLimit--;
                    }
                }
                else
                {
                    if (item.Key.GetDamageNormalized() <= 0f)
                        continue;
                    else
                    {
                        item.Key.OnRepaired();
                        repairLimit--;
                    }
                }
            }
        }
    }
}
