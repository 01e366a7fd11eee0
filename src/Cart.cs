/*
 * Runs a towable cart as a physics vehicle that a tractor, one or two horses or a hand puller can
 * pull through spring joints. Each frame it swivels the front carriage and pull bar toward the
 * current puller, spins the wheel meshes and applies upright torque. Each Update also plays squeak
 * audio, checks whether the cart has tipped over and turns rigidbodies that come to rest in the
 * load zone into parented cargo. Cargo is tracked as save IDs in _idsOfObjects, which feed the
 * tagged save string. ReadAdditionaInfoFromSave only stores the IDs, and PostLoad resolves them
 * later. PreSave and PostSave unparent and reparent the cargo around a save while zone events are
 * blocked.
 */
using MalbersAnimations.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a vehicle that can be towed, controls wheels, connection, movement and stripe of both the vehicle and the towing animal/vehicle.
/// </summary>
public class Cart : Vehicle, IInteractive, IJointConnectee, ISlotSnapper, ISaveObject, IZoneTarget, IItemCarryingVehicle, IPrePostSave
{
    /// <summary>
    /// Paintable parts whose colors the cart writes into its own Color save section, in list order;
    /// Awake sets IgnoreSave on each so they are only saved through the cart.
    /// </summary>
    [Header("Save")]
    [SerializeField]
    private List<Paintable> _paintables = new List<Paintable>();

    [Header("General")]
    [SerializeField] private string m_sLocName = "VehicleCart";
    /// <summary>
    /// Only decides whether the Use interaction is offered while a horse is hitched.
    /// </summary>
    [SerializeField] private bool m_bHasDriverSeat = true;
    /// <summary>
    /// When false, horse connection attempts return false and ShowStripes, ShowReins and
    /// UpdateReins do nothing.
    /// </summary>
    [SerializeField] private bool m_bCanBePulledByHorse = true;
    /// <summary>
    /// Scales the upright torque in FixedUpdate; 0 turns it off.
    /// </summary>
    [SerializeField] private float m_fAntiRollMul = 1f;
    /// <summary>
    /// IsHorseTooFar compares the last measured horse distance against this value.
    /// </summary>
    [SerializeField] private float m_fMaxHorseDistance = 2f;
    /// <summary>
    /// Point in the horse's local frame that the front carriage yaws toward; UpdateElements_Horse
    /// rotates it by the horse's rotation.
    /// </summary>
    [SerializeField] private Vector3 m_vCarriageTarget = new Vector3(0.4f, 0.8f, 0f);
    /// <summary>
    /// Horse-local point that the pull bar looks at.
    /// </summary>
    [SerializeField] private Vector3 m_vPullBarTarget = new Vector3(0.4f, 0.8f, 2.0f);
    /// <summary>
    /// Connected anchor on the cart's body, in cart local space, for the tractor spring joint.
    /// </summary>
    [SerializeField] private Vector3 m_vTractorAnchor = new Vector3(0f, 0.9f, 2.2f);
    /// <summary>
    /// Limits used by IsWithinSafetyLimit around the load zone origin: sideways distance,
    /// forward/back distance, and a vertical band from MinUp to MaxUp.
    /// </summary>
    [SerializeField] private float m_fLoadZoneSafetyAcross = 0.6f;
    [SerializeField] private float m_fLoadZoneSafetyAlong = 2f;
    [SerializeField] private float m_fLoadZoneSafetyMinUp = -0.5f;
    [SerializeField] private float m_fLoadZoneSafetyMaxUp = 1.5f;

    /// <summary>
    /// Colliders and wheel meshes are paired by index. LateUpdate copies the steer angle onto
    /// elements 0 and 1, so both arrays need at least two entries and the same length.
    /// </summary>
    [SerializeField] private WheelCollider[] m_WheelColliders;
    [SerializeField] private Transform[] m_Wheels;
    [SerializeField] private Transform m_tHorsePoint;
    [SerializeField] private Transform m_tTractorPoint;
    [SerializeField] private Transform m_tPlayerSeat;
    [SerializeField] private Transform m_tLeftExitPoint;
    [SerializeField] private Transform m_tRightExitPoint;
    [SerializeField] private Transform m_tSeatExitPoint;
    [SerializeField] private Transform m_tCenterOfMass;
    [SerializeField] private Transform m_tFrontCarriage;
    [SerializeField] private Transform m_tPullBar;
    /// <summary>
    /// Enabled exactly while the cart counts as fallen over.
    /// </summary>
    [SerializeField] private Collider m_ResetTrigger;
    /// <summary>
    /// Children of this zone's transform are what the counting, removal, drop and save code treat
    /// as carried cargo.
    /// </summary>
    [SerializeField] private HelperZone m_LoadZone;
    [SerializeField] private Transform m_StripeLeft;
    [SerializeField] private Transform m_StripeRight;
    [SerializeField] private GameObject m_Reins;
    [SerializeField] private Transform m_tReinsHandsTarget;
    /// <summary>
    /// The hang curve maps a stripe's bent length to downward sag. The bend curves map the signed
    /// horse angle to a sideways bow.
    /// </summary>
    [SerializeField] private AnimationCurve m_StripeHangeCurve;
    [SerializeField] private AnimationCurve m_StripeBendCurveLeft;
    [SerializeField] private AnimationCurve m_StripeBendCurveRight;

    /// <summary>
    /// GetFreeSlot returns the first of these that has no children.
    /// </summary>
    [SerializeField] private Transform[] m_tBigSlots;
    [SerializeField] private AudioSource m_AudioSource_General;
    [SerializeField] private AudioSource m_AudioSource_Squeaking;

    [SerializeField] private AudioClip m_acConnectClip;
    [SerializeField] private AudioClip[] m_acItemPlacingClips;

    /// <summary>
    /// Stack whose container contents and child items are counted, removed and saved along with the
    /// loose cargo.
    /// </summary>
    [SerializeField] private DynamicItemStack m_DynamicStack;

    [Tooltip("Those colliders will be ignored by objects loaded into the load zone")]
    [SerializeField] private Collider[] m_InternalColliders;

    /// <summary>
    /// Saved in order in the Ints section and restored index by index.
    /// </summary>
    [SerializeField] private VehicleMovingPart[] m_InteractiveParts;

    private bool _blockTriggerExit { get; set; } //used by PreSave

    /// <summary>
    /// Set by SetActive; gates the stop sequence, scary-point timer, wheel spin and flat-velocity
    /// update.
    /// </summary>
    private bool m_bActive;
    private Vector3 m_vFlatVelocity = Vector3.zero;
    private GameObject m_User;
    private Transform m_tInitialParent;
    private CapsuleCollider[] m_FrontCarriageColliders;
    /// <summary>
    /// The second set of horse, animal and path references belongs to the optional second horse,
    /// which is jointed to the first horse.
    /// </summary>
    private AIHorseV2_0 m_HorseAI, m_HorseAI2;
    private Tractor m_Tractor;
    private MAnimal m_MAnimal, m_MAnimal2;
    private AnimalCustomPathRootmotion m_CustomPath, m_CustomPath2;
    private Rigidbody m_RB;
    private float m_fFlatVelocity;
    private VehicleConnectionLimitter m_VCL;
    private LoadedObjectsOrganizer m_LOO;
    private Vector3 m_vToHorse = Vector3.zero;
    /// <summary>
    /// Stop sequence flag; Update steps the horse down one speed per m_fStopDelay period until it
    /// halts.
    /// </summary>
    private bool m_bStop;
    private bool m_bFallenOver;
    private Vector3 m_vExitPointExtents = new Vector3(0.3f, 0.4f, 0.3f);
    /// <summary>
    /// Cargo save IDs as strings: a plain SaveID for items and stacks, or tree SaveID +
    /// _woodWorkDivider + woodwork ID for woodwork. Adds skip duplicates, and GetIDInfo joins the
    /// entries for saving.
    /// </summary>
    private List<string> _idsOfObjects = new List<string>();
    private AudioTires m_AudioTires;
    private float m_fStopDelay = 0f;
    private HandPulledVehicle m_HPV;
    private float m_fFrontCarriageAngle;
    private float m_fToHorse;
    private float m_fHorseAngle;
    private int m_iHorseDir;
    private float m_fHorseAngularDot;
    private Vector3 m_vVel = Vector3.zero;
    private float m_fVel;
    private SpringJoint m_SJoint, m_SJoint2;
    private Transform m_StripeEndpoint_L, m_StripeEndpoint_R;
    private Transform m_StripeMidpoint_L, m_StripeMidpoint_R;
    private Transform m_CollarConnection_L, m_CollarConnection_R;
    private Transform m_ReinsHeadPoint_L, m_ReinsHeadPoint_R;
    private Transform m_ReinsMidpoint_L, m_ReinsMidpoint_R;
    private Transform m_ReinsHandsPoint;
    private Transform m_tReinsHeadTarget_L, m_tReinsHeadTarget_R;
    /// <summary>
    /// Non-kinematic rigidbodies that entered the load zone. RefreshLoadedObjects settles or prunes
    /// them, and they stay listed after turning kinematic until they leave or are pruned.
    /// </summary>
    private List<Rigidbody> m_LoadedObjects = new List<Rigidbody>();
    public int SaveID { get; set; }
    /// <summary>
    /// Counts down while active; a scary point spawns when it is below zero and the cart moves fast
    /// enough.
    /// </summary>
    private float _timeLeftScaryPoint;
    private const float _timerScaryPoint = 2f;
    /// <summary>
    /// Separator between cargo IDs in the IDs save section.
    /// </summary>
    private const string _divider = "nitm";
    /// <summary>
    /// Separator between a tree's SaveID and a woodwork piece ID inside one cargo key.
    /// </summary>
    private const string _woodWorkDivider = "woodW";
    /// <summary>
    /// Cargo IDs held between ReadAdditionaInfoFromSave and PostLoad; the string NULL means nothing
    /// to restore.
    /// </summary>
    private string _infoForPostLoad;
    /// <summary>
    /// Saved connection IDs; 0 means no connection of that kind.
    /// </summary>
    private int m_iHorseID;
    private int m_iHorseID2;
    private int m_iTractorID;

    public bool IgnoreSave
    {
        get;
        set;
    }
    public bool LoadedBySave
    {
        get;
        set;
    }

    /// <summary>
    /// Caches components and puts the cart into its idle state. The centre of mass moves to its
    /// marker, the connection limiter turns off, SetActive(false) brakes the wheels, and stripes
    /// and reins are hidden. Needs a Rigidbody, VehicleConnectionLimitter, AudioTires and
    /// HandPulledVehicle here and a LoadedObjectsOrganizer below.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_RB = GetComponent<Rigidbody>();
        m_FrontCarriageColliders = m_tFrontCarriage.GetComponentsInChildren<CapsuleCollider>(true);
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;
        m_VCL = GetComponent<VehicleConnectionLimitter>();
        m_VCL.Disable();
        m_LOO = GetComponentInChildren<LoadedObjectsOrganizer>();
        m_AudioTires = GetComponent<AudioTires>();
        m_HPV = GetComponent<HandPulledVehicle>();
        // With a null user, SetActive skips seating a player.
        SetActive(false, null);
        ShowStripes(false);
        ShowReins(false);

        foreach (Paintable p in _paintables)
        {
            p.IgnoreSave = true;
        }
    }

    /// <summary>
    /// Registers with SaveFileManager to obtain a SaveID.
    /// </summary>
    private void Start()
    {
        SendRequestID();
    }

    private void Update()
    {
        if (m_bActive)
        {
            // m_fStopDelay starts at 0, so the first step is immediate and later steps come one
            // second apart. From speed index 3 the horse drops to 2 at once and to 1 a second
            // later. A second after that StopMoving runs and the sequence ends.
            if (m_bStop)
            {
                if (m_fStopDelay > 0f)
                {
                    m_fStopDelay -= Time.deltaTime;
                }
                else
                {
                    m_fStopDelay = 1f;

                    if (m_MAnimal.CurrentSpeedIndex == 1)
                    {
                        m_bStop = false;
                        m_MAnimal.StopMoving();
                    }
                    else
                    {
                        m_MAnimal.SpeedDown();
                    }
                }
            }

            // The timer keeps running down while the cart is slow. Once it has expired, a scary
            // point spawns on the first frame the flat speed exceeds 1.6, and then the 2-second
            // wait restarts.
            _timeLeftScaryPoint -= Time.deltaTime;
            if(_timeLeftScaryPoint < 0f)
            {
                if(GetFlatVelocity() > 1.6f)
                {
                    ScaryPoint.SpawnScaryPoint(transform.position, 2f, 20f, ScaryPoint.SourceType.TRACTOR);
                    _timeLeftScaryPoint = _timerScaryPoint;
                }
            }
        }

        // Only one puller drives the carriage and pull bar visuals in a frame: the horse first,
        // then the tractor, then hand pulling.
        if (m_HorseAI != null)
        {
            UpdateElements_Horse();
        }
        else if (m_Tractor != null)
        {
            UpdateElements_Tractor();
        }
        else if (m_HPV.IsBeingPulled())
        {
            UpdateElements_Player();
        }

        // Audio, tip-over check and cargo refresh run every frame, active or not.
        UpdateAudio();
        CheckIfFallenOver();
        RefreshLoadedObjects();
    }

    private void LateUpdate()
    {
        if (m_bActive)
        {
            // Wheel spin: the contact-point speed along the cart's forward, divided by the radius,
            // gives radians per second, and smoothDeltaTime times Rad2Deg turns that into degrees
            // this frame. At 2 m/s, radius 0.5 and 0.02 s, that is 2 × 0.02 × 57.3 / 0.5 ≈ 4.6°.
            float fDelta = Time.smoothDeltaTime * Mathf.Rad2Deg;
            for (int i = 0; i < m_WheelColliders.Length; ++i)
            {
                // Velocity is sampled at the bottom of the wheel, one radius below the collider
                // along the cart's down axis.
                m_vVel = m_RB.GetPointVelocity(m_WheelColliders[i].transform.position - transform.up * m_WheelColliders[i].radius);
                m_fVel = Vector3.Dot(m_vVel, transform.forward);
                m_Wheels[i].Rotate(Vector3.right * (m_fVel * fDelta / m_WheelColliders[i].radius));
            }
        }

        // Vector3.Angle gives 0 to 180, and the sign of the carriage forward against the body's
        // right makes the angle signed. Copying it onto colliders 0 and 1 lets the physics wheels
        // steer with the swivelled carriage.
        m_fFrontCarriageAngle = Vector3.Angle(transform.forward, m_tFrontCarriage.forward) * Mathf.Sign(Vector3.Dot(m_tFrontCarriage.forward, transform.right));
        m_WheelColliders[0].steerAngle = m_WheelColliders[1].steerAngle = m_fFrontCarriageAngle;

        if (m_bCanBePulledByHorse)
        {
            UpdateReins();
        }
    }

    private void FixedUpdate()
    {
        if (m_bActive)
        {
            // The cached flat speed updates only while active. SetActive(false) zeroes it, so idle
            // carts report 0 to the audio and scary-point checks.
            m_vFlatVelocity = m_RB.velocity;
            m_vFlatVelocity.y = 0f;
            m_fFlatVelocity = m_vFlatVelocity.magnitude;
        }

        // Runs only while the cart's up axis still points above the horizon. Each dot is roughly
        // the sine of the tilt about that axis. A 10° roll gives about 0.17, so with the
        // multiplier at 1 about 174 units of torque act around the forward axis. The second pair
        // does the same for pitch around the right axis.
        if (transform.up.y > 0f)
        {
            Vector3 vUp = transform.right;

            vUp.y = 0;
            float fDot = Vector3.Dot(transform.up, vUp.normalized);
            m_RB.AddTorque(transform.forward * fDot * m_fAntiRollMul * 1000f);

            vUp = transform.forward;
            vUp.y = 0;
            fDot = Vector3.Dot(transform.up, vUp.normalized);
            m_RB.AddTorque(-transform.right * fDot * m_fAntiRollMul * 1000f);
        }
    }

    /// <summary>
    /// Sets the active mode.
    /// </summary>
    /// <param name="b">If is Active or not.</param>
    /// <param name="tUser">The transform of the user/object interacting.</param>
    public override void SetActive(bool b, Transform tUser)
    {
        // Base state is applied before the cart-specific brakes and audio.
        base.SetActive(b, tUser);

        m_bActive = b;
        m_AudioTires.enabled = b;
        foreach (WheelCollider wc in m_WheelColliders)
        {
            // Active wheels get zero brake and a tiny motor torque. Inactive wheels get a 100
            // brake torque that holds the cart.
            wc.motorTorque = b ? 0.00001f : 0f;
            wc.brakeTorque = b ? 0f : 100f;
        }

        // A non-null user is seated through SetUpPlayer.
        if (tUser != null)
        {
            m_User = tUser.gameObject;
            SetUpPlayer();
        }

        if (b)
        {
            m_bStop = false;
        }
        else
        {
            // Zeroed here because FixedUpdate stops refreshing the value while inactive.
            m_fFlatVelocity = 0f;
            ShowReins(false);
        }
    }

    /// <summary>
    /// Stops the cart.
    /// </summary>
    public void Stop()
    {
        // The flag only takes effect when a horse MAnimal exists; otherwise it is cleared at once.
        m_bStop = true;
        if (m_MAnimal == null)
        {
            m_bStop = false;
        }
    }

    /// <summary>
    /// Yaws the front carriage toward the horse-local carriage target and aims the pull bar at its
    /// target. It then records the flat horse angle, the horse distance, the horse's side (+1
    /// right, −1 left) and how sideways the horse faces. UpdateStripes uses the angle and
    /// side-facing value, and IsHorseTooFar uses the distance.
    /// </summary>
    private void UpdateElements_Horse()
    {
        Vector3 vCarriageDir = m_HorseAI.transform.position + m_HorseAI.transform.rotation * m_vCarriageTarget - m_tFrontCarriage.position; //Local vector needs to be rotated by the diff. between the World and the WorldRotationOffset rotations.
        vCarriageDir.y = 0f;
        m_tFrontCarriage.rotation = Quaternion.LookRotation(vCarriageDir.normalized, transform.up);

        Vector3 vRodPoint = m_HorseAI.transform.position + m_HorseAI.transform.rotation * m_vPullBarTarget; //Local vector needs to be rotated by the diff. between the World and the WorldRotationOffset rotations.
        m_tPullBar.LookAt(vRodPoint);

        Vector3 vHorseForward = m_HorseAI.transform.forward;
        Vector3 vFlatForward = transform.forward;
        vHorseForward.y = vFlatForward.y = 0f;
        // Unsigned 0 to 180. UpdateStripes multiplies it by m_fHorseAngularDot to get a signed
        // value: a horse turned 30° to the right gives 30 × 0.5 = 15.
        m_fHorseAngle = Vector3.Angle(vHorseForward.normalized, vFlatForward.normalized);

        m_vToHorse = m_HorseAI.transform.position - transform.position;
        m_fToHorse = m_vToHorse.magnitude;

        Vector3 vFlatRight = transform.right;
        vFlatRight.y = 0f;
        m_iHorseDir = (int)Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, vFlatRight.normalized));
        m_fHorseAngularDot = Vector3.Dot(vHorseForward.normalized, vFlatRight.normalized);

        UpdateStripes();
    }
    /// <summary>
    /// Same carriage yaw and pull bar aim as for a horse, but the target is the tractor's
    /// RearConnector.
    /// </summary>
    private void UpdateElements_Tractor()
    {
        Vector3 vCarriageDir = m_Tractor.RearConnector.position - m_tFrontCarriage.position;
        vCarriageDir.y = 0f;
        m_tFrontCarriage.rotation = Quaternion.LookRotation(vCarriageDir.normalized, transform.up);

        m_tPullBar.LookAt(m_Tractor.RearConnector.position, transform.up);
    }

    private void UpdateElements_Player()
    {
        Vector3 vCarriageDir = m_HPV.GetPullPoint();
        Vector3 vCarriageTarget = vCarriageDir - m_tFrontCarriage.position;
        vCarriageTarget.y = 0f;
        m_tFrontCarriage.rotation = Quaternion.LookRotation(vCarriageTarget.normalized, transform.up);

        // The pull point is moved to the pull bar's own height, so the bar turns only around its
        // vertical axis toward the puller.
        vCarriageDir.y = m_tPullBar.position.y;
        m_tPullBar.LookAt(vCarriageDir, transform.up);
    }

    /// <summary>
    /// Squeak plays above 0.1 m/s of flat speed. Volume rises linearly to full at 5 m/s, and pitch
    /// goes from 0.8 to 1.2 over 0 to 10 m/s; at 2.5 m/s volume is 0.5 and pitch is 0.9. Below the
    /// threshold the clip is paused, so it resumes where it stopped.
    /// </summary>
    private void UpdateAudio()
    {
        if (GetFlatVelocity() > 0.1f)
        {
            if (!m_AudioSource_Squeaking.isPlaying)
            {
                m_AudioSource_Squeaking.Play();
            }
            m_AudioSource_Squeaking.volume = Mathf.Lerp(0f, 1f, Mathf.Clamp01(GetFlatVelocity() / 5f));
            m_AudioSource_Squeaking.pitch = Mathf.Lerp(0.8f, 1.2f, Mathf.Clamp01(GetFlatVelocity() / 10f));
        }
        else
        {
            if (m_AudioSource_Squeaking.isPlaying)
            {
                m_AudioSource_Squeaking.Pause();
            }
        }
    }

    /// <summary>
    /// The cart counts as fallen when its up axis has a world-up component of 0.2 or less, about
    /// 78° or more of tilt. A hitched horse is then detached, but a tractor stays connected. With
    /// two horses, one is released per frame, the second first.
    /// </summary>
    private void CheckIfFallenOver()
    {
        m_bFallenOver = transform.up.y <= 0.2f;
        if (m_bFallenOver)
        {
            if (m_HorseAI)
            {
                DisconnectHorse();
            }
        }
        // The trigger is only written when its state differs.
        if (m_bFallenOver != m_ResetTrigger.enabled)
        {
            m_ResetTrigger.enabled = m_bFallenOver;
        }
    }

    /// <summary>
    /// Attempts to connect with tractor or horse at once.
    /// </summary>
    private void TryToConnect()
    {
        Tractor tr = null;
        AIHorseV2_0 horseAI = null;
        if (TryToConnectTractor(ref tr))
        {
            SetupTractor(tr);
        }
        else
        if (TryToConnectHorse(ref horseAI))
        {
            SetupHorse(horseAI);
        }
        else
        {
            Debug.Log("There is no pulling entity");
            Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
        }
    }

    private void TryToConnectSecondHorse()
    {
        AIHorseV2_0 horseAI = null;
        if (TryToConnectHorse(ref horseAI))
        {
            SetupSecondHorse(horseAI);
        }
    }

    private bool TryToConnectTractor(ref Tractor tractor)
    {
        tractor = global::Tractor.DetectClosestTractorForConnection(m_tTractorPoint.position, transform, m_Tractor, 2f, 30f);
        return tractor != null;
    }

    private bool TryToConnectHorse(ref AIHorseV2_0 horse)
    {
        // Fails when horse pulling is disabled or both horse slots are taken.
        if (!m_bCanBePulledByHorse)
        {
            return false;
        }
        if(m_HorseAI != null && m_HorseAI2 != null)
        {
            return false;
        }
        horse = AIHorseV2_0.DetectClosestHorseForConnection(m_tHorsePoint.position, transform, m_HorseAI, 2f, 30f);
        return horse != null;
    }

    /// <summary>
    /// Disconnects from horse.
    /// </summary>
    public void DisconnectHorse()
    {
        // With a second horse present, only that horse is released: its joint, which sits on the
        // first horse, is destroyed and its AI and path are restored. Otherwise the first horse is
        // released, the front carriage colliders come back, the stripes hide and the limiter turns
        // off. Active state is left as it is; SetupHorse does not set it either.
        if (m_MAnimal2 != null)
        {
            Destroy(m_SJoint2);
            m_SJoint2 = null;

            if (m_HorseAI2)
            {
                m_HorseAI2.enabled = true;
                m_HorseAI2.OnDisconnected();
            }

            if (m_CustomPath2)
            {
                // The path is returned idle: the component is enabled again, CanMove is off and
                // speed set 1 is selected.
                m_CustomPath2.CanMove = false;
                m_CustomPath2.enabled = true;
                m_CustomPath2.SetSpeedSetID(1);
            }

            m_HorseAI2 = null;
            m_CustomPath2 = null;
            m_MAnimal2 = null;

            m_AudioSource_General.PlayOneShot(m_acConnectClip);
        }
        else
        {
            Destroy(m_SJoint);
            m_SJoint = null;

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

            foreach (CapsuleCollider cc in m_FrontCarriageColliders)
            {
                cc.enabled = true;
            }
            ShowStripes(false);

            m_AudioSource_General.PlayOneShot(m_acConnectClip);

            m_VCL.Disable();
        }
    }

    /// <summary>
    /// Disconnects from tractor.
    /// </summary>
    public void DisconnectTractor()
    {
        // Dereferences m_Tractor, so it must only run while a tractor is hitched; AutoDisconnect
        // and GetInteractions check that first.
        Destroy(m_SJoint);
        m_SJoint = null;
        m_Tractor.Connectee = null;
        m_Tractor = null;

        SetActive(false, null);

        foreach (CapsuleCollider cc in m_FrontCarriageColliders)
        {
            cc.enabled = true;
        }
        ShowStripes(false);

        m_AudioSource_General.PlayOneShot(m_acConnectClip);

        m_VCL.Disable();
    }

    /// <summary>
    /// The spring joint is added to the tractor and pulls the cart's body. Its anchors are the
    /// tractor's RearConnector and m_vTractorAnchor, with spring 10000, damper 1000 and at most 0.1
    /// slack. Front carriage colliders are off while hitched, the cart becomes active, and the
    /// limiter follows the tractor.
    /// </summary>
    private void SetupTractor(Tractor tractor)
    {
        if (!ValidateTractor(tractor))
        {
            //warning shown during the validation
            return;
        }
        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = m_vTractorAnchor;
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        m_SJoint.minDistance = 0;
        m_SJoint.maxDistance = .1f;

        foreach (CapsuleCollider cc in m_FrontCarriageColliders)
        {
            cc.enabled = false;
        }

        m_AudioSource_General.PlayOneShot(m_acConnectClip);

        SetActive(true, null);

        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);
    }

    /// <summary>
    /// Uses the same joint layout as the tractor hitch, but on the horse with fixed anchors. The
    /// horse's AI and custom path are disabled while hitched, and DisconnectHorse re-enables them.
    /// CanMove is set on the path before the path is disabled.
    /// </summary>
    public void SetupHorse(AIHorseV2_0 ai)
    {
        if (!ValidateHorse(ai))
        {
            //warning shown during the validation
            return;
        }

        m_HorseAI = ai;

        m_HorseAI.OnConnectedWith(gameObject);

        m_HorseAI.StopLeadingAnimal();

        m_CustomPath = ai.GetComponent<AnimalCustomPathRootmotion>();
        m_MAnimal = ai.GetComponent<MAnimal>();

        m_SJoint = m_HorseAI.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = new Vector3(0.33f, 0f, -0.5f);
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0f, 0f, 1f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000;
        m_SJoint.damper = 1000;
        m_SJoint.minDistance = 0;
        m_SJoint.maxDistance = .1f;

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

        foreach (CapsuleCollider cc in m_FrontCarriageColliders)
        {
            cc.enabled = false;
        }

        // Stripe bones and collar points must be resolved before the stripes are shown and updated
        // each frame.
        SetupStripes();
        ShowStripes(true);

        m_AudioSource_General.PlayOneShot(m_acConnectClip);

        m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);
    }

    /// <summary>
    /// The second horse is jointed to the first horse's body, not to the cart, so m_HorseAI and
    /// m_MAnimal must already be set; PostLoad resolves it after the first horse. Afterwards it is
    /// snapped beside the first horse with the same rotation, half a metre along its right.
    /// </summary>
    public void SetupSecondHorse(AIHorseV2_0 ai)
    {
        if (!ValidateHorse(ai))
        {
            //warning shown during the validation
            return;
        }

        m_HorseAI2 = ai;

        m_HorseAI2.OnConnectedWith(gameObject);

        m_HorseAI2.StopLeadingAnimal();

        m_CustomPath2 = ai.GetComponent<AnimalCustomPathRootmotion>();
        m_MAnimal2 = ai.GetComponent<MAnimal>();

        m_SJoint2 = m_HorseAI.gameObject.AddComponent<SpringJoint>();
        m_SJoint2.autoConfigureConnectedAnchor = false;
        m_SJoint2.anchor = new Vector3(0.28f, 0f, 0.36f);
        m_SJoint2.connectedBody = m_HorseAI2.GetComponent<Rigidbody>();
        m_SJoint2.connectedAnchor = new Vector3(-0.45f, 0f, 0.18f);
        m_SJoint2.enablePreprocessing = false;
        m_SJoint2.spring = 10000;
        m_SJoint2.damper = 1000;
        m_SJoint2.minDistance = 0;
        m_SJoint2.maxDistance = .1f;
        
        if (m_HorseAI2 != null)
        {
            m_HorseAI2.enabled = false;
        }
        if (m_CustomPath2 != null)
        {
            m_CustomPath2.CanMove = true;
            m_CustomPath2.enabled = false;
            m_CustomPath2.SetSpeedSetID(1);
        }

        m_AudioSource_General.PlayOneShot(m_acConnectClip);

        m_MAnimal2.transform.rotation = m_MAnimal.transform.rotation;
        m_MAnimal2.transform.position = m_MAnimal.transform.position + m_MAnimal.transform.right * .5f;
    }

    /// <summary>
    /// Seats the user: movement input, physics and the capsule are switched off, and the old parent
    /// is kept for RestorePlayerAt. The user is then parented to the seat and the scale reset to
    /// one. Needs InputBasedMovementController, Rigidbody and CapsuleCollider on the user.
    /// </summary>
    private void SetUpPlayer()
    {
        m_User.GetComponent<InputBasedMovementController>().enabled = false;
        m_User.GetComponent<Rigidbody>().isKinematic = true;
        m_User.GetComponent<CapsuleCollider>().enabled = false;

        m_tInitialParent = m_User.transform.parent;
        m_User.transform.position = m_tPlayerSeat.position;
        m_User.transform.rotation = m_tPlayerSeat.rotation;
        m_User.transform.SetParent(m_tPlayerSeat, true);
        m_User.transform.localScale = Vector3.one;
        CameraController.Instance.ResetRotation();
    }

    /// <summary>
    /// Restores the player from the seated/driver state so he/she/it could get off.
    /// </summary>
    /// <param name="t">The target transform.</param>
    private void RestorePlayerAt(Transform t, Vector3 vLookDir)
    {
        m_User.GetComponent<InputBasedMovementController>().enabled = true;
        m_User.GetComponent<Rigidbody>().isKinematic = false;
        m_User.GetComponent<CapsuleCollider>().enabled = true;

        m_User.transform.position = t.position;
        m_User.transform.rotation = Quaternion.LookRotation(vLookDir, Vector3.up);
        m_User.transform.SetParent(m_tInitialParent, true);
        m_User.transform.localScale = Vector3.one;
        CameraController.Instance.Set(m_User.transform);
    }

    /// <summary>
    /// Clears the fallen flag and stands the cart upright facing world forward, so the previous
    /// heading is lost. CheckIfFallenOver recomputes the flag on the next Update.
    /// </summary>
    private void Reset()
    {
        m_bFallenOver = false;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    /// <summary>
    /// Carriage colliders go off and the cart activates before the base handler runs.
    /// </summary>
    public override void OnHandPullingStarted()
    {
        foreach (CapsuleCollider cc in m_FrontCarriageColliders)
        {
            cc.enabled = false;
        }
        SetActive(true, null);

        base.OnHandPullingStarted();
    }

    public override void OnHandPullingCanceled()
    {
        foreach (CapsuleCollider cc in m_FrontCarriageColliders)
        {
            cc.enabled = true;
        }

        SetActive(false, null);

        base.OnHandPullingCanceled();
    }

    public Transform GetMain()
    {
        return transform;
    }

    /// <summary>
    /// Moves loose loaded bodies along with the cart by the given offset.
    /// </summary>
    public void Offset(Vector3 vOffset)
    {
        OffsetLoadedItems(vOffset);
    }

    /// <summary>
    /// True only while the primary spring joint exists (horse or tractor); hand pulling does not
    /// count.
    /// </summary>
    public bool IsConnected()
    {
        return m_SJoint != null;
    }

    public List<string> GetExternalCommands()
    {
        return null;
    }

    public void OnExternalCommand(int iCommandID)
    {
    }

    /// <summary>
    /// The horse takes priority; with two horses only the second is detached per call.
    /// </summary>
    public void AutoDisconnect()
    {
        if (m_HorseAI != null)
        {
            DisconnectHorse();
        }
        else if (m_Tractor != null)
        {
            DisconnectTractor();
        }
    }

    /// <summary>
    /// Only the first horse or the tractor match; the second horse never does.
    /// </summary>
    public bool IsConnectedTo(GameObject who)
    {
        if (!IsConnected())
        {
            return false;
        }
        if (m_HorseAI != null && m_HorseAI.gameObject == who)
        {
            return true;
        }
        if (m_Tractor != null && m_Tractor.gameObject == who)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A fallen cart offers only Reset. A hitched horse adds Use (with a driver seat), Detach and
    /// ConnectAnother while the second slot is free. A tractor adds Detach, and an unhitched cart
    /// adds Connect. Every case except fallen also offers Inspect.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        if (m_bFallenOver)
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
            return;
        }
        else if (m_HorseAI != null)
        {
            if (m_bHasDriverSeat)
            {
                list.Add(new Interaction("Use", typeof(CartDrivingActivity), gameObject));
            }
            list.Add(new Interaction("Detach", null, gameObject, DisconnectHorse));

            if(m_HorseAI2 == null)
            {
                list.Add(new Interaction("ConnectAnother", null, gameObject, TryToConnectSecondHorse));
            }
        }
        else if (m_Tractor != null)
        {
            list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));
        }
        else
        {
            list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
        }
        list.Add(new Interaction("Inspect", null, gameObject, Inspect));
    }

    /// <summary>
    /// Returns null when every slot already holds a child.
    /// </summary>
    public Transform GetFreeSlot()
    {
        foreach (Transform slot in m_tBigSlots)
        {
            if (slot.childCount == 0)
            {
                return slot;
            }
        }
        return null;
    }

    public Transform GetTransportParent()
    {
        return transform;
    }

    /// <summary>
    /// Places an item straight into the cart as fixed cargo. It turns kinematic with zeroed motion
    /// and ignores the cart's internal colliders. It is then parented to the load zone, and its
    /// SaveID is requested and recorded. Needs a Rigidbody and Collider, and plays a random clip
    /// from m_acItemPlacingClips.
    /// </summary>
    public void OnItemPlaced(Item item)
    {
        Rigidbody rb = item.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        Utils.ZeroRigidbody(rb);

        Collider col = item.GetComponent<Collider>();
        SetInternalCollisions(col, false);

        item.transform.SetParent(m_LoadZone.transform);
        item.SendRequestID();
        string s = item.SaveID.ToString();
        if (!_idsOfObjects.Contains(s))
        {
            _idsOfObjects.Add(s);
        }

        m_AudioSource_General.PlayOneShot(m_acItemPlacingClips[UnityEngine.Random.Range(0, m_acItemPlacingClips.Length)]);
    }

    /// <summary>
    /// Removes every ID form the object could be stored under (item, stack or woodwork key), then
    /// turns collisions with the internal colliders back on.
    /// </summary>
    public void OnObjectRemoved(GameObject go)
    {
        Item item = go.GetComponent<Item>();
        if(item)
        {
            _idsOfObjects.Remove(item.SaveID.ToString());
        }

        ItemStack stack = go.GetComponent<ItemStack>();
        if(stack)
        {
            _idsOfObjects.Remove(stack.SaveID.ToString());
        }

        WoodworkItem woodwork = go.GetComponent<WoodworkItem>();
        if(woodwork)
        {
            string s = woodwork.TreeCutDown.SaveID.ToString() + _woodWorkDivider + woodwork.IDWoodWorkItem;
            _idsOfObjects.Remove(s);
        }

        Collider col = go.GetComponent<Collider>();
        SetInternalCollisions(col, true);
    }

    /// <summary>
    /// bSet true re-enables collisions with every internal collider; false makes the given collider
    /// pass through them.
    /// </summary>
    private void SetInternalCollisions(Collider c, bool bSet)
    {
        foreach (Collider col in m_InternalColliders)
        {
            Physics.IgnoreCollision(c, col, !bSet);
        }
    }

    public MAnimal GetMAnimal()
    {
        return m_MAnimal;
    }

    public MAnimal GetMAnimal2()
    {
        return m_MAnimal2;
    }

    /// <summary>
    /// The exit side follows the camera. If the flattened camera forward points to the cart's
    /// right, the player goes to the right exit, otherwise to the left, facing the camera
    /// direction.
    /// </summary>
    public void OnPlayerGettingOff()
    {
        Vector3 vCamDir = CameraController.Instance.transform.forward;
        vCamDir.y = 0f;

        if (Vector3.Dot(vCamDir.normalized, transform.right) > 0f)
        {
            RestorePlayerAt(m_tRightExitPoint, vCamDir.normalized);
        }
        else
        {
            RestorePlayerAt(m_tLeftExitPoint, vCamDir.normalized);
        }
    }

    /// <summary>
    /// Jumping off always uses the seat exit point rather than a side exit.
    /// </summary>
    public void OnPlayerJumpingOff()
    {
        Vector3 vCamDir = CameraController.Instance.transform.forward;
        vCamDir.y = 0f;
        RestorePlayerAt(m_tSeatExitPoint, vCamDir.normalized);
    }

    /// <summary>
    /// Each stripe runs from its root on the cart to the horse's collar point. The midpoint starts
    /// halfway and is pushed sideways along the averaged right of horse and carriage by its bend
    /// curve. It then sags by the hang curve, evaluated at the length of the bent path. The left
    /// curve gets +15 when the right curve gets −15.
    /// </summary>
    private void UpdateStripes()
    {
        Vector3 vNormal = (0.5f * (m_HorseAI.transform.right + m_tFrontCarriage.right));

        Vector3 endPoint = m_CollarConnection_L.position;
        m_StripeLeft.LookAt(endPoint, Vector3.up);
        m_StripeEndpoint_L.position = endPoint;
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + endPoint) - vNormal * m_StripeBendCurveLeft.Evaluate(m_fHorseAngle * m_fHorseAngularDot);
        float f = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, endPoint);
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(f) * Vector3.down;

        endPoint = m_CollarConnection_R.position;
        m_StripeRight.LookAt(endPoint, Vector3.up);
        m_StripeEndpoint_R.position = endPoint;
        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + endPoint) + vNormal * m_StripeBendCurveRight.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);
        f = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, endPoint);
        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(f) * Vector3.down;
    }

    /// <summary>
    /// Finds stripe bones by name under each stripe root and the collar connection points under the
    /// horse's HorseCollar; needs m_HorseAI set.
    /// </summary>
    private void SetupStripes()
    {
        m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");
        m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
        m_CollarConnection_L = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_L");

        m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");
        m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");
        m_CollarConnection_R = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_R");
    }
    private void ShowStripes(bool s)
    {
        if (m_bCanBePulledByHorse)
        {
            m_StripeLeft.gameObject.SetActive(s);
            m_StripeRight.gameObject.SetActive(s);
        }
    }

    /// <summary>
    /// Stores the head targets and finds the rein bones by name. UpdateReins reads all of these, so
    /// this must run before the reins are shown.
    /// </summary>
    public void SetupReins(Transform tHorseHead_L, Transform tHorseHead_R)
    {
        m_tReinsHeadTarget_L = tHorseHead_L;
        m_tReinsHeadTarget_R = tHorseHead_R;

        m_ReinsHeadPoint_L = Utils.FindTransform(m_Reins.transform, "Reins_Long_Head_L");
        m_ReinsHeadPoint_R = Utils.FindTransform(m_Reins.transform, "Reins_Long_Head_R");
        m_ReinsMidpoint_L = Utils.FindTransform(m_Reins.transform, "Reins_Long_Body_L");
        m_ReinsMidpoint_R = Utils.FindTransform(m_Reins.transform, "Reins_Long_Body_R");
        m_ReinsHandsPoint = Utils.FindTransform(m_Reins.transform, "Reins_Long_Hands");
    }

    /// <summary>
    /// While the reins are active, the hand and head ends snap to their targets. Each middle bone
    /// sits 40% of the way from the hands toward its head end, pushed sideways (0.5 left, 0.3
    /// right) and 0.5 down. It reads m_HorseAI, so the reins must only be visible while a horse is
    /// hitched.
    /// </summary>
    private void UpdateReins()
    {
        if (m_Reins.activeSelf)
        {
            m_ReinsHandsPoint.position = m_tReinsHandsTarget.position;
            m_ReinsHeadPoint_L.position = m_tReinsHeadTarget_L.position;
            m_ReinsHeadPoint_R.position = m_tReinsHeadTarget_R.position;

            Vector3 vNormal = (0.5f * (m_HorseAI.transform.right + m_tFrontCarriage.right));
            Vector3 vPoint = 0.6f * m_ReinsHandsPoint.position + 0.4f * m_ReinsHeadPoint_L.position;
            m_ReinsMidpoint_L.position = vPoint - vNormal * 0.5f + Vector3.down * 0.5f;
            vPoint = 0.6f * m_ReinsHandsPoint.position + 0.4f * m_ReinsHeadPoint_R.position;
            m_ReinsMidpoint_R.position = vPoint + vNormal * 0.3f + Vector3.down * 0.5f;
        }
    }

    public void ShowReins(bool s)
    {
        if (m_bCanBePulledByHorse)
        {
            m_Reins.SetActive(s);
        }
    }

    /// <summary>
    /// The horse must face within 60° of the cart's forward (dot above 0.5) and must not be dead.
    /// Each failure makes the player speak a line and returns false. Needs an AIHealth on the
    /// horse.
    /// </summary>
    private bool ValidateHorse(AIHorseV2_0 ai)
    {
        if (Vector3.Dot(ai.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
            return false;
        }
        if (ai.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Dead)
        {
            Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Only the facing check applies to tractors: dot above 0.5, within 60°.
    /// </summary>
    private bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }
        return true;
    }

    public Tractor Tractor
    {
        get
        {
            return m_Tractor;
        }
    }
    public AIHorseV2_0 Horse
    {
        get
        {
            return m_HorseAI;
        }
    }

    public AIHorseV2_0 Horse2
    {
        get
        {
            return m_HorseAI2;
        }
    }

    /// <summary>
    /// Registers a dynamic rigidbody entering the load zone as a cargo candidate. Skipped: events
    /// during a save, other zones, the player, the hitched horse or tractor, anything with
    /// AIAnimal2_0 on itself or a parent, and Tractor, Motorcycle or Door objects. Kinematic or
    /// rigidbody-less objects are not added, and duplicates are skipped.
    /// </summary>
    public void OnZoneEntered(GameObject zone, GameObject who)
    {
        if(_blockTriggerExit)
        {
            return;
        }

        if (zone == m_LoadZone.gameObject)
        {
            if (who.tag == "Player")
            {
                return;
            }
            if (m_HorseAI && m_HorseAI.gameObject == who)
            {
                return;
            }
            if (m_Tractor && m_Tractor.gameObject == who)
            {
                return;
            }
            AIAnimal2_0 ai = who.GetComponent<AIAnimal2_0>();
            if (ai == null)
            {
                ai = who.GetComponentInParent<AIAnimal2_0>();
            }
            if (ai != null)
            {
                return;
            }
            if (who.GetComponent<Tractor>())
            {
                return;
            }
            if (who.GetComponent<Motorcycle>())
            {
                return;
            }
            if (who.GetComponent<Door>())
            {
                return;
            }
            Rigidbody rb = who.GetComponent<Rigidbody>();
            if (rb && !rb.isKinematic)
            {
                if (!m_LoadedObjects.Contains(rb))
                {
                    m_LoadedObjects.Add(rb);
                }
            }
        };
    }

    /// <summary>
    /// Forgets a leaving body; if it is still dynamic it goes back under DynamicsHolder, while
    /// kinematic ones keep their parent.
    /// </summary>
    public void OnZoneLeft(GameObject zone, GameObject who)
    {
        if (_blockTriggerExit)
        {
            return;
        }

        if (zone == m_LoadZone.gameObject)
        {
            if (who.tag == "Player")
            {
                return;
            }
            
            Rigidbody rb = who.GetComponent<Rigidbody>();
            if (m_LoadedObjects.Contains(rb))
            {
                m_LoadedObjects.Remove(rb);
                if (!rb.isKinematic)
                {
                    rb.transform.SetParent(DynamicsHolder.Instance.transform);
                }
            }
        };
    }

    /// <summary>
    /// Always drops the list entry. A live, save-tracked Item also loses its ID, returns to
    /// DynamicsHolder and gets internal collisions back.
    /// </summary>
    private void RemoveLoadedObjectAt(int idx)
    {
        if (m_LoadedObjects[idx])
        {
            Item item = m_LoadedObjects[idx].gameObject.GetComponent<Item>();

            if (item != null && !item.IgnoreSave)
            {
                _idsOfObjects.Remove(item.SaveID.ToString());
                item.transform.SetParent(DynamicsHolder.Instance.transform);

                Collider col = item.GetComponent<Collider>();
                SetInternalCollisions(col, true);
            }
        }

        m_LoadedObjects.RemoveAt(idx);
    }

    /// <summary>
    /// Walks the loaded list once per Update. A destroyed, inactive or hitched-puller entry is
    /// removed and the method returns, so pruning clears one entry per frame. A dynamic body with
    /// drag under 3 that rests (speed and spin under 0.05) with its bounds centre inside the zone
    /// limits becomes cargo.
    /// </summary>
    private void RefreshLoadedObjects()
    {
        for (int i = 0; i < m_LoadedObjects.Count; ++i)
        {
            if (!m_LoadedObjects[i])
            {
                RemoveLoadedObjectAt(i);
                return;
            }
            if (!m_LoadedObjects[i].gameObject.activeSelf)
            {
                RemoveLoadedObjectAt(i);
                return;
            }
            if (m_HorseAI && m_HorseAI.gameObject == m_LoadedObjects[i].gameObject)
            {
                RemoveLoadedObjectAt(i);
                return;
            }
            if (m_Tractor && m_Tractor.gameObject == m_LoadedObjects[i].gameObject)
            {
                RemoveLoadedObjectAt(i);
                return;
            }
            if (!m_LoadedObjects[i].isKinematic)
            {
                if (m_LoadedObjects[i].drag < 3f)
                {
                    if (m_LoadedObjects[i].velocity.magnitude < 0.05f)
                    {
                        if (m_LoadedObjects[i].angularVelocity.magnitude < 0.05f)
                        {
                            if (IsProperlyPlaced(m_LoadedObjects[i]))
                            {
                                // Motion is zeroed both before and after the switch to kinematic.
                                Utils.ZeroRigidbody(m_LoadedObjects[i]);
                                m_LoadedObjects[i].isKinematic = true;
                                Utils.ZeroRigidbody(m_LoadedObjects[i]);

                                Collider col = m_LoadedObjects[i].GetComponent<Collider>();
                                SetInternalCollisions(col, false);

                                // Lifted 0.03 along the cart's up before being parented to the
                                // zone.
                                m_LoadedObjects[i].transform.position += transform.up * 0.03f;
                                m_LoadedObjects[i].transform.SetParent(m_LoadZone.transform);

                                m_AudioSource_General.PlayOneShot(m_acItemPlacingClips[UnityEngine.Random.Range(0, m_acItemPlacingClips.Length)]);
                                Item item = m_LoadedObjects[i].gameObject.GetComponent<Item>();
                                ItemStack stack = m_LoadedObjects[i].gameObject.GetComponent<ItemStack>();
                                WoodworkItem woodworkItem = m_LoadedObjects[i].GetComponent<WoodworkItem>();

                                bool isItem = (item != null);
                                bool isStack = (stack != null);

                                // Woodwork is checked before Item, so an object that is both is
                                // keyed as tree ID + divider + woodwork ID; items and stacks use
                                // their SaveID.
                                if (woodworkItem != null)
                                {
                                    string s = woodworkItem.TreeCutDown.SaveID.ToString() + _woodWorkDivider + woodworkItem.IDWoodWorkItem;
                                    if (!_idsOfObjects.Contains(s))
                                    {
                                        _idsOfObjects.Add(s);
                                    }
                                    woodworkItem.transform.SetParent(m_LoadZone.transform);
                                }
                                else
                                if (isItem)
                                {
                                    string s = item.SaveID.ToString();
                                    if (!_idsOfObjects.Contains(s))
                                    {
                                        _idsOfObjects.Add(s);
                                    }
                                    item.transform.SetParent(m_LoadZone.transform);
                                }
                                else
                                if (isStack)
                                {
                                    string s = stack.SaveID.ToString();
                                    if (!_idsOfObjects.Contains(s))
                                    {
                                        _idsOfObjects.Add(s);
                                    }
                                    stack.transform.SetParent(m_LoadZone.transform);
                                }

                                // Only items and stacks are handed to the organizer; woodwork
                                // keeps its settled pose.
                                if (isItem || isStack)
                                {
                                    m_LOO.TryToPlace(m_LoadedObjects[i].gameObject);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A kinematic entry with drag above 2.5 becomes dynamic again. Between 2.5 and 3
                // it can settle again once at rest; at 3 or more it stays dynamic.
                if (m_LoadedObjects[i].drag > 2.5f)
                {
                    m_LoadedObjects[i].isKinematic = false;
                }
            }
        }
    }

    /// <summary>
    /// Only bodies not yet under the load zone are shifted; zone children already move with the
    /// cart's transform.
    /// </summary>
    public void OffsetLoadedItems(Vector3 vOff)
    {
        for (int i = 0; i < m_LoadedObjects.Count; i++)
        {
            if (m_LoadedObjects[i] && m_LoadedObjects[i].transform.parent != m_LoadZone.transform)
            {
                m_LoadedObjects[i].transform.position += vOff;
            }
        }
    }

    /// <summary>
    /// Only the collider's bounds centre is tested, so a large object can overhang the limits;
    /// needs a Collider.
    /// </summary>
    private bool IsProperlyPlaced(Rigidbody rb)
    {
        Bounds bounds = rb.GetComponent<Collider>().bounds;
        if (!IsWithinSafetyLimit(bounds.center, "center"))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Normalized dot times magnitude is the plain projection of the offset onto each zone axis. An
    /// offset of 0.4 across, 1.5 along and 0.2 up passes the defaults of 0.6, 2 and −0.5 to 1.5;
    /// 0.7 across fails.
    /// </summary>
    private bool IsWithinSafetyLimit(Vector3 v, string sDbg)
    {
        Vector3 vDelta = v - m_LoadZone.transform.position;
        float fDeltaMagnitude = vDelta.magnitude;

        //across track check
        if (Mathf.Abs(Vector3.Dot(vDelta.normalized, m_LoadZone.transform.right)) * fDeltaMagnitude > m_fLoadZoneSafetyAcross)
        {
            return false;
        }
        //along track check
        if (Mathf.Abs(Vector3.Dot(vDelta.normalized, m_LoadZone.transform.forward)) * fDeltaMagnitude > m_fLoadZoneSafetyAlong)
        {
            return false;
        }
        //vertical check
        float fDeltaUp = Vector3.Dot(vDelta.normalized, m_LoadZone.transform.up) * fDeltaMagnitude;
        if (fDeltaUp > m_fLoadZoneSafetyMaxUp || fDeltaUp < m_fLoadZoneSafetyMinUp)
        {
            return false;
        }
        return true;
    }

    private void Inspect()
    {
        GUIManager.Instance.OpenCartWindow(this, null);
    }

    public GameObject GetGO()
    {
        return gameObject;
    }

    public string GetName()
    {
        return m_sLocName;
    }

    /// <summary>
    /// Counts the carried units per item data across load-zone children, the stacks among them, the
    /// dynamic stack's slot items and its container. Woodwork and livestock items under the load
    /// zone are left out, as the inline comments explain.
    /// </summary>
    public Dictionary<ItemData, int> GetAllCarriedItemDatas()
    {
        Dictionary<ItemData, int> dictItemDatasCount = new Dictionary<ItemData, int>();
        for (int i = 0; i < m_LoadZone.transform.childCount; ++i)
        {
            Transform child = m_LoadZone.transform.GetChild(i);
            Item item = child.GetComponent<Item>();
            if (item != null)
            {
                //skip woodwork here, while they are a part of larger item, it cannot be counted by data because each could be of different quality
                if (item.GetComponent<WoodworkItem>() != null)
                {
                    continue;
                }
                //livestock is also skipped due to both adult and young variant using the same item, requires additional checks
                if (item.GetComponent<LivestockTradeItem>() != null)
                {
                    continue;
                }

                if (dictItemDatasCount.ContainsKey(item.ItemData))
                {
                    dictItemDatasCount[item.ItemData]++;
                }
                else
                {
                    dictItemDatasCount.Add(item.ItemData, 1);
                }
            }
            ItemStack stack = child.GetComponent<ItemStack>();
            if (stack != null)
            {
                foreach(KeyValuePair<Item, int> p in stack.ItemContainer.ContainedItems)
                {
                    if (dictItemDatasCount.ContainsKey(p.Key.ItemData))
                    {
                        dictItemDatasCount[p.Key.ItemData] += p.Value;
                    }
                    else
                    {
                        dictItemDatasCount.Add(p.Key.ItemData, p.Value);
                    }
                }
            }
        }

        // Child items of the dynamic stack that are not keys of its container count one each, and
        // contained items then add their container counts, so nothing is counted twice. Two loose
        // items plus a container entry of 3 of the same data give 5.
        foreach(Item item in m_DynamicStack.GetComponentsInChildren<Item>(true))
        {
            if (m_DynamicStack.ItemContainer.ContainedItems.ContainsKey(item)) continue;
            if (dictItemDatasCount.ContainsKey(item.ItemData))
            {
                dictItemDatasCount[item.ItemData]++;
            }
            else
            {
                dictItemDatasCount.Add(item.ItemData, 1);
            }
        }

        foreach (KeyValuePair<Item, int> p in m_DynamicStack.ItemContainer.ContainedItems)
        {
            if (dictItemDatasCount.ContainsKey(p.Key.ItemData))
            {
                dictItemDatasCount[p.Key.ItemData] += p.Value;
            }
            else
            {
                dictItemDatasCount.Add(p.Key.ItemData, p.Value);
            }
        }

        return dictItemDatasCount;
    }

    /// <summary>
    /// Merges by ItemData: the count is added to the first entry with that data, otherwise a new
    /// entry keyed by this item is appended.
    /// </summary>
    private void AddToItemsInfo(Item item, int count, ref List<ItemFullInfo> infos)
    {
        for (int i = 0; i < infos.Count; i++)
        {
            if (infos[i].Data == item.ItemData)
            {
                infos[i].Count += count;
                return;
            }
        }
        infos.Add(new ItemFullInfo(item, count));
    }

    /// <summary>
    /// Reads the same sources as GetAllCarriedItemDatas without skipping woodwork or livestock.
    /// Results are keyed by the first Item seen per ItemData. Two loose items and a stack holding 3
    /// of the same data give one entry with count 5.
    /// </summary>
    public Dictionary<Item, int> GetAllCarriedItems()
    {
        Dictionary<Item, int> result = new Dictionary<Item, int>();

        List<ItemFullInfo> fullInfos = new List<ItemFullInfo>();

        for (int i = 0; i < m_LoadZone.transform.childCount; ++i)
        {
            Transform child = m_LoadZone.transform.GetChild(i);
            Item item = child.GetComponent<Item>();
            if (item != null)
            {
                AddToItemsInfo(item, 1, ref fullInfos);
            }
            ItemStack stack = child.GetComponent<ItemStack>();
            if (stack != null)
            {
                foreach (KeyValuePair<Item, int> p in stack.ItemContainer.ContainedItems)
                {
                    AddToItemsInfo(p.Key, p.Value, ref fullInfos);
                }
            }
        }

        foreach (Item item in m_DynamicStack.GetComponentsInChildren<Item>(true))
        {
            if (m_DynamicStack.ItemContainer.ContainedItems.ContainsKey(item)) continue;
            AddToItemsInfo(item, 1, ref fullInfos);
        }

        foreach (KeyValuePair<Item, int> p in m_DynamicStack.ItemContainer.ContainedItems)
        {
            AddToItemsInfo(p.Key, p.Value, ref fullInfos);
        }

        for (int i = 0; i < fullInfos.Count; i++)
        {
            result.Add(fullInfos[i].Item, fullInfos[i].Count);
        }

        return result;
    }

    /// <summary>
    /// Takes iCount units of itemData from load-zone stacks and matching loose items in child
    /// order, then from the dynamic stack's container. Any remainder goes to
    /// m_DynamicStack.RemoveItems. Loose items are only collected during the walk and destroyed at
    /// the end. With 5 requested and a first stack holding 3, that stack empties and 2 remain.
    /// </summary>
    public void RemoveAndDestoyItems(ItemData itemData, int iCount)
    {
        List<GameObject> loadedItemsToPut = new List<GameObject>();// objects directly in cart to be yeeted into the stack

        int iTotalCount = iCount;
        for (int i = 0; i < m_LoadZone.transform.childCount; ++i)
        {
            Transform child = m_LoadZone.transform.GetChild(i);

            ItemStack stack = child.GetComponent<ItemStack>();
            if(stack)
            {
                int iStackedCount = stack.ItemContainer.GetNumberOfItems(itemData);
                // A stack holding no more than what is still needed is emptied of that data;
                // otherwise exactly the remainder is taken from it.
                if(iStackedCount <= iTotalCount)
                {
                    stack.ItemContainer.RemoveAndDestroyAllItemsByData(itemData);
                    iTotalCount -= iStackedCount;
                }
                else
                {
                    stack.RemoveItems(itemData, iTotalCount);
                    iTotalCount = 0;
                }
                if(iTotalCount<=0)
                {
                    break;
                }
            }

            Item item = child.GetComponent<Item>();
            if(item)
            {
                // Loose items of other data are passed over without changing the remaining count.
                if (item.ItemData == itemData)
                {
                    loadedItemsToPut.Add(item.gameObject);
                    iTotalCount--;
                }
                if(iTotalCount<=0)
                {
                    break;
                }
            }
        }

        if(iTotalCount>0)
        {
            // Fewer than needed: all are removed and the remainder reduced; otherwise exactly the
            // remainder is removed.
            int iStackCount = m_DynamicStack.ItemContainer.GetNumberOfItems(itemData);
            if (iStackCount < iTotalCount)
            {
                m_DynamicStack.ItemContainer.RemoveAndDestroyAllItemsByData(itemData);
                iTotalCount -= iStackCount;
            }
            else
            {
                m_DynamicStack.ItemContainer.RemoveItemsByData(itemData, iTotalCount);
                iTotalCount = 0;
            }
            m_DynamicStack.RefreshCombinedMesh();
        }

        if (iTotalCount > 0)
        {
            m_DynamicStack.RemoveItems(itemData, iTotalCount);
            m_DynamicStack.RefreshCombinedMesh();
        }

        for (int i = 0; i < loadedItemsToPut.Count; i++)
        {
            Destroy(loadedItemsToPut[i]);
        }

        loadedItemsToPut.Clear();
    }

    /// <summary>
    /// Children are gathered first and reparented afterwards, because moving a child to
    /// DynamicsHolder inside the GetChild loop would shift the indices. Stacks and items are then
    /// switched to their dropped state.
    /// </summary>
    public void AutoDropContents()
    {
        List<Item> items = new List<Item>();
        List<ItemStack> stacks = new List<ItemStack>();

        for (int i = 0; i < m_LoadZone.transform.childCount; ++i)
        {
            Transform child = m_LoadZone.transform.GetChild(i);
            ItemStack stack = child.GetComponent<ItemStack>();
            if(stack)
            {
                stacks.Add(stack);
            }
            Item item = child.GetComponent<Item>();
            if(item)
            {
                items.Add(item);
            }
        }

        foreach (ItemStack stack in stacks)
        {
            stack.InitDropped();
            stack.transform.parent = DynamicsHolder.Instance.transform;
        }

        foreach (Item item in items)
        {
            item.Initialize(Item.ItemState.DROPPED);
            item.transform.parent = DynamicsHolder.Instance.transform;
        }
    }

    public bool EnableSellingDirectly()
    {
        return true;
    }

    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Builds tagged sections in a fixed order. Basic holds position x:y:z|rotation x:y:z:w, Conn
    /// holds horse ID:tractor ID with 0 for none, and Conn2 holds the second horse ID or NULL.
    /// Stack, StackContainer, IDs, Color (paintables joined by &amp;) and, when parts exist, Ints
    /// follow. ReadAdditionaInfoFromSave finds each section by its open and close tags.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string data = "";

        string pos = "Basic>";
        Vector3 v = transform.position;
        pos += v.x + ":" + v.y + ":" + v.z + "|";
        Quaternion q = transform.rotation;
        pos += q.x + ":" + q.y + ":" + q.z + ":" + q.w;
        pos += "<Basic";

        string conn = "Conn>";
        if (m_HorseAI)
        {
            conn += m_HorseAI.SaveID + ":";
        }
        else
        {
            conn += "0:";
        }
        if (m_Tractor)
        {
            conn += m_Tractor.SaveID + ":";
        }
        else
        {
            conn += "0:";
        }
        // Strips the trailing colon: horse 17 and no tractor give Conn>17:0<Conn.
        conn = conn.Substring(0, conn.Length - 1);
        conn += "<Conn";

        string conn2 = "Conn2>";
        if (m_HorseAI2)
        {
            conn2 += m_HorseAI2.SaveID;
        }
        else
        {
            conn2 += "NULL";
        }
        conn2 += "<Conn2";

        string stack = "Stack>";
        stack += m_DynamicStack.GetStoredItemDatasInfo();
        stack += "<Stack";

        string stackContainer = "StackContainer>";
        stackContainer += m_DynamicStack.GetContainerInfo();
        stackContainer += "<StackContainer";

        string ids = "IDs>";
        ids += GetIDInfo();
        ids += "<IDs";

        string sColor = "Color>";
        for (int j = 0; j < _paintables.Count; j++)
        {
            Paintable p = _paintables[j];
            sColor += p.GiveAdditionalInfoSave();
            if (j != _paintables.Count - 1)
            {
                sColor += "&";
            }
        }
        sColor += "<Color";

        data += pos;
        data += conn;
        data += conn2;
        data += stack;
        data += stackContainer;
        data += ids;
        data += sColor;
        if (m_InteractiveParts != null &&  m_InteractiveParts.Length > 0)
        {
            string interactiveParts = "Ints>";
            for (int i = 0; i < m_InteractiveParts.Length; ++i)
            {
                interactiveParts += m_InteractiveParts[i].GetSaveData();
                if (i < m_InteractiveParts.Length - 1)
                {
                    interactiveParts += "&";
                }
            }
            interactiveParts += "<Ints";
            Debug.Log(">>>> " + interactiveParts);
            data += interactiveParts;
        }

        return data;
    }

    /// <summary>
    /// Restores the pose, dynamic stack, paintables and interactive parts at once. The horse,
    /// tractor and cargo IDs are only stored, and PostLoad resolves them. Conn2, StackContainer,
    /// IDs, Color and Ints are optional, while Basic, Conn and Stack are read unconditionally.
    /// Always returns null.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string[] temp = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');

        string[] temp2 = temp[0].Split(':');
        Vector3 vec = new Vector3(Utils.GetFloat(temp2[0]), Utils.GetFloat(temp2[1]), Utils.GetFloat(temp2[2]));

        string[] temp3 = temp[1].Split(':');
        Quaternion quat = new Quaternion(Utils.GetFloat(temp3[0]), Utils.GetFloat(temp3[1]), Utils.GetFloat(temp3[2]), Utils.GetFloat(temp3[3]));

        transform.position = vec;
        transform.rotation = quat;

        string[] conn = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');
        m_iHorseID = int.Parse(conn[0]);
        m_iTractorID = int.Parse(conn[1]);

        if (info.Contains("Conn2>"))
        {
            string conn2 = Utils.ExtractString(info, "Conn2>", "<Conn2");
            // NULL leaves m_iHorseID2 at 0, so PostLoad connects no second horse.
            if (conn2 != "NULL")
            {
                m_iHorseID2 = int.Parse(conn2);
            }
        }

        string stack = Utils.ExtractString(info, "Stack>", "<Stack");
        m_DynamicStack.SetupFromData(stack);

        if (info.Contains("StackContainer>"))
        {
            string stackContainer = Utils.ExtractString(info, "StackContainer>", "<StackContainer");
            m_DynamicStack.SetupContainerFromData(stackContainer);
        }

        if (info.Contains("IDs>"))
        {
            _infoForPostLoad = Utils.ExtractString(info, "IDs>", "<IDs");
        }
        else
        {
            // The NULL sentinel makes PostLoad skip cargo restoration.
            _infoForPostLoad = "NULL";
        }

        if (_paintables != null && _paintables.Count > 0 && info.Contains("Color>"))
        {
            // Colors are applied to paintables by index, and each paintable runs its PostLoad
            // right after.
            string[] sColors = Utils.ExtractString(info, "Color>", "<Color").Split('&');
            for (int j = 0; j < sColors.Length; j++)
            {
                _paintables[j].ReadAdditionaInfoFromSave(sColors[j]);
                _paintables[j].PostLoad();
            }
        }

        if (m_InteractiveParts != null && m_InteractiveParts.Length > 0 && info.Contains("Ints>"))
        {
            string interactiveInfo = Utils.ExtractString(info, "Ints>", "<Ints");
            string[] interactiveVals;
            // Split only when & is present; a single part's data is used whole.
            if(interactiveInfo.Contains("&"))
            {
                interactiveVals = interactiveInfo.Split('&');
            }
            else
            {
                interactiveVals = new string[1] { interactiveInfo };
            }
            for (int i = 0; i < interactiveVals.Length; ++i)
            {
                m_InteractiveParts[i].SetupFromData(interactiveVals[i]);
            }
        }

        return null;
    }

    /// <summary>
    /// Joins IDs with _divider and trims the trailing one, so 12 and 34 become 12, divider, 34. An
    /// empty list yields NULL, the same sentinel PostLoad checks.
    /// </summary>
    private string GetIDInfo()
    {
        string s = null;
        foreach (string item in _idsOfObjects)
        {
            s += item + _divider;
        }
        if (s == null)
        {
            return "NULL";
        }
        else
        {
            s = s.Remove(s.Length - _divider.Length, _divider.Length);
            return s;
        }
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    /// <summary>
    /// Reconnects from stored IDs. The horse comes first, a tractor only when no horse ID was
    /// saved, then the second horse, which needs the first. Interactive parts and the stack mesh
    /// refresh next. Each cargo ID is then resolved, parented to the zone, made kinematic and kept
    /// out of internal collisions, and missing objects are logged.
    /// </summary>
    public void PostLoad()
    {
        if (m_iHorseID != 0)
        {
            MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID);
            if (mb != null)
            {
                AIHorseV2_0 ai = mb.gameObject.GetComponent<AIHorseV2_0>();
                if (ai != null)
                {
                    SetupHorse(ai);
                }
            }
        }
        else
        if (m_iTractorID != 0)
        {
            MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);
            if (mb != null)
            {
                Tractor tr = mb.gameObject.GetComponent<Tractor>();
                if (tr != null)
                {
                    SetupTractor(tr);
                }
            }
        }

        if (m_iHorseID2 != 0)
        {
            MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID2);
            if (mb != null)
            {
                AIHorseV2_0 ai = mb.gameObject.GetComponent<AIHorseV2_0>();
                if (ai != null)
                {
                    SetupSecondHorse(ai);
                }
            }
        }

        if(m_InteractiveParts != null && m_InteractiveParts.Length > 0)
        {
            for (int i = 0; i < m_InteractiveParts.Length; ++i)
            {
                m_InteractiveParts[i].PostLoad();
            }
        }

        m_DynamicStack.RefreshCombinedMesh();

        if (_infoForPostLoad == "NULL")
        {
            return;
        }
        string[] itemsToLoad = _infoForPostLoad.Split(new string[1] { _divider }, StringSplitOptions.None);

        // The tracked IDs are rebuilt from the saved string, skipping duplicates.
        _idsOfObjects.Clear();
        foreach (string item in itemsToLoad)
        {
            if (!_idsOfObjects.Contains(item))
            {
                _idsOfObjects.Add(item);
            }
            if (item.Contains(_woodWorkDivider))
            {
                string[] data = item.Split(new string[1] { _woodWorkDivider }, StringSplitOptions.None);
                int woodId = Utils.StringToInt(data[0]);
                int woodworkId = Utils.StringToInt(data[1]);
                MonoBehaviour treeMb = SaveFileManager.Instance.GetSaveObjectByID(woodId);
                TreeCutDown tree = treeMb != null ? treeMb.GetComponent<TreeCutDown>() : null;
                if (tree != null)
                {
                    WoodworkItem woodworkItem = tree.GetWoodWorkItemByID(woodworkId);
                    if (woodworkItem != null)
                    {
                        woodworkItem.transform.SetParent(m_LoadZone.transform);
                        Collider col = woodworkItem.GetComponent<Collider>();
                        SetInternalCollisions(col, false);
                        Rigidbody rb = woodworkItem.GetComponent<Rigidbody>();
                        if (rb != null)
                        {
                            rb.isKinematic = true;
                        }
                        else
                        {
                            Debug.LogError("Error: woodwork (ID:" + woodworkId + ") of tree (ID:" + woodId + ") has no rigidbody!");
                        }
                    }
                    else
                    {
                        Debug.LogError("Error: woodwork (ID:" + woodworkId + ") of tree (ID:" + woodId + ") not found!");
                    }
                }
                else
                {
                    Debug.LogError("Error: tree (ID:" + woodId + ") not found!");
                }
            }
            else
            {
                int id = Utils.StringToInt(item);
                MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(id);
                if (mb != null)
                {
                    Transform t = mb.transform;
                    t.SetParent(m_LoadZone.transform);
                    Collider col = t.GetComponent<Collider>();
                    SetInternalCollisions(col, false);
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        rb.isKinematic = true;
                    }
                    else
                    {
                        Debug.LogError("Error: transform (ID:" + id + ") has no rigidbody!");
                    }
                }
                else
                {
                    Debug.LogError("Error: save object not found, ID:" + id);
                }
            }
        }
    }

    /// <summary>
    /// Opens the save bracket: zone events are blocked and every load-zone child moves to
    /// DynamicsHolder. The loop runs from the last child because each reparent removes an entry
    /// from the zone's child list. PostSave must follow.
    /// </summary>
    public void PreSave()
    {
        _blockTriggerExit = true;
        for (int i = m_LoadZone.transform.childCount - 1; i >= 0; i--)
        {
            Transform t = m_LoadZone.transform.GetChild(i);
            t.SetParent(DynamicsHolder.Instance.transform);
        }
    }

    /// <summary>
    /// Puts each tracked cargo ID back under the load zone, resolving woodwork through its tree.
    /// Former children not in _idsOfObjects stay under DynamicsHolder. The block is lifted last so
    /// zone events cannot alter the lists mid-loop.
    /// </summary>
    public void PostSave()
    {
        foreach (string item in _idsOfObjects)
        {
            if (item.Contains(_woodWorkDivider))
            {
                string[] data = item.Split(new string[1] { _woodWorkDivider }, StringSplitOptions.None);
                int woodId = Utils.StringToInt(data[0]);
                int woodworkId = Utils.StringToInt(data[1]);
                MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(woodId);
                if (mb != null)
                {
                    TreeCutDown tree = mb.GetComponent<TreeCutDown>();
                    if (tree != null)
                    {
                        WoodworkItem woodworkItem = tree.GetWoodWorkItemByID(woodworkId);
                        if (woodworkItem != null)
                        {
                            woodworkItem.transform.SetParent(m_LoadZone.transform);
                        }
                        else
                        {
                            Debug.Log("Exception: Cart, WoodworkItem not found, id '" + woodId + "' on tree '" + tree.name + "'");
                        }
                    }
                    else
                    {
                        Debug.Log("Exception: Cart, TreeCutDown not found, id '" + woodId + "'");
                    }
                }
                else
                {
                    Debug.Log("Exception: Cart, MB not found, id '" + woodId + "'");
                }
            }
            else
            {
                MonoBehaviour mb = SaveFileManager.Instance.GetSaveObjectByID(Utils.StringToInt(item));
                if (mb)
                {
                    mb.transform.SetParent(m_LoadZone.transform);
                }
                else
                {
                    Debug.Log("Warning: Cart, cannot find object by ID " + item);
                }
            }
        }

        _blockTriggerExit = false;
    }

    /// <summary>
    /// Called from Start to obtain this cart's SaveID.
    /// </summary>
    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public Vector3 GetVelocity()
    {
        return m_RB.velocity;
    }

    /// <summary>
    /// Cached in FixedUpdate while active, 0 after deactivation.
    /// </summary>
    public float GetFlatVelocity()
    {
        return m_fFlatVelocity;
    }

    /// <summary>
    /// Updated only while a horse is hitched; otherwise it keeps the last measured value.
    /// </summary>
    public float GetHorseDistance()
    {
        return m_fToHorse;
    }

    public bool IsFallenOver()
    {
        return m_bFallenOver;
    }

    /// <summary>
    /// A distance of 2.3 against the default limit of 2 gives true.
    /// </summary>
    public bool IsHorseTooFar()
    {
        return m_fToHorse >= m_fMaxHorseDistance;
    }

    /// <summary>
    /// Writes all collider names as one comma-separated debug line.
    /// </summary>
    private void Log(ref Collider[] cols)
    {
        string s = "Collider list:\n";
        foreach (Collider c in cols)
        {
            s += c.name + ",";
        }
        Debug.Log(s);
    }
}
