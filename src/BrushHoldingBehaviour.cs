/*
 * Uses the brush on every frame the UseItem input is active and calls the brush's StopUse on
 * frames it is not. Both happen only while no GUI window is open.
 */
using UnityEngine;

public class BrushHoldingBehaviour : ItemHoldingBehaviour
{
	private Brush _brush;

    public override void Initialize(Item item)
    {
        base.Initialize(item);
        _brush = item.GetComponent<Brush>();
    }

    public override void Update()
    {
        base.Update();
        
        if (!GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
        {
            OnItemUsed();
        }

        if (!GUIManager.Instance.IsAnyWindowOpened && !SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
        {
            _brush.StopUse();
        }


    }

    protected override void OnItemUsed()
    {
        base.OnItemUsed();
    }
}
