/*
 * Picks up the target in a single call and ends in every case. A whole Item is checked for pickup
 * restrictions, mass and room. It is detached from any slot snapper, and its contents go into the
 * inventory before it does. For an ItemStack, one package is taken, capped by backpack room.
 * Failures play a spoken line instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickingUpActivity : Activity
{
	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		// A missing target ends at once.
		if (!interaction.InteractionTarget)
		{
			EndActivity();
			return;
		}
		Item item = interaction.InteractionTarget.GetComponent<Item>();
		if (item && item.ItemData.HasPickupRestrictions)
		{
			SpeakAbility.Speak(item.ItemData.FailToPickupReasonTextID);
			EndActivity();
			return;
		}
		if (item)
		{
			if (item.ItemData.Mass <= Inventory.MaxMassToPickUp)
			{
				// Needs room for at least one of this item.
				if (Inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(item.ItemData) > 0)
				{
					ISlotSnapper slotSnapper = item.GetComponentInParent<ISlotSnapper>();
					if (slotSnapper != null)
					{
						slotSnapper.OnObjectRemoved(item.gameObject);
					}
					ItemContainer itemContainer = item.ItemContainer;
					// Contents are moved into the inventory and the container emptied, so they are
					// not carried inside the picked item.
					if (itemContainer != null && itemContainer.ContainedItems != null)
					{
						foreach (KeyValuePair<Item, int> containedItem in itemContainer.ContainedItems)
						{
							ItemData containedItemData = containedItem.Key.ItemData;
							int containedCount = containedItem.Value;
							Inventory.AddItemsToInventory(containedItemData, containedCount);
						}
						itemContainer.RemoveAllItems();
					}
					if (item.HasMultipleContainers)
					{
						item.EmptyMultipleContainersWhenPickUp();
					}
					Inventory.AddItemToInventory(item);
					Inventory.PlayRandomSound();
					GUIManager.Instance.RefreshAllWindows();
					// Picking up is reported to quests the same way as buying, with a count of 1.
					QuestManager.Instance.OnPlayerBoughtItem(item.ItemData, 1);
				}
				else
				{
					SpeakAbility.SpeakNoMoreSpace();
				}
			}
			else
			{
				SpeakAbility.Speak("TooHeavyToPickUp");
			}
			EndActivity();
			return;
		}
		ItemStack itemStack = interaction.InteractionTarget.GetComponent<ItemStack>();
		if (itemStack != null && itemStack.StoredItemData != null)
		{
			// Example: next package 5 with room for 3 takes 3; with no room it takes 0 and the
			// no-space line plays.
			int pickedCount = Mathf.Clamp(itemStack.GetNumberOfItemsInNextPackage(), 0, Inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(itemStack.StoredItemData));
			if (pickedCount > 0)
			{
				Inventory.AddItemsToInventory(itemStack.StoredItemData, pickedCount);
				Inventory.PlayRandomSound();
				QuestManager.Instance.OnPlayerBoughtItem(itemStack.StoredItemData, pickedCount);
				itemStack.RemoveItems(pickedCount);
				InfoAmountItemsInventory.Instance.RefreshNumberOfItems(itemStack.StoredItemData.Icon, pickedCount);
			}
			else
			{
				SpeakAbility.SpeakNoMoreSpace();
			}
		}
		EndActivity();
	}

	public override void EndActivity()
	{
		base.EndActivity();
		UnityEngine.Object.Destroy(this);
	}
}
