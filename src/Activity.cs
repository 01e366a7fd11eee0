using RootMotion.Dynamics;
using RootMotion.FinalIK;
using System;
using UnityEngine;



/// <summary>
/// Base for player activities, attached to the player object. Awake caches the player's components,
/// so every required component must already be on the same GameObject.
/// </summary>
public abstract class Activity : MonoBehaviour
{
    private BehaviourPuppet _puppetBehaviour;
    private PuppetMaster _puppetMaster;

    /// <summary>
    /// Player's PuppetMaster, cached on first use.
    /// </summary>
    public PuppetMaster PuppetMaster
    {
        get
        {
            // The player is resolved lazily, so these properties can be used before or without a
            // scene-time reference. They still need Player.Instance to exist on first access.
            if (_puppetMaster == null)
                _puppetMaster = Player.Instance.PuppetMaster;
            return _puppetMaster;
        }
    }

    /// <summary>
    /// Player's BehaviourPuppet, cached on first use.
    /// </summary>
    public BehaviourPuppet PuppetBehaviour
    {
        get
        {
            if (_puppetBehaviour == null)
                _puppetBehaviour = Player.Instance.PuppetBehaviour;
            return _puppetBehaviour;
        }
    }

    /// <summary>
    /// Target game Object of active activity.
    /// </summary>
    public GameObject ActivityTarget { get; protected set; }

    /// <summary>
    /// A reference to Players SpeakAbility component.
    /// </summary>
    protected SpeakAbility SpeakAbility { get; private set; }

    protected GUIManager _guiManager;

    /// <summary>
    /// Player's AudioSource component.
    /// </summary>
    protected AudioSource AudioSource { get; private set; }

    /// <summary>
    /// Player's Rigidbody component.
    /// </summary>
    protected Rigidbody Rigidbody { get; private set; }

    /// <summary>
    /// Player's Collider component.
    /// </summary>
    protected Collider Collider { get; private set; }

    /// <summary>
    /// Player's Physiology component.
    /// </summary>
    protected Physiology Physiology { get; private set; }

    /// <summary>
    /// Player's Inventory component.
    /// </summary>
    protected Inventory Inventory { get; private set; }

    /// <summary>
    /// Player's InputBasedMovementController component.
    /// </summary>
    protected InputBasedMovementController InputBasedMovementController { get; private set; }

    /// <summary>
    /// Player's FinalIK InteractionSystem component.
    /// </summary>
    public InteractionSystem FinalIkInteractionSystem { get; set; }

    /// <summary>
    /// Player's FinalIK Grounder component.
    /// </summary>
    public Grounder FinalIkGrounder { get; set; }

    /// <summary>
    /// Player's Health component.
    /// </summary>
    public Health Health { get; private set; }

    /// <summary>
    /// Player's Unity Animator component.
    /// </summary>
    protected Animator Animator { get; private set; }

    /// <summary>
    /// Currently active activity preset.
    /// </summary>
    protected ActivityPreset ActivityPreset { get; set; }

    protected bool m_bBlocksControllerDPad = false;

    protected virtual void Awake()
    {
        //Cache player's Components
        SpeakAbility = GetComponent<SpeakAbility>();
        AudioSource = GetComponent<AudioSource>();
        Rigidbody = GetComponent<Rigidbody>();
        Collider = GetComponent<Collider>();
        Physiology = GetComponent<Physiology>();
        Inventory = GetComponent<Inventory>();
        InputBasedMovementController = GetComponent<InputBasedMovementController>();
        FinalIkInteractionSystem = GetComponent<InteractionSystem>();
        FinalIkGrounder = GetComponent<Grounder>();
        Health = GetComponent<Health>();
        Animator = GetComponent<Animator>();

        // Assumes an Animator is present, otherwise Awake throws here.
        Animator.logWarnings = false;       

        // Captured once, so GUIManager must have set its Instance before any activity wakes.
        _guiManager = GUIManager.Instance;
    }

    /// <summary>
    /// Called when this activity is started.
    /// </summary>
    public virtual void StartActivity(Interaction interaction)
    {
        ActivityTarget = interaction.InteractionTarget;

        // Activities with no preset get a null ActivityPreset, and the camera helpers below must
        // guard against that.
        if (Player.Instance.ActivityPresetsByActivityType.ContainsKey(interaction.ActivityType))
        {
            ActivityPreset = Player.Instance.ActivityPresetsByActivityType[interaction.ActivityType];
            // Only an activity whose preset has a custom profile changes the camera. EndActivity
            // relies on the same check to decide whether to restore the default.
            if (ActivityPreset.CustomCameraProfile)
                CameraController.Instance.OverrideProfile(ActivityPreset.CustomCameraProfile);
        } 
        else
        {
            ActivityPreset = null;
        }
    }

    /// <summary>
    /// Called when this activity is forced by the code.
    /// </summary>
    public virtual void ForceActivity(Interaction interaction)
    {
        StartActivity(interaction);
    }

    public static void ForceActivityFromOtherObject(Interaction interaction)
    {
        Type type = interaction.ActivityType;
        // A new component is added on every call. The interaction's type must derive from
        // Activity, otherwise the cast yields null and StartActivity throws.
        Activity activity = Player.Instance.gameObject.AddComponent(type) as Activity;
        activity.StartActivity(interaction);
    }

    /// <summary>
    /// Called when this activity ends.
    /// </summary>
    public virtual void EndActivity()
    {
        //Get gun holding component
        GunHoldingBehaviour gunHold = Player.Instance.GetComponent<GunHoldingBehaviour>();

        //If player holds a gun -> use gun camera
        if (gunHold)
        {
            // A held gun takes priority, so the gun camera replaces the custom profile instead of
            // the default camera.
            gunHold.RefreshGunCamera(); 
        }
        else
        {
            //if a custom camera profile was used, reset to default
            if (ActivityPreset)
                if (ActivityPreset.CustomCameraProfile)
                    CameraController.Instance.ResetToDefault();
        }
    }

    /// <summary>
    /// Method that checks for additional cancelling
    /// </summary>
    /// <returns></returns>
    protected virtual bool CheckForAdditionalCancel()
    {
        // Opening the inventory, map, journal or build screen, or pressing Escape, cancels the
        // activity. An override can add conditions but should keep these.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
            return true;

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Map))
            return true;

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Journal))
            return true;

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Build))
            return true;

        if (Input.GetKeyDown(KeyCode.Escape))
            return true;

        return false;
    }

    /// <summary>
    /// Pass true while the activity runs and false when it ends. Every listed system is toggled
    /// together, so an unpaired call leaves the interface locked.
    /// </summary>
    protected void LockAllOtherGUI(bool b)
    {
        //Lock Map
        _guiManager.Map.SetLocked(b);
        //Lock EQ
        GUIInventory.ms_bLocked = b;
        //Lock Construction GUI
        _guiManager.GUIBuilding.SetLocked = b;
        //Lock Quests
        if (Version.Instance.GetVersionData.LockQuests)
            QuestManager.Instance.SetLocked(true);
        else
            QuestManager.Instance.SetLocked(b);

        //Lock Sneaking
        InputBasedMovementController.SetSneakingBlocked = b;

        //Player Vision, like Raven from Dishonored.
        PlayerVision.Instance.SetDisabled = b;
    }

    public bool LocksControllerDPad()
    {
        return m_bBlocksControllerDPad;
    }

    public void SetControllerDPadLock(bool b)
    {
        m_bBlocksControllerDPad = b;
    }

    /// <summary>
    /// Can player travel to wayPoint from target?
    /// </summary>
    public virtual bool CanFastTravelNow()
    {
        return false;
    }

    public virtual bool IsCustomFastTravel()
    {
        return false;
    }

    public virtual void OnFastTravelTo(Transform tTarget)
    {

    }

    /// <summary>
    /// Function, that triggers after player equipped item
    /// If you want to treat this activity modify weapons,
    /// etc
    /// </summary>
    public virtual void OnItemEquipped()
    {

    }

    public virtual void OnOtherActivityForced()
    {

    }

    /// <summary>
    /// Change view from fps to tpp and vice versa
    /// </summary>
    protected virtual void ChangeView()
    {
        //fps
        if (CameraController.Instance.CurrentCameraProfile != ActivityPreset.CustomCameraProfile)
        {
            // For example, if the current profile is the TPP profile, the camera switches to the
            // custom profile and mode FirstPerson is saved.
            CameraController.Instance.OverrideProfile(ActivityPreset.CustomCameraProfile);
            CameraController.Instance.SaveCameraMode(CameraController.CameraMode.FirstPerson);
        }
        else
        {
            //tpp
            CameraController.Instance.OverrideProfile(ActivityPreset.TPPCameraProfile);
            CameraController.Instance.SaveCameraMode(CameraController.CameraMode.TPP);
        }
    }

    protected virtual void RefreshViewOnStart()
    {
        //tpp, refesh view
        if (CameraController.Instance.GetCameraMode() == CameraController.CameraMode.TPP)
            ChangeView();
    }

    public void ForceView(int iMode)
    {
        // Does nothing for activities without a preset or without a third-person profile, so those
        // keep whatever camera they have.
        if (ActivityPreset == null || ActivityPreset.TPPCameraProfile == null)
            return;

        // Any value other than FirstPerson is treated as third person.
        if (iMode == CameraController.CameraMode.FirstPerson) //fps
        {
            CameraController.Instance.OverrideProfile(ActivityPreset.CustomCameraProfile);
            CameraController.Instance.SaveCameraMode(CameraController.CameraMode.FirstPerson);
        } else //tpp
        {
            CameraController.Instance.OverrideProfile(ActivityPreset.TPPCameraProfile);
            CameraController.Instance.SaveCameraMode(CameraController.CameraMode.TPP);
        }
    }
}
