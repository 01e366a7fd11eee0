/*
 * Teaches eating. ConditionStart forces hunger to 62, shows the food bar and layout, and outlines
 * the table whose Fruits children are made interactive. Condition speaks a prompt after one
 * second, walks the player through the two-interaction hint and a later consume-from-inventory
 * hint, and completes when Hunger reaches 100.
 */
using UnityEngine;

public class EatApplesCondition : TutorialCondition
{
    private TutorialDayDirector _tutorialDayDirector;
    private AIFluffy _pig;

    private const float _timer = 1f;
    private float _timeLeft;
    private bool _doubleInteractionShown;
    private bool _takenToEQ;
    /// <summary>
    /// Seconds to wait after the first Interact press, once the double hint has shown, before the
    /// ConsumeFromEQ hint appears.
    /// </summary>
    private float _timeLeftToEatFromEQ = 5f;
    public EatApplesCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        if(_timeLeft > 0f)
        {
            _timeLeft -= Time.deltaTime;
            if(_timeLeft <= 0f)
            {
                _player.SpeakAbility.Speak("Tutorial_eat_apples");
            }
        }

        if (!_doubleInteractionShown)
        {
            // The hint appears on the first frame that lists exactly two interaction prompts.
            if (GUIInteractions.Instance.GetInteractionsCount() == 2)
            {
                _tutorialGUI.ActivateAnotherLayout("DoubleInteraction");
                _doubleInteractionShown = true;
            }
        }
        else
        {
            // Either interaction button hides the hint, but only Interact starts the countdown
            // below.
            if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.InteractMore) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Interact))
            {
                _tutorialGUI.DeactivateLayout("DoubleInteraction");
            }
            if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Interact))
            {
                _takenToEQ = true;
            }
            // Counts down only after Interact. When it first reaches zero the layout is shown
            // once, because the guard then stops further decrements.
            if (_takenToEQ && _timeLeftToEatFromEQ > 0f)
            {
                _timeLeftToEatFromEQ -= Time.deltaTime;
                if(_timeLeftToEatFromEQ <= 0f)
                {
                    _tutorialGUI.ActivateAnotherLayout("ConsumeFromEQ");
                }
            }
        }

        return _player.Physiology.Hunger >= 100f;
    }

    public override void ConditionEnd()
    {
        base.ConditionEnd();

        _tutorialGUI.DeactivateLayout("PhysiologyFood");
        _tutorialGUI.DeactivateLayout("ConsumeFromEQ");
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
        _tutorialDayDirector = TutorialDayDirector.Instance;

        GUIManager.Instance.ShowPhysiologyUI(true);
        GUIManager.Instance.GUIPhysiology.EnableBars(true, false, false);
        GUIManager.Instance.GUIPlayerHealth.EnableHealthBar(false);
        _tutorialGUI.ActivateAnotherLayout("PhysiologyFood");

        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.SetPointOfInterest(_tutorialDayDirector.TutorialTable.transform.position);

        _timeLeft = _timer;
        // From 62, the player must gain 38 hunger to finish.
        _player.Physiology.ForceHunger(62f);

        foreach(Transform child in _tutorialDayDirector.TutorialTable.transform.Find("Fruits"))
        {
            child.GetComponent<Item>().ReturnInteraction = true;
        }
        string text = LocalizedTexts.Get("Tutorial_objective_eat_apple");
        _tutorialGUI.UpdateCurrentObjective(text);
        _tutorialDayDirector.AddOutline(_tutorialDayDirector.TutorialTable.gameObject);
    }
}
