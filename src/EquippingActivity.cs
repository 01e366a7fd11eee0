/*
 * Handles picking up a targeted item in a single call. The item is taken only if the backpack can
 * receive at least one. Its parent snapper is notified. A broken item goes into the inventory with
 * a spoken line; otherwise it is equipped, and the quest manager is told of it either way. With no
 * room, a no-space line is spoken instead. The activity then ends and destroys itself immediately.
 */
using UnityEngine;

public class EquippingActivity : Activity
{
    /// <summary>
    /// Add Itemp to Equip Slot
    /// </summary>
    /// <param name="interaction"></param>
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        // Add item to Equip Slot
        Item itemToEquip = interaction.InteractionTarget.GetComponent<Item>();
        // Unity's bool conversion: with no Item component nothing happens and the activity just
        // ends.
        if (itemToEquip)
        {
            // The room check comes first, so with no space the item stays with its snapper.
            if (Inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(itemToEquip.ItemData) > 0)
            {
                // When possible, just notify we are getting out by hand
                var snapper = itemToEquip.GetComponentInParent<ISlotSnapper>();
                if (snapper != null)
                {
                    snapper.OnObjectRemoved(itemToEquip.gameObject);
                }
                if(itemToEquip.IsBroken())
                {
                    Player.Instance.SpeakAbility.Speak("Item_CannotEquipBroken");
                    Inventory.AddItemToInventory(itemToEquip, 1);
                }
                else
                {
                    Inventory.Equip(itemToEquip);
                }
                // Reported for broken and equipped items alike.
                QuestManager.Instance.OnPlayerBoughtItem(itemToEquip.ItemData, 1);
            }
            else
            {
                global::SpeakAbility.SpeakNoMoreSpace();
            }
        }

        // Reached in every case, making this a one-frame activity.
        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();

        Destroy(this);
    }
}
