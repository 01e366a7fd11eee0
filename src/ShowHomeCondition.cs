/*
 * Points the pig at the home, drops energy to 25, shows the sleep layout and makes the house doors
 * interactive. Condition completes when the player is within 2 units of PigGoSleepEnd, and
 * ConditionEnd hides the objective and sleep layouts.
 */
using UnityEngine;
using UnityEngine.AI;

public class ShowHomeCondition : TutorialCondition
{
    private TutorialDayDirector _tutorialDayDirector;
    private AIFluffy _pig;
    public ShowHomeCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        // Distance is measured in full 3D, so a height difference also counts against the 2-unit
        // radius.
        return Vector3.Distance(_player.transform.position, _tutorialDayDirector.PigGoSleepEnd.position) <= 2f;
    }

    public override void ConditionEnd()
    {
        base.ConditionEnd();
        _tutorialGUI.DeactivateLayout("CurrentObjective");
        _tutorialGUI.DeactivateLayout("PhysiologySleep");
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _tutorialDayDirector = TutorialDayDirector.Instance;
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.SetPointOfInterest(_tutorialDayDirector.ShowHome.position);

        _player.SpeakAbility.Speak("Tutorial_tired");
        _tutorialGUI.ActivateAnotherLayout("PhysiologySleep");
        GUIManager.Instance.GUIPhysiology.EnableBars(true, true, true);
        _player.Physiology.ForceEnergy(25f);
        _tutorialDayDirector.MakeInteractiveHouseDoors(true);

        _tutorialGUI.UpdateCurrentObjective(LocalizedTexts.Get("Tutorial_enter_home"));
    }
}
