/*
 * Tutorial step that finishes once the player has moved enough: ConditionStart enables the
 * movement controller and shows the objective, and each Condition call adds scaled applied force
 * to a running total.
 */
#region

using UnityEngine;

#endregion

public class BaseMovementCondition : TutorialCondition
{
    private float _movementAmount;

    private float _treshhold = 60f;

    public BaseMovementCondition() : base("Keyboard")
    {
    }

    public override bool Condition()
    {
        // Example: a steady force magnitude of 1000 adds 15 per second, so the total passes 60
        // after about 4 s of polling.
        _movementAmount += _inputBasedMovementController.ForceApplied.magnitude * Time.deltaTime * .015f;
        return _movementAmount > _treshhold;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _inputBasedMovementController.enabled = true;
        _player.SpeakAbility.Speak("Tutorial_move_around");
        string keyString = LocalizedTexts.Get("Tutorial_objective_move");
        _tutorialGUI.UpdateCurrentObjective(keyString);
    }
}
