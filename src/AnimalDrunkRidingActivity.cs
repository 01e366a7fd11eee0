/*
 * Runs a rodeo-style ride in which the drunk player is held in the saddle of a mountable animal by
 * a FixedJoint, and the animal runs along a blend of the player's steering and a random heading
 * that is re-rolled from time to time. StartActivity sets up the mount, physics, IK and GUI.
 * Update then runs rotation, steering logic, animator and sound each frame, while FixedUpdate
 * pushes the animal's Rigidbody with forces. The ride ends through EndActivity when the mount or
 * its AI is gone, the player sobers up, the water gets deep or the player gets off. It also ends
 * after a fall caused by a hard collision or the border, once EjectPlayer sees the ragdoll
 * recover. EndActivity undoes the setup and destroys the component.
 */
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimalDrunkRidingActivity : Activity
{
    private Mountable m_Mount;
    private AIAnimal2_0  m_AnimalAI;
    private AnimalDrunkRidingActivityPreset m_Preset;

    private Transform m_tCamera;


    private FixedJoint m_FixedJoint;
    private Rigidbody m_RB;
    private Animator m_AC;
    private SpeakAbility m_SA;
    private FakePhysicsObject[] m_FakePhysicsEffectors;
    private Player _player;
    // driving progcess
    private int _animerIntAnimator = Animator.StringToHash("Animer");
    private int _speedFloatAnimator = Animator.StringToHash("Speed");
    private int _rotFloatAnimator = Animator.StringToHash("Rot");
    private int _resetTriggerAnimator = Animator.StringToHash("Reset");
    private int _jumpTriggerAnimator = Animator.StringToHash("Jump");
    /// <summary>
    /// Mount colliders captured at start; EjectPlayer makes the ragdoll muscles ignore them and
    /// EndActivity restores those pairs.
    /// </summary>
    private Collider[] m_MountCols;
    /// <summary>
    /// Accumulates only while not fallen; it drives GetAggresiveness and is reported, rounded up,
    /// in the quest event.
    /// </summary>
    private float m_fTotalRideTime;
    /// <summary>
    /// Random heading, re-rolled by SwitchDir; the wanted heading follows input; the total heading
    /// is their blend and is what the forces and rotation use.
    /// </summary>
    private Vector3 m_vRandomDir = Vector3.forward;
    private Vector3 m_vWantedDir = Vector3.forward;
    private Vector3 m_vTotalDir = Vector3.forward;
    private float m_fSwitchDirTimer;
    /// <summary>
    /// Smoothed side-to-side value fed to the animator's Rot parameter.
    /// </summary>
    private float m_fRot;
    
    private float m_fSquealTimer;
    
    /// <summary>
    /// Set once by OnFall; afterwards steering, collision checks and the get-off prompt stop.
    /// </summary>
    private bool m_bFallen;
    private float m_fJumpTimer;
    
    /// <summary>
    /// Smoothed per-frame change of the mount's velocity, used to swing the fake-physics effectors.
    /// </summary>
    private Vector3 m_vVelocityDiff = Vector3.zero;
    private Vector3 m_vPreviousVelocity = Vector3.zero;
    /// <summary>
    /// Signed sideways speed written in FixedUpdate and read by UpdateAnimator.
    /// </summary>
    private float m_fSidewaysVelocity;

    /// <summary>
    /// Counts down from the first Update; the achievement unlocks on the frame it drops below zero,
    /// after which the &gt;= 0 guard stops further counting.
    /// </summary>
    private float _timeLeftAchievement = 20f;
    private SubmersionChecker _sumbersionChecker;

    /// <summary>
    /// Set on a border fall so that EndActivity makes the animal follow the player instead of
    /// running away.
    /// </summary>
    private bool m_bForceFollowPlayer;
    private Interaction _getOffInteraction;

    private ControllerSupport m_CS;

    protected override void Awake()
    {
        base.Awake();

        _player = GetComponent<Player>();
    }

    private void Update()
    {
        // The countdown is unaffected by falls and by the checks that follow.
        if (_timeLeftAchievement >= 0f)
        {
            _timeLeftAchievement -= Time.deltaTime;
            if (_timeLeftAchievement < 0f)
            {
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.Rodeo);
            }
        }

        // The mount or its AI may have been destroyed mid-ride.
        if (m_AnimalAI == null || m_Mount == null)
        {
            EndActivity();
            return;
        }

        // A sober player leaves this ride and restarts on the same animal through its normal ride
        // interaction; m_AnimalAI is still set here because EndActivity only clears m_Mount.
        if (!_player.IsDrunk)
        {
            EndActivity();
            ForceActivityFromOtherObject(m_AnimalAI.RideInteraction);
            return;
        }

        // Submersion is measured at the animal's transform, as set up in StartActivity.
        if (_sumbersionChecker.Submersion > 0.01f)
        {
            Player.Instance.SpeakAbility.Speak("Get_Off_Too_Deep_For_Ride");
            EndActivity();
            return;
        }

        UpdateRotation();
        UpdateLogic();
        UpdateAnimator();
        UpdateSound();


        // The get-off prompt is offered only while still seated and while the mount moves at or
        // below the preset's maximum getting-off speed.
        if (!m_bFallen && m_Mount.GetCurrentVelocity().magnitude <= m_Preset.m_fMaxGettingOffVelocity)
        {
            GUIInteractions.Instance.SetInteraction(_getOffInteraction);
        }
        else
        {
            GUIInteractions.Instance.ClearInteractions("AnimalDrunkRide 1");
        }

        // v is this frame's velocity change. For example, if the mount speeds up by 1 m/s forward,
        // the smoothed diff moves toward that, and the effectors receive a backward velocity
        // scaled by m_fIKFakePhysicsMul, so the rider lags behind accelerations.
        Vector3 v = m_Mount.GetCurrentVelocity() - m_vPreviousVelocity;
        m_vPreviousVelocity = m_Mount.GetCurrentVelocity();

        m_vVelocityDiff = Vector3.Lerp(m_vVelocityDiff, v, Time.smoothDeltaTime * 2f);

        foreach (var e in m_FakePhysicsEffectors)
        {
            e.SetAppliedVelocity(-m_vVelocityDiff * m_Preset.m_fIKFakePhysicsMul);
        }
    }

    private void FixedUpdate()
    {
        // Forces are applied in the physics step rather than per rendered frame.
        UpdateRiding();
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // The ride-specific preset supplies nearly every tuning value used below.
        m_Preset = (ActivityPreset == null) ? null : (AnimalDrunkRidingActivityPreset)ActivityPreset;

        m_Mount = interaction.InteractionTarget.GetComponent<Mountable>();
        m_Mount.Initialize(gameObject, m_Preset);

        m_AnimalAI = m_Mount.GetComponent<AIAnimal2_0>();
        m_MountCols = m_Mount.GetComponentsInChildren<Collider>();

        // Inactive effectors are included and switched on for the ride; EndActivity switches them
        // off again.
        m_FakePhysicsEffectors = m_Mount.GetComponentsInChildren<FakePhysicsObject>(true);

        foreach (var fpo in m_FakePhysicsEffectors)
            fpo.enabled = true;

        m_tCamera = CameraController.Instance.transform;

        m_SA = GetComponent<SpeakAbility>();

        // Putting the AI in DrunkRide mode and disabling its path follower leaves the movement to
        // this class's forces; EndActivity re-enables the path follower.
        AIAnimal2_0 _animalAI = m_Mount.GetComponent<AIAnimal2_0>();
        _animalAI.Mode = AIAnimal2_0.SystemMode.DrunkRide;

        CustomAIPath _aiPath = _animalAI.GetComponent<CustomAIPath>();
        if (_aiPath != null)
            _aiPath.enabled = false;

        m_RB = m_Mount.GetComponent<Rigidbody>();
        m_AC = m_Mount.GetComponent<Animator>();

        // A sliding physics material on the mount and its legs lets it slide under the applied
        // forces; EndActivity resets only the main collider's material to null.
        Collider _collider = m_Mount.GetComponent<Collider>();
        if (_collider != null)
            _collider.material = m_Preset.m_SlidingMaterial;
        LegsAnimal la = m_Mount.GetComponentInChildren<LegsAnimal>();
        if (la != null)
        {
            la.GetComponent<Collider>().material = m_Preset.m_SlidingMaterial;
        }

        // All three headings start at the mount's facing; the random one is then turned by up to
        // Lerp(45, 90, aggressiveness) degrees either way.
        m_vRandomDir = m_vWantedDir = m_vTotalDir = m_Mount.transform.forward;
        RandomizeDir(ref m_vRandomDir);
        m_fSwitchDirTimer = m_Preset.RandomSwitchDirTimer;

        m_fJumpTimer = m_Preset.RandomJumpTimer;

        m_vVelocityDiff = m_vPreviousVelocity = Vector3.zero;

        // The player's own movement input is off for the whole ride.
        InputBasedMovementController.enabled = false;

        // The player's collider must not push against the mount, or the joint would fight the
        // contact.
        Collider[] cols = m_Mount.GetComponentsInChildren<Collider>();
        foreach (Collider t in cols)
        {
            if (!Physics.GetIgnoreCollision(Collider, t))
                Physics.IgnoreCollision(Collider, t, true);
        }

        // The player is snapped to the saddle before the joint is created, so the joint locks in
        // that relative pose.
        transform.position = m_Mount.Saddle.position;
        transform.rotation = m_Mount.Saddle.rotation;

        // The joint lives on the mount and holds the player's Rigidbody. massScale is player mass
        // over mount mass, e.g. 80 / 400 = 0.2; m_RB.GetComponent<Rigidbody>() is m_RB itself.
        m_FixedJoint = m_Mount.gameObject.AddComponent<FixedJoint>();
        m_FixedJoint.connectedBody = Rigidbody;
        m_FixedJoint.connectedMassScale = 1f;
        m_FixedJoint.massScale = Rigidbody.mass / m_RB.GetComponent<Rigidbody>().mass;

        // Rotation is unfrozen so the rider can tilt with the mount; the mount's drag is zeroed
        // because UpdateRiding applies its own drag.
        Rigidbody.constraints = RigidbodyConstraints.None;
        m_RB.drag = 0f;

        // The puppet stays disabled while seated and is only activated by OnFall.
        PuppetMaster.SwitchToDisabledMode();

        // Hands, feet, thighs, body and shoulders are pinned to the mount's interaction object;
        // each exit path releases them with ResumeAll.
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftHand, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightHand, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftFoot, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftThigh, m_Mount.FinalIKInteractionObject, true);

        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightFoot, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightThigh, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.Body, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftShoulder, m_Mount.FinalIKInteractionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightShoulder, m_Mount.FinalIKInteractionObject, true);

        FullBodyBipedIK _fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        // Bend constraints on solver chains 1 and 2 are given full weight for the ride.
        _fullBodyBipedIK.solver.chain[1].bendConstraint.weight = 1f;
        _fullBodyBipedIK.solver.chain[2].bendConstraint.weight = 1f;

        // holster
        Player.Instance.Inventory.HolsterEquippedItem();

        // gui
        LockAllOtherGUI(true);
        
        // Created once per ride and shown by Update only when getting off is allowed.
        _getOffInteraction = new Interaction("GetOff", GetType(), m_Mount.gameObject, OnGetOff);

        // Faster checking and the animal's transform are both reverted in EndActivity.
        _sumbersionChecker = GetComponent<SubmersionChecker>();
        _sumbersionChecker.MakeFasterChecking();
        _sumbersionChecker.SetCustomTransform(_animalAI.transform);

        m_CS = ControllerSupport.Instance;
    }

    /// <summary>
    /// Also reached from Update, OnGetOff and EjectPlayer; the m_Mount and m_FixedJoint guards
    /// below handle parts that are already torn down.
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();

        GUIInteractions.Instance.ClearInteractions("AnimalDrunkRide 2");
        GUIHints.Instance.Clear();

        FinalIkInteractionSystem.ResumeAll();

        _sumbersionChecker.BackToNormalChecking();
        _sumbersionChecker.SetCustomTransform(null);

        // Resets the player's animator, not the mount's.
        Animator.SetTrigger(_resetTriggerAnimator);
        // m_Mount may already be destroyed or cleared, so the AI is looked up only through a live
        // mount.
        AIAnimal2_0 _animalAI = m_Mount ? m_Mount.GetComponent<AIAnimal2_0>() : null;
        if (_animalAI != null)
        {
            CustomAIPath _aiPath = _animalAI.GetComponent<CustomAIPath>();
            if (_aiPath != null)
                _aiPath.enabled = true;
            
            // After a border fall the animal follows the player; otherwise it returns to normal
            // mode and runs away from the player.
            if (m_bForceFollowPlayer)
            {
                _animalAI.Mode = AIAnimal2_0.SystemMode.FollowPlayer;
                _animalAI.LeadAnimal();
            }
            else
            {
                _animalAI.Mode = AIAnimal2_0.SystemMode.Normal;
                _animalAI.RunAway(gameObject);
            }
        }

        InputBasedMovementController.enabled = true;

        if (m_Mount)
        {
            Collider[] cols = m_Mount.GetComponentsInChildren<Collider>();
            foreach (Collider t in cols)
            {
                // Colliders destroyed during the ride are skipped.
                if (t == null)
                    continue;
                Physics.IgnoreCollision(Collider, t, false);
            }

            // Restores the ragdoll-to-mount collisions that EjectPlayer switched off.
            foreach (Muscle m in PuppetMaster.muscles)
            {
                foreach (Collider m_col in m.colliders)
                {
                    foreach (Collider mount_col in m_MountCols)
                        Physics.IgnoreCollision(mount_col, m_col, false);
                }
            }
            
            foreach (var fpo in m_FakePhysicsEffectors)
                fpo.enabled = false;
            
            Collider c = m_Mount.GetComponent<Collider>();
            if (c != null)
                c.material = null;

            // Nulling m_Mount makes a later EndActivity call skip this whole block.
            m_Mount.Clear();
            m_Mount = null;
        }

        // The joint may already have been destroyed by OnFall.
        if (m_FixedJoint)
        {
            Destroy(m_FixedJoint);
            m_FixedJoint = null;
        }

        // Restores the rotation freeze lifted in StartActivity.
        Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        PuppetMaster.SwitchToDisabledMode();

        // Ride seconds are rounded up, e.g. 12.3 s is reported as "13".
        QuestManager.Instance.OnQuestEvent(Quest.Event.DrunkRodeoFinished, Mathf.CeilToInt(m_fTotalRideTime).ToString());

        LockAllOtherGUI(false);

        // Each ride uses a fresh component; this one removes itself.
        Destroy(this);
    }

    /// <summary>
    /// Each physics step pushes the mount along m_vTotalDir, applies horizontal drag and damps
    /// sliding across the mount's facing.
    /// </summary>
    private void UpdateRiding()
    {
        if (!m_RB)
            return;

        // total movement
        m_RB.AddForce(m_vTotalDir * m_Preset.m_fAcceleration);

        // drag
        Vector3 drag = -m_RB.velocity;
        // Zeroing y keeps gravity and jumps undamped by this drag.
        drag.y = 0;
        m_RB.AddForce(drag * m_Preset.m_fDrag);

        // horizontal drag
        Vector3 velocity = m_RB.velocity;
        velocity.y = 0f;
        // Example: a flat velocity of (3, 0, 4) and right = (1, 0, 0) give a sideways speed of 0.6
        // × 5 = 3, so a force of -right × 3 × m_fSidewaysFriction pushes the slide back; the sign
        // follows the side of the slide.
        Vector3 a = m_Mount.transform.right;
        a.y = 0f;
        m_fSidewaysVelocity = Vector3.Dot(velocity.normalized, a.normalized) * velocity.magnitude;
        m_RB.AddForce(-a.normalized * m_fSidewaysVelocity * m_Preset.m_fSidewaysFriction);
    }

    /// <summary>
    /// Turns the mount toward m_vTotalDir by a frame-scaled fraction, e.g. 0.016 s × agility 5
    /// closes 8% of the remaining angle per frame. The transform is set directly, not through the
    /// Rigidbody.
    /// </summary>
    private void UpdateRotation()
    {
        Quaternion wantedRot = Quaternion.LookRotation(m_vTotalDir, Vector3.up);
        m_Mount.transform.rotation = Quaternion.Lerp(m_Mount.transform.rotation, wantedRot, Time.smoothDeltaTime * m_Preset.m_fAgility);
    }

    private void UpdateLogic()
    {
        // After a fall, ride time, steering, direction switches and jumps all freeze.
        if (m_bFallen)
            return;

        m_fTotalRideTime += Time.deltaTime;
        
        // wanted dir
        Vector3 camFwd;

        // The gamepad's vertical axis enters with the opposite sign to the keyboard's vertical
        // axis.
        if (m_CS.IsActive())
            camFwd = m_tCamera.right * m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H) - m_tCamera.forward * m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
        else
            camFwd = m_tCamera.right * SettingsControls.Instance.GetHorizontalAxis() + m_tCamera.forward * SettingsControls.Instance.GetVerticalAxis();

        // Input below 0.1 is treated as none, so the wanted heading decays toward zero when the
        // player lets go.
        camFwd.y = 0f;
        if (camFwd.magnitude > 0.1f)
            camFwd.Normalize();
        else
            camFwd = Vector3.zero;

        m_vWantedDir = Vector3.Lerp(m_vWantedDir, camFwd, Time.smoothDeltaTime * m_Preset.m_fInputResponsiveness);

        // switch dir
        m_fSwitchDirTimer -= Time.deltaTime;
        // The timers keep the sequence: the random heading is re-rolled and jumps fire at
        // intervals that shrink as aggressiveness grows.
        if (m_fSwitchDirTimer <= 0f)
            SwitchDir();

        // jump
        m_fJumpTimer -= Time.deltaTime;
        if (m_fJumpTimer <= 0f)
            Jump();

        // total dir
        m_vTotalDir = m_vWantedDir * m_Preset.m_fDirectionRatio + m_vRandomDir * 0.4f * (1f - m_Preset.m_fDirectionRatio);
        // The total heading is wanted × ratio + random × 0.4 × (1 − ratio). With ratio 0.5 and no
        // input, it is 0.2 × random, length 0.2, which is above 0.1, so it is normalised and the
        // random heading takes over. Only a near-zero blend falls back to the mount's forward.
        if (m_vTotalDir.magnitude > 0.1f) m_vTotalDir.Normalize();
        else m_vTotalDir = m_Mount.transform.forward;


        // check fall
        if (Player.Instance.IsAtBorder())
        {
            // Reaching the border counts as a fall and makes the animal follow the player
            // afterwards.
            OnFall();
            m_bForceFollowPlayer = true;
        }
    }

    private void UpdateAnimator()
    {
        // Animer is forced to 0 every frame while riding.
        m_AC.SetInteger(_animerIntAnimator, 0);

        Vector3 vel = m_RB.velocity;
        vel.y = 0;

        // Speed is (flat speed + signed sideways speed) / m_fMaxSpeed, so sliding can raise or
        // lower the value.
        m_AC.SetFloat(_speedFloatAnimator, (vel.magnitude + m_fSidewaysVelocity) / m_Preset.m_fMaxSpeed);

        // The dot product with the random heading lies in [-1, 1] and is smoothed at rate 5 before
        // it drives Rot.
        float rotCurrent = Vector3.Dot(m_Mount.transform.right, m_vRandomDir);
        m_fRot = Mathf.Lerp(m_fRot, rotCurrent, Time.smoothDeltaTime * 5f);
        m_AC.SetFloat(_rotFloatAnimator, m_fRot);
    }

    private void UpdateSound()
    {
        m_fSquealTimer -= Time.deltaTime;
        if (m_fSquealTimer <= 0f)
        {
            // The sound is re-rolled on a random interval from the preset; 70 is the chance passed
            // to Utils.Chance.
            m_AnimalAI.PlayRandomSoundNow(Utils.Chance(70));
            m_fSquealTimer = m_Preset.RandomSquealTime;
        }
    }

    /// <summary>
    /// The random heading is turned further from where it already points, then flattened and
    /// normalised.
    /// </summary>
    private void SwitchDir()
    {
        RandomizeDir(ref m_vRandomDir);
        m_vRandomDir.y = 0f;
        m_vRandomDir.Normalize();

        // Mathf.Lerp clamps its t value, so the interval shrinks to at most half; e.g. a 4 s roll
        // becomes 2 s at full aggressiveness.
        m_fSwitchDirTimer = m_Preset.RandomSwitchDirTimer * Mathf.Lerp(1f, 0.5f, m_Preset.GetAggresiveness(m_fTotalRideTime));
    }

    private void Jump()
    {
        m_AC.SetTrigger(_jumpTriggerAnimator);
        // Same pattern as SwitchDir, with jump intervals shrinking to at most 60%.
        m_fJumpTimer = m_Preset.RandomJumpTimer * Mathf.Lerp(1f, 0.6f, m_Preset.GetAggresiveness(m_fTotalRideTime));
    }

    private void OnGetOff()
    {
        FinalIkInteractionSystem.ResumeAll();

        // IK is released first, then the player is placed 2 units behind the mount, upright with
        // its yaw kept.
        Rigidbody.MovePosition(m_Mount.transform.position - m_Mount.transform.forward * 2f);
        Rigidbody.MoveRotation(Quaternion.Euler(0f, Rigidbody.transform.localEulerAngles.y, 0f));
        
        EndActivity();
    }

    private void OnFall()
    {
        // Only the first fall counts; later collisions or border checks do nothing.
        if (m_bFallen)
            return;

        m_bFallen = true;

        if (m_FixedJoint)
        {
            Destroy(m_FixedJoint);
            m_FixedJoint = null;
        }
        // The joint is gone, so the player is freed from the mount and rotation is frozen again.
        Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;

        GUIInteractions.Instance.ClearInteractions("AnimalDrunkRide 3");

        FinalIkInteractionSystem.ResumeAll();

        // The ragdoll takes over in an unbalanced state; pitch is cleared while yaw and roll are
        // kept.
        PuppetMaster.SwitchToActiveMode();
        PuppetBehaviour.SetState(BehaviourPuppet.State.Unbalanced);
        Animator.SetTrigger(_resetTriggerAnimator);
        Rigidbody.MoveRotation(Quaternion.Euler(0f, Rigidbody.transform.localEulerAngles.y, Rigidbody.transform.localEulerAngles.z));

        StartCoroutine(EjectPlayer());
    }

    /// <summary>
    /// Waits one physics step so the active puppet exists, then makes it ignore the mount and
    /// inherit the mount's velocity so the rider is thrown off. It ends the ride only after the
    /// puppet has left the Unbalanced and GetUp states.
    /// </summary>
    private IEnumerator EjectPlayer()
    {
        yield return new WaitForFixedUpdate();
        Vector3 v = m_Mount.GetCurrentVelocity();
        foreach (Muscle m in PuppetMaster.muscles)
        {
            foreach (Collider m_col in m.colliders)
            {
                foreach (Collider mount_col in m_MountCols)
                    Physics.IgnoreCollision(mount_col, m_col, true);
            }

            m.rigidbody.velocity = v;
        }

        while (PuppetBehaviour.state == BehaviourPuppet.State.Unbalanced
               || PuppetBehaviour.state == BehaviourPuppet.State.GetUp)
        {
            yield return new WaitForFixedUpdate();
        }

        EndActivity();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (m_bFallen)
            return;
        // Contact with colliders whose names contain "Terrain" or "Road" never causes a fall.
        if (collision.collider.name.Contains("Terrain"))
            return;
        if (collision.collider.name.Contains("Road"))
            return;

        // Only horizontal impact speed counts, e.g. a relative velocity of (4, -10, 3) gives 5,
        // which triggers a fall when m_fMinVelocityToFall is 5 or less.
        Vector3 relativeVelocity = collision.relativeVelocity;
        relativeVelocity.y = 0f;
        
        if (relativeVelocity.magnitude >= m_Preset.m_fMinVelocityToFall)
        {
            OnFall();
        }
    }

    /// <summary>
    /// Public entry for collisions reported from the mount's side, handled like the rider's own
    /// collisions.
    /// </summary>
    public void OnCollisionMount(Collision collision)
    {
        OnCollisionEnter(collision);
    }

    private void RandomizeDir(ref Vector3 v)
    {
        // The turn is uniform within ±max_a, where max_a grows from 45° to 90° with
        // aggressiveness, e.g. ±67.5° at 0.5.
        float max_a = Mathf.Lerp(45f, 90f, m_Preset.GetAggresiveness(m_fTotalRideTime));
        v = Quaternion.AngleAxis(Random.Range(-max_a, max_a), Vector3.up) * v;
    }

    private bool IsHoldingOn()
    {
        // True while the preset's hold-on key is held down.
        return Input.GetKey(m_Preset.m_iHoldOnKey);
    }
}
