/*
 * Teaches drinking. ConditionStart drops hydration to 25, shows the physiology bars and the drink
 * layout, and makes the table's water items interactive. Condition plays a spoken prompt once a
 * second has passed and completes when hydration reaches 100; ConditionEnd hides the drink layout
 * again.
 */
using UnityEngine;

public class DrinkWaterCondition : TutorialCondition
{
    private TutorialDayDirector _tutorialDayDirector;
    private AIFluffy _pig;

    private const float _timer = 1f;
    private float _timeLeft;
    public DrinkWaterCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        if (_timeLeft > 0f)
        {
            _timeLeft -= Time.deltaTime;
            // This fires only on the frame the countdown crosses below zero, so the line is spoken
            // once.
            if (_timeLeft < 0f)
            {
                _player.SpeakAbility.Speak("Tutorial_drink_water");
            }
        }
        return _player.Physiology.Hydration >= 100f;
    }

    public override void ConditionEnd()
    {
        base.ConditionEnd();

        _tutorialGUI.DeactivateLayout("PhysiologyDrink");
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _tutorialDayDirector = TutorialDayDirector.Instance;

        GUIManager.Instance.ShowPhysiologyUI(true);
        GUIManager.Instance.GUIPhysiology.EnableBars(true, true, false);
        GUIManager.Instance.GUIPlayerHealth.EnableHealthBar(false);
        _tutorialGUI.ActivateAnotherLayout("PhysiologyDrink");
        _timeLeft = _timer;

        // Starting at 25 means the player must restore 75 hydration before Condition returns true.
        _player.Physiology.ForceHydration(25f);
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.SetPointOfInterest(_tutorialDayDirector.TutorialTable.transform.position);

        foreach (Transform child in _tutorialDayDirector.TutorialTable.transform.Find("Water"))
        {
            child.GetComponent<Item>().ReturnInteraction = true;
        }
        string objectiveText = LocalizedTexts.Get("Tutorial_objective_drink_water");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);

        _tutorialDayDirector.ClearOutline();
    }
}
