/*
 * Drives a player-ridden motorcycle on Unity wheel colliders and manages its fuel, turbo,
 * passenger animal, trunk, area freezing and save data. Input arrives through SetControls and the
 * gear, turbo and light methods. Update eases the applied controls toward the wanted ones and
 * derives speed, RPM and fuel use; FixedUpdate turns those into motor, brake and steering values
 * and keeps a five-sample velocity average; LateUpdate spins the visible wheels and handlebar.
 * SetActive(true) must run before driving so that m_Driver is set, and SetActive(false) shuts the
 * engine down. A saved passenger is only resolved by save ID in PostLoad, after the save has been
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Motorcycle : MonoBehaviour, IInteractive, IJointConnector, ISaveObject, IAreaSustainObject, IPrePostSave
{
    /// <summary>
    /// Exposes the rigidbody cached in Awake, so it is null before Awake has run.
    /// </summary>
    public Rigidbody GetRB { get { return m_RB; } }

    [Header("Drive params")]
    [SerializeField] private float m_fMaxTorqueValue = 100.0f;
    [SerializeField] private float m_fMaxBrakeValue = 100.0f;
    [SerializeField] private float m_fMaxSteeringAngle = 60.0f;
    [SerializeField] private LayerMask m_RoadLayerMask;
    /// <summary>
    /// Scales horizontal speed in m/s into normalized RPM. For example, 5 m/s times 0.2 in a gear
    /// with ratio 1.0 gives an RPM of 1.0, which is the point where drive torque reaches zero.
    /// </summary>
    [SerializeField] private float m_fWheelRPMMul = 0.2f;
    /// <summary>
    /// Multiplied by the sideways speed and applied as yaw torque on every active physics step.
    /// </summary>
    [SerializeField] private float m_fSlideCounterTorque = 200.0f;
    [SerializeField] private float m_fMinCrashVelocityKMH = 25.0f;
    [SerializeField] private float m_fMinGetOffVelocityKMH = 15.0f;
    /// <summary>
    /// Sampled with the speed in km/h to set how fast steering input moves toward the wanted value.
    /// </summary>
    [SerializeField] private AnimationCurve m_acSteeringVelocityCurve;

    [Header("Fuel")]
    [SerializeField] private ItemData m_FuelItemData;
    [SerializeField] private float m_fMaxFuel = 7.0f;
    /// <summary>
    /// Fuel per second at RPM 0. Usage rises linearly to m_fMaxFuelUsage at RPM 1 and stays there
    /// above it.
    /// </summary>
    [SerializeField] private float m_fIdleFuelUsage = 0.01f;
    [SerializeField] private float m_fMaxFuelUsage = 0.1f;
    [SerializeField] private ItemData m_TurboItemData;
    [SerializeField] private float m_fTurboDuration = 3.0f;
    [SerializeField] private float m_fTurboForce = 100.0f;
    /// <summary>
    /// Scales the extra rotation given to the passenger's spine bone from the smoothed acceleration
    /// in LateUpdate.
    /// </summary>
    [SerializeField] private float m_fPassengerInertiaMul = 1.0f;


    [Header("Points")]
    [SerializeField] private Transform m_tDriverPoint;
    [SerializeField] private Transform m_tExitPointLeft;
    [SerializeField] private Transform m_tExitPointRight;
    [SerializeField] private Transform m_tPassengerPoint;
    [SerializeField] private Transform m_tPassengerExitPoint;
    [SerializeField] private Transform m_tCenterOfMass;
    [SerializeField] private Transform m_tRearConnectionPoint;

    [Header("Hierarchy setup")]
    [SerializeField] private WheelCollider m_WheelColliderRear;
    [SerializeField] private Transform m_tWheelRear;
    [SerializeField] private WheelCollider m_WheelColliderSide;
    [SerializeField] private Transform m_tWheelSide;
    [SerializeField] private WheelCollider m_WheelColliderFront;
    [SerializeField] private Transform m_tWheelFront;
    [SerializeField] private Transform m_tSteeringWheel;

    [Header("Audio")]
    [SerializeField] private GameObject m_MainAudio;
    [SerializeField] private AudioClip m_acEngineStart;
    [SerializeField] private AudioClip m_acEngineStop;
    [SerializeField] private AudioClip m_acEngineIdle;
    [SerializeField] private AudioClip m_acGearShift;
    [SerializeField] private AudioClip m_acFuelTransferSound;
    [SerializeField] private AudioClip[] m_acCollisions;
    [SerializeField] private AudioClip m_acDriverAccident;

    [Header("FX")]
    [SerializeField] private ParticleSystem m_psExhaust;
    [SerializeField] private ParticleSystem m_psTurboFire;

    // runtime vars
    private bool m_bActive;
    /// <summary>
    /// m_fThrottle, m_fBrakes and m_fSteering are the applied values. Update eases them toward the
    /// m_fWanted* values that SetControls stores.
    /// </summary>
    private float m_fThrottle;
    private float m_fBrakes;
    private float m_fSteering;
    /// <summary>
    /// Index into m_fTransmissions. It starts at 1, the first forward ratio, and is clamped to the
    /// array bounds by OnGearUp and OnGearDown.
    /// </summary>
    private int m_iGear = 1;
    /// <summary>
    /// Index 0 is reverse, because its negative ratio flips the motor torque. Indices 1 to 3 are
    /// forward ratios that shrink with each gear, so RPM grows more slowly with speed in higher
    /// gears.
    /// </summary>
    private float[] m_fTransmissions = new float[] { -1.0f, 1.0f, 0.5f, 0.25f };

    private float m_fNormRPM;
    private float m_fFuel;
    private float m_fVelocity;
    private float m_fSlideVel;
    private float m_fAcc;
    private Vector3 m_vVelocity = Vector3.zero;
    private Vector3 m_vAcc = Vector3.zero;
    private Vector3 m_vTargetAcc = Vector3.zero;
    private Vector3 m_vPrevVelocity = Vector3.zero;
    private Vector3 m_vAverageVelocity = Vector3.zero;
    /// <summary>
    /// Holds the rigidbody velocities of the last five active physics steps, which FixedUpdate
    /// averages.
    /// </summary>
    private List<Vector3> m_vVelocities = new List<Vector3>();
    private Quaternion m_qSteeringWheelInitRot = Quaternion.identity;

    private float m_fWantedThrottle;
    private float m_fWantedSteering;
    private float m_fWantedBrakes;
    private GameObject m_Driver;
    private Transform m_tInitialParent;
    private Rigidbody m_RB;
    private AudioSource m_asEngine;
    private AudioSource m_asTurbo;
    private ParticleSystem.EmissionModule m_psExhaust_EM;
    private ParticleSystem.EmissionModule m_psTurbo_EM;
    private float m_fTurboTimer;
    private VehicleLight m_Lights;
    private SubmersionChecker m_SubmersionChecker;
    private AIAnimal2_0 m_Passenger;
    private Transform m_tInitPassengerParent;
    private Transform m_tPassengerSpineBone;
    private bool m_bFrozen;
    private float m_fNoiseTimer = 1.0f;
    private AudioTires m_AudioTires;
    private Vector3 m_vToPlayer = Vector3.zero;
    /// <summary>
    /// True means the bike is held with full braking. SetControls clears it when throttle exceeds
    /// 0.1 and sets it again when braking at or below 0.2 m/s.
    /// </summary>
    private bool m_bStopped = true;
    private float m_fVel;
    private Vector3 m_vAccAxis = Vector3.zero;
    private Vector3 m_vVel = Vector3.zero;
    private Vector3 m_vSteeringForward = Vector3.zero;
    private CharacterState_LeadingHorse m_LeadingAnimalsState { get; set; }
    // if some animals are led by player and player goes with bike, animals can be transpored with the bike
    private int m_iLedAnimalID = -1;
    // stores saved passenger id, converted to animal in Postload
    private int m_iPassengerID = 0;
    public Action OnFallOver { get; set; }
    [Header("Misc")]
    [SerializeField] private Item m_Trunk;
    [Tooltip("Name of animal field in AI script")]
    [SerializeField] private string[] m_sAnimalPassengerNames;
    [SerializeField] private bool m_bDebug = false;


    void Awake()
    {
        // The handlebar is reset to this rotation every LateUpdate before the steering angle is
        // applied, so the steering rotation never accumulates across frames.
        m_qSteeringWheelInitRot = m_tSteeringWheel.localRotation;

        // Awake assumes a Rigidbody, SubmersionChecker, AudioTires and a child VehicleLight are
        // present. It also assumes m_MainAudio has children named EngineAudio and TurboAudio, and
        // any of these missing throws here.
        m_RB = GetComponent<Rigidbody>();
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;
        m_Lights = GetComponentInChildren<VehicleLight>();
        m_SubmersionChecker = GetComponent<SubmersionChecker>();
        m_AudioTires = GetComponent<AudioTires>();
        m_AudioTires.enabled = false;
        m_asEngine = m_MainAudio.transform.Find("EngineAudio").GetComponent<AudioSource>();
        m_asTurbo = m_MainAudio.transform.Find("TurboAudio").GetComponent<AudioSource>();
        m_asTurbo.volume = 0;
        m_asTurbo.Stop();
        m_psExhaust_EM = m_psExhaust.emission;
        m_psExhaust_EM.enabled = false;
        m_psTurbo_EM = m_psTurboFire.emission;
        m_psTurbo_EM.enabled = false;

        // Starts with the same hold brake torque that PostLoad applies, until FixedUpdate takes
        // over.
        m_WheelColliderRear.brakeTorque = m_WheelColliderSide.brakeTorque = m_WheelColliderFront.brakeTorque = 100.0f;
        // The trunk is saved through this bike's own save string, not on its own, and its collider
        // stays off.
        m_Trunk.IgnoreSave = true;
        m_Trunk.GetComponent<Collider>().enabled = false;
    }

    void Start()
    {
        // Caches the state whose Animals list supplies led animals for the passenger interactions.
        m_LeadingAnimalsState = KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>();
        SendRequestID();
    }

    void Update()
    {
        // A frozen bike skips all simulation, and because the rigidbody is kinematic while frozen,
        // it also does not move.
        if (m_bFrozen)
            return;
        if (m_bActive)
        {
            // Lerp with deltaTime as t moves about that fraction of the remaining gap each frame.
            // Steering uses the speed curve as its rate, throttle uses a rate of 1 and brakes a
            // rate of 2.
            m_fSteering = Mathf.Lerp(m_fSteering, m_fWantedSteering, Time.deltaTime * m_acSteeringVelocityCurve.Evaluate(GetVelocityValKMH()));
            m_fThrottle = Mathf.Lerp(m_fThrottle, m_fWantedThrottle, Time.deltaTime);
            m_fBrakes = Mathf.Lerp(m_fBrakes, m_fWantedBrakes, Time.deltaTime * 2.0f);
        }

        // UpdateEngine runs before UpdateAudio, so the audio pitch uses the RPM from this frame.
        UpdateEngine();
        UpdateAudio();
    }
    private void LateUpdate()
    {
        if (m_bFrozen)
            return;
        if (m_bActive)
        {
            // Wheel spin in degrees is speed times dt times Rad2Deg divided by the radius. For
            // example, 2 m/s over 0.02 s on a 0.3 m wheel gives 0.133 rad, about 7.6 degrees.
            float fDeltaAngle = Time.smoothDeltaTime * Mathf.Rad2Deg;

            // Samples the rigidbody velocity at each wheel's contact point, its center minus the
            // radius along the bike's up axis, and keeps the forward component.
            m_vVel = m_RB.GetPointVelocity(m_WheelColliderRear.transform.position - transform.up * m_WheelColliderRear.radius);
            m_fVel = Vector3.Dot(m_vVel, transform.forward);
            m_tWheelRear.Rotate(Vector3.back * ((m_fVel * fDeltaAngle) / m_WheelColliderRear.radius));

            m_vVel = m_RB.GetPointVelocity(m_WheelColliderSide.transform.position - transform.up * m_WheelColliderSide.radius);
            m_fVel = Vector3.Dot(m_vVel, transform.forward);
            m_tWheelSide.Rotate(Vector3.back * ((m_fVel * fDeltaAngle) / m_WheelColliderSide.radius));

            // The front wheel uses the handlebar's up axis flattened to the horizontal plane as
            // its forward direction, so its spin follows the steering angle.
            m_vSteeringForward = m_tSteeringWheel.up;
            m_vSteeringForward.y = 0;
            m_vVel = m_RB.GetPointVelocity(m_WheelColliderFront.transform.position - transform.up * m_WheelColliderFront.radius);
            m_fVel = Vector3.Dot(m_vVel, m_vSteeringForward.normalized);
            m_tWheelFront.Rotate(Vector3.back * ((m_fVel * fDeltaAngle) / m_WheelColliderFront.radius));

            m_tSteeringWheel.localRotation = m_qSteeringWheelInitRot;
            m_tSteeringWheel.Rotate(Vector3.left * (m_fSteering * m_fMaxSteeringAngle), Space.Self);

            // Tilts the seated passenger's spine about an axis perpendicular to both the
            // acceleration and the bike's up axis, scaled by the acceleration size. This is
            // applied after animation in LateUpdate.
            if (m_tPassengerSpineBone != null && m_fAcc > 0)
            {
                m_vAccAxis = Vector3.Cross(m_vAcc.normalized, transform.up) * m_fAcc;
                m_tPassengerSpineBone.Rotate(m_vAccAxis * m_fPassengerInertiaMul, Space.World);
            }
        }
    }
    private void FixedUpdate()
    {
        if (m_bFrozen)
            return;
        if (m_bActive)
        {
            // With no fuel, this tiny constant is used in place of real drive torque.
            float fTorque = 0.0001f;
            if (HasFuel())
            {
                // Torque falls off linearly with RPM. For example, throttle 1 in gear 2 (ratio
                // 0.5) at 5 m/s gives an RPM of 0.5, a falloff of 0.5 and a torque of 1 × 0.5 ×
                // 100 × 0.5 = 25. At RPM 1 or above the torque is zero.
                float fFalloffMul = Mathf.Clamp01(1.0f - m_fNormRPM);
                fTorque = m_fThrottle * m_fTransmissions[m_iGear] * m_fMaxTorqueValue * fFalloffMul;
            }
            m_WheelColliderRear.motorTorque = m_WheelColliderSide.motorTorque = m_WheelColliderFront.motorTorque = fTorque;

            m_RB.AddTorque(transform.up * m_fSlideVel * m_fSlideCounterTorque);

            float fBrakeTorque = 0.0f;
            // The later checks override or add to this in order: a stopped bike gets full brake,
            // replacing the input, and over-revving adds (RPM − 1) × 3. For example, RPM 1.2 with
            // no braking gives 0.6 × 100 = 60 brake torque.
            if (m_fWantedBrakes > 0)
                fBrakeTorque = m_fBrakes;
            if (m_bStopped)
                fBrakeTorque = 1.0f;
            if (m_fNormRPM > 1.0f)
                fBrakeTorque += (m_fNormRPM - 1.0f) * 3.0f;
            m_WheelColliderRear.brakeTorque = m_WheelColliderSide.brakeTorque = m_WheelColliderFront.brakeTorque = fBrakeTorque * m_fMaxBrakeValue;

            // Only the front collider steers. The same angle is shown on the handlebar in
            // LateUpdate.
            m_WheelColliderFront.steerAngle = m_fSteering * m_fMaxSteeringAngle;

            if (m_fTurboTimer > 0)
                m_RB.AddForce(transform.forward * m_fTurboForce);

            // The sum is always divided by 5, so right after the history is cleared the average is
            // scaled down. For example, one sample of 10 m/s averages to 2 m/s.
            m_vAverageVelocity = Vector3.zero;
            m_vVelocities.Add(m_RB.velocity);
            if (m_vVelocities.Count > 5)
            {
                m_vVelocities.RemoveAt(0);
            }
            for (int i = 0; i < m_vVelocities.Count; i++)
            {
                m_vAverageVelocity += m_vVelocities[i];
            }
            m_vAverageVelocity /= 5;

            // The raw acceleration comes from the change in the averaged velocity between physics
            // steps. UpdateEngine then smooths it into m_vAcc.
            m_vTargetAcc = (m_vAverageVelocity - m_vPrevVelocity) / Time.fixedDeltaTime;
            m_vPrevVelocity = m_vAverageVelocity;
        }
        else
        {
            // While no one is driving, the wheels are held at full brake with no drive.
            m_WheelColliderRear.brakeTorque = m_WheelColliderSide.brakeTorque = m_WheelColliderFront.brakeTorque = m_fMaxBrakeValue;
            m_WheelColliderRear.motorTorque = m_WheelColliderSide.motorTorque = m_WheelColliderFront.motorTorque = 0.0f;
        }

        // Submersion maps linearly to drag, from 0 when dry to 20 when fully submerged, and this
        // applies whether or not the bike is active.
        m_RB.drag = Mathf.Lerp(0.0f, 20.0f, m_SubmersionChecker.Submersion);
    }
    private void OnCollisionEnter(Collision collision)
    {                
        if (m_bFrozen)
            return;
        // bHitsCar is true when the other object's layer is not in the road mask. The rider is
        // thrown off only at or above the crash speed, and never by the player.
        bool bIsHuman = collision.gameObject.GetComponent<Player>();
        bool bHitsCar = (m_RoadLayerMask == (m_RoadLayerMask | (1 << collision.gameObject.layer))) == false;
        if (GetVelocityValKMH() >= m_fMinCrashVelocityKMH && bHitsCar && !bIsHuman)
        {
            // Deactivating first stops the engine and sets the brakes. OnPlayerFallingOff then
            // reparents the driver and unloads any passenger before listeners are notified.
            SetActive(false);
            OnPlayerFallingOff();

            OnFallOver?.Invoke();
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        // The player's side picks the offered actions. The left side gives ride and refuel, and
        // the right side gives the trunk and the passenger actions. A bike tipped past the
        // fallen-over threshold offers only a reset.
        m_vToPlayer = Player.Instance.transform.position - transform.position;
        bool bOnLeft = Vector3.Dot(m_vToPlayer.normalized, transform.right) < 0;

        if (CheckFallenOver())
        {
            list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
        }
        else if (bOnLeft)
        {
            list.Add(new Interaction("Use", typeof(MotorcycleDrivingActivity), gameObject));
            list.Add(new Interaction("AddFuel", null, gameObject, AddFuelFromPlayer));
        }
        else
        {
            m_Trunk.GetInteractions(list);
            if (HasPassenger())
            {
                list.Add(new Interaction("RemovePassenger", null, gameObject, RemovePassenger));
            }else if (IsViablePassengerLed(out m_iLedAnimalID))
            {
                list.Add(new Interaction("InsertPassenger", null, gameObject, InsertPassenger));
            }
        }
    }
    /// <summary>
    /// Activation always takes the current player as driver. Deactivation forces full braking and
    /// clears the throttle, so the next activation starts from rest.
    /// </summary>
    public void SetActive(bool b)
    {
        m_bActive = b;
        m_bStopped = true;// force reset brakes
        if (b)
        {
            m_Driver = Player.Instance.gameObject;
            SetupDriver();
        }
        else
        {
            m_WheelColliderRear.brakeTorque = m_WheelColliderSide.brakeTorque = m_WheelColliderFront.brakeTorque = m_fMaxBrakeValue;
            m_fThrottle = m_fWantedThrottle = 0.0f;
            m_fBrakes = m_fWantedBrakes = 1.0f;
        }

        if (b)
        {
            m_MainAudio.SetActive(true);
            m_asEngine.loop = false;
            if (HasFuel())// THE ORDER OF THE NEXT TWO CALLS IS IMPORTANT - SUBMERSION OVERRIDES THE SOUND IF HAPPENS LAST
            {
                m_asEngine.clip = m_acEngineStart;
                m_asEngine.Play();
                m_fNoiseTimer = 1.0f;
            }
            m_SubmersionChecker.ForceCheckNow();
        }
        else
        {
            m_asEngine.loop = false;
            if (HasFuel())
            {
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();
            }

            m_Lights.SetOn(false);
            m_fTurboTimer = 0.0f;
            m_psTurbo_EM.enabled = false;
            if (m_asTurbo.isPlaying)
                m_asTurbo.Stop();
        }
        m_AudioTires.enabled = b;
    }

    /// <summary>
    /// Only stores the wanted values. Update eases toward them, and m_bStopped changes here, which
    /// decides in FixedUpdate whether the hold brake applies.
    /// </summary>
    public void SetControls(float fSteering, float fThrottle, float fBrakes)
    {
        m_fWantedSteering = fSteering;
        m_fWantedThrottle = fThrottle;
        m_fWantedBrakes = fBrakes;

        if (m_fWantedThrottle > 0.1f)
        {
            m_bStopped = false;
        }
        else if(m_fWantedBrakes > 0.1f && m_fVelocity <= 0.2f)
        {
            m_bStopped = true;
        }
    }

    /// <summary>
    /// The shift sound plays only when a higher gear exists. The index is then incremented and
    /// clamped, so pressing at the top gear does nothing audible.
    /// </summary>
    public void OnGearUp()
    {
        if (m_iGear < m_fTransmissions.Length - 1)
        {
            m_asEngine.PlayOneShot(m_acGearShift);
        }
            

        m_iGear++;
        if (m_iGear > m_fTransmissions.Length - 1)
            m_iGear = m_fTransmissions.Length - 1;
    }

    /// <summary>
    /// Works like OnGearUp downward. Gear 0 is reverse and is the lowest index reachable.
    /// </summary>
    public void OnGearDown()
    {
        if (m_iGear > 0)
        {
            m_asEngine.PlayOneShot(m_acGearShift);
        }
            
        m_iGear--;
        if (m_iGear < 0)
            m_iGear = 0;
    }

    public void ToggleLights()
    {
        m_Lights.Toggle();
    }

    /// <summary>
    /// Turns off the player's own movement and physics and seats them at the driver point. The
    /// original parent is stored so the exit paths can restore it.
    /// </summary>
    void SetupDriver()
    {
        m_Driver.GetComponent<InputBasedMovementController>().enabled = false;
        m_Driver.GetComponent<Rigidbody>().isKinematic = true;
        m_tInitialParent = m_Driver.transform.parent;
        m_Driver.transform.position = m_tDriverPoint.position;
        m_Driver.transform.rotation = m_tDriverPoint.rotation;
        m_Driver.transform.SetParent(m_tDriverPoint, true);

        CameraController.Instance.ResetRotation();
    }

    /// <summary>
    /// The rider exits on the side the camera faces horizontally and is turned to face that look
    /// direction.
    /// </summary>
    public void OnPlayerGettingOff()
    {
        Vector3 vLookDir = CameraController.Instance.transform.forward;
        vLookDir.y = 0;
        if (Vector3.Dot(vLookDir.normalized, transform.right) > 0)
            RestorePlayerAt(m_tExitPointRight, vLookDir.normalized);
        else
            RestorePlayerAt(m_tExitPointLeft, vLookDir.normalized);

    }
    /// <summary>
    /// Called on a crash. It restores only the driver's parent, plays an accident line and a random
    /// collision clip, and removes any passenger.
    /// </summary>
    public void OnPlayerFallingOff()
    {
        m_Driver.transform.SetParent(m_tInitialParent, true);
        // if tractor has passenger, he gets hurt too
        if (m_Passenger)
        {
            m_Passenger.PlayRandomSoundNow(true);
            RemovePassenger();
        }
        
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acDriverAccident);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acCollisions[UnityEngine.Random.Range(0, m_acCollisions.Length)]);
    }

    /// <summary>
    /// Reverses SetupDriver by turning movement back on, making the rigidbody dynamic, placing the
    /// player at the exit point and restoring the saved parent, then points the camera at the
    /// player.
    /// </summary>
    void RestorePlayerAt(Transform t, Vector3 vLookDir)
    {
        m_Driver.GetComponent<InputBasedMovementController>().enabled = true;
        m_Driver.GetComponent<Rigidbody>().isKinematic = false;
        m_Driver.transform.position = t.position;
        m_Driver.transform.rotation = Quaternion.LookRotation(vLookDir, Vector3.up);
        m_Driver.transform.SetParent(m_tInitialParent, true);

        CameraController.Instance.Set(m_Driver.transform);
    }
    void UpdateEngine()
    {
        // Speed is the horizontal part of the five-sample average. m_fSlideVel is its sideways
        // component along the bike's right axis, in m/s.
        m_vVelocity = m_vAverageVelocity;
        m_vVelocity.y = 0;
        m_fVelocity = m_vVelocity.magnitude;
        m_fSlideVel = Vector3.Dot(m_vVelocity.normalized, transform.right) * m_fVelocity;

        if (HasFuel())
        {
            // The absolute ratio is used, so reverse gives the same positive RPM as first gear at
            // the same speed.
            m_fNormRPM = m_fVelocity * m_fWheelRPMMul * Mathf.Abs(m_fTransmissions[m_iGear]);


            if (m_bActive)
            {
                // For example, with the default usages and an RPM of 0.5, the bike burns 0.01 +
                // 0.09 × 0.5 = 0.055 fuel per second.
                m_fFuel -= Time.deltaTime * Mathf.Lerp(m_fIdleFuelUsage, m_fMaxFuelUsage, m_fNormRPM);

                if (m_fTurboTimer > 0.0f)
                    m_fTurboTimer -= Time.deltaTime;
            }
            // Running dry plays the stop clip once. After that HasFuel is false, so later frames
            // take the no-fuel branch.
            if (m_fFuel < 0.0f)
            {
                m_fFuel = 0.0f;
                m_fTurboTimer = 0.0f;

                m_asEngine.loop = false;
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();
                if (m_asTurbo.isPlaying)
                    m_asTurbo.Stop();
            }
        }
        else
        {
            m_fNormRPM = 0.0f;
            m_fTurboTimer = 0.0f;
            if (m_asTurbo.isPlaying)
                m_asTurbo.Stop();
        }
        // Eases the raw acceleration from FixedUpdate at three times the smoothed frame time.
        // LateUpdate uses the result to tilt the passenger.
        m_vAcc = Vector3.Lerp(m_vAcc, m_vTargetAcc, Time.smoothDeltaTime * 3.0f);
        m_fAcc = m_vAcc.magnitude;

        // FX
        m_psExhaust_EM.enabled = HasFuel() && m_bActive;
        // Exhaust rate and speed rise linearly with RPM up to 1, from 5 to 20 particles per second
        // and from 0.6 to 1.2 speed.
        m_psExhaust_EM.rateOverTime = Mathf.Lerp(5.0f, 20.0f, m_fNormRPM);
        m_psExhaust.startSpeed = Mathf.Lerp(0.6f, 1.2f, m_fNormRPM);
        m_psTurbo_EM.enabled = m_fTurboTimer > 0 && m_bActive;
    }
    void UpdateAudio()
    {
        if (m_bActive)
        {
            if (HasFuel())
            {
                // When the start clip, which is not looped, finishes, the looping idle clip takes
                // over. While a clip plays, pitch follows RPM from 0.8 to 1.3.
                if (!m_asEngine.isPlaying)
                {
                    m_asEngine.clip = m_acEngineIdle;
                    m_asEngine.Play();
                    m_asEngine.loop = true;
                }

                else
                {
                    m_asEngine.pitch = Mathf.Lerp(0.8f, 1.3f, m_fNormRPM);
                }

                if (m_asTurbo.isPlaying)
                {
                    // Turbo volume follows the remaining turbo time, so it fades over the last
                    // second.
                    m_asTurbo.volume = Mathf.Clamp01(m_fTurboTimer);
                }
            }
            // While active, a ScaryPoint is spawned at the bike first after m_fNoiseTimer runs
            // out, then every 2 seconds. It passes 30 when fuel remains and 15 otherwise.
            m_fNoiseTimer -= Time.deltaTime;
            if (m_fNoiseTimer <= 0)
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
        }
    }

    public void AddFuelFromPlayer()
    {
        if (m_fFuel >= m_fMaxFuel)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_FuelTankFull");
            return;
        }

        Inventory PlayerInventory = Player.Instance.Inventory;
        int iPlayerHas = PlayerInventory.GetNumberOfItemsInBackpack(m_FuelItemData);
        if (iPlayerHas <= 0)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
            return;// player has no fuel on him
        }

        // Fuel is added in whole items, capped by the free whole units, by 5 per use and by what
        // the player carries. For example, max 7 and fuel 2.3 give 7 − 3 = 4 items, or 2 if the
        // player has only 2. With fuel at 6.5 the result is 0.
        int iTakeAmount = (int)m_fMaxFuel - Mathf.CeilToInt(m_fFuel);
        if (iTakeAmount > 5)
            iTakeAmount = 5;
        if (iTakeAmount > iPlayerHas)
            iTakeAmount = iPlayerHas;

        m_fFuel += iTakeAmount;
        PlayerInventory.RemoveItem(m_FuelItemData, iTakeAmount);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FuelItemData.Icon, iTakeAmount, false);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);

        QuestManager.Instance.OnQuestEvent(Quest.Event.MotorcycleFueled);
    }

    /// <summary>
    /// A turbo can't start while one is running or the tank is empty. Each turbo uses one item and
    /// adds forward force in FixedUpdate until the timer, counted down in UpdateEngine, runs out.
    /// </summary>
    public void OnTurbo()
    {
        if (m_fTurboTimer > 0)
            return;
        if (!HasFuel())
            return;

        if (Player.Instance.Inventory.GetNumberOfItemsInBackpack(m_TurboItemData) > 0)
        {
            Player.Instance.Inventory.RemoveItem(m_TurboItemData, 1);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_TurboItemData.Icon, 1, false);
            m_fTurboTimer = m_fTurboDuration;
            m_asTurbo.Play();
            m_asTurbo.volume = 1.0f;

            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);
        }
        else
            Player.Instance.SpeakAbility.Speak("NoTurboItems");
    }

    void Reset()
    {
        // Lifts the bike slightly and sets it upright, facing world forward.
        transform.position += Vector3.up * 0.4f;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }
    bool CheckFallenOver()
    {
        // Counts as fallen once the up axis is tilted so that its dot with world up is 0.2 or
        // less, about 78 degrees or more from vertical.
        return Vector3.Dot(transform.up, Vector3.up) <= 0.2f;
    }
    public void ForcedStop()
    {
        // Clears the rigidbody motion and every derived speed and acceleration value, including
        // the velocity history. Without clearing the history, the old samples would still shape
        // the average and acceleration.
        Utils.ZeroRigidbody(m_RB);

        m_fThrottle = m_fWantedThrottle = 0.0f;
        m_vVelocity = Vector3.zero;
        m_fVelocity = 0.0f;
        m_fSlideVel = 0.0f;
        m_vAcc = Vector3.zero;
        m_fAcc = 0.0f;
        m_vTargetAcc = Vector3.zero;
        m_vPrevVelocity = Vector3.zero;
        m_vAverageVelocity = Vector3.zero;
        m_vVelocities.Clear();
    }
    public float GetVelocityValKMH()
    {
        // Converts m/s to km/h. For example, 7 m/s is 25.2 km/h, just over the default crash speed
        // of 25.
        return m_fVelocity * 3.6f;
    }
    public int GetGear() { return m_iGear; }
    public float GetFuel() { return m_fFuel; }
    public bool HasFuel() { return m_fFuel > 0; }
    public float GetSubmersion() { return m_SubmersionChecker.Submersion; }
    /// <summary>
    /// Removes fuel and clamps it at zero. It doesn't play the stop sound that UpdateEngine plays
    /// when fuel runs out there.
    /// </summary>
    public void UseFuel(float fAmount)
    {
        m_fFuel -= fAmount;
        if (m_fFuel < 0)
            m_fFuel = 0;
    }

    public bool CanGetOffNow()
    {
        return GetVelocityValKMH() <= m_fMinGetOffVelocityKMH;
    }
    /// <summary>
    /// Returns the index of the first led animal, in list order, whose name matches any entry in
    /// m_sAnimalPassengerNames, or −1 with false if none matches.
    /// </summary>
    bool IsViablePassengerLed(out int ledID)
    {
        int iLedIndex = 0;
        foreach (AIAnimal2_0 a in m_LeadingAnimalsState.Animals)
        {
            foreach (string sName in m_sAnimalPassengerNames)
            {
                if (a.NameOfAnimal == sName)
                {
                    ledID = iLedIndex;
                    return true;
                }
            }
            iLedIndex++;
        }
        ledID = -1;
        return false;
    }
    void InsertPassenger()
    {
        InsertPassenger(null);
    }
    void InsertPassenger(AIAnimal2_0 ai)
    {
        // A null argument means the passenger comes from the led-animal index captured during the
        // interaction query. PostLoad passes the restored animal directly.
        if (ai == null)
        {
            if (m_iLedAnimalID == -1)
                return;
            m_Passenger = m_LeadingAnimalsState.Animals[m_iLedAnimalID];
        }
        else
        {
            m_Passenger = ai;
        }
        // The animal's AI, physics and every child hit collider are switched off so it rides as a
        // fixed child of the passenger point.
        m_Passenger.enabled = false;
        m_tInitPassengerParent = m_Passenger.transform.parent;
        m_Passenger.transform.position = m_tPassengerPoint.position;
        m_Passenger.transform.rotation = m_tPassengerPoint.rotation;
        m_Passenger.transform.parent = m_tPassengerPoint;
        m_Passenger.GetComponent<Collider>().enabled = false;
        m_Passenger.GetComponent<Rigidbody>().isKinematic = true;
        foreach (AnimalDamage a in m_Passenger.GetComponentsInChildren<AnimalDamage>(true))
            a.GetComponent<Collider>().enabled = false;
        foreach (BodyPartAnimal a in m_Passenger.GetComponentsInChildren<BodyPartAnimal>(true))
            a.GetComponent<Collider>().enabled = false;
        m_Passenger.GetComponent<Animator>().SetInteger("Animer", 10);
        m_Passenger.GetComponent<Animator>().SetBool("Sit", true);

        // reset acceleration to not mess horse position - it is also a transform
        m_vAcc = m_vTargetAcc = Vector3.zero;
        // Each child transform whose name contains Spine1 is checked, and the last match becomes
        // the bone tilted in LateUpdate.
        foreach(Transform t in m_Passenger.GetComponentsInChildren<Transform>())
        {
            if(t.name.Contains("Spine1"))
            {
                m_tPassengerSpineBone = t;
            }
        }

        // Called last, once the animal is already seated and parented to the bike.
        m_Passenger.StopLeadingAnimal();
    }
    void RemovePassenger()
    {
        // Reverses InsertPassenger and places the animal at the passenger exit point. It is safe
        // to call when there is no passenger.
        if (m_Passenger == null)
            return;
        m_Passenger.enabled = true;
        m_Passenger.transform.position = m_tPassengerExitPoint.position;
        m_Passenger.transform.rotation = m_tPassengerExitPoint.rotation;
        m_Passenger.transform.parent = m_tInitPassengerParent;
        m_Passenger.GetComponent<Collider>().enabled = true;
        m_Passenger.GetComponent<Rigidbody>().isKinematic = false;
        foreach (AnimalDamage a in m_Passenger.GetComponentsInChildren<AnimalDamage>(true))
            a.GetComponent<Collider>().enabled = true;
        foreach (BodyPartAnimal a in m_Passenger.GetComponentsInChildren<BodyPartAnimal>(true))
            a.GetComponent<Collider>().enabled = true;
        m_Passenger.GetComponent<Animator>().SetBool("Sit", false);
        m_Passenger = null;
        m_tInitPassengerParent = null;

        // reset acceleration to not mess horse position - it is also a transform
        m_vAcc = m_vTargetAcc = Vector3.zero;
        m_tPassengerSpineBone = null;
    }
    public bool HasPassenger() { return m_Passenger != null; }
    public GameObject Connected { get; set; }
    public Transform GetConnectorPoint()
    {
        return m_tRearConnectionPoint;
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
    }

    public void OnDisconnected()
    {
        Connected = null;
    }
    /// <summary>
    /// Asks the connected object to disconnect through whichever of the two joint interfaces it
    /// has. Connected itself is only cleared when OnDisconnected is called.
    /// </summary>
    public void AutoDisconnect()
    {
        if (Connected != null)
        {
            IJointConnectee c = Connected.GetComponent<IJointConnectee>();
            if (c != null)
                c.AutoDisconnect();
            IJointConnector c2 = Connected.GetComponent<IJointConnector>();
            if (c2 != null)
                c2.AutoDisconnect();
        }

    }
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }


    public string GiveCustomName() { return null; }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    /// <summary>
    /// Writes Basic&gt;x:y:z|qx:qy:qz:qw|fuel|frozen|passengerID&lt;Basic followed by
    /// Trunk&gt;contents&lt;Trunk. The ReadAdditionaInfoFromSave method relies on this field order.
    /// </summary>
    public string GiveAdditionalInfoSave()
    {
        string sSaveInfo = "";
        string sBasicInfo = "Basic>";
        // 0 position
        Vector3 vPos = transform.position;
        sBasicInfo += vPos.x + ":" + vPos.y + ":" + vPos.z + "|";
        // 1 rotation
        Quaternion qRot = transform.rotation;
        sBasicInfo += qRot.x + ":" + qRot.y + ":" + qRot.z + ":" + qRot.w + "|";
        // 2 fuel
        sBasicInfo += m_fFuel + "|";
        // 3 frozen
        sBasicInfo += (m_bFrozen ? "1" : "0") + "|";
        // 4 is passenger attached
        sBasicInfo += m_Passenger != null ? m_Passenger.SaveID.ToString() : "NULL";
        sBasicInfo += "<Basic";

        string sTrunkInfo = "Trunk>";
        sTrunkInfo += m_Trunk.ItemContainer.GetContentInfoInString();
        sTrunkInfo += "<Trunk";
        sSaveInfo += sBasicInfo;
        sSaveInfo += sTrunkInfo;
        return sSaveInfo;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string sBasicInfo = Utils.ExtractString(info, "Basic>", "<Basic");

        // Fields are read by position: 0 is position, 1 is rotation, 2 is fuel, 3 is the frozen
        // flag and 4 is the passenger save ID or NULL.
        string[] infoField = sBasicInfo.Split('|');
        string[] numbers = infoField[0].Split(':');
        Vector3 vPos = new Vector3(Utils.GetFloat(numbers[0]), Utils.GetFloat(numbers[1]), Utils.GetFloat(numbers[2]));
        numbers = infoField[1].Split(':');
        Quaternion qRot = new Quaternion(Utils.GetFloat(numbers[0]), Utils.GetFloat(numbers[1]), Utils.GetFloat(numbers[2]), Utils.GetFloat(numbers[3]));
        float fFuel = Utils.GetFloat(infoField[2]);

        transform.position = vPos;
        transform.rotation = qRot;
        m_fFuel = fFuel;
        if(infoField[3] == "1")
        {
            OnFrozenByArea();
        }
        if (infoField[4] != "NULL")
        {
            // Only the ID is kept here, because the animal may not be loaded yet. PostLoad
            // resolves it, and 0 means no passenger.
            m_iPassengerID = int.Parse(infoField[4]);
        }


        // The trunk is rebuilt only when the string carries a trunk section.
        if (info.Contains("Trunk>"))
        {
            string sTrunk = Utils.ExtractString(info, "Trunk>", "<Trunk");

            m_Trunk.GenerateContainer();
            m_Trunk.ItemContainer.SetContainerWithString(sTrunk);
        }
        
        return null;
    }
    public string GetCategoryOfObjectDataBase()
    {
        return "Vehicle";
    }
    public void PostLoad()
    {
        // Resets the drive to zero torque and a hold brake after loading, then seats the saved
        // passenger if its save object resolves to an AI animal.
        m_WheelColliderRear.motorTorque = m_WheelColliderSide.motorTorque = m_WheelColliderFront.motorTorque = 0f;
        m_WheelColliderRear.brakeTorque = m_WheelColliderSide.brakeTorque = m_WheelColliderFront.brakeTorque = 100f;
        // CODE FOR GENERATING PASSENGER
        if (m_iPassengerID != 0)
        {
            MonoBehaviour m = SaveFileManager.Instance.GetSaveObjectByID(m_iPassengerID);
            if (m != null)
            {
                AIAnimal2_0 ai = m.gameObject.GetComponent<AIAnimal2_0>();
                if (ai != null)
                {
                    InsertPassenger(ai);
                }
            }
        }
    }
    public bool ShouldBeFrozen()
    {
        return true;
    }
    /// <summary>
    /// Freezing makes the rigidbody kinematic and stops all the per-frame and collision logic until
    /// OnUnfrozenByArea.
    /// </summary>
    public void OnFrozenByArea()
    {
        m_RB.isKinematic = true;
        m_bFrozen = true;
    }

    public void OnUnfrozenByArea()
    {
        m_RB.isKinematic = false;
        m_bFrozen = false;
    }

    /// <summary>
    /// Must be paired with PostSave. Together they detach the passenger during saving and put it
    /// back under the passenger point afterwards.
    /// </summary>
    public void PreSave()
    {
        // do not save animals in bike, since we cant save animal hierarchy
        if (m_Passenger != null)
            m_Passenger.transform.parent = m_tInitPassengerParent;
    }

    public void PostSave()
    {
        if (m_Passenger != null)
            m_Passenger.transform.parent = m_tPassengerPoint;
    }
}
