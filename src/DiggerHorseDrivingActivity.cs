/*
 * Lets the player drive a horse-drawn digger from a seat position that follows the machine.
 * StartActivity finds the digger, horse and horse health, swaps the camera profile, turns off the
 * player's own movement controller and locks parts of the inventory GUI. Each frame, LateUpdate
 * turns stick or keyboard input into a horse move after applying limits for angle, distance,
 * starvation and map border. FixedUpdate pushes the player's rigidbody toward the digger's user
 * seat and drives the walk animation. EndActivity undoes the setup and destroys the component. It
 * runs when the horse is gone, when the player is left too far behind, or when the component is
 * disabled.
 */
using System.Collections.Generic;
using MalbersAnimations.Controller;
using UnityEngine;

public class DiggerHorseDrivingActivity : Activity
{
    GameObject _horse;
    [SerializeField] RuntimeAnimatorController _aIAnimatorController;
    [SerializeField] RuntimeAnimatorController _inputBaseAnimatorController;
    Camera _mainCamera;
    Animator _playerAnimator;
    MAnimal m_MAnimal;
    Digger m_Digger;
    AnimalHealth m_AnimalHealth;
    CameraProfile _cameraProfile;
    Rigidbody _playerRigidBody;
    /// <summary>
    /// Horizontal input left after all limits, in the range -1..1; FixedUpdate uses it to yaw the
    /// player's facing by up to 50 degrees.
    /// </summary>
    float m_fTurning;
    float m_fSmoothSpeed;
    /// <summary>
    /// Counts unscaled seconds while the horse is starving. It is not reset when starvation stops,
    /// so a later spell of starving picks up the remaining time.
    /// </summary>
    float m_fStarvingAnimalTimer;
    ControllerSupport m_CS;
    /// <summary>
    /// Force per metre of horizontal offset from the seat; a 0.5 m gap gives a pull of 2000 along
    /// the offset.
    /// </summary>
    float m_fDistForceMul = 4000f;
    /// <summary>
    /// Position at the previous FixedUpdate, used to measure how far the player moved in one
    /// physics step.
    /// </summary>
    Vector3 m_vPreviousPlayerPos = Vector3.zero;
    int _speedFloatAnimator = Animator.StringToHash("Speed");

    public Digger Digger
    {
        get { return m_Digger; }
    }

    public MAnimal Horse
    {
        get { return m_MAnimal; }
    }

    /// <summary>
    /// m_Digger must be assigned before SetUp, because SetUp reads the horse and seat from it.
    /// </summary>
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        m_Digger = interaction.InteractionTarget.GetComponent<Digger>();
        m_Digger.SetActive(true, null);
        m_CS = ControllerSupport.Instance;
        SetUp();

        transform.position = m_Digger.UserTransform.position;
        transform.rotation = m_Digger.UserTransform.rotation;

        // These GUI and inventory changes are reversed in EndActivity.
        Player.Instance.Inventory.HolsterEquippedItem();
        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(false);
        CameraController.Instance.Set(transform);

        // The farming GUI is linked only when the digger has an IFarmingMachine component, but
        // EndActivity clears it in every case.
        IFarmingMachine farmingMachine = m_Digger.GetComponent<IFarmingMachine>();
        if (farmingMachine != null)
        {
            GUIFarmingMachine.Instance.Link(farmingMachine);
        }
    }

    private void Update()
    {
        InteractionsUpdate();

        if (m_AnimalHealth.IsStarving())
        {
            // Unscaled time keeps the reminder running even when the time scale is zero; the line
            // is spoken every 8 seconds of starving.
            m_fStarvingAnimalTimer += Time.unscaledDeltaTime;
            if (m_fStarvingAnimalTimer >= 8f)
            {
                m_fStarvingAnimalTimer = 0f;
                GetComponent<SpeakAbility>().Speak("Plow_AnimalStarving");
            }
        }
    }

    private void LateUpdate()
    {
        // Unity's null check: once the horse's MAnimal is destroyed, the activity finishes on the
        // next LateUpdate.
        if (m_MAnimal)
        {
            UpdateInput();
            return;
        }
        FinishActivity();
    }

    private void FixedUpdate()
    {
        UpdatePlayerFollowing();
    }

    void SetUp()
    {
        _horse = m_Digger.Horse.gameObject;
        _mainCamera = Camera.main;
        _playerRigidBody = GetComponent<Rigidbody>();
        GetComponent<InputBasedMovementController>().enabled = false;
        _playerAnimator = GetComponent<Animator>();
        _playerRigidBody.drag = 5f;
        m_vPreviousPlayerPos = transform.position;
        m_MAnimal = _horse.GetComponent<MAnimal>();
        m_AnimalHealth = m_Digger.Horse.GetComponent<AnimalHealth>();
        _cameraProfile = Resources.Load<CameraProfile>("CameraProfiles/SeederHorseDriving");
        _mainCamera.GetComponent<CameraController>().OverrideProfile(_cameraProfile);
    }

    void UpdateInput()
    {
        Vector2 input = Vector2.zero;
        if (m_CS.IsActive())
        {
            input.x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
            // The gamepad vertical axis is negated so that pushing the stick forward gives a
            // positive value, as the keyboard axis does.
            input.y = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
        }
        else
        {
            input.x = SettingsControls.Instance.GetHorizontalAxis();
            input.y = SettingsControls.Instance.GetVerticalAxis();
        }

        float horseAngle = m_Digger.GetHorseAngle();
        // At a horse angle of 88 or more, backward input is removed. Past 90, steering toward one
        // side, chosen by GetHorseDir, becomes straight forward. Example: dir -1, angle 95, input
        // (0.7, -0.3): y clamps to 0, then x>0 sets y=1 and x=0.
        if (horseAngle >= 88f)
        {
            input.y = Mathf.Clamp(input.y, 0f, 1f);
            if (horseAngle > 90f)
            {
                int horseDir = m_Digger.GetHorseDir();
                if (horseDir == -1)
                {
                    if (input.x > 0f)
                    {
                        input.y = 1f;
                        input.x = Mathf.Clamp(input.x, -1f, 0f);
                    }
                }
                else if (horseDir == 1 && input.x < 0f)
                {
                    input.y = 1f;
                    input.x = Mathf.Clamp(input.x, 0f, 1f);
                }
            }
        }

        // At or beyond the maximum distance, forward input is dropped. At or below the minimum
        // distance, backward input is dropped.
        if (m_Digger.GetHorseDistance() >= m_Digger.m_fMaxHorseDistance)
        {
            if (input.y > 0f)
            {
                input.y = 0f;
            }
        }
        else if (m_Digger.GetHorseDistance() <= m_Digger.m_fMinHorseDistance && input.y < 0f)
        {
            input.y = 0f;
        }

        if (m_AnimalHealth.IsStarving())
        {
            input.x = input.y = 0f;
        }

        // Forward input is blocked at the map border only while the horse faces against the border
        // direction (negative dot product).
        if (Player.Instance.IsAtBorder()
            && Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0f
            && input.y > 0f)
        {
            input.y = 0f;
        }

        // The direction is built in the digger's frame and normalised, so any nonzero stick
        // deflection moves the horse at full, equal speed. Zero input stops it.
        Vector3 moveDirection = m_Digger.transform.right * input.x + m_Digger.transform.forward * input.y;
        if (moveDirection != Vector3.zero)
        {
            moveDirection.Normalize();
            m_MAnimal.Move(moveDirection);
        }
        else
        {
            m_MAnimal.StopMoving();
        }

        m_fTurning = input.x;
    }

    /// <summary>
    /// Rebuilt every frame. "End" is always offered, and the collector toggle's label matches the
    /// collector's current state.
    /// </summary>
    void InteractionsUpdate()
    {
        List<Interaction> interactions = new List<Interaction>();
        interactions.Add(new Interaction("End", this.GetType(), gameObject, FinishActivity));

        if (m_Digger.IsCollectorDown())
        {
            interactions.Add(new Interaction("CollectingOff", null, gameObject, OnSeedingOff));
        }
        else
        {
            interactions.Add(new Interaction("CollectingOn", null, gameObject, OnSeedingOn));
        }

        GUIInteractions.Instance.SetInteractions(interactions);
    }

    void OnSeedingOn()
    {
        Debug.Log("ON");
        m_Digger.SetCollectorDown(true);
    }

    void OnSeedingOff()
    {
        Debug.Log("OFF");
        m_Digger.SetCollectorDown(false);
    }

    void UpdatePlayerFollowing()
    {
        Vector3 toUser = m_Digger.UserTransform.position - transform.position;
        // The vertical offset is ignored, so the pull is horizontal. Within 0.15 m no force is
        // applied, which lets the player settle.
        toUser.y = 0f;
        float distance = toUser.magnitude;
        if (distance > 0.15f)
        {
            _playerRigidBody.AddForce(toUser * m_fDistForceMul);
        }
        // An extra downward force of mass times 10 keeps the driven rigidbody pressed to the
        // ground.
        _playerRigidBody.AddForce(_playerRigidBody.mass * 10f * Vector3.down);

        Vector3 lookDirection = m_Digger.UserTransform.forward;
        lookDirection.y = 0f;
        // Full right input (1) rotates the seat's flattened forward by -50 degrees about up; the
        // Lerp then eases toward it.
        lookDirection = Quaternion.AngleAxis(-50f * m_fTurning, Vector3.up) * lookDirection;
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(lookDirection.normalized, Vector3.up), Time.smoothDeltaTime * 10f);

        float travelled = Vector3.Distance(m_vPreviousPlayerPos, transform.position);
        m_vPreviousPlayerPos = transform.position;
        // Speed is displacement per physics step, e.g. 0.02 m over a 0.02 s step = 1 m/s. It is
        // smoothed, and 40% of it is sent to the animator.
        float speed = travelled / Time.fixedDeltaTime;
        m_fSmoothSpeed = Mathf.Lerp(m_fSmoothSpeed, speed, Time.smoothDeltaTime * 50f);
        _playerAnimator.SetFloat(_speedFloatAnimator, m_fSmoothSpeed * 0.4f);

        // The distance is measured before this step's force takes effect; a gap beyond
        // m_fLeaveDistance ends the activity.
        if (distance > m_Digger.m_fLeaveDistance)
        {
            EndActivity();
        }
    }

    private void OnDisable()
    {
        // EndActivity clears _horse first, so the OnDisable raised by its own Destroy does not
        // call EndActivity a second time.
        if (_horse)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        _horse = null;
        FinalIkInteractionSystem.ResumeAll();
        m_Digger.SetCollectorDown(false);
        GetComponent<InputBasedMovementController>().enabled = true;
        _mainCamera.GetComponent<CameraController>().ResetToDefault();
        _playerRigidBody.drag = 0f;
        // The horse may already be destroyed, which is the case LateUpdate reacts to.
        if (m_MAnimal)
            m_MAnimal.StopMoving();
        m_Digger.SetActive(false, null);
        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);
        GUIFarmingMachine.Instance.Clear();
        // The base cleanup runs after the local state is restored, and the component destroys
        // itself last.
        base.EndActivity();
        Destroy(this);
    }

    public void FinishActivity()
    {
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
    /// Moves the digger to the target and shifts the horse and player by the same offset. It then
    /// turns the digger to the target's facing, puts the horse that same distance ahead and the
    /// player that same distance behind, both facing forward. Example: a horse 3 m from the digger
    /// ends 3 m ahead along the new forward.
    /// </summary>
    public override void OnFastTravelTo(Transform tTarget)
    {
        base.OnFastTravelTo(tTarget);

        Component horse = Digger.Horse;
        Transform diggerTransform = Digger.transform;

        Vector3 horseStartPosition = horse.transform.position;
        Vector3 diggerStartPosition = diggerTransform.position;
        diggerTransform.position = tTarget.position;
        Vector3 offset = diggerTransform.position - diggerStartPosition;
        horse.GetComponent<MAnimal>().Teleport(horseStartPosition + offset);
        transform.position += offset;

        diggerTransform.forward = tTarget.forward;

        Vector3 toHorse = horse.transform.position - diggerTransform.position;
        // Teleport only shifts the horse; here it is placed on the digger's new forward line,
        // keeping its distance.
        horse.transform.position = diggerTransform.position + diggerTransform.forward * toHorse.magnitude;
        horse.transform.forward = diggerTransform.forward;

        Vector3 toPlayer = transform.position - diggerTransform.position;
        transform.position = diggerTransform.position - diggerTransform.forward * toPlayer.magnitude;
        transform.forward = diggerTransform.forward;

        CameraController.Instance.Set(tTarget);
    }
}
