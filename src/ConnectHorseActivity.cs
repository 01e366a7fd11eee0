/*
 * Lets the player drive a plow pulled by a nearby adult horse. StartActivity looks for a horse AI
 * that isn't a child within 6.5 units of the plow and checks that both horse and driver fit. It
 * then hitches the horse, disables the player's own movement and places the player at the plow's
 * user point; otherwise the player speaks a line and the component destroys itself. Each frame,
 * Update rebuilds the interactions and handles a starving or slowed horse, LateUpdate turns input
 * into clamped horse movement, and FixedUpdate pulls the player's rigidbody along behind the plow
 * and derives the smoothed speed that drives the plow. FinishActivity unhitches through a plow set
 * to Idle, while PauseActivity sets Connected so the horse stays hitched, and both end in
 * EndActivity.
 */
using MalbersAnimations.Controller;
using System;
using UnityEngine;

public class ConnectHorseActivity : Activity
{
   /// <summary>
   /// Invoked each time plowing is switched on through the Start Plowing interaction.
   /// </summary>
   public Action OnPlowStartedEvent { get; set; }

   private GameObject _horse;

   [SerializeField]
   private RuntimeAnimatorController _aIAnimatorController;

   [SerializeField]
   private RuntimeAnimatorController _inputBaseAnimatorController;

   private AnimalCustomPathRootmotion m_CustomPath;
   private CameraProfile _plowingCameraProfile;
   private Camera _mainCamera;
   private Animator _playerAnimator;

   private MAnimal m_MAnimal;
   private Plow m_Plow;
   private AIHorseV2_0 m_HorseAI;
   private AnimalHealth m_AnimalHealth;
   private Rigidbody _playerRigidBody;
   private Collider m_PlayerCollider;
   private Transform _pointHorse;

   private float _actalSpeed;

   private bool _plowing;
   private float m_fTurning;

   private int _speedFloatAnimator = Animator.StringToHash("Speed");
   /// <summary>
   /// Scale of the horizontal force in UpdatePlayerFollowing that pulls the player toward the
   /// plow's user point.
   /// </summary>
   private float m_fDistForceMul = 4000.0f;
   private Vector3 m_vPreviousPlayerPos = Vector3.zero;
   /// <summary>
   /// Player speed per fixed step, smoothed. It gates and scales the plow's plowing and rolling,
   /// and it drives the Speed animator parameter.
   /// </summary>
   private float m_fSmoothSpeed = 0.0f;

   private float m_fStarvingAnimalTimer = 0.0f;
   /// <summary>
   /// Set to 1 by SlowHorse. It then decays and slows the horse's animation until it reaches zero.
   /// </summary>
   private float m_fSlowPulse = 0.0f;

   private const float _radiusHorseDetection = 6.5f;

   public override void StartActivity(Interaction interaction)
   {
      base.StartActivity(interaction);

      m_Plow = interaction.InteractionTarget.GetComponent<Plow>();

      Collider[] overlappingColliders = Physics.OverlapSphere(m_Plow.transform.position,
      _radiusHorseDetection);

      AIHorseV2_0 horseAI = null;
      // The first collider whose parents carry a horse AI that isn't a child wins. Any other
      // horses in range are ignored.
      foreach (Collider col in overlappingColliders)
      {
         horseAI = col.gameObject.GetComponentInParent<AIHorseV2_0>();

         if (horseAI != null && !horseAI.IsChild)
         {
            _horse = horseAI.gameObject;
            Debug.Log("Found horse: '" + horseAI.name + "'");
            break;
         }
      }

      // With no horse found, _horse stays null. The Destroy below then does not run EndActivity
      // through OnDisable, since nothing has been set up yet.
      if (!_horse)
      {
         Debug.Log("There is no horse");
         GetComponent<SpeakAbility>().Speak("Plow_NoHorse");
         Destroy(this);
         return;
      }

      // Runs before the placement checks, so the camera profile override and the plow
      // back-reference are already in place when a check fails. The Destroy in the failure
      // branches disables the component, and OnDisable then runs EndActivity, because _horse is
      // set, to undo this setup.
      GetObjectsComponents(interaction.InteractionTarget);

      Collider[] horsColls = _horse.GetComponentsInChildren<Collider>();
      bool freeHorse = m_Plow.CheckHorsePlacement(horsColls);

      bool freeDriver = false;
      freeDriver = m_Plow.CheckDriverPlacement(m_PlayerCollider);

      m_Plow.ConnectHorseActivity = this;

      if (freeHorse && freeDriver)
      {
         SetUpHorse();
         SetUpPlayer();

         // The player is snapped to the plow's user point. UpdatePlayerFollowing keeps them near
         // it from then on.
         transform.position = m_Plow.UserTransform.position;
         transform.rotation = m_Plow.UserTransform.rotation;

         CameraController.Instance.Set(transform);
         CameraController.Instance.ResetRotation();
      }
      else if (!freeHorse)
      {
         Debug.Log("Cannot place player behind the plow");
         GetComponent<SpeakAbility>().Speak("Plow_NoSpaceHorse");
         Destroy(this);
      }
      else
      {
         Debug.Log("Cannot place horse at the plow");
         GetComponent<SpeakAbility>().Speak("Plow_NoSpaceDriver");
         Destroy(this);
      }
   }

   private void Update()
   {
      InteractionsUpdate();

      if (m_AnimalHealth.IsStarving())
      {
         // Uses unscaled time, so the starving line is repeated every 8 real seconds even when the
         // time scale changes.
         m_fStarvingAnimalTimer += Time.unscaledDeltaTime;

         if (m_fStarvingAnimalTimer >= 8.0f)
         {
            m_fStarvingAnimalTimer = 0.0f;
            GetComponent<SpeakAbility>().Speak("Plow_AnimalStarving");
         }
      }

      // Example: a pulse of 0.5 gives an animation speed of 0.65. The pulse drops by 0.5 per
      // second, so a full slow from SlowHorse fades over 2 seconds.
      m_MAnimal.Anim.speed = Mathf.Lerp(1.0f, 0.3f, Mathf.Clamp01(m_fSlowPulse));

      if (m_fSlowPulse > 0.0f)
         m_fSlowPulse -= Time.deltaTime * 0.5f;
   }

   private void LateUpdate()
   {
      // If the horse's MAnimal has gone, the activity is finished instead of reading input.
      if (m_MAnimal)
         UpdateInput();
      else
         FinishActivity();
   }

   private void FixedUpdate()
   {
      UpdatePlayerFollowing();
   }

   private void GetObjectsComponents(GameObject iObject)
   {
      _mainCamera = Camera.main;

      m_HorseAI = _horse.GetComponent<AIHorseV2_0>();
      _plowingCameraProfile = Resources.Load<CameraProfile>("CameraProfiles/PlowingHorse");

      _pointHorse = m_Plow.transform.Find("PointHorse");
      _playerAnimator = GetComponent<Animator>();

      if (m_HorseAI != null)
      {
         _inputBaseAnimatorController = m_HorseAI.inputBaseAnimatorController;
         _aIAnimatorController = m_HorseAI._aIAnimatorController;
         m_AnimalHealth = m_HorseAI.GetComponent<AnimalHealth>();
      }

      m_MAnimal = _horse.GetComponent<MAnimal>();
      m_CustomPath = _horse.GetComponent<AnimalCustomPathRootmotion>();

      // Swaps in the plowing camera profile. EndActivity resets the camera to its default.
      _mainCamera.GetComponent<CameraController>().OverrideProfile(_plowingCameraProfile);
      _playerRigidBody = GetComponent<Rigidbody>();

      m_PlayerCollider = GetComponent<Collider>();
   }

   private void SetUpHorse()
   {
      if (m_HorseAI != null)
      {
         // The horse AI and custom path are switched off so the plow input alone moves the horse.
         // EndActivity enables them again.
         m_HorseAI.enabled = false;
         m_HorseAI.OnConnectedWith(m_Plow.gameObject);
         m_HorseAI.Connectee = m_Plow.GetComponent<IJointConnectee>();
      }

      if (m_CustomPath != null)
      {
         m_CustomPath.CanMove = true;
         m_CustomPath.enabled = false;
         m_CustomPath.SetSpeedSetID(1);
      }

      MAnimal mAnimal = _horse.GetComponent<MAnimal>();
      // Turns and places the horse at the plow's PointHorse transform.
      mAnimal.TeleportRot(_pointHorse);

      if (m_HorseAI != null)
      {
         m_HorseAI.StopLeadingAnimal();
         m_HorseAI.OnJoinPlow?.Invoke();
         m_fStarvingAnimalTimer = 0.0f;
      }
   }

   private void SetUpPlayer()
   {
      // Only a plow in Idle is connected here. A plow left Connected by a pause keeps its existing
      // connection.
      if (m_Plow.IsState(Plow.State.Idle))
      {
         m_Plow.ConnectTo(_horse, Plow.State.ConnectedAndDriven);
      }

      InputBasedMovementController movementController = GetComponent<InputBasedMovementController>();

      movementController.enabled = false;
      // Drag damps the strong follow force, so the player does not overshoot the user point.
      // EndActivity resets it to 0.
      _playerRigidBody.drag = 5.0f;
      m_vPreviousPlayerPos = transform.position;
      Inventory.HolsterEquippedItem();
      GUIManager.Instance.Inventory.LockSleepHere = true;
      GUIManager.Instance.Inventory.ShowEquippedSlot(false);
   }

   private void StartPlowing()
   {
      _plowing = true;
      OnPlowStartedEvent?.Invoke();
   }

   public void StopPlowing()
   {
      _plowing = false;
   }

   public void SlowHorse()
   {
      m_fSlowPulse = 1.0f;
   }

   private void UpdateInput()
   {
      Vector2 vInput = Vector2.zero;
      if (ControllerSupport.Instance.IsActive())
      {
         vInput.x = ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
         // The gamepad vertical axis is negated, so pushing the stick forward gives positive y, as
         // the keyboard vertical axis does.
         vInput.y = -ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
      }
      else
      {
         vInput.x = SettingsControls.Instance.GetHorizontalAxis();
         vInput.y = SettingsControls.Instance.GetVerticalAxis();
      }

      // Limit horse movement if the angle between the plow and horse is to sharp
      float fPlowHorseAngle = m_Plow.GetHorseAngle();
      // From 88 degrees between plow and horse, backing up is blocked. Past 90 degrees, steering
      // further toward the side GetHorseDir reports is replaced by walking straight forward. For
      // example, with direction -1, input (0.7, 0) becomes (0, 1).
      if (fPlowHorseAngle >= 88)
      {
         vInput.y = Mathf.Clamp(vInput.y, 0.0f, 1.0f);
         if (fPlowHorseAngle > 90)
         {
            int nDir = m_Plow.GetHorseDir();
            if (nDir == -1)
            {
               if (vInput.x > 0.0f)
               {
                  vInput.y = 1.0f;
                  vInput.x = Mathf.Clamp(vInput.x, -1.0f, 0.0f);
               }
            }
            else if (nDir == 1)
            {
               if (vInput.x < 0.0f)
               {
                  vInput.y = 1.0f;
                  vInput.x = Mathf.Clamp(vInput.x, 0.0f, 1.0f);
               }
            }
         }
      }

      // A starving horse ignores all input, and the player comments when trying to move forward.
      if (m_AnimalHealth.IsStarving())
      {
         if (vInput.y > 0.0f)
         {
            Player.Instance.SpeakAbility.Speak("Plow_AnimalStarving");
         }

         vInput.x = vInput.y = 0.0f;
      }

      // Stop if the horse is either too far away or too close to the plow
      if (m_Plow.GetHorseDistance() >= m_Plow.m_fMaxHorseDistance)
      {
         if (vInput.y > 0.0f)
         {
            vInput.y = 0.0f;
         }
      }
      else if (m_Plow.GetHorseDistance() <= m_Plow.m_fMinHorseDistance)
      {
         if (vInput.y < 0.0f)
         {
            vInput.y = 0.0f;
         }
      }

      // Stop when horse is at border
      if (Player.Instance.IsAtBorder() &&
      // is looking "outside"
      Vector3.Dot(m_MAnimal.transform.forward, Player.Instance.GetBorderDir()) < 0.0f &&
      // and wants to move forward
      vInput.y > 0.0f)
      {
         vInput.y = 0.0f;
      }

      // Assign movement to the horse
      bool isMoving = false;
      // Input is mapped into the plow's own frame and normalized, so diagonal input, for example
      // (1, 1), moves no faster than straight input.
      Vector3 vDir = m_Plow.transform.right * vInput.x + m_Plow.transform.forward * vInput.y;
      if (vDir != Vector3.zero)
      {
         vDir.Normalize();

         m_MAnimal.Move(vDir);

         isMoving = true;
      }
      else
      {
         m_MAnimal.StopMoving();
      }

      // Plowing needs both the plowing toggle and a smoothed speed over 0.1. Its intensity is
      // capped at 0.5, and rolling at 1.
      m_Plow.SetPlowing(_plowing && m_fSmoothSpeed > 0.1f, Mathf.Clamp(m_fSmoothSpeed, 0.0f, 0.5f));
      m_Plow.SetRolling(m_fSmoothSpeed > 0.1f, Mathf.Clamp(m_fSmoothSpeed, 0.0f, 1.0f));
      m_Plow.SetMovement(isMoving);

      m_fTurning = vInput.x;
   }

   private void InteractionsUpdate()
   {
      // The list is rebuilt every frame, so the first entry always matches the current plowing
      // toggle.
      System.Collections.Generic.List<Interaction> interactions =
      new System.Collections.Generic.List<Interaction>();

      if (_plowing)
      {
         interactions.Add(new Interaction("Stop Plowing", GetType(),
         this.gameObject, StopPlowing));
      }
      else
      {
         interactions.Add(new Interaction("Start Plowing", GetType(),
         this.gameObject, StartPlowing));
      }

      interactions.Add(new Interaction("End", GetType(),
      this.gameObject, FinishActivity));
      // Leave pauses the activity and keeps the horse hitched. End finishes it and unhitches.
      interactions.Add(new Interaction("Leave", GetType(),
      this.gameObject, PauseActivity));

      GUIInteractions.Instance.SetInteractions(interactions);
   }

   private void UpdatePlayerFollowing()
   {
      Vector3 direction = (m_Plow.UserTransform.position - transform.position);
      direction.y = 0.0f;
      float distanceToUserPosition = direction.magnitude;
      // Under 0.15 units of horizontal offset, no pull is applied. Beyond that, the force grows
      // with the offset times 4000, with height ignored.
      if (distanceToUserPosition > 0.15f)
      {
         _playerRigidBody.AddForce(direction * m_fDistForceMul);

      }
      // An extra downward force of mass times 10 keeps the player pressed to the ground while
      // being pulled.
      _playerRigidBody.AddForce(_playerRigidBody.mass * 10.0f * Vector3.down);

      Vector3 toward = m_Plow.UserTransform.forward;
      transform.rotation = Quaternion.Lerp(transform.rotation,
      Quaternion.LookRotation(toward.normalized, Vector3.up), Time.smoothDeltaTime * 10.0f);

      float distance = Vector3.Distance(m_vPreviousPlayerPos, transform.position);
      m_vPreviousPlayerPos = transform.position;

      // Example: moving 0.02 units in a 0.02-second step gives 1 unit per second. The lerp factor
      // of smoothDeltaTime * 50 makes the smoothed value follow it quickly.
      float actualSpeed = distance / Time.fixedDeltaTime;
      m_fSmoothSpeed = Mathf.Lerp(m_fSmoothSpeed, actualSpeed, Time.smoothDeltaTime * 50.0f);

      _playerAnimator.SetFloat(_speedFloatAnimator, m_fSmoothSpeed * 0.4f);

      // A player pulled too far from the user point, past the plow's leave distance, pauses the
      // activity and leaves the horse hitched.
      if (distanceToUserPosition > m_Plow.m_fLeaveDistance)
      {
         PauseActivity();
      }
   }

   private void OnDisable()
   {
      // The _horse guard keeps EndActivity from running twice. EndActivity clears the field first,
      // then destroys this component, which fires OnDisable again.
      if (_horse)
      {
         EndActivity();
      }
   }

   public override void EndActivity()
   {
      // Cleared first so the OnDisable triggered by the Destroy at the end does not run
      // EndActivity again.
      _horse = null;
      FinalIkInteractionSystem.ResumeAll();

      StopPlowing();
      m_Plow.SetPlowing(false, 0.0f);
      m_Plow.SetRolling(false, 0.0f);
      m_Plow.SetMovement(false);

      InputBasedMovementController movementController = GetComponent<InputBasedMovementController>();

      movementController.enabled = true;

      if (m_MAnimal)
      {
         if (m_HorseAI != null)
         {
            m_HorseAI.enabled = true;
            if (m_Plow.IsState(Plow.State.Idle))
            {
               m_HorseAI.OnDisconnected();
            }
         }

         if (m_CustomPath != null)
         {
            m_CustomPath.enabled = true;
         }
      }

      // The plow state set by FinishActivity or PauseActivity decides the outcome. Idle fully
      // disconnects the horse and returns its AI to normal, while Connected leaves it hitched and
      // standing still.
      if (m_Plow.IsState(Plow.State.Idle))
      {
         if (m_HorseAI)
         {
            m_HorseAI.Mode = AIAnimal2_0.SystemMode.Normal;
            m_HorseAI.OnDisconnectPlow?.Invoke();
            m_HorseAI.Connectee = null;
         }

         m_Plow.Disconnect();
      }
      else if (m_Plow.IsState(Plow.State.Connected))
      {
         if (m_HorseAI)
         {
            m_HorseAI.Mode = AIAnimal2_0.SystemMode.StayStill;
         }
      }
      else
      {
         Debug.Log("This should not happen...");
      }

      _playerRigidBody.drag = 0.0f;
      m_Plow.ConnectHorseActivity = null;

      // Inventory sleep and the equipped slot are restored only when no checkpoint is active.
      if (GameManager.Instance.CurrentCheckpoint == Checkpoint.None)
      {
         GUIManager.Instance.Inventory.LockSleepHere = false;
         GUIManager.Instance.Inventory.ShowEquippedSlot(true);
      }

      base.EndActivity();

      // The camera is reset and pointed back at the player after base.EndActivity has run.
      CameraController.Instance.ResetToDefault();

      CameraController.Instance.Set(transform);

      Destroy(this);
   }

   /// <summary>
   /// Immediately finish the activity
   /// </summary>
   public void FinishActivity()
   {
      if (_plowing)
      {
         StopPlowing();
      }

      // Idle tells EndActivity to unhitch the horse and disconnect the plow.
      m_Plow.SetState(Plow.State.Idle);
      EndActivity();
   }

   /// <summary>
   /// Stops the activity, but leaves the plow and horse where they are to continue plowing later
   /// </summary>
   public void PauseActivity()
   {
      if (_plowing)
      {
         StopPlowing();
      }

      // Connected tells EndActivity to keep the horse hitched and make its AI stay still.
      m_Plow.SetState(Plow.State.Connected);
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

   public override void OnFastTravelTo(Transform tTarget)
   {
      base.OnFastTravelTo(tTarget);

      // The plow is moved to the target first, and the horse and player are moved by the same
      // offset. Both are then lined up on the target's forward axis at their previous distances:
      // the horse ahead of the plow and the player behind it. For example, a horse 3 units from
      // the plow ends up 3 units ahead along the target's forward.
      Vector3 oldHorsePosition = m_HorseAI.transform.position;

      Vector3 oldPlowPosition = m_Plow.transform.position;
      m_Plow.transform.position = tTarget.position;
      Vector3 deltaPlowPosition = m_Plow.transform.position - oldPlowPosition;

      m_HorseAI.GetComponent<MAnimal>().Teleport(oldHorsePosition + deltaPlowPosition);
      base.transform.position += deltaPlowPosition;

      m_Plow.transform.forward = tTarget.forward;

      Vector3 deltaHorse = m_HorseAI.transform.position - m_Plow.transform.position;
      m_HorseAI.transform.position = m_Plow.transform.position +
      m_Plow.transform.forward * deltaHorse.magnitude;
      m_HorseAI.transform.forward = m_Plow.transform.forward;

      deltaHorse = base.transform.position - m_Plow.transform.position;
      base.transform.position = m_Plow.transform.position -
      m_Plow.transform.forward * deltaHorse.magnitude;
      base.transform.forward = m_Plow.transform.forward;

      CameraController.Instance.Set(tTarget);
   }
}
