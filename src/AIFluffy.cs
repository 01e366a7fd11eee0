/*
 * Runs a named companion animal that can be guided to show a place, sleep at a chosen spot,
 * follow, be ridden, run blind in DrunkRide mode, or be tied through the joint connector
 * interface. Its Update does not call the base update. It counts down its food-check and kick
 * timers and, when UpdateHealth returns true, maps Mode onto a state. It then runs the sleep,
 * animator, dirt, state machine and distance updates itself and switches to whatever the current
 * state's Tick returns. SetPointOfInterest, GoToSleep, WakeUp and DoneShowingPlace only set fields
 * and Mode; the switch in the next Update changes the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using static BaseState;

public class AIFluffy : AIAnimal2_0, IInteractive, IJointConnector
{
    [SerializeField]
    private Transform m_tHandleFollowPoint = null;

    /// <summary>
    /// Holds a Transform only when the target was given as one; a position-only target clears it.
    /// </summary>
    public Transform InterestingPoint => _interestingPoint;
    private Transform _interestingPoint { get; set; } = null;
    public Vector3 PointOfInterest { get; set; } = Vector3.zero;

    private ShowPlaceState _showPlaceState = null;

    protected override void Start()
    {
        base.Start();

        //Translations
        if (!LoadedBySave)
        {
            // Only a new animal gets the localized default name; an animal loaded from a save
            // keeps its saved name.
            _personalName = LocalizedTexts.Get("Fluffy");
        }

    }

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(ShowPlaceState), new ShowPlaceState(gameObject));
        _avaibleStates.Add(typeof(PigGoToSleepStateForced), new PigGoToSleepStateForced(gameObject));
        _avaibleStates.Add(typeof(BlindRunState), new BlindRunState(gameObject));
        _avaibleStates.Add(typeof(KickedState), new KickedState(gameObject));
        _avaibleStates.Add(typeof(LeadState), new LeadState(gameObject));


        _avaibleStates.Add(typeof(RidingState), new RidingState(gameObject));

        _showPlaceState = _avaibleStates[typeof(ShowPlaceState)] as ShowPlaceState;
    }

    protected override void Update()
    {
        _timeLeftCheckSourceFood -= Time.deltaTime;
        _timeLeftKick -= Time.deltaTime;
        if (UpdateHealth())
        {
            switch (Mode)
            {
                case SystemMode.ShowPlace:
                    // Once the forced sleep state is running, ShowPlace mode does not pull the
                    // animal back into showing.
                    if (_currentState == _avaibleStates[typeof(PigGoToSleepStateForced)])
                        break;

                    SwitchToNewState(typeof(ShowPlaceState));
                    break;

                case SystemMode.SleepInPlace:
                    SwitchToNewState(typeof(PigGoToSleepStateForced));
                    break;

                case SystemMode.FollowPlayer:
                    // Follow mode refreshes sound with UpdateSound; CheckUpdateSound runs only in
                    // the default branch.
                    UpdateSound();
                    SwitchToNewState(typeof(LeadState));
                    break;
                case SystemMode.DrunkRide: 
                    if (_currentState == _avaibleStates[typeof(BlindRunState)])
                        break;

                    SwitchToNewState(typeof(BlindRunState));
                    break;

                case SystemMode.StayStill:
                    SwitchToNewState(typeof(IdleState));
                    break;

                case SystemMode.Tied:
                    SwitchToNewState(typeof(IdleState));
                    break;

                case SystemMode.StayStillCauseOfDistance:
                    if (!CheckMovementForFarPlayer())
                        break;

                    SwitchToNewState(typeof(IdleState));
                    break;

                case SystemMode.AnimalPen:
                    {
                        if (_currentState == null)
                            break;
                        // The pen state is entered unless the animal is asleep and the pen mode is
                        // not OUT. For example, a sleeping animal with OUT switches to the pen
                        // state, while a sleeping animal in any other pen mode stays asleep.
                        bool case1 = _currentState.GetType() != typeof(SleepState);
                        bool case2 = _animalPenState.Mode == AnimalPenState.State.OUT;

                        if (!(case1 || case2))
                            break;

                        SwitchToNewState(typeof(AnimalPenState));
                        break;
                    }

                default:
                    {
                        // Leaving ShowPlace mode without DoneShowingPlace still ends the
                        // show-place state here.
                        CheckUpdateSound();
                        //Will change the state
                        if (_currentState == _avaibleStates[typeof(ShowPlaceState)])
                            _currentState = null;
                        break;
                    }

            }
        }

        CheckHoursSleepWhenPlayerIsSleepingUpdate();
        UpdateAnimator(); //Animation Value
        UpdateDirt();

        UpdateStateMachine();
        UpdatePlayerDistance();
        // Tick returns the state type to run next, and that type goes straight to
        // SwitchToNewState.
        System.Type stateType = _currentState.Tick();

        SwitchToNewState(stateType);

        //Debug
        UpdateDebug();
    }

    public void ShowingPlaceScream()
    {
        // Integer Range excludes the count, so any clip in the loud list can be chosen.
        int ran = Random.Range(0, _loudRandomAudio.Count);
        _audioSource.clip = _loudRandomAudio[ran];
        _audioSource.Play();
    }

    public void SetPointOfInterest(Vector3 pos, CustomPathNoAStar cpnas = null) 
    {
        // Without a custom path, custom routing on the AI path is switched off. The given path, or
        // null, is stored either way.
        if (cpnas == null)  
        {
            _customAIPath.DisableCustomPath();
        }

        _customPath = cpnas;

        _interestingPoint = null;

        PointOfInterest = pos;
        SetPointOfInterestBase();
    }

    public void SetPointOfInterest(Transform t) 
    {
        PointOfInterest = t.position;
        _interestingPoint = t;
        SetPointOfInterestBase();
    }

    private void SetPointOfInterestBase() 
    {
        Mode = SystemMode.ShowPlace;
        // Zeroing PosToGo and resetting the show-place state's custom path make the new target
        // start fresh; the sound timer is set to 10.
        PosToGo = Vector3.zero;
        _timeLeftSound = 10;

        _customAIPath.RefreshMaskGraph();

        _showPlaceState.ShowPlaceCustomPathReset();
    }

    public void GoToSleep(Transform t) 
    {
        // Sets only the target and Mode; the next Update switches to the forced sleep state.
        PointOfInterest = t.transform.position;
        _interestingPoint = t;
        Mode = SystemMode.SleepInPlace;

    }

    public void WakeUp()
    {
        Mode = SystemMode.Normal;
    }

    public void DoneShowingPlace()
    {
        _customPath = null;

        Mode = SystemMode.Normal;
    }

    /// <summary>
    /// If called before the state table exists, the coroutine retries every 0.1 seconds until
    /// _avaibleStates is non-null.
    /// </summary>
    public void Day3Special(bool b) 
    {
        if (_avaibleStates == null) 
        {
            StartCoroutine(SynchDay3Special(b));
            return;
        }

        (_avaibleStates[typeof(ShowPlaceState)] as ShowPlaceState).CustomSpeed(b);
    }

    private IEnumerator SynchDay3Special(bool b) 
    {
        yield return new WaitForSeconds(0.1f);

        Day3Special(b);
    }

    public override void StopLeadingAnimal()
    {
        base.StopLeadingAnimal();

        // If it is still connected when leading stops, the animal is held in StayStill rather than
        // keeping the mode the base left.
        if(Connected != null)
            Mode = SystemMode.StayStill;
    }

    public GameObject Connected { get; set; } = null;


    public Transform GetConnectorPoint()
    {
        return m_tHandleFollowPoint;
    }
    public GameObject GetConnected()
    {
        return Connected;
    }
    public Transform GetMain()
    {
        return transform;
    }
    public bool IsConnected()
    {
        return Connected != null;
    }
    public void OnConnectedWith(GameObject go)
    {
        Connected = go;
        // Connecting freezes the animal in StayStill; disconnecting always returns it to Normal,
        // whatever mode was active before.
        Mode = SystemMode.StayStill;
    }
    public void OnDisconnected()
    {
        Connected = null;
        Mode = SystemMode.Normal;
    }
    public void AutoDisconnect()
    {
        // Asks the connected object to disconnect through each joint interface it implements; if
        // it has both, both are called.
        if (Connected != null) 
        {
            IJointConnectee jc = Connected.GetComponent<IJointConnectee>();
            if (jc != null) 
            {
                jc.AutoDisconnect();
            }

            IJointConnector ijc = Connected.GetComponent<IJointConnector>();
            if (ijc != null) 
            {
                ijc.AutoDisconnect();
            }
        }
    }
}
