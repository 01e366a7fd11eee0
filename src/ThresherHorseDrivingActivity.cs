/*
 * Drives a horse-drawn thresher. The player's own movement controller is disabled, the player is
 * physically pulled toward the thresher's user transform, and axis input becomes move commands for
 * the horse's MAnimal. StartActivity must run first, because SetUp caches the camera, rigidbody,
 * animator, animal and health components that the update loops read. Update refreshes the End
 * interaction and repeats a starving warning, LateUpdate filters input, and FixedUpdate applies
 * following forces and the speed animation. EndActivity restores controller, camera, drag and GUI,
 * and is reached through End, a lost animal, leaving range, or disabling.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThresherHorseDrivingActivity : Activity
{
    private GameObject m_HorseContainer;

    [SerializeField]
    private RuntimeAnimatorController _aIAnimatorController;

    [SerializeField]
    private RuntimeAnimatorController _inputBaseAnimatorController;


    /// <summary>
    /// Pull force per unit of horizontal distance from the seat; a 0.5 gap gives a force of 2000.
    /// </summary>
    private float m_fDistForceMul = 4000f;
    /// <summary>
    /// Position at the previous physics step, used to measure the player's speed.
    /// </summary>
    private Vector3 m_vPreviousPlayerPos = Vector3.zero;

    Camera _mainCamera;
    Animator _playerAnimator;
    MalbersAnimations.Controller.MAnimal m_MAnimal;
    Thresher m_Thresher;
    AnimalHealth m_AnimalHealth;
    CameraProfile _cameraProfile;
    Rigidbody _playerRigidBody;
    /// <summary>
    /// Filtered horizontal input in the range -1 to 1, used to turn the player's facing by up to
    /// 50°.
    /// </summary>
    float m_fTurning;
    float m_fSmoothSpeed;
    /// <summary>
    /// Accumulates while the horse is starving and is only reset when a warning fires, so a later
    /// starving spell continues from the leftover time.
    /// </summary>
    float m_fStarvingAnimalTimer = 0.0f;


    private ControllerSupport m_CS;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Thresher = interaction.InteractionTarget.GetComponent<Thresher>();
        m_Thresher.SetWheelsActive(true);
        m_CS = ControllerSupport.Instance;

        m_HorseContainer = m_Thresher.Horse.gameObject;
        SetUp();
        transform.position = m_Thresher.UserTransform.position;
        transform.rotation = m_Thresher.UserTransform.rotation;

        Player.Instance.Inventory.HolsterEquippedItem();
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);

        CameraController.Instance.Set(transform);

        IFarmingMachine machine = m_Thresher.GetComponent<IFarmingMachine>();
        if (machine != null)
            GUIFarmingMachine.Instance.Link(machine);
    }

    private void Update()
    {
        InteractionsUpdate();

        if (m_AnimalHealth.IsStarving())
        {
            // Unscaled time keeps the warning interval at 8 real seconds regardless of the time
            // scale.
            m_fStarvingAnimalTimer += Time.unscaledDeltaTime;

            if (m_fStarvingAnimalTimer >= 8f)
            {
                m_fStarvingAnimalTimer = 0.0f;
                GetComponent<SpeakAbility>().Speak("Plow_AnimalStarving");
            }
        }
    }

    private void LateUpdate()
    {
        // Unity's overloaded bool turns false once the MAnimal has been destroyed, which ends the
        // activity.
        if (m_MAnimal)
        {
            UpdateInput();
        }
        else // If the animal is destroyed somehow
        {
            FinishActivity();
        }
    }

    private void FixedUpdate()
    {
        UpdatePlayerFollowing();
    }

    private void SetUp()
    {
        _mainCamera = Camera.main;
        _playerRigidBody = GetComponent<Rigidbody>();
        GetComponent<InputBasedMovementController>().enabled = false;

        _playerAnimator = GetComponent<Animator>();
        // Drag 5 damps the strong pull force applied in FixedUpdate; EndActivity sets it back to
        // 0.
        _playerRigidBody.drag = 5f;
        // Seeds the previous position so the first speed sample is not measured from the origin.
        m_vPreviousPlayerPos = transform.position;

        m_MAnimal = m_HorseContainer.GetComponent<MalbersAnimations.Controller.MAnimal>();
        m_AnimalHealth = m_Thresher.Horse.GetComponent<AnimalHealth>();

        _cameraProfile = Resources.Load<CameraProfile>("CameraProfiles/SeederHorseDriving");
        // This override is undone by ResetToDefault in EndActivity.
        _mainCamera.GetComponent<CameraController>().OverrideProfile(_cameraProfile);
    }

    private void UpdateInput()
    {
        Vector2 vAxis = Vector2.zero;

        if (m_CS.IsActive())
        {
            vAxis.x =  m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
            // Negated so that positive y means forward, matching its use with the thresher's
            // forward below.
            vAxis.y = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
        }
        else
        {
            vAxis.x = SettingsControls.Instance.GetHorizontalAxis();
            vAxis.y = SettingsControls.Instance.GetVerticalAxis();
        }

        // At 88° or more, reversing is blocked. Past 90°, steering toward the side given by the
        // horse direction forces full forward and cancels that steering. For example, at angle 95
        // with dir -1 and x 0.6, the result is y = 1 and x = 0.
        float angle = m_Thresher.GetHorseAngle();
        if (angle >= 88f)
        {
            vAxis.y = Mathf.Clamp(vAxis.y, 0f, 1f);
            if (angle > 90f)
            {
                int dir = m_Thresher.GetHorseDir();
                if (dir == -1)
                {
                    if (vAxis.x > 0)
                    {
                        vAxis.y = 1f;
                        vAxis.x = Mathf.Clamp(vAxis.x, -1f, 0f);
                    }
                }
                else if (dir == 1)
                {
                    if (vAxis.x < 0)
                    {
                        vAxis.y = 1f;
                        vAxis.x = Mathf.Clamp(vAxis.x, 0f, 1f);
                    }
                }
            }
        }

        // The horse-to-thresher distance is held inside its limits: at or beyond the maximum,
        // forward input is dropped; at or below the minimum, backward input is dropped.
        if (m_Thresher.GetHorseDistance() >= m_Thresher.m_fMaxHorseDistance)
        {
            if (vAxis.y > 0f)
                vAxis.y = 0f;
        }
        else if (m_Thresher.GetHorseDistance() <= m_Thresher.m_fMinHorseDistance)
        {
            if (vAxis.y < 0f)
                vAxis.y = 0f;
        }

        // A starving horse gets no input at all, so the branch below calls StopMoving.
        if (m_AnimalHealth.IsStarving())
        {
            vAxis.x = vAxis.y = 0f;
        }

        if (Player.Instance.IsAtBorder())
        {
            // At a border, forward input is dropped when the horse faces against the border
            // direction (negative dot product).
            if (Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0f)
            {
                if (vAxis.y > 0f)
                    vAxis.y = 0f;
            }
        }

        // Input is mapped into the thresher's space and normalized, so diagonal input is not
        // faster. A zero result stops the horse instead.
        Vector3 vMoveDir = m_Thresher.transform.right * vAxis.x + m_Thresher.transform.forward * vAxis.y;
        if (vMoveDir != Vector3.zero)
        {
            vMoveDir.Normalize();
            m_MAnimal.Move(vMoveDir);
        }
        else
        {
            m_MAnimal.StopMoving();
        }

        // Stored after all filters, so the player's lean matches what the horse actually receives.
        m_fTurning = vAxis.x;
    }

    private void InteractionsUpdate()
    {
        List<Interaction> interactions = new List<Interaction>();

        interactions.Add(new Interaction("End", GetType(), gameObject, delegate () { FinishActivity(); }));

        if (interactions.Count == 0)
        {
            GUIInteractions.Instance.ClearInteractions("Seeder Driving 1");
        }
        else
        {
            GUIInteractions.Instance.SetInteractions(interactions);
        }
    }

    private void UpdatePlayerFollowing()
    {
        // Only the horizontal gap is used; height is handled by the constant downward force of
        // mass × 10.
        Vector3 vPlayerDir = m_Thresher.UserTransform.position - transform.position;
        vPlayerDir.y = 0f;
        float fDist = vPlayerDir.magnitude;
        // Within 0.15 no pull is applied, so the player can settle near the seat.
        if (fDist > 0.15f)
        {
            _playerRigidBody.AddForce(vPlayerDir * m_fDistForceMul);
        }
        _playerRigidBody.AddForce(_playerRigidBody.mass * 10f * Vector3.down);

        Vector3 FlatForward = m_Thresher.UserTransform.forward;
        FlatForward.y = 0;
        // Facing is the seat's flat forward turned by -50° × turning; full right input (1) turns
        // it 50° counterclockwise seen from above.
        FlatForward = Quaternion.AngleAxis(-50f * m_fTurning, Vector3.up) * FlatForward;
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(FlatForward.normalized, Vector3.up), Time.smoothDeltaTime * 10f);

        float fTraveledDist = Vector3.Distance(m_vPreviousPlayerPos, transform.position);
        m_vPreviousPlayerPos = transform.position;
        // Speed is distance over one fixed step: 0.02 moved in a 0.02 step gives 1. The animator
        // gets the smoothed value × 0.4.
        float fSpeed = fTraveledDist / Time.fixedDeltaTime;
        m_fSmoothSpeed = Mathf.Lerp(m_fSmoothSpeed, fSpeed, Time.smoothDeltaTime * 50f);
        _playerAnimator.SetFloat("Speed", m_fSmoothSpeed * 0.4f);

        // Moving farther than the thresher's leave distance from the seat ends driving.
        if (fDist > m_Thresher.m_fLeaveDistance)
        {
            EndActivity();
        }
    }

    private void OnDisable()
    {
        // EndActivity nulls this field first, so the disable caused by Destroy does not run
        // EndActivity a second time.
        if(m_HorseContainer)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        // Cleared first so that OnDisable, triggered by the Destroy below, sees an ended activity.
        m_HorseContainer = null;
        FinalIkInteractionSystem.ResumeAll();
        GetComponent<InputBasedMovementController>().enabled = true;
        _mainCamera.GetComponent<CameraController>().ResetToDefault();
        _playerRigidBody.drag = 0;
        if (m_MAnimal)
            m_MAnimal.StopMoving();
        m_Thresher.SetWheelsActive(false);
        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);
        GUIFarmingMachine.Instance.Clear();

        base.EndActivity();
        Destroy(this);
    }

    public void FinishActivity()
    {
        EndActivity();
    }

    public Thresher Thresher
    {
        get { return m_Thresher; }
    }

    public MalbersAnimations.Controller.MAnimal Horse
    {
        get { return m_MAnimal; }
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
    /// Moves the thresher to the target, shifts the horse and player by the same offset, and turns
    /// the thresher to the target's forward. It then lines them up: the horse ahead and the player
    /// behind along that forward, each at its previous distance.
    /// </summary>
    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        // Set the horse first
        GameObject goHorse = this.Thresher.Horse.gameObject;

        Vector3 vPrevHorsePos = goHorse.transform.position;
        Vector3 vPrevPlowPos = this.Thresher.transform.position;

        this.Thresher.transform.position = tTarget.position;

        Vector3 delta = this.Thresher.transform.position - vPrevPlowPos;

        // The horse is moved through MAnimal.Teleport rather than by setting its transform.
        goHorse.GetComponent<MalbersAnimations.Controller.MAnimal>().Teleport(vPrevHorsePos + delta);
        transform.position += delta;

        this.Thresher.transform.forward = tTarget.forward;

        // Horse
        delta = goHorse.transform.position - this.Thresher.transform.position;
        // The distance is measured after the thresher has turned, so the gap is kept while the
        // horse is straightened onto the new forward.
        goHorse.transform.position = this.Thresher.transform.position + this.Thresher.transform.forward * delta.magnitude;
        goHorse.transform.forward = this.Thresher.transform.forward;

        // Player
        delta = transform.position - this.Thresher.transform.position;
        transform.position = this.Thresher.transform.position - this.Thresher.transform.forward * delta.magnitude;
        transform.forward = this.Thresher.transform.forward;

        CameraController.Instance.Set(tTarget);
    }
}
