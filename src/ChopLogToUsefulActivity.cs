/*
 * Runs a woodchopping minigame on the player, starting from an interaction with a chopping block.
 * StartActivity moves the player beside the block, freezes movement, places the camera and a
 * colored indicator plane, and sets a yaw window 10 degrees either side of the facing yaw. Update
 * then cycles a state machine: TakeWood spawns a log, ChopWood sweeps the yaw back and forth until
 * the player swings, and CheckChop judges the swing after a short delay. Hits go through Good and
 * RestartGood, which speed the sweep up and can enter berserk mode; misses go through Bad and
 * RestartBad. EndActivity gives control back and removes this component.
 */
using MilkShake;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ChopLogToUsefulActivity : Activity
{
    #region Private Fields
    private enum StateMachine
    {
        TakeWood,
        ChopWood,
        Good,
        Bad,
        RestartGood,
        RestartBad,
        BerserkActivation,
        Berserk
    }

    /// <summary>
    /// Berserk activation runs for two seconds before chopping resumes.
    /// </summary>
    private float _berserkActivationTimeLeft = 2f;
    /// <summary>
    /// Each Good round adds this many seconds to the accumulated cut from the two-second pause
    /// after a hit; each Bad round takes it back.
    /// </summary>
    private float _restartDegreeModificator = 0.15f;

    // Components
    private ChopLogToUseful _logForChopping;
    private Camera _mainCamera;
    private Material _planeMaterial;

    private GameObject[] _fireWoodLogParts;
    private GameObject _plane, _logHandler;
    private Transform _logHandlerPartsParent;
    private Axe _axeHandler;

    private Interaction _cancelInteraction;
    private SettingsControls _settingControls;
    private Shaker _shaker;
    private ShakePreset _roarPreset, _axeHitPreset;
    private GUIPlayersHealth _guiPlayerHealth;

    // Log lerping
    private Vector3 _startLogLocalPosition = new Vector3(0f, 0f, .55f);
    /// <summary>
    /// Euler angles that RestartBad applies when it puts a knocked-off log back on the block.
    /// </summary>
    private Vector3 _startLogLocalRotation = new Vector3(90f, 0f, 0);
    /// <summary>
    /// Current yaw of the player in degrees, kept inside the floor-to-ceiling window.
    /// </summary>
    private float _yRot = 180f;
    /// <summary>
    /// True while the sweep raises the yaw, false while it lowers it.
    /// </summary>
    private bool _left = true;

    // Timer
    private const float _timerRestart = 2f;
    private const float _berserkTimerRestart = .6f;
    /// <summary>
    /// Seconds left in the pause after a hit or miss, before the next log.
    /// </summary>
    private float _timeLeftRetart;
    /// <summary>
    /// Accumulated reduction of that pause, clamped to 0..1 while chopping.
    /// </summary>
    private float _timerModificatorRestart;

    private const float _timerSwing = .6f;
    private float _timeLeftSwing;

    // Physics
    private const float _explosionForce = 50f;
    private const float _berserkExplosionForce = 80f;
    /// <summary>
    /// Small shift of the explosion point toward the player, so the split parts fly away from them.
    /// </summary>
    private const float _playerPosMody = .01f;

    private const int _amountOfItemsToAdd = 4;

    // Plane rotation
    private const float _normalSpeed = 23f;
    private const float _acceleration = 2.5f;
    private const float _diffInRotation = 10f;
    /// <summary>
    /// A swing counts as a hit when the yaw is less than this many degrees from the start yaw.
    /// </summary>
    private const float _offsetForHit = 3f;

    /// <summary>
    /// Yaw that faces the block. Floor and ceiling lie 10 degrees either side of it, so a start of
    /// 90 gives 80 and 100.
    /// </summary>
    private float _startRotation;
    private float _ceiling;
    private float _floor;
    private float _speed;
    private const float _maxSpeed = 41f;

    // Overlay
    private float _overlayLerp;

    // Bools
    private bool _stop;
    /// <summary>
    /// True while the player holds a swing; the sweep freezes and CheckChop counts down the swing
    /// time.
    /// </summary>
    private bool _isDrunk;
    private bool _berserkMode;
    private bool _berserkModeActivated;
    private bool _berserkModeOnce;
    private bool _useAxeOnce;
    /// <summary>
    /// Holds a cancel request made during a pause, so the activity ends only when TakeWood next
    /// runs.
    /// </summary>
    private bool _buforCancelInteraction;
    #endregion

    private StateMachine State;

    #region Activity
    public override void StartActivity(Interaction interaction)
    {
        // The order below matters. The block must be known before the player is moved, and the
        // start yaw is read only after SetPlayerPositionRotation has turned the player toward the
        // block.
        base.StartActivity(interaction);

        _logForChopping = interaction.InteractionTarget.GetComponent<ChopLogToUseful>();
        _axeHandler = GetComponent<AxeHoldingBehaviour>().Axe;

        SetPlayerPositionRotation();
        GetSetPlayer();
        SetupCamera();
        SetupPlane();

        _startRotation = transform.rotation.eulerAngles.y;
        _ceiling = _startRotation + _diffInRotation;
        _floor = _startRotation - _diffInRotation;
        _yRot = _startRotation;
        _timeLeftSwing = _timerSwing;

        // Renderer.material gives this renderer its own material instance, so the color changes
        // affect only this plane.
        _planeMaterial = _plane.transform.GetChild(0).GetComponent<Renderer>().material;

        _speed = _normalSpeed;
        _timeLeftRetart = _timerRestart;

        _cancelInteraction = new Interaction("Cancel", GetType(), _logForChopping.gameObject, EndActivity);

        _settingControls = SettingsControls.Instance;
        _shaker = CameraController.Instance.GetComponent<Shaker>();
        // The camera controller's pose at this moment becomes the shaker's base offset.
        _shaker.SetOffsetPosition = CameraController.Instance.transform.position;
        _shaker.SetOffsetRotation = CameraController.Instance.transform.rotation.eulerAngles;

        _roarPreset = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("Roar");
        _axeHitPreset = SaveFileManager.Instance.LoadAssetsFromResource.GetShakerPresetFromOther("AxeHit");

        _guiPlayerHealth = GUIManager.Instance.GUIPlayerHealth;
        // Lets BerserkActivation drive the health overlay directly until EndActivity releases it.
        _guiPlayerHealth.SetOverrideOverlay = true;
    }

    private void Update()
    {
        switch (State)
        {
            case StateMachine.TakeWood:
                // Stops when no small logs are left in the backpack, or when a cancel was held
                // over from the last pause.
                if (Player.Instance.GetComponent<Inventory>().GetNumberOfItemsInBackpack(_logForChopping.SmallLogItemData) == 0 || _buforCancelInteraction)
                {
                    EndActivity();
                    break;
                }

                _logHandler = Instantiate(_logForChopping.LogPrefab, _logForChopping.transform);
                _logHandlerPartsParent = _logHandler.transform.GetChild(0);
                // The log stays kinematic on the block until a miss hands it to physics.
                _logHandler.GetComponent<Rigidbody>().isKinematic = true;
                _logHandler.transform.localPosition = _startLogLocalPosition;
                Vector3 dirLog = transform.position - _logHandler.transform.position;
                dirLog.y = 0;
                dirLog = dirLog.normalized;
                // Turns the log to face the player horizontally.
                _logHandler.transform.rotation = Quaternion.LookRotation(dirLog);

                if (_berserkMode)
                {
                    // Activation plays only once per session. Later logs in berserk mode go
                    // straight to Berserk.
                    if (_berserkModeActivated)
                        State = StateMachine.Berserk;
                    else
                    {
                        State = StateMachine.BerserkActivation;
                        _berserkModeActivated = true;
                        QuestManager.Instance.OnQuestEvent(Quest.Event.ChoppingBerserkerActivated);
                    }
                    break;
                }

                State = StateMachine.ChopWood;
                break;

            case StateMachine.ChopWood:
                GUIInteractions.Instance.SetInteraction(_cancelInteraction);
                // The clamp runs every frame, so a Bad round can lower the accumulated value below
                // zero only until the next chopping frame.
                _timerModificatorRestart = Mathf.Clamp(_timerModificatorRestart, 0f, 1f);

                if (!_stop)
                {
                    if (_left)
                        _yRot += _speed * Time.deltaTime;
                    else
                        _yRot -= _speed * Time.deltaTime;
                }


                _yRot = Mathf.Clamp(_yRot, _floor, _ceiling);
                // Fraction of the half-window away from center. At start 90 and yaw 95, cOutside
                // is 0.5 and cInside is 0.5, which gives a yellow plane. Near the floor or ceiling
                // it turns red.
                float cOutside = (Mathf.Abs(_startRotation - _yRot)) / _diffInRotation;

                float cInside = 1f - cOutside;

                // Inside the hit zone the plane shows solid green, so the player sees exactly when
                // a swing would land.
                if (Mathf.Abs(_yRot - _startRotation) < _offsetForHit)
                {
                    _planeMaterial.SetColor("_Emission", new Color(0f, 1f, 0f, .5f));
                    _planeMaterial.SetColor("_Color", new Color(0f, 1f, 0f, .5f));
                }
                else
                {
                    _planeMaterial.SetColor("_Emission", new Color(cOutside, cInside, 0f, .5f));
                    _planeMaterial.SetColor("_Color", new Color(cOutside, cInside, 0f, .5f));
                }
                _plane.transform.GetChild(0).GetComponent<Renderer>().material = _planeMaterial;

                transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, _yRot, transform.rotation.eulerAngles.z);

                // Turns the sweep around at the window edges. With a speed of 23 degrees per
                // second, one edge-to-edge pass takes about 0.87 seconds.
                if (_yRot >= _ceiling)
                    _left = false;
                if (_yRot <= _floor)
                    _left = true;

                // A swing is ignored while one is already in progress or a GUI window is open.
                if (!_stop && !GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
                {
                    Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("groans", -11f);
                    _stop = true;
                    Debug.Log($"Speed: {_speed}, timer:  {_timeLeftRetart}");
                }

                CheckChop();

                break;

            case StateMachine.Good:

                // Cancel keys or Interact pressed during the pause are stored rather than acted
                // on, so the reward below is still granted.
                if (CheckForAdditionalCancel() || _settingControls.IsInputActionDown(SettingsControls.InputAction.Interact))
                    _buforCancelInteraction = true;

                _timeLeftRetart -= Time.deltaTime;

                if (_timeLeftRetart < 0)
                {
                    // Four firewood are added for every hit, and one small log is taken only if
                    // one is left.
                    Player.Instance.Inventory.AddItemsToInventory(_logForChopping.FireWood, _amountOfItemsToAdd);
                    if (Player.Instance.Inventory.GetNumberOfItemsInBackpack(_logForChopping.SmallLogItemData) > 0)
                        Player.Instance.Inventory.RemoveItem(_logForChopping.SmallLogItemData, 1);

                    _timeLeftRetart = _timerRestart;
                    State = StateMachine.RestartGood;
                }
                break;

            case StateMachine.RestartGood:
                // Speed climbs 2.5 per hit from 23, capped at 41. With no misses, the eighth hit
                // reaches 43, which the clamp holds at 41, and that turns on berserk mode.
                _speed += _acceleration;
                _timerModificatorRestart += _restartDegreeModificator;
                _speed = Mathf.Clamp(_speed, _normalSpeed, _maxSpeed);

                // The next pause after a hit shrinks. After one hit it is 2 - 0.15 = 1.85 seconds,
                // and it never drops below one second.
                _timeLeftRetart = Mathf.Clamp(_timerRestart - _timerModificatorRestart, 1f, _diffInRotation);

                if (_speed == _maxSpeed)
                {
                    _berserkMode = true;
                    // In berserk mode the pause is replaced by a fixed 0.6 seconds.
                    _timeLeftRetart = _berserkTimerRestart;
                }


                // The scattered firewood parts from the previous hit are removed before the next
                // log is spawned.
                foreach (var log in _fireWoodLogParts)
                    Destroy(log);

                State = StateMachine.TakeWood;
                break;

            case StateMachine.Bad:
                // The pause after a miss uses whatever value the last RestartGood left, or two
                // seconds at first, and then resets to two seconds.
                _timeLeftRetart -= Time.deltaTime;

                if (_timeLeftRetart < 0)
                {
                    _timeLeftRetart = _timerRestart;
                    State = StateMachine.RestartBad;
                }
                break;

            case StateMachine.RestartBad:
                // A miss slows the sweep and lengthens the next pause. The log is put back on the
                // block instead of being taken again, so no extra small log is needed.
                _speed -= _acceleration;
                _timerModificatorRestart -= _restartDegreeModificator;
                _logHandler.GetComponent<Rigidbody>().isKinematic = true;
                _logHandler.transform.localPosition = _startLogLocalPosition;
                _logHandler.transform.localRotation = Quaternion.Euler(_startLogLocalRotation);
                State = StateMachine.ChopWood;
                break;

            case StateMachine.BerserkActivation:

                // The achievement, roar, screen shake and voice line fire only once, even though
                // this state runs every frame.
                if (!_berserkModeOnce)
                {
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.ForTheOldGods);

                    _berserkModeOnce = true;
                    Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("Roar", .8f);
                    _shaker.Shake(_roarPreset);
                    Player.Instance.SpeakAbility.Speak("Woodchop_Berserk");
                }

                _overlayLerp += Time.deltaTime;
                // The overlay fades in over one second, within the two-second activation.
                _overlayLerp = Mathf.Clamp01(_overlayLerp);


                _guiPlayerHealth.OverrideOverlay(Mathf.Lerp(0f, 1f, _overlayLerp));

                _berserkActivationTimeLeft -= Time.deltaTime;

                if (_berserkActivationTimeLeft < 0)
                    State = StateMachine.Berserk;

                break;

            case StateMachine.Berserk:
                GUIInteractions.Instance.SetInteraction(_cancelInteraction);

                // The yaw is fixed at the window midpoint, which equals the start yaw, so every
                // berserk swing lands inside the hit zone.
                _yRot = Mathf.Lerp(_floor, _ceiling, .5f);

                _plane.SetActive(false);
                transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, _yRot, transform.rotation.eulerAngles.z);

                // The swing sound and the axe use happen once per swing; CheckChop clears
                // _useAxeOnce when the swing ends.
                if (!_useAxeOnce)
                    Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("groans", 1.3f);

                // Holding _stop true means CheckChop times a new swing immediately after each one
                // resolves.
                _stop = true;

                if (CheckForAdditionalCancel() || _settingControls.IsInputActionDown(SettingsControls.InputAction.Interact))
                    _buforCancelInteraction = true;

                if (!_useAxeOnce)
                {
                    _axeHandler.Use();
                    _useAxeOnce = true;
                }

                CheckChop();
                break;
        }
    }

    private void CheckChop()
    {
        // A held swing waits 0.6 seconds before it is judged, which leaves time for the axe
        // animation and sound.
        if (_stop)
        {
            GUIInteractions.Instance.ClearInteractions($"{nameof(ChopLogToUsefulActivity)} 1");
            _timeLeftSwing -= Time.deltaTime;

            if (_timeLeftSwing < 0)
            {
                _timeLeftSwing = _timerSwing;
                _stop = false;
                _useAxeOnce = false;

                if (Mathf.Abs(_yRot - _startRotation) < _offsetForHit)
                {
                    Instantiate(_logForChopping.WoodChopFx, _logHandler.transform.position, Quaternion.identity).GetComponent<ParticleSystem>().Play();

                    // The array has four entries, so the log prefab's parts parent must have no
                    // more than four children.
                    _fireWoodLogParts = new GameObject[4];
                    int index = 0;

                    Vector3 dirLog = transform.position - _logHandler.transform.position;
                    dirLog.y = 0;
                    dirLog = dirLog.normalized;

                    float min = -0.02f, max = 0.02f;
                    // The explosion centre is jittered by up to 0.02 on x and z, raised 0.2, and
                    // nudged toward the player, so the split varies slightly on each hit.
                    Vector3 pos = _logHandler.transform.position +
                        new Vector3(Random.Range(min, max), 0, Random.Range(min, max))
                        + Vector3.up * .2f + dirLog * _playerPosMody;

                    foreach (Transform child in _logHandlerPartsParent)
                    {
                        _fireWoodLogParts[index] = child.gameObject;

                        child.gameObject.AddComponent<Rigidbody>();
                        float explosion = _berserkMode ? _berserkExplosionForce : _explosionForce;
                        child.gameObject.GetComponent<Rigidbody>().AddExplosionForce(explosion, pos, 1, 0, ForceMode.Impulse);
                        child.GetComponent<Collider>().enabled = true;
                        index++;
                    }

                    // The parts are moved to a shared holder so they survive when the log they
                    // came from is destroyed.
                    foreach (var log in _fireWoodLogParts)
                        log.transform.SetParent(DynamicsHolder.Instance.transform);

                    Destroy(_logHandler);
                    _axeHandler.PlayRandomPositiveSound();

                    State = StateMachine.Good;
                    _shaker.Shake(_axeHitPreset);

                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(_logForChopping.FireWood.Icon, _amountOfItemsToAdd, true);
                }
                else
                {
                    _logHandler.GetComponent<Rigidbody>().isKinematic = false;
                    Vector3 direction = Vector3.zero;

                    float forceLog = 10000f;

                    // A missed log is pushed toward the nearer window edge: along the player's
                    // right when the yaw is closer to the ceiling, otherwise to the left.
                    if (Mathf.Abs(_ceiling - _yRot) < Mathf.Abs(_floor - _yRot))
                    {
                        direction = Player.Instance.transform.right;
                        _logHandler.GetComponent<Rigidbody>().AddForce(direction * forceLog);
                    }
                    else
                    {
                        direction = -Player.Instance.transform.right;
                        _logHandler.GetComponent<Rigidbody>().AddForce(direction * forceLog);
                    }

                    _axeHandler.PlayRandomNegativeSound();


                    State = StateMachine.Bad;
                }
            }
        }
        else
        {
            // Outside a swing, pressing a menu key or losing the axe ends the activity at once.
            if (CheckForAdditionalCancel())
            {
                EndActivity();
                return;
            }
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        _guiPlayerHealth.SetOverrideOverlay = false;

        // Turning off the shaker stops any shake from moving the camera after control goes back.
        _shaker.enabled = false;
        if (_logHandler)
            Destroy(_logHandler);


        Destroy(_plane);

        // Restores what GetSetPlayer turned off and frees the camera that SetupCamera posed.
        Collider.enabled = true;
        _mainCamera.transform.parent = null;
        InputBasedMovementController.enabled = true;
        _mainCamera.GetComponent<CameraController>().enabled = true;
        Rigidbody.isKinematic = false;

        // Removes this component, so a new activity needs a fresh component and fresh state.
        Destroy(this);
    }
    #endregion

    #region Get Setup
    private void GetSetPlayer()
    {
        Collider.enabled = false;
        InputBasedMovementController.enabled = false;
        Rigidbody.isKinematic = true;
    }

    private void SetPlayerPositionRotation()
    {
        // Places the player 0.6 units from the block along their current horizontal direction to
        // it. A player at (2,0,0) with the block at the origin ends up at (0.6,0,0). If the player
        // stands directly above the block, the direction is zero and the player lands on the
        // block's position.
        float dist = .6f;
        Vector3 dir = transform.position - _logForChopping.transform.position;
        dir.y = 0;
        dir = dir.normalized;
        dir *= dist;
        Debug.Log($"Dir log: {dir}");
        transform.position = _logForChopping.transform.position + dir;

        Vector3 pos = new Vector3(_logForChopping.transform.position.x, transform.position.y, _logForChopping.transform.position.z);
        // Looks at the block at the player's own height, so only the yaw changes.
        transform.LookAt(pos);
    }

    private void SetupPlane()
    {
        _plane = Instantiate(_logForChopping.PlaneChopping, transform.position, Quaternion.identity);
        // Parenting the plane to the player makes it turn with the yaw sweep.
        _plane.transform.parent = transform;
        _plane.transform.localPosition = new Vector3(0, .85f, .37f);
        _plane.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    private void SetupCamera()
    {
        _mainCamera = Camera.main;
        _mainCamera.transform.forward = transform.forward;
        _mainCamera.transform.position = transform.position + Vector3.up * 1.5f;
        // Puts the camera 1.5 units above the player, looking where the player looks, and then
        // pitches it down 40 degrees toward the block.
        _mainCamera.transform.Rotate(new Vector3(40, 0, 0));
    }
    #endregion

    protected override bool CheckForAdditionalCancel()
    {
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
            return true;

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Map))
            return true;

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Journal))
            return true;

        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Build))
            return true;

        // The activity also cancels when the player no longer has the axe-holding component it
        // reads the axe from.
        if (Player.Instance.GetComponent<AxeHoldingBehaviour>() == null)
            return true;

        return false;
    }
}
