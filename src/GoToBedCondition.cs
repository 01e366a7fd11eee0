/*
 * Sends the pig to sleep at PigGoSleepEnd, speaks the bed prompt and sets the go-to-bed objective;
 * Condition simply reports the _cond flag.
 */
using UnityEngine;
using UnityEngine.AI;

public class GoToBedCondition : TutorialCondition
{
    private AIFluffy _pig;
    private TutorialDayDirector _tutorialDayDirector;
    private bool _cond;
    public GoToBedCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        return _cond;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _tutorialDayDirector = TutorialDayDirector.Instance;
        _pig.GoToSleep(_tutorialDayDirector.PigGoSleepEnd);
        _player.SpeakAbility.Speak("Tutorial_goto_bed");
        _tutorialGUI.UpdateCurrentObjective(LocalizedTexts.Get("Tutorial_objective_go_to_bed"));
    }

    /// <summary>
    /// Only the base cleanup runs here, which clears the current objective.
    /// </summary>
    public override void ConditionEnd()
    {
        base.ConditionEnd();
    }
}
