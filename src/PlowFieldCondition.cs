/*
 * Tracks plowing. ConditionStart subscribes to the field manager's plowed event and the horse's
 * plow-disconnect event, then puts the pig to sleep. Each frame, Condition rewrites the objective
 * with rounded progress and shows the radial menu hint once the field is plowed. It completes only
 * when the plow is disconnected after that.
 */
using UnityEngine;

public class PlowFieldCondition : TutorialCondition
{
    private TutorialDayDirector _tutorialDayDirector;
    private GameObject _fieldAreaMarker;
    private FieldManager _fieldManager;
    protected GUIObjectives _guiObjectives;
    private AIFluffy _pig;
    private bool _plowed;
    private bool _once;
    private bool _isPlayerEndPlowing;
    public PlowFieldCondition() : base(null)
    {
    }

    public override bool Condition()
    {
        float progress = FieldManager.GetInstance().m_fProgress;
        string objectiveText = LocalizedTexts.Get("Obj_PlowTheField");
        // Progress is a fraction: 0.456 rounds to 46 and shows as "(46) %". Values at or above 100
        // switch to the end-plowing text, and 0 shows the bare objective.
        int progressInt = Mathf.RoundToInt(progress * 100);
        progressInt = Mathf.Clamp(progressInt, 0, 100);

        if (progressInt >= 100)
        {
            _tutorialGUI.UpdateCurrentObjective(LocalizedTexts.Get("Tutorial_objective_end_plowing"));
        }
        else if (progressInt != 0)
        {
            _tutorialGUI.UpdateCurrentObjective($"{objectiveText} ({progressInt}) %");
        }
        else
        {
            _tutorialGUI.UpdateCurrentObjective(objectiveText);
        }

        if (_plowed && !_once)
        {
            _once = true;
            _tutorialGUI.ActivateAnotherLayout("RadialMenu");
        }

        return _isPlayerEndPlowing;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();

        _tutorialDayDirector = TutorialDayDirector.Instance;
        _fieldAreaMarker = _tutorialDayDirector.FieldAreaMarker;
        _fieldManager = FieldManager.GetInstance();
        _pig = TutorialDayDirector.Instance.AIFluffy;
        if(_fieldManager == null)
        {
            Debug.Log("Field_manager_null");
        }
        _fieldManager.OnFieldPlowed += OnFieldPlowed;
        _player.SpeakAbility.Speak("Kazio_Day4_Line4");
        var horse = _tutorialDayDirector.AIHorse;
        horse.OnDisconnectPlow += OnPlowingEnd;
        _pig.GoToSleep(_tutorialDayDirector.SleepWhenPlowing);
        _tutorialDayDirector.ClearOutline();
    }

    public override void ConditionEnd()
    {
        base.ConditionEnd();
        _tutorialGUI.DeactivateLayout("RadialMenu");
        // Removes the plowed-event handler added in ConditionStart.
        _fieldManager.OnFieldPlowed -= OnFieldPlowed;
    }

    private void OnFieldPlowed()
    {
        _plowed = true;
    }

    private void OnPlowingEnd()
    {
        // A disconnect before the field is plowed is ignored, so the step cannot end early.
        if (_plowed)
        {
            _isPlayerEndPlowing = true;
        }
    }
}
