/*
 * Completes 1.5 s after the player first presses the host-vision input; its default layout is
 * KazekVision.
 */
using UnityEngine;

public class KazekVisionCondition : TutorialCondition
{
    private bool _isInputCorrect;
    private float _timeLeft = 1.5f;
    public KazekVisionCondition() : base("KazekVision")
    {
    }

    public override bool Condition()
    {
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.HostVision))
        {
            _isInputCorrect = true;
        }
        // Once pressed, the countdown keeps running without further input; at 60 fps it needs
        // about 90 frames to pass zero.
        if (_isInputCorrect)
        {
            _timeLeft -= Time.deltaTime;
        }
        if (_timeLeft < 0f)
        {
            return true;
        }
        return false;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _player.SpeakAbility.Speak("Tutorial_Kazek_Vision");
        string objectiveText = LocalizedTexts.Get("Tutorial_objective_use_Kazek_vision");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
        TutorialDayDirector.Instance.ClearOutline();
    }
}
