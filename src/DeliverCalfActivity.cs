/*
 * Runs a calf-delivery minigame on a cow. StartActivity freezes the player and the cow, spawns the
 * calf from the preset under a new parent on the cow, and places the player behind the cow. It
 * then builds the camera poses. Update eases the camera into place (CameraSet), then in Gameplay
 * turns holding the use action into pulling power. That power advances _deliverLerp, which drives
 * the calf, the camera and the progress bar. Holding too long makes the calf angry, which stalls
 * progress and shakes it. Full progress calls Success. EndActivity restores the cow and player,
 * releases the calf into the world, and destroys the parent and this component.
 */
using UnityEngine;

public class DeliverCalfActivity : Activity
{
  /// <summary>
  /// CameraSet is the default value, so a new activity starts by easing the camera in.
  /// </summary>
  public enum StateOfActivity
  {
    CameraSet,
    Gameplay
  }

  public override void StartActivity(Interaction interaction)
  {
    base.StartActivity(interaction);
    // Both helpers fill the fields that every later step in StartActivity uses.
    GetComponentFromPlayer();
    GetComponentCow(interaction);
    _guiProgressBar = GUIProgressBar.Instance;
    // Player is held by the static stop flag and a kinematic body; EndActivity releases both.
    InputBasedMovementController.ForceStopMovement = true;
    _rigidBodyPlayer.isKinematic = true;
    GetComponent<Animator>().SetFloat(_speedFloatAnimator, 0f);
    // The cow is frozen in the same way: AI in StayStill and then disabled, path following off,
    // kinematic body, and zeroed animator parameters.
    _aiCow.Mode = AIAnimal2_0.SystemMode.StayStill;
    _aiCow.enabled = false;
    _cow.GetComponent<CustomAIPath>().enabled = false;
    _rigidbodyCow.isKinematic = true;
    _cowAnimator.SetInteger(_animerIntAnimator, 0);
    _cowAnimator.SetFloat(_speedFloatAnimator, 0);
    _cowAnimator.SetFloat(_rotFloatAnimator, 0);
    if (ActivityPreset is DeliverCalfActivityPreset deliverCalfActivityPreset)
    {
      // The calf sits under its own parent at the cow's origin, so CameraShakeUpdate can jitter
      // the parent while the calf's local position follows the delivery progress.
      _calfParent = new GameObject("Calf parent");
      _calfParent.transform.SetParent(_cow.transform);
      _calfParent.transform.localPosition = Vector3.zero;
      _calfParent.transform.localRotation = Quaternion.Euler(Vector3.zero);
      _calf = Instantiate(deliverCalfActivityPreset.Calf, _calfParent.transform);
      _calfAnimator = _calf.GetComponent<Animator>();
      _calfAnimator.runtimeAnimatorController = deliverCalfActivityPreset.CalfDelivery;
      _runtimeControllerOrdinaryCalf = deliverCalfActivityPreset.CalfOrdinaryController;
    }
    CalfSetup();
    // Player stands 1.3 units behind the cow along its negative forward.
    var cowTopOffset = _cow.transform.forward * -1.3f;
    var positionForPlayer = _cow.transform.position + cowTopOffset;
    transform.position = positionForPlayer;
    // Sound timers start full, so the first groan or cow sound waits out its interval.
    _timeLeftPlayerSound = _timerPlayerSound;
    _timeLelftSoundCow = _timerCowSound;
    // Lets the cow's Animator run for 0.1 s with the parameters just zeroed before it is switched
    // off. EndActivity cancels this call if the activity ends first.
    Invoke("DisableCowAnimator", 0.1f);
    // Run after the player is placed, because every camera pose is derived from the player's
    // position.
    CameraSetup();
  }

  private void Update()
  {
    switch (state)
    {
      case StateOfActivity.CameraSet:
        {
          // Eases by deltaTime × 1.6 each frame. The setup ends once the camera is within 0.005
          // units and 0.1° of its target pose.
          float cameraLerp = 1.6f;
          _cameraController.transform.position =
            Vector3.Lerp(
              _cameraController.transform.position,
              _endCameraPositionSetup,
              Time.deltaTime * cameraLerp);

          _cameraController.transform.rotation =
            Quaternion.Lerp(
              _cameraController.transform.rotation,
              _cameraEndRotation,
              Time.deltaTime * cameraLerp);
          const float
            positionPrecision = 0.005f,
            rotationPrecision = 0.1f;

          var isPositionEqual = Vector3.Distance(_cameraController.transform.position, _endCameraPositionSetup) <
            positionPrecision;

          var isRotationEqual = Quaternion.Angle(_cameraController.transform.rotation, _cameraEndRotation) <
            rotationPrecision;

          var isBoth = isPositionEqual && isRotationEqual;
          if (isBoth)
          {
            // Progress bar stays visible for the whole gameplay phase until EndActivity fades it
            // out.
            _guiProgressBar.ProgressMode = GUIProgressBar.Mode.Stay;
            state = StateOfActivity.Gameplay;
          }

          break;
        }

      case StateOfActivity.Gameplay:
        GUIInteractions.Instance.SetupLMBAction("Pull");
        GUIInteractions.Instance.ShowLMBAction(true);

        _timeLeftAngry -= Time.deltaTime;
        _timeLeftPlayerSound -= Time.deltaTime;
        _timeLelftSoundCow -= Time.deltaTime;

        if (_timeLeftAngry < 0.0f)
        {
          _isAngry = false;
        }

        // Previous power is kept so the groan below plays only while power is rising.
        var prevPower = _power;

        if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
        {
          // While held, anger grows 0.5 per second, so 2 s of holding from calm reaches 1. Power
          // grows 2.5 per second up to 0.9, which it reaches after 0.36 s. At full power, progress
          // gains 0.9 × 0.23 ≈ 0.207 per second, about 4.8 s of calm pulling from 0 to 1.
          _calfAngriness += Time.deltaTime * _calfAngrySpeed;
          _power += Time.deltaTime * _speedPowerUp;
          _power = Mathf.Clamp(_power, 0, _maxPower);

          // An angry calf gives no progress, and pulling keeps renewing the anger timer.
          if (_isAngry == false)
            _deliverLerp += Time.deltaTime * _power * 0.23f;
          else ActivateAngry();
        }
        else
        {
          // Releasing lowers anger by 0.5 per second and power by 3 per second, so 0.9 power
          // drains in 0.3 s.
          _calfAngriness -= Time.deltaTime * _calfAngrySpeed;
          _power -= Time.deltaTime * _speedPowerDown;
          _power = Mathf.Clamp(_power, 0, _maxPower);
        }

        var powerFraction = (_power / _maxPower);
        // Groans while the power fraction is between 0.3 and 0.8 (power 0.27 to 0.72), power is
        // rising, and at least 0.6 s has passed since the last groan.
        if (powerFraction >= 0.3f && powerFraction <= 0.8f && _timeLeftPlayerSound < 0f)
          if (prevPower < _power)
          {
            _timeLeftPlayerSound = _timerPlayerSound;
            Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("groans", -11f);
          }

        // Camera pitch follows power: fraction 0 gives the setup rotation and fraction 1 gives the
        // rotation pitched by -45°.
        _cameraController.transform.rotation = Quaternion.Lerp(_cameraEndRotation, _cameraPowerRot, powerFraction);

        // Clamping first lets the equality test below reach exactly 1 once anger overshoots.
        _calfAngriness = Mathf.Clamp01(_calfAngriness);
        if (_calfAngriness == 1f)
        {
          ActivateAngry();
        }

        // Clamped so that the check for exactly 1.0 can succeed and trigger Success.
        _deliverLerp = Mathf.Clamp01(_deliverLerp);
        // Calf slides one unit back along its parent's z axis, and the camera moves from the setup
        // point to 0.6 units further behind the cow.
        _calf.transform.localPosition = Vector3.Lerp(_calfStartPos, _calfEndPos, _deliverLerp);
        _cameraController.transform.position =
          Vector3.Lerp(_endCameraPositionSetup, _endCameraPositionGame, _deliverLerp);
        _guiProgressBar.SetAmount(_deliverLerp);

        if (_deliverLerp == 1.0f)
        {
          Success();
        }

        CameraShakeUpdate();
        break;
    }
  }

  public override void EndActivity()
  {
    base.EndActivity();
    // Runs on success and on any other end, so the progress bar is faded out either way.
    _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
    // Stops a pending DisableCowAnimator from switching the cow's animator off again after it is
    // restored.
    CancelInvoke("DisableCowAnimator");
    _cowAnimator.enabled = true;
    GUIInteractions.Instance.ShowLMBAction(false);
    InputBasedMovementController.ForceStopMovement = false;
    _rigidBodyPlayer.isKinematic = false;
    _aiCow.enabled = true;
    _aiCow.Mode = AIAnimal2_0.SystemMode.Normal;
    // Rebind resets the cow's Animator after it was disabled and its tail posed by hand.
    _cow.GetComponent<Animator>().Rebind();
    _rigidbodyCow.isKinematic = false;
    _cow.GetComponent<CustomAIPath>().enabled = true;
    _aiCow.EndPregnant();
    // Calf is released as an ordinary animal: random sex, its ordinary controller, unparented
    // while keeping its world pose, placed 1.5 units to the cow's right, with physics and AI on.
    _calf.GetComponent<AICowV2_0>().RanomizeSex();
    _calfAnimator.runtimeAnimatorController = _runtimeControllerOrdinaryCalf;
    _calf.transform.SetParent(DynamicsHolder.Instance.transform, true);
    _calf.transform.position = _cow.transform.position + _cow.transform.right * 1.5f;
    _calf.GetComponent<Rigidbody>().isKinematic = false;
    _calf.GetComponent<AICowV2_0>().enabled = true;
    _calfAnimator.enabled = true;
    // Destroyed only after the calf has been moved out, so the calf is not destroyed with it.
    Destroy(_calfParent);
    Destroy(this);
  }

  private void Success()
  {
    // Returns the calf from the 0.65 scale set in CalfSetup to full size.
    _calf.transform.localScale = Vector3.one;
    EndActivity();
  }

  private void CameraShakeUpdate()
  {
    // Oscillates the calf parent along its right direction between ±0.001 × _yPosLevelLerp,
    // flipping _left whenever it arrives. At level 1 it moves 0.03 units per second, so each 0.002
    // swing takes about 0.067 s.
    var fDistanceLerp = 0.001f * _yPosLevelLerp;
    Vector3
      position = _calfParent.transform.localPosition,
      finalPosition = Vector3.zero,
      vRight = _calfParent.transform.worldToLocalMatrix.MultiplyVector(_calfParent.transform.right);
    if (_left)
      finalPosition -= vRight * fDistanceLerp;
    else finalPosition += vRight * fDistanceLerp;

    const float AngryshakingSpeed = 1f;
    const float AngryShakingBlendSpeed = 2f;
    // Level rises to 1 over one second of anger and falls back just as fast. The calf animator
    // blend changes at 2 per second and is clamped to 0..1.
    if (_isAngry)
    {
      _yPosLevelLerp = Mathf.MoveTowards(_yPosLevelLerp, 1f, Time.deltaTime * AngryshakingSpeed);
      _shakingBlend += Time.deltaTime * AngryShakingBlendSpeed;
    }
    else
    {
      _yPosLevelLerp = Mathf.MoveTowards(_yPosLevelLerp, 0f, Time.deltaTime * AngryshakingSpeed);
      _shakingBlend -= Time.deltaTime * AngryShakingBlendSpeed;
    }

    _shakingBlend = Mathf.Clamp(_shakingBlend, 0f, 1f);

    _calfAnimator.SetFloat(_blendFloatAnimator, _shakingBlend);

    position =
      Vector3.MoveTowards(
        position,
        finalPosition,
        Time.deltaTime * _yPosLevelLerp * 0.03f);

    _calfParent.transform.localPosition = position;
    // Reversal threshold: within 1e-5 of the target, the shake heads the other way.
    if (Vector3.Distance(position, finalPosition) < 1e-05f)
    {
      _left = !_left;
    }
  }

  /// <summary>
  /// Sets anger for 1.2 s from now and plays a cow sound at most once per 4 s.
  /// </summary>
  private void ActivateAngry()
  {
    _isAngry = true;
    _timeLeftAngry = _timerAngry;
    if (_timeLelftSoundCow < 0.0f)
    {
      _timeLelftSoundCow = _timerCowSound;
      _aiCow.PlayRandomSoundNow(true);
    }
  }

  private void GetComponentFromPlayer()
  {
    _cameraController = CameraController.Instance;
    _rigidBodyPlayer = GetComponent<Rigidbody>();
  }

  private void GetComponentCow(Interaction interaction)
  {
    _cow = interaction.InteractionTarget;

    _aiCow = _cow.GetComponent<AICowV2_0>();

    _rigidbodyCow = _cow.GetComponent<Rigidbody>();

    _cowAnimator = _cow.GetComponent<Animator>();
  }

  /// <summary>
  /// Switches off the cow's Animator and sets a fixed local pose on the tail transform and its six
  /// first-child descendants. The tail therefore needs at least six nested first children.
  /// </summary>
  private void DisableCowAnimator()
  {
    _cowAnimator.enabled = false;
    var ik = _aiCow.Tail;
    var i2 = ik.GetChild(0);
    var i3 = i2.GetChild(0);
    var i4 = i3.GetChild(0);
    var i5 = i4.GetChild(0);
    var i6 = i5.GetChild(0);
    var i7 = i6.GetChild(0);
    ik.localPosition = new Vector3(0.253f, -0.07710052f, -2.434921E-07f);
    ik.localRotation = Quaternion.Euler(-0.83f, 2.559f, -266.729f);
    i2.localPosition = new Vector3(-0.1300224f, -6.92749E-05f, -2.04891E-10f);
    i2.localRotation = Quaternion.Euler(-12.78f, -26.99f, -52.89f);
    i3.localPosition = new Vector3(-0.09068245f, -8.514404E-05f, -2.342858E-10f);
    i3.localRotation = Quaternion.Euler(20.1f, -30.27f, -22.53f);
    i4.localPosition = new Vector3(-0.1068744f, -0.0001000977f, -2.942397E-10f);
    i4.localRotation = Quaternion.Euler(3.072f, 41.974f, -50.295f);
    i5.localPosition = new Vector3(-0.1262673f, -9.094238E-05f, -2.598972E-10f);
    i5.localRotation = Quaternion.Euler(-1.244f, -9.88f, 10.354f);
    i6.localPosition = new Vector3(-0.1152381f, -8.163452E-05f, -2.197339E-10f);
    i6.localRotation = Quaternion.Euler(-1.436f, -43.656f, 9.523f);
    i7.localPosition = new Vector3(-0.1029553f, -0.0001499176f, -4.153116E-10f);
    i7.localRotation = Quaternion.Euler(0.011f, 0.26f, -2.435f);
  }

  private void CameraSetup()
  {
    // Camera starts 1.7 units above the player and eases to 1.45 above; gameplay then pulls it 0.6
    // units further back along the cow's negative forward.
    _startCameraPositionSetup = transform.position + Vector3.up * 1.7f;
    _endCameraPositionSetup = transform.position + Vector3.up * 1.45f;

    _endCameraPositionGame = _endCameraPositionSetup + _cow.transform.forward * -0.6f;
    _cameraController.transform.position = _startCameraPositionSetup;
    var dirCowFromCamera = (_cow.transform.position - _cameraController.transform.position).normalized;
    _cameraController.transform.rotation = Quaternion.LookRotation(dirCowFromCamera, Vector3.up);
    var rotateAngles = new Vector3(-25f, 0f, 0f);
    var power = new Vector3(-45f, 0f, 0f);
    // Each pose is made by looking at the cow and then rotating about the local x axis: -25° gives
    // the setup end rotation and -45° gives the full-power rotation. The start rotation is
    // restored after each, so CameraSet eases from the look-at pose.
    _cameraStartRotation = _cameraController.transform.rotation;
    _cameraController.transform.Rotate(rotateAngles);
    _cameraEndRotation = _cameraController.transform.rotation;
    _cameraController.transform.rotation = _cameraStartRotation;
    _cameraController.transform.Rotate(power);
    _cameraPowerRot = _cameraController.transform.rotation;
    _cameraController.transform.rotation = _cameraStartRotation;
  }

  private void CalfSetup()
  {
    var calfAi = _calf.GetComponent<AICowV2_0>();
    calfAi.SetGrowStage = 0.0f;
    // Calf starts at 0.65 scale at local (0, 0.31, -0.1); its end point is one unit further back,
    // at (0, 0.31, -1.1).
    _calf.transform.localScale = Vector3.one * 0.65f;
    _calf.transform.localPosition = new Vector3(0, 0.31f, -0.1f);
    _calfStartPos = _calf.transform.localPosition;
    _calfEndPos = _calf.transform.localPosition - new Vector3(0, 0, 1);

    _calf.transform.localRotation = Quaternion.Euler(Vector3.zero);
    // Kinematic body and disabled AI keep the calf fixed under its parent while the fixed leg
    // rotations are applied.
    _calf.GetComponent<Rigidbody>().isKinematic = true;
    calfAi.enabled = false;
    calfAi.BlLeg.localRotation = Quaternion.Euler(new Vector3(-10, 180, -25));
    calfAi.BrLeg.localRotation = Quaternion.Euler(new Vector3(10, 180, -24));
    calfAi.FlLeg.localRotation = Quaternion.Euler(new Vector3(77, -108, -140));
    calfAi.FrLeg.localRotation = Quaternion.Euler(new Vector3(-82, 120, -150));
  }

  /// <summary>
  /// Selects the Update branch; it only moves from CameraSet to Gameplay.
  /// </summary>
  private StateOfActivity state;
  private AICowV2_0 _aiCow { get; set; }
  private GameObject _cow { get; set; }
  private Animator _cowAnimator { get; set; }
  private Rigidbody _rigidBodyPlayer { get; set; }
  private Rigidbody _rigidbodyCow { get; set; }
  private GUIProgressBar _guiProgressBar { get; set; }
  private CameraController _cameraController { get; set; }
  private Quaternion _cameraStartRotation { get; set; }
  private Quaternion _cameraEndRotation { get; set; }
  private Quaternion _cameraPowerRot { get; set; }
  private Vector3 _startCameraPositionSetup { get; set; }
  private Vector3 _endCameraPositionSetup { get; set; }
  private Vector3 _endCameraPositionGame { get; set; }
  private GameObject _calfParent { get; set; }
  private GameObject _calf { get; set; }
  private Animator _calfAnimator { get; set; }
  private RuntimeAnimatorController _runtimeControllerOrdinaryCalf { get; set; }
  private Vector3 _calfStartPos { get; set; }
  private Vector3 _calfEndPos { get; set; }
  private float _deliverLerp { get; set; }
  private float _shakingBlend { get; set; }
  private float _yPosLevelLerp { get; set; }
  private bool _left { get; set; }
  private float _calfAngriness { get; set; }
  private bool _isAngry { get; set; }
  private float _timeLeftAngry { get; set; }
  private float _power { get; set; }
  /// <summary>
  /// Countdown timers, refilled from the 0.6 s and 4 s constants below after each sound.
  /// </summary>
  private float _timeLeftPlayerSound;
  private float _timeLelftSoundCow;
  private const float _timerPlayerSound = 0.6f;
  private const float _timerCowSound = 4.0f;
  private const float _calfAngrySpeed = 0.5f;
  private const float _timerAngry = 1.2f;
  private const float _speedPowerDown = 3.0f;
  private const float _speedPowerUp = 2.5f;
  /// <summary>
  /// Power cap; the power fraction is power divided by this value.
  /// </summary>
  private const float _maxPower = 0.9f;

  /// <summary>
  /// Animator parameter hashes computed once per instance.
  /// </summary>
  int _animerIntAnimator = Animator.StringToHash("Animer");
  int _speedFloatAnimator = Animator.StringToHash("Speed");
  int _rotFloatAnimator = Animator.StringToHash("Rot");
  int _blendFloatAnimator = Animator.StringToHash("Blend");
}
