/*
 * A Unity base component for an AI creature that runs a state machine keyed by state type, drives
 * the animator's Speed parameter from rigidbody velocity, and asks the save system for an ID.
 * Awake gathers its own components and picks a random walk delay. Start reads the player's
 * components, lets a subclass fill the state table through InitializeStateMachine, and then
 * requests a save ID unless IgnoreSave is set. Each Update first smooths the animation speed, then
 * ticks the current state and switches to the type it returns, then refreshes the debug panel.
 * Subclasses supply the states and reactions by overriding the virtual methods.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using Random = System.Random;

public class AIBasic : MonoBehaviour, IInteractive, ISaveObject
{
    protected GameObject _playerObject;
    protected Player _player;

	protected Physiology _physiology;

	protected Rigidbody  _playerRigidBody;

    protected BaseState _currentState;
	public GoForTheWalkState GoForTheWalkState { get; protected set; }
	public DebugAnimalState DebugAnimalState  { get; protected set; }


	public GameObject         PlayerObject        { get { return _playerObject;     } }
	public Rigidbody          PlayerRigidBody     { get { return _playerRigidBody;  } }
	public System.Collections.Generic.Dictionary<System.Type, BaseState> AvaibleState { get{ return _avaibleStates; } }
	public System.Type CurrentStateType   { get { if (_currentState == null) return null; return _currentState.GetType(); } }

	[SerializeField] protected List<AudioClip> _ordinaryRandomAudio = new List<AudioClip>();
	[SerializeField] protected List<AudioClip> _loudRandomAudio = new List<AudioClip>();

	protected const float floorSound = 20f;
	protected const float ceilSound  = 60f;
	public    List<AudioClip> LoudRandomAudio { get { return _loudRandomAudio; } }

	protected float _timeLeftSound;

	public float TimeLeftResetWalking { get; set; }
	public const float TimerResetWalking = 40;

	protected float timeLeftPanic { get; set; }
	protected const float timerPanic = 15;

	public float TimeLeftForWalking { get; set; }

	protected float timeLeftRunningAway { get; set; }
	protected const float timerRunningAway = 20;

	public Vector3 PosToGo { get; set; } = Vector3.zero;

	[Header("Speed")]
	public float RunningSpeed = 8f;
	public float WalkingSpeed = 2f;
	public float DesiredSpeed { get; set; }
	public float ActualSpeed { get; set; }

	public Vector3 PosOfEnemy { get { return posOfEnemy; }	}
	protected Vector3 posOfEnemy { get; set; }

	[Header("Sex")]
	[SerializeField] protected Sex _sex;
	public      Sex  GetSex { get { return _sex;         } }

    public enum Sex
    {
        Male,
        Female
    }

    [SerializeField] protected bool _enableGraphRestriction = true;
    public bool GetEnableGraphRestriction { get { return _enableGraphRestriction; } }

    [SerializeField] protected bool m_bIsChild;
    public bool IsChild => m_bIsChild;

    protected CustomAIPath _customAIPath { get; set; }

	[SerializeField] protected  Animator _animator;
	private    int      _speedFloatAnimator = Animator.StringToHash("Speed");
	public     Animator Animator { get { return _animator; } }

	public GameObject Enemy { get; set; }

	protected AIHealth _health;
	public    AIHealth GetHealth { get { return _health; } }

	protected Seeker       seeker       { get; set; } 
	protected AudioSource _audioSource { get; set; }
	public Rigidbody Rigidbody { get; protected set; }

	[SerializeField] protected CustomPathNoAStar _customPath;
	public CustomPathNoAStar GetCustomPath { get { return _customPath; } }
	public CustomPathNoAStar SetCustomPath { set { _customPath = value; } }

	/// <summary>
	/// Holds one instance per state type. SwitchToNewState and UpdateStateMachine index this table
	/// directly, so any type a state returns must already be registered here, or the lookup throws
	/// KeyNotFoundException.
	/// </summary>
	protected Dictionary<System.Type, BaseState> _avaibleStates = new Dictionary<System.Type, BaseState>();
	protected TimeController _timeController { get; set; }
	protected System.Type _typeOfChild { get; set; }

	public int SaveID { get; set; }
	public virtual bool IgnoreSave { get; set; }
	public bool LoadedBySave { get; set; }

	protected bool _debugMode;

	public bool IsFromGroundEater()
	{
		return m_bFromGroundEater;
	}
	
	protected Vector3 _velocityFromLastFrame { get; set; }
	
	[SerializeField] private bool m_bFromGroundEater;

	[SerializeField] private bool m_bCanEnterHomeAreas;

	public virtual bool CanTeleport()
	{
		return true;
	}

	public bool CanEnterHomeAreas()
	{
		return m_bCanEnterHomeAreas;
	}
    #region unity functions

    protected virtual void Awake()
    {
		SetUpSelfComponents();
		InitRandomTimeLeftGoForTheWalk();
		// The debug flag is computed once here and is false when the debug component is missing or
		// inactive. Call OnDebugStateChanged to recompute it after the debug object is toggled.
		_debugMode = DebugAnimalState && DebugAnimalState.gameObject.activeSelf;
    }

    protected virtual void Start()
    {
        SetupComponentsFromOtherObjects();
        InitializeStateMachine();
        SendRequestID();
    }

    protected virtual void Update()
    {
        UpdateAnimator();
        UpdateStateMachine();
        UpdateDebug();
    }
    #endregion

    protected virtual void UpdateDebug()
    {
        if (_debugMode)
        {
            DebugAnimalState.UpdateAnimalState(_currentState);
            DebugAnimalState.UpdatePathInfo(_customAIPath.Path == null ? false : true);
            DebugAnimalState.UpdateVelocity(Convert.ToDecimal(Rigidbody.velocity.magnitude));
            // Acceleration is estimated from the velocity change since the previous call divided
            // by the fixed timestep. For example, a change of 0.1 with a fixedDeltaTime of 0.02
            // gives 5.
            float _acel = (Rigidbody.velocity - _velocityFromLastFrame).magnitude / Time.fixedDeltaTime;
            DebugAnimalState.UpdateAcceleration(Convert.ToDecimal(_acel));
            // Stored so the next call can take the difference. On the first call the comparison is
            // against Vector3.zero.
            _velocityFromLastFrame = Rigidbody.velocity;
            DebugAnimalState.UpdateDrag(Convert.ToDecimal(_customAIPath.Drag.magnitude));
        }
    }

    protected virtual bool UpdateHealth()
    {
		// HP at or below zero, or any health state other than Healthy, forces DeadState. The
		// method then returns false, which a caller can use to skip further work this frame.
		if (_health.HP <= 0 || _health.StateHealth != AIHealth.HealthState.Healthy)
		{
			System.Type nextState = typeof(DeadState);
			SwitchToNewState(nextState);
			return false;
		}
		return true;
    }

    protected virtual void UpdateStateMachine()
    {
		if (_currentState == null)
        {
			// When no state is active yet, the machine falls back to IdleState, which must be
			// present in the table.
			_currentState = _avaibleStates[typeof(IdleState)];
			_currentState.StartState();
        }

		// Tick reports the type of the next state. If it returns its own type, the state stays
		// current and is not restarted.
		System.Type nextState = _currentState.Tick();
		SwitchToNewState(nextState);
	}

	protected virtual void UpdateAnimator()
    {
		if (_customAIPath.CanMove)
		{
			// Speed is normalised by RunningSpeed and then clamped to 0..1. For example, a
			// velocity of 4 with a RunningSpeed of 8 gives 0.5.
			DesiredSpeed = Rigidbody.velocity.magnitude / RunningSpeed;
			DesiredSpeed = Mathf.Clamp(DesiredSpeed, 0f, 1f);
			// The blend rate falls from 2 per second at a standstill to 1 per second at full run.
			// At a DesiredSpeed of 0.5 the rate is 1.5.
			float acceleration = 2f * ((1f - ((DesiredSpeed/2))));
			// The 0.03 dead band leaves ActualSpeed unchanged when it is already close to the
			// target.
			if (Mathf.Abs(ActualSpeed - DesiredSpeed) > 0.03f)
			{
				ActualSpeed = Mathf.MoveTowards(ActualSpeed, DesiredSpeed, acceleration * Time.deltaTime);
			}
			_animator.SetFloat(_speedFloatAnimator, ActualSpeed);
		}
		else
		{
			// When the creature cannot move, the speed decays each frame by 5 × deltaTime of its
			// current value. For example, 0.6 at 60 fps loses 0.05. The clamp that follows keeps
			// the result within 0..1.
			ActualSpeed -= Time.deltaTime * 5 * ActualSpeed;
			ActualSpeed =  Mathf.Clamp(ActualSpeed, 0, 1);
			_animator.SetFloat(_speedFloatAnimator, ActualSpeed);
		}
	}

    #region public functions
    public void ChangeToIdle()
    {
       ChangeToIdle(false);
    }

    /// <summary>
    /// IdleState is used first and IdleHumanoidState second. If neither is registered, the call
    /// does nothing.
    /// </summary>
    public void ChangeToIdle(bool forceStart = false)
    {
        if (_avaibleStates.ContainsKey(typeof(IdleState)))
        {
            SwitchToNewState(typeof(IdleState), forceStart);
        }
        else if (_avaibleStates.ContainsKey(typeof(IdleHumanoidState)))
        {
            SwitchToNewState(typeof(IdleHumanoidState), forceStart);
        }
    }

    public void OnDebugStateChanged()
    {
        DebugAnimalState = transform.Find("DebugState").GetComponent<DebugAnimalState>();
        _debugMode = DebugAnimalState && DebugAnimalState.gameObject.activeSelf;
    }
    #endregion

    protected virtual void InitializeStateMachine()
    {
        return;
    }

    /// <summary>
    /// EndState and StartState run only when the type actually changes. With forceStart set,
    /// StartState runs again afterwards, so the state restarts even if it was already current.
    /// </summary>
    protected void SwitchToNewState(System.Type nextState, bool forceStart = false)
    {
		if (_currentState == null)
        {
			_currentState = _avaibleStates[nextState];
			_currentState.StartState();
        } 
		else if (_currentState.GetType() != nextState)
		{
			_currentState.EndState();
			_currentState = _avaibleStates[nextState];
			_currentState.StartState();
		}

		if (forceStart)
		{
			_currentState.StartState();
		}
	}

	/// <summary>
	/// The base class never reports a predator and suggests IdleState as the reaction. Subclasses
	/// override this to supply real detection.
	/// </summary>
	public virtual bool DetectPredator(out System.Type typeOfReaction)
    {
		typeOfReaction = typeof(IdleState);
		return false;
	}

	public virtual System.Type ReactToEnemy()
	{
		return typeof(IdleState);
	}

	private void InitRandomTimeLeftGoForTheWalk()
	{
		// The initial walk delay is drawn uniformly between 5 and 20.
		TimeLeftForWalking = UnityEngine.Random.Range(5f, 20f);
	}

	public virtual void SetUpSelfComponents()
	{
		if (_animator == null)
		{
			_animator = GetComponent<Animator>();
		}

		_customAIPath = GetComponent<CustomAIPath>();

		seeker = GetComponent<Seeker>();
		_health = GetComponent<AIHealth>();
		_audioSource = GetComponent<AudioSource>();
		Rigidbody = GetComponent<Rigidbody>();
		_typeOfChild = GetType();

		// Requires a child object named DebugState, because the result of Find is used without a
		// null check.
		DebugAnimalState = transform.Find("DebugState").GetComponent<DebugAnimalState>();
	}

	protected virtual void SetupComponentsFromOtherObjects()
	{
		// This depends on Player.Instance being set, which is why it runs from Start rather than
		// Awake.
		_playerObject    = Player.Instance.gameObject; 
		_player          = _playerObject.GetComponent<Player>();
		_physiology      = _playerObject.GetComponent<Physiology>();
		_playerRigidBody = _playerObject.GetComponent<Rigidbody>();
	}

	public virtual void GetInteractions(List<Interaction> list)
	{

	}

	public virtual string GetCategoryOfObjectDataBase() => null;

	public void SendRequestID()
	{
		if (IgnoreSave == false)
		{
			// SaveFileManager assigns the ID, presumably into SaveID.
			SaveFileManager.Instance.GiveSaveID(this);
		}
	}

	public virtual string GiveCustomName()
	{
		return null;

	}

	public virtual string GiveAdditionalInfoSave()
	{
		return null;

	}

	public virtual void PostLoad()
	{

	}

	public virtual string[] ReadAdditionaInfoFromSave(string info)
	{
		return null;
	}
}
