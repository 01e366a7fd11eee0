/*
 * Runs the player's use of a ladder as a small state machine. StartActivity picks the nearer end,
 * freezes the ladder's physics and enters ClosingToLadder, which teleports the player to that end
 * and at once switches to GettingReady. FixedUpdate then advances the current state: GettingReady
 * slides onto the ladder's lowest or highest player point, Climbing moves in 1.05-unit steps on
 * input, and Ending slides off to an end. While idle on the ladder, a camera raycast decides
 * whether the space action leaves onto a surface or just drops off, and offers container or sign
 * interactions. EndActivity restores the ladder and the player's components, then destroys this
 * component.
 */
using UnityEngine;

public class ClimbLadderActivity : Activity
{
   private enum State
   {
      None,
      ClosingToLadder,
      GettingReady,
      Climbing,
      Ending
   }

   private enum ClimbingState
   {
      Idle,
      ClimbingUp,
      ClimbingDown
   }

   /// <summary>
   /// Rate for the GettingReady and Ending slides. Their fraction grows by deltaTime * 5, so each
   /// slide takes about 0.2 seconds of fixed steps.
   /// </summary>
   private const float SPEED = 5.0f;

   /// <summary>
   /// Rate for one climbing step, set from the inventory in StartActivity. It is clamped to 0.5..1,
   /// so one 1.05-unit step takes between 2 seconds and 1 second.
   /// </summary>
   private float m_fSpeedMul = 1.0f;

   private Ladder _ladder;
   private Footsteps _footsteps;

   private Transform _ladderBottom;
   private Transform _ladderTop;

   private CameraController _cameraController;

   private Collider _collider;

   private SpeakAbility _speaking;
   private SettingsControls _settingsControls;

   private float _howFarOnTheRoad;

   /// <summary>
   /// Only ever set to zero, right before Ending or a drop. InitEnding picks the ladder end from
   /// it.
   /// </summary>
   private float _climbingLadderCurrentNormalizedHeight;
   /// <summary>
   /// True when the player starts at least as close to the top as to the bottom, so ties go to the
   /// top. It decides where to teleport, which ladder point to approach and the animator's from-top
   /// flag.
   /// </summary>
   private bool _isStartingFromTop;

   private State _currentState;

   /// <summary>
   /// Animator parameter ids are hashed once here, so no strings are looked up on each frame.
   /// </summary>
   private int _isClimbingLadderBoolAnimator = Animator.StringToHash("IsClimbingLadder");
   private int _isClimbingLadderFromTopBoolAnimator = Animator.StringToHash("IsClimbingLadderFromTop");
   private int _climbingNormalFloatAnimator = Animator.StringToHash("ClimbingLadderCurrentNormalizedHeight");

   private int _climbLadderDirFloatAnimator = Animator.StringToHash("ClimbingLadderDirection");

   private void FixedUpdate()
   {
      // While any GUI window is open, the whole state machine stops, including a slide or step
      // already under way. It picks up from the same fraction once the window closes.
      if (GUIManager.Instance.IsAnyWindowOpened)
      {
         return;
      }

      switch (_currentState)
      {
         case State.GettingReady:
            UpdateGettingReady();
            break;
         case State.Climbing:
            UpdateClimbing();
            break;
         case State.Ending:
            UpdateEnding();
            break;
         case State.None:
         case State.ClosingToLadder:
         default:
            break;
      }
   }

   public override void StartActivity(Interaction interaction)
   {
      if (Player.Instance.ActivityPresetsByActivityType.ContainsKey(interaction.ActivityType))
         this.ActivityPreset = Player.Instance.ActivityPresetsByActivityType[interaction.ActivityType];
      else
         this.ActivityPreset = null;

      _ladder = interaction.InteractionTarget.GetComponent<Ladder>();
      _ladderBottom = _ladder.Bottom;
      _ladderTop = _ladder.Top;

      _cameraController = CameraController.Instance;

      _collider = _ladder.GetComponent<Collider>();
      _speaking = GetComponent<SpeakAbility>();

      // Show space utilization action
      GUIInteractions.Instance.SetupSpaceAction("LeaveLadder");

      // Compares the player's position with both ladder ends to choose the starting end. The state
      // machine then teleports there.
      float distanceFromBottom = Vector3.Distance(transform.position, _ladderBottom.position);
      float distanceFromTop = Vector3.Distance(transform.position, _ladderTop.position);
      _isStartingFromTop = distanceFromBottom < distanceFromTop ? false : true;

      if (_howFarOnTheRoad == 1.0f)
         transform.Rotate(0.0f, 180.0f, 0.0f);

      // The ladder is made kinematic, inactive and collider-free while in use, so it can't be
      // knocked over or pushed by the climbing player. EndActivity undoes all three.
      _ladder.GetComponent<Rigidbody>().isKinematic = true;
      _ladder.LadderActive = false;
      _ladder.EnableColliders(false);

      // Example: an inventory multiplier of 0.4 gives 0.8. Anything at or above 0.5 gives the full
      // 1.0, and anything at or below 0.25 gives the floor of 0.5.
      m_fSpeedMul = Mathf.Clamp(Inventory.GetMovementSpeedMul()*2, 0.5f, 1.0f);

      SetState(State.ClosingToLadder);

      _settingsControls = SettingsControls.Instance;

      // Automatic footsteps stay off while on the ladder. Climbing plays one wooden footstep per
      // step instead, and EndActivity turns them back on.
      _footsteps = GetComponent<Footsteps>();
      _footsteps.enabled = false;
   }

   public override void EndActivity()
   {
      base.EndActivity();

      Animator.SetBool(_isClimbingLadderBoolAnimator, false);

      FinalIkGrounder.enabled = true;
      InputBasedMovementController.enabled = true;

      Rigidbody.isKinematic = false;

      // Gives the ladder back its physics, colliders and active flag, which StartActivity took
      // away.
      _ladder.GetComponent<Rigidbody>().isKinematic = false;
      _ladder.EnableColliders(true);
      _ladder.LadderActive = true;

      // Keeps only the yaw, so any tilt taken from the ladder transforms does not stay on the
      // player after climbing.
      Rigidbody rb = GetComponent<Rigidbody>();
      rb.MoveRotation(Quaternion.Euler(
      0, rb.transform.localEulerAngles.y, 0));

      GUIInteractions.Instance.ShowSpaceAction(false);

      _footsteps.enabled = true;

      // The activity is a one-shot component: each ladder use adds a new instance, and it removes
      // itself here.
      Destroy(this);
   }

   // STATES
   private void SetState(State state)
   {
      // The state is stored before its Init runs, because an Init may call SetState again.
      // ClosingToLadder does this, and it ends with _currentState set to GettingReady within the
      // same call.
      _currentState = state;

      switch (state)
      {
         case State.ClosingToLadder:
            InitClosintToLadder();
            break;
         case State.GettingReady:
            InitGettingReady();
            break;
         case State.Climbing:
            InitClimbing();
            break;
         case State.Ending:
            InitEnding();
            break;
         case State.None:
         default:
            break;
      }
   }

   // STATE - CLOSING
   private void InitClosintToLadder()
   {
      Player player = GetComponent<Player>();

      // Puts the player exactly on the chosen ladder end (Top or Bottom). GettingReady then slides
      // from there to the matching climbing point.
      if (_isStartingFromTop)
      {
         player.Teleport(_ladderTop.position, _ladderTop.rotation);
      }
      else
      {
         player.Teleport(_ladderBottom.position, _ladderBottom.rotation);
      }

      SetState(State.GettingReady);
   }

   // STATE - GETTING READY
   private Vector3 gettingReadyFromPosition;
   private Vector3 gettingReadyToPosition;
   private float gettingReadyFracJurney;

   private void InitGettingReady()
   {
      // Ground IK, input movement and rigidbody physics are switched off, so that only the lerps
      // in this class move the transform while on the ladder.
      FinalIkGrounder.enabled = false;
      InputBasedMovementController.enabled = false;

      Rigidbody.isKinematic = true;

      if (_isStartingFromTop)
      {
         gettingReadyToPosition = _ladder.HighestPlayerTransform.position;
         transform.rotation = _ladder.HighestPlayerTransform.rotation;
      }
      else
      {
         gettingReadyToPosition = _ladder.LowestPlayerTransform.position;
         transform.rotation = _ladder.LowestPlayerTransform.rotation;
      }

      // The slide starts from wherever the teleport left the player. The rotation is already
      // snapped to the target point.
      gettingReadyFromPosition = transform.position;
      gettingReadyFracJurney = 0.0f;

      Animator.SetBool(_isClimbingLadderFromTopBoolAnimator, _isStartingFromTop);
      Animator.SetBool(_isClimbingLadderBoolAnimator, true);
   }

   private void UpdateGettingReady()
   {
      // The lerp uses the fraction from before this step's increment, so the frame that reaches 1
      // still places the player by the previous fraction before Climbing begins.
      transform.position = Vector3.Lerp(gettingReadyFromPosition, gettingReadyToPosition,
      gettingReadyFracJurney);

      gettingReadyFracJurney += Time.deltaTime * SPEED;

      if (gettingReadyFracJurney >= 1.0f)
      {
         gettingReadyFracJurney = 1.0f;
         SetState(State.Climbing);
      }
   }

   // STATE - CLIMBING
   private ClimbingState currentClimbingState;
   private Vector3 fromPosition;
   private Vector3 toPosition;
   private float fracJurney;

   private void InitClimbing()
   {
      FinalIkGrounder.enabled = false;
      InputBasedMovementController.enabled = false;

      Rigidbody.isKinematic = true;

      // From and to start equal, so the per-frame lerp in UpdateClimbing does not move the player
      // until a step is requested.
      fromPosition = transform.position;
      toPosition = transform.position;
      fracJurney = 0.0f;

      currentClimbingState = ClimbingState.Idle;
   }

   private void UpdateClimbing()
   {
      float distanceFromTop = Vector3.Distance(transform.position,
      _ladder.HighestPlayerTransform.position);
      float distanceFromBottom = Vector3.Distance(transform.position,
      _ladder.LowestPlayerTransform.position);

      // New input is read only while idle. A step that has started always runs to its end before
      // the next one can begin.
      if (currentClimbingState == ClimbingState.Idle)
      {
         // On the gamepad, pushing the left stick up reads below -0.5, so it counts as up along
         // with MoveForward.
         if (_settingsControls.IsInputAction(SettingsControls.InputAction.MoveForward)
         || ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_V) < -0.5f)
         {
            // Within 0.5 units of the highest climbing point, further up-input is ignored and the
            // player stays idle.
            if (distanceFromTop < 0.5f)
            {
               currentClimbingState = ClimbingState.Idle;
            }
            else
            {
               currentClimbingState = ClimbingState.ClimbingUp;
               fromPosition = transform.position;
               // Each step moves 1.05 units along the player's own up axis, which follows the
               // ladder's slant set in InitGettingReady.
               toPosition = (transform.position + transform.up * 1.05f);
               fracJurney = 0.0f;

               _footsteps.PlayFootstepWalk("Wood");
            }
         }
         else if (_settingsControls.IsInputAction(SettingsControls.InputAction.MoveBackwards)
         || ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_V) > 0.5f)
         {
            // Pressing down within 0.5 units of the lowest point leaves the ladder. The normalized
            // height is zeroed first, so Ending heads for the Bottom, and the return skips the
            // step lerp below.
            if (distanceFromBottom < 0.5f)
            {
               currentClimbingState = ClimbingState.Idle;
               _climbingLadderCurrentNormalizedHeight = 0;
               Animator.SetFloat(_climbingNormalFloatAnimator, 0.0f);

               SetState(State.Ending);

               return;
            }

            currentClimbingState = ClimbingState.ClimbingDown;
            fromPosition = transform.position;
            toPosition = (transform.position - transform.up * 1.05f);
            fracJurney = 0.0f;

            _footsteps.PlayFootstepWalk("Wood");
         }

         // Runs each idle frame, so the leave/jump choice and the aimed container or sign follow
         // the camera.
         CheckIfLeavingPossible();

         GUIInteractions.Instance.ShowSpaceAction(true);

         // A container takes priority over a sign. Only when neither is aimed at does the space
         // action show either LeaveLadder or JumpOff.
         if (m_StorageObject)
            GUIInteractions.Instance.SetInteraction(new Interaction("Open", typeof(OpeningItemContainerActivity), m_StorageObject.gameObject, OpenStorageContainer));
         else if (m_Sign)
            GUIInteractions.Instance.SetInteraction(new Interaction("EditSign", typeof(SetSignTextActivity), m_Sign.gameObject, EditSign));
         else
         {
            GUIInteractions.Instance.ClearInteractions("Ladder");
            if (m_bCanLeave)
               GUIInteractions.Instance.SetupSpaceAction("LeaveLadder");
            else
               GUIInteractions.Instance.SetupSpaceAction("JumpOff");
         }

         // The additional use key leaves onto the raycast surface when one was found, and
         // otherwise drops off in place. The return skips the step lerp because the activity has
         // ended.
         if (_settingsControls.IsInputActionDown(SettingsControls.InputAction.UseItemAdditional))
         {
            if (m_bCanLeave)
               Leave();
            else
               Drop();
            return;
         }
      }

      // Runs in every Climbing frame. Once a step has finished, the fraction sits at 1 and from
      // and to no longer change, so the position stays still.
      transform.position = Vector3.Lerp(fromPosition, toPosition, fracJurney);

      // Example: with m_fSpeedMul 0.8, the fraction reaches 1 after 1.25 seconds, and the state
      // returns to Idle.
      fracJurney += Time.deltaTime * m_fSpeedMul;

      if (fracJurney >= 1.0f)
      {
         fracJurney = 1.0f;
         currentClimbingState = ClimbingState.Idle;
      }

      // The animator direction is 1 for up, 0 for idle and -1 for down.
      if (currentClimbingState == ClimbingState.ClimbingUp)
      {
         Animator.SetFloat(_climbLadderDirFloatAnimator, 1.0f);
      }
      else if (currentClimbingState == ClimbingState.Idle)
      {
         Animator.SetFloat(_climbLadderDirFloatAnimator, 0.0f);
      }
      else if (currentClimbingState == ClimbingState.ClimbingDown)
      {
         Animator.SetFloat(_climbLadderDirFloatAnimator, -1.0f);
      }
   }

   public void OpenStorageContainer()
   {
      // Hands control to the container activity. The aimed object is checked again because it may
      // have been destroyed since the raycast.
      if (m_StorageObject)
         Player.Instance.ForceSetActivity(typeof(OpeningItemContainerActivity), m_StorageObject.gameObject);
   }

   public void EditSign()
   {
      if (m_Sign)
         Player.Instance.ForceSetActivity(typeof(SetSignTextActivity), m_Sign.gameObject);
   }

   // STATE - ENDING
   private Vector3 endingReadyFromPosition;
   private Vector3 endingReadyToPosition;
   private float endingReadyFracJurney;

   private void InitEnding()
   {
      Animator.SetBool(_isClimbingLadderBoolAnimator, false);

      endingReadyFromPosition = transform.position;

      // Heights below 0.5 send the player to the Bottom transform, and all others to the Top.
      if (_climbingLadderCurrentNormalizedHeight < 0.5f)
      {
         endingReadyToPosition = _ladder.Bottom.position;
      }
      else
      {
         endingReadyToPosition = _ladder.Top.position;
      }

      endingReadyFracJurney = 0.0f;
   }

   private void UpdateEnding()
   {
      transform.position = Vector3.Lerp(endingReadyFromPosition, endingReadyToPosition,
      endingReadyFracJurney);

      // Once the slide reaches the end, the state is set to None before EndActivity, so
      // FixedUpdate does nothing more while the component waits to be destroyed.
      endingReadyFracJurney += Time.deltaTime * SPEED;

      if (endingReadyFracJurney >= 1.0f)
      {
         endingReadyFracJurney = 1.0f;
         SetState(State.None);
         EndActivity();
      }
   }
   Item m_StorageObject = null;
   private SignText m_Sign = null;
   private Vector3 m_vLeavePoint = Vector3.zero;
   private bool m_bCanLeave = false;
   private void CheckIfLeavingPossible()
   {
      // All three results are reset first, so nothing found in an earlier frame is kept when the
      // ray now misses.
      m_bCanLeave = false;
      m_Sign = null;
      m_StorageObject = null;

      // A 2.5-unit ray from the camera along its view, hitting only walkable layers and skipping
      // triggers.
      RaycastHit[] hits = Physics.RaycastAll(_cameraController.transform.position, _cameraController.transform.forward, 2.5f, (int)InputBasedMovementController.Walkable, QueryTriggerInteraction.Ignore);
      if (hits.Length == 0)
         return;

      RaycastHit ray = Utils.GetClosestRaycastHit(ref hits);
      // A surface tilted under 50 degrees from horizontal counts as standable. The leave point is
      // raised 0.4 units above the hit so the player is not placed inside it.
      if (Vector3.Angle(Vector3.up, ray.normal) < 50)
      {
         m_vLeavePoint = ray.point + Vector3.up * 0.4f;
         m_bCanLeave = true;
      }

      m_StorageObject = ray.collider.GetComponent<Item>();
      // An item counts only if its data marks it as a container.
      if (m_StorageObject && !m_StorageObject.ItemData.IsContainer)
         m_StorageObject = null;

      if (CameraController.Instance.AimedAt)
         m_Sign = CameraController.Instance.AimedAt.GetComponent<BarSignboard>();
   }

   private void Leave()
   {
      if (!m_bCanLeave)
         return;

      // Drop ends the activity first. Unity delays Destroy until the end of the frame, so the move
      // to the leave point below still runs.
      Drop();
      GetComponent<Transform>().position = m_vLeavePoint;
   }

   private void Drop()
   {
      // Ends the climb where the player is, with no slide to an end, by resetting the climbing
      // animator values and going straight to EndActivity.
      currentClimbingState = ClimbingState.Idle;
      _climbingLadderCurrentNormalizedHeight = 0;
      Animator.SetFloat(_climbingNormalFloatAnimator, 0.0f);

      Animator.SetBool(_isClimbingLadderBoolAnimator, false);

      SetState(State.None);
      EndActivity();
   }
}
