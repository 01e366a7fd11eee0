/*
 * Waits for the horse to join the plow. ConditionStart points the pig at the barn, outlines the
 * plow and assigns HorseConnectedToPlow to the horse's OnJoinPlow; Condition reports the flag that
 * handler sets.
 */
using UnityEngine;

public class ConnectHorseToPlowCondition : TutorialCondition
{
    private TutorialDayDirector _tutorialDayDirector;
    private AIFluffy _pig;
    private bool _horseConnectedPlow;

    public ConnectHorseToPlowCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        return _horseConnectedPlow;
    }
    
    public override void ConditionStart()
    {
        base.ConditionStart();
        _tutorialDayDirector = TutorialDayDirector.Instance;
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.SetPointOfInterest(_tutorialDayDirector.BarnPos);
        // Plain assignment replaces any earlier OnJoinPlow handler rather than adding to it.
        _tutorialDayDirector.AIHorse.OnJoinPlow = HorseConnectedToPlow;
        _player.SpeakAbility.Speak("Kazio_Day4_Line2");
        string objectiveText = LocalizedTexts.Get("Obj_ConnectHorseToPlow");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
        _tutorialDayDirector.AddOutline(_tutorialDayDirector.Plow.gameObject);
    }

    private void HorseConnectedToPlow()
    {
        _horseConnectedPlow = true;
    }

}
