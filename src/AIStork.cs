/*
 * Runs a stork tied to a StorkNest. It uses its own startup and update sequence instead of the
 * base ones, and a state machine limited to idle, take-off, fly, land and dead states. The stork
 * is excluded from saving. ResetInNest moves it to the nest and clears the current state, so the
 * next update restarts it in StorkIdleState.
 */
using System;
using UnityEngine;

public class AIStork : AIAnimal2_0
{
    private StorkNest _nest;

    public StorkNest SetNest { set => _nest = value; }
    public StorkNest GetNest => _nest;
    public override bool IgnoreSave { get; set; } = true;

    /// <summary>
    /// Replaces base startup with its own order: components, states, ID request, registration with
    /// the animals manager, then timers. The nest must already be assigned through SetNest, because
    /// its death handler is subscribed here.
    /// </summary>
    protected override void Start()
    {
        SetupComponentsFromOtherObjects();

        InitializeStateMachine();
        SendRequestID();

        if (_animalsManager != null)
            _animalsManager.AddAnimalToBase(this.GetType(), this.gameObject);

        // Starts the default animator state at a random normalized time, so storks do not animate
        // in sync.
        _animator.Play(0, -1, UnityEngine.Random.Range(0f, 1f));

        ResetTimerFly();

        _timeController = TimeController.Instance;

        _health.OnDead += _nest.InformAboutDeadStork;


        // Together with IgnoreSave, the -1 ID keeps the stork out of save data.
        SaveID = -1;
    }

    protected override void Update()
    {
        if (UpdateHealth())
        {
            CheckUpdateSound();

            switch (Mode)
            {
                case SystemMode.StayStill: SwitchToNewState(typeof(StorkIdleState)); break;
            }
        }
        // The base Update is not called, so only these steps run each frame.
        UpdateAnimator();
        UpdateStateMachine();
        UpdatePlayerDistance();
        UpdateDebug();

    }
    protected override void InitializeStateMachine()
    {
        _avaibleStates.Add(typeof(StorkIdleState), new StorkIdleState(gameObject));
        _avaibleStates.Add(typeof(StorkTakeOffState), new StorkTakeOffState(gameObject));
        _avaibleStates.Add(typeof(StorkFlyState), new StorkFlyState(gameObject));
        _avaibleStates.Add(typeof(StorkLandState), new StorkLandState(gameObject));
        _avaibleStates.Add(typeof(DeadState), new DeadState(gameObject));
    }

    protected override void UpdateAnimator()
    {
    }

    protected override void UpdateDebug()
    {
        if (DebugAnimalState.isActiveAndEnabled == true)
            DebugAnimalState.UpdateAnimalState(_currentState);
    }

    protected override void UpdateStateMachine()
    {
        // A null state means the stork has just started or was reset by ResetInNest. It restarts
        // in StorkIdleState without ending any previous state.
        if(_currentState == null)
        {
            _currentState = _avaibleStates[typeof(StorkIdleState)];
            _currentState.StartState();
        }


        Type newState = _currentState.Tick();

        // Tick returns the state type to continue with, and the switch is left to
        // SwitchToNewState.
        SwitchToNewState(newState);
    }

    public void ResetInNest()
    {
        this.transform.position = _nest.transform.position; // set position to nest

        _animator.Rebind(); // script from stork animator is setting rotation. So make animator.Rebind (reset all params to default)

        // Clearing the state makes the next UpdateStateMachine call start StorkIdleState afresh.
        _currentState = null;

        // Keeps only the yaw, leaving the stork upright after any pitch or roll from flight.
        this.transform.rotation = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);
    }
}
