/*
 * Runs the stick-collecting tutorial step. ConditionStart reads the stick count and stick item
 * type from TutorialDayDirector. Condition is polled every frame: it refreshes the remaining-count
 * objective, shows one-off hints for the inventory and for single interactions, and finishes a few
 * seconds after no stick objects remain under StickObjects. Activating vision hides the HostVision
 * layout through a handler subscribed in the constructor, and only ConditionEnd removes that
 * subscription.
 */
using UnityEngine;

public class CollectSticksCondition : TutorialCondition
{
    private float _timer = 10f;

    private AIFluffy _pig;
    private TutorialDayDirector _tutorialDayDirector;
    private bool _once;
    private float _timeLeft;
    private GameObject _currentObjective;
    private bool _singleInteraction;
    private bool _singleInteractionShown;
    private bool _inventoryShown;
    private int _sticksCollected;
    /// <summary>
    /// ConditionStart replaces this with the actual child count of StickObjects, so 9 only holds
    /// before then.
    /// </summary>
    private int _sticksToCollect = 9;
    private string _EQLayout = "TabEQ";
    private ItemData _stickItemData;
    private float _finishDelay = 3f;
    private bool bFinishMsg;
    public CollectSticksCondition() : base(null)
    {
        PlayerVision.Instance.OnActivated += HideHostVisionInfo;
    }
    public override bool Condition()
    {
        // Counts stick objects still parented under StickObjects, so it falls as sticks leave that
        // parent.
        int sticksCollectedOnField = _tutorialDayDirector.StickObjects.childCount;
        if (_timeLeft > 0f)
        {
            _timeLeft -= Time.deltaTime;
            if (_timeLeft < 0f)
            {
                _tutorialGUI.ActivateAnotherLayout("CurrentObjective");
            }
        }

        RefreshObjective();

        // Shows the inventory hint once, when at most 6 sticks remain; with 9 at start, that is
        // after the third one is gone.
        if (sticksCollectedOnField <= 6 && !_once)
        {
            _once = true;
            _tutorialGUI.ActivateSingleLayout(_EQLayout);
            _player.SpeakAbility.Speak("Tutorial_open_eq");
        }

        if (!_singleInteraction)
        {
            if (!_singleInteractionShown)
            {
                // Waits until exactly one interaction prompt is listed, then shows the hint; the
                // next Interact press hides it and ends this branch for good.
                if (GUIInteractions.Instance.GetInteractionsCount() == 1)
                {
                    _tutorialGUI.ActivateAnotherLayout("SingleInteraction");
                    _singleInteractionShown = true;
                }
            }
            else
            {
                if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Interact))
                {
                    _tutorialGUI.DeactivateLayout("SingleInteraction");
                    _singleInteraction = true;
                }
            }
        }

        // Every EQ press clears all layouts; the first press also shows ExplainEQ, and later
        // presses only keep it off.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            _tutorialGUI.TurnOffAllLayouts();
            if (!_inventoryShown)
            {
                _inventoryShown = true;
                _tutorialGUI.ActivateAnotherLayout("ExplainEQ");
            }
            else
            {
                _tutorialGUI.DeactivateLayout("ExplainEQ");

            }
        }
        if(sticksCollectedOnField == 0 && !bFinishMsg)
        {
            _player.SpeakAbility.Speak("Tutorial_sticks_collected");
            bFinishMsg = true;
        }

        // This is computed before the decrement, and any stick reappearing resets the delay to 3,
        // so the step ends on the first frame after 3 s of a continuously empty field, roughly 180
        // frames at 60 fps.
        bool retVal = sticksCollectedOnField == 0 && _finishDelay <= 0;
        if (sticksCollectedOnField == 0)
        {
            _finishDelay -= Time.deltaTime;
        }
        else
        {
            _finishDelay = 3;
        }
        return retVal;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();

        GUIInteractions.Instance.UnHideInteractions();
        GUIInventory.ms_bLocked = false;

        _player.SpeakAbility.Speak("Tutorial_burek_show_field");
        _tutorialDayDirector = TutorialDayDirector.Instance;
        _pig = TutorialDayDirector.Instance.AIFluffy;
        _pig.SetPointOfInterest(_tutorialDayDirector.SticksPosition.position);
        _sticksToCollect = _tutorialDayDirector.StickObjects.childCount;
        // Needs at least one stick at start; the first child's ItemData is the type counted in the
        // backpack, so it must be set before RefreshObjective runs.
        _stickItemData = _tutorialDayDirector.StickObjects.GetChild(0).GetComponent<Item>().ItemData;

        RefreshObjective();

        foreach (Transform child in _tutorialDayDirector.StickObjects)
        {
            child.GetComponent<Item>().ReturnInteraction = true;
        }
        _timeLeft = _timer;
    }

    public override void ConditionEnd()
    {
        PlayerVision.Instance.OnActivated -= HideHostVisionInfo;

        base.ConditionEnd();
        _tutorialGUI.TurnOffAllLayouts();
    }

    private void RefreshObjective()
    {
        _sticksCollected = Player.Instance.Inventory.GetNumberOfItemsInBackpack(_stickItemData);
        string objectiveText = LocalizedTexts.Get("Tutorial_collect_sticks");
        // The shown number is total minus sticks in the backpack; for example, 9 total with 4 held
        // gives 5.
        objectiveText = objectiveText.Replace("$sticks", $"{_sticksToCollect - _sticksCollected}");
        _tutorialGUI.UpdateCurrentObjective(objectiveText);
    }

    private void HideHostVisionInfo()
    {
        _tutorialGUI.DeactivateLayout("HostVision");
    }
}
