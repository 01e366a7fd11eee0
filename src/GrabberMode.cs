/*
 * Base for the grabber's release strategies. OnMouseUp returns true when it has taken over the
 * release, and OnConfirmSlider, which subclasses call first, plays an inventory sound.
 */
using UnityEngine;

public class GrabberMode
{
    protected GUIItemGrabber _guiItemGrabber;

    /// <summary>
    /// Target kept between OnMouseUp and OnConfirmSlider.
    /// </summary>
    protected GUIItemSlot _targetItemSlot;
    protected GUIContainerWindow _targetOwner;
    protected bool _swap;

    public bool SetSwap
    {
        set { _swap = value; }
    }

    public GrabberMode(GUIItemGrabber guiItemGrabber)
    {
        _guiItemGrabber = guiItemGrabber;
    }
    
    public virtual bool OnMouseUp(GUIItemSlot hoveredItemSlot, GUIContainerWindow newOwner, ref int duplicates)
    {
        return false;
    }

    public virtual void OnConfirmSlider()
    {
        Player.Instance.Inventory.PlayRandomSound();
    }    
}
