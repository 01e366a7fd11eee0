/*
 * Moves an item held by the item grabber into a single-item slot when the mouse is released. The
 * move either clones the item into the slot, refuses it, or transfers a count. OnMouseUp decides
 * whether the move completes at once or opens the amount slider. In the slider case the swap flag
 * found during the placement check is kept in _swap so OnConfirmSlider can place the chosen count
 * later. The grabber supplies the target slot, source window, item and confirmed amount, and is
 * cleared when a move finishes or is refused.
 */
using UnityEngine;

public class GrabberTransferToSingle : GrabberMode
{
    public GrabberTransferToSingle(GUIItemGrabber guiItemGrabber) : base(guiItemGrabber)
    {
    }

    public override bool OnMouseUp(GUIItemSlot hoveredItemSlot, GUIContainerWindow newOwner, ref int duplicates)
    {
        SingleSlotItem gui = _guiItemGrabber.GetNewSinleOwner;
        SingleSlotItem prev = _guiItemGrabber.GetPrevSingleOwner;
        GUIContainerWindow previousOwner = _guiItemGrabber.GetPreviousOwner;
        Item item = _guiItemGrabber.GetItem;
        // If the grabbed item came from a single-slot owner, the drop is abandoned and the grabber
        // cleared; nothing moves.
        if (prev != null)
        {
            _guiItemGrabber.Clear();
            return false;
        }
        // A one-item-only slot receives a fresh instance of the item's prefab. The grabbed item is
        // taken from the equipped state, or one unit is removed from the source container.
        if (gui.OneItemOnly)
        {
            if (Player.Instance.Inventory.EquippedItem == item)
            {
                Player.Instance.Inventory.DeleteEquippedItem();
            }
            else
            {
                previousOwner.ItemContainer.RemoveItem(item, 1);
            }
            Item clone = Object.Instantiate(item.ItemData.ItemPrefab);
            clone.name = item.name;
            gui.SetItem(clone, null, true);
            _guiItemGrabber.Clear();
            Player.Instance.Inventory.PlayRandomSound();
        }
        else if (Player.Instance.Inventory.EquippedItem == item)
        {
            bool swap;
            gui.CheckPossibilityToPutItem(item.ItemData, 1, hoveredItemSlot, out swap);
            _guiItemGrabber.Clear();
        }
        else
        {
            // acceptedCount is how many units the slot will take, and duplicates is clamped into
            // 0..acceptedCount. For example, dragging 7 onto a slot accepting 3 gives 3, and a
            // negative request gives 0.
            int acceptedCount = gui.CheckPossibilityToPutItem(item.ItemData, duplicates, hoveredItemSlot, out bool swap);
            // Stored because OnConfirmSlider runs later, after the player picks an amount, and
            // needs the same swap decision.
            _swap = swap;
            duplicates = Mathf.Clamp(duplicates, 0, acceptedCount);
            if (duplicates > 0)
            {
                if (duplicates == 1)
                {
                    gui.SetItem(item, duplicates, swap);
                    previousOwner.ItemContainer.RemoveItem(item, duplicates);
                    _guiItemGrabber.Clear();
                    Player.Instance.Inventory.PlayRandomSound();
                }
                else if (_guiItemGrabber.GetOverrideAmountToMax || _guiItemGrabber.GetOverrideAmountToOne)
                {
                    gui.SetItem(item, duplicates, swap);
                    previousOwner.ItemContainer.RemoveItem(item, duplicates);
                    _guiItemGrabber.Clear();
                    Player.Instance.Inventory.PlayRandomSound();
                }
                else
                {
                    // The slider runs from 1 to the clamped count with cost -1. ItemSlider later
                    // calls OnConfirmSlider and then clears the grabber.
                    _guiItemGrabber.GetSlider.ShowAmountSlider(1, duplicates, item.ItemData, -1, previousOwner);
                }
            }
            else
            {
                _guiItemGrabber.Clear();
            }
        }
        return false;
    }

    public override void OnConfirmSlider()
    {
        base.OnConfirmSlider();
        SingleSlotItem gui = _guiItemGrabber.GetNewSinleOwner;
        GUIContainerWindow previousOwner = _guiItemGrabber.GetPreviousOwner;
        Item item = _guiItemGrabber.GetItem;
        int duplicates = _guiItemGrabber.GetDuplicates;
        // Places the amount chosen on the slider, which ItemSlider wrote into the grabber before
        // calling this, using the swap flag saved in OnMouseUp.
        gui.SetItem(item, duplicates, _swap);
        previousOwner.ItemContainer.RemoveItem(item, duplicates);
    }
}
