/*
 * Per-frame input handling for held scissors: while no GUI window is open, holding the use input
 * triggers OnItemUsed and releasing it calls StopUse.
 */
using UnityEngine;

public class ScissorsHoldingBehaviour : ItemHoldingBehaviour
{
    private Scissors _scissors;

    public override void Initialize(Item item)
    {
        base.Initialize(item);

        _scissors = item.GetComponent<Scissors>();
    }

    public override void Update()
    {
        base.Update();

        if (!GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
        {
            OnItemUsed();
        }

        // With a window open neither branch runs, so the animation float stays at its current
        // value.
        if (!GUIManager.Instance.IsAnyWindowOpened && !SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
        {
            _scissors.StopUse();
        }
    }

    protected override void OnItemUsed()
    {
        base.OnItemUsed();
    }
}
