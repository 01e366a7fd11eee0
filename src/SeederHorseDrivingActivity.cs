/*
 * Lets the player drive a horse-drawn seeder: StartActivity caches the seeder, horse, health and
 * physics parts, switches off normal movement and applies a seeder camera profile. Each frame,
 * LateUpdate turns stick or keyboard input into a move direction for the horse's MAnimal, after
 * limiting it by the harness angle, the horse's distance, starvation and the world border.
 * FixedUpdate pulls the player's rigidbody toward the seeder's seat with forces, turns the player
 * with the steering input and drives the animator's speed. The activity ends when the horse is
 * gone, the player falls too far behind or the component is disabled, and EndActivity undoes every
 * setup step before destroying the component.
 */
using System.Collections.Generic;
using MalbersAnimations.Controller;
using UnityEngine;
using UnityEngine.UI;

public class SeederHorseDrivingActivity : Activity
{
    GameObject _horse;

    [SerializeField]
    RuntimeAnimatorController _aIAnimatorController;
    [SerializeField]
    RuntimeAnimatorController _inputBaseAnimatorController;

    /// <summary>
    /// Force per unit of horizontal offset from the seat; an offset of 0.5 pushes the player with
    /// 2000 force units toward the seat.
    /// </summary>
    float m_fDistForceMul = 4000.0f;

    Camera _mainCamera;

    Animator _playerAnimator;
    /// <summary>
    /// Hashed once so SetFloat does not look up the parameter by string every physics step.
    /// </summary>
    int _speedFloatAnimator = Animator.StringToHash("Speed");

    /// <summary>
    /// Position at the previous physics step, used to measure how far the rigidbody actually moved.
    /// </summary>
    Vector3 m_vPreviousPlayerPos = Vector3.zero;

    MAnimal m_MAnimal;
    Seeder m_Seeder;
    AnimalHealth m_AnimalHealth;

    CameraProfile _cameraProfile;
    Rigidbody _playerRigidBody;

    /// <summary>
    /// m_fTurning keeps the last steering input after all limits, in -1..1, and turns the player's
    /// facing; m_fSmoothSpeed is the filtered speed sent to the animator.
    /// </summary>
    float m_fTurning = 0.0f, m_fSmoothSpeed = 0.0f;

    /// <summary>
    /// Counts seconds while the horse is starving, so the warning line is spoken once every 8
    /// seconds instead of every frame.
    /// </summary>
    float m_fStarvingAnimalTimer = 0.0f;

    ControllerSupport m_CS;

    override public void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Seeder = interaction.InteractionTarget.GetComponent<Seeder>();

        m_Seeder.SetActive(true, null);

        m_CS = ControllerSupport.Instance;

        // Needs m_Seeder assigned above; it fills the horse, rigidbody, animator and health fields
        // that Update, LateUpdate and FixedUpdate read.
        SetUp();

        // Snapping to the seat first means the first FixedUpdate sees almost no offset, not a
        // large pull or a distance past the leave limit.
        transform.position = m_Seeder.UserTransform.position;
        transform.rotation = m_Seeder.UserTransform.rotation;

        Player.Instance.Inventory.HolsterEquippedItem();

        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);

        CameraController.Instance.Set(transform);

        IFarmingMachine fm = m_Seeder.GetComponent<IFarmingMachine>();
        if (fm != null)
        {
            GUIFarmingMachine.Instance.Link(fm);
        }
    }

    void Update()
    {
        InteractionsUpdate();

        if (m_AnimalHealth.IsStarving())
        {
            // Unscaled time keeps the warning interval independent of Time.timeScale.
            m_fStarvingAnimalTimer += Time.unscaledDeltaTime;

            if (m_fStarvingAnimalTimer >= 8.0f)
            {
                m_fStarvingAnimalTimer = 0.0f;

                GetComponent<SpeakAbility>().Speak("Plow_AnimalStarving");
            }
        }
    }

    void LateUpdate()
    {
        // A destroyed MAnimal tests false here, so losing the horse ends the activity.
        if (m_MAnimal)
        {
            UpdateInput();
        }
        else
        {
            FinishActivity();
        }
    }

    void FixedUpdate()
    {
        UpdatePlayerFollowing();
    }

    void SetUp()
    {
        _horse = m_Seeder.Horse.gameObject;
        _mainCamera = Camera.main;

        _playerRigidBody = GetComponent<Rigidbody>();

        GetComponent<InputBasedMovementController>().enabled = false;
        _playerAnimator = GetComponent<Animator>();

		// Drag damps the spring-like force in UpdatePlayerFollowing; EndActivity puts it back to
		// 0.
		_playerRigidBody.drag = 5.0f;

        // Starting from the current position keeps the first speed sample from measuring a jump
        // from the origin.
        m_vPreviousPlayerPos = transform.position;

		m_MAnimal = _horse.GetComponent<MAnimal>();
        m_AnimalHealth = m_Seeder.Horse.GetComponent<AnimalHealth>();

        _cameraProfile = Resources.Load<CameraProfile>("CameraProfiles/SeederHorseDriving");
        _mainCamera.GetComponent<CameraController>().OverrideProfile(_cameraProfile);
    }

    void UpdateInput()
    {
        Vector2 inputHV = Vector2.zero;
        if (m_CS.IsActive())
        {

            inputHV.x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
            // Negated so that pushing the stick forward gives a positive y, the same sign as the
            // keyboard axis.
            inputHV.y = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
        }
        else
        {
            inputHV.x = SettingsControls.Instance.GetHorizontalAxis();
            inputHV.y = SettingsControls.Instance.GetVerticalAxis();
        }

        float fHorseAngle = m_Seeder.GetHorseAngle();
        // At 88 degrees or more backing up is removed; past 90, steering toward the side given by
        // GetHorseDir is replaced by full forward. For example, with direction -1 and x = 0.7, y
        // becomes 1 and x is clamped to 0.
        if (fHorseAngle >= 88.0f)
        {
            inputHV.y = Mathf.Clamp(inputHV.y, 0.0f, 1.0f);

            if (fHorseAngle > 90.0f)
            {
                int iHorseDir = m_Seeder.GetHorseDir();
                if (iHorseDir == -1)
                {
                    if (inputHV.x > 0.0f)
                    {
                        inputHV.y = 1.0f;
                        inputHV.x = Mathf.Clamp(inputHV.x, -1.0f, 0.0f);
                    }
                }
                else if (iHorseDir == 1)
                {
                    if (inputHV.x < 0.0f)
                    {
                        inputHV.y = 1.0f;
                        inputHV.x = Mathf.Clamp(inputHV.x, 0.0f, 1.0f);
                    }
                }
            }
        }

        // Only the input that would stretch or squeeze the harness further is removed: at max
        // distance y = 0.5 becomes 0, while a negative y still passes.
        if (m_Seeder.GetHorseDistance() >= m_Seeder.m_fMaxHorseDistance)
        {
            if (inputHV.y > 0.0f)
            {
                inputHV.y = 0.0f;
            }
        }
        else if (m_Seeder.GetHorseDistance() <= m_Seeder.m_fMinHorseDistance)
        {
            if (inputHV.y < 0.0f)
            {
                inputHV.y = 0.0f;
            }
        }

        // A starving horse gets no input at all, so the zero direction below makes it stop.
        if (m_AnimalHealth.IsStarving())
        {
            inputHV.x = inputHV.y = 0.0f;
        }

        if (Player.Instance.IsAtBorder())
        {
            // A negative dot product means the horse faces away from the border direction, and
            // forward input in that case is dropped.
            if (Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0.0f && inputHV.y > 0.0f)
            {
                inputHV.y = 0.0f;
            }
        }

        // Built in the seeder's frame and normalized, so input (1, 1) moves at the same rate as
        // (0, 1) rather than about 1.41 times as fast.
        Vector3 movementDir = m_Seeder.transform.right * inputHV.x + m_Seeder.transform.forward * inputHV.y;
        if (movementDir != Vector3.zero)
        {
            movementDir.Normalize();
            m_MAnimal.Move(movementDir);
        }
        else
        {
            m_MAnimal.StopMoving();
        }

        // Stored after every limit, so the player's turn in FixedUpdate matches what the horse was
        // actually given.
        m_fTurning = inputHV.x;
    }

    void InteractionsUpdate()
    {
        // Rebuilt every frame: End is always offered, plus SeedingOff or SeedingOn depending on
        // whether the seeder is lowered.
        List<Interaction> _interactionsNear = new List<Interaction>();

        _interactionsNear.Add(new Interaction("End", GetType(), gameObject, FinishActivity));
        if (m_Seeder.IsSeederDown())
        {
            _interactionsNear.Add(new Interaction("SeedingOff", null, gameObject, OnSeedingOff));
        }
        else
        {
            _interactionsNear.Add(new Interaction("SeedingOn", null, gameObject, OnSeedingOn));
        }

        if (_interactionsNear.Count == 0)
        {
            GUIInteractions.Instance.ClearInteractions("Seeder Driving 1");
            return;
        }

        GUIInteractions.Instance.SetInteractions(_interactionsNear);
    }

    void OnSeedingOn()
    {
        Debug.Log("ON");
        m_Seeder.SetSeederDown(true);
    }

    void OnSeedingOff()
    {
        Debug.Log("OFF");
        m_Seeder.SetSeederDown(false);
    }

    void UpdatePlayerFollowing()
    {
        // Only the horizontal offset is followed; height is handled by the extra downward force
        // below.
        Vector3 d = m_Seeder.UserTransform.position - transform.position;
        
        d.y = 0.0f;
		float hDist = d.magnitude;

		// The 0.15 dead zone keeps the force from pushing back and forth once the player is at the
		// seat.
		if (hDist > 0.15f)
        {
			_playerRigidBody.AddForce(d * m_fDistForceMul);
		}

		// Scaling by mass gives an extra downward acceleration of 10 whatever the rigidbody's
		// mass, which keeps the player on the ground while being pushed.
		_playerRigidBody.AddForce(_playerRigidBody.mass * 10.0f * Vector3.down);

		Vector3 forward = m_Seeder.UserTransform.forward;
		forward.y = 0.0f;
        // Full steering (1 or -1) turns the facing 50 degrees away from the seat's forward about
        // the vertical axis.
        forward = Quaternion.AngleAxis(-50 * m_fTurning, Vector3.up) * forward;
		// With a smooth frame time of 0.02, each step moves 0.2 of the way toward the target
		// rotation.
		transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(forward.normalized, Vector3.up), Time.smoothDeltaTime * 10.0f);

		float realMagnitude = Vector3.Distance(m_vPreviousPlayerPos, transform.position);
		m_vPreviousPlayerPos = transform.position;

		// Measured speed from real displacement: 0.02 moved in a 0.02 fixed step gives 1, which is
		// smoothed and then scaled by 0.4 for the animator.
		float x = (realMagnitude / Time.fixedDeltaTime);
		m_fSmoothSpeed = Mathf.Lerp(m_fSmoothSpeed, x, Time.smoothDeltaTime * 50);
		_playerAnimator.SetFloat(_speedFloatAnimator, m_fSmoothSpeed * 0.4f);

        // Being pushed farther from the seat than the seeder's leave distance ends the activity.
        if (hDist > m_Seeder.m_fLeaveDistance)
        {
            EndActivity();
        }
    }

    void OnDisable()
    {
        // EndActivity clears _horse first, so the OnDisable that follows Destroy(this) does not
        // run EndActivity a second time.
        if (_horse)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        // Cleared before anything else so the OnDisable guard sees the activity as already ended.
        _horse = null;
        FinalIkInteractionSystem.ResumeAll();
        m_Seeder.SetSeederDown(false);

        GetComponent<InputBasedMovementController>().enabled = true;
        _mainCamera.GetComponent<CameraController>().ResetToDefault();

        // Undoes the drag set in SetUp.
        _playerRigidBody.drag = 0.0f;
        if (m_MAnimal)
            m_MAnimal.StopMoving();

        m_Seeder.SetActive(false, null);

        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        GUIFarmingMachine.Instance.Clear();

        base.EndActivity();
        Destroy(this);
    }

    /// <summary>
    /// Parameterless entry point that the End interaction and LateUpdate call.
    /// </summary>
    public void FinishActivity()
    {
        EndActivity();
    }

    public Seeder Seeder
    {
        get
        {
            return m_Seeder;
        }
    }

    public MAnimal Horse
    {
        get
        {
            return m_MAnimal;
        }
    }

    public override bool CanFastTravelNow()
    {
        return true;
    }

    /// <summary>
    /// Tells the caller that OnFastTravelTo moves the seeder, horse and player itself.
    /// </summary>
    public override bool IsCustomFastTravel()
    {
        return true;
    }

    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        // Moves the seeder to the target, shifts the horse and player by the same offset, then
        // lines all three up along the target's forward, keeping their distances to the seeder:
        // the horse ahead and the player behind. A horse 3 units away ends up 3 units in front of
        // the seeder.
        Component horseComponent = Seeder.Horse;
        Vector3 horsePos = horseComponent.transform.position;
        Vector3 rigPos = Seeder.transform.position;
        Seeder.transform.position = tTarget.position;
        Vector3 delta = Seeder.transform.position - rigPos;

        // The horse moves through MAnimal.Teleport instead of a direct position change.
        horseComponent.GetComponent<MAnimal>().Teleport(horsePos + delta);
        transform.position += delta;

        Seeder.transform.forward = tTarget.forward;

        delta = horseComponent.transform.position - Seeder.transform.position;
        horseComponent.transform.position = Seeder.transform.position + Seeder.transform.forward * delta.magnitude;
        horseComponent.transform.forward = Seeder.transform.forward;

        delta = transform.position - Seeder.transform.position;
        transform.position = Seeder.transform.position - Seeder.transform.forward * delta.magnitude;
        transform.forward = Seeder.transform.forward;

        // The camera is pointed at the target transform for the travel.
        CameraController.Instance.Set(tTarget);
    }
}
