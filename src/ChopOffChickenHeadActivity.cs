/*
 * Runs a timing minigame for chopping the head off the held chicken on a log. Setup places the
 * player beside the log, disables movement and the camera controller, and spawns a dead-chicken
 * model and an indicator plane. In the Chop state the player's yaw sweeps back and forth within 10
 * degrees of its starting value, and the plane is tinted from red to green by how close the yaw is
 * to the centre. Pressing UseItem freezes the sweep for 0.6 s, then judges the hit. A hit goes
 * through Good, where meat is added after 2 s; a miss goes through Bad, where the chicken is
 * dropped. Both paths reach End, whose EndActivity undoes the setup.
 */
using UnityEngine;

public class ChopOffChickenHeadActivity : Activity
{
    private GameObject _plane;
    private GameObject _chickenDeadHandler;
    private GameObject _bloodStainPrefab;
    private GameObject _bloodStainHandler;
    private ChopLogToUseful _logForChopping;
    private Camera _mainCamera;
    private Material _planeMaterial;
    private Axe _axeHandler;
    private Player _player;

    /// <summary>
    /// Length of the swing after UseItem is pressed, before the hit is judged;
    /// SetPlayerPositionRotation also uses this value as the player's distance from the log.
    /// </summary>
    private const float _timerSwing = 0.6f;
    private float _timeLeftSwing;

    /// <summary>
    /// Delay in the Good state before the meat is given and the held chicken is destroyed.
    /// </summary>
    private const float _timerGood = 2f;
    private float _timeLeftGood;

    /// <summary>
    /// Offset relative to the player, since the model is spawned under the player before it is
    /// reparented to the log.
    /// </summary>
    private Vector3 _startChickenLocalPosition = new Vector3(-0.26f, 0.69f, 0.67f);
    /// <summary>
    /// Current yaw in degrees; 180 is only a start value, because the first Chop frame clamps it
    /// into the sweep range; for example, a start yaw of 90 turns it into 100, which then sweeps
    /// downward.
    /// </summary>
    private float _yRot = 180;
    private bool _left = true;
    /// <summary>
    /// Degrees per second; one full 20-degree sweep takes 0.4 s, or about 0.57 s when drunk (speed
    /// times 0.7).
    /// </summary>
    private const float _speed = 50;

    /// <summary>
    /// Half-width of the sweep on each side of the start yaw.
    /// </summary>
    private const float _diffInRotation = 10f;
    /// <summary>
    /// A hit needs the yaw within 3.5 degrees of the start, so 7 of the 20 swept degrees count.
    /// </summary>
    private const float _offsetForHit = 3.5f;
    private float _ceiling;
    private float _floor;
    private float _startRotation;

    private const int _amountOfMeatGet = 5;

    /// <summary>
    /// True while a swing is running; it freezes the sweep and blocks further UseItem presses.
    /// </summary>
    private bool _stop;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _logForChopping = interaction.InteractionTarget.GetComponent<ChopLogToUseful>();
        _axeHandler = GetComponent<AxeHoldingBehaviour>().Axe;
        _bloodStainPrefab = _logForChopping.BloodStain;
        // The colour is read from the held animal and applied below to both the alive and the dead
        // materials of the spawned model.
        int colorToChange = Inventory.AdditionalItemHolder.ObjectBeingHeld.GetComponent<AIAnimal2_0>().GetRandomColor;
        AIChickenV2 chicken = Player.Instance.AdditionalItemHolder.ObjectBeingHeld.GetComponent<AIChickenV2>();
        // Spawned under the player so the local offset applies, then reparented to the log with
        // its world pose kept.
        _chickenDeadHandler = Instantiate(chicken.DeadChopPrefab, Player.Instance.transform);
        // The player is positioned first, because the camera, the plane and the chicken facing all
        // read the player's transform.
        SetPlayerPositionRotation();
        GetSetPlayer();
        SetupCamera();
        SetupPlane();
        _chickenDeadHandler.transform.localPosition = _startChickenLocalPosition;
        DeadChickenChopOff deadChickenChopOff = _chickenDeadHandler.GetComponent<DeadChickenChopOff>();
        deadChickenChopOff.MakeAnimationDead();
        deadChickenChopOff.SetMaterialToAlive(colorToChange);
        deadChickenChopOff.SetMaterialToDead(colorToChange);
        // Flattens the player-to-chicken direction and turns it 130 degrees about Y; the chicken
        // then looks along it with Vector3.down as its up and is tilted 18 degrees about local X.
        Vector3 directionToFace = _chickenDeadHandler.transform.position - Player.Instance.transform.position;
        directionToFace.y = 0;
        directionToFace = directionToFace.normalized;
        Vector3 rotatedDir = Quaternion.Euler(0, 130, 0) * directionToFace;
        _chickenDeadHandler.transform.rotation = Quaternion.LookRotation(rotatedDir, Vector3.down);
        Vector3 rot = _chickenDeadHandler.transform.localRotation.eulerAngles;
        rot.x += 18;
        _chickenDeadHandler.transform.localRotation = Quaternion.Euler(rot);
        _chickenDeadHandler.transform.SetParent(_logForChopping.transform, true);
        // Read after the player has been turned to face the log, so the sweep is centred on the
        // log.
        _startRotation = transform.rotation.eulerAngles.y;
        _ceiling = _startRotation + _diffInRotation;
        _floor = _startRotation - _diffInRotation;
        // Renderer.material gives this renderer its own material instance, so the colour changes
        // below do not touch the shared asset.
        _planeMaterial = _plane.transform.GetChild(0).GetComponent<Renderer>().material;
        _timeLeftSwing = _timerSwing;
        Inventory.AdditionalItemHolder.HideItem(true);
        _player = GetComponent<Player>();
    }

    private enum StateMachine
    {
        Chop,
        Good,
        Bad,
        End
    }

    StateMachine State = StateMachine.Chop;

    void Update()
    {
        switch (State)
        {
            case StateMachine.Chop:
                // The Cancel prompt is set again every frame while in the Chop state.
                GUIInteractions.Instance.SetInteraction(new Interaction("Cancel", GetType(), _logForChopping.gameObject, EndActivity));
                if (CheckForAdditionalCancel())
                {
                    EndActivity();
                }
                if (!_stop)
                {
                    if (_left)
                    {
                        // Being drunk slows the sweep to 70 percent speed.
                        _yRot += _speed * Time.deltaTime * (_player.IsDrunk ? 0.7f : 1);
                    }
                    else
                    {
                        _yRot -= _speed * Time.deltaTime * (_player.IsDrunk ? 0.7f : 1);
                    }
                }
                // The clamp keeps the yaw inside the sweep; the bound checks below reverse the
                // direction.
                _yRot = Mathf.Clamp(_yRot, _floor, _ceiling);
                // t is 0 at the centre and 1 at either edge; for example, 6 degrees off gives t =
                // 0.6 and e = 0.4, a colour of (0.6, 0.4, 0), while anything within 3.5 degrees is
                // forced to pure green.
                float t = Mathf.Abs(_startRotation - _yRot) / _diffInRotation;
                float e = 1f - t;
                if (Mathf.Abs(_yRot - _startRotation) < _offsetForHit)
                {
                    _planeMaterial.SetColor("_Emission", new Color(0, 1, 0, 0.5f));
                    _planeMaterial.SetColor("_Color", new Color(0, 1, 0, 0.5f));
                }
                else
                {
                    _planeMaterial.SetColor("_Emission", new Color(t, e, 0f, 0.5f));
                    _planeMaterial.SetColor("_Color", new Color(t, e, 0f, 0.5f));
                }
                _plane.transform.GetChild(0).GetComponent<Renderer>().material = _planeMaterial;
                transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, _yRot, transform.rotation.eulerAngles.z);
                // Touching either bound reverses the sweep direction for the next frame.
                if (_yRot >= _ceiling)
                {
                    _left = false;
                }
                if (_yRot <= _floor)
                {
                    _left = true;
                }
                // Input is ignored while a GUI window is open or a swing is already running.
                if (!_stop && !GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
                {
                    Player.Instance.AdditionalAudioSource.PlayRandomSoundOfType("groans", -11);
                    _stop = true;
                }
                if (_stop)
                {
                    // Clears the interactions every frame of the swing, after the Cancel prompt
                    // set at the top of this case.
                    GUIInteractions.Instance.ClearInteractions("ChopOffChicken 1");
                    _timeLeftSwing -= Time.deltaTime;
                    if (_timeLeftSwing < 0)
                    {
                        // The hit is judged on the yaw that was frozen when UseItem was pressed.
                        _timeLeftSwing = _timerSwing;
                        _stop = false;
                        if (Mathf.Abs(_yRot - _startRotation) < _offsetForHit)
                        {
                            ItemData poultryToAdd = _logForChopping.PoultryItemData;
                            Inventory inventory = Player.Instance.Inventory;
                            _axeHandler.PlayRandomPositiveSound();
                            _chickenDeadHandler.GetComponent<DeadChickenChopOff>().MakeDead();
                            // The meat count is shown now, but the items are only added when the
                            // Good delay expires.
                            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(poultryToAdd.Icon, _amountOfMeatGet, true);
                            float rot = Random.Range(0f, 360f);
                            _bloodStainHandler = Instantiate(_bloodStainPrefab, _logForChopping.transform);
                            // The blood stain sits at a fixed local offset on the log, rotated 90
                            // degrees about X.
                            _bloodStainHandler.transform.localPosition = new Vector3(0, 0, 0.537f);
                            _bloodStainHandler.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
                            _timeLeftGood = _timerGood;
                            AchievementsManager.Instance.UnlockAchievement(AchievementNames.ViveLaRevolution);
                            State = StateMachine.Good;
                        }
                        else
                        {
                            _axeHandler.PlayRandomNegativeSound();
                            State = StateMachine.Bad;
                        }
                    }
                }
                break;
            case StateMachine.Good:
                _timeLeftGood -= Time.deltaTime;
                if (_timeLeftGood < 0)
                {
                    // Reached once, after 2 s in the Good state; the held chicken is destroyed
                    // only after the meat has been added.
                    ItemData poultryToAdd = _logForChopping.PoultryItemData;
                    Player.Instance.Inventory.AddItemsToInventory(poultryToAdd, _amountOfMeatGet);
                    Destroy(Inventory.AdditionalItemHolder.ObjectBeingHeld);
                    State = StateMachine.End;
                }
                break;
            case StateMachine.Bad:
                // On a miss the held chicken is shown again and dropped.
                Inventory.AdditionalItemHolder.HideItem(false);
                Inventory.AdditionalItemHolder.DropObject();
                State = StateMachine.End;
                break;
            case StateMachine.End:
                // Runs on the frame after Good or Bad finishes.
                EndActivity();
                break;
            default: break;
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();
        // Only in the Chop state is the held item still hidden; Bad has already unhidden it, and
        // Good has destroyed it.
        if (State == StateMachine.Chop)
        {
            Inventory.AdditionalItemHolder.HideItem(false);
        }
        Inventory.AdditionalItemHolder.DropObject();
        if (_chickenDeadHandler)
        {
            Destroy(_chickenDeadHandler);
        }
        Destroy(_plane);
        if (_bloodStainHandler != null)
        {
            Destroy(_bloodStainHandler);
        }
        // The camera is unparented before its controller is turned back on, so it no longer turns
        // with the player.
        _mainCamera.transform.parent = null;
        InputBasedMovementController.enabled = true;
        _mainCamera.GetComponent<CameraController>().enabled = true;
        Rigidbody.isKinematic = false;
        Destroy(this);
    }

    private void GetSetPlayer()
    {
        // The player is frozen because the sweep rotates the transform directly.
        InputBasedMovementController.enabled = false;
        Rigidbody.isKinematic = true;
    }

    private void SetupCamera()
    {
        _mainCamera = Camera.main;
        _mainCamera.GetComponent<CameraController>().enabled = false;
        // Puts the camera 1.5 above the player, facing the player's forward and pitched 40 degrees
        // down, then parents it so it follows the sweep.
        _mainCamera.transform.forward = transform.forward;
        _mainCamera.transform.position = transform.position + Vector3.up * 1.5f;
        _mainCamera.transform.Rotate(new Vector3(40, 0, 0));
        _mainCamera.transform.parent = transform;
    }

    private void SetupPlane()
    {
        // Parented at a local offset so the indicator turns with the player during the sweep.
        _plane = Instantiate(_logForChopping.PlaneChopping, transform.position, Quaternion.identity);
        _plane.transform.parent = transform;
        _plane.transform.localPosition = new Vector3(0, 0.85f, 0.37f);
        _plane.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    private void SetPlayerPositionRotation()
    {
        float dist = _timerSwing;
        // The flattened direction from the log to the player is scaled to 0.6; for example, a
        // player 2 units east of the log ends up 0.6 east of it, and a player exactly above the
        // log gives a zero vector, placing the player at the log's position.
        Vector3 p = transform.position - _logForChopping.transform.position;
        p.y = 0;
        p = p.normalized;
        p *= dist;
        transform.position = _logForChopping.transform.position + p;
        // Looks at the log at the player's own height, so only the yaw changes.
        var logPos = new Vector3(_logForChopping.transform.position.x, transform.position.y, _logForChopping.transform.position.z);
        transform.LookAt(logPos);
    }
}
