/*
 * Runs a towed implement, pulled by a tractor or a horse, that turns diggable terrain texture into
 * dirt and tells the crop system as it moves forward. Connecting goes through TryToConnect. It
 * finds the closest puller, checks its heading and adds a SpringJoint to the puller's object, with
 * this rigidbody as the connected body. SetActive then turns on the per-frame work. Update
 * measures forward travel and calls CultivateNow once per interval while lowered, steps the
 * lowering progress that RefreshLoweringParams maps onto the joint anchor and connection distance,
 * and rebuilds a per-frame command list that OnExternalCommand reads back by index. The save
 * methods store the pose plus the puller's save ID, and PostLoad uses that ID to reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Cultivator : Vehicle, IInteractive, IJointConnectee, ISaveObject
{
	#region variables

	/// <summary>
	/// Direction in which Update moves m_fLoweringProgress. Idle is only set when the progress
	/// reaches 1 after lowering or 0 after raising, so an idle implement is fully raised or fully
	/// lowered.
	/// </summary>
	public enum Phase
	{
		Idle = 0,
		Lowering,
		Raising
	}

	[Header("General")]
	[SerializeField] private Animator m_Animator;
	[SerializeField] private WheelCollider[] m_WheelColliders;
	[SerializeField] private Transform[] m_Wheels;

	[SerializeField] private Transform m_tCenterOfMass;
	[SerializeField] private Transform m_tCenterOfMassWorking;
	[SerializeField] private Transform m_tConnectionCheckPoint;
	[SerializeField] private Transform m_tCultivatingCenter;
	[SerializeField] private Transform m_tUserTransform;
	[SerializeField] private float m_fMovementSpeedMul = 0.5f;

	/// <summary>
	/// RefreshLoweringParams blends each pair from the raised value at progress 0 to the lowered
	/// value at progress 1. For example, halfway the connection distance is 0.8 + 0.5 * (1.16 -
	/// 0.8) = 0.98.
	/// </summary>
	[SerializeField] public float m_fLoweredConnectionDistance = 1.16f;
	[SerializeField] public float m_fRaisedConnectionDistance = 0.8f;
	[SerializeField] public float m_fLoweredJointAnchorZ = 1.11f;
	[SerializeField] public float m_fRaisedJointAnchorZ = 0.7f;

	[SerializeField] public float m_fMinHorseDistance = 1.2f;
	[SerializeField] public float m_fMaxHorseDistance = 3f;

	[SerializeField] public float m_fLeaveDistance = 0.6f;

	[Header("Cultivating")]
	[SerializeField] private float m_fCultivatingDistanceInterval = 0.5f;
	/// <summary>
	/// Strip width sampled by CultivateNow; divided by CropCell.ms_fSize it gives the number of
	/// sample points.
	/// </summary>
	[SerializeField] private float m_fCultivatingWidth = 3f;
	[SerializeField] private float m_fDragForceWhenCultivating = 1000f;
	/// <summary>
	/// Decides whether the connect and detach interactions look for a horse or a tractor.
	/// </summary>
	[SerializeField] private bool m_bHorsePulled;
	/// <summary>
	/// When set, SetCultivating always forces cultivating on and Update publishes no On/Off
	/// command.
	/// </summary>
	[SerializeField] private bool m_bAlwaysOn;
	/// <summary>
	/// Splat layer indices that count as diggable. The strongest layer at a sample must be in this
	/// list before the point is painted or reported as plowed.
	/// </summary>
	[SerializeField] private int[] m_iDiggableTerrainSplatIDs;
	[SerializeField] private int m_iDirtTextureID;
	[SerializeField] private ParticleSystem m_PS;
	[SerializeField] private Collider m_MainCollider;
	[SerializeField] private float m_fRakeContactOffset = 0.1f;
	[SerializeField] private Transform[] m_Rakes;
	/// <summary>
	/// Upper bound on the length of the trailing offset that KeepRakesAboveGround adds to every
	/// rake.
	/// </summary>
	[SerializeField] private float m_fMaxRakeFlatMovement = 0.4f;

	[SerializeField] private float m_fRakeDistanceCorrection = 0.2f;

	//movement
	private Vector3 m_vMovementOffset = Vector3.zero;
	/// <summary>
	/// Body position at the last cultivation pass; the forward distance in Update is measured from
	/// here.
	/// </summary>
	private Vector3 m_vPrevPos = Vector3.zero;
	/// <summary>
	/// Sum of the negated frame-to-frame movement of the cultivating center, with Y dropped and the
	/// length clamped. It is reset only by SetActive(true).
	/// </summary>
	private Vector3 m_vIncrementalDistanceFlat = Vector3.zero;
	/// <summary>
	/// Cultivating-center position from the previous frame, used to update
	/// m_vIncrementalDistanceFlat.
	/// </summary>
	private Vector3 m_vPrevPos2 = Vector3.zero;
	/// <summary>
	/// Hashed once so the animator bool can be set without a string lookup.
	/// </summary>
	private int _cultivatingBoolAnimator = Animator.StringToHash("Cultivating");

	[Header("Audio")]
	[SerializeField] private AudioSource m_AudioSourceLoop;
	[SerializeField] private AudioSource m_AudioSourceGeneral;
	[SerializeField] private AudioClip m_acConnectClip;
	[SerializeField] private AudioClip m_acRaiseLowerClip;
	[SerializeField] private AudioClip[] m_acChainRattleClips;

	[Header("Stripes")]
	[SerializeField] private Transform m_Rotor;
	[SerializeField] private Transform m_StripeLeft;
	[SerializeField] private Transform m_StripeRight;
	[SerializeField] private AnimationCurve m_StripeHangeCurve;
	[SerializeField] private AnimationCurve m_StripeBendCurve;

	//shared
	private bool m_bActive = false;
	private bool m_bStop = false;
	private Rigidbody m_RB;
	/// <summary>
	/// The joint lives on the puller's GameObject, not on this one. Whether it exists is what
	/// IsConnected reports.
	/// </summary>
	private SpringJoint m_SJoint;

	//Tractor
	private Tractor m_Tractor;
	private Vector3 m_vToHorse = Vector3.zero;

	//Horse
	private AIHorseV2_0 m_HorseAI;
	private MalbersAnimations.Controller.MAnimal m_MAnimal;
	private AnimalCustomPathRootmotion m_CustomPath;
	private GameObject m_ManualPuller;
	private Vector3 m_vVel = Vector3.zero;

	private bool m_bFallenOver = false;

	//Cultivating
	private bool m_bCultivatingNow = false;
	private VehicleConnectionLimitter m_VCL;
	private float m_fMovementSpeed = 0f;
	private Phase m_iLoweringPhase = Phase.Idle;
	/// <summary>
	/// Goes from 0 (raised) to 1 (lowered) at 1/1.5 per second, so a full move takes 1.5 seconds.
	/// </summary>
	private float m_fLoweringProgress = 0f;
	private ParticleSystem.EmissionModule m_emPS;
	/// <summary>
	/// Seconds of dust emission left. CultivateNow sets it back to 1 whenever it paints a point.
	/// </summary>
	private float m_fFXIntensity = 0f;
	private Vector3 m_vConnectorSpeed = Vector3.zero;

	//connection
	private VehicleChainConnection[] m_VCCs;

	//internal
	private float m_fToHorse = 0f;
	private float m_fHorseAngle = 0f;
	private int m_iHorseDir = 0;
	private float m_fHorseAngularDot = 0;
	/// <summary>
	/// Rest pose of each rake, recorded in Awake only when there is no Animator.
	/// </summary>
	private Vector3[] m_vLocalRakesStartPos;
	private Vector3[] m_vLocalRakeStartEulers;
	private float m_fVel = 0f;
	private float m_fRattleTimer = 0f;

	//joint
	private Vector3 m_vJointAnchorTemp = Vector3.zero;

	//AI commands
	private List<string> m_sCommands = new List<string>();

	private RaycastHit m_HitTemp;
	public float m_fTest1;
	#endregion

	protected override void Awake()
	{
		base.Awake();

		// Starts with the normal center of mass; SetCultivating later switches between this and
		// the working one.
		m_RB = GetComponent<Rigidbody>();
		m_RB.centerOfMass = m_tCenterOfMass.localPosition;

		m_VCL = GetComponent<VehicleConnectionLimitter>();
		// The connection limiter stays off until a puller is attached.
		m_VCL.Disable();

		// EmissionModule is a handle into m_PS, so changing enabled on this stored copy changes
		// the particle system itself.
		m_emPS = m_PS.emission;
		m_emPS.enabled = false;

		m_VCCs = GetComponentsInChildren<VehicleChainConnection>();

		// Begins in the raised state. With m_bAlwaysOn the call forces cultivating on and lowering
		// starts instead.
		SetCultivating(false);

		ShowStripes(false);

		// Without an Animator the rakes are placed by code every frame, so their rest pose is
		// saved here for KeepRakesAboveGround to restore before each raycast.
		if (!m_Animator)
		{
			m_vLocalRakesStartPos = new Vector3[m_Rakes.Length];
			m_vLocalRakeStartEulers = new Vector3[m_Rakes.Length];
			for (int i = 0; i < m_Rakes.Length; i++)
			{
				m_vLocalRakesStartPos[i] = m_Rakes[i].localPosition;
				m_vLocalRakeStartEulers[i] = m_Rakes[i].localEulerAngles;
			}
		}
	}

	private void Start()
	{
		// Asks the save manager for a save ID.
		SendRequestID();
	}

	private void Update()
	{
		if (m_bActive)
		{
			// The list is rebuilt on every active frame, so the index read by OnExternalCommand
			// refers to this frame's entries. While inactive, the last list is kept.
			m_sCommands.Clear();
			//cultivate!
			if (m_bCultivatingNow && m_fLoweringProgress > 0.75f)
			{
				// Cultivation only happens once lowering is past 0.75. Backward motion zeroes the
				// speed and leaves m_vPrevPos alone. With the default interval of 0.5, a forward
				// move of 0.6 triggers a pass and resets the origin; a move of 0.4 does not.
				m_vMovementOffset = transform.position - m_vPrevPos;
				if (Vector3.Dot(m_vMovementOffset.normalized, transform.forward) > 0f)
				{
					if (m_vMovementOffset.magnitude >= m_fCultivatingDistanceInterval)
					{
						m_vPrevPos = transform.position;
						CultivateNow();
					}
					m_fMovementSpeed = GetVelocity().magnitude * m_fMovementSpeedMul;
				}
				else
				{
					m_fMovementSpeed = 0f;
				}

				// Loop volume reaches its 0.5 cap at movement speed 3; for example, speed 1.5
				// gives 0.25.
				m_AudioSourceLoop.volume = 0.5f * Mathf.Clamp01(m_fMovementSpeed / 3f);

				// Offers whichever command switches to the opposite of the current cultivating
				// state.
				if (!m_bAlwaysOn)
				{
					m_sCommands.Add("CultivatingOff");
				}
			}
			else
			{
				if (!m_bAlwaysOn)
				{
					m_sCommands.Add("CultivatingOn");
				}
			}

			// Horse angles, distance and strap visuals are only updated while a horse is attached.
			if (m_HorseAI)
			{
				UpdateElements();
			}

			UpdateAudio();

			// Dust stops emitting about one second after the last painted point.
			if (m_fFXIntensity > 0f)
			{
				m_fFXIntensity -= Time.deltaTime;
				if (m_fFXIntensity <= 0f)
				{
					m_emPS.enabled = false;
				}
			}
		}

		//get the 'speed' of the rake
		m_vIncrementalDistanceFlat -= m_tCultivatingCenter.position - m_vPrevPos2;
		m_vPrevPos2 = m_tCultivatingCenter.position;
		m_vIncrementalDistanceFlat.y = 0f;
		// Runs even when inactive. Subtracting the center's movement makes the rakes trail behind
		// it; moving 0.1 forward per frame with the 0.4 default reaches the cap after four frames.
		if (m_vIncrementalDistanceFlat.magnitude > m_fMaxRakeFlatMovement)
		{
			m_vIncrementalDistanceFlat = m_vIncrementalDistanceFlat.normalized * m_fMaxRakeFlatMovement;
		}

		CheckIfFallenOver();

		//lowering/raising
		if (m_iLoweringPhase == Phase.Lowering)
		{
			// At 60 frames per second each frame adds about 0.011, so lowering completes in 1.5
			// seconds.
			m_fLoweringProgress += Time.deltaTime / 1.5f;
			if (m_fLoweringProgress >= 1f)
			{
				m_iLoweringPhase = Phase.Idle;
				m_fLoweringProgress = 1f;
			}
			RefreshLoweringParams();
		}
		else if (m_iLoweringPhase == Phase.Raising)
		{
			m_fLoweringProgress -= Time.deltaTime / 1.5f;
			// The main collider, which SetCultivating(true) turned off, comes back on only once
			// the implement is fully raised.
			if (m_fLoweringProgress < 0f)
			{
				m_iLoweringPhase = Phase.Idle;
				m_fLoweringProgress = 0f;
				if (m_MainCollider)
				{
					m_MainCollider.enabled = true;
				}
			}
			RefreshLoweringParams();
		}
	}

	private void LateUpdate()
	{
		if (m_bActive)
		{
			// Converts the smoothed frame time into a factor that turns radians per second into
			// degrees for this frame.
			float fSmoothDeltaTimeDeg = Time.smoothDeltaTime * Mathf.Rad2Deg;
			for (int i = 0; i < m_WheelColliders.Length; i++)
			{
				// Velocity is sampled at the wheel's contact point, one radius below its center
				// along the body's up axis. The forward part of that velocity divided by the
				// radius is the spin rate; 2 m/s on a 0.5 m wheel gives 4 rad/s.
				m_vVel = m_RB.GetPointVelocity(m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
				m_fVel = Vector3.Dot(m_vVel, transform.forward);
				m_Wheels[i].Rotate(Vector3.back * (m_fVel * fSmoothDeltaTimeDeg / m_WheelColliders[i].radius));
			}
		}

		if (m_bActive)
		{
			// Rakes are pinned to the ground only when lowering is past 0.5.
			if (m_fLoweringProgress > 0.5f)
			{
				KeepRakesAboveGround();
			}

			for (int i = 0; i < m_VCCs.Length; i++)
			{
				m_VCCs[i].Refresh();
			}
		}
	}

	private void FixedUpdate()
	{
		//add extra force when cultivating
		if (m_bActive && m_bCultivatingNow && m_Tractor)
		{
			// The drag force opposes the horizontal velocity of the tractor's rear connector. At 2
			// m/s with the default factor of 1000 it pushes back with 2000. No such force is
			// applied when a horse pulls.
			m_vConnectorSpeed = m_Tractor.GetRB.GetPointVelocity(m_Tractor.RearConnector.position);
			m_vConnectorSpeed.y = 0f;
			m_Tractor.GetRB.AddForce(-m_fDragForceWhenCultivating * m_vConnectorSpeed);
		}
	}

	private void OnDrawGizmosSelected()
	{
		if (m_tCultivatingCenter != null)
		{
			// Shows the cultivating width as a line across the cultivating center.
			Gizmos.DrawLine(
		m_tCultivatingCenter.position - transform.right * m_fCultivatingWidth * 0.5f,
		m_tCultivatingCenter.position + transform.right * m_fCultivatingWidth * 0.5f);
		}
	}

	/// <summary>
	/// Offered as the interaction when the implement has fallen over. It turns the body upright,
	/// facing world forward, and keeps its position.
	/// </summary>
	private void Reset()
	{
		m_bFallenOver = false;
		transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
	}

	private void CheckIfFallenOver()
	{
		// Counts as fallen over when the up axis tilts more than about 78 degrees from vertical,
		// since the cosine of 78 degrees is about 0.2.
		m_bFallenOver = transform.up.y <= 0.2f;
	}

	private void TryToConnect()
	{
		Tractor tractor = null;
		AIHorseV2_0 horse = null;

		// m_bHorsePulled alone decides which kind of puller is searched for; either failure speaks
		// the same line.
		if (m_bHorsePulled)
		{
			if (TryToConnectHorse(ref horse))
			{
				SetupHorse(horse);
			}
			else
			{
				Debug.Log("There is no pulling entity");

				Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
			}
		}
		else
		{
			if (TryToConnectTractor(ref tractor))
			{
				SetupTractor(tractor);
			}
			else
			{
				Debug.Log("There is no pulling entity");

				Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
			}
		}
	}

	private bool TryToConnectTractor(ref Tractor tractor)
	{
		// A found tractor is accepted only if it has no connectee yet.
		tractor = Tractor.DetectClosestTractorForConnection(m_tConnectionCheckPoint.position, transform, m_Tractor, 2f, 30f);
		return tractor != null && tractor.Connectee == null;
	}

	private bool TryToConnectHorse(ref AIHorseV2_0 horse)
	{
		horse = AIHorseV2_0.DetectClosestHorseForConnection(m_tConnectionCheckPoint.position, transform, m_HorseAI, 2f, 30f);
		return horse != null && horse.Connectee == null;
	}

	private void SetupTractor(Tractor tractor)
	{
		// The heading check can still refuse here after TryToConnect has picked the tractor, and
		// then nothing gets connected.
		if (!ValidateTractor(tractor))
			return;

		m_Tractor = tractor;
		m_Tractor.OnConnectedWith(this.gameObject);

		// Joint is added to the tractor and anchored at its rear connector. It holds this body's
		// point (0, 0.82, 0.7) within 0.1 of that anchor. RefreshLoweringParams later rewrites
		// only the Z of connectedAnchor.
		m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
		m_SJoint.autoConfigureConnectedAnchor = false;
		m_SJoint.anchor = tractor.RearConnector.localPosition;
		m_SJoint.connectedBody = m_RB;
		m_SJoint.connectedAnchor = new Vector3(0, 0.82f, 0.7f);
		m_SJoint.enablePreprocessing = false;
		m_SJoint.spring = 30000f;
		m_SJoint.damper = 1000f;
		m_SJoint.minDistance = 0f;
		m_SJoint.maxDistance = 0.1f;

		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
		m_AudioSourceLoop.volume = 0f;

		// SetActive resets the movement origins, so the first pass is measured from where the
		// connection was made.
		SetActive(true);

		m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);
		m_VCL.OverrideFade(1f);
	}

	private void SetupHorse(AIHorseV2_0 ai)
	{
		if (!ValidateHorse(ai))
			return;

		m_HorseAI = ai;
		m_HorseAI.OnConnectedWith(this.gameObject);
		// The horse is taken off leading before the joint is added to it.
		m_HorseAI.StopLeadingAnimal();
		m_CustomPath = ai.GetComponent<AnimalCustomPathRootmotion>();
		m_MAnimal = ai.GetComponent<MalbersAnimations.Controller.MAnimal>();

		// Same joint setup as for a tractor, but with fixed anchors and a softer spring of 10000.
		m_SJoint = m_HorseAI.gameObject.AddComponent<SpringJoint>();
		m_SJoint.autoConfigureConnectedAnchor = false;
		m_SJoint.anchor = new Vector3(0, 0.55f, -0.3f);
		m_SJoint.connectedBody = m_RB;
		m_SJoint.connectedAnchor = new Vector3(0, 0.26f, 1.5f);
		m_SJoint.enablePreprocessing = false;
		m_SJoint.spring = 10000f;
		m_SJoint.damper = 1000f;
		m_SJoint.minDistance = 0f;
		m_SJoint.maxDistance = 0.1f;

		// The horse's own AI stays off while it is attached; DisconnectHorse turns it back on.
		if (m_HorseAI != null)
		{
			m_HorseAI.enabled = false;
		}

		if (m_CustomPath != null)
		{
			m_CustomPath.CanMove = true;
			m_CustomPath.enabled = false;
			m_CustomPath.SetSpeedSetID(1);

		}

		m_AudioSourceLoop.volume = 0f;

		// SetupStripes must run before UpdateStripes, because it finds the collar and strap
		// transforms that UpdateStripes reads, and both need m_HorseAI set.
		SetupStripes();
		ShowStripes(true);

		UpdateStripes();

		SetActive(true);

		m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);

		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
	}

	public void DisconnectTractor()
	{
		// Destroys the joint on the tractor's object, where SetupTractor added it.
		Destroy(m_SJoint);
		m_SJoint = null;

		// Clearing the tractor's back reference lets TryToConnectTractor accept this tractor
		// again.
		m_Tractor.Connectee = null;
		m_Tractor = null;
		SetActive(false);

		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

		m_VCL.Disable();

		SetCultivating(false);
		// After 0.3 seconds AntiSleep wakes the body and pushes it up 100, so it does not stay
		// asleep once the joint is gone.
		Invoke("AntiSleep", 0.3f);
	}

	public void DisconnectHorse()
	{
		Destroy(m_SJoint);
		m_SJoint = null;

		SetActive(false);

		// Hands the horse back to its AI and restores the path component's settings from before
		// the connection.
		if (m_HorseAI)
		{
			m_HorseAI.enabled = true;
			m_HorseAI.OnDisconnected();
		}

		if (m_CustomPath)
		{
			m_CustomPath.CanMove = false;
			m_CustomPath.enabled = true;
			m_CustomPath.SetSpeedSetID(1);

		}

		m_HorseAI = null;
		m_CustomPath = null;
		m_MAnimal = null;

		ShowStripes(false);

		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

		m_VCL.Disable();
	}

	public AIHorseV2_0 Horse
	{
		get { return m_HorseAI; }
	}

	public Transform UserTransform
	{
		get { return m_tUserTransform; }
	}

	private void AntiSleep()
	{
		m_RB.WakeUp();
		m_RB.AddForce(Vector3.up * 100f);
	}

	private bool ValidateTractor(Tractor tractor)
	{
		// Headings must be within 60 degrees of each other (dot product above 0.5). A tractor
		// turned 70 degrees gives a dot product of about 0.34 and is refused.
		if (Vector3.Dot(tractor.transform.forward, this.transform.forward) <= 0.5f)
		{
			Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
			return false;
		}
		return true;
	}

	private bool ValidateHorse(AIHorseV2_0 ai)
	{
		if (Vector3.Dot(ai.transform.forward, this.transform.forward) <= 0.5f)
		{
			Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
			return false;
		}
		// A dead horse is refused, but only after the heading check has passed.
		if (ai.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Dead)
		{
			Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
			return false;
		}
		return true;
	}

	public override void SetActive(bool b)
	{
		base.SetActive(b);
		m_bActive = b;

		foreach (WheelCollider wc in m_WheelColliders)
		{
			// Active gives a near-zero motor torque and no brake; inactive gives a brake torque of
			// 100.
			wc.motorTorque = b ? 1e-05f : 0f;
			wc.brakeTorque = b ? 0f : 100f;
		}

		if (b)
		{
			m_bStop = false;

			// Both previous positions restart at the body position, so the first Update sees no
			// jump. Update then moves m_vPrevPos2 to the cultivating center.
			m_vPrevPos = m_vPrevPos2 = transform.position;
			m_vMovementOffset = Vector3.zero;
			m_vIncrementalDistanceFlat = Vector3.zero;
		}
		else
		{
			SetCultivating(false);
		}
	}

	public void Stop()
	{
		m_bStop = true;
	}

	private void CultivateNow()
	{
		// Number of samples is the width in crop cells, rounded up. The loop runs from -n/2 to n/2
		// with integer division. With width 3 and cell size 1, n is 3 and the offsets are -1, 0
		// and 1; an even n of 4 gives five offsets, -2 to 2.
		int iNumberOfCultivatingEntities = Mathf.CeilToInt(m_fCultivatingWidth / CropCell.ms_fSize);

		if (CropManager.IsInstance())
		{
			// Crops in a strip of half the width on each side of the center are cut before the
			// ground is sampled.
			CropManager.GetInstance().OnCutDownArea(
				m_tCultivatingCenter.position,
				m_tCultivatingCenter.right,
				m_tCultivatingCenter.forward,
				m_fCultivatingWidth * 0.5f,
				1f, false);
		}

		Vector3 vHere;
		Terrain terrain;
		for (int i = -iNumberOfCultivatingEntities / 2; i <= iNumberOfCultivatingEntities / 2; i++)
		{
			// Each sample is shifted sideways along the cultivating center's right axis and counts
			// only if it hits a Terrain.
			if (GetStrikePoint(m_tCultivatingCenter.position + m_tCultivatingCenter.right * i * CropCell.ms_fSize, out vHere, out terrain) && terrain != null)
			{
				Vector3 vMapCoords = Utils.ConvertToSplatMapCoordinate(ref vHere, ref terrain);
				// Reads a 1x1 alphamap block, so Length equals the number of splat layers and the
				// index of the largest weight is the dominant texture. If every weight is 0, the
				// index stays -1.
				float[,,] alphaMap = terrain.terrainData.GetAlphamaps((int)vMapCoords.x, (int)vMapCoords.z, 1, 1);
				int iLength = alphaMap.Length;
				float fStrongestHit = 0f;
				int iSplatIngexWithStrongestHit = -1;
				for (int j = 0; j < iLength; ++j)
				{
					if (alphaMap[0, 0, j] > fStrongestHit)
					{
						fStrongestHit = alphaMap[0, 0, j];
						iSplatIngexWithStrongestHit = j;
					}
				}

				// On diggable ground the point is painted and dust starts only if it is not
				// already dirt, but OnPointPlowed is reported in both cases.
				if (m_iDiggableTerrainSplatIDs.Contains(iSplatIngexWithStrongestHit))
				{
					if (iSplatIngexWithStrongestHit != m_iDirtTextureID)
					{
						vMapCoords = Utils.ConvertToSplatMapCoordinate(ref vHere, ref terrain);
						TerrainManager.Instance.PaintTerrain(terrain, Mathf.FloorToInt(vMapCoords.x), Mathf.FloorToInt(vMapCoords.z), m_iDirtTextureID, true);

						m_fFXIntensity = 1f;
						m_emPS.enabled = true;
					}

					if (CropManager.IsInstance())
					{
						CropManager.GetInstance().OnPointPlowed(vHere);
					}
				}
			}
		}
	}

	public void GetInteractions(List<Interaction> list)
	{
		// When fallen over, the only interaction offered is the reset.
		if (m_bFallenOver)
		{
			list.Add(new Interaction("ResetVehicle",
				null, this.gameObject, Reset));
		}
		else if (m_bHorsePulled)
		{
			// With a horse attached, using it through the horse-driving activity and detaching are
			// both offered; a tractor only gets a detach option.
			if (m_HorseAI != null)
			{
				list.Add(new Interaction("Use", typeof(CulativatorHorseDrivingActivity), this.gameObject));
				list.Add(new Interaction("Detach",
					null, this.gameObject, DisconnectHorse));
			}
			else
			{
				list.Add(new Interaction("Connect",
					null, this.gameObject, TryToConnect));
			}
		}
		else
		{
			if (m_Tractor != null)
			{
				list.Add(new Interaction("Detach",
					null, this.gameObject, DisconnectTractor));
			}
			else
			{
				list.Add(new Interaction("Connect",
					null, this.gameObject, TryToConnect));
			}
		}
	}

	public void SetCultivating(bool b)
	{
		if (m_bAlwaysOn)
		{
			b = true;
		}

		m_bCultivatingNow = b;

		if (m_Animator)
		{
			m_Animator.SetBool(_cultivatingBoolAnimator, m_bCultivatingNow);
		}

		// Lowering starts only if not fully lowered, and raising only if not fully raised, so a
		// repeated call leaves a finished phase alone. The raise/lower sound plays on every call.
		if (b)
		{
			if (m_fLoweringProgress < 1f)
			{
				m_iLoweringPhase = Phase.Lowering;
			}
		}
		else
		{
			if (m_fLoweringProgress > 0f)
			{
				m_iLoweringPhase = Phase.Raising;
			}
		}

		m_AudioSourceGeneral.pitch = UnityEngine.Random.Range(0.7f, 1.2f);
		m_AudioSourceGeneral.PlayOneShot(m_acRaiseLowerClip, UnityEngine.Random.Range(0.8f, 1f));

		// The main collider is turned off as soon as lowering begins and turned back on in Update
		// only once fully raised.
		if (b)
		{
			if (m_MainCollider)
			{
				m_MainCollider.enabled = false;
			}
		}

		m_RB.centerOfMass = b ? m_tCenterOfMassWorking.localPosition : m_tCenterOfMass.localPosition;
	}

	public override void OnHandPullingStarted()
	{
		// Makes sure the implement is raised before it is pulled by hand.
		SetActive(true, null);
		SetCultivating(false);
		base.OnHandPullingStarted();
	}

	public override void OnHandPullingCanceled()
	{
		SetActive(false, null);
		base.OnHandPullingCanceled();
	}

	public bool IsCultivating()
	{
		return m_bCultivatingNow;
	}

	public Vector3 GetVelocity()
	{
		return m_RB.velocity;
	}

	private bool GetStrikePoint(Vector3 vHere, out Vector3 vPoint, out Terrain terrain)
	{
		// The ray starts one unit above the point and goes 2 down, so it finds terrain up to one
		// unit above or below. Utils.GetClosestRaycastHit picks one hit from all of them.
		RaycastHit[] hits = Physics.RaycastAll(vHere + Vector3.up, Vector3.down, 2f, Utils.ms_iLayerMask_Terrain);
		if (hits.Length != 0)
		{
			RaycastHit hit = Utils.GetClosestRaycastHit(ref hits);
			vPoint = hit.point;
			// terrain is null when the hit collider has no Terrain; CultivateNow skips such
			// samples.
			terrain = hit.collider.GetComponent<Terrain>();
			return true;
		}
		vPoint = Vector3.zero;
		terrain = null;
		return false;
	}

	private void RefreshLoweringParams()
	{
		m_VCL.ConnectionDistance = Mathf.Lerp(m_fRaisedConnectionDistance, m_fLoweredConnectionDistance, m_fLoweringProgress);

		if (m_SJoint)
		{
			// Only the Z of the connected anchor is blended, so the Y and X set at connection time
			// are kept.
			m_vJointAnchorTemp = m_SJoint.connectedAnchor;
			m_vJointAnchorTemp.z = Mathf.Lerp(m_fRaisedJointAnchorZ, m_fLoweredJointAnchorZ, m_fLoweringProgress);
			m_SJoint.connectedAnchor = m_vJointAnchorTemp;
		}
	}

	private void UpdateAudio()
	{
		// The timer drains in proportion to movement speed and does not drain at speed 0. At speed
		// 1 it loses 0.6 per second, so a reset to 1.2 lasts 2 seconds.
		m_fRattleTimer -= Time.deltaTime * m_fMovementSpeed * 0.6f;
		if (m_fRattleTimer <= 0f)
		{
			m_AudioSourceGeneral.pitch = UnityEngine.Random.Range(0.8f, 1.15f);
			m_AudioSourceGeneral.PlayOneShot(m_acChainRattleClips[UnityEngine.Random.Range(0, m_acChainRattleClips.Length)]
				, UnityEngine.Random.Range(0.6f, 1f));
			m_fRattleTimer = UnityEngine.Random.Range(0.7f, 1.4f);
		}
	}

	private void UpdateElements()
	{
		// Headings are flattened so that pitch does not change the measured angle.
		Vector3 horseForwardFlattened = m_HorseAI.transform.forward;
		Vector3 rakeForwardFlattened = transform.forward;
		horseForwardFlattened.y = rakeForwardFlattened.y = 0f;

		m_fHorseAngle = Vector3.Angle(horseForwardFlattened.normalized, rakeForwardFlattened.normalized);

		m_vToHorse = m_HorseAI.transform.position - transform.position;
		m_fToHorse = m_vToHorse.magnitude;
		Vector3 flat_right = transform.right;
		flat_right.y = 0f;
		// Mathf.Sign returns 1 for zero, so a horse straight ahead counts as being on the right.
		m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, flat_right.normalized));

		// Sideways part of the horse's heading. UpdateStripes multiplies it by the angle to get a
		// signed bend input.
		m_fHorseAngularDot = Vector3.Dot(horseForwardFlattened.normalized, flat_right.normalized);

		UpdateStripes();
	}

	private void KeepRakesAboveGround()
	{
		for (int i = 0; i < m_Rakes.Length; ++i)
		{
			if (!m_Animator)
			{
				// Restoring the rest pose each frame stops the offsets below from adding up across
				// frames.
				m_Rakes[i].localPosition = m_vLocalRakesStartPos[i];
				m_Rakes[i].localEulerAngles = m_vLocalRakeStartEulers[i];
			}

			// The ray is cast along the body's down axis from one unit above the rake. On a hit,
			// the rake is placed m_fRakeContactOffset out along the surface normal.
			if (Physics.Raycast(m_Rakes[i].position + transform.up, -transform.up, out m_HitTemp, 1f + m_fRakeContactOffset * 1.1f + m_fTest1, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
			{
				m_Rakes[i].position = m_HitTemp.point + m_HitTemp.normal * m_fRakeContactOffset;
			}

			// The trailing offset and a forward correction are added after the ground snap, so the
			// rake ends up slightly away from the hit point.
			m_Rakes[i].position += m_vIncrementalDistanceFlat;
			m_Rakes[i].position += transform.forward * m_fRakeDistanceCorrection;
		}
	}

	public float GetHorseAngle()
	{
		return m_fHorseAngle;
	}

	public int GetHorseDir()
	{
		return m_iHorseDir;
	}

	public float GetHorseDistance()
	{
		return m_fToHorse;
	}

	private void ShowStripes(bool s)
	{
		if (m_StripeLeft != null)
		{
			m_StripeLeft.gameObject.SetActive(s);
			m_StripeRight.gameObject.SetActive(s);
		}
	}

	private void UpdateStripes()
	{
		// Sideways bend direction is the average of the horse's right axis and the negated rotor
		// forward.
		Vector3 arcright = 0.5f * (m_HorseAI.transform.right - m_Rotor.forward);

		//left
		Vector3 left_here = m_CollarConnection_L.position;
		m_StripeLeft.LookAt(left_here, Vector3.up);
		m_StripeEndpoint_L.position = left_here;
		// Each midpoint starts halfway between its strap anchor and the collar point and is pushed
		// sideways by the bend curve, which is evaluated at angle times angular dot and negated
		// for the right strap. It then drops by the hang curve evaluated at the two-segment
		// length.
		m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + left_here)
			- arcright * m_StripeBendCurve.Evaluate(m_fHorseAngle * m_fHorseAngularDot);
		float lengthleft = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position)
			+ Vector3.Distance(m_StripeMidpoint_L.position, left_here);
		m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(lengthleft) * Vector3.down;

		//right
		Vector3 right_here = m_CollarConnection_R.position;
		m_StripeRight.LookAt(right_here, Vector3.up);
		m_StripeEndpoint_R.position = right_here;
		m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + right_here)
			+ arcright * m_StripeBendCurve.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);
		float lengthright = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position)
			+ Vector3.Distance(m_StripeMidpoint_R.position, right_here);
		m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(lengthright) * Vector3.down;
	}

	/// <summary>
	/// Strap end, middle and collar points found by SetupStripes; they stay null until a horse has
	/// been set up.
	/// </summary>
	private Transform m_StripeEndpoint_L;
	private Transform m_StripeEndpoint_R;
	private Transform m_StripeMidpoint_L;
	private Transform m_StripeMidpoint_R;
	private Transform m_CollarConnection_L;
	private Transform m_CollarConnection_R;

	private void SetupStripes()
	{
		m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");
		m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
		// Collar points are searched for under the attached horse, so m_HorseAI must already be
		// set.
		m_CollarConnection_L = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_L");

		m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");
		m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");
		m_CollarConnection_R = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_R");
	}

	#region IJointConnectee implementation

	public Transform GetMain()
	{
		return transform;
	}

	public void Offset(Vector3 vOffset)
	{
	}

	public bool IsConnected()
	{
		// True only while a joint exists, so hand pulling alone reports not connected.
		return (m_SJoint != null);
	}

	#endregion

	#region IExternal implementation

	public List<string> GetExternalCommands()
	{
		return m_sCommands;
	}

	public void OnExternalCommand(int iCommandID)
	{
		//as the external commands tell once per frame what to do
		if (m_sCommands.Count > iCommandID)
		{
			// The index refers to the list built in this frame's Update. An index at or above the
			// count, or an unknown string, does nothing.
			if (m_sCommands[iCommandID] == "CultivatingOn")
			{
				SetCultivating(true);
			}
			else if (m_sCommands[iCommandID] == "CultivatingOff")
			{
				SetCultivating(false);
			}
		}
	}

	#endregion

	public void AutoDisconnect()
	{
		// Only a tractor connection is released here; a horse stays attached.
		if (m_Tractor != null)
		{
			DisconnectTractor();
		}
	}

	#region ISaveObject

	public int SaveID { get; set; }

	public bool IgnoreSave { get; set; }

	public bool LoadedBySave { get; set; }

	public string GiveCustomName()
	{
		return null;
	}

	public string GiveAdditionalInfoSave()
	{
		//basic info
		string sToReturn = string.Empty;
		// Output looks like Basic>x:y:z|qx:qy:qz:qw<Basic, then Conn>id<Conn, then
		// HorseConn>id<HorseConn, with 0 meaning no puller. At the origin with identity rotation
		// and no puller it gives Basic>0:0:0|0:0:0:1<BasicConn>0<ConnHorseConn>0<HorseConn.
		sToReturn += "Basic>";
		sToReturn += transform.position.x + ":" + transform.position.y + ":" + transform.position.z + "|"; // position
		sToReturn += transform.rotation.x + ":" + transform.rotation.y + ":" + transform.rotation.z + ":" + transform.rotation.w;     // rotation
		sToReturn += "<Basic";
		//end

		//connected tractor
		string sConnectee = "Conn>";
		if (m_Tractor)
		{
			sConnectee += m_Tractor.SaveID + ":";
		}
		else
		{
			sConnectee += "0" + ":";
		}
		// Removes the trailing colon added above, so the section holds a single ID.
		sConnectee = sConnectee.Substring(0, sConnectee.Length - 1);
		sConnectee += "<Conn";
		//end
		//connected horse
		string sHConnectee = "HorseConn>";
		if (m_HorseAI != null)
		{
			sHConnectee += m_HorseAI.SaveID + ":";
		}
		else
		{
			sHConnectee += "0" + ":";
		}
		sHConnectee = sHConnectee.Substring(0, sHConnectee.Length - 1);
		sHConnectee += "<HorseConn";
		//end

		//combine
		sToReturn += sConnectee;
		sToReturn += sHConnectee;
		return sToReturn;
	}

	private int m_iTractorID = 0;
	private int m_iHorseID = 0;

	public string[] ReadAdditionaInfoFromSave(string info)
	{
		//basics
		string[] infoFull = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
		// Reverse of GiveAdditionalInfoSave. It sets the pose right away and only stores the
		// puller IDs; the actual reconnect happens in PostLoad.
		string[] xyz = infoFull[0].Split(':');
		Vector3 vPosition = new Vector3(Utils.GetFloat(xyz[0]), Utils.GetFloat(xyz[1]), Utils.GetFloat(xyz[2]));
		string[] xyzw = infoFull[1].Split(':');
		Quaternion qRotation = new Quaternion(Utils.GetFloat(xyzw[0]), Utils.GetFloat(xyzw[1]), Utils.GetFloat(xyzw[2]), Utils.GetFloat(xyzw[3]));
		transform.position = vPosition;
		transform.rotation = qRotation;
		//end

		//connection tractor
		string[] IDsC = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');
		m_iTractorID = int.Parse(IDsC[0]);
		//end

		//connection horse
		if (info.Contains("HorseConn>"))
		{
			// The horse section is optional. Data without it leaves m_iHorseID at its current
			// value.
			string[] IDsC2 = Utils.ExtractString(info, "HorseConn>", "<HorseConn").Split(':');
			m_iHorseID = int.Parse(IDsC2[0]);
		}
		//end
		return null;
	}

	public string GetCategoryOfObjectDataBase()
	{
		return "Vehicle";
	}

	public void PostLoad()
	{
		// A saved tractor wins over a saved horse. Reconnection goes through SetupTractor or
		// SetupHorse, so the heading and health checks apply on load too.
		if (m_iTractorID != 0)
		{
			MonoBehaviour potential_connectee = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);
			if (potential_connectee != null)
			{
				Tractor connectee = potential_connectee.gameObject.GetComponent<Tractor>();
				if (connectee != null)
				{
					SetupTractor(connectee);
				}
			}
		}
		else if (m_iHorseID != 0)
		{
			MonoBehaviour potential_connectee = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID);
			if (potential_connectee != null)
			{
				AIHorseV2_0 connectee = potential_connectee.gameObject.GetComponent<AIHorseV2_0>();
				if (connectee != null)
				{
					SetupHorse(connectee);
				}
			}
		}
	}

	public void PreSave()
	{
	}

	public void PostSave()
	{
	}

	public void SendRequestID()
	{
		// Stores the ID the save manager gives this object through the ISaveObject SaveID
		// property.
		SaveFileManager.Instance.GiveSaveID(this);
	}

	#endregion
}
