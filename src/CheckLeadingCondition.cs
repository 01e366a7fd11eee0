/*
 * Tutorial step that finishes 1.5 s after the player first presses the host vision action;
 * ConditionStart shows the objective and clears the outline.
 */
#region

using UnityEngine;

#endregion

public class CheckLeadingCondition : TutorialCondition
{
	private bool _isInputCorrect = false;

	private float _timeLeft = 1.5f;

    public CheckLeadingCondition() : base("KazekVision")
    {
    }

    public override bool Condition()
    {
	    if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.HostVision))
		{
			// Latched, so the countdown keeps running after the key is released; it only advances
			// while Condition is polled each frame.
			_isInputCorrect = true;
		}

	    if (_isInputCorrect)
	    {
			_timeLeft -= Time.deltaTime;
	    }

	    if (_timeLeft < 0)
	    {
			return true;
	    }

	    return false;
	}

    public override void ConditionStart()
    {
        base.ConditionStart();
        _player.SpeakAbility.Speak("Tutorial_Check_Leading");
        string keyString = LocalizedTexts.Get("Tutorial_objective_use_Kazek_vision");
        _tutorialGUI.UpdateCurrentObjective(keyString);
        TutorialDayDirector.Instance.ClearOutline();
    }
}
