/*
 * Drives the main player camera. Each Update reads the UI state and chooses the active
 * CameraProfile: an override if one is set, otherwise the first-person profile, which the aiming
 * profile replaces while aiming. It then reads mouse or gamepad look input, blends the field of
 * view, raycasts for the aimed object to outline it and show status info, and from time to time
 * casts backwards to pull the camera in front of obstacles. LateUpdate turns the accumulated
 * RotX/RotY plus aim shake into a rotation, then places the camera behind the offset target point.
 * DollyEffect mode skips input and placement and leaves the camera to the CameraDollyEffect
 * component that SetMode enables.
 */
using UnityEngine;

using Steamworks;

[RequireComponent(typeof(CameraDollyEffect))]
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Aiming makes Update swap in the aiming profile and use aim sensitivity and the gun's FOV.
    /// DollyEffect stops Update right after the profile refresh and skips LateUpdate entirely.
    /// </summary>
    public enum Mode
    {
        Default,
        Aiming,
        DollyEffect
    }

    /// <summary>
    /// The view kept by SaveCameraMode and returned by GetCameraMode: 0 first person, 1 third
    /// person (shoulder).
    /// </summary>
    public static class CameraMode
    {
        public const int FirstPerson = 0;
        /// <summary>
        /// FPP is an alias, so both names give 0.
        /// </summary>
        public const int FPP = FirstPerson;
        public const int TPP = 1;
    }

    /// <summary>
    /// The Outline that UpdateAimedObject applied last. It is kept so the outline can be removed
    /// through ClearLastOutline when aim moves to another object, unless that outline is perma.
    /// </summary>
    Outline m_LastOutline = null;

    [Header("Default camera profiles")]
    [SerializeField]
    private CameraProfile _fpp;
    [SerializeField]
    CameraProfile m_DeathProfile;

    [Header("Drunk Effect")]
    [SerializeField]
    DrunkVision _drunkVision;

    [SerializeField]
    private CameraProfile _defaultAimingProfile;
    [Header("Default aiming settings")]
    [SerializeField]
    KeyCode _aimingModeKey = KeyCode.Mouse1;
    [SerializeField]
    GameObject _crosshair;
    [SerializeField]
    LayerMask _raycastMask;

    [Header("Outline aimed settings")]
    [SerializeField]
    private LayerMask m_OutlineMask;
    [SerializeField]
    Color _outlineColor = Color.white;
    [SerializeField]
    [Range(0, 10)]
    float _outlineWidth = 2;
    [SerializeField]
    Outline.Mode _outlineMode;

    [Header("Targets")]
    [SerializeField]
    CameraTarget _playerCameraTarget;

    [Header("Common")]
    GameObject _playersMesh;

    [SerializeField]
    Camera _cameraItemInHand;

    [SerializeField]
    private LayerMask m_CollisionCheckLayerMask;

    /// <summary>
    /// _currentProfile is recomputed every Update. A non-null _override takes priority over _fpp.
    /// </summary>
    CameraProfile _currentProfile, _override;
    /// <summary>
    /// The transform the camera follows. It starts as the player target and is replaced by
    /// OverrideCameraTarget.
    /// </summary>
    CameraTarget _target;

    Camera _camera;
    CameraDollyEffect _cameraDollyEffect;

    /// <summary>
    /// Look input for the current frame: x drives yaw and y drives pitch. It is zeroed whenever UI
    /// or the rotation lock blocks input.
    /// </summary>
    private Vector3 _camInputVector = Vector3.zero;

    public Vector3 CamInputVector
    {
        get
        {
            return this._camInputVector;
        }
    }

    /// <summary>
    /// Default pitch limits in degrees. They apply when the profile enables BoundariesXAxis without
    /// its own min/max override.
    /// </summary>
    const float _xRotationAngleMax = 80f;
    const float _xRotationAngleMin = -80f;

    /// <summary>
    /// Aim raycasts run at most once per 0.15 s. The last-raycast time starts at minus infinity so
    /// the first eligible Update casts at once.
    /// </summary>
    float _raycastsRate = 0.15f;
    float _timeOfLastReycast = -Mathf.Infinity;

    /// <summary>
    /// The first collision check runs after 0.1 s, then every 0.2 s. m_fCollisionDistanceOffset is
    /// the amount UpdatePosition subtracts from the profile distance.
    /// </summary>
    private float m_fCollisionTimer = 0.1f;
    private float m_fCollisionDistanceOffset;

    //Rot X, Rot Y, Distance, Offset[x, y, z]
    public float GetXrotationAngleMax { get { return _xRotationAngleMax; } }
    public float GetXrotationAngleMin { get { return _xRotationAngleMin; } }
    public float RotX
    {
        get;
        private set;
    }
    public float RotY
    {
        get;
        private set;
    }
    /// <summary>
    /// Current camera distance, eased toward the profile distance in UpdatePosition.
    /// </summary>
    float _distance = 10;
    Vector3 _currentOffset = Vector3.zero;

    public GameObject AimedAt
    {
        get;
        private set;
    }

    public Vector3 AimedAtPoint
    {
        get;
        private set;
    }

    public static CameraController Instance
    {
        get;
        private set;
    }
    public Mode CurrentMode
    {
        get;
        private set;
    }
    public CameraProfile CurrentCameraProfile
    {
        get
        {
            return _currentProfile;
        }
    }

    public CameraTarget CurrentCameraTarget
    {
        get
        {
            return _target;
        }
    }

    public CameraTarget PlayerCameraTarget
    {
        get
        {
            return _playerCameraTarget;
        }
    }

    public bool ShowDebug { get; set; }

    private const float m_fMaxAngle = 45.0f;

    /// <summary>
    /// Refreshed at the start of every Update from GUIManager.
    /// </summary>
    bool m_bUIOpened;
    /// <summary>
    /// Set from outside through SetRotationLock. While true, look input is zeroed and aiming is
    /// cancelled.
    /// </summary>
    bool m_bRotationLock;

    bool _isRadialMenuOpen = false;

    private Quaternion m_qLocalRotation = Quaternion.identity;

    private InputBasedMovementController m_IBMC;

    private Transform _fixedTransform;
    /// <summary>
    /// Awake clears this flag and Start sets it before calling OnEnable itself. The enable-time
    /// setup therefore first runs from Start, after the player references are fetched.
    /// </summary>
    bool _isInitialized = false;

    /// <summary>
    /// Yaw in degrees added during the last LateUpdate, or 0 while a UI or the radial menu is open.
    /// </summary>
    float _rotYDiff;
    public float GetRotYDiff { get { return _rotYDiff; } }

    /// <summary>
    /// _currentAimShake moves toward _targetPositionAimShake. Its x is added to pitch and its y to
    /// yaw, and neither is stored into RotX/RotY.
    /// </summary>
    Vector2 _targetPositionAimShake = Vector2.zero;
    Vector2 _currentAimShake = Vector2.zero;
    Vector2 _startAimShake = Vector2.zero;

    [Header("Aim shake")]
    [SerializeField]
    float _amountOfAimShakeVertical = 3.0f;
    [SerializeField]
    float _amoutnOfAimShakeHorizontal = .3f;
    [SerializeField]
    float _speedOfAimShake = 1.0f;
    /// <summary>
    /// Flips each time a shake target is reached, so the vertical target alternates between
    /// negative and positive.
    /// </summary>
    bool _aimShakeUp = true;

    /// <summary>
    /// While true, UpdateRotation stops zeroing the shake outside the gun-aiming case, so a value
    /// from SetExternalAimShake persists.
    /// </summary>
    public bool ExternalAimShake
    {
        get;
        set;
    }

    /// <summary>
    /// The Vector3 converts to Vector2 and z is dropped: x goes to pitch, y to yaw.
    /// </summary>
    public void SetExternalAimShake(Vector3 v)
    {
        _currentAimShake = v;
    }

    float _lerpAimShake = 0;

    SubmersionChecker m_SubmersionChecker;
    PlayerVision m_PlayerVision;

    GUIStatusInfo m_UIStatusInfo;

    private Ray m_Ray;
    private RaycastHit m_Hit;

    /// <summary>
    /// Overwritten by both CollisionCheck and UpdateAimedObject with their own RaycastAll results.
    /// </summary>
    private RaycastHit[] m_AllHits;

    /// <summary>
    /// The target position plus offset, computed in UpdatePosition. CollisionCheck casts from it,
    /// so it uses the point from the previous LateUpdate.
    /// </summary>
    private Vector3 m_vModifiedTargetPosition = Vector3.zero;

    void Awake()
    {
        //Singleton, maybe bad solution
        if (Instance == null) Instance = this;
        else if (Instance != this)
        {
            // A duplicate destroys its whole game object and stops before touching any references.
            Destroy(gameObject);
            return;
        }

        _cameraDollyEffect = GetComponent<CameraDollyEffect>();

        // Starting in Default also disables the dolly component.
        SetMode(Mode.Default);
        _crosshair.SetActive(false);

        // Camera.main is the camera tagged MainCamera. AimedAtPoint defaults to one unit in front
        // of it, the same value ClearAimedObject restores.
        _camera = Camera.main;

        _target = _playerCameraTarget;

        AimedAt = null;
        AimedAtPoint = _camera.transform.position + _camera.transform.forward;
        _isInitialized = false;
    }

    void OnEnable()
    {
        Debug.Log("### CC enabled");

        // Before Start has run the player references are not fetched, so this setup is deferred to
        // Start.
        if (!_isInitialized)
            return;

        UpdateCurrentProfile();
        // Rotation is seeded from the current local Euler angles so that re-enabling keeps the
        // view instead of snapping to zero.
        Vector3 e = transform.localRotation.eulerAngles;
        RotX = e.x;
        RotY = e.y;
        _distance = _currentProfile.Distance;

        PlayerHealth playerHealth = Player.Instance.GetComponent<PlayerHealth>();
        // On death the death profile becomes the override.
        playerHealth.OnDeathEvent += OnPlayerDeath;
    }

    void Start()
    {
        _isInitialized = true;

        m_IBMC = Player.Instance.GetComponent<InputBasedMovementController>();
        m_SubmersionChecker = Player.Instance.GetComponent<SubmersionChecker>();
        m_PlayerVision = GetComponentInChildren<PlayerVision>();
        m_UIStatusInfo = GUIStatusInfo.Instance;

        // Runs the enable-time setup that the first OnEnable skipped.
        OnEnable();

        ControllerSupport cs = ControllerSupport.Instance;
        cs.OnActivatedEvent += OnControllerActivated;
        cs.OnDeactivatedEvent += OnControllerDeactivated;
        // Covers a controller that became active before this subscription existed, whose event was
        // therefore missed.
        if (ControllerSupport.Instance.IsActive()) OnControllerActivated();

        // With no mesh assigned, the object holding the player's KazekBodyConnect becomes the mesh
        // toggled by profiles.
        if (!_playersMesh)
            _playersMesh = Player.Instance.GetComponentInChildren<KazekBodyConnect>().gameObject;

    }
    private void OnDestroy()
    {
        ControllerSupport cs = ControllerSupport.Instance;
        cs.OnActivatedEvent -= OnControllerActivated;
        cs.OnDeactivatedEvent -= OnControllerDeactivated;
    }

    void Update()
    {
        _isRadialMenuOpen= GUIInteractions.Instance.IsInteractionsMenuOpened;
        m_bUIOpened = GUIManager.Instance && GUIManager.Instance.IsAnyWindowOpened;

        // Mesh visibility follows the profile every frame, so a ShowPlayerMesh call lasts only
        // until the next Update.
        if (_playersMesh)
            _playersMesh.SetActive(CurrentCameraProfile.EnablePlayersMesh);

        UpdateCrosshair();
        // The profile is rebuilt before the mode check. Aiming then replaces it, and that
        // replacement stays in effect through LateUpdate of the same frame.
        UpdateCurrentProfile();

        if (CurrentMode == Mode.DollyEffect) return;
        else if (CurrentMode == Mode.Aiming)
            _currentProfile = _defaultAimingProfile;

        // The input path is chosen by the ControllerSupport activation events.
        if (m_bControllerActive) UpdateInput_Controller();
        else UpdateInput();

        UpdateFieldOfView();
        UpdateAimedObject();
        UpdateDrunkVision();

        // Collision is checked only for profiles set back more than one unit. Closer profiles,
        // such as a first-person distance of 0, get no shortening.
        if (_currentProfile.Distance > 1.0f)
        {
            m_fCollisionTimer -= Time.deltaTime;
            if (m_fCollisionTimer < 0.0f)
            {
                m_fCollisionTimer = 0.2f;
                CollisionCheck();
            }
        }
        else
        {
            m_fCollisionDistanceOffset = 0;
        }
    }

    [TextArea(3, 20)]
    public string m_sDebug = "";

    /// <summary>
    /// Casts backwards along the view from one unit behind the modified target point, over the rest
    /// of the profile distance. Example: distance 5 with the nearest hit at 2 gives offset
    /// (5−2)−1+0.5 = 2.5. The obstacle sits 3 units behind the target, and the camera ends 2.5
    /// units back, half a unit in front of it.
    /// </summary>
    private void CollisionCheck()
    {
        float fOffset = 1.0f;

        m_AllHits = Physics.RaycastAll(m_vModifiedTargetPosition - (transform.forward * fOffset), -transform.forward, _currentProfile.Distance - fOffset, m_CollisionCheckLayerMask, QueryTriggerInteraction.Ignore);
        if (m_AllHits.Length > 0)
        {
            m_Hit = Utils.GetClosestRaycastHit(ref m_AllHits);

            m_fCollisionDistanceOffset = (_currentProfile.Distance - m_Hit.distance) - fOffset + 0.5f;
        }
        else
        {
            m_fCollisionDistanceOffset = 0;
        }
    }

    void LateUpdate()
    {
        if (CurrentMode == Mode.DollyEffect) return;
        // Rotation must come first because UpdatePosition backs the camera off along the freshly
        // set transform.forward.
        UpdateRotation();
        UpdatePosition();
    }

    void OnGUI()
    {
        if (ShowDebug)
        {
            // Shows the status text that UpdateAimedObject writes into m_sDebug.
            GUI.Label(new Rect(Screen.width - 300, 100, 300, 300), m_sDebug);

            GUI.Box(new Rect(Screen.width - 180, 300, 170, 120), PostProcessingManager.ms_Instance.GetDebugInfo);
        }
    }

    public void SetMode(Mode mode)
    {
        CurrentMode = mode;
        // Only SetMode toggles the dolly component. The input methods assign CurrentMode directly,
        // but only switch between Default and Aiming.
        _cameraDollyEffect.enabled = mode == Mode.DollyEffect;
    }

    public void OverrideProfile(CameraProfile cameraProfile)
    {
        // Takes effect at once. Passing null falls back to _fpp.
        _override = cameraProfile;
        UpdateCurrentProfile();
    }
    public void OverrideCameraTarget(CameraTarget cameraTarget)
    {
        _target = cameraTarget;
        UpdateCurrentProfile();
    }

    public void ResetCameraTarget()
    {
        // No profile refresh here. The next Update's UpdateCurrentProfile applies the change.
        _target = _playerCameraTarget;
    }

    public void ResetRotation()
    {
        RotX = RotY = 0;
    }

    public void ResetRotationX()
    {
        RotX = 0;
    }

    public void ResetToDefault()
    {
        // The profile returns to _fpp on the next UpdateCurrentProfile.
        _override = null;
    }

    public void Set(Transform tSource)
    {
        // Copies only the source's local yaw and levels the pitch.
        Vector3 a = tSource.localEulerAngles;
        RotX = 0;
        RotY = a.y;
    }

    public void SetRotation(float x, float y)
    {
        RotX = x;
        RotY = y;
    }
    public void AddRotation(float x, float y)
    {
        RotX += x;
        RotY += y;
    }

    void UpdateInput()
    {

        // A window being open forces Default mode and stops look input. The next check covers the
        // cached flags, the radial menu and the rotation lock in the same way.
        if (GUIManager.Instance && GUIManager.Instance.IsAnyWindowOpened)
        {
            CurrentMode = Mode.Default;
            _camInputVector.x = _camInputVector.y = 0;
            return;
        }

        if (m_bUIOpened || _isRadialMenuOpen || m_bRotationLock)
        {
            CurrentMode = Mode.Default;
            _camInputVector.x = _camInputVector.y = 0;
            return;
        }

        // Aiming starts on press only if the profile allows it, and ends on release in any case.
        if (Input.GetKeyDown(_aimingModeKey) && _currentProfile.AllowAiming)
            CurrentMode = Mode.Aiming;
        if (Input.GetKeyUp(_aimingModeKey))
            CurrentMode = Mode.Default;

        _camInputVector.x = Input.GetAxis("Mouse X");
        // With invert off, moving the mouse up (positive axis) lowers RotX. In Unity a lower X
        // angle pitches the view upward.
        _camInputVector.y = Input.GetAxis("Mouse Y") * (Settings.Instance.Controls.invert_y_axis ? 1 : -1);
    }

    void UpdateRotation()
    {
        if (!m_bUIOpened && !_isRadialMenuOpen)
        {
            if (_currentProfile.AllowHorizonstalRotation)
            {
                float sensitivity = _currentProfile.Sensitivity;

                // Yaw step = input × movement SpeedModifier × profile sensitivity × user aim or
                // look sensitivity. Example: 0.5 × 1 × 2 × 1.5 = 1.5 degrees.
                _rotYDiff = _camInputVector.x * m_IBMC.SpeedModifier * (sensitivity * (CurrentMode == Mode.Aiming ? Settings.Instance.Controls.aim_sensitivity : Settings.Instance.Controls.look_sensitivity));
                RotY += _rotYDiff;

            }
            if (_currentProfile.AllowVerticalRotation)
            {

                float sensitivity = _currentProfile.Sensitivity;

                RotX += _camInputVector.y * m_IBMC.SpeedModifier * (sensitivity * (CurrentMode == Mode.Aiming ? Settings.Instance.Controls.aim_sensitivity : Settings.Instance.Controls.look_sensitivity));
            }

            // Pitch is clamped to the profile's own range or to ±80 degrees. Without
            // BoundariesXAxis it is unbounded.
            if (_currentProfile.BoundariesXAxis)
            {
                if (_currentProfile.BoundariesXAxisOverride)
                {
                    RotX = Mathf.Clamp(RotX, _currentProfile.BoundariesXAxisMinMax.x, _currentProfile.BoundariesXAxisMinMax.y);
                }
                else
                {
                    RotX = Mathf.Clamp(RotX, _xRotationAngleMin, _xRotationAngleMax);
                }
            }
        }
        else
        {
            _rotYDiff = 0;
        }

        // Procedural sway runs only for the profile named "DefaultAiming", while the player holds
        // a gun and no window is open.
        if (_currentProfile.name == "DefaultAiming" && Player.Instance.GetComponent<GunHoldingBehaviour>() && !GUIManager.Instance.IsAnyWindowOpened)
        {
            float bonusDrunk = 0;

            if (Player.Instance.IsDrunk)
            {
                bonusDrunk = 10.0f; //apply static value now
            }

            float playerSpeed = Player.Instance.GetComponent<Rigidbody>().velocity.magnitude;
            // Speeds under 1 count as standing still, so small drift adds no shake.
            playerSpeed = playerSpeed < 1.0f ? 0.0f : playerSpeed;

            float finalvelocity = playerSpeed + bonusDrunk;

            // Sway speed and vertical size grow with speed, and drunkenness adds a fixed 10.
            // Example: sober and still gives speed ×1 and vertical 3. Drunk and still gives speed
            // ×31 and vertical 3 + 10/6 ≈ 4.67.
            float speedOfShake = _speedOfAimShake * (1.0f + finalvelocity * 3.0f);
            float amountOfShakeVertical = _amountOfAimShakeVertical + (finalvelocity / 6.0f);

            float currentSpeedOfP = speedOfShake * Time.deltaTime;
            _currentAimShake = Vector2.MoveTowards(_currentAimShake, _targetPositionAimShake, currentSpeedOfP);
            // A new target is picked only once the current one is reached. At zero velocity the
            // vertical jitter range is zero and the yaw range is ±0.3.
            if (_currentAimShake == _targetPositionAimShake)
            {
                float bonusCorrection = finalvelocity * 0.5f;
                float bonusCorrection2 = finalvelocity * 0.5f;

                float updown = UnityEngine.Random.Range(-0.05f * bonusCorrection, 0.05f * bonusCorrection);
                float leftright = UnityEngine.Random.Range(-_amoutnOfAimShakeHorizontal - bonusCorrection2, _amoutnOfAimShakeHorizontal + bonusCorrection2);

                float x;
                if (_aimShakeUp)
                {
                    _aimShakeUp = false;
                    x = -amountOfShakeVertical + updown;
                }
                else
                {
                    _aimShakeUp = true;
                    x = amountOfShakeVertical + updown;
                }

                _targetPositionAimShake = new Vector2(x, leftright);
            }
        }
        else if (!ExternalAimShake)
        {
            _currentAimShake = Vector2.zero;
        }

        // Shake is layered onto the view here and never written back into RotX/RotY.
        m_qLocalRotation = Quaternion.Euler(RotX + _currentAimShake.x, RotY + _currentAimShake.y, 0);

        // A profile with sensitivity 0 or below leaves the camera rotation untouched.
        if (_currentProfile.Sensitivity > 0)
        {

            if (_currentProfile.UseTargetRotation)
            {
                // The view angles become relative to the target's own rotation.
                transform.rotation = _target.transform.rotation * m_qLocalRotation;
            }
            else
            {
                transform.rotation = m_qLocalRotation;
            }


            // When the target does not drive its own rotation, it is turned to match the camera.
            if (!_target.m_bApplyRotation)
            {
                _target.transform.rotation = transform.rotation;
            }
        }
    }

    void UpdatePosition()
    {
        // A fixed world position; distance, offset and collision are ignored.
        if (_currentProfile.OverrideTransform)
        {
            transform.position = _currentProfile.OverridePosition;
            return;
        }

        // A transition speed of 0 freezes the camera where it is.
        if (CurrentCameraProfile.TransitionSpeed.Equals(0)) return;

        float tmpDist = _currentProfile.Distance;

        // ttl is the largest step per frame, in units, for both distance and offset, capped at 1.
        // Example: speed 5 at 0.02 s gives 0.1. Infinite speed snaps at once.
        float ttl = Mathf.Clamp01(_currentProfile.TransitionSpeed * Time.smoothDeltaTime);
        if (_currentProfile.TransitionSpeed.Equals(float.PositiveInfinity))
        {
            ttl = 1.0f;
        }

        // Collision shortening applies only to positive distances, with a floor of 2. A profile
        // distance of 1.5 therefore also ends up at 2.
        if (_currentProfile.Distance > 0.0f)
        {
            tmpDist -= m_fCollisionDistanceOffset;

            if (tmpDist < 2.0f)
            {
                tmpDist = 2.0f;
            }
        }

        _distance = Mathf.MoveTowards(_distance, tmpDist, ttl);
        _currentOffset = Vector3.MoveTowards(_currentOffset, _currentProfile.Offset, ttl);

        // The offset is applied along the target's local forward, right and up axes.
        m_vModifiedTargetPosition = _target.transform.position;
        m_vModifiedTargetPosition += _target.transform.forward * _currentOffset.z;
        m_vModifiedTargetPosition += _target.transform.right * _currentOffset.x;
        m_vModifiedTargetPosition += _target.transform.up * _currentOffset.y;

        // The camera sits _distance units behind the offset point along its own view direction.
        transform.position = m_vModifiedTargetPosition - transform.forward * _distance;
    }

    void UpdateFieldOfView()
    {
        // Lerp factor for the field of view. Infinite transition speed snaps it.
        float trans = Mathf.Clamp01(Time.smoothDeltaTime * _currentProfile.TransitionSpeed);
        if (_currentProfile.TransitionSpeed.Equals(float.PositiveInfinity))
        {
            trans = 1.0f;
        }

        // for the rifle FOV
        float newFov = 0;
        GunHoldingBehaviour ghb = Player.Instance.GetComponent<GunHoldingBehaviour>();
        // While aiming with a gun, the gun's FOV replaces the profile's.
        if (ghb && CurrentMode == Mode.Aiming)
        {
            newFov = ghb.GetGun.GetFov;
        }
        else
        {
            newFov = _currentProfile.GetFov();
        }

        _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, newFov, trans);
        // The held-item camera always mirrors the main camera's FOV.
        _cameraItemInHand.fieldOfView = _camera.fieldOfView;
    }

    /// <summary>
    /// Handle aimed behaviour cached 
    /// </summary>
    void UpdateAimedObject()
    {
        // Cleared each call; the branches below write a short status for the debug overlay.
        m_sDebug = "";

        // With outlines disabled or a UI open, any current highlight is dropped.
        if (!_currentProfile.AllowOutline || m_bUIOpened)
        {
            //Clear in case if camera was moved to 3rd person (And if some object was already aimed)
            if (AimedAt)
                ClearAimedObject();

            m_sDebug = "returning 1";

            return;
        }

        // While the player is airborne, the highlight is cleared on every Update, not only at the
        // raycast rate.
        if (!m_IBMC.IsGrounded)
        {
            ClearAimedObject();
            return;
        }

        m_sDebug = "Checking";

        //Make raycasts with given rate
        if (Time.time - _timeOfLastReycast > _raycastsRate)
        {
            _timeOfLastReycast = Time.time;

            AnimalHealth hitAnimalHealth = null;
            AnimalCage hitAnimalCage = null;
            DynamicItemStack hitSoloItem = null;

            //Raycast
            m_Ray.origin = _camera.transform.position;
            m_Ray.direction = _camera.transform.forward;

            // The range adds the profile distance because the camera may sit behind the player.
            m_AllHits = Physics.RaycastAll(m_Ray, _currentProfile.Distance + _currentProfile.MaxDistanceToTriggerOutline, _raycastMask);

            if (m_AllHits.Length > 0)
            {
                // Chooses one hit from the set, using the outline mask and the "Animal" tag.
                m_Hit = Utils.GetClosestRaycastHitTriggerLater(ref m_AllHits, m_OutlineMask, "Animal");

                #region AimedAt
                //Check if object is on outline mask
                if (Utils.IsInLayerMask(m_Hit.collider.gameObject.layer, m_OutlineMask))
                {
                    AimedAt = m_Hit.collider.gameObject;
                    AimedAtPoint = m_Hit.point;

                    //I know, little messy, but simple....Nice idea for better structure: Outline manager class, raycast here, outline taken care of there
                    if (AimedAt.GetComponent<IIgnoreOutline>() == null && !AimedAt.CompareTag("IgnoreOutline"))
                    {

                        // A hit on a child collider of an Item retargets AimedAt to the Item's
                        // object, so the whole item is outlined.
                        GameObject objectTakesOutline = AimedAt;
                        Item itemComp = AimedAt.GetComponent<Item>();
                        if (itemComp == null)
                        {
                            itemComp = AimedAt.GetComponentInParent<Item>();
                            if (itemComp != null)
                            {
                                AimedAt = itemComp.gameObject;
                                objectTakesOutline = AimedAt;
                            }
                        }

                        if (itemComp)
                        {
                            if (itemComp.gameObject != AimedAt)
                                ClearAimedObject();

                            // some items use cheaper version of outline than the full mesh duplication
                            if (itemComp.GetObjectForOutline)
                                objectTakesOutline = itemComp.GetObjectForOutline;

                        }
                        else if (m_Hit.collider.gameObject != AimedAt)
                        {
                            ClearAimedObject();
                        }

                        // Reuses an existing Outline or adds one to the chosen object.
                        Outline outline = objectTakesOutline.GetComponent<Outline>();
                        if (!outline)
                            outline = objectTakesOutline.AddComponent<Outline>();


                        // Moving to a different outline removes the previous one unless it is
                        // perma.
                        if (m_LastOutline != outline)
                        {
                            ClearLastOutline();
                            m_LastOutline = outline;
                        }

                        AIAnimal2_0 ai = objectTakesOutline.GetComponent<AIAnimal2_0>();

                        // prevent resetting the settings when the item is perma outline, like hay stand; to improve lag
                        if (!outline.GetPerma)
                        {
                            // Animals near death turn red, other animals keep their current
                            // colour, and non-animals are set to white.
                            if (ai)
                            {
                                if (ai.GetIsDeathNear)
                                    outline.OutlineColor = Color.red;
                            }
                            else
                            {
                                outline.OutlineColor = Color.white;
                            }

                            outline.OutlineMode = _outlineMode;
                            outline.OutlineWidth = _outlineWidth;

                            outline.ForceUpdateMaterials();
                        }

                    }
                    else if (m_Hit.collider.gameObject != AimedAt)
                    {
                        ClearAimedObject();
                    }
                }
                else
                {
                    if (m_Hit.collider.gameObject != AimedAt)
                    {
                        ClearAimedObject();
                    }
                }
                #endregion AimedAt		

                // The status panel is hidden on each raycast. The matching Setup call below shows
                // it again.
                m_UIStatusInfo.Show(false);

                // sort of a different priority for touching animals, livestock is ignored in the priority list alt the top
                AnimalHealth aimedAnimalHealth = m_Hit.collider.GetComponent<AnimalHealth>();
                AnimalCage aimedAnimalCage = m_Hit.collider.GetComponent<AnimalCage>();
                DynamicItemStack aimedSoloItem = m_Hit.collider.GetComponent<DynamicItemStack>();

                // Priority: cage, then a living animal, then an item stack, then a crop cell.
                if (aimedAnimalCage != null)
                {
                    hitAnimalCage = aimedAnimalCage;
                }
                else if (aimedAnimalHealth != null &&
                    aimedAnimalHealth.StateHealth != AIHealth.HealthState.Dead)
                {
                    hitAnimalHealth = aimedAnimalHealth;
                }
                else if (aimedSoloItem != null)
                {
                    hitSoloItem = aimedSoloItem;
                }
                else
                {

                    // Crop cells are checked only when looking steeply down: a direction y of −0.6
                    // is about 37 degrees below horizontal.
                    if (m_Ray.direction.y <= -0.6f)
                    {
                        CropCell hitCell = CropManager.GetInstance().GetCellAt(CropCell.ToIntX(m_Hit.point.x), CropCell.ToIntZ(m_Hit.point.z));

                        if (hitCell != null
                            && !hitCell.IsAutoGenerated()
                            && _camera.transform.position.y - hitCell.m_fHeight < 2.0f)
                        {
                            hitCell.RefreshStatusInfo();
                            m_UIStatusInfo.Setup(hitCell);
                        }
                    }
                }
            }
            else
            {
                ClearAimedObject();
            }


            // With no animal aimed at, a living animal the player is holding still shows its
            // status.
            if (hitAnimalHealth == null && Player.Instance.AdditionalItemHolder.ObjectBeingHeld)
            {
                AnimalHealth ah = Player.Instance.AdditionalItemHolder.ObjectBeingHeld.GetComponent<AnimalHealth>();
                if (ah != null && ah.StateHealth != AIHealth.HealthState.Dead)
                {
                    hitAnimalHealth = ah;
                }
            }

            if (hitAnimalHealth)
            {
                //Show
                var aiAnimal = hitAnimalHealth.GetComponent<AIAnimal2_0>();
                // Wild animals show no status panel.
                if (aiAnimal.IsWild == false)
                    m_UIStatusInfo.Setup(hitAnimalHealth);
            }
            else if (hitAnimalCage)
            {
                m_UIStatusInfo.Setup(hitAnimalCage);
            }
            else if (hitSoloItem)
            {
                HayStand haystand = hitSoloItem.GetComponentInParent<HayStand>();
                if (haystand)
                {
                    m_UIStatusInfo.Setup(haystand);
                }

            }


            // An active radial canvas hides the panel after any Setup above.
            if (RadiasUICanvasManager.Instance.gameObject.activeSelf)
            {
                m_UIStatusInfo.Show(false);
            }

        }
    }

    void UpdateCrosshair()
    {
        // SetActive is called only when the state actually differs.
        if (_currentProfile.EnableCrosshair && !_crosshair.activeInHierarchy)
        {
            _crosshair.SetActive(true);
        }
        else if (!_currentProfile.EnableCrosshair && _crosshair.activeInHierarchy)
        {
            _crosshair.SetActive(false);
        }
    }

    void UpdateDrunkVision()
    {
        Player player = Player.Instance;
        if (!player)
            return;

        _drunkVision.gameObject.SetActive(player.IsDrunk);
        // Intensity is the drunk level plus the vision pulse.
        _drunkVision.SetIntensity(player.DrunkLevel + m_PlayerVision.Pulse);

    }

    void UpdateCurrentProfile()
    {
        if (_override)
        {
            _currentProfile = _override;
        }
        else
        {
            _currentProfile = _fpp;
        }

        // These flags go to the player target even while another target is overriding it.
        _playerCameraTarget.m_bApplyRotation = _currentProfile.TargetApplyRotation;
        _playerCameraTarget.Smooth = _currentProfile.SmoothMovement;
    }

    public void ClearAimedObject()
    {
        // Removes the non-perma outline from the aimed object, or from its item's outline object,
        // unless it implements IIgnoreOutline.
        if (AimedAt != null)
        {
            GameObject objectTakesOutline = AimedAt;
            Item itemComp = AimedAt.GetComponent<Item>();
            if (itemComp && itemComp.GetObjectForOutline)
            {
                objectTakesOutline = itemComp.GetObjectForOutline;
            }

            if (objectTakesOutline.GetComponent<IIgnoreOutline>() == null)
            {
                Outline outline = objectTakesOutline.GetComponent<Outline>();
                if (outline && !outline.GetPerma)
                    Destroy(outline);
            }
        }
        AimedAt = null;
        AimedAtPoint = _camera.transform.position + _camera.transform.forward;
        // Also hides the status panel and drops the last tracked outline.
        GUIStatusInfo.Instance.Show(false);
        ClearLastOutline();
    }
    public void ClearLastOutline()
    {
        // A perma outline is neither destroyed nor forgotten, so it stays tracked.
        if (m_LastOutline && !m_LastOutline.GetPerma)
        {
            Destroy(m_LastOutline);
            m_LastOutline = null;
        }
    }
    void OnPlayerDeath()
    {
        OverrideProfile(m_DeathProfile);
    }

    public void ShowPlayerMesh(bool b)
    {
        if (_playersMesh)
            _playersMesh.SetActive(b);
    }

    public void SetRotationLock(bool b)
    {
        m_bRotationLock = b;
    }

    public void SaveCameraMode(int iMode)
    {
        // Stored under the PlayerPrefs key "CameraMode" with no range check.
        PlayerPrefs.SetInt("CameraMode", iMode);
    }

    public int GetCameraMode()
    {
        if (PlayerPrefs.HasKey("CameraMode"))
        {
            return PlayerPrefs.GetInt("CameraMode");
        }
        else { return CameraMode.TPP; } // default is shoulder
    }

    /// <summary>
    /// Toggled by the ControllerSupport events; selects UpdateInput_Controller in Update.
    /// </summary>
    bool m_bControllerActive = false;

    ControllerSupport m_CS;

    void OnControllerActivated()
    {
        m_bControllerActive = true;
        // Cached on activation and read only while a controller is active.
        m_CS = ControllerSupport.Instance;
    }

    void OnControllerDeactivated()
    {
        m_bControllerActive = false;
    }

    void UpdateInput_Controller()
    {

        if (GUIManager.Instance && GUIManager.Instance.IsAnyWindowOpened)
        {
            CurrentMode = Mode.Default;
            _camInputVector.x = _camInputVector.y = 0;
            return;
        }

        if (m_bUIOpened || _isRadialMenuOpen || m_bRotationLock)
        {
            CurrentMode = Mode.Default;
            _camInputVector.x = _camInputVector.y = 0;
            return;
        }

        // Unlike the mouse path, this uses the held state: Aiming while zoom is held and allowed,
        // Default as soon as it is released.
        bool zoom = SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.Zoom);

        if (zoom && _currentProfile.AllowAiming)
            CurrentMode = Mode.Aiming;
        if (!zoom)
            CurrentMode = Mode.Default;

        // Stick axes are scaled by 4. Here the invert setting multiplies by −1, and non-inverted
        // passes the stick value through unchanged.
        _camInputVector.x = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_R_H) * 4;
        _camInputVector.y = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_R_V) * (Settings.Instance.Controls.invert_y_axis ? -1 : 1) * 4;
    }

    public static void LookAtAndHighlight(GameObject target, Color outlineColor)
    {
        // Requires Instance to exist. It adds a temporary look-at component aimed at the target's
        // current position.
        CameraTemporaryLookAt ctla = Instance.gameObject.AddComponent<CameraTemporaryLookAt>();
        ctla.Init(target.transform.position);

        Outline outline = target.gameObject.GetComponent<Outline>();
        if (!outline)
            outline = target.gameObject.AddComponent<Outline>();

        // prevent resetting the settings when the item is perma outline, like hay stand; to improve lag
        if (!outline.GetPerma)
        {
            outline.OutlineColor = outlineColor;
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.OutlineWidth = 7;

            outline.ForceUpdateMaterials();

            outline.FadeoutAndAutodestruct(1f);
        }
    }

}
