/*
 * Completes once camera input has accumulated past 50 units in each of the four directions.
 * ConditionStart disables movement and enables the camera, so only looking around is practised.
 */
using UnityEngine;

public class MouseCondition : TutorialCondition
{
    private const float _treshhold = 50f;
    private float _left;
    private float _right;
    private float _up;
    private float _down;
    public MouseCondition() : base("Mouse")
    {
    }

    public override bool Condition()
    {
        float x = _cameraController.CamInputVector.x;
        float y = _cameraController.CamInputVector.y;

        // Each axis adds its magnitude to one side per frame; positive y counts toward _down and
        // negative y toward _up, so a frame of (3, -2) adds 3 to _right and 2 to _up.
        if (x > 0f)
        {
            _right += x;
        }
        else if(x < 0f)
        {
            _left += Mathf.Abs(x);
        }

        if(y > 0f)
        {
            _down += y;
        }
        else if(y < 0f)
        {
            _up += Mathf.Abs(y);
        }
        return _left > _treshhold && _right > _treshhold && _up > _treshhold && _down > _treshhold;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _inputBasedMovementController.enabled = false;
        _cameraController.enabled = true;
        _player.SpeakAbility.Speak("Tutorial_look_around");
        string objectiveText = LocalizedTexts.Get("Tutorial_objective_look_around");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
    }
}
