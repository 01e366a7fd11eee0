/*
 * Waits for the player to start leading the horse. ConditionStart points the pig at the pigsty,
 * makes the barn doors interactive and assigns LeadingHorse to OnStartLeading. That handler sets
 * the flag Condition returns, hides the animal hint and outlines the animal pen.
 */
using UnityEngine;
using UnityEngine.AI;

public class StartLeadingHorseCondition : TutorialCondition
{
    private TutorialDayDirector _tutorialDayDirector;
    private AIFluffy _pig;
    private bool _leading;
    public StartLeadingHorseCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        return _leading;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();

        _tutorialDayDirector = TutorialDayDirector.Instance;
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.SetPointOfInterest(_tutorialDayDirector.Pigsty.position);
        // Assignment replaces any earlier OnStartLeading handler.
        _tutorialDayDirector.AIHorse.OnStartLeading = LeadingHorse;
        _tutorialDayDirector.MakeInteractiveBarnDoors(true);
        _player.SpeakAbility.Speak("Kazio_Day4_Line1");
        string objectiveText = LocalizedTexts.Get("Obj_LeadHorseToPlow");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
        _tutorialGUI.ActivateAnotherLayout("AnimalInteractions");
    }

    private void LeadingHorse()
    {
        _leading = true;
        _tutorialGUI.DeactivateLayout("AnimalInteractions");
        _tutorialDayDirector.AddOutline(_tutorialDayDirector.GetAnimalPen.gameObject);

    }
}
