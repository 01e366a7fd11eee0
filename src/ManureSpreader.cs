/*
 * Simulates a towed manure spreader. It can be hitched to either a tractor or a horse through a
 * SpringJoint that is added to the puller. It fills from buckets, containers or barrels, and
 * fertilizes the ground while it moves forward. GetInteractions offers connect, detach, pour, fill
 * and clear actions, and the external command list switches spreading between SpreadingOn and
 * SpreadingOff. Update measures forward travel and calls SpreadNow at distance intervals, with
 * each call using one unit of content. FixedUpdate drags a tractor while spreading, and LateUpdate
 * animates the wheels, heap, rotors, stripes and reins. Save data holds the pose, the puller IDs
 * and the contents, and PostLoad reattaches the puller.
 */
using MalbersAnimations.Controller;
using System.Collections.Generic;
using UnityEngine;

// Manure spreader.
// Can pull one horse type entity or one tractor at the same time.
// While spreading behind a tractor, a drag force is applied to the tractor.

public class ManureSpreader : Vehicle, IInteractive, IJointConnectee, IFarmingMachine, ISaveObject
{
    [HeaderAttribute("General")]
    [SerializeField] private Animator m_Animator;
    [SerializeField]    private WheelCollider[] m_WheelColliders;
    [SerializeField]    private Transform[] m_Wheels;
    [SerializeField]    private Transform m_tPlayerSeat;
    [SerializeField]    private Transform m_tSeatExitPoint;
    [SerializeField]    private Transform m_tCenterOfMass;
    [SerializeField]    private Transform m_tConnectionCheckPoint;
    [SerializeField]    private Transform m_tSpreadingCenter;
    [SerializeField]    private Transform userTransform;
    [SerializeField]    private Sprite m_DriveUIIcon;
    /// <summary>
    /// Converts rigidbody speed into the animator Speed value, which also drives loop volume and
    /// particles. With 0.5, a speed of 4 m/s gives 2.
    /// </summary>
    [SerializeField] private float m_fMovementSpeedMul = 0.5f;
    [SerializeField] public float m_fMinHorseDistance = 1.2f;
    /// <summary>
    /// IsHorseTooFar returns true once the distance measured by UpdateElements reaches this value.
    /// </summary>
    [SerializeField] public float m_fMaxHorseDistance = 3f;
    /// <summary>
    /// Units added per poured bucket. With 1, a capacity of 1000 needs 1000 buckets, and each
    /// SpreadNow call uses one unit.
    /// </summary>
    [SerializeField] private int m_iFillPerBucket = 1;

    /// <summary>
    /// Awake copies each emitter's starting rateOverTimeMultiplier into m_fFXRates, so Update can
    /// scale each emitter relative to its own authored rate.
    /// </summary>
    [SerializeField] public ParticleSystem[] m_FX;
    /// <summary>
    /// Blend shape 0 gets the content amount clamped to 0..100, so the heap looks full at 100 units
    /// or more.
    /// </summary>
    [SerializeField] private SkinnedMeshRenderer m_ManureHeap;

    [HeaderAttribute("Audio")]
    [SerializeField]    private AudioSource m_AudioSourceLoop;
    [SerializeField]    private AudioSource m_AudioSourceGeneral;
    [SerializeField]    private AudioClip m_acConnectClip;
    [SerializeField]    private AudioClip[] m_LiquidPourSounds;

    [HeaderAttribute("Spreading")]
    [SerializeField]    private float m_fSpreadDistanceInterval = 0.5f;
    /// <summary>
    /// Half extents of the fertilized rectangle around m_tSpreadingCenter. They are passed to
    /// CropManager, and OnDrawGizmosSelected draws the rectangle's edges with them.
    /// </summary>
    [SerializeField]    private float m_fSpreadingHalfWidth = 3f;
    [SerializeField]    private float m_fSpreadingHalfDepth = 0.7f;
    [SerializeField] private int m_iMaxCapacity = 1000;
    /// <summary>
    /// Multiplies the horizontal velocity of the tractor's rear connector. At 2 m/s this gives a
    /// 2000 N force against the motion on each physics step.
    /// </summary>
    [SerializeField] private float m_fDragForceWhenSpreading = 1000f;

    [HeaderAttribute("Stripes")]
    [SerializeField]    private Transform m_RotorHorse;
    [SerializeField]    private Transform m_RotorTractor;
    [SerializeField]    private Transform m_StripeLeft;
    [SerializeField]    private Transform m_StripeRight;
    /// <summary>
    /// The hang curve maps stripe length to the downward sag of the midpoint. The bend curve maps
    /// the signed horse angle to a sideways bow.
    /// </summary>
    [SerializeField]    private AnimationCurve m_StripeHangeCurve;
    [SerializeField]    private AnimationCurve m_StripeBendCurve;
    [SerializeField]    private GameObject m_Reins;
    [SerializeField]    private Transform m_tReinsHandsTarget;

    private bool m_bActive;
    /// <summary>
    /// Stop sets this only while an MAnimal is attached; SetActive(true) clears it.
    /// </summary>
    private bool m_bStop            = false;

    private Vector3 m_vMovementOffset   = Vector3.zero;
    /// <summary>
    /// Position at the last spread; Update measures travel from here.
    /// </summary>
    private Vector3 m_vPrevPos          = Vector3.zero;
    private GameObject m_User;

    private Transform m_tInitialParent;
    private Rigidbody m_RB;
    private SpringJoint m_SJoint;

    /// <summary>
    /// Starts as Manure. Pouring, auto-filling and loading overwrite it with the source's type.
    /// </summary>
    private Fluid.Type m_iContentType   = Fluid.Type.Manure;
    private AIHorseV2_0 m_HorseAI       = null;
    private Tractor m_Tractor;

    private MAnimal m_MAnimal;
    private GameObject m_ManualPuller   = null;
    private AnimalCustomPathRootmotion m_CustomPath;
    /// <summary>
    /// Animator parameter hashes are computed once, so the per-frame setters pass ints instead of
    /// strings.
    /// </summary>
    private int _speedFloatAnimator     = Animator.StringToHash("Speed");
    private int _SpreaderOnBoolAnimator = Animator.StringToHash("On");
    private bool m_bFallenOver;

    private bool m_bSpreadingNow;
    private float m_fSpreadingSpeed;
    private VehicleConnectionLimitter m_VCL;
    private float m_fMovementSpeed;

    /// <summary>
    /// Content units. The fill paths cap this at m_iMaxCapacity, and SpreadNow only decrements it
    /// while it is above zero.
    /// </summary>
    private int m_iContentAmount;

    /// <summary>
    /// UpdateElements fills these each frame while a horse is hitched, and the IJointConnectee
    /// getters read them.
    /// </summary>
    private float m_fToHorse;
    private Vector3 m_vToHorse          = Vector3.zero;
    private float m_fHorseAngle;
    private int m_iHorseDir;
    private float m_fHorseAngularDot;

    private Transform m_StripeEndpoint_L, m_StripeEndpoint_R;
    private Transform m_StripeMidpoint_L, m_StripeMidpoint_R;
    private Transform m_CollarConnection_L, m_CollarConnection_R;

    private Transform m_ReinsHeadPoint_L, m_ReinsHeadPoint_R;
    private Transform m_ReinsMidpoint_L, m_ReinsMidpoint_R;
    private Transform m_ReinsHandsPoint;
    private Transform m_tReinsHeadTarget_L, m_tReinsHeadTarget_R;

    /// <summary>
    /// While active, Update clears this list and adds one entry each frame: SpreadingOff while
    /// spreading, SpreadingOn otherwise. OnExternalCommand reads the list by index.
    /// </summary>
    private List<string> m_sCommands = new List<string>();

    /// <summary>
    /// Puller save IDs read from a save, where 0 means none; PostLoad resolves them.
    /// </summary>
    private int m_iHorseID;
    private int m_iTractorID;

    public Transform UserTransform
    {
        get { return userTransform; }
    }
    protected override void Awake()
    {
        base.Awake();

        m_RB = GetComponent<Rigidbody>();
        // The marker's localPosition is used as rigidbody-local space, which matches only when the
        // marker sits directly under this transform.
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;
        m_VCL = GetComponent<VehicleConnectionLimitter>();
        // Starts detached. The limiter is off, and the spreader arm, stripes, reins and both
        // rotors stay hidden until a puller is set up.
        m_VCL.Disable();

        SetSpreaderDown(false);
        ShowStripes(false);
        ShowReins(false);

        m_RotorTractor.gameObject.SetActive(false);
        m_RotorHorse.gameObject.SetActive(false);

        // Update overwrites each emitter's rateOverTimeMultiplier every frame, so the authored
        // rates must be captured here first.
        m_fFXRates = new float[m_FX.Length];
        for(int i = 0; i < m_FX.Length; i++)
        {
            m_fFXRates[i] = m_FX[i].emission.rateOverTimeMultiplier;
        }
    }
    void Start()
    {
        // Asks SaveFileManager to assign this object a save ID.
        SendRequestID();
    }
    private float[] m_fFXRates;
    void Update()
    {
        // Spreading
        if (m_bActive)
        {
            // Cleared first so the list holds only the one command that fits the current state.
            m_sCommands.Clear();

            if (m_bSpreadingNow)
            {
                // Get travelled distance
                m_vMovementOffset = transform.position - m_vPrevPos;

                // Only count forward movement
                if (Vector3.Dot(m_vMovementOffset.normalized, transform.forward) > 0)
                {
                    // Spread at intervals according to travelled distance
                    if (m_vMovementOffset.magnitude >= m_fSpreadDistanceInterval)
                    {
                        // The baseline moves only when a spread happens, so short steps add up.
                        // With an interval of 0.5 and 0.2 per frame, the third frame reaches 0.6
                        // and spreads.
                        m_vPrevPos = transform.position;

                        SpreadNow();
                    }

                    // Speed counts only when moving forward. Reversing or standing still sets it
                    // to 0, which mutes the loop sound and stops the particles.
                    m_fMovementSpeed = GetVelocity().magnitude * m_fMovementSpeedMul;
                }
                else
                {
                    m_fMovementSpeed = 0;
                }

                m_Animator.SetFloat(_speedFloatAnimator, m_fMovementSpeed);
                // Volume rises linearly to 0.5 at speed 3, so speed 1.5 gives 0.25.
                m_AudioSourceLoop.volume = 0.5f * Mathf.Clamp01(m_fMovementSpeed / 3f);

                // While spreading, the offered command switches spreading off.
                m_sCommands.Add("SpreadingOff");

                for(int i = 0; i < m_FX.Length; i++)
                {
                    ParticleSystem.EmissionModule em = m_FX[i].emission;
                    // Each emitter ramps from 0 at speed 0.2 up to its full authored rate at speed
                    // 1.2. At speed 0.7 it emits half its rate.
                    em.rateOverTimeMultiplier = Mathf.Lerp(0f, m_fFXRates[i], Mathf.Clamp01(m_fMovementSpeed - 0.2f));
                }
            }
            else 
            {
                m_sCommands.Add("SpreadingOn");
            }
        }

        if(m_HorseAI != null)
            UpdateElements();


        // Checked every frame whether or not the spreader is active.
        CheckIfFallenOver();
    }
    private Vector3 m_vVel = Vector3.zero;
    void LateUpdate()
    {
        if (m_bActive)
        {
            // smoothDeltaTime times degrees per radian. Contact speed divided by radius gives
            // radians per second, so 2 m/s on a 0.5 radius is 4 rad/s, about 229 degrees per
            // second. m_Wheels must match m_WheelColliders in length and order.
            float anglePerSecond = Time.smoothDeltaTime * 57.29578f;

            for(int w = 0; w < m_WheelColliders.Length; w++)
            {
                // Velocity is sampled one radius below the collider centre along the spreader's
                // up, near the ground contact. Only its component along the spreader's forward
                // turns the mesh.
                m_vVel = m_RB.GetPointVelocity(m_WheelColliders[w].transform.position - (transform.up * m_WheelColliders[w].radius));
                m_fVel = Vector3.Dot(m_vVel, transform.forward);

                m_Wheels[w].Rotate(Vector3.right * (m_fVel * anglePerSecond / m_WheelColliders[w].radius));
            }
        }

        // Runs even while inactive, so the heap follows fills made while parked.
        m_ManureHeap.SetBlendShapeWeight(0, Mathf.Clamp(m_iContentAmount, 0, 100));

        if (m_HorseAI)
        {
            // The rotor faces the average of the puller's and the spreader's forward directions,
            // halfway between their headings. A hitched horse is handled before a tractor.
            Vector3 vDir = 0.5f * (m_HorseAI.transform.forward + transform.forward);
            m_RotorHorse.rotation = Quaternion.LookRotation(vDir.normalized, transform.up);

            UpdateStripes();
            UpdateReins();
        }
        else if (m_Tractor)
        {
            Vector3 vDir = 0.5f * (m_Tractor.transform.forward + transform.forward);
            m_RotorTractor.rotation = Quaternion.LookRotation(vDir.normalized, transform.up);
        }
    }
    private float m_fVel;
    private Vector3 m_vConnectorSpeed = Vector3.zero;
    void FixedUpdate()
    {
        if (m_bActive)
        {
            if (m_bSpreadingNow && m_Tractor)
            {
                m_vConnectorSpeed = m_Tractor.GetRB.GetPointVelocity(m_Tractor.RearConnector.position);
                m_vConnectorSpeed.y = 0f;

                // The force opposes the connector's horizontal velocity and grows linearly with
                // it, so a stationary tractor gets no drag.
                m_Tractor.GetRB.AddForce(-m_fDragForceWhenSpreading * m_vConnectorSpeed);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        if(m_tSpreadingCenter != null)
        {
            // Draws the back and front edges of the rectangle that SpreadNow fertilizes.
            Gizmos.DrawLine(m_tSpreadingCenter.position - transform.right * m_fSpreadingHalfWidth - transform.forward * m_fSpreadingHalfDepth,
                m_tSpreadingCenter.position + transform.right * m_fSpreadingHalfWidth - transform.forward * m_fSpreadingHalfDepth);
            Gizmos.DrawLine(m_tSpreadingCenter.position - transform.right * m_fSpreadingHalfWidth + transform.forward * m_fSpreadingHalfDepth,
                m_tSpreadingCenter.position + transform.right * m_fSpreadingHalfWidth + transform.forward * m_fSpreadingHalfDepth);
        }
    }
    /// <summary>
    /// Reverses SetUpPlayer. It re-enables input, physics and the collider, moves the player to t
    /// and reparents them to the parent saved earlier. It needs m_User and m_tInitialParent set by
    /// SetUpPlayer.
    /// </summary>
    private void RestorePlayerAt(Transform t)
    {
        // Return player movement control
        m_User.GetComponent<InputBasedMovementController>().enabled = true;
        m_User.GetComponent<Rigidbody>().isKinematic = false;
        m_User.GetComponent<CapsuleCollider>().enabled = true;

        m_User.transform.position = t.position;
        m_User.transform.rotation = t.rotation;
        m_User.transform.SetParent(m_tInitialParent, true);
        CameraController.Instance.ResetRotation();
    }
    void Reset()
    {
        m_bFallenOver = false;
        // Used by the ResetVehicle interaction. It clears the flip flag and stands the spreader
        // upright facing world forward.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    private void CheckIfFallenOver()
    {
        // Detect if flipped
        m_bFallenOver = transform.up.y <= 0.2f;
        // Flipped once local up has a world y of 0.2 or less, a tilt of about 78 degrees. Only a
        // horse is unhitched here; a tractor stays connected.
        if(m_bFallenOver)
        {
            if(m_HorseAI)
            {
                DisconnectHorse();
            }
        }
    }
    private void ClearContents()
    {
        m_iContentAmount = 0;
    }
    private void TryToPourFromBucket()
    {
        // GetInteractions offers this only while the player holds a bucket with contents. Pouring
        // is allowed when the tank is empty or the bucket holds the same fluid, and a full tank
        // refuses.
        Bucket bucket = Player.Instance.GetComponent<BucketHoldingBehaviour>().GetBucket();

        if (IsEmpty() || bucket.IsFilledWith(m_iContentType))
        {
            if (m_iContentAmount < m_iMaxCapacity)
            {
                PourFromBucket(bucket);
            }
            else
            {
                Player.Instance.SpeakAbility.Speak("CantPourMore");
            }
        }
        else
        {
            // The message appends the fluid type already in the tank.
            Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iContentType, 3f);
        }
    }
    private void PourFromBucket(Bucket b)
    {
        // The type comes from the bucket, and the amount grows by m_iFillPerBucket with any excess
        // above capacity dropped. The bucket is emptied afterwards.
        m_iContentType = b.Content;
        m_iContentAmount += m_iFillPerBucket;

        if (m_iContentAmount > m_iMaxCapacity)
            m_iContentAmount = m_iMaxCapacity;

        PlayRandomPourSound(m_iContentType);

        b.OnEmptied();
    }
    private void TryToAutoFill()
    {
        BucketHoldingBehaviour bucketHolding = Player.Instance.GetComponent<BucketHoldingBehaviour>();
        if(bucketHolding == null)
        {
            Player.Instance.SpeakAbility.Speak("Require_EmptyBucket");
            return;
        }

        Bucket b = bucketHolding.GetBucket();
        // The held bucket must be empty or hold this tank's fluid before any source is searched.
        if(b.HasContents() && !b.IsFilledWith(m_iContentType))
        {
            Player.Instance.SpeakAbility.Speak("Require_EmptyBucket");
            return;
        }


        // Every collider within 3 units is checked in turn. For each one, a ManureContainer with
        // content is tried before a FluidBarrel.
        Collider[] a = Physics.OverlapSphere(transform.position, 3f);
        ManureContainer container = null;
        FluidBarrel barrel = null;

        foreach(Collider c in a)
        {
            container = c.gameObject.GetComponentInParent<ManureContainer>();
            if (container != null && container.Fill > 0f)
            {
                if (container.ActualContents == m_iContentType || IsEmpty())
                {
                    // The source object is handed to AutoFillManureSpreaderActivity, which the
                    // player is forced into.
                    Player.Instance.ForceSetActivity(typeof(AutoFillManureSpreaderActivity), container.gameObject);
                    PlayRandomPourSound(m_iContentType);
                }
                else
                {
                    Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iContentType, 3f);
                }
                // The first non-empty source found ends the search, whether or not its fluid
                // matched.
                return;
            }


            barrel = c.gameObject.GetComponentInParent<FluidBarrel>();
            if(barrel != null && barrel.Fill > 0)
            {
                if (barrel.ContentType == m_iContentType || IsEmpty())
                {
                    Player.Instance.ForceSetActivity(typeof(AutoFillManureSpreaderActivity), barrel.gameObject);
                    PlayRandomPourSound(m_iContentType);
                }
                else
                {
                    Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("CantMixFluids") + m_iContentType, 3f);
                }
                return;
            }
        }

        // Reached only when no nearby collider belonged to a source with content.
        Player.Instance.SpeakAbility.Speak("NoAutoFillTargetInRange");
    }

    private void TryToConnect()
    {
        Tractor tractor = null;
        AIHorseV2_0 horse = null;
        // The tractor is tried first, so when both a tractor and a horse qualify the tractor is
        // hitched.
        if (TryToConnectTractor(ref tractor))
        {
            SetupTractor(tractor);
        }
        else if (TryToConnectHorse(ref horse))
        {
            SetupHorse(horse);
        }
        else
        {
            Debug.Log("There is no pulling entity");
            Player.Instance.SpeakAbility.Speak("Cart_NoHorse");
            return;
        }
    }
    private bool TryToConnectTractor(ref Tractor tractor)
    {
        // Delegates the search to Tractor, passing the check point, this transform, the current
        // tractor and the limits 2 and 30. A result counts only if it has no connectee yet.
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
        // Rejected when its heading differs too much; see ValidateTractor.
        if (!ValidateTractor(tractor))
            return;

        m_Tractor = tractor;
        m_Tractor.OnConnectedWith(gameObject);

        // The joint is added to the tractor and pulls this rigidbody through fixed anchors.
        // maxDistance 0.1 with spring 10000 keeps the hitch nearly tight. DisconnectTractor
        // destroys the joint.
        m_SJoint = m_Tractor.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = tractor.RearConnector.localPosition;
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0, 0.56f, 4.4f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000f;
        m_SJoint.damper = 1000f;
        m_SJoint.minDistance = 0f;
        m_SJoint.maxDistance = 0.1f;

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_fSpreadingSpeed = 0f;
        m_AudioSourceLoop.volume = 0f;
        // Activates the spreader, which releases the brakes and resets the travel baseline. The
        // limiter then tracks the tractor's rear connector.
        SetActive(true, null);

        m_VCL.Enable(m_Tractor.transform, m_Tractor.RearConnector, false);

        m_RotorTractor.gameObject.SetActive(true);
    }

    private void SetupHorse(AIHorseV2_0 ai)
    {
        if (!ValidateHorse(ai))
            return;

        // Unlike SetupTractor, this does not call SetActive, so m_bActive keeps its previous
        // value.
        m_HorseAI = ai;
        m_HorseAI.OnConnectedWith(gameObject);
        m_HorseAI.StopLeadingAnimal();
        m_CustomPath = ai.GetComponent<AnimalCustomPathRootmotion>();
        m_MAnimal = ai.GetComponent<MAnimal>();
        // Like the tractor hitch, the joint sits on the horse with fixed anchors and a 0.1 maximum
        // stretch.
        m_SJoint = m_HorseAI.gameObject.AddComponent<SpringJoint>();
        m_SJoint.autoConfigureConnectedAnchor = false;
        m_SJoint.anchor = new Vector3(0.33f, 0.55f, -0.3f);
        m_SJoint.connectedBody = m_RB;
        m_SJoint.connectedAnchor = new Vector3(0, 0.5f, 4.3f);
        m_SJoint.enablePreprocessing = false;
        m_SJoint.spring = 10000f;
        m_SJoint.damper = 1000f;
        m_SJoint.minDistance = 0f;
        m_SJoint.maxDistance = 0.1f;

        
        // The horse AI and the custom path stay disabled while hitched, and DisconnectHorse
        // switches them back on.
        if (m_HorseAI != null)
            m_HorseAI.enabled = false;
        if(m_CustomPath != null)
        {
            m_CustomPath.CanMove = true;
            m_CustomPath.enabled = false;
            m_CustomPath.SetSpeedSetID(1);
        }

        m_fSpreadingSpeed = 0f;
        m_AudioSourceLoop.volume = 0f;
        m_Animator.SetFloat(_speedFloatAnimator, m_fSpreadingSpeed);

        // SetupStripes has to run before UpdateStripes, which reads the transforms it caches.
        SetupStripes();
        ShowStripes(true);

        m_RotorHorse.gameObject.SetActive(true);
        UpdateStripes();

        m_VCL.Enable(m_HorseAI.transform, m_HorseAI.RearConnector, true);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);
    }

    public void DisconnectHorse()
    {
        // Clear joint
        Destroy(m_SJoint);
        m_SJoint = null;

        if(m_HorseAI)
        {
            m_HorseAI.enabled = true;
            m_HorseAI.OnDisconnected();
        }

        if(m_CustomPath)
        {
            m_CustomPath.CanMove = false;
            m_CustomPath.enabled = true;
            m_CustomPath.SetSpeedSetID(1);
        }

        m_HorseAI = null;
        m_CustomPath = null;
        m_MAnimal = null;
        
        ShowStripes(false);

        m_RotorHorse.gameObject.SetActive(false);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_VCL.Disable();
    }

    public void DisconnectTractor()
    {
        // Clear joint
        Destroy(m_SJoint);
        m_SJoint = null;

        // Requires a hitched tractor, since m_Tractor is dereferenced. GetInteractions and
        // AutoDisconnect call it only then.
        m_Tractor.Connectee = null;
        m_Tractor = null;

        // Deactivating brakes the wheels, raises the spreader arm and hides the reins.
        SetActive(false, null);

        m_RotorTractor.gameObject.SetActive(false);

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acConnectClip);

        m_VCL.Disable();
    }

    private bool ValidateHorse(AIHorseV2_0 ai)
    {
        // Check the vector angle between horse and spreader
        if (Vector3.Dot(ai.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongHorsePositioning");
            return false;
        }
        if(ai.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Dead)
        {
            Player.Instance.SpeakAbility.Speak("Cart_HorseDead");
            return false;
        }

        return true;
    }

    private bool ValidateTractor(Tractor tractor)
    {
        if (Vector3.Dot(tractor.transform.forward, transform.forward) <= 0.5f)
        {
            Player.Instance.SpeakAbility.Speak("Cart_WrongTractorPositioning");
            return false;
        }

        return true;
    }

    public AIHorseV2_0 Horse
    {
        get { return m_HorseAI; }
    }

    public override void SetActive(bool b, Transform tUser)
    {
        base.SetActive(b, tUser);
        m_bActive = b;

        m_Animator.SetFloat(_speedFloatAnimator, 0);

        foreach (WheelCollider wheel in m_WheelColliders)
        {
            // Active wheels get a tiny motor torque and no brake. Inactive wheels get a brake
            // torque of 100, so the parked spreader holds still.
            wheel.motorTorque = b ? 0.00001f : 0.0f;
            wheel.brakeTorque = b ? 0.0f : 100.0f;
        }

        // On player controlling action
        if (tUser != null)
        {
            // A user is passed only when the player takes the seat, and SetUpPlayer then seats
            // them.
            m_User = tUser.gameObject;
            SetUpPlayer();
        }

        // On start and stop refresh previous position
        if (b)
        {
            // Resetting the baseline on start means distance covered while inactive never triggers
            // a spread.
            m_bStop = false;
            m_vPrevPos = transform.position;
            m_vMovementOffset = Vector3.zero;
        }
        else
        {
            SetSpreaderDown(false);
            ShowReins(false);
        }
    }

    public void Stop()
    {
        m_bStop = true;
        // The flag stays set only while an MAnimal is attached.
        if (m_MAnimal == null)
        {
            m_bStop = false;
        }
    }

    private void UpdateElements()
    {
        Vector3 vFront = m_HorseAI.transform.forward;
        Vector3 vSelfFront = transform.forward;
        // Headings are flattened to horizontal before comparing. The angle is unsigned in 0..180.
        // The direction is +1 when the horse is on the right, -1 on the left, and +1 dead ahead,
        // because Mathf.Sign(0) is 1.
        vFront.y = vSelfFront.y = 0;
        m_fHorseAngle = Vector3.Angle(vFront.normalized, vSelfFront.normalized);

        m_vToHorse = m_HorseAI.transform.position - transform.position;
        m_fToHorse = m_vToHorse.magnitude;

        Vector3 vRight = transform.right;
        vRight.y = 0;
        m_iHorseDir = (int)(Mathf.Sign(Vector3.Dot(m_vToHorse.normalized, vRight.normalized)));

        // Horse forward projected on the spreader's right: 0 when parallel, ±1 when crosswise.
        // UpdateStripes multiplies it by the angle.
        m_fHorseAngularDot = Vector3.Dot(vFront.normalized, vRight.normalized);
    }
    private void SpreadNow()
    {
        if (m_iContentAmount > 0)
        {
            // Fertilizes the rectangle and uses one unit. When the tank is empty it warns and
            // raises the arm, which stops further calls from Update.
            CropManager.GetInstance().OnFertilizeArea(m_iContentType, m_tSpreadingCenter, m_fSpreadingHalfWidth, m_fSpreadingHalfDepth);
            m_iContentAmount--;
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Spreader_Empty");

            if (m_bSpreadingNow)
            {
                SetSpreaderDown(false);
                
            }
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        if(m_bFallenOver)
        {
            // While flipped, only the reset action is offered.
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));

            return;
        }

        if (m_HorseAI != null)
        {
            // A hitched horse offers driving and detaching; a tractor offers only detaching.
            list.Add(new Interaction("Use", typeof(ManureSpreaderHorseDrivingActivity), gameObject));
            list.Add(new Interaction("Detach", null, gameObject, DisconnectHorse));
        }
        else if(m_Tractor)
        {
            list.Add(new Interaction("Detach", null, gameObject, DisconnectTractor));
        }
        else
        {
            list.Add(new Interaction("Connect", null, gameObject, TryToConnect));
        }

        // Pouring is offered only while the player holds a bucket with contents.
        if (Player.Instance.GetComponent<BucketHoldingBehaviour>() &&
            Player.Instance.GetComponent<BucketHoldingBehaviour>().GetBucket().HasContents())
        {
            list.Add(new Interaction("PourIn_Spreader", null, gameObject, TryToPourFromBucket));
        }

        // AutoFill is always offered unless the spreader is flipped; its own checks decide the
        // outcome.
        list.Add(new Interaction("AutoFill", null, gameObject, TryToAutoFill));

        if (m_iContentAmount > 0)
        {
            list.Add(new Interaction("ClearContents", null, gameObject, ClearContents));
        }
    }

    private void SetUpPlayer()
    {
        // Disables the player's input, physics and collider and remembers their parent for
        // RestorePlayerAt. It then parents them to the seat so they ride along.
        m_User.GetComponent<InputBasedMovementController>().enabled = false;
        m_User.GetComponent<Rigidbody>().isKinematic = true;
        m_User.GetComponent<CapsuleCollider>().enabled = false;

        m_tInitialParent = m_User.transform.parent;

        m_User.transform.position = m_tPlayerSeat.position;
        m_User.transform.rotation = m_tPlayerSeat.rotation;
        m_User.transform.SetParent(m_tPlayerSeat, true);
        CameraController.Instance.ResetRotation();
    }

    public void SetSpreaderDown(bool b)
    {
        m_bSpreadingNow = b;
        
        // One flag drives both the animator's On parameter and every emitter's emission.
        m_Animator.SetBool(_SpreaderOnBoolAnimator, m_bSpreadingNow);

        foreach (ParticleSystem fx in m_FX)
        {
            ParticleSystem.EmissionModule em = fx.emission;
            em.enabled = b;
        }
    }

    public void OnPlayerGettingOff()
    {
        RestorePlayerAt(m_tSeatExitPoint);
    }

    public void OnPlayerJumpingOff()
    {
        RestorePlayerAt(m_tSeatExitPoint);
    }

    public override void OnHandPullingStarted() 
    {
        // Hand pulling makes the spreader roll with the arm up, so it does not spread while being
        // pulled.
        SetActive(true, null);
        SetSpreaderDown(false);

        base.OnHandPullingStarted();
    }
    public override void OnHandPullingCanceled() 
    {
        SetActive(false, null);

        base.OnHandPullingCanceled();
    }

    public bool IsSpreaderDown()
    {
        return m_bSpreadingNow;
    }

    public bool IsApplicableItem(ItemData data)
    {
        // Accepts item prefabs that carry a SeedBag or a Planter.
        if (data.ItemPrefab.GetComponent<SeedBag>() != null)
            return true;                    // Imitating seeder function for tests
        if (data.ItemPrefab.GetComponent<Planter>() != null)
            return true;

        return false;
    }

    //----------------------IJointConnectee----------------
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

    //------------------------------------------

    private void ShowStripes(bool s)
    {
        m_StripeLeft.gameObject.SetActive(s);
        m_StripeRight.gameObject.SetActive(s);
    }
    private void UpdateStripes()
    {
        // Left stripe

        Vector3 right_dir = 0.5f * (m_HorseAI.transform.right - m_RotorHorse.forward);
        Vector3 vCollarConnection = m_CollarConnection_L.position;

        m_StripeLeft.LookAt(vCollarConnection, Vector3.up);

        m_StripeEndpoint_L.position = vCollarConnection;
        m_StripeMidpoint_L.position = 0.5f * (m_StripeLeft.position + vCollarConnection) - right_dir * m_StripeBendCurve.Evaluate(m_fHorseAngle * m_fHorseAngularDot);

        float d = Vector3.Distance(m_StripeLeft.position, m_StripeMidpoint_L.position) + Vector3.Distance(m_StripeMidpoint_L.position, vCollarConnection);
        m_StripeMidpoint_L.position += m_StripeHangeCurve.Evaluate(d) * Vector3.down;

        // Right stripe
        vCollarConnection = m_CollarConnection_R.position;

        m_StripeRight.LookAt(vCollarConnection, Vector3.up);

        m_StripeEndpoint_R.position = vCollarConnection;
        m_StripeMidpoint_R.position = 0.5f * (m_StripeRight.position + vCollarConnection) + right_dir * m_StripeBendCurve.Evaluate(-m_fHorseAngle * m_fHorseAngularDot);

        float e = Vector3.Distance(m_StripeRight.position, m_StripeMidpoint_R.position) + Vector3.Distance(m_StripeMidpoint_R.position, vCollarConnection);
        m_StripeMidpoint_R.position += m_StripeHangeCurve.Evaluate(e) * Vector3.down;
    }
    private void SetupStripes()
    {
        m_StripeEndpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Horse");
        m_StripeMidpoint_L = Utils.FindTransform(m_StripeLeft, "Stripe_Mid");
        // The horse needs a HorseCollar transform with children Connection_L and Connection_R.
        m_CollarConnection_L = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_L");

        m_StripeEndpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Horse");
        m_StripeMidpoint_R = Utils.FindTransform(m_StripeRight, "Stripe_Mid");
        m_CollarConnection_R = Utils.FindTransform(m_HorseAI.transform, "HorseCollar").Find("Connection_R");
    }

    public void SetupReins(Transform tHorseHead_L, Transform tHorseHead_R)
    {
        // Must run before the reins are shown, because UpdateReins reads every transform set here.
        m_tReinsHeadTarget_L = tHorseHead_L;
        m_tReinsHeadTarget_R = tHorseHead_R;

        m_ReinsHeadPoint_L = Utils.FindTransform(m_Reins.transform, "Reins_Long_Head_L");
        m_ReinsHeadPoint_R = Utils.FindTransform(m_Reins.transform, "Reins_Long_Head_R");

        m_ReinsMidpoint_L = Utils.FindTransform(m_Reins.transform, "Reins_Long_Body_L");
        m_ReinsMidpoint_R = Utils.FindTransform(m_Reins.transform, "Reins_Long_Body_R");

        m_ReinsHandsPoint = Utils.FindTransform(m_Reins.transform, "Reins_Long_Hands");
    }
    private void UpdateReins()
    {
        if (m_Reins.activeSelf)
        {
            m_ReinsHandsPoint.position = m_tReinsHandsTarget.position;
            m_ReinsHeadPoint_L.position = m_tReinsHeadTarget_L.position;
            m_ReinsHeadPoint_R.position = m_tReinsHeadTarget_R.position;

            Vector3 right = m_HorseAI.transform.right;

            // The midpoint lies 40% of the way from the hands to the head, then moves 0.5 units
            // sideways and 0.5 units down. The right rein uses a 0.3 sideways offset.
            Vector3 p1 = 0.6f * m_ReinsHandsPoint.position + 0.4f * m_ReinsHeadPoint_L.position;
            m_ReinsMidpoint_L.position = p1 - right * 0.5f + Vector3.down * 0.5f;

            p1 = 0.6f * m_ReinsHandsPoint.position + 0.4f * m_ReinsHeadPoint_R.position;
            m_ReinsMidpoint_R.position = p1 + right * 0.3f + Vector3.down * 0.5f;
        }
    }
    public void ShowReins(bool s)
    {
        m_Reins.SetActive(s);
    }
    //------------------------------------------

    public Vector3 GetVelocity()
    {
        return m_RB.velocity;
    }
    private void PlayRandomPourSound(Fluid.Type fluidType)
    {
        // Picks a random clip from m_LiquidPourSounds and plays it at a random volume between 0.7
        // and 1.
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_LiquidPourSounds[UnityEngine.Random.Range(0, m_LiquidPourSounds.Length)], UnityEngine.Random.Range(0.7f, 1f));
    }
    public bool IsEmpty()
    {
        return m_iContentAmount == 0;
    }

    public bool IsFallenOver()
    {
        return m_bFallenOver;
    }

    public bool IsHorseTooFar()
    {
        // Uses the last distance from UpdateElements, which updates only while a horse is hitched.
        return m_fToHorse >= m_fMaxHorseDistance;
    }

    public int FillLeft
    {
        get { return m_iMaxCapacity - m_iContentAmount; }
    }

    public MAnimal GetMAnimal()
    {
        return m_MAnimal;
    }

    public void FillWith(Fluid.Type contents, float fAmount)
    {
        m_iContentType = contents;
        // The fractional part of fAmount is dropped, so 2.9 adds 2, and the total is capped at
        // capacity.
        m_iContentAmount += (int)fAmount;

        if (m_iContentAmount > m_iMaxCapacity)
            m_iContentAmount = m_iMaxCapacity;

        PlayRandomPourSound(m_iContentType);
    }

    public Transform GetMain()
    {
        return transform;
    }

    public void Offset(Vector3 vOffset)
    {
        
    }

    public bool IsConnected()
    {
        // True while a spring joint exists, which covers both tractor and horse hitches.
        return m_SJoint != null;
    }

    public List<string> GetExternalCommands()
    {
        return m_sCommands;
    }

    public void OnExternalCommand(int iCommandID)
    {
        // Out-of-range indices are ignored.
        if (m_sCommands.Count > iCommandID)
        {
            if(m_sCommands[iCommandID] == "SpreadingOn")
            {
                // Lowering the arm needs content; an empty tank keeps it raised and warns instead.
                if(m_iContentAmount > 0)
                {
                    SetSpreaderDown(true);
                }
                else
                {
                    if(m_bSpreadingNow)
                    {
                        SetSpreaderDown(false);
                    }
                    Player.Instance.SpeakAbility.Speak("Spreader_Empty");
                }
            }
            else if (m_sCommands[iCommandID] == "SpreadingOff")
            {
                SetSpreaderDown(false);
            }
        }
    }

    public void AutoDisconnect()
    {
        if (m_HorseAI)
        {
            DisconnectHorse();
        }
        else if (m_Tractor)
        {
            DisconnectTractor();
        }
    }

    public void SetupGUI()
    {
        GUIFarmingMachine.Instance.ShowItem(true);
        // Shows the drive icon with the current content amount as its label.
        GUIFarmingMachine.Instance.SetupItem(m_DriveUIIcon, m_iContentAmount.ToString());
    }

    public void RefreshGUI()
    {
        SetupGUI();
    }

    //----------------------ISaveObject----------------

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public string GiveCustomName()
    {
        return null;
    }

    public string GiveAdditionalInfoSave()
    {
        // The output has the form
        // Basic>x:y:z|qx:qy:qz:qw<BasicConn>horseID:tractorID<ConnCont>amount:type<Cont, where 0
        // means no puller.
        string sInfo = "";

        // Position and rotation
        string sBasic = "Basic>";
        Vector3 pos = transform.position;
        sBasic += pos.x + ":" + pos.y + ":" + pos.z + "|";
        Quaternion rot = transform.rotation;
        sBasic += rot.x + ":" + rot.y + ":" + rot.z + ":" + rot.w;
        sBasic += "<Basic";

        // Connected horse and tractor
        string sConn = "Conn>";
        if (m_HorseAI)
            sConn += m_HorseAI.SaveID + ":";
        else
            sConn += "0:";

        if (m_Tractor)
            sConn += m_Tractor.SaveID + ":";
        else
            sConn += "0:";

        // Removes the trailing colon, so Conn>12:0: becomes Conn>12:0.
        sConn = sConn.Substring(0, sConn.Length - 1);
        sConn += "<Conn";

        // Contents
        string sCont = "Cont>";
        sCont += m_iContentAmount + ":" + (int)m_iContentType;
        sCont += "<Cont";

        sInfo += sBasic;
        sInfo += sConn;
        sInfo += sCont;

        return sInfo;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        // Parses the sections written by GiveAdditionalInfoSave and applies the pose at once. It
        // only stores the puller IDs, which PostLoad later turns into objects.
        string[] basic = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');

        string[] posParts = basic[0].Split(':');
        Vector3 pos = new Vector3(Utils.GetFloat(posParts[0]), Utils.GetFloat(posParts[1]), Utils.GetFloat(posParts[2]));

        string[] rotParts = basic[1].Split(':');
        Quaternion rot = new Quaternion(Utils.GetFloat(rotParts[0]), Utils.GetFloat(rotParts[1]), Utils.GetFloat(rotParts[2]), Utils.GetFloat(rotParts[3]));

        transform.position = pos;
        transform.rotation = rot;

        string[] conn = Utils.ExtractString(info, "Conn>", "<Conn").Split(':');
        m_iHorseID = int.Parse(conn[0]);
        m_iTractorID = int.Parse(conn[1]);

        string[] cont = Utils.ExtractString(info, "Cont>", "<Cont").Split(':');
        m_iContentAmount = int.Parse(cont[0]);
        m_iContentType = (Fluid.Type)int.Parse(cont[1]);

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    public void PostLoad()
    {
        // A horse ID is tried before a tractor ID. Reattaching runs the same heading checks as the
        // interaction, so a puller facing 60 degrees or more away stays unhitched.
        if (m_iHorseID != 0)
        {
            MonoBehaviour saveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iHorseID);
            if (saveObject != null)
            {
                AIHorseV2_0 horse = saveObject.gameObject.GetComponent<AIHorseV2_0>();
                if (horse != null)
                {
                    SetupHorse(horse);
                }
            }
        }
        else if (m_iTractorID != 0)
        {
            MonoBehaviour saveObject = SaveFileManager.Instance.GetSaveObjectByID(m_iTractorID);
            if (saveObject != null)
            {
                Tractor tractor = saveObject.gameObject.GetComponent<Tractor>();
                if (tractor != null)
                {
                    SetupTractor(tractor);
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
        SaveFileManager.Instance.GiveSaveID(this);
    }
}
