/*
 * Repair station that offers one interaction: it opens the workshop window, or speaks a locked
 * message when the version data's slaughter lock is set. Broken items use their broken repair
 * requirements and all others use the worn ones. Both the affordability check and the payment
 * round each amount up. Paying removes the items from the inventory and reports the repair to
 * quests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Workshop : MonoBehaviour, IInteractive
{
    public void GetInteractions(List<Interaction> list)
    {
        if (Version.Instance.GetVersionData.LockSlaughter)
        {
            list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
            return;
        }
        list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
    }

    private void OpenUI()
    {
        GUIManager.Instance.OpenWorkshopWindow(this);

        GUIKnowledgeBase.Instance.TryToShowTopic("Workshop");
    }

    private void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_RandomLootLocked");
    }

    public virtual void OnItemRepairedByPlayer(Item item)
    {
        foreach (Ingredient ingredient in GetRepairRequirements(item))
        {
            // Amounts are rounded up, so 1.2 removes 2, the same rounding that CanPlayerAfford
            // checks.
            Player.Instance.Inventory.RemoveItem(ingredient._itemData, Mathf.CeilToInt(ingredient._fAmount));
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, Mathf.CeilToInt(ingredient._fAmount), false);
        }

        QuestManager.Instance.OnPlayerRepairedItem(item);
    }

    public void Speak(string sTextID)
    {
        Player.Instance.SpeakAbility.Speak(sTextID, null);
    }

    public Ingredient[] GetRepairRequirements(Item item)
    {
        if (item.IsBroken())
        {
            return item.ItemData.RepairReqsBroken;
        }
        else
        {
            return item.ItemData.RepairReqsWorn;
        }
    }

    public bool CanPlayerAfford(Item item)
    {
        foreach (Ingredient ingredient in GetRepairRequirements(item))
        {
            // Fails at the first requirement the inventory cannot cover; an empty requirement list
            // counts as affordable.
            if (!Player.Instance.Inventory.HasItem(ingredient._itemData, Mathf.CeilToInt(ingredient._fAmount)))
            {
                return false;
            }
        }

        return true;
    }

    public bool IsProperItem(Item item)
    {
        // Accepts only repairable items that are broken or worn.
        return item.ItemData.CanBeRepaired && (item.IsBroken() || item.IsWorn());
    }

    public bool IsRepairingLocked()
    {
        return false;
    }

    public bool IsRepairAvailable()
    {
        return true;
    }
}
