/*
 * Lets the player ride a motorcycle. StartActivity links the player to the bike, shows the gauge
 * UI, ignores collisions between the player and bike colliders, puts both IK hands on the bike,
 * and subscribes to its fall event. Each frame, Update turns input into bike controls, offers or
 * clears the get-off interaction, and refreshes the gauges. Riding ends through OnGetOff, through
 * deep submersion, or through OnFall, which runs the EjectPlayer coroutine and ends once the
 * ragdoll has recovered. EndActivity undoes the setup, re-enables every ignored collision pair and
 * destroys the component.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MotorcycleDrivingActivity : Activity
{
    /// <summary>
    /// Hashed trigger fired in EjectPlayer to start the falling animation.
    /// </summary>
    int _resetTriggerAnimator = Animator.StringToHash("Reset");

    private MotorcycleDrivingActivityPreset _activityPreset = null;

    private Player m_Player = null;
    private Motorcycle m_Motor = null;

    private GUITractor m_TractorUI = null;

    private SettingsControls m_Controls = null;
    /// <summary>
    /// Cached at start so EndActivity can re-enable collisions with the same set. Entries may have
    /// been destroyed by then, so they are null-checked.
    /// </summary>
    private Collider[] m_MotorCols = null;

    private ControllerSupport m_CS = null;

    /// <summary>
    /// The bike's velocity at the moment it falls over. EjectPlayer scales it into the ejection
    /// force.
    /// </summary>
    Vector3 m_vMotorcycleVel = Vector3.zero;

    // Update is called once per frame
    void Update()
    {
        UpdateInput();

        UpdateInteractions();

        RefreshUI();

        // At 0.3 submersion or more, OnGetOff is attempted. It still only dismounts when
        // CanGetOffNow allows it.
        if (m_Motor.GetSubmersion() >= 0.3f)
        {
            OnGetOff();
        }
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // The explicit cast requires a set preset to be a MotorcycleDrivingActivityPreset. A null
        // preset stays null.
        _activityPreset = (ActivityPreset == null) ? null : (MotorcycleDrivingActivityPreset)ActivityPreset;

        // Inputs
        m_Player = Player.Instance;
        m_CS = ControllerSupport.Instance;

        // Find components
        m_Motor = interaction.InteractionTarget.GetComponent<Motorcycle>();
        m_MotorCols = m_Motor.GetComponentsInChildren<Collider>();

        m_Motor.SetActive(true);

        m_TractorUI = GUITractor.Instance;
        m_TractorUI.Show(true);
        RefreshUI();

        m_Player.Inventory.HolsterEquippedItem();
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);

        QuestManager.Instance.OnQuestEvent(Quest.Event.MotorcycleDriven);

        // Disable footsteps
        GetComponent<Footsteps>().enabled = false;

        // Only the player's main collider is excluded here. Ragdoll muscle colliders are excluded
        // later, in EjectPlayer.
        foreach (Collider col in m_MotorCols)
        {
            Physics.IgnoreCollision(col, Collider);
        }

        m_Controls = SettingsControls.Instance;

        // Paired with the unsubscribes in OnGetOff, OnFall and EndActivity. Removing an absent
        // handler from a C# event is a no-op, so repeating the unsubscribe is harmless.
        m_Motor.OnFallOver += OnFall;

        RefreshViewOnStart();

        Animator.SetInteger("VehicleControl", 6);
        FinalIkGrounder.enabled = false;

        // Sets the bend constraint to full weight on chains 1 to 4 of the biped IK, and then pins
        // both hands to the bike's interaction object.
        RootMotion.FinalIK.FullBodyBipedIK ik = GetComponent<RootMotion.FinalIK.FullBodyBipedIK>();
        ik.solver.chain[1].bendConstraint.weight = 1;
        ik.solver.chain[2].bendConstraint.weight = 1;
        ik.solver.chain[3].bendConstraint.weight = 1;
        ik.solver.chain[4].bendConstraint.weight = 1;

        RootMotion.FinalIK.InteractionObject motorIO = m_Motor.GetComponent<RootMotion.FinalIK.InteractionObject>();
        FinalIkInteractionSystem.StartInteraction(RootMotion.FinalIK.FullBodyBipedEffector.LeftHand, motorIO, true);
        FinalIkInteractionSystem.StartInteraction(RootMotion.FinalIK.FullBodyBipedEffector.RightHand, motorIO, true);
    }

    public override void EndActivity()
    {
        base.EndActivity();

        m_Motor.SetActive(false);

        CameraController.Instance.OverrideProfile(null);
        PuppetMaster.SwitchToDisabledMode();
        FinalIkInteractionSystem.StopAll();
        GUIInteractions.Instance.ClearInteractions("RidingMotor 1");
        GUITractor.Instance.Show(false);

        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        m_Motor.OnFallOver -= OnFall;

        // Enable footsteps
        GetComponent<Footsteps>().enabled = true;

        // Reverses the muscle-collider ignores that EjectPlayer set up. Colliders whose objects
        // have been destroyed test false and are skipped.
        foreach (var muscle in PuppetMaster.muscles)
        {
            foreach (Collider col in muscle.colliders)
            {
                foreach (Collider motorCol in m_MotorCols)
                {
                    if (motorCol)
                    {
                        Physics.IgnoreCollision(motorCol, col, false);
                    }
                }
            }
        }

        // Reverses the player-collider ignore set up in StartActivity.
        for (int i = 0; i < m_MotorCols.Length; ++i)
        {
            if (m_MotorCols[i])
            {
                Physics.IgnoreCollision(m_MotorCols[i], Collider, false);
            }
        }

        InputBasedMovementController.enabled = true;
        Rigidbody.isKinematic = false;


        Animator.SetInteger("VehicleControl", 0);
        FinalIkGrounder.enabled = true;

        Destroy(this);
    }

    // Private
    void UpdateInput()
    {
        // With a gamepad, the single combined trigger axis is split into two values. For example,
        // -0.4 gives throttle Clamp01(-0.4) = 0 and brake Clamp01(0.4) = 0.4. The keyboard
        // vertical axis is split the same way below.
        if (m_CS.IsActive())
        {
            float left = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_Triggers);
            float right = -left;

            m_Motor.SetControls(m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H), Mathf.Clamp01(left), Mathf.Clamp01(right));
        }
        else
        {
            float throttle = m_Controls.GetVerticalAxis();
            float braking = -throttle;

            m_Motor.SetControls(m_Controls.GetHorizontalAxis(), Mathf.Clamp01(throttle), Mathf.Clamp01(braking));
        }

        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.GearUp))
        {
            m_Motor.OnGearUp();
        }

        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.GearDown))
        {
            m_Motor.OnGearDown();
        }

        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.Turbo))
        {
            m_Motor.OnTurbo();
        }

        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.ToggleLights))
        {
            m_Motor.ToggleLights();
        }

        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.ChangeView))
        {
            ChangeView();
        }

        // At the map border, throttle is dropped and the brake set to full whenever the bike
        // points away from the border direction (dot < 0). This runs after the normal SetControls,
        // so it is the last control update of the frame.
        if (Player.Instance.IsAtBorder())
        {
            if (m_Motor.GetGear() != 0)
            {
                if (Vector3.Dot(m_Motor.transform.forward, Player.Instance.GetBorderDir()) < 0)
                {
                    m_Motor.SetControls(m_Controls.GetHorizontalAxis(), 0f, 1f);
                }
            }
            else
            {
                // In neutral (gear 0), the facing direction cannot be used, so the direction of
                // actual travel is compared instead.
                if (Vector3.Dot(m_Motor.GetRB.velocity.normalized, m_Player.GetBorderDir()) < 0)
                {
                    m_Motor.SetControls(m_Controls.GetHorizontalAxis(), 0f, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame, registering a new GetOff interaction while dismounting is allowed and
    /// clearing it otherwise.
    /// </summary>
    void UpdateInteractions()
    {
        if (m_Motor.CanGetOffNow())
        {
            GUIInteractions.Instance.SetInteraction(new Interaction("GetOff", null, this.gameObject, OnGetOff));
        }
        else
        {
            GUIInteractions.Instance.ClearInteractions("CantGetOffMotorcycle");
        }
    }

     /// <summary>
     /// The damage hint is always hidden and no external commands are listed for the motorcycle.
     /// </summary>
     void RefreshUI()
    {
        m_TractorUI.SetSpeedValue(m_Motor.GetVelocityValKMH());
        m_TractorUI.SetFuelValue(m_Motor.GetFuel());
        m_TractorUI.SetGearValue(m_Motor.GetGear());
        m_TractorUI.ShowDamagedHint(false);

        m_TractorUI.SetExternalCommands(null);
    }

    /// <returns>the Motorcycle component of the current activity</returns>
    public Motorcycle Motor
    {
        get { return m_Motor; }
    }

    /// <summary>
    /// A dismount attempt that CanGetOffNow rejects does nothing. Otherwise the bike is left at
    /// zero throttle with full brake and deactivated before the activity ends.
    /// </summary>
    void OnGetOff()
    {
        if (m_Motor.CanGetOffNow() == false)
        {
            return;
        }

        m_Motor.OnFallOver -= OnFall;

        m_Motor.SetControls(0f, 0f, 1f);

        m_Motor.SetActive(false);

        m_Motor.OnPlayerGettingOff();
        EndActivity();
    }

    /// <summary>
    /// Handles only the first fall, because it unsubscribes itself. It stores the bike's velocity,
    /// frees the player's Rigidbody and switches the camera to the preset's fall profile before
    /// starting the ejection.
    /// </summary>
    void OnFall()
    {
        // Allow player to get hit by motor
        m_vMotorcycleVel = m_Motor.GetComponent<Rigidbody>().velocity;

        Rigidbody.isKinematic = false;
        CameraController.Instance.OverrideProfile(_activityPreset.FallCameraProfile);

        m_Motor.OnFallOver -= OnFall;
        GUIInteractions.Instance.ClearInteractions("RidingBike 3");

        StartCoroutine(EjectPlayer());
    }

    IEnumerator EjectPlayer()
    {
        // The hands are released from the handlebars before the puppet becomes physical, so it can
        // fly free.
        FinalIkInteractionSystem.StopAll();

        PuppetMaster.SwitchToActiveMode();
        PuppetBehaviour.SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);

        // Initial falling
        Animator.SetTrigger(_resetTriggerAnimator);

        // Wait for all physics to happen
        yield return new WaitForFixedUpdate();

        // The magnitude is kept while the direction tilts upward. For a velocity of (10, 0, 0) and
        // a multiplier of 1: magnitude 10, direction (1, 0.3, 0) normalised to about (0.958,
        // 0.287, 0), force about (9.58, 2.87, 0).
        Vector3 forceToApply = _activityPreset.EjectForceMul * m_vMotorcycleVel;
        float initialMag = forceToApply.magnitude;

        // parabolic motion
        forceToApply = forceToApply.normalized + Vector3.up * 0.3f;
        forceToApply = forceToApply.normalized * initialMag;

        // Eject player
        foreach (var muscle in PuppetMaster.muscles)
        {
            // Each muscle stops colliding with the bike so the bike does not catch the ragdoll.
            // EndActivity restores these pairs.
            foreach (Collider col in muscle.colliders)
            {
                foreach (Collider motorCol in m_MotorCols)
                {
                    if (motorCol)
                    {
                        Physics.IgnoreCollision(motorCol, col);
                    }
                }
            }

            // ForceMode.Force is applied in a single call, so it acts for one physics step.
            muscle.rigidbody.AddForce(forceToApply, ForceMode.Force);
        }

        // Waits through the unpinned fall and the get-up, then 1.5 more seconds, before ending the
        // activity.
        while (PuppetBehaviour.state == RootMotion.Dynamics.BehaviourPuppet.State.Unpinned || PuppetBehaviour.state == RootMotion.Dynamics.BehaviourPuppet.State.GetUp)
        {
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForSeconds(1.5f);
        EndActivity();
    }

    public override bool CanFastTravelNow()
    {
        return true;
    }

    public override bool IsCustomFastTravel()
    {
        return true;
    }

    /// <summary>
    /// Moves the bike to the target and faces it along the target's forward. It charges the map's
    /// fast-travel fuel cost and brings the bike to a stop.
    /// </summary>
    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        Vector3 relativePos = Vector3.zero;

        // Only the distance to the connected object is kept. For example, an object 3 units away
        // in any direction is placed 3 units directly behind the bike's new position, facing the
        // same way.
        if (m_Motor.Connected != null)
        {
            relativePos = m_Motor.Connected.transform.position - m_Motor.transform.position;
        }

        m_Motor.transform.position = tTarget.position;
        m_Motor.transform.forward = tTarget.forward;

        if (m_Motor.Connected != null)
        {
            m_Motor.Connected.transform.position = m_Motor.transform.position - m_Motor.transform.forward * relativePos.magnitude;
            m_Motor.Connected.transform.forward = m_Motor.transform.forward;
        }

        m_Motor.UseFuel(GUIManager.Instance.Map.FastTravelFuelUsage);
        m_Motor.ForcedStop();
    }
}
