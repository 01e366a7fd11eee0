/*
 * Runs a drivable combine harvester on Unity physics. Input sets steering and a throttle/brake
 * value. FixedUpdate turns that value into wheel torque, scaled by the gear ratio and by a
 * normalized RPM that UpdateEngine derives from horizontal speed; the same RPM sets the fuel burn.
 * While active, Update counts distance, and at each work interval with the header on,
 * ApplyHeaderNow cuts crops into a shared intake, threshes processable items through ingredient
 * containers into processed containers, and drops leftovers as bales, heaps or a mixed stack. The
 * area-driven m_bFrozen flag halts the Unity callbacks, and save/load packs state into one
 * delimited string that PostLoad applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/* Obsługa maszyny: zbiorowego kombajnu
 */
public class Harvester : MonoBehaviour, IInteractive, IVehicle, ISaveObject, IAreaSustainObject
{
    #region Inspector variables
    [Header("Points")]
    [SerializeField] private Animator m_Animator = null;
    [SerializeField] private GameObject m_MainAudio = null;
    [SerializeField] private GameObject m_FrontHeader = null;
    [SerializeField] private GameObject m_BackPress = null;
    [SerializeField] private GameObject[] m_GrainSacks = null;

    [SerializeField] private Transform m_tDriverSeat = null;
    [SerializeField] private Transform m_tLeftExitPoint = null;
    [SerializeField] private Transform m_tRightExitPoint = null;
    [SerializeField] private Transform m_tSteeringWheel = null;

    [SerializeField] private Transform m_tBalesSpawnPoint = null;
    [SerializeField] private Transform m_tHeapDropPoint = null;
    [SerializeField] private Transform m_tGrainBagDropPoint = null;

    [Header("Physics")]
    [SerializeField] private Transform m_tRearLeftWheelModel = null;
    [SerializeField] private WheelCollider m_RearLeftCollider = null;
    [SerializeField] private Transform m_tRearRightWheelModel = null;
    [SerializeField] private WheelCollider m_RearRightCollider = null;
    [SerializeField] private Transform m_tFrontLeftWheelModel = null;
    [SerializeField] private WheelCollider m_FrontLeftCollider = null;
    [SerializeField] private Transform m_tFtrontRightWheelModel = null;
    [SerializeField] private WheelCollider m_FrontRightCollider = null;

    [SerializeField] private Transform m_tCenterOfMass = null;
    [SerializeField] private BoxCollider m_BladeCollider = null;
    [SerializeField] private Transform m_tSteeringLeft = null;
    [SerializeField] private Transform m_tSteeringRight = null;

    /// <summary>
    /// Gear ratios indexed by m_iGear, which starts at 1, so at least two entries are needed. Each
    /// ratio multiplies motor torque in FixedUpdate and, as an absolute value, the normalized RPM;
    /// a negative entry therefore gives negative motor torque.
    /// </summary>
    [SerializeField] private float[] m_fTransmissions = null;

    [Header("Params")]
    [SerializeField] private float m_fMotorTorque = 1000.0f;
    [SerializeField] private float m_fBrakeTorque = 500.0f;
    [SerializeField] private float m_fMaxSteeringAngle = 60.0f;
    [SerializeField] private float m_fSteeringMul = 1.0f;

    [SerializeField] private float m_fMaxFuel = 20.0f;
    [SerializeField] private float m_fIdleFuelUsage = 0.01f;
    [SerializeField] private float m_fMaxFuelUsage = 0.1f;
    [SerializeField] private ItemData m_FuelItemData = null;

    [SerializeField] private LayerMask m_DamageLayerMask = 0;

    [Header("Cutting crops (header)")]
    [SerializeField] private float m_fWorkDistanceInterval = CropCell.ms_fSize * 0.5f;

    [SerializeField] ItemData[] m_ProcessableItems = null;

    /// <summary>
    /// Exposed only through CapacityLimit; nothing in this class enforces it.
    /// </summary>
    [SerializeField] private int m_iMaxCapacity = 100000;
    /// <summary>
    /// Total grain the processed containers show as sacks. It is split evenly over m_GrainSacks,
    /// and anything above it counts as overflow that can trigger DropGrainBag.
    /// </summary>
    [SerializeField] private int m_iMaxGrainCapacity = 1000;

    /// <summary>
    /// Sum of all processed container items, recomputed by RefreshGrainBags.
    /// </summary>
    int m_iTotalGrainCount;
    /// <summary>
    /// Total grain minus m_iMaxGrainCapacity; it is negative while the sacks are not yet full.
    /// </summary>
    int m_iGrainOverflow;

    /// <summary>
    /// Twine available for bales: each string item from the player adds 1.0, and each bale spawned
    /// subtracts m_fStringUsagePerBale (with 0.04 per bale, one item covers 25 bales).
    /// </summary>
    float m_fStringSupply;

    [SerializeField] private float m_fStringUsagePerBale = 0.04f;

    [Header("Dropping items (press)")]
    [SerializeField] private ItemStack m_DynamicHayStackPrefab = null;
    [SerializeField] private ItemStack m_DefaultStackPrefab = null;
    [SerializeField] private ItemStack[] m_BaleStackPrefabs = null;
    [SerializeField] private ItemData m_StringItemData = null;

    [Header("Audio")]
    [SerializeField] private AudioClip m_acEngineStart = null;
    [SerializeField] private AudioClip m_acEngineStop = null;
    [SerializeField] private AudioClip m_acEngineIdle = null;
    [SerializeField] private AudioClip m_acFuelTransferSound = null;
    [SerializeField] private AudioClip m_acStringTransferSound = null;

    [Header("FX")]
    [SerializeField] private ParticleSystem m_psExhaust = null;
    [SerializeField] private Transform m_tWorkingParticlesParent = null;

    /// <summary>
    /// Converts horizontal speed into normalized RPM together with the gear ratio; for example 10
    /// m/s × 0.1 × ratio 1 gives 1.0, the point where torque reaches zero.
    /// </summary>
    public float m_fWheelRPMMul = 0.1f;
    #endregion

    #region Non-public variables
    private Rigidbody m_RB = null;
    private SubmersionChecker m_SubmersionChecker = null;
    private VehicleLight m_Lights = null;
    private GameObject m_Driver = null;
    private Transform m_tInitialParent = null;

    private MaterialSwitcher m_MatSwitch = null;

    private List<WheelCollider> m_AllWheelColliders = new List<WheelCollider>();

    private ItemStackLauncher m_Launcher = null;

    private bool m_bActive = false;
    private bool m_bFrozen = false;
    private bool m_bAvailable = true;
    private float m_fSteering = 0.0f;
    private float m_fSteeringAngle = 0.0f;
    private float m_fThrottleBrake = 0.0f;
    private float m_fNormRPM = 0.0f;
    private float m_fFuel = 0.0f;
    /// <summary>
    /// While true, FixedUpdate applies full braking. SetThrottleBrake clears it on throttle above
    /// 0.1 and sets it on brake below -0.1 at nearly zero speed; SetActive sets it on every state
    /// change.
    /// </summary>
    private bool m_bStopped = true;
    /// <summary>
    /// Both connection flags must be true for the Use and AddFuel interactions to be offered.
    /// </summary>
    private bool m_bHeaderConnected = true;
    private bool m_bPressConnected = true;
    /// <summary>
    /// Index into m_fTransmissions, kept between 0 and the last index by the gear methods.
    /// </summary>
    private int m_iGear = 1;
    /// <summary>
    /// Horizontal speed in m/s, refreshed by UpdateEngine only while there is fuel; it drives
    /// distance counting, km/h output and the stopped check.
    /// </summary>
    private float m_fVelocity = 0.0f;

    private Vector3 m_vVelocity = Vector3.zero;

    // Wheel rotation helpers
    private Vector3 m_vVel = Vector3.zero;
    private float m_fVel = 0.0f;

    /// <summary>
    /// Set to one second on each threshing pass; when it runs out, UpdateAudio stops the threshing
    /// sound and working particles.
    /// </summary>
    private float m_fThreshingTimer = 0.0f;
    private bool m_bHeaderActive = false;
    private bool m_bPressActive = false;

    private AudioSource m_asEngine = null;
    private AudioSource m_asAdditional = null;
    private float m_fNoiseTimer = 1.0f;
    private AudioSource m_asThreshing = null;

    private List<ParticleSystem> m_WorkingEmitters = new List<ParticleSystem>();
    private ParticleSystem.EmissionModule m_psExhaust_EM = new ParticleSystem.EmissionModule();

    private Vector3 m_vSteeringWheelAngles = Vector3.zero;

    /// <summary>
    /// Shared intake: cut crops, swallowed dynamic stacks and threshing byproducts land here before
    /// they are sorted or dropped.
    /// </summary>
    private ItemContainer ItemContainer = null;
    /// <summary>
    /// Ingredient containers, one per entry of _itemContainerTransforms, created in pairs with the
    /// processed containers below.
    /// </summary>
    private List<ItemContainer> _itemContainers = new List<ItemContainer>();
    [SerializeField] private List<Transform> _itemContainerTransforms = null;
    /// <summary>
    /// Results of threshing; each one is also registered with m_Launcher so launched stacks can
    /// draw from it.
    /// </summary>
    private List<ItemContainer> _processedContainers = new List<ItemContainer>();
    [SerializeField] private List<Transform> _processedContainerTransforms = null;

    /// <summary>
    /// Distance accumulated since the last header pass; reset to zero, not reduced, when the
    /// interval is passed.
    /// </summary>
    private float m_fDistanceDriven = 0.0f;

    /// <summary>
    /// Command labels for the UI: index 0 belongs to the header and index 1 to the press, and each
    /// label names the action currently available.
    /// </summary>
    private List<string> m_sCommands = new List<string>();

    #endregion

    #region Unity methods
    /// <summary>
    /// Caches components and builds the wheel list, audio sources, FX and containers; the other
    /// Unity callbacks and the save methods depend on these references.
    /// </summary>
    private void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
        m_SubmersionChecker = GetComponent<SubmersionChecker>();
        m_Lights = GetComponentInChildren<VehicleLight>();
        m_MatSwitch = GetComponent<MaterialSwitcher>();

        m_AllWheelColliders.Add(m_RearLeftCollider);
        m_AllWheelColliders.Add(m_RearRightCollider);
        m_AllWheelColliders.Add(m_FrontLeftCollider);
        m_AllWheelColliders.Add(m_FrontRightCollider);

        // The main audio object needs children named Engine, Additional and Threshing, each with
        // an AudioSource.
        m_asEngine = m_MainAudio.transform.Find("Engine").GetComponent<AudioSource>();
        m_asAdditional = m_MainAudio.transform.Find("Additional").GetComponent<AudioSource>();
        m_asThreshing = m_MainAudio.transform.Find("Threshing").GetComponent<AudioSource>();

        // The emission module is a struct handle; setting values through the cached copy still
        // changes the particle system.
        m_psExhaust_EM = m_psExhaust.emission;
        m_psExhaust_EM.enabled = false;

        ParticleSystem[] wpArray = m_tWorkingParticlesParent.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in wpArray) m_WorkingEmitters.Add(ps);
        SetWorkingFX(false);

        // Steering wheel
        m_vSteeringWheelAngles = m_tSteeringWheel.localEulerAngles;

        // Interior interactions
        GenerateItemContainers();
        // The order matters: SetHeaderActive writes index 0 and SetPressActive writes index 1.
        m_sCommands.Add("Header_On");
        m_sCommands.Add("Press_On");
    }

    private void Start()
    {
        // The centre of mass is given in the rigidbody's local space, so the marker's local
        // position is used.
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;

        // Resfresh grain bags counters
        RefreshGrainBags();

        // Just in case - wheels should be stopped
        foreach (WheelCollider wheel in m_AllWheelColliders)
        {
            wheel.motorTorque = 0.0f;
            // A parked harvester holds still with brake torque 100 and no motor torque, the same
            // values SetActive and PostLoad use when switching off or loading.
            wheel.brakeTorque = 100.0f;
        }
    }

    private void Update()
    {
        // Frozen by area: no steering, fuel use, audio or work happens.
        if (m_bFrozen) return;

        // Plane (driving) handling
        m_fSteeringAngle = Mathf.MoveTowards(m_fSteeringAngle, m_fSteering * m_fMaxSteeringAngle, (Time.deltaTime * m_fSteeringMul));
        // The steering angle moves toward input × max angle at m_fSteeringMul degrees per second.
        // Visual steering parts turn 0.6 of it, and the rear colliders take the negated angle, so
        // the harvester steers with its rear wheels.
        m_tSteeringLeft.localEulerAngles = m_tSteeringRight.localEulerAngles = -(Vector3.up * m_fSteeringAngle * 0.6f);

        // Steering wheels
        m_RearLeftCollider.steerAngle = m_RearRightCollider.steerAngle = -m_fSteeringAngle;
        // The base angles are restored before rotating by four times the steer angle, so the
        // steering wheel does not accumulate rotation from frame to frame.
        m_tSteeringWheel.localEulerAngles = m_vSteeringWheelAngles;
        m_tSteeringWheel.Rotate((Vector3.up * m_fSteeringAngle * 4.0f), Space.Self);

        // Engine behaviour
        UpdateEngine();

        // Audio
        UpdateAudio();

        // Work
        if (m_bActive)
        {
            // For example, with an interval of 1 m at 2 m/s, the header runs about twice a second;
            // any distance beyond the interval is discarded on reset.
            m_fDistanceDriven += (m_fVelocity * Time.deltaTime);
            if (m_fDistanceDriven > m_fWorkDistanceInterval)
            {
                m_fDistanceDriven = 0.0f;

                // Distance still resets when the header is off, so turning it on never triggers an
                // immediate catch-up pass.
                if (m_bHeaderActive)
                {
                    ApplyHeaderNow();
                }
            }
        }
    }

    private void LateUpdate()
    {
        // Wheel models only spin while someone drives; parked wheels keep their pose.
        if (m_bFrozen) return;
        if (!m_bActive) return;

        // Wheel rotations
        float dt = Time.smoothDeltaTime * Mathf.Rad2Deg;

        // RL wheel
        m_vVel = m_RB.GetPointVelocity(m_RearLeftCollider.transform.position - (transform.up * m_RearLeftCollider.radius));
        // The velocity at each tyre's contact point, projected on the forward axis, divided by the
        // radius gives the rolling rate in rad/s, and smoothDeltaTime × Rad2Deg turns it into
        // degrees this frame. At 2 m/s with radius 0.5, that is 4 rad/s, about 229° per second.
        m_fVel = Vector3.Dot(m_vVel, transform.forward);
        m_tRearLeftWheelModel.Rotate(Vector3.right * (m_fVel * dt / m_RearLeftCollider.radius));

        // RR wheel
        m_vVel = m_RB.GetPointVelocity(m_RearRightCollider.transform.position - (transform.up * m_RearRightCollider.radius));
        m_fVel = Vector3.Dot(m_vVel, transform.forward);
        m_tRearRightWheelModel.Rotate(Vector3.right * (m_fVel * dt / m_RearRightCollider.radius));

        // FL wheel
        m_vVel = m_RB.GetPointVelocity(m_FrontLeftCollider.transform.position - (transform.up * m_FrontLeftCollider.radius));
        m_fVel = Vector3.Dot(m_vVel, transform.forward);
        m_tFrontLeftWheelModel.Rotate(Vector3.right * (m_fVel * dt / m_FrontLeftCollider.radius));

        // FR wheel
        m_vVel = m_RB.GetPointVelocity(m_FrontRightCollider.transform.position - (transform.up * m_FrontRightCollider.radius));
        m_fVel = Vector3.Dot(m_vVel, transform.forward);
        m_tFtrontRightWheelModel.Rotate(Vector3.right * (m_fVel * dt / m_FrontRightCollider.radius));
    }

    /// <summary>
    /// Applies torque only while active; an inactive harvester keeps the brake values set by
    /// SetActive, Start or PostLoad.
    /// </summary>
    private void FixedUpdate()
    {
        if (m_bFrozen) return;

        float mt;   // Motor torque
        float bt;   // Brake torque
        float t;

        // Accelerate
        if (m_bActive)
        {
            if (HasFuel())
            {
                // Power (as motor torque)
                mt = 0.0f;
                // Only positive input accelerates; negative input is handled as braking below.
                if (m_fThrottleBrake > 0.0f)
                {
                    mt += m_fThrottleBrake;
                }

                // Reduce power, if RPM reached max
                t = Mathf.Clamp01(1.0f - m_fNormRPM);
                // Torque falls linearly to zero as RPM reaches 1. For example, throttle 1, RPM
                // 0.25, ratio 2 and m_fMotorTorque 1000 give 0.75 × 2 × 1000 = 1500 on all four
                // wheels.
                mt *= (t * m_fTransmissions[m_iGear] * m_fMotorTorque);

                // Apply (motor torque)
                m_RearLeftCollider.motorTorque = m_RearRightCollider.motorTorque = mt;
                m_FrontLeftCollider.motorTorque = m_FrontRightCollider.motorTorque = mt;
            }
            else
            {
                // Zero
                mt = 0.00001f;

                // Apply (motor torque)
                m_RearLeftCollider.motorTorque = m_RearRightCollider.motorTorque = mt;
                // Without fuel, a near-zero motor torque is applied instead of zero, the same
                // value SetActive uses when switching on.
                m_FrontLeftCollider.motorTorque = m_FrontRightCollider.motorTorque = mt;
            }

            // Brake (as brake torque)
            bt = 0.0f;
            // Braking is still applied with no fuel, so the harvester can be stopped after it runs
            // dry.
            if (m_fThrottleBrake < 0.0f)
            {
                bt += Mathf.Abs(m_fThrottleBrake);
            }

            // Stopped - big braking (because of inertia)
            if (m_bStopped)
            {
                // Replaces the pedal value with full braking instead of adding to it.
                bt = 1.0f;
            }

            // Brake if RPM exceeding 100%
            if (m_fNormRPM > 1.0f)
            {
                // Over-revving adds braking: at RPM 1.2 this adds 0.6. When stopped at RPM 1.2 the
                // total is (1 + 0.6) × 500 = 800.
                bt += ((m_fNormRPM - 1.0f) * 3.0f);
            }

            bt *= m_fBrakeTorque;

            // Apply (brake torque)
            m_RearLeftCollider.brakeTorque = m_RearRightCollider.brakeTorque = bt;
            m_FrontLeftCollider.brakeTorque = m_FrontRightCollider.brakeTorque = bt;
        } // if (m_bActive)
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (m_bFrozen) return;
        if (!m_bActive) return;

        // Collision impact forces
        float velDif = collision.relativeVelocity.magnitude;
        // Only the relative velocity is used below; impacts at 1 m/s or less are ignored.
        float momDif = collision.impulse.magnitude;

        // Collision velocity limit
        if (velDif <= 1.0f) return;

        // AI interaction
        AIHealth aihealth = collision.collider.GetComponentInParent<AIHealth>();
        if (aihealth != null)
        {
            // Damage is (speed − 1) × 1.2, truncated to int. An impact at 6 m/s deals 6; anything
            // under about 1.83 m/s deals 0.
            float dmg = (velDif - 1.0f) * 1.2f;
            bool killed = aihealth.DealDamage((int)dmg, AIHealth.Mode.VehicularStrike, true);

            // Animal death info
            if (killed)
            {
                // A kill is reported as an animal kill, so the struck AIHealth object needs an
                // AIAnimal2_0 component.
                string animalName = aihealth.GetComponent<AIAnimal2_0>().NameOfAnimal;
                QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead,animalName);
            }
        }
    }

    #endregion

    #region Interface implementation: IInteractive
    /// <summary>
    /// Matches by reference against the inspector list of processable items; the header uses it to
    /// decide which intake items go to threshing.
    /// </summary>
    public bool IsItemAvaible(ItemData itemData)
    {
        foreach(ItemData id in m_ProcessableItems)
        {
            if (id == itemData) return true;
        }
        return false;
    }

    /// <summary>
    /// Availability is checked first and hides every other option. A harvester missing its header
    /// or press offers only the not-complete message. Reset is offered only when the harvester has
    /// tipped over.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        if (!m_bAvailable)
        {
            list.Add(new Interaction("Use", null, this.gameObject, NotAvailableMessage));
            return;
        }

        if (m_bHeaderConnected && m_bPressConnected)
        {
            list.Add(new Interaction("Use", typeof(HarvesterDrivingActivity), this.gameObject));
            list.Add(new Interaction("AddFuel", null, this.gameObject, AddFuelFromPlayer));

            // Special interaction - in case if harvester is fallen over
            if (CheckFallenOver())
            {
                list.Add(new Interaction("ResetVehicle", null, this.gameObject, Reset));
            }
        }
        else
        {
            list.Add(new Interaction("Use", null, this.gameObject, NotCompleteMessage));
        }
    }
    #endregion

    #region Interface implementation: IVehicle
    /// <summary>
    /// Options from separate interactive parts of the vehicle: adding twine for the press, or
    /// opening the thresher containers.
    /// </summary>
    public void OnInteractionOption(VehicleInteractivePart.InteractionOption option)
    {
        // Hay to press
        if (option == VehicleInteractivePart.InteractionOption.AddString)
        {
            AddStringFromPlayer();
        }
        else if(option == VehicleInteractivePart.InteractionOption.AccessContainer)
        {
            AccessThresherContainers();
        }
    }

    /// <summary>
    /// Switching to the same state does nothing. On every real change the harvester starts out
    /// stopped, so it stays braked until the driver applies throttle.
    /// </summary>
    public void SetActive(bool b, Transform tUser)
    {
        if (m_bActive == b) return;
        m_bStopped = true;

        // Breaks
        foreach (WheelCollider wheel in m_AllWheelColliders)
        {
            // On: brakes released and a near-zero torque set. Off: motor torque zero and parking
            // brake 100.
            wheel.motorTorque = (b ? 0.00001f : 0.0f);
            wheel.brakeTorque = (b ? 0.0f : 100.0f);
        }

        // Driver
        if (tUser != null)
        {
            // A driver is seated only when a user is passed; leaving is done separately through
            // OnPlayerGettingOff.
            m_Driver = tUser.gameObject;
            SetupDriver();
        }

        if (b)
        {
            // On
            m_MainAudio.SetActive(true);

            // Engine sound
            m_asEngine.loop = false;
            // The start clip plays only with fuel; otherwise the engine stays silent and
            // UpdateAudio plays nothing until the harvester is refuelled.
            if (HasFuel())
            {
                m_asEngine.clip = m_acEngineStart;
                m_asEngine.Play();
                m_asAdditional.Play();

                // Start noise
                m_fNoiseTimer = 1.0f;
            }

            // Submersion force
            if (m_SubmersionChecker != null)
            {
                // The submersion check runs right away instead of waiting for its next scheduled
                // check.
                m_SubmersionChecker.ForceCheckNow();
            }
        }
        else
        {
            // Engine sound
            m_asEngine.loop = false;
            if (HasFuel())
            {
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();
                m_asAdditional.Play();
            }

            // Reset loud stuff
            m_Lights.SetOn(false);
            m_asThreshing.Stop();
            m_asAdditional.Stop();
            SetHeaderActive(false);
            TryToAutoDrop(false);
        }

        // Assigned after the branches, so TryToAutoDrop above still runs while m_bActive is true.
        m_bActive = b;

        // Material switching
        Invoke("DelayedMaterialSwitch", 0.2f);
    }

    /// <summary>
    /// Runs 0.2 s after SetActive and reads m_bActive at that moment, not the value that was passed
    /// in.
    /// </summary>
    private void DelayedMaterialSwitch()
    {
        m_MatSwitch.SetSwitched(m_bActive);
    }

    private void UpdateEngine()
    {
        if (HasFuel())
        {
            // Engine work
            m_vVelocity = m_RB.velocity;
            m_vVelocity.y = 0.0f;
            m_fVelocity = m_vVelocity.magnitude;
            // Example: 5 m/s × 0.1 × |2| = 1.0, full RPM, where FixedUpdate cuts torque and
            // braking starts above it.
            m_fNormRPM = m_fVelocity * m_fWheelRPMMul * Mathf.Abs(m_fTransmissions[m_iGear]);

            // Fuel burns at a rate lerped from idle to max usage by RPM, clamped to the endpoints:
            // with 0.01 and 0.1 at RPM 0.5 it is 0.055 per second, so 20 units last about 364 s.
            if (m_bActive)
            {
                // Return fuel (/time), according to normalized RPM
                m_fFuel -= (Time.deltaTime * Mathf.Lerp(m_fIdleFuelUsage, m_fMaxFuelUsage, m_fNormRPM));
            }

            // Fuel empty
            if (m_fFuel < 0.0f)
            {
                // Clamped to zero, and the stop clip plays once, because from the next frame
                // HasFuel is false and this branch is skipped.
                m_fFuel = 0.0f;

                // Switch off sounds of engine and windshield wiper
                m_asEngine.loop = false;
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();
                m_asAdditional.Stop();
            }
        }
        else
        {
            // No fuel - zero RPM
            m_fNormRPM = 0.0f;
        }

        // Exhaust fumes
        m_psExhaust_EM.enabled = (HasFuel() && m_bActive);
        // Exhaust rate and speed rise with RPM, from 5 to 20 particles per second and from 0.6 to
        // 1.2 start speed.
        m_psExhaust_EM.rateOverTime = Mathf.Lerp(5.0f, 20.0f, m_fNormRPM);
        m_psExhaust.startSpeed = Mathf.Lerp(0.6f, 1.2f, m_fNormRPM);
    }

    private void UpdateAudio()
    {
        // Engine
        if (m_bActive)
        {
            // Status checks
            if (HasFuel())
            {
                // Engine
                if (!m_asEngine.isPlaying)
                {
                    // Once the start clip has finished, the idle clip takes over as a loop; the
                    // stop clip finishing while active with fuel would also lead here.
                    m_asEngine.clip = m_acEngineIdle;
                    m_asEngine.Play();
                    m_asEngine.loop = true;

                    // Windshield wiper
                    m_asAdditional.Play();
                }
                else
                {
                    // Pitch
                    m_asEngine.pitch = Mathf.Lerp(0.8f, 1.3f, m_fNormRPM);
                    // The additional source follows engine pitch. Its volume eases, at 2 units per
                    // second, toward a target that is zero with the header off and otherwise
                    // speed/10 km/h clamped to 1 × 0.5; at 5 km/h the target is 0.25.
                    m_asAdditional.pitch = m_asEngine.pitch;

                    // Volume
                    m_asAdditional.volume = Mathf.MoveTowards(m_asAdditional.volume, (m_bHeaderActive ? (Mathf.Clamp01((GetVelocityValKMH() / 10.0f)) * 0.5f) : 0.0f), Time.deltaTime * 2.0f);
                }
            }

            // Scary noise
            m_fNoiseTimer -= Time.deltaTime;
            // A scary point spawns every two seconds while active, the first about one second
            // after starting; the third argument is 30 with fuel and 15 without.
            if (m_fNoiseTimer <= 0.0f)
            {
                if (HasFuel())
                {
                    ScaryPoint.SpawnScaryPoint(transform.position, 2.0f, 30.0f, ScaryPoint.SourceType.TRACTOR);
                }
                else
                {
                    ScaryPoint.SpawnScaryPoint(transform.position, 2.0f, 15.0f, ScaryPoint.SourceType.TRACTOR);
                }
                m_fNoiseTimer = 2.0f;
            }

            // Threshing
            if (m_fThreshingTimer > 0.0f)
            {
                m_fThreshingTimer -= Time.deltaTime;
                // The stop happens only once, on the frame the timer crosses below zero.
                if (m_fThreshingTimer < 0.0f && m_asThreshing.isPlaying)
                {
                    m_asThreshing.Stop();
                    SetWorkingFX(false);
                }
            }
        }
    }

    public void SetSteering(float fSteering)
    {
        m_fSteering = fSteering;
    }

    public void SetThrottleBrake(float fThrottleBrake)
    {
        // Input between -0.1 and 0.1 leaves m_bStopped unchanged, so releasing the pedals does not
        // re-engage the stop brake.
        m_fThrottleBrake = fThrottleBrake;

        // Send indicator
        if(m_fThrottleBrake >  0.1f)
        {
            m_bStopped = false;
        }
        else if(m_fThrottleBrake < -0.1f && m_fVelocity <= 0.2f)
        {
            // Brake input counts as a stop request only at 0.2 m/s or less; braking at speed keeps
            // m_bStopped false so normal braking applies.
            m_bStopped = true;
        }
    }

    /// <summary>
    /// With the header active, gear 1 is the highest gear reachable; from gear 0 one step up is
    /// still allowed.
    /// </summary>
    public void OnGearUp()
    {
        // Special case
        if (m_bHeaderActive && m_iGear == 1) return;

        m_iGear++;
        // Clamped to the last ratio index, so repeated presses at top gear do nothing.
        if (m_iGear > (m_fTransmissions.Length - 1))
        {
            m_iGear = (m_fTransmissions.Length - 1);
        }
    }

    public void OnGearDown()
    {
        m_iGear--;
        if (m_iGear < 0)
        {
            m_iGear = 0;
        }
    }

    public void ToggleLights()
    {
        m_Lights.Toggle();
    }
    #endregion

    #region Public methods
    // Header
    public void ToggleHeader()
    {
        // Turning the header on drops one gear if above gear 1; from gear 3 it ends in gear 2.
        m_bHeaderActive = !m_bHeaderActive;

        // Special case
        if (m_bHeaderActive && m_iGear > 1) OnGearDown();

        SetHeaderActive(m_bHeaderActive);
    }

    private void SetHeaderActive(bool b)
    {
        m_bHeaderActive = b;
        // Index 0 holds the header label, which names the opposite of the current state.
        if (m_sCommands.Count > 0)
        {
            m_sCommands[0] = b ? "Header_Off" : "Header_On";
        }
        // The HeaderActive animator bool drives the header animation.
        m_Animator.SetBool("HeaderActive", b);
    }

    // Press
    public void TogglePress()
    {
        m_bPressActive = !m_bPressActive;
        SetPressActive(m_bPressActive);
    }

    private void SetPressActive(bool b)
    {
        m_bPressActive = b;
        if (m_sCommands.Count > 0)
        {
            // Index 1 holds the press label; the press has no animator parameter.
            m_sCommands[1] = b ? "Press_Off" : "Press_On";
        }
    }

    /// <summary>
    /// The driver's movement script is disabled and its rigidbody made kinematic so it rides the
    /// seat as a child. The old parent is stored for RestorePlayerAt.
    /// </summary>
    private void SetupDriver()
    {
        m_Driver.GetComponent<InputBasedMovementController>().enabled = false;
        m_Driver.GetComponent<Rigidbody>().isKinematic = true;

        m_tInitialParent = m_Driver.transform.parent;

        // Driver position
        m_Driver.transform.position = m_tDriverSeat.position;
        m_Driver.transform.rotation = m_tDriverSeat.rotation;
        m_Driver.transform.SetParent(m_tDriverSeat, true);

        // Camera
        CameraController.Instance.ResetRotation();
    }

    /// <summary>
    /// Returns the first ingredient container that is empty or already holds this item type, or -1.
    /// Capacity is not checked, so each container keeps one item type.
    /// </summary>
    private int GetFreeContainerID(ItemData data)
    {
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            ItemData id = _itemContainers[i].GetFirstItemDataFromDictionary();

            if (id == null || id == data)
                return i;
        }
        return -1;
    }
    /// <summary>
    /// Same search over the processed containers, used to place threshing results by type.
    /// </summary>
    private int GetFreeProcessedContainerID(ItemData data)
    {
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            ItemData id = _processedContainers[i].GetFirstItemDataFromDictionary();

            if (id == null || id == data)
                return i;
        }
        return -1;
    }
    /// <summary>
    /// Each part is created only once, so Awake, GiveAdditionalInfoSave and
    /// ReadAdditionaInfoFromSave can all call this in any order.
    /// </summary>
    private void GenerateItemContainers()
    {
        if (ItemContainer == null)
            ItemContainer = new ItemContainer(transform, false);

        if (m_Launcher == null)
        {
            m_Launcher = GetComponentInChildren<ItemStackLauncher>(true);
            // Grain sack visuals refresh whenever the launcher fires, since launching takes from
            // the processed containers.
            m_Launcher.OnLaunchEvent += RefreshGrainBags;
        }

        if (_itemContainers.Count == 0)
        {
            // Requires _processedContainerTransforms to have at least as many entries as
            // _itemContainerTransforms.
            for (int i = 0; i < _itemContainerTransforms.Count; i++)
            {
                ItemContainer ic = new ItemContainer(_itemContainerTransforms[i], false);
                _itemContainers.Add(ic);

                ItemContainer ic2 = new ItemContainer(_processedContainerTransforms[i], false);
                _processedContainers.Add(ic2);

                m_Launcher.AddContainer(ic2);
            }
        }
    }

    public void OnPlayerGettingOff()
    {
        Vector3 vLookDir = CameraController.Instance.transform.forward;
        vLookDir.y = 0.0f;

        // Check on which site player could get off
        if (Vector3.Dot(vLookDir.normalized, transform.right) > 0.0f)
        {
            RestorePlayerAt(m_tRightExitPoint, vLookDir);
        }
        else
        {
            RestorePlayerAt(m_tLeftExitPoint, vLookDir);
        }
    }

    public void AddFuelFromPlayer()
    {
        // Refusal lines are spoken instead of partial transfers when the tank is full or the
        // player has no fuel.
        if(m_fFuel >= m_fMaxFuel)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_FuelTankFull");
            return;
        }
        Inventory inventory = Player.Instance.Inventory;
        int fuelInBackpack = inventory.GetNumberOfItemsInBackpack(this.m_FuelItemData);
        if(fuelInBackpack <= 0)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
            return;
        }
        // The missing amount is rounded down to whole units, then capped at 5 and at the backpack
        // count. With a max of 20 and 17.3 in the tank: 20 − 18 = 2 units.
        int fuelToAdd = (int)this.m_fMaxFuel - Mathf.CeilToInt(this.m_fFuel);
        if(fuelToAdd > 5)
            fuelToAdd = 5;
        if(fuelToAdd > fuelInBackpack)
            fuelToAdd = fuelInBackpack;
        this.m_fFuel += fuelToAdd;
        inventory.RemoveItem(this.m_FuelItemData, fuelToAdd);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(this.m_FuelItemData.Icon, fuelToAdd, false);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(this.m_acFuelTransferSound);
        QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterFueled);
    }

    public void AddStringFromPlayer()
    {
        Inventory inventory = Player.Instance.Inventory;
        if(inventory.GetNumberOfItemsInBackpack(this.m_StringItemData) <= 0)
        {
            Player.Instance.SpeakAbility.Speak("Harvester_PlayerHasNoString");
            return;
        }
        // Each string item adds a full 1.0 of supply, enough for many bales.
        this.m_fStringSupply += 1.0f;
        inventory.RemoveItem(this.m_StringItemData, 1);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(this.m_StringItemData.Icon, 1, false);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(this.m_acStringTransferSound);
    }

    private void AccessThresherContainers()
    {
        Player.Instance.ForceSetActivity(typeof(ThresherSetupActivity), this.gameObject);
    }

    private void Reset()
    {
        // Lifts the harvester 0.4 up and sets it upright facing world forward; velocities are left
        // as they are.
        transform.position += (Vector3.up * 0.4f);
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Reverses SetupDriver: control and physics come back, the driver is re-parented to the stored
    /// parent and faces the camera's horizontal direction.
    /// </summary>
    private void RestorePlayerAt(Transform t, Vector3 vLookDir)
    {
        // Restore active script and RB
        m_Driver.GetComponent<InputBasedMovementController>().enabled = true;
        m_Driver.GetComponent<Rigidbody>().isKinematic = false;

        // Move driver outside
        m_Driver.transform.position = t.position;
        m_Driver.transform.rotation = Quaternion.LookRotation(vLookDir.normalized, Vector3.up);
        m_Driver.transform.SetParent(m_tInitialParent, true);

        // Camera setup
        CameraController.Instance.Set(m_Driver.transform);
    }

    public void NotAvailableMessage()
    {
        Player.Instance.SpeakAbility.Speak("Harvester_NotAvailable");
    }

    public void NotCompleteMessage()
    {
        Player.Instance.SpeakAbility.Speak("Harvester_NotComplete");
    }

    // In case if vehicle is fallen over
    private bool CheckFallenOver()
    {
        // The harvester counts as fallen when its up axis is more than about 78° from world up
        // (dot product 0.2 or less).
        return (Vector3.Dot(transform.up, Vector3.up)) <= 0.2f;
    }

    public void ForcedStop()
    {
        // Cached speed is zeroed too, so RPM and distance logic don't use the old value until
        // UpdateEngine runs.
        Utils.ZeroRigidbody(m_RB);
        m_vVelocity = Vector3.zero;
        m_fVelocity = 0.0f;
    }

    #endregion

    #region Public access part
    public Rigidbody GetRB { get { return m_RB; } }
    /// <summary>
    /// m/s to km/h.
    /// </summary>
    public float GetVelocityValKMH() { return m_fVelocity * 3.6f; }
    public bool HasFuel() { return m_fFuel > 0.0f; }
    public float GetFuel() { return m_fFuel; }
    /// <summary>
    /// Fuel never goes below zero here.
    /// </summary>
    public void UseFuel(float fAmount)
    {
        m_fFuel -= fAmount;
        if (m_fFuel < 0.0f) m_fFuel = 0.0f;
    }
    public float GetStringSupply()
    {
        return m_fStringSupply;
    }
    public int GetGear() { return m_iGear; }

    // Containers
    public List<ItemContainer> ItemContainers { get { return _itemContainers; } }
    public List<ItemContainer> ProcessedContainers { get { return _processedContainers; } }
    public int CapacityLimit { get { return m_iMaxCapacity; } }

    // Interface method (for process grid)
    public Sprite GetProcessedIcon(int iSlot)
    {
        // A slot shows the icon of its first item type, or no icon when empty.
        return _processedContainers[iSlot].IsEmpty() ? null : _processedContainers[iSlot].GetFirstItemDataFromDictionary().Icon;
    }
    public int GetProcessedValue(int iSlot)
    {
        return _processedContainers[iSlot].GetNumberOfAllItems();
    }

    // Ok - so no GO for IVehicle interface
    public float GetSubmersion()
    {
        return m_SubmersionChecker.Submersion;
    }

    // Area controlled ones
    public void SetAvailable(bool b)
    {
        m_bAvailable = b;
    }

    public bool IsAvailable() { return m_bAvailable; }

    public void SetHeaderConnected(bool b)
    {
        m_bHeaderConnected = b;
        m_FrontHeader.SetActive(b);
    }

    public void SetPressConnected(bool b)
    {
        m_bPressConnected = b;
        m_BackPress.SetActive(b);
    }

    // Telling the UI what can we do
    public List<string> GetExternalCommands()
    {
        // Returns the live list, so later toggles change what the caller holds.
        return m_sCommands;
    }
    #endregion

    #region Apply operations

    // For update in Update
    private void ApplyHeaderNow()
    {
        // Cut down crops
        CropManager.GetInstance().OnCutDownArea(m_BladeCollider.transform.position, m_BladeCollider.transform.right, m_BladeCollider.transform.forward, m_BladeCollider.size.x * 0.5f, m_BladeCollider.size.z * 0.5f, ItemContainer, "Scythe", true);

        // Hit targets
        Collider[] hit = Physics.OverlapBox(m_BladeCollider.transform.position, m_BladeCollider.size * 0.5f, m_BladeCollider.transform.rotation, (int)m_DamageLayerMask, QueryTriggerInteraction.Collide);
        // Crops inside the blade box have been cut into the intake. The same oriented box is then
        // overlapped against damage layers, triggers included, and each collider found may be
        // struck, swallowed or cleared.
        foreach (Collider c in hit)
        {
            // How to apply damage
            Vector3 vDir = c.transform.position - transform.position;
            vDir.y = 0.0f;

            // Hand-placed destructible
            HandPlacedDestructible hpd = c.GetComponent<HandPlacedDestructible>();
            // The component may sit on the collider or on a parent.
            if (hpd == null) hpd = c.GetComponentInParent<HandPlacedDestructible>();
            if (hpd != null)
            {
                hpd.OnStruckBy(this);
            }

            // Dynamic item stack
            DynamicItemStack dis = c.GetComponent<DynamicItemStack>();
            if (dis == null) dis = c.GetComponentInParent<DynamicItemStack>();
            if (dis != null)
            {
                // Whether the stack is taken depends on the press and the string checks in
                // ProcessDynamicStack.
                ProcessDynamicStack(dis);
            }

            // Rotten sapling
            if (c.GetComponent<VeryVeryVerySmallTree>())
            {
                // The sapling's parent needs an AppletreeGrowing component.
                c.transform.parent.GetComponent<AppletreeGrowing>().OnDestroyRotten();
            }

        }

        // UNITIVE INGREDIENTS
        var ingredientItemDataList = ItemContainer.GetListOfItemsData();
        // Processable types in the intake move whole into the first ingredient container that is
        // empty or holds that type; a type with no such container stays in the intake and may
        // later be dropped.
        foreach (ItemData id in ingredientItemDataList)
        {
            if (IsItemAvaible(id))
            {
                int notProcessedItemCount = ItemContainer.GetNumberOfItems(id);

                if (notProcessedItemCount > 0)
                {
                    int freeContainerID = GetFreeContainerID(id);

                    if (freeContainerID == -1)
                        continue;

                    // Added before removing, so the count taken from the intake is exactly what
                    // was placed.
                    _itemContainers[freeContainerID].AddItemsFromData(id, notProcessedItemCount);
                    ItemContainer.RemoveItemsByData(id, notProcessedItemCount);
                }
            }
        }

        // Process to results    
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            // Threshing: an ingredient container's whole count of its first item becomes count ×
            // truncated result amount; 30 items at amount 2 give 60. Containers whose item has no
            // FlailableItem are left untouched.
            Item icItem = _itemContainers[i].GetFirstItemFromDictionary();
            if (icItem == null)
                continue;

            FlailableItem fItem = icItem.GetComponent<FlailableItem>();
            if (fItem != null)
            {
                Ingredient fResult = fItem.FlailResult;
                // The same count of the FlailSpawn byproduct goes back into the intake, where the
                // press or heap dropping later handles it.
                int fIngredientCount = _itemContainers[i].GetNumberOfItems(icItem);
                int pcID = GetFreeProcessedContainerID(fResult._itemData);

                if (pcID != -1)
                    _processedContainers[pcID].AddItemsFromData(fResult._itemData, fIngredientCount * (int)fResult._fAmount);

                QuestManager.Instance.OnPlayerHarvestedItems(fResult._itemData, (int)fResult._fAmount);

                // Add rafa to SharedContainer
                ItemContainer.AddItemsFromData(fItem.FlailSpawn, fIngredientCount);

                // Clear container
                _itemContainers[i].RemoveItemsByData(icItem.ItemData, fIngredientCount);

                // Threshing effect needed
                if (!m_asThreshing.isPlaying)
                {
                    // Sound and FX start once; each pass then only refreshes the one-second timer
                    // that UpdateAudio counts down.
                    m_asThreshing.Play();
                    SetWorkingFX(true);
                }
                m_fThreshingTimer = 1.0f;
                QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterThresing);
            }
        }

        // Refresh number of grain bags
        RefreshGrainBags();

        // Auto-dropping rest of materials - to the heaps
        if (CheckForAutoDrop())
        {
            // Leftovers in the intake are dropped only when a full bale or heap can be formed.
            TryToAutoDrop(true);
        }

        // Overflow
        if (m_iGrainOverflow >= m_DefaultStackPrefab.MaxCapacity)
        {
            // With 1000 capacity, 1060 stored and a stack capacity of 50, the overflow is 60, so
            // one bag drops.
            DropGrainBag();
        }
    }

    /// <summary>
    /// Also runs at Start, after loading, after launches and after every header pass.
    /// </summary>
    public void RefreshGrainBags()
    {
        m_iTotalGrainCount = 0;
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            m_iTotalGrainCount += _processedContainers[i].GetNumberOfAllItems();
        }

        // With integer division, 1000 capacity over 4 sacks gives 250 each; 600 grain gives
        // ceil(2.4) = 3 sacks shown. Overflow is then total minus capacity.
        int indvCap = m_iMaxGrainCapacity / m_GrainSacks.Length;
        int cnt = Mathf.CeilToInt((float)m_iTotalGrainCount / (float)indvCap);
        for (int i = 0; i < m_GrainSacks.Length; i++)
        {
            m_GrainSacks[i].SetActive(i < cnt);
        }

        // Overflow
        m_iGrainOverflow = (m_iTotalGrainCount - m_iMaxGrainCapacity);
    }

    private bool CheckForAutoDrop()
    {
        var l = ItemContainer.GetListOfItemsData();

        // In press mode with twine for at least one bale, a drop is due once any bale prefab's
        // item reaches that prefab's receive limit.
        if (m_bPressActive && m_fStringSupply >= m_fStringUsagePerBale)
        {
            for (int i = 0; i < m_BaleStackPrefabs.Length; i++)
            {
                ItemData id = m_BaleStackPrefabs[i].StoredItemData;

                if (ItemContainer.GetNumberOfItems(id) >= m_BaleStackPrefabs[i].GetMaxItemCountToReceive(id))
                {
                    return true;
                }
            }
        }
        else
        {
            // Without baling, only hay matters: a drop is due once it reaches the dynamic hay
            // stack's point count.
            int hayCount = 0;
            float otherCount = 0.0f;
            foreach (ItemData id in l)
            {
                int itemCount = ItemContainer.GetNumberOfItems(id);
                if (itemCount > 0)
                {
                    if (id.ItemStackPrefab == m_DynamicHayStackPrefab)
                    {
                        hayCount += itemCount;
                    }
                    else
                    {
                        otherCount += (itemCount * id.Size);
                    }
                }
            }

            if (hayCount >= m_DynamicHayStackPrefab.GetComponentInChildren<DynamicItemStack>().GetMaxPointsCount())
            {
                return true;
            }

            return false;
        }
        return false;
    }

    // If mustBeFull is turned on, auto dropping works only if container would be full. (in this case, only dynamic haystack prefab is concerned)
    private void TryToAutoDrop(bool bMustBeFull)
    {
        // Empties the intake. In press mode bales are spawned first and every remaining type is
        // removed, with non-hay types collected for a summary stack. Otherwise hay becomes a
        // ground heap and other types go to the summary stack.
        var summaryIngredientList = new List<Ingredient>();

        if (m_bPressActive && m_fStringSupply >= m_fStringUsagePerBale)
        {
            int baleCounter = 0;
            for (int i = 0; i < m_BaleStackPrefabs.Length; i++)
            {
                ItemData id = m_BaleStackPrefabs[i].StoredItemData;
                int idCount = ItemContainer.GetNumberOfItems(id);
                if (idCount <= 0) continue;
                // The auto-drop path skips types that would not fill a bale; the switch-off path
                // bales partial loads.
                if (bMustBeFull && idCount < m_BaleStackPrefabs[i].GetMaxItemCountToReceive(id)) continue;

                ItemStack iStack = Instantiate(m_BaleStackPrefabs[i]);
                iStack.name = m_BaleStackPrefabs[i].name;
                iStack.AddItems(id, idCount);
                iStack.transform.parent = iStack.LastParent = DynamicsHolder.Instance.transform;
                // Bales in one call stack upward from the spawn point by the prefab's vertical
                // spacing.
                iStack.transform.position = m_tBalesSpawnPoint.position + (transform.up * baleCounter * m_BaleStackPrefabs[i].GetSpacing.y);
                iStack.transform.rotation = m_tBalesSpawnPoint.rotation;

                m_fStringSupply -= m_fStringUsagePerBale;
                ItemContainer.RemoveItemsByData(id, idCount);

                baleCounter++;
                QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterCutting);
            }

            // synchronized ingredients to the Defaultstack
            var ingredientItemDataList = ItemContainer.GetListOfItemsData();
            foreach (ItemData id in ingredientItemDataList)
            {
                int itemCount = ItemContainer.GetNumberOfItems(id);
                if (itemCount > 0)
                {
                    if (id.ItemStackPrefab != m_DynamicHayStackPrefab)
                    {
                        summaryIngredientList.Add(new Ingredient(id, itemCount));
                    }

                    ItemContainer.RemoveAndDestroyAllItemsByData(id);
                    QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterCutting);
                }
            }

            ItemContainer.Clear();
        }
        else
        {
            var ingredientItemDataList = ItemContainer.GetListOfItemsData();
            foreach (ItemData id in ingredientItemDataList)
            {
                int itemCount = ItemContainer.GetNumberOfItems(id);
                if (itemCount > 0)
                {
                    if (id.ItemStackPrefab == m_DynamicHayStackPrefab)
                    {
                        // The ray starts one unit above the heap drop point and reaches 3 units
                        // down, so terrain must lie within 2 units below the point; the closest
                        // terrain hit is used.
                        RaycastHit[] hits = Physics.RaycastAll(m_tHeapDropPoint.position + (m_tHeapDropPoint.up), -m_tHeapDropPoint.up, 3.0f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore);
                        if (hits.Length > 0)
                        {
                            RaycastHit hit = Utils.GetClosestRaycastHit(ref hits);
                            ItemStack iStack = Instantiate(m_DynamicHayStackPrefab);
                            iStack.transform.parent = iStack.LastParent = DynamicsHolder.Instance.transform;
                            iStack.transform.position = hit.point;
                            iStack.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);

                            // Content
                            DynamicItemStack dis = iStack.GetComponentInChildren<DynamicItemStack>(true);
                            // The dynamic contents are detached and filled, then the wrapper stack
                            // object is destroyed, leaving only the heap in the world.
                            dis.transform.SetParent(DynamicsHolder.Instance.transform, true);
                            dis.ForcedAddItems(id, itemCount);
                            Destroy(iStack.gameObject);

                            QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterCutting);
                        }
                    }
                    else
                    {
                        summaryIngredientList.Add(new Ingredient(id, itemCount));
                    }

                    ItemContainer.RemoveAndDestroyAllItemsByData(id);
                }
            }

            ItemContainer.Clear();
        }

        // One mixed stack holds all non-hay leftovers, placed at the bale point's x/z at the
        // harvester's height.
        if (summaryIngredientList.Count > 0)
        {
            ItemStack summaryStack = Instantiate(m_DefaultStackPrefab);
            summaryStack.transform.parent = summaryStack.LastParent = DynamicsHolder.Instance.transform;
            summaryStack.transform.position = new Vector3(m_tBalesSpawnPoint.position.x, transform.position.y, m_tBalesSpawnPoint.position.z);
            summaryStack.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);

            foreach (Ingredient ig in summaryIngredientList)
            {
                summaryStack.AddItems(ig._itemData, (int)ig._fAmount);
            }
            QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterCutting);
        }
    }

    /// <summary>
    /// Spawns one default stack and fills it with up to its capacity, taking from the last
    /// processed container backward. With a capacity of 50 and containers holding 10, 30 and 20, it
    /// takes 20, then 30, then nothing; different item types can end up in one stack.
    /// </summary>
    private void DropGrainBag()
    {
        int countToSpawn = (int)m_DefaultStackPrefab.MaxCapacity;

        ItemStack iStack = Instantiate(m_DefaultStackPrefab);
        iStack.transform.parent = iStack.LastParent = DynamicsHolder.Instance.transform;
        iStack.transform.position = new Vector3(m_tGrainBagDropPoint.position.x, transform.position.y, m_tGrainBagDropPoint.position.z);
        iStack.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);

        for (int i = (_processedContainers.Count - 1); i >= 0; i--)
        {
            int demand = countToSpawn;
            int hasOnContainer = _processedContainers[i].GetNumberOfAllItems();
            if (demand > hasOnContainer)
            {
                demand = hasOnContainer;
            }

            if (demand > 0)
            {
                ItemData id = _processedContainers[i].GetFirstItemDataFromDictionary();
                iStack.AddItems(id, demand);
                _processedContainers[i].RemoveItemsByData(id, demand);
                countToSpawn -= demand;
            }
        }

        RefreshGrainBags();
    }

    /// <summary>
    /// Runs only with the press on and any positive twine, a lower bar than the per-bale amount.
    /// Stacks on carts or hay stands are left alone.
    /// </summary>
    private void ProcessDynamicStack(DynamicItemStack dis)
    {
        if (!m_bPressActive) return;
        if (m_fStringSupply <= 0.0f) return;

        // Truck or HayStand protection
        if (dis.GetComponentInParent<Cart>() != null) return;
        if (dis.GetComponentInParent<HayStand>() != null) return;

        // Everything is OK
        dis.TransferAll(ItemContainer);
        dis.DestroyContents();
        dis.TryToAutoDestruct();
        QuestManager.Instance.OnQuestEvent(Quest.Event.HarvesterStackBoxing);
    }
    #endregion

    #region Effects
    private void SetWorkingFX(bool b)
    {
        for (int i = 0; i < m_WorkingEmitters.Count; i++)
        {
            // Writing through the copied emission module still toggles the particle system.
            ParticleSystem.EmissionModule em = m_WorkingEmitters[i].emission;
            em.enabled = b;
        }
    }

    #endregion

    #region Others
    public bool IsTurningNow()
    {
        // Counts as turning only while input pushes one way and the angle is still more than 1°
        // short of that limit.
        if (m_fSteering < -0.1f && m_fSteeringAngle > -m_fMaxSteeringAngle + 1)
            return true;

        if (m_fSteering > 0.1f && m_fSteeringAngle < m_fMaxSteeringAngle - 1)
            return true;

        return false;
    }
    #endregion

    #region Cheat

    public void Cheat_AddLotsOfProcessedGrains()
    {
        // Requires at least three processed containers and item data for these keys.
        _processedContainers[0].AddItemsFromData(SaveFileManager.Instance.GetItemDataByString("SeedBagRapeseed"), 1000);
        _processedContainers[1].AddItemsFromData(SaveFileManager.Instance.GetItemDataByString("SeedBagWheat"),    2000);
        _processedContainers[2].AddItemsFromData(SaveFileManager.Instance.GetItemDataByString("SeedBagOat"),      2000);
    }

    #endregion

    #region Save/Load
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    // Don't forget about the '|'
    // AditionalInfo: fuelValue l string supply
    public string GiveAdditionalInfoSave()
    {
        // Format is Basic>pos|rot|fuel|string|frozen|available|header|press|pressActive<Basic,
        // then Conts> and Procs> sections with containers separated by '^'. Readers split by these
        // same markers and positions.
        string data = "";

        // Basic info
        string bi = "Basic>";
        // Transform
        bi += (transform.position.x + ":" + transform.position.y + ":" + transform.position.z + "|");
        // Quaternion components are written as x, y, z, w, the order the reader passes to the
        // constructor.
        bi += (transform.rotation.x + ":" + transform.rotation.y + ":" + transform.rotation.z + ":" + transform.rotation.w + "|");
        bi += (m_fFuel + "|");
        bi += (m_fStringSupply + "|");
        bi += (m_bFrozen ? "1" : "0") + "|";
        bi += (m_bAvailable ? "1" : "0") + "|";
        bi += (m_bHeaderConnected ? "1" : "0") + "|";
        bi += (m_bPressConnected ? "1" : "0") + "|";
        bi += m_bPressActive ? "1" : "0";
        bi += "<Basic";

        //get item containers
        GenerateItemContainers();
        // Containers are generated first so saving works even before Awake has built them.
        string ic = "Conts>";
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            ic += _itemContainers[i].GetContentInfoInString() + "^";
        }
        // The trailing '^' added after the last container is removed.
        ic = ic.Remove(ic.Length - 1, 1);
        ic += "<Conts";

        //get processed containers
        string pc = "Procs>";
        for (int i = 0; i < _processedContainers.Count; i++)
        {
            pc += _processedContainers[i].GetContentInfoInString() + "^";
        }
        pc = pc.Remove(pc.Length - 1, 1);
        pc += "<Procs";


        data += bi;
        data += ic;
        data += pc;

        return data;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        // Basic info
        string[] bi = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
        // Fields are read by position: 0 position, 1 rotation, 2 fuel, 3 string, 4 frozen, 5
        // available, 6 header, 7 press, 8 press active.
        string[] posStr = bi[0].Split(':');
        Vector3 pos = new Vector3(Utils.GetFloat(posStr[0]), Utils.GetFloat(posStr[1]), Utils.GetFloat(posStr[2]));
        string[] rotStr = bi[1].Split(':');
        Quaternion rot = new Quaternion(Utils.GetFloat(rotStr[0]), Utils.GetFloat(rotStr[1]), Utils.GetFloat(rotStr[2]), Utils.GetFloat(rotStr[3]));
        float fuel = Utils.GetFloat(bi[2]);
        float stringSupply = Utils.GetFloat(bi[3]);

        transform.position = pos;
        transform.rotation = rot;
        m_fFuel = fuel;
        m_fStringSupply = stringSupply;
        // Freezing goes through the area handler so the rigidbody also becomes kinematic.
        if (bi[4] == "1")
        {
            OnFrozenByArea();
        }

        m_bAvailable = (bi[5] == "1");
        m_bHeaderConnected = (bi[6] == "1");
        m_bPressConnected = (bi[7] == "1");
        m_bPressActive = (bi[8] == "1");

        // item delegating containers
        GenerateItemContainers();

        // read item containers
        if (info.Contains("Conts>"))
        {
            // The i-th saved part fills the i-th container, so the saved and current container
            // counts need to match.
            string[] ic = Utils.ExtractString(info, "Conts>", "<Conts").Split('^');
            // fill containers
            for (int i = 0; i < _itemContainers.Count; i++)
            {
                _itemContainers[i].SetContainerWithString(ic[i]);
            }
        }

        // read processed containers
        if (info.Contains("Procs>"))
        {
            string[] pc = Utils.ExtractString(info, "Procs>", "<Procs").Split('^');

            // fill containers
            for (int i = 0; i < _processedContainers.Count; i++)
            {
                _processedContainers[i].SetContainerWithString(pc[i]);
            }
        }

        // Always returns null.
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }

    /// <summary>
    /// Parks the wheels and pushes the loaded flags into their visible objects and UI labels. The
    /// header's active state is not part of the saved data.
    /// </summary>
    public void PostLoad()
    {
        // Just in case - wheels should be stopped
        foreach (WheelCollider wheel in m_AllWheelColliders)
        {
            wheel.motorTorque = 0.0f;
            wheel.brakeTorque = 100.0f;
        }

        SetHeaderConnected(m_bHeaderConnected);
        SetPressConnected(m_bPressConnected);
        SetPressActive(m_bPressActive);

        RefreshGrainBags();
    }

    public bool ShouldBeFrozen()
    {
        // The harvester always accepts freezing by area.
        return true;
    }

    public void OnFrozenByArea()
    {
        // A kinematic body stops physics motion, and the flag stops every update and collision
        // handler.
        m_RB.isKinematic = true;
        m_bFrozen = true;
    }

    public void OnUnfrozenByArea()
    {
        m_bFrozen = false;
        m_RB.isKinematic = false;
    }
    #endregion
}
