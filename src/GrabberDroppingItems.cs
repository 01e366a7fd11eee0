/*
 * Puts grabbed items down through the grabber's PutDownHelper, either at once or after the amount
 * slider is confirmed.
 */
using UnityEngine;

public class GrabberDroppingItems : GrabberMode
{
    public GrabberDroppingItems(GUIItemGrabber guiItemGrabber) : base(guiItemGrabber)
    {
   
    }

    public override void OnConfirmSlider()
    {
        base.OnConfirmSlider();

        _guiItemGrabber.GetPutDownHelper.DropItems();
    }

    public override bool OnMouseUp(GUIItemSlot hoveredItemSlot, GUIContainerWindow newOwner, ref int duplicates)
    {
        Item draggedItem = _guiItemGrabber.GetItem;

        //  controller
        bool bOverrideAmountToMax = this._guiItemGrabber.GetOverrideAmountToMax;
        bool bOverrideAmountToOne = this._guiItemGrabber.GetOverrideAmountToOne;

        if (bOverrideAmountToOne == true)
        {
            duplicates = 1;
        }

        // Drops at once for one copy, for either override, or for a stackable item with no stack
        // prefab; otherwise the slider picks the amount. Both branches return true, so the
        // caller's release handling stops here.
        if (duplicates <= 1 || bOverrideAmountToMax == true || bOverrideAmountToOne == true || (draggedItem.ItemData.IsStackable == true && draggedItem.ItemData.ItemStackPrefab == null))
        {
            _guiItemGrabber.GetPutDownHelper.DropItems();
        }
        else
        {
            _guiItemGrabber.GetSlider.ShowAmountSlider(1, duplicates, draggedItem.ItemData, -1, _guiItemGrabber.GetPreviousOwner);
        }

        return true;
    }
}
