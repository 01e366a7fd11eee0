/*
 * Puts the player in a tractor's driver seat. StartActivity takes the Tractor from the interaction
 * target, activates it with the player's transform, shows the tractor GUI, holsters the equipped
 * item, raises quest events, links any attached farming machine to its GUI, and sets the animator
 * and IK state. Update then passes steering, throttle and button actions to the tractor, re-offers
 * the GetOff interaction and refreshes the speed, fuel, gear and damage display. OnGetOff brakes
 * and releases the tractor before EndActivity reverses the setup and removes the component.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class TractorDrivingActivity : Activity
{
    private TractorDrivingActivityPreset _activityPreset;

    private Player m_Player;

    private Tractor m_Tractor;
    private GUITractor m_TractorUI;
    /// <summary>
    /// Cached animator parameter hash, used each frame in UpdateInput.
    /// </summary>
    private int m_apTurning = Animator.StringToHash("VehicleTurning");

    // Inputs
    private SettingsControls m_Controls;

    // Colliders to be ignored
    private Collider[] _tractorColls;

    // Controllers
    ControllerSupport m_CS;

    private FixedJoint m_FixedJoint;


    private void Update()
    {
        UpdateInput();
        UpdateInteractions();
        RefreshUI();

        // For escaping while in water, like when crossing bridge on a wrong tractor dir
        if (m_Tractor.GetSubmersion() >= 0.3f)
        {
            // This check runs after input for the frame, so getting off overrides any throttle
            // just applied with a full brake.
            OnGetOff();
        }
    }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        // A preset of a different ActivityPreset subclass would make this cast throw, while a
        // missing preset leaves the field null.
        _activityPreset = ActivityPreset == null ? null : (TractorDrivingActivityPreset)ActivityPreset;

        m_Player = Player.Instance;
        m_CS = ControllerSupport.Instance;

        m_Tractor = interaction.InteractionTarget.GetComponent<Tractor>();
        _tractorColls = m_Tractor.GetComponentsInChildren<Collider>();
        m_Tractor.SetActive(true, transform);

        m_TractorUI = GUITractor.Instance;
        m_TractorUI.Show(true);
        RefreshUI();

        m_Player.Inventory.HolsterEquippedItem();

        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);

        if (m_Tractor.IsOldTractorQuest)
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.TractorDriven);
        }
        else
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.NewTractorDriven);

            // The achievement is unlocked only when it is not already recorded locally.
            if (!AchievementsManager.Instance.CheckAchievementLocal(AchievementNames.ThatsPowerSon))
            {
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.ThatsPowerSon);
            }
        }

        // External devices
        var connectee = m_Tractor.Connectee;
        // The farming GUI is linked only when the connected device's main object implements
        // IFarmingMachine. EndActivity clears that link.
        if (connectee != null)
        {
            var main = connectee.GetMain();
            IFarmingMachine farmingMachine = main.GetComponent<IFarmingMachine>();

            if (farmingMachine != null)
            {
                GUIFarmingMachine.Instance.Link(farmingMachine);
            }
        }

        m_Controls = SettingsControls.Instance;
        GetComponent<Footsteps>().enabled = false;

        // Without this, the player's collider would collide with the tractor it sits in.
        // EndActivity restores collision for each of these colliders that still exists.
        foreach(var col in _tractorColls)
        {
            Physics.IgnoreCollision(col, Collider, true);
        }

        RefreshViewOnStart();
        Animator.SetInteger("VehicleControl", m_Tractor.DriverAnimControlValue);

        FinalIkGrounder.enabled = false;

        FullBodyBipedIK bipedIK = GetComponent<FullBodyBipedIK>();
        // Chains 1 and 2 get full bend-constraint weight, while chains 3 and 4 get a quarter.
        bipedIK.solver.chain[1].bendConstraint.weight = 1f;
        bipedIK.solver.chain[2].bendConstraint.weight = 1f;
        bipedIK.solver.chain[3].bendConstraint.weight = 0.25f;
        bipedIK.solver.chain[4].bendConstraint.weight = 0.25f;
    }
    
    public override void EndActivity()
    {
        // The base teardown runs first, then the tractor, camera, GUI, collision and animation
        // state are restored one after another.
        base.EndActivity();

        m_Tractor.SetActive(false, null);

        CameraController.Instance.OverrideProfile(null);

        PuppetMaster.SwitchToDisabledMode();
        FinalIkInteractionSystem.ResumeAll();

        GUIInteractions.Instance.ClearInteractions("RidingTractor 1");

        // Unity's null check skips GUI singletons that have already been destroyed.
        if (GUITractor.Instance)
        {
            GUITractor.Instance.Show(false);
        }

        if (GUIManager.Instance.Inventory)
        {
            GUIManager.Instance.Inventory.LockSleepHere = false;
            GUIManager.Instance.Inventory.ShowEquippedSlot(true);
        }

        for (int i = 0; i < _tractorColls.Length; i++)
        {
            if (_tractorColls[i])
            {
                Physics.IgnoreCollision(_tractorColls[i], Collider, false);
            }
        }

        if (GUIFarmingMachine.Instance)
        {
            GUIFarmingMachine.Instance.Clear();
        }

        GetComponent<Footsteps>().enabled = true;
        Animator.SetInteger("VehicleControl", 0);

        FinalIkGrounder.enabled = true;

        Destroy(this);
    }

    private void UpdateInput()
    {
        // Driving
        if (m_CS.IsActive())
        {
            // On a gamepad, the triggers feed one combined throttle/brake axis. On a keyboard, the
            // vertical axis does.
            m_Tractor.SetSteering(m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H));
            m_Tractor.SetThrottleBrake(m_CS.GetAxis(ControllerSupport.Axis.Gamepad_Triggers));
        }
        else
        {
            m_Tractor.SetSteering(m_Controls.GetHorizontalAxis());
            m_Tractor.SetThrottleBrake(m_Controls.GetVerticalAxis());
        }

        // Button actions are always read from SettingsControls, whichever device drives the axes.
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.GearUp))
        {
            m_Tractor.OnGearUp();
        }
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.GearDown))
        {
            m_Tractor.OnGearDown();
        }
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.TractorCommand1))
        {
            m_Tractor.OnExternalCommand(0);
        }
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.TractorCommand2))
        {
            m_Tractor.OnExternalCommand(1);
        }
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.Turbo))
        {
            m_Tractor.OnTurbo();
        }
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.ToggleLights))
        {
            m_Tractor.ToggleLights();
        }
        if (m_Controls.IsInputActionDown(SettingsControls.InputAction.ChangeView))
        {
            ChangeView();
        }
        
        // Prevent from escaping from the level while moving
        if (m_Player.IsAtBorder())
        {  
            if (m_Tractor.GetGear() != 0)
            {
                // If driving the player has a diffrent drive direction
                if (Vector3.Dot(m_Tractor.transform.forward, m_Player.GetBorderDir()) < 0)
                {
                    // A full brake overrides this frame's throttle. For example, forward (1,0,0)
                    // against border direction (-1,0,0) gives a dot of -1, which brakes.
                    m_Tractor.SetThrottleBrake(-1);   
                }
            }
            else
            {
                // If neutral just assume the player wants move the direction he is facing
                if (Vector3.Dot(m_Tractor.GetRB.velocity.normalized, m_Player.GetBorderDir()) < 0)
                {
                    // In neutral the velocity direction is tested instead. A stationary tractor's
                    // velocity normalizes to zero, giving a dot of 0, so no brake is applied.
                    m_Tractor.SetThrottleBrake(-1);
                }
            }
        }

        Animator.SetBool(m_apTurning, m_Tractor.IsTurningNow());
    }

    private void UpdateInteractions()
    {
        // The single GetOff choice is re-published every frame while driving.
        GUIInteractions.Instance.SetInteraction(new Interaction("GetOff", null, gameObject, OnGetOff));

    }

    private void RefreshUI()
    {
        // All five tractor readouts are pushed to the GUI every frame.
        m_TractorUI.SetSpeedValue(m_Tractor.GetVelocityValKMH());
        m_TractorUI.SetFuelValue(m_Tractor.GetFuel());
        m_TractorUI.SetGearValue(m_Tractor.GetGear());
        m_TractorUI.ShowDamagedHint(m_Tractor.IsDamaged());
        m_TractorUI.SetExternalCommands(m_Tractor.GetExternalCommands());
    }

    private void OnGetOff()
    {
        // Ensure stop when getting off
        m_Tractor.SetThrottleBrake(-1f);

        // The brake is set before the tractor is deactivated so that it comes to a stop.
        m_Tractor.SetActive(false, null);
        m_Tractor.OnPlayerGettingOff();
        EndActivity();
    }

    public Tractor Tractor => m_Tractor;

    public override bool CanFastTravelNow()
    {
        return true;
    }
    /// <summary>
    /// Returning false leaves fast travel to the default handling rather than a custom move.
    /// </summary>
    public override bool IsCustomFastTravel()
    {
        return false;
    }
}
