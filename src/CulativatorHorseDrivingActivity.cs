/*
 * Lets the player drive a horse-drawn cultivator. StartActivity activates the cultivator, turns
 * off normal movement, holsters the equipped item, overrides the camera and puts the player at the
 * cultivator's user seat. Each frame, Update offers an End interaction and warns about a starving
 * horse. LateUpdate turns stick or key input into limited horse movement, and FixedUpdate pulls
 * the player's rigidbody after the seat. EndActivity undoes the setup and destroys the component;
 * it runs from the End interaction, a lost horse, straying past the leave distance, or the object
 * being disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using MalbersAnimations.Controller;

public class CulativatorHorseDrivingActivity : Activity
{
  public override void StartActivity(Interaction interaction)
  {
    base.StartActivity(interaction);

    m_Cultivator = interaction.InteractionTarget.GetComponent<Cultivator>();
    m_Cultivator.SetActive(true, null);
    m_CS = ControllerSupport.Instance;
    // SetUp caches the components used every frame and records the starting position, so it has to
    // run before any of the update methods use those fields.
    SetUp();
    transform.position = m_Cultivator.UserTransform.position;
    transform.rotation = m_Cultivator.UserTransform.rotation;
    Player.Instance.Inventory.HolsterEquippedItem();
    GUIManager.Instance.Inventory.LockSleepHere = true;
    GUIManager.Instance.Inventory.ShowEquippedSlot(false);
    CameraController.Instance.Set(transform);
  }

  private void Update()
  {
    InteractionsUpdate();
    if (m_AnimalHealth.IsStarving())
    {
      // Uses unscaled time, so a time scale of zero does not stop it. The voice line plays once
      // per 8 seconds of starvation, and the timer keeps its count if the horse stops starving.
      m_fStarvingAnimalTimer += Time.unscaledDeltaTime;

      if (m_fStarvingAnimalTimer >= 8.0f)
      {
        m_fStarvingAnimalTimer = 0;
        GetComponent<SpeakAbility>().Speak("Plow_AnimalStarving");
      }
    }
  }

  private void LateUpdate()
  {
    // Unity's null check: if the horse's MAnimal is gone, the activity finishes instead of
    // driving.
    if (m_MAnimal) UpdateInput();
    else FinishActivity();
  }

  private void FixedUpdate()
  {
    UpdatePlayerFollowing();
  }

  private void SetUp()
  {
    _horse = m_Cultivator.Horse.gameObject;
    _mainCamera = Camera.main;
    _playerRigidBody = GetComponent<Rigidbody>();
    GetComponent<InputBasedMovementController>().enabled = false;
    _playerAnimator = GetComponent<Animator>();
    // Drag of 5 damps the strong spring force in UpdatePlayerFollowing; EndActivity sets it back
    // to 0.
    _playerRigidBody.drag = 5.0f;
    m_vPreviousPlayerPos = transform.position;
    m_MAnimal = _horse.GetComponent<MAnimal>();
    m_AnimalHealth = m_Cultivator.Horse.GetComponent<AnimalHealth>();
    _cameraProfile = Resources.Load<CameraProfile>("CameraProfiles/SeederHorseDriving");
    _mainCamera.GetComponent<CameraController>().OverrideProfile(_cameraProfile);
  }

  private void UpdateInput()
  {
    Vector2 input = Vector2.zero;

    if (m_CS.IsActive())
    {
      input.x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
      // Gamepad vertical axis is negated so pushing the stick up gives positive forward input.
      input.y = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
    }
    else
    {
      input.x = SettingsControls.Instance.GetHorizontalAxis();
      input.y = SettingsControls.Instance.GetVerticalAxis();
    }

    // Player is behind the horse
    float fHorseAngle = m_Cultivator.GetHorseAngle();
    // An angle of 88° or more counts as the player being behind the horse.
    if (fHorseAngle >= 88.0f)
    {
      input.y = Mathf.Clamp(input.y, 0, 1); // Exclude backwards directions

      // To avoid spinning, the forward direction can only change depending on the right or left
      if (fHorseAngle > 90.0f)
      {
        // dir comes from the cultivator. Example: with dir == -1 and input.x = 0.6, the clamp
        // makes x 0 and y 1, so pushing that way drives straight ahead instead of turning.
        int dir = m_Cultivator.GetHorseDir();
        if (dir == -1) // The horse is to the right of the plow
        {
          if (input.x > 0.0f)
          {
            input.y = 1.0f;
            input.x = Mathf.Clamp(input.x, -1.0f, 0.0f);
          }
        }
        else if (dir == 1 && input.x < 0.0f) // The horse is to the left of the plow
        {
          input.y = 1.0f;
          input.x = Mathf.Clamp(input.x, 0.0f, 1.0f);
        }
      }
    }

    // Limit the speed when the horse is approaching the max and minumum lengths
    if (m_Cultivator.GetHorseDistance() >= m_Cultivator.m_fMaxHorseDistance)
    {
      if (input.y > 0.0f) input.y = 0.0f;
    }
    else if (m_Cultivator.GetHorseDistance() <= m_Cultivator.m_fMinHorseDistance)
    {
      if (input.y < 0.0f) input.y = 0.0f;
    }

    // Horse will stay still if starving
    if (m_AnimalHealth.IsStarving())
    {
      input.x = input.y = 0.0f;
    }

    // Player is at the end of the field calculated by the points
    if (Player.Instance.IsAtBorder() && Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0.0f)
    {
      if (input.y > 0.0f)
        input.y = 0.0f;
    }

    // Direction is built in the cultivator's frame and then normalized. Full diagonal input (1,1)
    // has length about 1.41, and normalizing gives the horse the same speed as straight input.
    Vector3 vMoveDestination = m_Cultivator.transform.right * input.x + m_Cultivator.transform.forward * input.y;

    if (vMoveDestination != Vector3.zero)
    {
      vMoveDestination.Normalize();
      m_MAnimal.Move(vMoveDestination);
    }
    else
    {
      m_MAnimal.StopMoving();
    }

    // Stored for FixedUpdate, which turns the player's facing by up to 50° with it.
    m_fTurning = input.x;
  }

  private void InteractionsUpdate()
  {
    List<Interaction> list = new List<Interaction>();
    // The list always holds just the End entry, which calls FinishActivity.
    list.Add(new Interaction("End", GetType(), gameObject, new System.Action(FinishActivity)));

    if (list.Count == 0)
    {
      GUIInteractions.Instance.ClearInteractions("Seeder Driving 1");
    }
    else
    {
      GUIInteractions.Instance.SetInteractions(list);
    }
  }

  private void UpdatePlayerFollowing()
  {
    // Horizontal spring toward the seat: beyond a 0.15 m dead zone the force is offset × 4000, so
    // 0.5 m away gives 2000. An extra mass × 10 downward force keeps the body on the ground.
    Vector3 dir = m_Cultivator.UserTransform.position - transform.position;
    dir.y = 0;
    float fDistance = dir.magnitude;

    if (fDistance > 0.15f)
    {
      _playerRigidBody.AddForce(dir * m_fDistForceMul);
    }

    _playerRigidBody.AddForce(_playerRigidBody.mass * 10.0f * Vector3.down);

    Vector3 forward = m_Cultivator.UserTransform.forward;
    forward.y = 0.0f;
    // m_fTurning = 1 turns the seat's flat forward by -50° about up. The Lerp with smoothDeltaTime
    // × 10 then eases the player toward that facing.
    forward = Quaternion.AngleAxis(-50.0f * m_fTurning, Vector3.up) * forward;
    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(forward.normalized, Vector3.up), Time.smoothDeltaTime * 10.0f);

    // Speed is the distance moved since the last fixed step divided by the step time. For example,
    // 0.02 m in a 0.02 s step gives 1 m/s. This is smoothed and then scaled by 0.4 into the
    // Animator Speed parameter.
    float fDistance2 = Vector3.Distance(m_vPreviousPlayerPos, transform.position);
    m_vPreviousPlayerPos = transform.position;
    float fPlayerSpeed = fDistance2 / Time.fixedDeltaTime;
    m_fSmoothSpeed = Mathf.Lerp(m_fSmoothSpeed, fPlayerSpeed, Time.smoothDeltaTime * 50.0f);
    _playerAnimator.SetFloat(_speedFloatAnimator, m_fSmoothSpeed * 0.4f);
    // Uses the flat distance measured before this step's force, so being dragged away from the
    // seat ends the activity.
    if (fDistance > m_Cultivator.m_fLeaveDistance)
      EndActivity();
  }

  private void OnDisable()
  {
    // _horse is non-null only while driving, so disabling after EndActivity does nothing.
    if (_horse)
      EndActivity();
  }

  public override void EndActivity()
  {
    // Cleared first so that the OnDisable caused by Destroy(this) below does not run EndActivity a
    // second time.
    _horse = null;
    FinalIkInteractionSystem.ResumeAll();
    GetComponent<InputBasedMovementController>().enabled = true;
    _mainCamera.GetComponent<CameraController>().ResetToDefault();
    _playerRigidBody.drag = 0.0f;
    if (m_MAnimal)
      m_MAnimal.StopMoving();
    m_Cultivator.SetActive(false, null);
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

  public Cultivator Cultivator { get { return m_Cultivator; } }

  public MAnimal Horse { get { return m_MAnimal; } }

  /// <summary>
  /// Fast travel is always allowed while driving and handled by OnFastTravelTo below.
  /// </summary>
  public override bool CanFastTravelNow()
  {
    return true;
  }

  public override bool IsCustomFastTravel()
  {
    return true;
  }

  /// <summary>
  /// Moves the cultivator to the target and shifts the horse and player by the same offset. It then
  /// lines all three up along the target's forward: the horse ahead and the player behind, each at
  /// its previous straight-line distance. For example, a horse 3 m from the cultivator ends up 3 m
  /// ahead along the new forward.
  /// </summary>
  public override void OnFastTravelTo(Transform tTarget)
  {
    base.OnFastTravelTo(tTarget);

    Transform tObject = Cultivator.Horse.transform;
    Vector3 vOldObjectPosition = tObject.position;
    Vector3 vOldPlayerPosition = Cultivator.transform.position;

    Cultivator.transform.position = tTarget.position;
    Vector3 vPlayerDistance = Cultivator.transform.position - vOldPlayerPosition;
    tObject.GetComponent<MAnimal>().Teleport(vOldObjectPosition + vPlayerDistance);
    transform.position += vPlayerDistance;

    Cultivator.transform.forward = tTarget.forward;
    Vector3 vObjectDistanceDisplacement = tObject.transform.position - Cultivator.transform.position;
    tObject.transform.position = Cultivator.transform.position + Cultivator.transform.forward * vObjectDistanceDisplacement.magnitude;
    tObject.transform.forward = Cultivator.transform.forward;
    vObjectDistanceDisplacement = transform.position - Cultivator.transform.position;
    transform.position = Cultivator.transform.position - Cultivator.transform.forward * vObjectDistanceDisplacement.magnitude;
    transform.forward = Cultivator.transform.forward;

    CameraController.Instance.Set(tTarget);
  }

  /// <summary>
  /// Hash computed once per instance so UpdatePlayerFollowing does not hash the string every step.
  /// </summary>
  private int _speedFloatAnimator = Animator.StringToHash("Speed");

  [SerializeField]
  private RuntimeAnimatorController _aIAnimatorController;

  [SerializeField]
  private RuntimeAnimatorController _inputBaseAnimatorController;

  private GameObject _horse;
  private Camera _mainCamera;
  private Animator _playerAnimator;
  private MAnimal m_MAnimal;
  private Cultivator m_Cultivator;
  private AnimalHealth m_AnimalHealth;
  private CameraProfile _cameraProfile;
  private Rigidbody _playerRigidBody;
  private float m_fTurning = 0.0f;
  private float m_fSmoothSpeed = 0.0f;
  private float m_fStarvingAnimalTimer = 0.0f;
  /// <summary>
  /// Spring strength for the pull toward the seat; it works together with the drag of 5 set in
  /// SetUp.
  /// </summary>
  private float m_fDistForceMul = 4000.0f;
  private Vector3 m_vPreviousPlayerPos = Vector3.zero;
  private ControllerSupport m_CS;
}
