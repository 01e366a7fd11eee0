/*
 * Completes after enough sprinting movement: while Sprint is held, applied force scaled by frame
 * time and 0.015 accumulates until it exceeds 100.
 */
using UnityEngine;
public class RunMovementCondition : TutorialCondition
{
    private float _movementAmount;
    private float _treshhold = 100f;
    public RunMovementCondition() : base("ShiftToRun")
    {
    }

    public override bool Condition()
    {
        if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.Sprint))
        {
            // With a steady force magnitude of 1000, this adds 15 per second and finishes in about
            // 6.7 s of sprinting.
            _movementAmount += _inputBasedMovementController.ForceApplied.magnitude * Time.deltaTime * 0.015f;
        }
        return _movementAmount > _treshhold;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _inputBasedMovementController.enabled = true;
        _player.SpeakAbility.Speak("Tutorial_run_around");
        string objectiveText = LocalizedTexts.Get("Tutorial_objective_run");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
    }

}
