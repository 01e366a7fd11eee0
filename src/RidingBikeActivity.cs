/*
 * Puts the player on a Bike and drives it from keyboard or gamepad input until the rider gets off,
 * jumps off or falls. StartActivity parents the player to the seat, makes the body kinematic and
 * ignores collisions with the bike's colliders. It also saves and overrides GUI, camera, animator
 * and IK state, which EndActivity puts back before destroying the component. Update reads input
 * into shared fields, and FixedUpdate feeds them to the bike, eases the steering and picks the
 * GetOff or JumpOff prompt. A fall, raised through the bike's OnFallOver event, hands the body to
 * PuppetMaster, pushes its muscles away and ends the activity once the puppet settles.
 */
using System.Collections;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using UnityEngine;

public class RidingBikeActivity : Activity
{
    /// <summary>
    /// Hashes are computed once and used on the player's Animator and on the bike's handlebar and
    /// pedal animators.
    /// </summary>
    private int _bikeSpeedFloatAnimator = Animator.StringToHash("BikeSpeed");
    private int _steeringFloatAnimator = Animator.StringToHash("SteeringLeftToRight");
    private int _forwardInputFloatAnimator = Animator.StringToHash("BikeForwardInput");
    private int _forwardPhysicsFloatAnimator = Animator.StringToHash("BikeForwardPhysics");
    private int _isRidingBoolAnimator = Animator.StringToHash("IsRidingBike");
    private int _resetTriggerAnimator = Animator.StringToHash("Reset");

    private Bike _bike;
    public Bike Bike => _bike;
    private Player _player;

    private RidingBikeActivityPreset _activityPreset;

    /// <summary>
    /// The random steer state holds when the offset was last drawn, how long until the next draw,
    /// and the current offset. It is only applied to input while the player is drunk.
    /// </summary>
    private float _lastTimeRandomSteerSet;
    private float _randomSteerCooldown;
    private float _randomModifier;

    private bool _isDrunk;

    /// <summary>
    /// Raw axes are written in Update and read by UpdateRiding in FixedUpdate.
    /// </summary>
    private float _move_v;
    private float _move_h;

    private bool _isBreaking;
    /// <summary>
    /// The first flag halts UpdateRiding. _hasFallen picks the ragdoll path, skips PlaceRiderBeside
    /// and blocks fast travel. hasJumpedOff picks the jump force in EjectPlayer.
    /// </summary>
    private bool _hasFallenOrIsGettingOff;
    private bool _hasFallen;
    private bool hasJumpedOff;

    /// <summary>
    /// Bike colliders are kept so EndActivity and EjectPlayer can toggle collisions with them.
    /// </summary>
    private Collider[] m_BikeCols;

    /// <summary>
    /// Counts seconds spent continuously above the preset's trigger velocity.
    /// </summary>
    private float _durationOfRidingFast;
    private bool _isRidingFast;

    /// <summary>
    /// Smoothed steering value, kept within -1 to 1.
    /// </summary>
    private float _steerLeftToRight = 0;

    private Interaction _jumpOff;
    private Interaction _getOff;

    /// <summary>
    /// These GUI values are saved at start and restored in EndActivity.
    /// </summary>
    private bool m_bSleepHereLocked;
    private bool m_bShowEquipmentSlot = true;
    private ControllerSupport m_CS;

    private Transform m_tInitialParent;

    private void Update()
    {
        UpdateVerticalInput();
        UpdateHorizontalInput();

        // Press-style actions are read in Update, because a one-frame press can fall between
        // physics steps.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ToggleLights))
        {
            Bike.ToggleLights();
        }
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ChangeView))
        {
            ChangeView();
        }
    }

    private void FixedUpdate()
    {
        // Drunk state is refreshed every physics step and read by UpdateHorizontalInput.
        _isDrunk = Player.Instance.IsDrunk;
        UpdateRiding();
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _activityPreset = ActivityPreset == null ? null : (RidingBikeActivityPreset)ActivityPreset;
        _bike = interaction.InteractionTarget.GetComponent<Bike>();
        // The bike takes the preset plus a speed multiplier from the inventory.
        _bike.Initialize(_activityPreset, Inventory.GetBikeMovementSpeedMul());
        // Disabling the movement controller leaves the body's motion to the bike and the seat
        // parent.
        InputBasedMovementController.enabled = false;

        // Save GUI values
        m_bSleepHereLocked = GUIManager.Instance.Inventory.LockSleepHere;
        m_bShowEquipmentSlot = GUIManager.Instance.Inventory.IsEquippedSlotVisible();

        // Get controller instance
        m_CS = ControllerSupport.Instance;

        // Keeps the player's collider from colliding with the bike it rides.
        foreach (Collider col in _bike.GetComponentsInChildren<Collider>())
        {
            Physics.IgnoreCollision(Collider, col);
        }
        m_BikeCols = _bike.GetComponentsInChildren<Collider>();
        // A kinematic body follows the seat parent instead of being simulated.
        Rigidbody.isKinematic = true;

        // Parent
        m_tInitialParent = transform.parent;

        // Position
        transform.position = _bike.Seat.position;
        transform.rotation = _bike.Seat.rotation;
        // The player is snapped to the seat first, then parented with world pose kept, so it rides
        // along with the seat.
        transform.SetParent(_bike.Seat, true);

        CameraController.Instance.OverrideProfile(_activityPreset.CustomCameraProfile);
        CameraController.Instance.ResetRotation();

        _player = GetComponent<Player>();
        // This handler is removed in OnGetOff, OnFall and EndActivity.
        _bike.OnFallOver += OnFall;
        _hasFallenOrIsGettingOff = false;
        _hasFallen = false;
        hasJumpedOff = false;

        // Holstering, the sleep lock and the hidden slot are undone from the saved values in
        // EndActivity.
        _player.Inventory.HolsterEquippedItem();
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);

        _jumpOff = new Interaction("JumpOff", GetType(), _bike.gameObject, OnJumpOff);
        _getOff = new Interaction("GetOff", GetType(), _bike.gameObject, OnGetOff);
        _player.SetRidingBikeActivity = this;
        _player.SetIsPlayerOnBike = true;

        GetComponent<Footsteps>().enabled = false;

        if (GameManager.Instance.CurrentCheckpoint == Checkpoint.BikeReturn)
        {
            TutorialGUI.Instance.ActivateSingleLayout("AccelerateDecelerate");
        }

        RefreshViewOnStart();

        Animator.SetInteger("VehicleControl", 7);
        FinalIkGrounder.enabled = false;

        // Set IK
        var fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        // While riding, the arm chains keep their bend constraints and the leg chains drop theirs.
        // EndActivity sets all four back to 1.
        fullBodyBipedIK.solver.chain[1].bendConstraint.weight = 1f;
        fullBodyBipedIK.solver.chain[2].bendConstraint.weight = 1f;
        fullBodyBipedIK.solver.chain[3].bendConstraint.weight = 0f;
        fullBodyBipedIK.solver.chain[4].bendConstraint.weight = 0f;

        var interactionObject = _bike.GetComponent<InteractionObject>();
        // Hands and feet are attached to the bike's InteractionObject. EndActivity releases them
        // with StopAll.
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftHand, interactionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightHand, interactionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.LeftFoot, interactionObject, true);
        FinalIkInteractionSystem.StartInteraction(FullBodyBipedEffector.RightFoot, interactionObject, true);
    }

    public override void EndActivity()
    {
        base.EndActivity();

        InputBasedMovementController.enabled = true;

        // Parent
        transform.SetParent(m_tInitialParent, true);

        FinalIkInteractionSystem.StopAll();

        foreach (var col in m_BikeCols)
        {
            Physics.IgnoreCollision(Collider, col, false);
        }

        // Restores collisions between the ragdoll's muscle colliders and the bike, which
        // EjectPlayer ignores on a jump-off.
        foreach (Muscle muscle in PuppetMaster.muscles)
        {
            foreach (Collider col in muscle.colliders)
            {
                foreach (Collider colBike in m_BikeCols)
                {
                    UnityEngine.Physics.IgnoreCollision(colBike, col, false);
                }
            }
        }

        Rigidbody.isKinematic = false;

        CameraController.Instance.OverrideProfile(null);
        PuppetMaster.SwitchToDisabledMode();
        FinalIkInteractionSystem.ResumeAll();
        GUIInteractions.Instance.ClearInteractions("RidingBike 1");

        _bike.PedalsAnimator.SetFloat(_bikeSpeedFloatAnimator, 0f);

        // Keeps only yaw, so the player stands level after leaving the seat.
        Rigidbody.MoveRotation(Quaternion.Euler(0f, Rigidbody.transform.localEulerAngles.y, 0f));

        // Only a normal get-off moves the rider aside. After a fall or jump, the body stays where
        // the ragdoll left it.
        if (!_hasFallen && !hasJumpedOff)
        {
            PlaceRiderBeside();
        }

        // Unsubscribing before FallOver below keeps that call from running OnFall.
        _bike.OnFallOver -= OnFall;

        // On a normal get-off the bike is still standing, so it is laid down here with _hasFallen
        // being false.
        if (!_bike.HasFallen)
        {
            _bike.FallOver(_hasFallen);
        }
        _bike.OnRiderGotOff();

        // From here on _bike is null, so nothing after this may use it.
        _bike = null;

        GUIManager.Instance.Inventory.LockSleepHere = m_bSleepHereLocked;
        GUIManager.Instance.Inventory.ShowEquippedSlot(m_bShowEquipmentSlot);

        _player.SetRidingBikeActivity = null;
        _player.SetIsPlayerOnBike = false;

        GetComponent<Footsteps>().enabled = true;

        Animator.SetInteger("VehicleControl", 0);
        FinalIkGrounder.enabled = true;

        // Reset IK
        var fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        fullBodyBipedIK.solver.chain[1].bendConstraint.weight = 1f;
        fullBodyBipedIK.solver.chain[2].bendConstraint.weight = 1f;
        fullBodyBipedIK.solver.chain[3].bendConstraint.weight = 1f;
        fullBodyBipedIK.solver.chain[4].bendConstraint.weight = 1f;

        Destroy(this);
    }


    private void UpdateRiding()
    {
        // No riding input is applied once the rider has fallen or is getting off.
        if (_hasFallenOrIsGettingOff) return;

        // At submersion 0.3 or more, the rider jumps off if riding fast, otherwise gets off.
        if (_bike.GetSubmersion() >= 0.3f)
        {
            OnTooDeepInWater();
            return;
        }

        _bike.UpdateForwardBackwardMovement(_move_v);
        _bike.UpdateSidewayMovement(_move_h);

        if (_isBreaking || _bike.GetSubmersion() >= 0.3f)
        {
            _bike.Brake("Activity");
        }

        // A gamepad stick sets steering directly. Keyboard steering ramps toward the key and back
        // to centre.
        if (m_CS.IsActive())
        {
            _steerLeftToRight = _move_h;
        }
        else
        {
            // With SteeringSpeed 1 the rate is 5 per second. At a 0.02 s fixed step that is 0.1
            // per step, so full lock from centre takes 10 steps.
            var steeringSpeed = 5f * _activityPreset.SteeringSpeed;

            if (_move_h > 0)
            {
                _steerLeftToRight += Time.fixedDeltaTime * steeringSpeed;
                if (_steerLeftToRight > 1)
                {
                    _steerLeftToRight = 1f;
                }
            }
            else if (_move_h < 0)
            {
                _steerLeftToRight -= Time.fixedDeltaTime * steeringSpeed;
                if (_steerLeftToRight < -1)
                {
                    _steerLeftToRight = -1f;
                }
            }
            else
            {
                // With no input, steering returns to 0 at the same rate and is clamped so it does
                // not overshoot.
                if (_steerLeftToRight > 0)
                {
                    _steerLeftToRight -= Time.fixedDeltaTime * steeringSpeed;
                    if (_steerLeftToRight < 0)
                    {
                        _steerLeftToRight = 0;
                    }
                }
                else if (_steerLeftToRight < 0)
                {
                    _steerLeftToRight += Time.fixedDeltaTime * steeringSpeed;
                    if (_steerLeftToRight > 0)
                    {
                        _steerLeftToRight = 0;
                    }
                }
            }
        }

        // Animation

        Animator.SetFloat(_steeringFloatAnimator, (_steerLeftToRight + 1) / 2f);
        _bike.HandlebarAnimator.SetFloat(_steeringFloatAnimator, (_steerLeftToRight + 1) / 2f);
        Animator.SetFloat(_forwardInputFloatAnimator, _move_v);
        Animator.SetFloat(_forwardPhysicsFloatAnimator, Mathf.Clamp(_bike.CurrentVelocity, -1f, 1f));
        _bike.PedalsAnimator.SetFloat(_bikeSpeedFloatAnimator, _move_v);

        // GUI

        var drivenFastWithBike = _bike.CurrentVelocity > _activityPreset.RidingFastTriggerVelocity;
        if (drivenFastWithBike)
        {
            _durationOfRidingFast += Time.fixedDeltaTime;
        }
        else
        {
            _durationOfRidingFast = 0;
        }
        _isRidingFast = _durationOfRidingFast > _activityPreset.RidingFastTriggerDuration;

        // The prompt is set every physics step, so it switches as soon as the fast state changes.
        if (_isRidingFast)
        {
            GUIInteractions.Instance.SetInteraction(_jumpOff);
        }
        else
        {
            GUIInteractions.Instance.SetInteraction(_getOff);
        }
    }

    /// <summary>
    /// Getting off ends the activity straight away, with no ragdoll. The flag stops UpdateRiding
    /// for any step that runs before destruction.
    /// </summary>
    private void OnGetOff()
    {
        _bike.OnFallOver -= OnFall;
        _hasFallenOrIsGettingOff = true;
        GUIInteractions.Instance.ClearInteractions("RidingBike 2");
        PuppetMaster.SwitchToDisabledMode();
        FinalIkInteractionSystem.ResumeAll();
        Animator.SetBool(_isRidingBoolAnimator, false);
        Animator.SetTrigger(_resetTriggerAnimator);
        EndActivity();
    }

    /// <summary>
    /// The flag must be set before FallOver, because EjectPlayer and EndActivity read it to pick
    /// the jump path.
    /// </summary>
    public void OnJumpOff()
    {
        hasJumpedOff = true;
        _bike.FallOver(true);
    }

    /// <summary>
    /// Hands the body to the ragdoll: it becomes non-kinematic, IK stops and the puppet is set
    /// active and Unbalanced. The fall camera replaces the riding camera.
    /// </summary>
    private void OnFall()
    {
        Debug.Log("OnFall");
        Rigidbody.isKinematic = false;
        CameraController.Instance.OverrideProfile(_activityPreset.FallCameraProfile);
        _bike.OnFallOver -= OnFall;
        _hasFallenOrIsGettingOff = true;
        _hasFallen = true;
        GUIInteractions.Instance.ClearInteractions("RidingBike 3");
        FinalIkInteractionSystem.StopAll();
        PuppetMaster.SwitchToActiveMode();
        PuppetBehaviour.SetState(BehaviourPuppet.State.Unbalanced);
        Animator.SetTrigger(_resetTriggerAnimator);

        //Make sure the rider stays upright
        Rigidbody.MoveRotation(Quaternion.Euler(0f, Rigidbody.transform.localEulerAngles.y, Rigidbody.transform.localEulerAngles.z));
        StartCoroutine(EjectPlayer());
    }

    /// <summary>
    /// Waits one physics step, then pushes every muscle once in ForceMode.Force along the preset's
    /// direction. The direction is turned from the rider's local space into world space.
    /// </summary>
    private IEnumerator EjectPlayer()
    {
        yield return new WaitForFixedUpdate();

        // On a jump-off, muscle-bike collisions are ignored first so the push is not blocked by
        // the bike.
        if (hasJumpedOff)
        {
            var direction = transform.TransformDirection(_activityPreset.JumpOffDirection.normalized);
            var force = _activityPreset.JumpOffForce;
            foreach (var muscle in PuppetMaster.muscles)
            {
                // Ignore Colliders
                foreach (Collider col in muscle.colliders)
                {
                    foreach (Collider colBike in m_BikeCols)
                    {
                        UnityEngine.Physics.IgnoreCollision(colBike, col, true);
                    }
                }

                muscle.rigidbody.AddForce(direction * force, ForceMode.Force);
            }
        }
        else
        {
            var direction = transform.TransformDirection(_activityPreset.EjectDirection.normalized);
            var force = _activityPreset.EjectForce;
            foreach (Muscle muscle in PuppetMaster.muscles)
            {
                muscle.rigidbody.AddForce(direction * force, ForceMode.Force);
            }
        }

        // Waits while the puppet is Unbalanced or getting up, then 1.5 s more, before ending.
        while (PuppetBehaviour.state == BehaviourPuppet.State.Unbalanced || PuppetBehaviour.state == BehaviourPuppet.State.GetUp)
        {
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForSeconds(1.5f);

        EndActivity();
    }

    private void OnCollisionEnter(Collision collision)
    {
        // While riding, touching this bike re-ignores all of its colliders. After a fall,
        // OnCollisionExit restores them instead.
        if (_hasFallen) return;

        //Ignore collisions with bike
        var bike = collision.gameObject.GetComponent<Bike>();
        if (bike && bike == _bike)
        {
            foreach (Collider col in _bike.GetComponentsInChildren<Collider>())
            {
                Physics.IgnoreCollision(Collider, col, true);                
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (!_hasFallen) return;

        //Dont ignore collisions with bike
        Bike bike = collision.gameObject.GetComponent<Bike>();
        if (bike && bike == _bike)
        {
            foreach (var col in _bike.GetComponentsInChildren<Collider>())
            {                
                Physics.IgnoreCollision(Collider, col, false);
            }
        }
    }

    private void UpdateVerticalInput()
    {
        // On a gamepad the triggers give throttle and there is no brake. On the keyboard, holding
        // Space brakes.
        if (m_CS.IsActive())
        {
            _move_v = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_Triggers);
            _isBreaking = false;
        }
        else
        {
            _move_v = SettingsControls.Instance.GetVerticalAxis();
            _isBreaking = Input.GetKey(KeyCode.Space);
        }

        // At a border, input is zeroed, the brake is set and the bike is stopped in two cases. The
        // first is forward input with the bike facing against GetBorderDir. The second is no
        // forward input with its velocity pointing against GetBorderDir.
        if (_player.IsAtBorder())
        {
            var movingAwayFromBorder = Vector3.Dot(_bike.transform.forward, _player.GetBorderDir()) < 0f;
            var slidingAwayFromBorder = Vector3.Dot(_bike.Rigidbody.velocity.normalized, _player.GetBorderDir()) < 0f;
            if (_move_v > 0f)
            {
                if (movingAwayFromBorder)
                {
                    _move_v = 0;
                    _isBreaking = true;
                    _bike.Stop();
                }
            }
            else
            {
                if (slidingAwayFromBorder)
                {
                    _move_v = 0;
                    _isBreaking = true;
                    _bike.Stop();
                }
            }
        }
    }

    private void UpdateHorizontalInput()
    {
        if (m_CS.IsActive())
        {
            _move_h = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
        }
        else
        {
            _move_h = SettingsControls.Instance.GetHorizontalAxis();
        }

        // A new offset is drawn once the cooldown has passed, and the next cooldown is picked
        // between MinInterval and MaxInterval.
        if (Time.time - _lastTimeRandomSteerSet > _randomSteerCooldown)
        {
            _lastTimeRandomSteerSet = Time.time;
            _randomSteerCooldown = Random.Range(_activityPreset.MinInterval, _activityPreset.MaxInterval);
            if (_activityPreset.RandomizerType == RidingBikeActivityPreset.RandomizationType.FULL_SCOPE)
            {
                _randomModifier = Random.Range(-_activityPreset.MaxRandomSteer, _activityPreset.MaxRandomSteer);
            }
            else
            {
                // The extremum-only randomizer always pushes at the full MaxRandomSteer, to the left
                // or the right with equal chance.
                _randomModifier = Random.value > 0.5f ? _activityPreset.MaxRandomSteer : -_activityPreset.MaxRandomSteer;
            }
        }

        // Example: input 0.8 plus offset 0.5 gives 1.3, which is clamped to 1.
        if (_isDrunk)
        {
            _move_h += _randomModifier;
            _move_h = Mathf.Clamp(_move_h, -1f, 1f);
        }
    }

    private void OnTooDeepInWater()
    {
        if (_isRidingFast)
        {
            OnJumpOff();
        }
        else
        {
            OnGetOff();
        }
    }

    private void PlaceRiderBeside()
    {
        var forward = CameraController.Instance.transform.forward;
        forward.y = 0f;

        // The rider is placed one unit to the side the flattened camera view points toward,
        // relative to the bike's right, then turned to face along that view.
        if (Vector3.Dot(forward.normalized, _bike.transform.right) > 0f)
        {
            Rigidbody.MovePosition(transform.position + transform.right);
        }
        else
        {
            Rigidbody.MovePosition(transform.position - transform.right);
        }

        Rigidbody.MoveRotation(Quaternion.LookRotation(forward, Vector3.up));
        transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        CameraController.Instance.Set(transform);
    }

    public override bool CanFastTravelNow()
    {
        // Fast travel is blocked only after a fall.
        return !_hasFallen;
    }

    public override bool IsCustomFastTravel()
    {
        return false;
    }
}
