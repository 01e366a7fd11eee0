/*
 * Base for the tutorial steps. Init caches the GUI, player, movement and camera references,
 * optionally activates a layout and then calls ConditionStart. After that, Update is polled to run
 * a one-shot delay and evaluate Condition, and ConditionEnd clears the current objective. The
 * shown subclasses call these base methods from their overrides.
 */
using UnityEngine;

public abstract class TutorialCondition : ITutorialCondition
{
    protected TutorialGUI _tutorialGUI;
    protected Player _player;
    protected InputBasedMovementController _inputBasedMovementController;
    protected CameraController _cameraController;

    protected string _defaultLayout;
    public TutorialLayout TutorialLayout { get; protected set; }

    private float _timerDelay = 0.1f;
    private float _timeLeftDelay;
    private bool _delayOnce;
    protected TutorialCondition(string defaultLayout)
    {
        _defaultLayout = defaultLayout;
        _timeLeftDelay = _timerDelay;
    }

    public void Init(bool showLayout = true, string customLayout = null)
    {
        _tutorialGUI = TutorialGUI.Instance;
        _player = Player.Instance;
        _inputBasedMovementController = _player.GetComponent<InputBasedMovementController>();
        _cameraController = CameraController.Instance;
        if (showLayout)
        {
            // A customLayout overrides the layout name given to the constructor.
            TutorialLayout = _tutorialGUI.ActivateSingleLayout(customLayout ?? _defaultLayout);
        }
        ConditionStart();
    }

    public abstract bool Condition();

    public bool Update()
    {
        // DelayTimer runs before Condition, so DelayEvent fires once, on the first frame after 0.1
        // s has elapsed.
        DelayTimer();
        return Condition();
    }

    public virtual void ConditionStart()
    {

    }

    public void DelayTimer()
    {
        if (_delayOnce)
        {
            return;
        }
        _timeLeftDelay -= Time.deltaTime;
        if(_timeLeftDelay < 0f)
        {
            _delayOnce = true;
            DelayEvent();
        }
    }

    public virtual void ConditionEnd()
    {
        _tutorialGUI.TurnOffCurrentObjective();
    }

    protected virtual void DelayEvent()
    {

    }
}
