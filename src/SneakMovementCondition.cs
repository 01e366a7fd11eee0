/*
 * Completes after enough sneaking movement: while Sneak is held, applied force times frame time
 * times 0.015 accumulates until it exceeds 30.
 */
using UnityEngine;

public class SneakMovementCondition : TutorialCondition
{
    private float _movementAmount;
    private float _treshhold = 30f;
    public SneakMovementCondition() : base("CtrlToSneak")
    {
    }

    public override bool Condition()
    {
        if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.Sneak))
        {
            // With a steady force magnitude of 1000, this adds 15 per second, so the 30 threshold
            // passes after about 2 s.
            _movementAmount += _inputBasedMovementController.ForceApplied.magnitude * Time.deltaTime * 0.015f;
        }
        return _movementAmount > _treshhold;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _inputBasedMovementController.enabled = true;
        _player.SpeakAbility.Speak("Tutorial_sneak_around");
        string text = LocalizedTexts.Get("Tutorial_objective_sneak");
        _tutorialGUI.UpdateCurrentObjective(text);
    }

}
