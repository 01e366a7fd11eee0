/*
 * Simulates a drivable, fuel-burning, repairable tractor that the player can board, tow with and
 * save. The input setters store steering and throttle/brake values. Update eases the steering and
 * runs the engine, fuel and audio model. FixedUpdate turns the shared m_fNormRPM and throttle into
 * wheel motor and brake torque, and LateUpdate spins the wheel meshes from contact-point velocity.
 * While the attached RepairAbleMachine reports unrepaired, the body stays kinematic and a
 * once-per-second poll calls OnRepaired. Saving writes tagged string sections that
 * ReadAdditionaInfoFromSave parses back, and area freezing makes every per-frame method return
 * early.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Acts as a player interaction target, a save object, an area-freezable object and a rear hitch
/// that forwards commands to whatever is attached.
/// </summary>
public class Tractor: MonoBehaviour, IInteractive, ISaveObject, IAreaSustainObject, IJointConnector
{
    [SerializeField] GameObject m_MainPhysics;
    [SerializeField] GameObject m_MainAudio;

    [SerializeField] Transform m_tRearLeftWheelModel;
    [SerializeField] WheelCollider m_RearLeftCollider;

    [SerializeField] Transform m_tRearRightWheelModel;
    [SerializeField] WheelCollider m_RearRightCollider;

    [SerializeField] Transform m_tFrontLeftWheelModel;
    [SerializeField] WheelCollider m_FrontLeftCollider;

    [SerializeField] Transform m_tFtrontRightWheelModel;
    [SerializeField] WheelCollider m_FrontRightCollider;

    [SerializeField] Transform m_tCenterOfMass;
    [SerializeField] bool m_bStartsAvailable = true;
    /// <summary>
    /// Motor torque applied to the rear wheels at full throttle, before the falloff and gear-ratio
    /// scaling in FixedUpdate.
    /// </summary>
    [SerializeField] float m_fMotorTorque = 1000;
    /// <summary>
    /// Multiplies the summed brake factor in FixedUpdate, so a forced stop (factor 1) applies
    /// exactly this torque to every wheel.
    /// </summary>
    [SerializeField] float m_fBrakeTorque = 500;
    [SerializeField] float m_fMaxSteeringAngle = 45;

    [SerializeField] Transform m_tSteeringLeft;
    [SerializeField] Transform m_tSteeringRight;
    [SerializeField] Transform m_tDriverSeat;
    [SerializeField] Transform m_tSteeringWheel;

    [SerializeField] Transform m_tSteeringStickL;
    [SerializeField] Transform m_tSteeringStickR;

    [SerializeField] Transform m_tTurboLiftPoint;

    [SerializeField] AudioClip m_acEngineStart;
    [SerializeField] AudioClip m_acEngineStop;
    [SerializeField] AudioClip m_acEngineIdle;

    [SerializeField] Transform m_tLeftExitPoint;
    [SerializeField] Transform m_tRightExitPoint;
    [SerializeField] Transform m_tSeatExitPoint;
    [SerializeField] Transform m_tRearConnectorPoint;

    /// <summary>
    /// MoveTowards step in degrees per second for the steer angle; with the default 1, swinging
    /// from 0 to a full 45 degrees takes 45 seconds.
    /// </summary>
    [SerializeField] float m_fSteeringMul = 1;
    [SerializeField] float m_fMaxFuel = 20;
    /// <summary>
    /// Fuel drained per second is lerped between the idle and max usage by m_fNormRPM, so it only
    /// drains while a driver is aboard.
    /// </summary>
    [SerializeField] float m_fIdleFuelUsage = 0.01f;
    [SerializeField] float m_fMaxFuelUsage = 0.1f;
    [SerializeField] float m_fTurboDuration = 3;
    [SerializeField] float m_fTurboForce = 2000;
    [SerializeField] float m_fTurboFrontLift = 1000;

	/// <summary>
	/// Indexed by m_iGear, which starts at 1, so at least two entries are needed; the signed value
	/// scales motor torque (a negative entry drives backwards), while its absolute value feeds the
	/// RPM estimate.
	/// </summary>
	[SerializeField] float[] m_fTransmissions;
	[SerializeField] ItemData m_FuelItemData;
	[SerializeField] ItemData m_TurboItemData;
	[SerializeField] AudioClip m_acFuelTransferSound;

	[SerializeField] ParticleSystem m_psExhaust;
    [SerializeField] ParticleSystem m_psTurboFire;

    [Header("Transforms to get angles zeroed on repair")]
    [SerializeField] Transform[] m_tZeroAnglesOnRepairList;

    [Header("Damage and repairs")]
    [SerializeField] float m_fMinCollisionImpulseForRandomDamage = 3000;
    /// <summary>
    /// Passed to Utils.Chance per damaged part; a true result picks DamageRandomFreeElement instead
    /// of DamageRandomElement.
    /// </summary>
    [SerializeField] int m_iChanceForEasyRepair = 50;
    /// <summary>
    /// Gates the TractorFueled quest event and the Handyman achievement on repair.
    /// </summary>
    [SerializeField] bool m_bOldTractorQuest = true;

    [Header("Visible driver stuff")]
    [SerializeField] int m_iAnimatorDriveControl = 1; // corresponds to Rifle Sit animclip in Player.playercontroller

    [SerializeField] VehicleToggleablePart[] m_ToggleableParts;

	[SerializeField] Item m_ToolBox;

    /// <summary>
    /// Filled in Awake in the order rear-left, rear-right, front-left, front-right; SetActive and
    /// PostLoad loop over it to set all four wheels alike.
    /// </summary>
    List<WheelCollider> m_AllWheelColliders = new List<WheelCollider>();

    /// <summary>
    /// True only while a driver is seated; it enables wheel-mesh spinning, drive torque, fuel
    /// drain, audio and collision damage.
    /// </summary>
    bool m_bActive = false;
    /// <summary>
    /// When false, GetInteractions offers only the not-available message; it is saved as the fifth
    /// Basic field.
    /// </summary>
    bool m_bAvailable = true;
    Rigidbody m_RB;
    RepairAbleMachine m_Repairable;
    GameObject m_Driver;
    Transform m_tInitialParent;
    VehicleLight m_Lights;
    SubmersionChecker m_SubmersionChecker;

    int m_iGear = 1;
    float m_fSteering = 0;
    float m_fSteeringAngle = 0;
    float m_fThrottleBrake = 0;
    /// <summary>
    /// Speed-derived engine load, 0 when out of fuel or damaged; values above 1 cut motor torque to
    /// zero and add engine braking in FixedUpdate.
    /// </summary>
    float m_fNormRPM = 0;
    float m_fFuel = 0;
    Vector3 m_vVelocity = Vector3.zero;
    float m_fVelocity = 0;
    bool m_bDamaged;
    /// <summary>
    /// Set by area freezing or by a saved frozen flag; Update, LateUpdate, FixedUpdate and
    /// OnCollisionEnter all return immediately while it is true.
    /// </summary>
    bool m_bFrozen = false;
    float m_fNoiseTimer = 1;
    float m_fRepairCheckTimer = 1;
    float m_fDamageProtectionTimer = 0; // just after getting damaged can't be damaged
    float m_fTurboTimer = 0;
    /// <summary>
    /// Latched brake: while true, FixedUpdate brakes at factor 1 until SetThrottleBrake receives
    /// more than 0.1 throttle.
    /// </summary>
    bool m_bStopped = true;

    Vector3 m_vExitPointExtents = new Vector3(0.3f, 0.4f, 0.3f);
    Vector3 m_vSteeringWheelAngles = Vector3.zero;

    /// <summary>
    /// Scratch values reused for each wheel in LateUpdate.
    /// </summary>
    Vector3 m_vVel = Vector3.zero;
    float m_fVel;

    AudioSource m_asEngine, m_asTurbo;
    ParticleSystem.EmissionModule m_psExhaust_EM, m_psTurbo_EM;

    /// <summary>
    /// Converts horizontal speed in m/s into m_fNormRPM together with the current gear ratio.
    /// </summary>
    public float m_fWheelRPMMul = 0.1f;

    /// <summary>
    /// Caches components and prepares audio and particles; Start depends on m_RB being set here.
    /// </summary>
    private void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
        m_Repairable = GetComponent<RepairAbleMachine>();
        m_Lights = GetComponentInChildren<VehicleLight>();
        m_SubmersionChecker = GetComponent<SubmersionChecker>();

        m_AllWheelColliders.Add(m_RearLeftCollider);
        m_AllWheelColliders.Add(m_RearRightCollider);
        m_AllWheelColliders.Add(m_FrontLeftCollider);
        m_AllWheelColliders.Add(m_FrontRightCollider);

        // m_MainAudio must have children named EngineAudio and TurboAudio, since a failed Find
        // leaves nothing to call GetComponent on.
        m_asEngine = m_MainAudio.transform.Find("EngineAudio").GetComponent<AudioSource>();
        m_asTurbo = m_MainAudio.transform.Find("TurboAudio").GetComponent<AudioSource>();

        // The turbo source stays silent until OnTurbo plays it and raises the volume.
        m_asTurbo.volume = 0;
        m_asTurbo.Stop();

        // The emission module is a handle onto the particle system, so storing it and toggling
        // enabled later controls the real emitter.
        m_psExhaust_EM = m_psExhaust.emission;
        m_psExhaust_EM.enabled = false;
        m_psTurbo_EM = m_psTurboFire.emission;
        m_psTurbo_EM.enabled = false;

        // The rest rotation is stored so Update can rebuild the steering wheel rotation each frame
        // instead of accumulating turns.
        m_vSteeringWheelAngles = m_tSteeringWheel.localEulerAngles;

        // Paint state is written inside this object's own Color section, so the Paintables are
        // kept out of the separate save pass.
        foreach(Paintable paint in _paints)
        {
            paint.IgnoreSave = true;
        }

        m_bAvailable = m_bStartsAvailable;
        // The toolbox contents travel in this object's ToolBox section for the same reason.
        if(m_ToolBox)
        {
            m_ToolBox.IgnoreSave = true;
        }
    }

    private void Start()
    {
        // Unity places the center of mass at the marker's local position, which is taken as
        // relative to this body.
        m_RB.centerOfMass = m_tCenterOfMass.localPosition;

        // IsRepaired is refreshed before it is read on the next line.
        if (m_Repairable != null)
            m_Repairable.CheckIsRepairedUpdate();

        // A repaired tractor gets physics and audio enabled right away; otherwise it stays
        // kinematic and silent until Update's CheckForRepaired sees the repair.
        if(m_Repairable != null && m_Repairable.IsRepaired)
        {
            OnRepaired();
        }
        else
        {
            m_RB.isKinematic = true;
            m_MainAudio.SetActive(false);
        }

        // Registers with SaveFileManager to receive SaveID.
        SendRequestID();
    }

    private void Update()
    {
        if (m_bFrozen)
            return;

        // Steering visuals and collider angles only move once the machine works, so a broken
        // tractor keeps its wheels fixed.
        if(m_Repairable == null || m_Repairable.IsRepaired)
        {
            // Example: steering input -1, max 45 and multiplier 1 moves the angle toward -45 by 1
            // degree per second.
            m_fSteeringAngle = Mathf.MoveTowards(m_fSteeringAngle, m_fSteering * m_fMaxSteeringAngle, Time.deltaTime * m_fSteeringMul);
            // Both front pivots and both front colliders get the identical angle.
            m_tSteeringLeft.localEulerAngles = m_tSteeringRight.localEulerAngles = Vector3.up * m_fSteeringAngle;
            m_FrontLeftCollider.steerAngle = m_FrontRightCollider.steerAngle = m_fSteeringAngle;

            // Resetting to the stored rest angles first makes the rotation absolute; the factor 4
            // turns the steering wheel 180 degrees at a 45 degree steer.
            m_tSteeringWheel.localEulerAngles = m_vSteeringWheelAngles;
            m_tSteeringWheel.Rotate(Vector3.up * m_fSteeringAngle * 4, Space.Self);

            // The steering sticks are kept aligned with the body each frame, independent of the
            // steer angle.
            if(m_tSteeringStickL != null)
            {
                m_tSteeringStickL.rotation = m_tSteeringStickR.rotation = Quaternion.LookRotation(transform.forward, transform.up);
            }
        }

        // UpdateEngine runs first so UpdateAudio's pitch uses this frame's m_fNormRPM.
        UpdateEngine();
        UpdateAudio();

        // A kinematic body means not yet repaired, or just unfrozen; polling then calls
        // OnRepaired, which restores physics.
        if (m_RB.isKinematic)
            CheckForRepaired();

        if (m_fDamageProtectionTimer > 0)
            m_fDamageProtectionTimer -= Time.deltaTime;
    }


    private void LateUpdate()
    {
        if (m_bFrozen)
            return;

        if (!m_bActive)
            return;

        // Per-frame degrees per radian of wheel turn; multiplied by v/r (rad/s) it gives the
        // degrees turned this frame. Example: 2 m/s on a 0.5 m wheel is 4 rad/s, about 4.6 degrees
        // over 0.02 s.
        float fAngle = Time.smoothDeltaTime * Mathf.Rad2Deg;

        // The point at the wheel's bottom (center minus up times radius) gives ground speed
        // including body rotation, and its forward component sets the roll.
        m_vVel = m_RB.GetPointVelocity(m_RearLeftCollider.transform.position - transform.up * m_RearLeftCollider.radius);
        m_fVel = Vector3.Dot(m_vVel, transform.forward);
        m_tRearLeftWheelModel.Rotate(Vector3.right * fAngle * (m_fVel / m_RearLeftCollider.radius));

        m_vVel = m_RB.GetPointVelocity(m_RearRightCollider.transform.position - transform.up * m_RearRightCollider.radius);
        m_fVel = Vector3.Dot(m_vVel, transform.forward);
        m_tRearRightWheelModel.Rotate(Vector3.right * fAngle * (m_fVel / m_RearRightCollider.radius));

        m_vVel = m_RB.GetPointVelocity(m_FrontLeftCollider.transform.position - transform.up * m_FrontLeftCollider.radius);
        // Front wheels measure along their steered pivot's forward, so they roll correctly while
        // turning.
        m_fVel = Vector3.Dot(m_vVel, m_tSteeringLeft.forward); // forward of the wheel
        m_tFrontLeftWheelModel.Rotate(Vector3.right * fAngle * (m_fVel / m_FrontLeftCollider.radius));

        m_vVel = m_RB.GetPointVelocity(m_FrontRightCollider.transform.position - transform.up * m_FrontRightCollider.radius);
        m_fVel = Vector3.Dot(m_vVel, m_tSteeringRight.forward); // forward of the wheel
        m_tFtrontRightWheelModel.Rotate(Vector3.right * fAngle * (m_fVel / m_FrontRightCollider.radius));
    }


    private void FixedUpdate()
    {
        if (m_bFrozen)
            return;

        if (m_bActive)
        {
            // Drive torque and turbo only apply with fuel and no damage; brakes are computed below
            // in every case.
            if (HasFuel() && !IsDamaged())
            {
                float fMotorTorque = 0;
                if(m_fThrottleBrake > 0)
                {
                    fMotorTorque += m_fThrottleBrake;
                }

                // Torque falls linearly with load. Example: throttle 1, m_fNormRPM 0.5, ratio 2
                // and torque 1000 gives 1 × 0.5 × 2 × 1000 = 1000 on each rear wheel.
                float fMotorPredPow = Mathf.Clamp01(1- m_fNormRPM);
                fMotorTorque *= fMotorPredPow * m_fTransmissions[m_iGear] * m_fMotorTorque;

                // Only the rear wheels are driven.
                m_RearLeftCollider.motorTorque = m_RearRightCollider.motorTorque = fMotorTorque;

                // Applied every physics step while the turbo timer runs, the turbo adds a forward
                // push on the body and an upward lift at the front lift point.
                if (m_fTurboTimer > 0)
                {
                    m_RB.AddForce(transform.forward * m_fTurboForce);
                    m_RB.AddForceAtPosition(Vector3.up * m_fTurboFrontLift, m_tTurboLiftPoint.position);
                }
            }
            else
            {
                // Without fuel or while damaged, the rear wheels get a near-zero torque instead of
                // drive torque.
                m_RearLeftCollider.motorTorque = m_RearRightCollider.motorTorque = 0.00001f;
            }

            // Only negative throttle counts as braking.
            float fBrakeTorque = 0;
            if(m_fThrottleBrake < 0)
            {
                fBrakeTorque += Mathf.Abs(m_fThrottleBrake);
            }

            // The stopped latch replaces any pedal brake value with factor 1.
            if (m_bStopped)
                fBrakeTorque = 1;

            // Over-rev adds engine braking. Example: m_fNormRPM 1.2 with no pedal gives 0.6, times
            // the default 500, which is 300 torque.
            if (m_fNormRPM > 1)
                fBrakeTorque += (m_fNormRPM-1)*3;

            fBrakeTorque *= m_fBrakeTorque;

            // All four wheels share the same brake torque.
            m_RearLeftCollider.brakeTorque = m_RearRightCollider.brakeTorque = m_FrontLeftCollider.brakeTorque = m_FrontRightCollider.brakeTorque = fBrakeTorque;
        }
    }


    void OnCollisionEnter(Collision collision)
    {
        if (m_bFrozen)
            return;

        if (!m_bActive)
            return;

        // Without a RepairAbleMachine, collisions neither hurt animals nor damage parts.
        if (m_Repairable == null)
            return;

        float fRelVel = collision.relativeVelocity.magnitude;
        float fImpulse = collision.impulse.magnitude;

        // Contacts at 1 m/s relative speed or slower are ignored entirely.
        if (fRelVel <= 1)
            return;

        // AI life damage
        AIHealth AIH = collision.collider.GetComponentInParent<AIHealth>();
        if (AIH != null)
        {
            // Example: 6 m/s gives (6 - 1) × 1.2 = 6 damage, while 1.5 m/s gives 0.6, which
            // truncates to 0.
            float fDmg = (fRelVel - 1) * 1.2f;
            int iDmg = (int)fDmg;

            bool bKilled = AIH.DealDamage(iDmg, AIHealth.Mode.VehicularStrike, true);

            if (bKilled)
            {
                // The killed animal's display name from AIAnimal2_0 becomes the quest event
                // argument.
                string strDisplayName = AIH.GetComponent<AIAnimal2_0>().NameOfAnimal;
                QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead, strDisplayName);
            }
        }

        // tractor factor

        if (m_fDamageProtectionTimer <= 0 && fImpulse >= m_fMinCollisionImpulseForRandomDamage && fRelVel > 2)
        {
            // Example: impulse 3000 at the default threshold gives 1 part, 7000 gives 2, and 11000
            // would give 3 but is clamped to 2.
            int iNumberOfPartsToDamage = 1 + Mathf.FloorToInt((fImpulse - m_fMinCollisionImpulseForRandomDamage) / 4000);    // tuned for fRelVel from 5 to 30 or maybe more
            if (iNumberOfPartsToDamage > 2)
            {
                iNumberOfPartsToDamage = 2; // anyway it's difficult to produce stronger collision
            }

            Debug.Log($"TRACTOR: parts to damage {iNumberOfPartsToDamage} at {fRelVel} m/s, impulse: {fImpulse}");

            // Each part is rolled independently, so two hits can mix the two damage kinds.
            for (int i = 0; i < iNumberOfPartsToDamage; i++)
            {
                if (Utils.Chance(m_iChanceForEasyRepair)) // ability to repair kicks in
                {
                    m_Repairable.DamageRandomFreeElement();
                }
                else
                {
                    m_Repairable.DamageRandomElement(); // the most common case
                }
            }

            // Blocks further part damage for 3 seconds; Update counts it down.
            m_fDamageProtectionTimer = 3;
        }
    }


    /// <summary>
    /// With three branches, available and working offers drive, refuel and, if tipped, reset;
    /// available but broken only complains; unavailable only says so.
    /// </summary>
    public void GetInteractions(List<Interaction> list)
    {
        if (m_bAvailable)
        {
            if (m_Repairable == null || m_Repairable.IsRepaired)
            {
                list.Add(new Interaction("Use", typeof(TractorDrivingActivity), gameObject));
                list.Add(new Interaction("AddFuel", null, gameObject, AddFuelFromPlayer));

                // Reset is offered only when CheckFallenOver reports the tractor tipped.
                if (CheckFallenOver())
                {
                    list.Add(new Interaction("ResetVehicle", null, gameObject, Reset));
                }
            }
            else
            {
                list.Add(new Interaction("Use", null, gameObject, TryToUseDamaged));
            }
        }
        else
        {
            list.Add(new Interaction("Use", null, gameObject, NotAvailableMessage));
        }
    }

    /// <summary>
    /// Repeated calls with the same state return before touching sounds or wheels.
    /// </summary>
    public void SetActive(bool b, Transform tUser)
    {
        if (m_bActive == b)
            return;

        // Entering or leaving always engages the stopped latch, so the tractor holds still until
        // throttle is given.
        m_bStopped = true;

        // Entering frees the wheels with a near-zero torque; leaving sets 100 brake torque, which
        // FixedUpdate no longer overrides once inactive.
        foreach (WheelCollider wheel in m_AllWheelColliders)
        {
            wheel.motorTorque = (b ? 0.00001f : 0);
            wheel.brakeTorque = (b ? 0 : 100);
        }

        // Any non-null tUser is seated via SetupDriver, whichever state b requests.
        if (tUser != null)
        {
            m_Driver = tUser.gameObject;
            SetupDriver();
        }

        if (b)
        {
            m_MainAudio.SetActive(true);
            // The start clip plays once; when it ends, UpdateAudio swaps in the looping idle clip.
            m_asEngine.loop = false;

            if (HasFuel() && !IsDamaged())
            {
                m_asEngine.clip = m_acEngineStart;
                m_asEngine.Play();
                m_fNoiseTimer = 1;
            }

            // Snapshot for UpdateEngine's change detection, so the stop sound plays once when
            // damage appears later.
            m_bDamaged = IsDamaged();

            if (m_SubmersionChecker != null)
                m_SubmersionChecker.ForceCheckNow();
        }
        else
        {
            m_asEngine.loop = false;
            if(HasFuel() && !IsDamaged())
            {
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();
            }

            // Leaving switches off the lights and cancels any remaining turbo along with its
            // flames and sound.
            m_Lights.SetOn(false);

            m_fTurboTimer = 0;
            m_psTurbo_EM.enabled = false;

            if (m_asTurbo.isPlaying)
                m_asTurbo.Stop();
        }

        m_bActive = b;
    }

    /// <summary>
    /// Computes load, burns fuel, handles running dry and drives the exhaust and turbo particles;
    /// it runs even with no driver.
    /// </summary>
    private void UpdateEngine()
    {
        if (HasFuel() && !IsDamaged())
        {
            m_vVelocity = m_RB.velocity;
            // Only horizontal speed counts, so falling or bouncing does not raise the load.
            m_vVelocity.y = 0;
            m_fVelocity = m_vVelocity.magnitude;

            // Example: 10 m/s, multiplier 0.1 and ratio 2 give 2.0, which is past 1, so
            // FixedUpdate cuts drive torque and engine-brakes.
            m_fNormRPM = m_fVelocity * m_fWheelRPMMul * Mathf.Abs(m_fTransmissions[m_iGear]);

            if (m_bActive)
            {
                // Lerp clamps its factor to 0..1, so any over-rev burns at the max rate. Example:
                // load 0.5 burns 0.055 per second, and 20 fuel lasts about 364 seconds.
                m_fFuel -= Time.deltaTime * Mathf.Lerp(m_fIdleFuelUsage, m_fMaxFuelUsage, m_fNormRPM);

                if (m_fTurboTimer > 0)
                    m_fTurboTimer -= Time.deltaTime;
            }

            // On running dry, fuel is clamped to 0 and the stop clip plays once; the next frame
            // takes the else branch.
            if(m_fFuel < 0)
            {
                m_fFuel = 0;
                m_fTurboTimer = 0;

                m_asEngine.loop = false;
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();

                if (m_asTurbo.isPlaying)
                    m_asTurbo.Stop();
            }
        }
        else
        {
            m_fNormRPM = 0;
            m_fTurboTimer = 0;

            if (m_asTurbo.isPlaying)
                m_asTurbo.Stop();

            // damage - play stop sound
            if (m_bDamaged != IsDamaged())
            {
                m_bDamaged = IsDamaged();
                m_asEngine.loop = false;
                m_asEngine.clip = m_acEngineStop;
                m_asEngine.Play();
            }
        }

        // Exhaust runs only with a driver, fuel and no damage, and its rate and speed scale with
        // load, from 5 to 20 particles per second.
        m_psExhaust_EM.enabled = HasFuel() && m_bActive && !IsDamaged();
        m_psExhaust_EM.rateOverTime = Mathf.Lerp(5, 20, m_fNormRPM);
        m_psExhaust.startSpeed = Mathf.Lerp(0.6f, 1.2f, m_fNormRPM);

        m_psTurbo_EM.enabled = m_fTurboTimer > 0 && m_bActive && !IsDamaged();
    }

    private void UpdateAudio()
    {
        if (m_bActive)
        {
            if (HasFuel() && !IsDamaged())
            {
                // A finished one-shot clip (start or stop) is replaced by the idle loop; pitch
                // follows load only while a clip is playing.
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
                    // Clamp01 of the remaining seconds fades the turbo sound out over its final
                    // second.
                    m_asTurbo.volume = Mathf.Clamp01(m_fTurboTimer);
                }
            }

            // After the first 1 second and then every 2 seconds with a driver, a ScaryPoint is
            // spawned; its third argument is 30 with fuel and 15 without.
            m_fNoiseTimer -= Time.deltaTime;
            if (m_fNoiseTimer <= 0)
            {
                if (HasFuel())
                    ScaryPoint.SpawnScaryPoint(transform.position, 2f, 30, ScaryPoint.SourceType.TRACTOR);
                else
                    ScaryPoint.SpawnScaryPoint(transform.position, 2f, 15, ScaryPoint.SourceType.TRACTOR);

                m_fNoiseTimer = 2;
            }
        }
    }

    /// <summary>
    /// Polls at most once per second while the body is kinematic, or when unfrozen.
    /// </summary>
    private void CheckForRepaired()
    {
        m_fRepairCheckTimer -= Time.deltaTime;
        if (m_fRepairCheckTimer <= 0)
        {
            m_fRepairCheckTimer = 1;
            if (m_Repairable != null && m_Repairable.IsRepaired)
                OnRepaired();
        }
    }

    /// <summary>
    /// Turns the tractor into a working vehicle by enabling physics and audio.
    /// </summary>
    private void OnRepaired()
    {
        AdditionStoryInfo info = GetComponent<AdditionStoryInfo>();
        if (info != null)
            Destroy(info);

        // The listed transforms get their local rotations reset to zero.
        foreach(Transform t in m_tZeroAnglesOnRepairList)
        {
            t.localEulerAngles = Vector3.zero;
        }

        m_RB.isKinematic = false;
        m_MainAudio.SetActive(true);

        // With the old-tractor quest flag set, repair unlocks the Handyman achievement; this runs
        // every time OnRepaired is called.
        if (IsOldTractorQuest)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.Handyman);
        }
    }

    public Rigidbody GetRB
    {
        get
        {
            return m_RB;
        }
    }

    public int DriverAnimControlValue
    {
        get
        {
            return m_iAnimatorDriveControl;
        }
    }

    public bool IsAvailable()
    {
        return m_bAvailable;
    }

    public void SetAvailable(bool b)
    {
        m_bAvailable = b;
    }

    public void SetSteering(float fSteering)
    {
        m_fSteering = fSteering;
    }

    /// <summary>
    /// Inputs within ±0.1 neither release nor set the stopped latch.
    /// </summary>
    public void SetThrottleBrake(float fThrottleBrake)
    {
        m_fThrottleBrake = fThrottleBrake;

        if (m_fThrottleBrake > 0.1f)
            m_bStopped = false;
        else if (m_fThrottleBrake < -0.1f)
        {
            // Braking at or below 0.2 m/s latches a full stop; m_fVelocity is the value last
            // computed by UpdateEngine.
            if (m_fVelocity <= 0.2f)
                m_bStopped = true; // to stop if slow
        }
    }

    /// <summary>
    /// Clamps to the last transmission index.
    /// </summary>
    public void OnGearUp()
    {
        m_iGear++;
        if (m_iGear > m_fTransmissions.Length - 1)
            m_iGear = m_fTransmissions.Length - 1;
    }

    /// <summary>
    /// Index 0 is the lowest selectable entry.
    /// </summary>
    public void OnGearDown()
    {
        m_iGear--;
        if (m_iGear < 0)
            m_iGear = 0;
    }

    public void OnExternalCommand(int iCommandID)
    {
        if (Connectee != null)
            Connectee.OnExternalCommand(iCommandID);
    }

    public void ToggleLights()
    {
        m_Lights.Toggle();
    }

    /// <summary>
    /// Hands the player's body over to the seat; RestorePlayerAt undoes each step.
    /// </summary>
    private void SetupDriver()
    {
        m_Driver.GetComponent<InputBasedMovementController>().enabled = false;
        m_Driver.GetComponent<Rigidbody>().isKinematic = true;

        // The old parent is kept so RestorePlayerAt can reattach the player on exit.
        m_tInitialParent = m_Driver.transform.parent;

        m_Driver.transform.position = m_tDriverSeat.position;
        m_Driver.transform.rotation = m_tDriverSeat.rotation;
        // The player is parented to the seat, keeping their world pose, so they ride along with
        // the tractor.
        m_Driver.transform.SetParent(m_tDriverSeat, true);
        m_Driver.transform.localScale = Vector3.one;

        CameraController.Instance.ResetRotation();
    }

    public void OnPlayerGettingOff()
    {
        // The flattened camera direction picks the exit side: looking to the tractor's right uses
        // the right exit, anything else the left.
        Vector3 vForward = CameraController.Instance.transform.forward;
        vForward.y = 0;
        vForward = vForward.normalized;

        if (Vector3.Dot(vForward, transform.right) > 0)
        {
            RestorePlayerAt(m_tRightExitPoint, vForward);
        }
        else
        {
            RestorePlayerAt(m_tLeftExitPoint, vForward);
        }
    }

    /// <summary>
    /// Moves whole fuel items from the backpack into the tank, at most 5 per use.
    /// </summary>
    public void AddFuelFromPlayer()
    {
        if (m_fFuel >= m_fMaxFuel)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_FuelTankFull");
            return;
        }

        // max to pour in
        var inventory = Player.Instance.Inventory;
        int iFuelInBackpack = inventory.GetNumberOfItemsInBackpack(m_FuelItemData);
        if (iFuelInBackpack <= 0)
        {
            Player.Instance.SpeakAbility.Speak("Tractor_PlayerHasNoFuelOnHim");
            return;
        }

        // Example: max 20 and fuel 17.3 give 20 - 18 = 2, so with 4 items carried, 2 are removed
        // and fuel becomes 19.3.
        int canma = (int)m_fMaxFuel - Mathf.CeilToInt(m_fFuel);
        if (canma > 5)
        {
            canma = 5;
        }

        if (canma > iFuelInBackpack)
        {
            canma = iFuelInBackpack;
        }

        m_fFuel += canma;
        inventory.RemoveItem(m_FuelItemData, canma);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FuelItemData.Icon, canma, false);

        // play sound
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);

        if (m_bOldTractorQuest)
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.TractorFueled);
        }
    }

    public void AddMaxFuel()
    {
        m_fFuel = m_fMaxFuel;
    }
    public void SetFuel(float f)
    {
        m_fFuel = f;
    }

    /// <summary>
    /// Each activation costs one turbo item, and a new one is refused while the timer is still
    /// running.
    /// </summary>
    public void OnTurbo()
    {
        if (m_fTurboTimer > 0)
            return;

        if (!HasFuel())
            return;

        if (IsDamaged())
            return;

        if (Player.Instance.Inventory.GetNumberOfItemsInBackpack(m_TurboItemData) > 0)
        {
            Player.Instance.Inventory.RemoveItem(m_TurboItemData, 1);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_TurboItemData.Icon, 1, false);

            m_fTurboTimer = m_fTurboDuration;
            m_asTurbo.Play();
            m_asTurbo.volume = 1;

            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acFuelTransferSound);
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("NoTurboItems");
        }
    }

    public void TryToUseDamaged()
    {
        Player.Instance.SpeakAbility.Speak("Tractor_TooDamagedToUse");
    }

    public void NotAvailableMessage()
    {
        Player.Instance.SpeakAbility.Speak("Tractor_NotAvailable");
    }

    /// <summary>
    /// Re-enables the player's movement and physics, then places them at the exit point facing
    /// vLookDir.
    /// </summary>
    private void RestorePlayerAt(Transform t, Vector3 vLookDir)
    {
        m_Driver.GetComponent<InputBasedMovementController>().enabled = true;
        m_Driver.GetComponent<Rigidbody>().isKinematic = false;

        m_Driver.transform.position = t.position;
        m_Driver.transform.rotation = Quaternion.LookRotation(vLookDir.normalized, Vector3.up);
        m_Driver.transform.SetParent(m_tInitialParent, true);
        m_Driver.transform.localScale = Vector3.one;

        CameraController.Instance.Set(m_Driver.transform);
    }

    /// <summary>
    /// Lifts the tractor 0.4 units and sets it upright facing world forward, dropping its previous
    /// heading.
    /// </summary>
    private void Reset()
    {
        transform.position += Vector3.up * 0.4f;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
    }

    private bool CheckFallenOver()
    {
        // A dot product of 0.2 or less means the up axis is tilted about 78 degrees or more from
        // vertical.
        return (Vector3.Dot(transform.up, Vector3.up) <= 0.2f); // 0.75f or maybe more on bumps
    }

    /// <summary>
    /// Zeroing the cached speed too makes the km/h readout and the stop-latch check see zero at
    /// once.
    /// </summary>
    public void ForcedStop()
    {
        Utils.ZeroRigidbody(m_RB);

        m_vVelocity = Vector3.zero;
        m_fVelocity = 0;
    }

    public bool HasFuel()
    {
        return m_fFuel > 0;
    }

    // For working as connector itself

    public Transform RearConnector
    {
        get
        {
            return m_tRearConnectorPoint;
        }
    }

    public IJointConnectee Connectee
    {
        get;
        set;
    }

    public bool IsOldTractorQuest
    {
        get
        {
            return m_bOldTractorQuest;
        }
    }

    private void Log(ref Collider[] cols)
    {
        string strList = "Collider list:\n";
        foreach (Collider col in cols)
        {
            strList += col.name + ",";
        }
        Debug.Log(strList);
    }

    public float GetVelocityValKMH()
    {
        return (m_fVelocity*3.6f);
    }

    public int GetGear()
    {
        return m_iGear;
    }

    public float GetFuel()
    {
        return m_fFuel;
    }

    public void UseFuel(float fAmount)
    {
        m_fFuel -= fAmount;
        if (m_fFuel < 0)
            m_fFuel = 0;
    }

    public bool IsDamaged()
    {
        // A tractor without RepairAbleMachine is never damaged.
        if (m_Repairable != null)
            return !m_Repairable.IsRepaired;

        return false;
    }

    public List<string> GetExternalCommands()
    {
        if (Connectee != null)
            return Connectee.GetExternalCommands();
        return null;
    }

    public float GetSubmersion()
    {
        return m_SubmersionChecker.Submersion;
    }

    /// <summary>
    /// True while the steer angle is still more than 1 degree short of full lock toward the
    /// requested side. Example: max 45, input -1 and angle -44.5 gives false.
    /// </summary>
    public bool IsTurningNow()
    {
        if (m_fSteering < -0.1f && m_fSteeringAngle > -m_fMaxSteeringAngle + 1)
            return true;

        if (m_fSteering > 0.1f && m_fSteeringAngle < m_fMaxSteeringAngle - 1)
            return true;

        return false;
    }

    /// <summary>
    /// Returns the nearest free tractor whose rear connector is within fMinDist of vCheckPos and
    /// whose body lies within fMinAngle of tChecker's forward, or null.
    /// </summary>
    public static Tractor DetectClosestTractorForConnection(Vector3 vCheckPos, Transform tChecker, Tractor except, float fMinDist, float fMinAngle)
    {
        Tractor closest = null;
        // Starting value larger than any accepted distance, so the first match always wins.
        float fClostDist = 100000;
        float fDist;
        Vector3 vDirToTractor;

        List<Tractor> tractors = Utils.FindAllObjectsOfTypeInScene<Tractor>();

        for (int i = 0; i < tractors.Count; i++)
        {
            if (tractors[i] == except)
                continue;

            // Tractors that already tow something are skipped.
            if (tractors[i].Connectee != null)
                continue;

            vDirToTractor = tractors[i].RearConnector.position - vCheckPos;
            fDist = vDirToTractor.magnitude;

            if (fDist <= fMinDist)
            {
                // Distance uses the connector point, but the angle test uses the tractor's body
                // position.
                vDirToTractor = tractors[i].transform.position - tChecker.position;
                if (Vector3.Angle(vDirToTractor.normalized, tChecker.forward) <= fMinAngle)
                {
                    if (fDist < fClostDist)
                    {
                        fClostDist = fDist;
                        closest = tractors[i];
                    }
                }
            }
        }

        return closest;
	}

#region Interface

    public string GiveCustomName()
    {
        return null;
    }

    [Header("Save")]
    [SerializeField] List<Paintable> _paints = new List<Paintable>();

    public void SendRequestID() => SaveFileManager.Instance.GiveSaveID(this);

    /// <summary>
    /// Builds Basic&gt;x:y:z|qx:qy:qz:qw|fuel|frozen|available&lt;Basic, then Color&gt; with paints
    /// joined by &amp;, then Toggles&gt; with 1/0 flags joined by : (or NULL), then an optional
    /// ToolBox section.
    /// </summary>
    public string GiveAdditionalInfoSave(){
        string info = "";

        string basicInfo = "Basic>";
        Vector3 vPos = transform.position;
        basicInfo = basicInfo + vPos.x + ":" + vPos.y + ":" + vPos.z + "|";

        Quaternion qRot = transform.rotation;
        basicInfo = basicInfo + qRot.x + ":" + qRot.y + ":" + qRot.z + ":" + qRot.w + "|";

        basicInfo = basicInfo + m_fFuel + "|";
        basicInfo = basicInfo + (m_bFrozen ? "1" : "0") + "|";
        basicInfo += m_bAvailable ? "1" : "0";
        basicInfo += "<Basic";

        string paintInfo = "Color>";
        for (int i = 0; i < _paints.Count; i++)
        {
            Paintable paintable = _paints[i];
            paintInfo += paintable.GiveAdditionalInfoSave();

            if (i != _paints.Count - 1)
                paintInfo += "&";
        }

        paintInfo += "<Color";
        string strToggles = "Toggles>";
        if (m_ToggleableParts.Length == 0)
        {
            strToggles += "NULL";
        }
        else
        {
            for (int i = 0; i < m_ToggleableParts.Length; i++)
            {
                strToggles  += (m_ToggleableParts[i].IsOn() ? "1" : "0");
                if (i < m_ToggleableParts.Length - 1)
                {
                    strToggles += ":";
                }
            }
        }
        strToggles += "<Toggles";

        info += basicInfo;
        info += paintInfo;
        info += strToggles;
        if (m_ToolBox)
        {
            string strToolBox = "ToolBox>";
            strToolBox += m_ToolBox.ItemContainer.GetContentInfoInString();
            strToolBox += "<ToolBox";
            info += strToolBox;
        }

        return info;
    }
    public string[] ReadAdditionaInfoFromSave(string info){
        // Fields are read by position, matching the Basic layout written by
        // GiveAdditionalInfoSave.
        string[] basicInfo = Utils.ExtractString(info, "Basic>", "<Basic").Split('|');
        
        string[] posInfo = basicInfo[0].Split(':');
        Vector3 vPos = new Vector3(Utils.GetFloat(posInfo[0]), Utils.GetFloat(posInfo[1]), Utils.GetFloat(posInfo[2]));

        string[] rotInfo = basicInfo[1].Split(':');
        Quaternion qRot = new Quaternion(Utils.GetFloat(rotInfo[0]), Utils.GetFloat(rotInfo[1]), Utils.GetFloat(rotInfo[2]), Utils.GetFloat(rotInfo[3]));
        

        float fFuel = Utils.GetFloat(basicInfo[2]);

        transform.position = vPos;
        transform.rotation = qRot;
        m_fFuel = fFuel;

        // The frozen and availability fields are read only if present, so strings with just
        // position, rotation and fuel still load.
        if (basicInfo.Length > 3 && basicInfo[3] == "1")
        {
            // Restoring frozen also makes the body kinematic, so it stays put until unfrozen.
            OnFrozenByArea();
        }
        if (basicInfo.Length > 4)
        {
            m_bAvailable = basicInfo[4] == "1";
        }



        // Paint entries are applied in list order, by index.
        if(info.Contains("Color>") && _paints.Count > 0)
        {
            string[] PaintInfo = Utils.ExtractString(info, "Color>", "<Color").Split('&');

            for (int i = 0; i < PaintInfo.Length; i++)
            {
                _paints[i].ReadAdditionaInfoFromSave(PaintInfo[i]);
                _paints[i].PostLoad();
            }
        }

        if(info.Contains("Toggles>"))
        {
            string strToggles = Utils.ExtractString(info, "Toggles>", "<Toggles");
            if (strToggles != "NULL")
            {

            
                string[] toggles;
                if (strToggles.Contains(":"))
                {
                    toggles = strToggles.Split(':');
                }
                else
                {
                     toggles = new string[] { strToggles };
                }

                // Extra saved flags are ignored, and parts with no saved flag keep their current
                // state.
                for (int i = 0; i < m_ToggleableParts.Length; i++)
                {
                    if (i < toggles.Length)
                    {
                        m_ToggleableParts[i].Set(toggles[i] == "1");
                    }
                }
            }
        }

        if (info.Contains("ToolBox>") && m_ToolBox)
		{
            string strToolBox = Utils.ExtractString(info, "ToolBox>", "<ToolBox");
            // The container is generated before its contents are filled from the string.
            m_ToolBox.GenerateContainer();
            m_ToolBox.ItemContainer.SetContainerWithString(strToolBox);
		}

        return null;
    }
    public string GetCategoryOfObjectDataBase() => "Vehicle";
    public int SaveID { get; set; }
    #endregion
     #region Load By Save
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    /// <summary>
    /// Sets every wheel to no drive and 100 brake, the same values SetActive uses on exit.
    /// </summary>
    public void PostLoad(){
        foreach (WheelCollider wheel in m_AllWheelColliders)
        {
            wheel.motorTorque = 0;
            wheel.brakeTorque = 100;// Stop the vehicle at startup
        }
    }
    #endregion
     #region Area Save
    /// <summary>
    /// This tractor always asks to be frozen by its area.
    /// </summary>
    public bool ShouldBeFrozen(){
        return true;
    }
    /// <summary>
    /// Making the body kinematic removes it from physics, and the flag stops all per-frame logic.
    /// </summary>
    public void OnFrozenByArea(){
        m_RB.isKinematic = true;
        m_bFrozen = true;
    }
    /// <summary>
    /// Physics returns through OnRepaired once the repair poll fires, either here when its timer
    /// has run out or from Update's poll.
    /// </summary>
    public void OnUnfrozenByArea(){
        m_bFrozen = false;
        CheckForRepaired();
    }
    #endregion

    #region Joint Connections
    public Transform GetConnectorPoint()
    {
        return m_tRearConnectorPoint;
    }

    public GameObject GetConnected()
    {
        if (Connectee == null)
            return null;
        return Connectee.GetMain().gameObject;
    }

    public Transform GetMain()
    {
        return transform;
    }

    public bool IsConnected()
    {
        // True whenever a connectee is attached.
        return Connectee != null ? true : false;
    }

    public void OnConnectedWith(GameObject go)
    {
        // The attached object must carry an IJointConnectee, or Connectee stays null.
        Connectee = go.GetComponent<IJointConnectee>();
    }

    public void OnDisconnected()
    {
        Connectee = null;
    }
    /// <summary>
    /// Calls AutoDisconnect on the attached object both as connectee and as connector, so a towed
    /// tractor passes the disconnect on to its own trailer.
    /// </summary>
    public void AutoDisconnect()
    {
        if (Connectee != null)
        {
            IJointConnectee cnn = Connectee.GetMain().GetComponent<IJointConnectee>();
            if (cnn != null)
            {
                cnn.AutoDisconnect();
            }
        }

        if (Connectee != null)
        {
            IJointConnector cnn = Connectee.GetMain().GetComponent<IJointConnector>();
            if (cnn != null)
            {
                cnn.AutoDisconnect();
            }
        }
    }
    #endregion
}
