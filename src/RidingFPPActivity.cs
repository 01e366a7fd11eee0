/*
 * Lets the player ride an animal in first person. StartActivity saves the GUI lock state, turns
 * off the animal's AI and pathing and the player's physics, parents the player to the animal, and
 * attaches IK hands and feet to the animal. Update checks each frame whether the ride must end,
 * handles jump and spur timers, smooths input and then steers one of two ways: by animator
 * parameters, ground raycasts and rigidbody forces (applied in FixedUpdate) when
 * CustomAIPath.MovementDrivenByRB is set, or by the MAnimal controller otherwise. EndActivity
 * undoes the setup, restores the saved GUI state and destroys this component.
 */
using UnityEngine;

using FinalIKInteraction = RootMotion.FinalIK.FullBodyBipedEffector;
using FinalIKInteractionObject = RootMotion.FinalIK.InteractionObject;
using MalbersAnimations.Controller;
using RootMotion.FinalIK;

/// <summary>
/// Both overrides call the base Activity method first, and both drive modes share the smoothed
/// input and jump state held in the fields below.
/// </summary>
public class RidingFPPActivity : Activity
{
    #region Activity

    /// <summary>
    /// Most cached components are dereferenced without null checks, so the interaction target must
    /// carry AIAnimal2_0, CustomAIPath, Rigidbody, Animator and AnimalHealth, and the player must
    /// carry the movement, physics, IK and SubmersionChecker components.
    /// </summary>
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        // A null preset stays null, while a preset of another type makes the cast throw
        // InvalidCastException.
        _activityPreset = ActivityPreset == null ? null : (FPPRideActivityPreset) ActivityPreset;

        _animalGO    = interaction.InteractionTarget;
        _animalTrans = _animalGO.transform;
        _aiAnimal    = _animalGO.GetComponent<AIAnimal2_0>();

        _aiHealth         = _aiAnimal.GetHealth;
        _customAIPath     = _animalGO.GetComponent<CustomAIPath>();
        _inputBasedMovementController = GetComponent<InputBasedMovementController>();
        _rigidbody        = GetComponent<Rigidbody>();
        _collider         = GetComponent<Collider>();
        _animalRB         = _animalGO.GetComponent<Rigidbody>();
        _camera           = CameraController.Instance;
        _animalAnimator   = _animalGO.GetComponent<Animator>();
        _animalHealth = _animalGO.GetComponent<AnimalHealth>();

        _aboveGround     = _aiAnimal.RidingAboveGround;
        _footsteps = GetComponent<Footsteps>();
        _player      = GetComponent<Player>();
        _mountable   = _animalGO.GetComponent<Mountable>();

        _sumbersionChecker = GetComponent<SubmersionChecker>();

        GetComponent<Footsteps>().enabled = false;

        // These values are read before riding changes any of them, so EndActivity can restore
        // exactly what was there before.
        m_bBuildingLocked      = GUIManager.Instance.GUIBuilding.GetLocked;
        m_bInventoryLocked     = GUIInventory.ms_bLocked;
        m_bSleepHereLocked     = GUIManager.Instance.Inventory.LockSleepHere;
        m_bShowEquipmentSlot   = GUIManager.Instance.Inventory.IsEquippedSlotVisible();

        // The drive mode is picked from this flag, and Update, FixedUpdate and EndActivity branch
        // on it again. In rigidbody mode gravity is off and Y is frozen because BasedOnTwoVectors
        // sets the animal's height from raycasts.
        if (_customAIPath.MovementDrivenByRB)
        {
            _front                         = _aiAnimal.FrontRidingRay;
            _back                          = _aiAnimal.BackRidingRay;
            _parentOfRaycasts              = _aiAnimal.BackRidingRay.parent;

            _animalRB.useGravity = false;
            _animalRB.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezePositionY;
        }
        else
        {
            // _mInput stays null in rigidbody mode, which the later _mInput checks rely on to tell
            // the modes apart.
            _mAnimal = _animalGO.GetComponent<MAnimal>();
            _mInput  = _animalGO.GetComponent<MalbersAnimations.MalbersInput>();
            _mInput.enabled = true;
        }

        _layerMaskGround = Utils.ms_iLayerMask_Terrain;
        _aiAnimal.StartRiding();

        // StartRiding runs while the AI component is still enabled, and only afterwards is it
        // switched off so it stops steering the animal.
        _aiAnimal.enabled              = false;
        transform.position             = _aiAnimal.transform.position + _aiAnimal.CameraOffsetForRiding;

        _inputBasedMovementController.ForceStopMovement = true;
        _inputBasedMovementController.ChangeToOnlyRotation(true);
        // A kinematic body and trigger collider keep the parented player from pushing against the
        // animal's own physics.
        _rigidbody.isKinematic = true;
        _collider.isTrigger    = true;

        _customAIPath.NullPath();
        _customAIPath.ChangePhysicsMaterialToMove();
        _customAIPath.CanMove = true;
        _customAIPath.enabled  = false;

        _animalHealth.EnableLegColliders(false);

        // ReturnPlayerToOldParent puts the player back under this transform when the ride ends.
        _oldPlayerParent               = transform.parent;
        transform.SetParent(_animalTrans);
        // Setting the offset again as a local position after parenting makes the camera follow the
        // animal's rotation as well as its movement.
        transform.localPosition        = _aiAnimal.CameraOffsetForRiding;
        transform.rotation             = _aiAnimal.transform.rotation;

        // Update forces this interaction onto the GUI every frame, so cancelling is always offered
        // during the ride.
        _cancelInteraction             = new Interaction("Cancel", _aiAnimal.gameObject, () => EndActivity());
        GUIInteractions.Instance.ShowShiftAction(true);
        GUIInteractions.Instance.SetupShiftAction("Spur");
        GUIInteractions.Instance.ShowSpaceAction(true);
        GUIInteractions.Instance.SetupSpaceAction("Jump");

        _footsteps.enabled = false;
        CameraController.Instance.ResetRotation();

        Inventory.HolsterEquippedItem();

        GUIManager.Instance.GUIBuilding.SetLocked = true;

        _sumbersionChecker.MakeFasterChecking();
        _sumbersionChecker.SetCustomTransform(_animalTrans);

        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);

        _player.SetRidingFppActivity   = this;
        _player.SetIsPlayerOnAnimal  = true;

        m_CS      = ControllerSupport.Instance;

        // Binds the Malbers "Jump" input to the UseItemAdditional binding, as a gamepad input name
        // or as a key depending on whether the controller is active now. The choice is made only
        // once, at mount time.
        if (_mInput != null)
        {
            MalbersAnimations.InputRow inputRow = _mInput.GetInput("Jump");

            if (m_CS.IsActive())
            {
                inputRow.type  = MalbersAnimations.InputType.Input;
                inputRow.input = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.UseItemAdditional).m_sGamepadInput;
            }
            else
            {
                inputRow.type = MalbersAnimations.InputType.Key;
                inputRow.key  = SettingsControls.Instance.GetBinding(SettingsControls.InputAction.UseItemAdditional).m_iPrimary;
            }
        }

        RefreshViewOnStart();
        FinalIkGrounder.enabled = false;

        FinalIKInteractionObject interactionObject = _aiAnimal.GetComponent<FinalIKInteractionObject>();

        // In FinalIK's FullBodyBipedIK the chains are ordered body, left arm, right arm, left leg
        // and right leg, so chains 1 and 2 are the arms held to the animal.
        FinalIkInteractionSystem.StartInteraction(FinalIKInteraction.LeftHand, interactionObject, true);
        FinalIkInteractionSystem.StartInteraction(FinalIKInteraction.RightHand, interactionObject, true);
        FinalIkInteractionSystem.StartInteraction(FinalIKInteraction.LeftFoot, interactionObject, true);
        FinalIkInteractionSystem.StartInteraction(FinalIKInteraction.RightFoot, interactionObject, true);

        FullBodyBipedIK fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        fullBodyBipedIK.solver.chain[1].bendConstraint.weight = 1f;
        fullBodyBipedIK.solver.chain[2].bendConstraint.weight = 1f;

        // Only the MAnimal mode attaches the body effector, stiffens the leg bends and shows
        // reins. In rigidbody mode the body interaction is stopped and the leg bend weights are
        // zeroed.
        if (_mInput)
        {
            FinalIkInteractionSystem.StartInteraction(FinalIKInteraction.Body, interactionObject, true);
            fullBodyBipedIK.solver.chain[3].bendConstraint.weight = 1f;
            fullBodyBipedIK.solver.chain[4].bendConstraint.weight = 1f;
            _mInput.GetComponent<AIHorseV2_0>().ShowReins(true);
        }
        else
        {
            FinalIkInteractionSystem.StopInteraction(FinalIKInteraction.Body);
            fullBodyBipedIK.solver.chain[3].bendConstraint.weight = 0f;
            fullBodyBipedIK.solver.chain[4].bendConstraint.weight = 0f;
        }
    }

    /// <summary>
    /// Every exit check returns right after EndActivity, because Destroy only removes this
    /// component at the end of the frame and the rest of Update would otherwise keep driving the
    /// animal.
    /// </summary>
    protected void Update()
    {
        // A drunk player is taken off this ride and put on the mountable's drunk-ride interaction
        // instead.
        if(_mountable && _player.IsDrunk)
        {
            EndActivity();
            ForceActivityFromOtherObject(_mountable.DrunkRideInteraction);
            return;
        }

        GUIInteractions.Instance.ForceSetInteraction(_cancelInteraction);

        if(_aiAnimal.GetIsInCannotRideZone)
        {
            // The animal's own reaction line is spoken if it has one, otherwise a default line.
            if(string.IsNullOrEmpty(_aiAnimal.GetReactionKazio))
            {
                _player.SpeakAbility.Speak("Get_Off_No_Ride_In_Pen");
            }
            else
            {
                _player.SpeakAbility.Speak(_aiAnimal.GetReactionKazio);
            }
            EndActivity();
            return;
        }

        // The checker was pointed at the animal's transform in StartActivity, so this measures the
        // animal's depth, and any value above 0.01 ends the ride.
        if(_sumbersionChecker.Submersion > 0.01f)
        {
            Player.Instance.SpeakAbility.Speak("Get_Off_Too_Deep_For_Ride");
            EndActivity();
            return;
        }

        if(Player.Instance.IsAtBorder())
        {
            // At the border the animal is switched to being led before the ride ends.
            _aiAnimal.LeadAnimal();
            EndActivity();
            return;
        }

        // _y still holds last frame's smoothed value here, since it is updated further down.
        // Malbers input runs only while that value is nonzero.
        if(!_customAIPath.MovementDrivenByRB)
        {
            if(_y == 0)
            {
                _mInput.enabled = false;
            }
            else
            {
                _mInput.enabled = true;
            }
        }

        // Jumping is refused while overburdened, and otherwise allowed only when no jump is
        // pending and the one-second lock has run out. In MAnimal mode the jump itself comes from
        // the rebound Malbers input, so here it is gated only by whether that input is enabled.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional))
        {
            if (_player.Inventory.IsOverBurden())
            {
                SpeakAbility.Speak("Animal_Overburden");
            }
            else if (!m_bJump && m_fJumpRaycastLockTime <= 0f)
            {
                if (!_customAIPath.MovementDrivenByRB)
                {
                    if (_mInput.enabled)
                    {
                        m_bJump = true;
                        m_fJumpRaycastLockTime = _jumpRaycastLockTimer;
                        _aiAnimal.PlayRandomSoundNow(true);
                    }
                }
                else
                {
                    // In rigidbody mode this flag is cleared only in FixedUpdate, when the upward
                    // force is applied.
                    m_bJump = true;
                    m_fJumpRaycastLockTime = _jumpRaycastLockTimer;
                    _animalAnimator.SetTrigger("Jump");
                    _aiAnimal.PlayRandomSoundNow(true);
                }
            }
        }

        // Both timers count down without limit. A spur is accepted once _timeLeftKick is below
        // zero and Sprint is held: spurring at t=0 allows the next spur near t=4 and returns to
        // slow near t=50, unless a later spur resets that 50 s window.
        _timeLeftSlowDown -= Time.deltaTime;
        _timeLeftKick -= Time.deltaTime;

        if (_timeLeftKick < 0 )
        {
            if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.Sprint))
            {
                _timeLeftKick = _timerKick;
                _timeLeftSlowDown = _timerToSlowDown;
                Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("Kick", -11f);
                _aiAnimal.PlayRandomSoundNow(true);

                // A starving animal still gets the sounds and timer resets, but _slow keeps its
                // value, so it does not speed up.
                if (_aiHealth.IsStarving())
                {
                    SpeakAbility.Speak("Animal_Starving");
                }
                else
                {
                    _slow = false;
                }
            }
        }

        // _slow starts true and this timer starts at zero, so the animal begins slow until the
        // first accepted spur.
        if(_timeLeftSlowDown < 0)
        {
            _slow = true;
        }

        float x;
        float y;

        if (m_CS.IsActive())
		{
            x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
            // The gamepad vertical axis is negated here, while the keyboard axis is used as
            // returned.
            y = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
        }
		else
		{
            x = SettingsControls.Instance.GetHorizontalAxis();
            y = SettingsControls.Instance.GetVerticalAxis();
        } 

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.ChangeView))
        {
            ChangeView();
        }

        // A steroid level above 0.66 reverses both steering axes.
        if (_aiAnimal.GetLevelOfSteroids() > 0.66f)
        {
            x *= -1;
            y *= -1;
        }

        // At 4 units per second a full stick push goes from 0 to 1 in 0.25 s. MoveTowards lands
        // exactly on 0 when input stops, which the == 0 checks below depend on.
        _x = Mathf.MoveTowards(_x, x, Time.deltaTime * 4f);
        _y = Mathf.MoveTowards(_y, y, Time.deltaTime * 4f);

        if (_customAIPath.MovementDrivenByRB)
        {
            // Only the yaw is kept on the raycast parent, so the front and back ray origins do not
            // swing as the animal pitches on slopes.
            Quaternion newRaycastRotation = _parentOfRaycasts.rotation;
            newRaycastRotation = Quaternion.Euler(0, newRaycastRotation.eulerAngles.y, 0);
            _parentOfRaycasts.rotation = newRaycastRotation;

            // _velocityLerp rises by 1 per second while spurred and moving forward and falls
            // otherwise, clamped to 0.4–1. The turn power goes from 1.4 down to 0.7 as it rises,
            // so a slower animal turns more sharply: at 0.4 the power is 1.12, at 1 it is 0.7.
            if (_slow || _y < 0)
            {
                _velocityLerp -= Time.deltaTime;
            }
            else
            {
                _velocityLerp += Time.deltaTime;
            }

            if (_x == 0 && _y == 0)
            {
                _thereIsNoInputFromPlayer = true;
            }
            else
            {
                _thereIsNoInputFromPlayer = false;
            }

            _velocityLerp = Mathf.Clamp(_velocityLerp, 0.4f, 1);
            float rotationPower = Mathf.Lerp(1.4f, 0.7f, _velocityLerp);
            // FixedUpdate reads this direction to apply the forward force.
            _inputDir = _animalTrans.forward * _y;

            // The animator's current Rot value is eased toward _x times turn power, and the same
            // value later sets the yaw rate: 0.7 gives 100 × 0.7 = 70 degrees per second.
            float rotationAnimationParameter = _animalAnimator.GetFloat(_rotFloatAnimator);
            rotationAnimationParameter = Mathf.MoveTowards(rotationAnimationParameter, _x * rotationPower, Time.deltaTime * 4f);

            // This "_velocityLerp" is because the animations need to be based on how strong the "_slow" filter is.
            float speedAnimationParameter = _y * _velocityLerp;

            // For example, full forward input (_y = 1) at the minimum _velocityLerp of 0.4 gives a
            // Speed parameter of 0.4.
            _animalAnimator.SetFloat(_speedFloatAnimator, speedAnimationParameter);
            _animalAnimator.SetFloat(_rotFloatAnimator, rotationAnimationParameter);

            Ray frontRay = new Ray(_front.position, Vector3.down);
            Ray backRay = new Ray(_back.position, Vector3.down);

            Vector3 frontHitPoint = Vector3.zero;
            Vector3 backHitPoint = Vector3.zero;

            // A miss reports _aboveGround as the distance and a point 1.6 below the ray origin,
            // and BasedOnTwoVectors still uses that point.
            float maxRayDistToCheck = 1.6f;

            // While the jump lock runs the raycasts are skipped and both flags cleared. This turns
            // gravity back on and unfreezes Y, so the jump force can lift the animal.
            if (m_fJumpRaycastLockTime <= 0)
            {
                if (Physics.Raycast(frontRay, out RaycastHit frontHit, maxRayDistToCheck, _layerMaskGround))
                {
                    _frontDistance = frontHit.distance;
                    frontHitPoint = frontHit.point;
                    _frontRaycastActive = true;
                    Debug.DrawLine(frontRay.origin, frontHitPoint, Color.green);
                }
                else
                {
                    _frontDistance = _aboveGround;
                    frontHitPoint = frontRay.origin + Vector3.down * maxRayDistToCheck;
                    _frontRaycastActive = false;
                    Debug.DrawLine(frontRay.origin, frontRay.origin + frontRay.direction * maxRayDistToCheck, Color.red);
                }

                if (Physics.Raycast(backRay, out RaycastHit backHit, maxRayDistToCheck, _layerMaskGround))
                {
                    _backDistance = backHit.distance;
                    backHitPoint = backHit.point;
                    _backRaycastActive = true;
                    Debug.DrawLine(backRay.origin, backHitPoint, Color.green);
                }
                else
                {
                    backHitPoint = backRay.origin + Vector3.down * maxRayDistToCheck;
                    Debug.DrawLine(backRay.origin, backRay.origin + backRay.direction * maxRayDistToCheck, Color.red);
                    _backDistance = _aboveGround;
                    _backRaycastActive = false;
                }

                BasedOnTwoVectors(frontHitPoint, backHitPoint);
            }
            else
            {
                m_fJumpRaycastLockTime -= Time.deltaTime;
                _backRaycastActive = _frontRaycastActive = false;
            }

            // With any ground hit, height is set by BasedOnTwoVectors with gravity off and Y
            // frozen. With no hit, the rigidbody falls freely.
            if (_backRaycastActive || _frontRaycastActive)
            {
                _animalRB.useGravity = false;
                _animalRB.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezePositionY;
            }
            else
            {
                _animalRB.useGravity = true;
                _animalRB.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezeRotationX;
            }

            _animalTrans.Rotate(new Vector3(0f, _rotationSpeed * Time.deltaTime * rotationAnimationParameter, 0f), Space.World);
        }
        else
        {
            if (m_fJumpRaycastLockTime <= 0f)
            {
                m_bJump = false;
            }
            else
            {
                m_fJumpRaycastLockTime -= Time.deltaTime;
            }

            if (_slow || _player.Inventory.IsOverBurden())
            {
                _mAnimal.CurrentSpeedIndex = 1;
            }
            else
            {
                _mAnimal.CurrentSpeedIndex = 4;
            }

            if (_x == 0 && _y == 0)
            {
                _mAnimal.StopMoving();
            }
            else
            {
                _mAnimal.MoveWorld(new Vector2(_x, _y));
            }
        }
    }

    /// <summary>
    /// Runs only in rigidbody mode. For example, _y = 1, CustomSpeed 1, no burden, steroid level 0
    /// and _velocityLerp 0.4 give a forward force of 500 × 0.4 = 200.
    /// </summary>
    private void FixedUpdate()
    {
        if (_customAIPath.MovementDrivenByRB)
        {
            Vector3 outForce = _inputDir * 500f * _aiAnimal.CustomSpeed * (_player.Inventory.IsOverBurden() ? 0.5f : 1)
                * (_aiAnimal.GetLevelOfSteroids() + 1f);

            outForce *= _velocityLerp;

            _animalRB.AddForce(outForce);

            // Horizontal braking opposite the current velocity: ×400 with no input so the animal
            // stops quickly, ×100 while steering.
            Vector3 forceDirection = -_animalRB.velocity;
            forceDirection.y = 0;

            if (_thereIsNoInputFromPlayer)
            {
                _animalRB.AddForce(forceDirection * 400f);
            }
            else
            {
                _animalRB.AddForce(forceDirection * _rotationSpeed);
            }

            // Pushes against the part of the velocity along the animal's right axis, so turning
            // does not leave it sliding sideways.
            Vector3 velocityDirection = _animalRB.velocity;
            velocityDirection.y = 0;
            Vector3 rightDirection = _animalTrans.right;
            rightDirection.y = 0;
            float force = Vector3.Dot(velocityDirection.normalized, rightDirection.normalized) * velocityDirection.magnitude;

            _animalRB.AddForce(-rightDirection.normalized * force * _rotationSpeed);

            // The pending jump is used up once here, with the animal's JumpForce scaled by 10000.
            if (m_bJump)
            {
                m_bJump = false;
                _animalRB.AddForce(Vector3.up * _aiAnimal.JumpForce * m_fJumpForce);
            }
        }
    }

    /// <summary>
    /// Tries a spot 1 m to the animal's right and 0.5 m up, then the matching spot on the left,
    /// testing each with a 0.3 m sphere against all layers, ignoring triggers. The animal's own
    /// colliders count as blocking too. If both are blocked the player is just raised 0.5 m.
    /// </summary>
    public void ReturnPlayerToOldParent()
    {
        Vector3 positionOnTheRight = _animalTrans.position + _animalTrans.right + Vector3.up * 0.5f;
        Vector3 positionOnTheLeft = _animalTrans.position - _animalTrans.right + Vector3.up * 0.5f;

        if (Physics.OverlapSphere(positionOnTheRight, 0.3f, -1, QueryTriggerInteraction.Ignore).Length != 0)
        {
            if (Physics.OverlapSphere(positionOnTheLeft, 0.3f, -1, QueryTriggerInteraction.Ignore).Length == 0)
            {
                transform.position = positionOnTheLeft;
            }
            else
            {
                transform.position += Vector3.up * 0.5f;
            }
        }
        else
        {
            transform.position = positionOnTheRight;
        }

        // SetParent keeps the world position by default, so the chosen dismount spot holds after
        // reparenting.
        transform.SetParent(_oldPlayerParent);
    }

    /// <summary>
    /// The player is unparented before the animal is raised 0.1 m, so that nudge does not carry the
    /// player with it.
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();

        FinalIkInteractionSystem.StopAll();

        FullBodyBipedIK fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        fullBodyBipedIK.solver.chain[3].bendConstraint.weight = 0f;
        fullBodyBipedIK.solver.chain[4].bendConstraint.weight = 0f;

        if (_mInput)
        {
            _mInput.GetComponent<AIHorseV2_0>().ShowReins(false);
        }

        _sumbersionChecker.BackToNormalChecking();
        _aiAnimal.enabled       = true;

        // The AI is enabled again before EndRiding, the reverse of the order used in
        // StartActivity.
        _aiAnimal.EndRiding();

        ReturnPlayerToOldParent();
        _animalTrans.position = _animalTrans.position + (Vector3.up * 0.1f);

        _inputBasedMovementController.ForceStopMovement     = false;
        _inputBasedMovementController.ChangeToOnlyRotation(false);
        _rigidbody.isKinematic              = false;
        _collider.isTrigger                 = false;
        _customAIPath.enabled               = true;
        _animalHealth.EnableLegColliders(true);
        _sumbersionChecker.SetCustomTransform(null);

        GetComponent<Footsteps>().enabled = true;

        // In rigidbody mode the raycast parent's rotation is reset and the Y freeze lifted, so the
        // AI takes the animal over without the riding constraints.
        if (_customAIPath.MovementDrivenByRB)
        {
            _parentOfRaycasts.localRotation = Quaternion.identity;

            _animalRB.useGravity = true;
            _animalRB.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezeRotationX;

            _animalRB.isKinematic = true;
            _animalRB.isKinematic = false;
        }
        else
        {
            // MalbersInput was enabled at mount, so it is switched back off here along with the
            // horse's movement.
            _aiAnimal.GetComponent<AIHorseV2_0>().ForceStopMovement();
            _mInput.enabled = false;
        }

        GUIInteractions.Instance.ShowShiftAction(false);
        GUIInteractions.Instance.ShowSpaceAction(false);
        GetComponent<Footsteps>().enabled = true;

        // Puts back the values saved in StartActivity rather than simply unlocking them.
        GUIManager.Instance.GUIBuilding.SetLocked               = m_bBuildingLocked;
        GUIInventory.ms_bLocked                                 = m_bInventoryLocked;
        GUIManager.Instance.Inventory.LockSleepHere             = m_bSleepHereLocked;
        GUIManager.Instance.Inventory.ShowEquippedSlot(m_bShowEquipmentSlot);

        _player.SetRidingFppActivity  = null;
        _player.SetIsPlayerOnAnimal = false;
        FinalIkGrounder.enabled = true;

        // Only this component is removed, at the end of the frame.
        Destroy(this);
    }

    #endregion

    #region Calculation Raycast

    /// <summary>
    /// Tilts the animal along the slope between the front and back ground points and sets its
    /// height to their midpoint plus _aboveGround. A zero vector means no point was given, and then
    /// nothing changes.
    /// </summary>
    private void BasedOnTwoVectors(Vector3 front, Vector3 back)
    {
        if (front == Vector3.zero || back == Vector3.zero)
        {
            return;
        }

        Vector3 point = front - back;
        Debug.DrawLine(back, front + point, Color.yellow);

        Quaternion newQuaternion = Quaternion.FromToRotation(_animalTrans.forward, point.normalized) * _animalTrans.rotation;
        // Roll is zeroed so only pitch and yaw follow the ground.
        newQuaternion.eulerAngles = new Vector3(newQuaternion.eulerAngles.x, newQuaternion.eulerAngles.y, 0);
        // The turn is limited to 55 degrees per second of smoothed frame time.
        _animalTrans.rotation = Quaternion.RotateTowards(_animalTrans.rotation, newQuaternion, Time.smoothDeltaTime * _heightRotationSpeed);

        float newY = Vector3.Lerp(back, front, 0.5f).y;
        Vector3 newPos = _animalTrans.position;
        newPos.y = newY + _aboveGround;
        // With a fixed step of 0.02 s the animal covers 0.02 × 7 = 0.14 of the remaining height
        // gap on each call.
        _animalTrans.position = Vector3.Lerp(_animalTrans.position, newPos, Time.fixedDeltaTime * 7f);
    }

    #endregion

    #region Float Properties

    public Rigidbody GetAnimalRB { get { return _animalRB; } }

    #endregion

    #region Travel

    /// <summary>
    /// Fast travel is allowed while riding, through the default path, since IsCustomFastTravel
    /// returns false.
    /// </summary>
    public override bool CanFastTravelNow()
    {
        return true;
    }

    #endregion

    public override bool IsCustomFastTravel()
    {
        return false;
    }

    #region Declaration

    #region Float

    private FPPRideActivityPreset _activityPreset;

    /// <summary>
    /// Multiplies the animal's JumpForce for the single upward force in FixedUpdate.
    /// </summary>
    private const float m_fJumpForce = 10000f;

    private Footsteps _footsteps;
    private Rigidbody _rigidbody;
    private Collider _collider;
    private InputBasedMovementController _inputBasedMovementController;
    private CameraController _camera;
    private Vector3 _inputDir;
    private Transform _oldPlayerParent;

    private Interaction _cancelInteraction;

    private Player _player;
    private float _x;
    private float _y;

    private bool m_bJump;
    /// <summary>
    /// Counts down from _jumpRaycastLockTimer after a jump. While positive it blocks new jumps and,
    /// in rigidbody mode, the ground raycasts.
    /// </summary>
    private float m_fJumpRaycastLockTime;
    private const float _jumpRaycastLockTimer = 1f;

    /// <summary>
    /// True means the animal is unspurred: lower speed index in MAnimal mode, falling _velocityLerp
    /// in rigidbody mode.
    /// </summary>
    private bool _slow = true;

    /// <summary>
    /// Animal is rotated around X.
    /// </summary>
    private const float _heightRotationSpeed = 55f;

    private AIAnimal2_0 _aiAnimal;
    private AIHealth _aiHealth;
    private Animator _animalAnimator;
    private CustomAIPath _customAIPath;
    private AnimalHealth _animalHealth;

    private GameObject _animalGO;
    private Transform _animalTrans;
    private Rigidbody _animalRB;
    private Transform _front;
    private Transform _back;
    private Transform _parentOfRaycasts;

    private Mountable _mountable;

    /// <summary>
    /// Cached parameter hashes so SetFloat and GetFloat do not look up the strings every frame.
    /// </summary>
    private int _speedFloatAnimator = Animator.StringToHash("Speed");
    private int _rotFloatAnimator = Animator.StringToHash("Rot");

    private SubmersionChecker _sumbersionChecker;

    private MAnimal _mAnimal;
    private MalbersAnimations.MalbersInput _mInput;

    /// <summary>
    /// The animal's riding height above the ground, added to the raycast midpoint and reported as
    /// the distance when a ray misses.
    /// </summary>
    private float _aboveGround;
    private float _frontDistance;
    private float _backDistance;
    private int _layerMaskGround;

    /// <summary>
    /// Animal is rotated around Y.
    /// </summary>
    private const float _rotationSpeed = 100;

    /// <summary>
    /// This param is to make the animation of movement of the animal more smooth.
    /// </summary>
    private float _velocityLerp = 0f;

    /// <summary>
    /// When the player hit the stick, animal run for 50 seconds.
    /// </summary>
    private const float _timerToSlowDown = 50f;
    private float _timeLeftSlowDown = 0f;

    /// <summary>
    /// When the player can hit the stick(animal made sound of kick).
    /// </summary>
    private float _timeLeftKick = 0f;
    private const float _timerKick = 4f;

    /// <summary>
    /// Set in Update and read in FixedUpdate to pick the stronger braking.
    /// </summary>
    private bool _thereIsNoInputFromPlayer = false;
    private bool _frontRaycastActive = false;
    private bool _backRaycastActive = false;

    /// <summary>
    /// For save lock old.
    /// </summary>
    private bool m_bBuildingLocked = false;
    /// <summary>
    /// Along with the field above, these hold the GUI state saved at mount and restored at
    /// dismount.
    /// </summary>
    private bool m_bInventoryLocked = false;
    private bool m_bSleepHereLocked = false;
    private bool m_bShowEquipmentSlot = true;

    #endregion

    #region BOOLEN

    /// <summary>
    /// Cached at mount and used each frame to choose between gamepad and keyboard axes.
    /// </summary>
    private ControllerSupport m_CS;

    #endregion

    #endregion
}
