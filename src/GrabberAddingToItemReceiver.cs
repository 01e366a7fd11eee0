/*
 * Hands grabbed items to an IItemReceiver behind a GeneralStorageReceiver slot, or puts a single
 * item on through a ClothingItem slot. A count above one without overrides opens the amount
 * slider, and the receiver and target slot are kept for OnConfirmSlider. Every other outcome
 * clears the grabber and returns false.
 */
using UnityEngine;

public class GrabberAddingToItemReceiver : GrabberMode
{
    /// <summary>
    /// Saved only when the slider is opened, and reset at the start of each release.
    /// </summary>
    private IItemReceiver _itemRec;

    public GrabberAddingToItemReceiver(GUIItemGrabber guiItemGrabber) : base(guiItemGrabber)
    {
               
    }

    public override bool OnMouseUp(GUIItemSlot hoveredItemSlot, GUIContainerWindow newOwner, ref int duplicates)
    {
        //  Needed for clothing EQ
        Item draggedItem = _guiItemGrabber.GetItem;
        GUIContainerWindow prevOwner = _guiItemGrabber.GetPreviousOwner;

        //  controller
        bool bOverrideAmountToMax = this._guiItemGrabber.GetOverrideAmountToMax;
        bool bOverrideAmountToOne = this._guiItemGrabber.GetOverrideAmountToOne;

        //  controller
        if (bOverrideAmountToOne == true)
        {
            duplicates = 1;
        }

        _itemRec = null;
        _targetItemSlot = null;

        if (hoveredItemSlot != null)
        {
            if (hoveredItemSlot.m_iMode == GUIItemSlot.Mode.GeneralStorageReceiver)
            {
                IItemReceiver itemReceiver = hoveredItemSlot.Receiver.GetComponent<IItemReceiver>();

                if (itemReceiver != null)
                {
                    // Slots that accept only single drops force the count to 1 before the choice
                    // below.
                    if (hoveredItemSlot.IsSingularDropOnly() == true)
                    {
                        duplicates = 1;
                    }

                    // A single copy or either override hands the items over at once. A larger
                    // count needs CanAddItem to accept the source container before the slider
                    // opens, and a refusal falls through to Clear.
                    if (duplicates <= 1 || bOverrideAmountToMax == true || bOverrideAmountToOne == true)
                    {
                        itemReceiver.OnItemAdded(draggedItem, duplicates, prevOwner.ItemContainer, hoveredItemSlot);
                    }
                    else
                    {
                        if (itemReceiver.CanAddItem(_guiItemGrabber.GetPreviousOwner.ItemContainer) == true)
                        {
                            _itemRec = itemReceiver;
                            _targetItemSlot = hoveredItemSlot;

                            _guiItemGrabber.GetSlider.ShowAmountSlider(1, duplicates, draggedItem.ItemData, -1, _guiItemGrabber.GetPreviousOwner);

                            return true;
                        }
                    }
                }
            }
            else if (hoveredItemSlot.m_iMode == GUIItemSlot.Mode.ClothingItem)
            {
                // Clothing takes exactly one copy, which is removed from the source container only
                // if TryToPutOn succeeds.
                duplicates = 1;

                if (prevOwner && Player.Instance.Clothing.TryToPutOn(draggedItem, hoveredItemSlot, prevOwner.ItemContainer) == true)
                {
                    _guiItemGrabber.GetPreviousOwner.ItemContainer.RemoveItem(draggedItem, 1, false);
                   
                    GUIManager.Instance.GUIClothing.Refresh();
                }
            }
        }

        _guiItemGrabber.Clear();
        return false;
    }

    public override void OnConfirmSlider()
    {
        base.OnConfirmSlider();

        // Uses the count stored on the grabber at confirm time, with the receiver and slot saved
        // in OnMouseUp.
        _itemRec.OnItemAdded(_guiItemGrabber.GetItem, _guiItemGrabber.GetDuplicates, _guiItemGrabber.GetPreviousOwner.ItemContainer, _targetItemSlot);
    }
}
