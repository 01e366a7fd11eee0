using System;
using System.Collections.Generic;
using UnityEngine;

public class PickingUpActivity : Activity
{
	public override void StartActivity(Interaction interaction)
	{
		base.StartActivity(interaction);
		if (!interaction.InteractionTarget)
		{
			EndActivity();
			return;
		}
		Item component = interaction.InteractionTarget.GetComponent<Item>();
		if ((bool)component && component.ItemData.HasPickupRestrictions)
		{
			SpeakAbility.Speak(component.ItemData.FailToPickupReasonTextID);
			EndActivity();
			return;
		}
		if ((bool)component)
		{
			// Mass is checked first, then backpack space. Either failure leaves the item in the
			// world untouched.
			if (component.ItemData.Mass <= Inventory.MaxMassToPickUp)
			{
				if (Inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(component.ItemData) > 0)
				{
					ISlotSnapper componentInParent = component.GetComponentInParent<ISlotSnapper>();
					if (componentInParent != null)
					{
						// The item is detached from any snapping slot before it leaves the scene
						// object.
						componentInParent.OnObjectRemoved(component.gameObject);
					}
					ItemContainer itemContainer = component.ItemContainer;
					// A picked-up container is emptied into the inventory before the container
					// itself is added, so its contents are not carried inside it.
					if (itemContainer != null && itemContainer.ContainedItems != null)
					{
						foreach (KeyValuePair<Item, int> containedItem in itemContainer.ContainedItems)
						{
							ItemData key = containedItem.Key.ItemData;
							int value = containedItem.Value;
							Inventory.AddItemsToInventory(key, value);
						}
						itemContainer.RemoveAllItems();
					}
					if (component.HasMultipleContainers)
					{
						component.EmptyMultipleContainersWhenPickUp();
					}
					Inventory.AddItemToInventory(component);
					Inventory.PlayRandomSound();
					GUIManager.Instance.RefreshAllWindows();
					QuestManager.Instance.OnPlayerBoughtItem(component.ItemData, 1);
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
			// Takes the next package, capped by the backpack's free capacity. Zero means there is
			// no room.
			int num = Mathf.Clamp(itemStack.GetNumberOfItemsInNextPackage(), 0, Inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(itemStack.StoredItemData));
			if (num > 0)
			{
				Inventory.AddItemsToInventory(itemStack.StoredItemData, num);
				Inventory.PlayRandomSound();
				QuestManager.Instance.OnPlayerBoughtItem(itemStack.StoredItemData, num);
				itemStack.RemoveItems(num);
				InfoAmountItemsInventory.Instance.RefreshNumberOfItems(itemStack.StoredItemData.Icon, num);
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
