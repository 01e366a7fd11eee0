/*
 * Moves items from a SingleSlotItem source into a container window, capping the count at what the
 * target can receive. One copy moves at once. More copies move at once under an override, or after
 * the amount slider is confirmed. A count of zero is refused with a spoken line.
 */
using UnityEngine;

public class GrabberTransferFromSingle : GrabberMode
{
    public GrabberTransferFromSingle(GUIItemGrabber guiItemGrabber) : base(guiItemGrabber)
    {
       
    }

    public override bool OnMouseUp(GUIItemSlot hoveredItemSlot, GUIContainerWindow newOwner, ref int duplicates)
    {
        ItemData id = _guiItemGrabber.GetItem.ItemData;
        SingleSlotItem singleSlotItem = _guiItemGrabber.GetPrevSingleOwner;

        //  controller
        bool bOverrideAmountToMax = this._guiItemGrabber.GetOverrideAmountToMax;
        bool bOverrideAmountToOne = this._guiItemGrabber.GetOverrideAmountToOne;

        //  controller
        if (bOverrideAmountToOne == true)
        {
            duplicates = 1;
        }

        // Kept so OnConfirmSlider adds to the window chosen at release.
        this._targetOwner = newOwner;

        // For example, 10 grabbed with room for 4 gives 4, room for 15 keeps 10, and no room gives
        // 0.
        duplicates = Mathf.Clamp(this._targetOwner.ItemContainer.GetMaxItemCountToReceive(id), 0, duplicates);

        if (duplicates == 1)
        {
            newOwner.ItemContainer.AddItemFromData(id);
            newOwner.Refresh();

            // A single copy clears the whole source slot rather than decrementing it.
            singleSlotItem.ClearItemFromSlotInSpecificObject();
            singleSlotItem.Refresh();

            _guiItemGrabber.Clear();

            Player.Instance.Inventory.PlayRandomSound();
        }
        else if (duplicates > 1)
        {
            if (bOverrideAmountToMax == true || bOverrideAmountToOne == true)
            {
                //  We have to decrease items
                if (singleSlotItem == null)
                {
                    Debug.LogError("Previous single owner null");
                }

                // Copies are taken from the owner's own container or, when it has none, from the
                // container behind the grabbed slot.
                if (singleSlotItem.ItemContainer != null)
                {
                    singleSlotItem.ItemContainer.RemoveItemsByData(id, duplicates);
                }
                else
                {
                    singleSlotItem.GetItemContainerBySlot().RemoveItemsByData(id, duplicates);
                }

                singleSlotItem.Refresh();

                this._targetOwner.ItemContainer.AddItemsFromData(id, duplicates);
                this._targetOwner.Refresh();

                _guiItemGrabber.Clear();

                Player.Instance.Inventory.PlayRandomSound();
            }
            else
            {
                // The slider is given the item data, and the count chosen there is read back from
                // the grabber in OnConfirmSlider.
                _guiItemGrabber.GetSlider.ShowAmountSlider(1, duplicates, id, -1, _guiItemGrabber.GetPreviousOwner);
            }
        }
        else
        {
            //  Duplicates <= 0 - indicates placing item would exceed max item count
            SpeakAbility.SpeakNoMoreSpace();
            // False lets the caller fall through to its Clear.
            return false;
        }

        return true;
    }

    public override void OnConfirmSlider()
    {
        base.OnConfirmSlider();

        SingleSlotItem singleSlotItem = _guiItemGrabber.GetPrevSingleOwner;
        Item draggedItem = _guiItemGrabber.GetItem;
        int iDuplicates = _guiItemGrabber.GetDuplicates;

        //  We have to decrease items
        if (singleSlotItem == null)
        {
            Debug.LogError("Previous single owner null");
        }

        if (singleSlotItem.ItemContainer != null)
        {
            singleSlotItem.ItemContainer.RemoveItemsByData(draggedItem.ItemData, iDuplicates);
        }
        else
        {
            singleSlotItem.GetItemContainerBySlot().RemoveItemsByData(draggedItem.ItemData, iDuplicates);
        }

        singleSlotItem.Refresh();

        // Adds the count stored on the grabber at confirm time, after the same removal from the
        // source as the override path.
        this._targetOwner.ItemContainer.AddItemsFromData(draggedItem.ItemData, iDuplicates);
        this._targetOwner.Refresh();
    }
}
