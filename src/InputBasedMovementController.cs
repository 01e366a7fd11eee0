/*
 * Drives a physics-based player body from keyboard or gamepad input. Update turns input into a
 * world-space target force. FixedUpdate checks the ground with a sphere cast and snaps the body
 * onto small steps or up to the swimming height. It then applies the target force, a horizontal
 * drag and a yaw taken from the camera through the Rigidbody. LateUpdate eases a crouch value that
 * lowers the camera follow point while sneak is held. Drive is withheld outside the puppet's
 * Puppet state, during the get-up delay, outside gameplay and while a window is open.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Events;

public class InputBasedMovementController : MonoBehaviour
{
	/// <summary>
	/// Only used to normalise the animator Speed parameter: a velocity of 3.5 gives 0.5, and
	/// anything at or above 7 gives 1.
	/// </summary>
	[SerializeField]
	private float _maxSpeed = 7f;
	[Header("MOVEMENT POWER WILL BE MULTIPLIED BY Settings.Instance.Game.kazio_movement_mul")]
	[SerializeField]
	private float _walkMovePower = 300f;

	[SerializeField]
	private float _runMovePower = 450f;

	[SerializeField]
	private float _sneakMovePower = 100f;

	/// <summary>
	/// Added together with the move force for the single physics step after a jump is requested,
	/// using the default force mode.
	/// </summary>
	[SerializeField]
	private float m_fJumpForce = 1000f;

	[Header("Max Y difference for Kazio to simply step on")]
	[SerializeField]
	private float m_fStepUpThreshold = 0.3f;

	/// <summary>
	/// A dot of 0.5 matches a surface tilted 60 degrees from horizontal, so only flatter surfaces
	/// can be stepped onto.
	/// </summary>
	[Header("Min. dot between surface normal and UP to step on")]
	[SerializeField]
	private float m_fNormalDotThreshold = 0.5f;

	[Header("Default cam height")]
	[SerializeField]
	private float m_fDefaultCamHeight = 1.55f;

	[Header("Sneaking cam height")]
	[SerializeField]
	private float m_fSneakingCamHeight = 1f;

	[SerializeField]
	private PhysicMaterial m_PhysMat_Enabled;

	[SerializeField]
	private PhysicMaterial m_PhysMat_Disabled;

	[SerializeField]
	private Transform m_tCameraFollow;

	/// <summary>
	/// Scales the negated horizontal velocity each step. With walk power 300 and a movement
	/// multiplier of 1, drive and drag balance near 2 units per second (150 × 2 = 300).
	/// </summary>
	[SerializeField]
	private float _moveDrag = 150f;

	[SerializeField]
	private float _agility = 3f;

	[SerializeField]
	private float _goingUpForceMultiplier = 2f;

	[SerializeField]
	private float _goingDownForceMultiplier = 0.5f;

	[SerializeField]
	private float _applyModifierForSeconds = 2f;

	[SerializeField]
	private float _giveBreakForSeconds = 2f;

	/// <summary>
	/// -1 sets every layer bit, so by default every layer counts as walkable.
	/// </summary>
	[SerializeField]
	private LayerMask _walkable = -1;

	private Vector3 _targetDirection = Vector3.zero;

	public Vector3 ForceApplied { get; private set; } = Vector3.zero;

	public float OldAgeMul { get; set; } = 1f;

	public float LiftHeavyMul { get; set; } = 1f;

	private Animator _animator;

	private Rigidbody _rigidbody;

	private Collider _collider;

	private bool _startHappened;

	/// <summary>
	/// Drive is cut when the dot of the move direction with the ground normal falls below this.
	/// Walking straight into a wall gives -1 and blocks; flat ground gives 0 and does not.
	/// </summary>
	private float m_fSlopeBlock = -0.7f;

	private bool _sprintButtonBeeingHeld;

	private bool _sneakButtonBeeingHeld;

	/// <summary>
	/// Ranges 0 to 1. It rises at 3 per second while sneaking and falls at 2 per second otherwise;
	/// IsCrouching reports true above 0.7.
	/// </summary>
	private float m_fCrouchFade;

	private bool m_bJumping;

	private bool _isOnlyRotation;

	private int _speedFloatAnimator = Animator.StringToHash("Speed");

	private float _drunkHorizontalModifier;

	[SerializeField]
	private float _minTimeSinceGetUpStartedToAllowInputMovement = 3f;

	private Vector3 m_vCamRot = Vector3.zero;

	private Vector3 m_vVel = Vector3.zero;

	private float _timeOfBeeingNotGrounded;

	private float _timeSinceGetUp;

	[SerializeField]
	private float _minDistanceToGroundToTriggerFall = 0.5f;

	[SerializeField]
	private float _minTimeInAirToTriggerFall = 1f;

	private bool _fallHappened;

	private Vector3 m_vPos = Vector3.zero;

	private BehaviourPuppet _puppetBehaviour;

	private PuppetMaster _puppetMaster;

	private SubmersionChecker m_SubmersionChecker;

	private Footsteps m_Footsteps;

	private SpeakAbility m_Speaking;

	private Inventory m_Inventory;

	private SettingsControls m_SC;

	private bool m_bTooSteep;

	private float m_fSpeedModifier = 1f;

	private bool _autoRun;

	/// <summary>
	/// Keyed by source object so each source counts once; RefreshSpeedModifier sums the values onto
	/// a base of 1.
	/// </summary>
	private Dictionary<GameObject, float> m_fSpeedModifiers = new Dictionary<GameObject, float>();

	/// <summary>
	/// The ground sphere cast starts 1 unit above the pivot, has radius 0.3 and travels 1 plus the
	/// 0.05 hover distance.
	/// </summary>
	private float m_fSCOffset = 1f;

	private float m_fSCDistance = 1f;

	private float m_fSCRadius = 0.3f;

	private float m_fSCHoverDistance = 0.05f;

	private bool _isSneakingBlocked;

	/// <summary>
	/// Rewritten by every CheckIsGrounded call and read by the step snap, the slope block in
	/// MoveAndRotate and IsStandingOn.
	/// </summary>
	private RaycastHit m_HitInfo;

	private Vector3 m_vPreSitPoint = Vector3.zero;

	private bool m_bSitting;

	private Transform m_tSitPoint;

	private bool m_bControllerActive;

	private ControllerSupport m_CS;

	public bool IsCrouching => m_fCrouchFade > 0.7f;

	public float DistanceToGround { get; private set; }

	/// <summary>
	/// Requires both the held button and a speed over 0.5, so standing still with sprint held
	/// reports false.
	/// </summary>
	public bool IsRunning
	{
		get
		{
			if (_sprintButtonBeeingHeld)
			{
				return _rigidbody.velocity.magnitude > 0.5f;
			}
			return false;
		}
	}

	public bool IsSneaking
	{
		get
		{
			if (_sneakButtonBeeingHeld)
			{
				return _rigidbody.velocity.magnitude > 0.5f;
			}
			return false;
		}
	}

	public bool IsGrounded { get; private set; }

	public LayerMask Walkable => _walkable;

	public System.Action OnFallStartEvent { get; private set; }

	public bool ForceStopMovement { get; set; }

	public bool BlockAutoRun { get; set; }

	public bool SetSneakingBlocked
	{
		set
		{
			_isSneakingBlocked = value;
		}
	}

	/// <summary>
	/// Only components on this object are fetched here; references owned by Player are taken in
	/// OnEnable once Start has run.
	/// </summary>
	private void Awake()
	{
		_startHappened = false;
		m_SubmersionChecker = base.GetComponent<SubmersionChecker>();
		m_Footsteps = base.GetComponent<Footsteps>();
		m_Speaking = base.GetComponent<SpeakAbility>();
	}

	/// <summary>
	/// On the first enable this runs before Start with _startHappened false and does nothing; Start
	/// then calls it. Later re-enables run it directly. Setting both timers to the threshold lets
	/// input move the body at once instead of waiting out the get-up delay.
	/// </summary>
	private void OnEnable()
	{
		if (_startHappened)
		{
			_puppetBehaviour = Player.Instance.PuppetBehaviour;
			_puppetMaster = Player.Instance.PuppetMaster;
			_puppetBehaviour.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
			_puppetBehaviour.onGetUpProne.unityEvent.AddListener(OnGetUp);
			_puppetBehaviour.onGetUpSupine.unityEvent.AddListener(OnGetUp);
			m_Inventory = GetComponent<Inventory>();
			IsGrounded = CheckIsGrounded();
			_timeOfBeeingNotGrounded = _minTimeSinceGetUpStartedToAllowInputMovement;
			_timeSinceGetUp = _minTimeSinceGetUpStartedToAllowInputMovement;
			_fallHappened = true;
			_animator = Player.Instance.Animator;
			_rigidbody = Player.Instance.Rigidbody;
			_collider = Player.Instance.Collider;
			StartCoroutine(ControllDrunkModifier());
		}
	}

	private void Start()
	{
		_startHappened = true;
		OnEnable();
		m_SC = SettingsControls.Instance;
		// Tripling the solver iterations happens once per component lifetime, since Start runs
		// only once.
		Debug.Log($"Solver iterations for player: {_rigidbody.solverIterations}");
		_rigidbody.solverIterations *= 3;
		Debug.Log($"Solver iterations for player: {_rigidbody.solverIterations}");
		ControllerSupport.Instance.OnActivatedEvent += OnControllerActivated;
		ControllerSupport.Instance.OnDeactivatedEvent += OnControllerDeactivated;
		// If a controller is already active, its event will not fire for this new subscriber, so
		// the handler is called by hand.
		if (ControllerSupport.Instance.IsActive())
		{
			OnControllerActivated();
		}
	}

	private void OnDestroy()
	{
		ControllerSupport.Instance.OnActivatedEvent -= OnControllerActivated;
		ControllerSupport.Instance.OnDeactivatedEvent -= OnControllerDeactivated;
	}

	/// <summary>
	/// Crouch and sneak are cleared before LateUpdate runs once, so the fade clamps to 0 and the
	/// camera follow point returns to the default 1.55 height at once.
	/// </summary>
	private void OnDisable()
	{
		Debug.Log("### IBMC disabled");
		StopAllCoroutines();
		_animator.SetFloat(_speedFloatAnimator, 0f);
		m_fCrouchFade = 0f;
		_sneakButtonBeeingHeld = false;
		LateUpdate();
		Stop();
	}

	private void Update()
	{
		// Input is read only while the puppet behaviour is in its Puppet state.
		if (_puppetBehaviour.state != BehaviourPuppet.State.Puppet)
		{
			return;
		}
		if (_isOnlyRotation)
		{
			// No input is read here, so _targetDirection keeps whatever value it last had.
			_rigidbody.isKinematic = true;
		}
		else
		{
			// The body stays kinematic, as Sit left it. Input is read only so that a strong enough
			// push can call CancelSit.
			if (m_bSitting)
			{
				if (m_bControllerActive)
				{
					UpdateMovementInput_Controller();
				}
				else
				{
					UpdateMovementInput();
				}
				return;
			}
			_rigidbody.isKinematic = false;
			if (m_bControllerActive)
			{
				UpdateMovementInput_Controller();
			}
			else
			{
				UpdateMovementInput();
			}
		}
	}

	private void FixedUpdate()
	{
		// Each of these three checks zeroes motion and skips the get-up timer, grounding and drive
		// for this step.
		if (ForceStopMovement)
		{
			Stop();
		}
		else if (GameManager.Instance && GameManager.Instance.CurrentGameState != GameState.Gameplay)
		{
			Stop();
		}
		else if (GUIManager.Instance && GUIManager.Instance.IsAnyWindowButEQOpened)
		{
			Stop();
		}
		else
		{
			_timeSinceGetUp += Time.fixedDeltaTime;
			if (m_SubmersionChecker.IsSwimming)
			{
				IsGrounded = true;
			}
			else
			{
				IsGrounded = CheckIsGrounded();
			}
			m_bTooSteep = false;
			if (m_SubmersionChecker.IsSwimming)
			{
				// Only raises the body to the swimming height and never pulls it down.
				if (base.transform.position.y < m_SubmersionChecker.SwimmingY)
				{
					m_vPos = base.transform.position;
					m_vPos.y = m_SubmersionChecker.SwimmingY;
					base.transform.position = m_vPos;
				}
				m_bTooSteep = false;
			}
			else if (IsGrounded)
			{
				_fallHappened = false;
				_timeOfBeeingNotGrounded = 0f;
				m_vPos = base.transform.position;
				// The target is the hit point plus 0.15 + 0.05. With a hit at y 2.0 the target is
				// 2.2: a pivot at 2.1 (step 0.1) snaps, a pivot at 2.3 (step -0.1) does not, and a
				// pivot at 1.8 (step 0.4) neither snaps nor counts as too steep.
				m_vPos.y = m_HitInfo.point.y + 0.5f * m_fSCRadius + m_fSCHoverDistance;
				float stepHeight = m_vPos.y - base.transform.position.y;
				if (stepHeight >= 0f && stepHeight <= m_fStepUpThreshold)
				{
					if (Vector3.Dot(m_HitInfo.normal, Vector3.up) > m_fNormalDotThreshold)
					{
						base.transform.position = m_vPos;
						// Vertical velocity is cleared after the snap so that rising or falling
						// speed does not carry over onto the step.
						m_vPos = _rigidbody.velocity;
						m_vPos.y = 0f;
						_rigidbody.velocity = m_vPos;
					}
					else
					{
						// The flag makes the end of MoveAndRotate clear vertical velocity after
						// forces are applied.
						m_bTooSteep = true;
					}
				}
			}
			else
			{
				_timeOfBeeingNotGrounded += Time.fixedDeltaTime;
				// A downward force of 10 × mass is added on top of gravity while airborne.
				_rigidbody.AddForce(_rigidbody.mass * 10f * Vector3.down);
			}
			// Reset before MoveAndRotate so that readers see zero on any step without drive.
			ForceApplied = Vector3.zero;
			UpdateAnimator();
			// A jump requested in Update is consumed only here, so it waits for a grounded step
			// after the get-up delay.
			if (IsGrounded && _puppetBehaviour.state == BehaviourPuppet.State.Puppet && !(_timeSinceGetUp < _minTimeSinceGetUpStartedToAllowInputMovement))
			{
				MoveAndRotate();
			}
		}
	}

	private void LateUpdate()
	{
		if (_sneakButtonBeeingHeld && m_SubmersionChecker.Submersion <= 0.3f)
		{
			// smoothDeltaTime is used, so the fade goes from 0 to 1 in about a third of a second
			// and back in half a second.
			m_fCrouchFade += Time.smoothDeltaTime * 3f;
			if (m_fCrouchFade > 1f)
			{
				m_fCrouchFade = 1f;
			}
		}
		else
		{
			m_fCrouchFade -= Time.smoothDeltaTime * 2f;
			if (m_fCrouchFade < 0f)
			{
				m_fCrouchFade = 0f;
			}
		}
		// A fade of 0.5 puts the follow point at 1.275, halfway between 1.55 and 1.
		m_tCameraFollow.localPosition = Vector3.up * Mathf.Lerp(m_fDefaultCamHeight, m_fSneakingCamHeight, m_fCrouchFade);
	}

	public void ChangeToOnlyRotation(bool b)
	{
		_isOnlyRotation = b;
	}

	private void UpdateMovementInput()
	{
		Vector2 zero = Vector2.zero;
		// Because of the else-if chains, left wins over right and forward wins over backwards when
		// both are held.
		if (m_SC.IsInputAction(SettingsControls.InputAction.StrafeLeft))
		{
			zero.x = -1f;
		}
		else if (m_SC.IsInputAction(SettingsControls.InputAction.StrafeRight))
		{
			zero.x = 1f;
		}
		if (m_SC.IsInputAction(SettingsControls.InputAction.MoveForward))
		{
			zero.y = 1f;
		}
		else if (m_SC.IsInputAction(SettingsControls.InputAction.MoveBackwards))
		{
			zero.y = -1f;
		}
		// A diagonal (1,1) becomes about (0.707,0.707), so at walk power each axis gets about 212
		// rather than 300.
		zero.Normalize();
		// Pressing any direction, or the autorun key again, cancels autorun. Otherwise the key
		// turns autorun on unless BlockAutoRun is set.
		if (_autoRun && (zero.magnitude != 0f || m_SC.IsInputActionDown(SettingsControls.InputAction.AutoRun)))
		{
			_autoRun = false;
		}
		else if (m_SC.IsInputActionDown(SettingsControls.InputAction.AutoRun) && !BlockAutoRun)
		{
			_autoRun = true;
		}
		if (_autoRun)
		{
			zero.y = 1f;
		}
		if (m_bSitting)
		{
			// Any single key, or autorun, gives magnitude 1, which is enough to stand up.
			if (zero.magnitude > 0.6f)
			{
				CancelSit();
			}
			zero = Vector2.zero;
			return;
		}
		_sprintButtonBeeingHeld = m_SC.IsInputAction(SettingsControls.InputAction.Sprint);
		_sneakButtonBeeingHeld = m_SC.IsInputAction(SettingsControls.InputAction.Sneak) && !_isSneakingBlocked;
		// A jump needs no pending jump, ground contact and no space action set in the interaction
		// UI. When overburdened, a sigh plays instead of the jump.
		if (!m_bJumping && IsGrounded && m_SC.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional) && !GUIInteractions.Instance.IsSpaceActionSet())
		{
			if (m_Inventory.IsOverBurden())
			{
				m_Speaking.Sigh();
			}
			else
			{
				m_bJumping = true;
				if (Utils.Chance(30))
				{
					m_Speaking.Strain();
				}
			}
		}
		// Sneak takes priority and clears the sprint flag, so IsRunning stays false while
		// sneaking.
		if (_sneakButtonBeeingHeld)
		{
			zero *= _sneakMovePower;
			_sprintButtonBeeingHeld = false;
		}
		else if (_sprintButtonBeeingHeld || _autoRun)
		{
			// Run power applies only when no heavy-lift penalty is active and physiology allows
			// running; otherwise sprint falls back to walk power.
			if (LiftHeavyMul >= 1f && Player.Instance.Physiology.CanRun())
			{
				zero *= _runMovePower;
			}
			else
			{
				zero *= _walkMovePower;
			}
		}
		else
		{
			zero *= _walkMovePower;
		}
		zero *= Settings.Instance.Game.kazio_movement_mul;
		// TransformVector converts local to world axes and also applies the transform's scale.
		_targetDirection = base.transform.TransformVector(new Vector3(zero.x, 0f, zero.y));
	}

	private void UpdateAnimator()
	{
		if (_targetDirection.sqrMagnitude > 0f)
		{
			_animator.SetFloat(_speedFloatAnimator, Mathf.InverseLerp(0f, _maxSpeed, _rigidbody.velocity.magnitude));
		}
		else
		{
			_animator.SetFloat(_speedFloatAnimator, 0f);
		}
	}

	/// <summary>
	/// Every multiplier is combined into one product, so any zero factor (slope, border) removes
	/// all drive for this step.
	/// </summary>
	private void MoveAndRotate()
	{
		float slopeBlockMul = 1f;
		float inventorySpeedMul = 1f;
		if (m_Inventory)
		{
			inventorySpeedMul = m_Inventory.GetMovementSpeedMul();
		}
		// A submersion of 0.2 clamps to 0.5 and gives 0.625. Submersion of 0.4 or more gives the
		// minimum of 0.25.
		float waterSpeedMul = Mathf.Lerp(1f, 0.25f, Mathf.Clamp01(m_SubmersionChecker.Submersion * 2.5f));
		float borderMul = 1f;
		if (_targetDirection != Vector3.zero)
		{
			// The slope block is skipped while swimming, since the ground hit is not refreshed
			// then.
			if (!m_SubmersionChecker.IsSwimming && Vector3.Dot(_targetDirection.normalized, m_HitInfo.normal) < m_fSlopeBlock)
			{
				slopeBlockMul = 0f;
			}
			// At the border, only directions with a positive dot against the border direction keep
			// their drive.
			if (Player.Instance.IsAtBorder() && Vector3.Dot(_targetDirection.normalized, Player.Instance.GetBorderDir()) < 0f)
			{
				borderMul = 0f;
			}
		}
		ForceApplied = _targetDirection * (slopeBlockMul * inventorySpeedMul * m_fSpeedModifier * waterSpeedMul * OldAgeMul * LiftHeavyMul * borderMul * CustomModeManager.Instance.GetMovementSpeedMulti);
		if (m_bJumping)
		{
			ForceApplied += Vector3.up * m_fJumpForce;
			m_bJumping = false;
			IsGrounded = false;
		}
		_rigidbody.AddForce(ForceApplied);
		m_vVel = _rigidbody.velocity;
		m_vVel.y = 0f;
		// Drag acts only on horizontal velocity, so jumps and falls are not slowed by it.
		_rigidbody.AddForce((0f - _moveDrag) * m_vVel);
		// m_vCamRot keeps x and z at zero, so only the camera's yaw is copied onto the body.
		m_vCamRot.y = CameraController.Instance.transform.eulerAngles.y;
		Quaternion rot = Quaternion.Euler(m_vCamRot);
		_rigidbody.MoveRotation(rot);
		if (m_bTooSteep)
		{
			m_vPos = _rigidbody.velocity;
			m_vPos.y = 0f;
			_rigidbody.velocity = m_vPos;
		}
	}

	public void Stop()
	{
		_targetDirection = Vector3.zero;
		ForceApplied = Vector3.zero;
		// The rigidbody is handed to Utils.ZeroRigidbody. UpdateAnimator then sets Speed to 0,
		// because the target is now zero.
		Utils.ZeroRigidbody(_rigidbody);
		UpdateAnimator();
	}

	private IEnumerator ControllDrunkModifier()
	{
		_drunkHorizontalModifier = 0f;
		while (true)
		{
			if (!Player.Instance || !Player.Instance.IsDrunk)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}
			yield return new WaitForSeconds(_giveBreakForSeconds);
			_drunkHorizontalModifier = ((Random.value > 0.5) ? 1 : (-1)) * Random.value;
			yield return new WaitForSeconds(_applyModifierForSeconds);
			_drunkHorizontalModifier = 0f;
		}
	}

	private void FallingStarted()
	{
	}

	private float GetForceSlopeMultiplier()
	{
		float sprintFactor = 1f;
		if (_sprintButtonBeeingHeld)
		{
			sprintFactor = -2f;
		}
		Vector3 origin = base.transform.position + 2f * Vector3.up + _targetDirection.normalized * 0.1f;
		Vector3 groundNormal = Vector3.up;
		if (Physics.Raycast(origin, Vector3.down, out var hitInfo, 2.5f, _walkable))
		{
			groundNormal = hitInfo.normal;
		}
		float slopeDot = Vector3.Dot(groundNormal, _targetDirection.normalized);
		if (slopeDot < 0f)
		{
			return 1f + Mathf.Abs(slopeDot) * _goingUpForceMultiplier * sprintFactor;
		}
		if (slopeDot > 0f)
		{
			return _goingDownForceMultiplier - Mathf.Abs(slopeDot) * _goingDownForceMultiplier * sprintFactor;
		}
		return 1f;
	}

	private bool CheckIsGrounded()
	{
		// Hits are reported when ground lies within the cast range below the start point 1 unit
		// above the pivot. Trigger colliders are ignored.
		return Physics.SphereCast(base.transform.position + Vector3.up * m_fSCOffset, m_fSCRadius, Vector3.down, out m_HitInfo, m_fSCDistance + m_fSCHoverDistance, _walkable, QueryTriggerInteraction.Ignore);
	}

	private float CheckDistanceToGround()
	{
		if (Physics.Raycast(base.transform.position + Vector3.up * 0.1f, Vector3.down, out var hitInfo, float.PositiveInfinity, _walkable))
		{
			return Vector3.Distance(base.transform.position, hitInfo.point) - 0.1f;
		}
		return float.PositiveInfinity;
	}

	public void AddSpeedModifier(GameObject go, float fValue)
	{
		// A repeated source keeps its first value; a null key makes the dictionary throw
		// ArgumentNullException.
		if (!m_fSpeedModifiers.ContainsKey(go))
		{
			m_fSpeedModifiers.Add(go, fValue);
		}
		RefreshSpeedModifier();
	}

	public void RemoveSpeedModifier(GameObject go)
	{
		m_fSpeedModifiers.Remove(go);
		RefreshSpeedModifier();
	}

	private void RefreshSpeedModifier()
	{
		// Values are summed onto 1 with no clamp: sources of -0.3 and +0.1 give 0.8.
		m_fSpeedModifier = 1f;
		foreach (KeyValuePair<GameObject, float> fSpeedModifier in m_fSpeedModifiers)
		{
			m_fSpeedModifier += fSpeedModifier.Value;
		}
		Debug.Log("Current movement speed mod: " + m_fSpeedModifier);
	}

	public float SpeedModifier => m_fSpeedModifier;

	public bool IsStandingOn(Collider c)
	{
		return m_HitInfo.collider == c;
	}

	public void FakeTrip()
	{
		// LateUpdate eases this back toward 0 at 2 per second unless sneak is held, so the camera
		// dips briefly.
		m_fCrouchFade = 0.3f;
	}

	/// <summary>
	/// The pre-sit position is stored for CancelSit. Sneaking is blocked and autorun stopped while
	/// seated, and the camera loads a sitting profile from Resources.
	/// </summary>
	public void Sit(Transform tSitPoint)
	{
		m_bSitting = true;
		m_tSitPoint = tSitPoint;
		m_vPreSitPoint = base.transform.position;
		base.transform.position = m_tSitPoint.position;
		base.transform.forward = m_tSitPoint.forward;
		_rigidbody.isKinematic = true;
		CameraController.Instance.Set(base.transform);
		CameraProfile profile = Resources.Load<CameraProfile>("CameraProfiles/SittingFPP");
		CameraController.Instance.OverrideProfile(profile);
		_isSneakingBlocked = true;
		_autoRun = false;
	}

	/// <summary>
	/// Must follow Sit, because m_tSitPoint is dereferenced here. A FurnitureSeat on the sit point
	/// or its parents is released.
	/// </summary>
	public void CancelSit()
	{
		base.transform.position = m_vPreSitPoint;
		m_bSitting = false;
		FurnitureSeat seat = m_tSitPoint.GetComponentInParent<FurnitureSeat>();
		if (seat != null)
		{
			seat.Release();
		}
		m_tSitPoint = null;
		_rigidbody.isKinematic = false;
		_isSneakingBlocked = false;
		CameraController.Instance.ResetToDefault();
	}

	public Transform SitPoint => m_tSitPoint;

	private void OnLoseBalance()
	{
	}

	private void OnGetUp()
	{
		_rigidbody.velocity = Vector3.zero;
		// Restarting the timer makes FixedUpdate withhold drive for
		// _minTimeSinceGetUpStartedToAllowInputMovement seconds, 3 by default.
		_timeSinceGetUp = 0f;
	}

	private void OnControllerActivated()
	{
		m_bControllerActive = true;
		// The cached instance is what UpdateMovementInput_Controller reads its stick axes from.
		m_CS = ControllerSupport.Instance;
	}

	private void OnControllerDeactivated()
	{
		m_bControllerActive = false;
	}

	private void UpdateMovementInput_Controller()
	{
		Vector2 zero = Vector2.zero;
		zero.x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
		zero.y = 0f - m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
		// The stick is normalised only above length 1, so partial tilt gives proportional force:
		// half forward gives y 0.5, which is 150 at walk power. The vertical axis is negated; the
		// remaining rules match the keyboard path.
		if (zero.magnitude > 1f)
		{
			zero.Normalize();
		}
		if (_autoRun && (zero.magnitude != 0f || m_SC.IsInputActionDown(SettingsControls.InputAction.AutoRun)))
		{
			_autoRun = false;
		}
		else if (m_SC.IsInputActionDown(SettingsControls.InputAction.AutoRun) && !BlockAutoRun)
		{
			_autoRun = true;
		}
		if (_autoRun)
		{
			zero.y = 1f;
		}
		if (m_bSitting)
		{
			if (zero.magnitude > 0.6f)
			{
				CancelSit();
			}
			zero = Vector2.zero;
			return;
		}
		_sprintButtonBeeingHeld = m_SC.IsInputAction(SettingsControls.InputAction.Sprint);
		_sneakButtonBeeingHeld = m_SC.IsInputAction(SettingsControls.InputAction.Sneak) && !_isSneakingBlocked;
		if (!m_bJumping && IsGrounded && m_SC.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional) && !GUIInteractions.Instance.IsSpaceActionSet())
		{
			if (m_Inventory.IsOverBurden())
			{
				m_Speaking.Sigh();
			}
			else
			{
				m_bJumping = true;
				if (Utils.Chance(30))
				{
					m_Speaking.Strain();
				}
			}
		}
		if (_sneakButtonBeeingHeld)
		{
			zero *= _sneakMovePower;
			_sprintButtonBeeingHeld = false;
		}
		else if (_sprintButtonBeeingHeld || _autoRun)
		{
			if (LiftHeavyMul >= 1f && Player.Instance.Physiology.CanRun())
			{
				zero *= _runMovePower;
			}
			else
			{
				zero *= _walkMovePower;
			}
		}
		else
		{
			zero *= _walkMovePower;
		}
		zero *= Settings.Instance.Game.kazio_movement_mul;
		_targetDirection = base.transform.TransformVector(new Vector3(zero.x, 0f, zero.y));
	}
}
