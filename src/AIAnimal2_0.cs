/*
 * Drives one animal's behaviour on top of AIBasic: each frame Update counts down timers, refreshes
 * dirt and its material, maps the current SystemMode onto a state-machine state, and checks the
 * player's distance. Less frequent work arrives through callbacks. TimeHasChanged advances
 * pregnancy, growth, steroid decay and lifespan by the in-game seconds that passed, and OnGetUp
 * handles birth, growing up and auto-feeding. Registration with AnimalsManager and
 * TimeSlicerAnimals follows the enable, disable and destroy lifecycle. The player's options are
 * built in GetInteractions. State is saved and restored as one '|'-separated record ending in '^',
 * written by GiveAdditionalInfoSave and read back in the same field order by
 * ReadAdditionaInfoFromSave.
 */
using MalbersAnimations;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Abstract animal base that adds modes, dirt, breeding, ageing, steroids, tying, hats and save
/// data to AIBasic. It listens to player sleep and to in-game time changes. Subclasses such as
/// cows, goats, horses and chickens are recognised here by GetType or GetComponent checks, not by
/// overrides.
/// </summary>
public abstract class AIAnimal2_0 : AIBasic, IOnPlayerSleepListener, ITimeHasChangedListener
{
    /// <summary>
    /// UpdateBasicBehaviour reads these values every frame. FollowPlayer forces LeadState and
    /// AnimalPen forces AnimalPenState. StayStill, OnTransport and Tied pin IdleState, and
    /// StayStillCauseOfDistance pins IdleState only while CheckMovementForFarPlayer allows it.
    /// FirePanic, Guard, Normal and BeinHold leave the state machine alone, and the remaining
    /// values match no case there.
    /// </summary>
    public enum SystemMode
    {
        FollowPlayer,
        ShowPlace,
        SleepInPlace,
        DrunkRide,
        StayStill,
        StayStillCauseOfDistance,
        FirePanic,
        Guard,
        AnimalPen,
        Normal,
        Tied,
        BeinHold,
        OnTransport,
    }

    /// <summary>
    /// Invoked by LeadAnimal after Mode becomes FollowPlayer and before the animal is added to the
    /// player's led-animal list.
    /// </summary>
    public Action OnStartLeading { get; set; }
    public Action OnStopLeading { get; set; }

    /// <summary>
    /// Written by leading, tying, pen entry and the distance check. GetInteractions also reads it
    /// to hide options, for example Kick and Ride while Tied or OnTransport.
    /// </summary>
    public SystemMode Mode = SystemMode.Normal;

    [Header("Float")]
    protected const float _distanceDetectPlayerBaseOnVision = 27f;

    [Header("Dirt")]
    [SerializeField] private AnimalColorMaterial[] _dirtLevelMaterial;
    [Serializable]
    private struct AnimalColorMaterial
    {
        public Material[] _materials;
    }

    [SerializeField] protected SkinnedMeshRenderer[] _animalsBodyMeshRenderers;
    /// <summary>
    /// Dirt ranges from 0 to MaxDirt. UpdateDirt clamps it every frame, so values pushed outside
    /// the range by CleanAnimal or other writers are corrected on the next frame.
    /// </summary>
    [SerializeField] private float _dirt;
    /// <summary>
    /// Frame modulus for CheckGoingToAnimalPenStatusUpdate. It starts at 1 so the first frame
    /// always checks, and afterwards it is re-rolled to between 1 and 9.
    /// </summary>
    private int _randomFrameCheckGoingAnimalPen = 1;
    /// <summary>
    /// Starts at -1, so the first UpdateDirt always differs from any real band and applies a dirt
    /// material once.
    /// </summary>
    private int _lastIndexDirt = -1;
    /// <summary>
    /// Cooldown flag for SetDirtByDung. ShitCDCountDown clears it after 3 seconds.
    /// </summary>
    private bool _shitCD;
    public const float MaxDirt = 100f;
    private const float _timerCheckDirtDate = 1f; //check clean every x time
    private float _timeLeftCheckDirtDate;
    /// <summary>
    /// Dirt added per in-game day elapsed. Half a day since the last check adds 0.25.
    /// </summary>
    private float _dirtMulit = 0.5f;
    /// <summary>
    /// Frame modulus for UpdatePlayerDistance. It starts at 50 and is re-rolled to between 30 and
    /// 49 after each check, which spreads animals over different frames.
    /// </summary>
    private int _randomFrameCheckDistancePlayer { get; set; } = 50;
    /// <summary>
    /// Scales both detection paths for wild animals: the sight radius and the speed-based hearing
    /// range.
    /// </summary>
    [SerializeField] private float _weightSoundDetect = 1f;
    /// <summary>
    /// While set, Update zeroes _dirt before UpdateDirt runs, which keeps the clean material on.
    /// </summary>
    public bool BlockDirt;

    [Header("Meat")]
    [SerializeField] private GameObject _meatPrefab;
    [SerializeField] private int _amountOfMeat = 1;

    [Header("Features")]
    [SerializeField] private bool _isSmall;
    [SerializeField] private bool _isWild;
    [SerializeField] private bool _isFlying;
    [SerializeField] private bool _showAnimal;
    [SerializeField] private bool _isPet;
    [SerializeField] protected bool _isChild;

    [SerializeField] private ItemData[] _favouriteFood;
    public bool IsSpecial { get; set; }
    [Header("Colors of Animals")]
    [SerializeField] protected List<Texture> _colorTextures = new List<Texture>();
    /// <summary>
    /// Selects whether colouring swaps whole materials from _colorMaterials or only the _MainTex
    /// texture from _colorTextures.
    /// </summary>
    [SerializeField] private bool _colorChangeModeMaterial;
    [SerializeField] private List<Material> _colorMaterials = new List<Material>();
    /// <summary>
    /// Index into whichever colour list is active. It also selects the row of _dirtLevelMaterial,
    /// so both lists must have at least as many entries as the colours in use.
    /// </summary>
    protected int _randomColor;

    protected AnimalsManager _animalsManager { get; set; }
    #region Animal Sleeping Variables

    public PlaceToSleep PlaceToSleep { get; set; }
    public float TimeLeftForEatingFood { get; set; }
    #endregion    

    #region Self Cleaning
    /// <summary>
    /// In-game date of the last dirt accrual. CalculateDirtBaseOnDate measures elapsed days from
    /// here and then moves it to the current date.
    /// </summary>
    protected DateTime _lastDateDirtCheck { get; set; }

    public float Dirt { get { return _dirt; } }

    /// <summary>
    /// Write-only setter used for dung contact. The value is clamped to 0..MaxDirt. Further writes
    /// within the following 3 seconds are ignored because _shitCD stays set until ShitCDCountDown
    /// clears it.
    /// </summary>
    public float SetDirtByDung
    {
        set
        {
            if (_shitCD)
                return;

            _dirt = Mathf.Clamp(value, 0, MaxDirt);
            _shitCD = true;
            StartCoroutine(ShitCDCountDown());
        }
    }

    #endregion

    public int AmoutOfMeat { get { return _amountOfMeat; } }
    public GameObject MeatPrefab { get { return _meatPrefab; } }
    public bool IsSmall { get { return _isSmall; } }
    public bool IsWild { get { return _isWild; } }
    public bool IsFlying { get { return _isFlying; } }
    public bool IsChild { get { return _isChild; } }
    public bool IsPet { get { return _isPet; } }
    public bool GetShowAnimal { get { return _showAnimal; } }
    public bool SetShowAnimal { set { _showAnimal = value; } }
    public ItemData[] FavouriteFood { get { return _favouriteFood; } }
    public Vector3 PosInFlyToGo { get; set; }

    #region Finding eat place

    private CropCell _cropCellToEat;
    public CropCell GetCropCellToEat { get { return _cropCellToEat; } }
    public CropCell SetCropCellToEat { set { _cropCellToEat = value; } }
    public AnimalFoodContainer NearestAnimalFoodContainer { get; set; }

    private Vector3 _eatRotation;
    public Vector3 SetEatRotation { set { _eatRotation = value; } }
    public Vector3 GetEatRotation { get { return _eatRotation; } }

    /// <summary>
    /// Counts down in Update and is refilled to _timerCheckSourceFood (10 seconds) by
    /// ResetTimerCheckSourceFood; read through TimeLeftCheckSourceFood.
    /// </summary>
    protected float _timeLeftCheckSourceFood;
    private const float _timerCheckSourceFood = 10;
    public float TimeLeftCheckSourceFood { get { return _timeLeftCheckSourceFood; } }

    #endregion
    public Transform CenterOfBirdMovement { get; set; }
    public float TimeLeftFly { get; set; }
    public bool DebugMode;

    /// <summary>
    /// Flag for the animal being in a pen, set from outside. GetInteractions and IsInsideStrawedPen
    /// branch on it.
    /// </summary>
    protected bool _isAnimalInAnimalPen;
    /// <summary>
    /// Cached every 1 to 9 frames by CheckGoingToAnimalPenStatusUpdate. While true it hides Lead,
    /// Kick and Ride and allows CanTeleport.
    /// </summary>
    private bool _goingToAnimalPen;
    private bool _isInCannotRideZone;
    public float RunningAwayDistance = 70;
    private string _reactionKazio;

    [Header("FPP Ride")]
    [SerializeField] private Vector3 _cameraOffsetForRiding;
    [SerializeField] private Transform _frontRidingRay;
    [SerializeField] private Transform _backRidingRay;
    [SerializeField] private float _ridingAboveGround;
    public const float HighAboveGround = 70;
    public const float LowAboveGround = 55;

    private bool _blockRiding;

    [Header("Guard")]
    [SerializeField] private bool _isGuard;
    [SerializeField] private Transform _placeToGuard;
    [SerializeField] private float _guardRadius;
    /// <summary>
    /// Counts down in Update. When it drops below zero Update clears GoingBackToBase, so BackToBase
    /// lasts _timerGoBack seconds.
    /// </summary>
    private float _timeLeftGoBack;
    private const float _timerGoBack = 6;

    /// <summary>
    /// Kick cooldown. KickAnimal sets it to _timerKick, and the Kick interaction appears only after
    /// it falls below zero.
    /// </summary>
    protected float _timeLeftKick;
    protected const float _timerKick = 2;

    private SearchEatPathState _searchEatState;

    #region Ride Length
    [SerializeField] private float _customSpeed = 1f;
    [SerializeField] private float m_fJumpForce = 2.5f;
    #endregion

    [Header("No Dynamic Save file")]
    [SerializeField] private string _nameOfAnimal;
    public bool IsAnimalFromScene;
    public bool IsCopyDone { get; set; }
    public Transform LastParent { get; set; }

    protected Item _hatItem;
    private ItemContainer _itemContainerHat;
    [SerializeField] private Transform _hatPlace;
    [SerializeField] protected string _personalName;

    #region Breeding
    [Header("Breeding")]
    [SerializeField] private int _howManyChildrenToSpawn = 1;
    protected bool _isPregnant;
    /// <summary>
    /// Daily recovery progress per second. It equals PregnantMutli times 0.66, the factor
    /// PregnantTimeHasChanged applies to recovery.
    /// </summary>
    public const float RecoveryMulti = 9.24e-7f;
    protected float _recoveryTimePreg;
    /// <summary>
    /// Pregnancy progress per in-game second. Going from 0 to 1 takes about 714,286 seconds,
    /// roughly 8.3 in-game days.
    /// </summary>
    public const float PregnantMutli = 1.4e-6f;
    protected float _pregnantTime;
    /// <summary>
    /// Growth progress. A value of exactly 1 stops UpdateTimeGrowth. Newborns other than chickens
    /// start at 0, and CheckTimeGrowth converts a child past 0.6.
    /// </summary>
    protected float _growStage = 1;
    protected float _growMulti = 1;
    /// <summary>
    /// Set for a quarter of cow pregnancies. While true SpawnChildAnimal does nothing, and birth is
    /// left to the CalfBirth interaction.
    /// </summary>
    protected bool _needHelpWithPregnancy;
    [SerializeField] private GameObject m_ChildPrefab;
    private GameObject _shitPrefab;
    private bool _isBeingHeld;
    #endregion

    private bool _skipInAnimalsManager;

    #region Steroids (Time travels)
    /// <summary>
    /// Steroid dose, kept in 0..3 by SetStimpackDose. It decays in BoostTime and maps to levels in
    /// GetLevelOfSteroids.
    /// </summary>
    private float _doseOfSteroids;

    [SerializeField] private StimpackParticles _stimpackParticles;
    #endregion

    [Header("Tie")]
    [SerializeField] private Transform _jointChain;
    private Chain _chain;

    private bool _releasedFromCage;

    /// <summary>
    /// Seconds in one day. It converts between in-game seconds and the day-based life expectancy
    /// and pregnancy countdowns.
    /// </summary>
    private const float _lifeExpectancyMulti = 3600 * 24;

    /// <summary>
    /// Remaining life in days. Awake sets it to _maxLifeExpectency, and loading or ChangeToAdult
    /// may overwrite it afterwards.
    /// </summary>
    private float _currentLifeExpectancy = 1;
    [SerializeField] private float _maxLifeExpectency = 36;

    [SerializeField] private bool _timeResistance;
    /// <summary>
    /// Set by SpawnShit and cleared by the OnNewTimePeriod handler registered in Start, which
    /// allows one dropping per time period.
    /// </summary>
    private bool _spawnedShitToday;
    private bool _sick;

    #region Properties

    public Vector3 FirstPositionInTheSky { get; set; } = Vector3.zero;
    public bool IsForcedToSleep { get; set; }
    public bool TeleportToSleepPlace { get; set; }
    public bool IsNight { get; set; }
    public bool IsStayStill { get; set; }
    public Vector3 AnimalPenPointToReturn
    {
        get
        {
            return _animalPenPointToReturn;
        }
    }
    private Vector3 _animalPenPointToReturn { get; set; }
    public Transform AnimalPenPointToStay
    {
        get
        {
            return _animalPenPointToStay;
        }
    }
    private Transform _animalPenPointToStay { get; set; }
    public AnimalPenState AnimalPenState
    {
        get
        {
            return _animalPenState;
        }
    }
    protected AnimalPenState _animalPenState { get; set; }
    public AnimalPen AnimalPen { get; set; }

    public bool GetIsAnimalInAnimalPen { get { return _isAnimalInAnimalPen; } }
    public bool SetIsAnimalInAnimalPen { set { _isAnimalInAnimalPen = value; } }

    public bool GoingToAnimalPen { get { return _goingToAnimalPen; } }
    public bool GetIsInCannotRideZone { get { return _isInCannotRideZone; } }
    public bool SetIsInCannotRideZone { set { _isInCannotRideZone = value; } }
    public string GetReactionKazio { get { return _reactionKazio; } }
    public string SetReactionKazio { set { _reactionKazio = value; } }

    public GoToSleepState GoToSleepState { get; protected set; }

    public Vector3 PosForWalkingAround { get; protected set; }

    public int GetRandomColor { get { return _randomColor; } }

    public Vector3 CameraOffsetForRiding { get { return _cameraOffsetForRiding; } }

    public Transform FrontRidingRay { get { return _frontRidingRay; } }
    public Transform BackRidingRay { get { return _backRidingRay; } }
    public float RidingAboveGround { get { return _ridingAboveGround; } }

    public float CustomSpeed { get { return _customSpeed; } }
    public float JumpForce { get { return m_fJumpForce; } }

    public Interaction RideInteraction { get; protected set; }

    public bool SetBlockRiding { set { _blockRiding = value; } }

    public Transform SafePlace { get; set; }
    public Transform PlaceToGuard { get { return _placeToGuard; } }
    public bool GoingBackToBase { get; set; }
    public float GuardRadius { get { return _guardRadius; } }

    public string NameOfAnimal { get { return _nameOfAnimal; } }

    public Item GetItemHat { get { return _hatItem; } }
    public Item SetItemHat { set { _hatItem = value; } }
    public ItemContainer GetItemContainerHat { get { return _itemContainerHat; } }
    public string GetPersonalName { get { return _personalName; } }
    public string SetPersonalName { set { _personalName = value; } }

    public bool GetIsPregnant { get { return _isPregnant; } }
    public bool SetIsPregnant { set { _isPregnant = value; } }

    public float GetRecoveryTimePreg { get { return _recoveryTimePreg; } }
    public float SetRecoveryTimePreg { set { _recoveryTimePreg = value; } }
    /// <summary>
    /// Days of recovery left: the remaining fraction, divided by the per-second rate, divided by
    /// the seconds in a day. A value of 0.5 gives 0.5 / 9.24e-7 / 86400, about 6.3 days. Values of
    /// 1 or more give 0.
    /// </summary>
    public float GetRecoveryTimePregInverted
    {
        get
        {
            return ((Mathf.Clamp01(1 - _recoveryTimePreg) / RecoveryMulti) / _lifeExpectancyMulti);
        }
    }

    public float SetPregnantTime { set { _pregnantTime = value; } }
    public float GetPregnantTime { get { return _pregnantTime; } }
    /// <summary>
    /// Days until the pregnancy is due, using the same formula as the recovery getter. A value of
    /// 0.5 gives about 4.1 days, and anything at or above 1 gives 0.
    /// </summary>
    public float GetPregnantTimeInverted
    {
        get
        {
            return (Mathf.Clamp01(1 - _pregnantTime) / PregnantMutli) / _lifeExpectancyMulti;
        }
    }

    public float SetGrowStage { set { _growStage = value; } }

    public AnimalPlace AnimalPlace { get; set; }

    public bool GetBeingHeld { get { return _isBeingHeld; } }
    public bool SetBeingHeld { set { _isBeingHeld = value; } }
    public bool SetSkipInAnimalsManager { set { _skipInAnimalsManager = value; } }

    public float GetDoseOfSteroids { get { return _doseOfSteroids; } }
    public StimpackParticles StimpackParticles { get { return _stimpackParticles; } }

    public bool IsTied { get { return Mode == SystemMode.Tied; } }

    public bool SetReleasedFromCage { set { _releasedFromCage = value; } }

    public float SetCurrentLifeExpcetancy
    {
        set { _currentLifeExpectancy = value; }
    }

    public float GetCurrentLifeExpectancy { get { return _currentLifeExpectancy; } }

    /// <summary>
    /// Death counts as near once 4 or fewer days of life remain.
    /// </summary>
    public bool GetIsDeathNear { get { return _currentLifeExpectancy <= 4; } }

    public float GetMaxLifeExpectency { get { return _maxLifeExpectency; } }

    public bool GetTimeResistance { get { return _timeResistance; } }

    public bool SetSick { set { _sick = value; } }
    public bool GetSick { get { return _sick; } }
    #endregion

    /// <summary>
    /// Prepares state that does not depend on other objects. The ride interaction is built once and
    /// reused by MountInteractive, the hat container exists before any SetHat or load, and life
    /// starts full before a save can override it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        RandomizeTimerSound();
        LastParent = transform.parent;
        RideInteraction = new Interaction("Ride", typeof(RidingFPPActivity), this.gameObject);
        GenerateItemContainerHat();
        _currentLifeExpectancy = _maxLifeExpectency;
    }

    /// <summary>
    /// Finishes setup that needs singletons and the state machine. Registration happens only when
    /// not skipped, path failures are routed to ErrorReaction, listeners are subscribed, and a
    /// fresh animal is made ready to breed at once.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _shitPrefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Gunk", "Other");
        if (!_skipInAnimalsManager)
        {
            _animalsManager?.AddAnimalToBase(GetType(), this.gameObject);
            TimeSlicerAnimals.Instance.AddAnimal(this);
        }

        if (_customAIPath)
            _customAIPath.OnCantFindPath = ErrorReaction;

        // Starts the default animation at a random normalised time so animals spawned together do
        // not move in sync.
        _animator.Play(0, -1, UnityEngine.Random.Range(0f, 1f));
        ResetTimerFly();
        _timeController = TimeController.Instance;
        RefreshDateCheckDirt();

        // Assumes InitializeStateMachine registered GoForTheWalkState; KickAnimal later writes
        // through this reference.
        GoForTheWalkState = _avaibleStates[typeof(GoForTheWalkState)] as GoForTheWalkState;

        _timeController.SubscribeTimeHasChangedListener(this);
        // Lets SpawnShit drop again in each new time period.
        _timeController.OnNewTimePeriod += () =>
        {
            _spawnedShitToday = false;
        };

        if (_avaibleStates.ContainsKey(typeof(GoHomeState)))
            SetPosToMoveAround();

        // Recovery above 1 passes CheckRecoveryTime, so an animal that was neither loaded nor
        // released from a cage can breed immediately.
        if (!LoadedBySave && !_releasedFromCage)
            _recoveryTimePreg = 1.1f;

        // A dead animal drops its chain and leaves Tied mode.
        _health.OnDead += () =>
        {
            UntieAnimal();
        };
    }
    /// <summary>
    /// Re-registers after a disable. If AnimalsManager is not yet assigned, it retries every 0.1
    /// seconds through Invoke until SetupComponentsFromOtherObjects has run.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (!_animalsManager)
        {
            base.Invoke("OnEnable", 0.1f);
            return;
        }

        if (!_skipInAnimalsManager)
        {
            _animalsManager.AddAnimalToBase(GetType(), this.gameObject);
            TimeSlicerAnimals.Instance?.AddAnimal(this);
        }
    }

    /// <summary>
    /// Unregisters from both the time slicer and the manager unless this animal opted out through
    /// SetSkipInAnimalsManager.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (!_skipInAnimalsManager)
        {
            TimeSlicerAnimals.Instance?.RemoveAnimal(this);
            _animalsManager?.RemoveAnimalFromBase(GetType(), this.gameObject);
        }
    }

    /// <summary>
    /// Per-frame order: timers first, then the pen flag and night sleep check, so
    /// UpdateStateMachine sees fresh values, and the distance check and debug last.
    /// </summary>
    protected override void Update()
    {
        // Runs before UpdateDirt so the clamp and material pick see zero dirt.
        if (BlockDirt)
            _dirt = 0;

        _timeLeftCheckSourceFood -= Time.deltaTime;
        _timeLeftKick -= Time.deltaTime;
        _timeLeftGoBack -= Time.deltaTime;

        CheckGoingToAnimalPenStatusUpdate();
        CheckHoursSleepWhenPlayerIsSleepingUpdate();
        UpdateAnimator();
        UpdateDirt();
        UpdateStateMachine();
        UpdatePlayerDistance();
        UpdateDebug();
        // Ends the BackToBase window, which makes ReactToEnemy choose its other branches again.
        if (_timeLeftGoBack < 0)
            GoingBackToBase = false;
    }

    /// <summary>
    /// Forwards the physics step to the active state only.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (_currentState != null)
            _currentState.PhysicsTick();
    }
    /// <summary>
    /// Skipped during application quit, so no copy is spawned and the singletons are not touched.
    /// Otherwise the eating slot is freed, a scene animal may be replaced by an inactive copy, and
    /// listeners are removed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (QuitManager.GetIsApplicationQuitting)
            return;

        ResetAnimalFoodContainer();
        CheckCreateCopy();

        if (_timeController != null)
            _timeController.UnsubscribeTimeHasChangedListener(this);

        if (!_skipInAnimalsManager)
        {
            if (_animalsManager)
                _animalsManager.RemoveAnimalFromBase(GetType(), this.gameObject);

            TimeSlicerAnimals.Instance.RemoveAnimal(this);
        }
    }

    protected override void UpdateDebug()
    {
        base.UpdateDebug();

        if (_debugMode)
            DebugAnimalState.UpdateSpacialState(Mode);
    }

    /// <summary>
    /// Returns false only while the current state is sleeping, going to sleep or going to eat.
    /// StayStillCauseOfDistance then leaves those states running instead of forcing IdleState, and
    /// a missing state counts as true.
    /// </summary>
    protected bool CheckMovementForFarPlayer()
    {
        if (_currentState == null)
            return true;

        System.Type nextStateType = _currentState.GetType();

        if (nextStateType != typeof(SleepState) &&
            nextStateType != typeof(GoToSleepState) &&
            nextStateType != typeof(GoEatState))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Spawns at most one replacement for a scene-placed animal that was never moved under
    /// DynamicsHolder. The copy is inactive, keeps the same name and pose, and goes under the
    /// original parent.
    /// </summary>
    public void CheckCreateCopy()
    {
        bool lastParentIsNotDynamic = LastParent != DynamicsHolder.Instance.transform;

        if (IsAnimalFromScene && lastParentIsNotDynamic && !IsCopyDone)
        {
            // Instantiated under this transform and then moved to LastParent, so the copy ends up
            // beside the original rather than inside it.
            GameObject prefabA = Instantiate(
                SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName(_nameOfAnimal, "Home Animals"),
                transform);
            prefabA.transform.SetParent(LastParent);
            prefabA.name = transform.name;
            prefabA.transform.SetPositionAndRotation(transform.position, transform.rotation);
            prefabA.SetActive(false);
            IsCopyDone = true;
        }
    }

    public virtual void PlayerInsideChurchReaction(Collider collider) { }
    public virtual void PlayerOutsideChurchReaction(Collider collider) { }

    #region Interactions
    private void CatchAnimal()
    {
        SwitchToNewState(typeof(HoldState));
    }

    /// <summary>
    /// Enters KickedState, flags the walk state as kicked, and starts the 2-second cooldown that
    /// hides the Kick option.
    /// </summary>
    private void KickAnimal()
    {
        SwitchToNewState(typeof(KickedState));
        GoForTheWalkState.IsKicked = true;
        _timeLeftKick = _timerKick;
    }

    /// <summary>
    /// Drops dung at most once per time period. It does so only for animals that are not small,
    /// wild, flying or pets, 0.16 units above the animal's position and under DynamicsHolder.
    /// </summary>
    public void SpawnShit()
    {
        if (!_isSmall && !_isWild && !_isFlying && !_spawnedShitToday && !_isPet)
        {
            var shit = Instantiate(_shitPrefab, DynamicsHolder.Instance.transform);
            shit.transform.forward = Vector3.up;
            shit.transform.position = transform.position + Vector3.up * 0.16f;
            // The spawned dung is started on a TimePeriodTimeout component.
            shit.GetComponent<TimePeriodTimeout>().Activate();

            _spawnedShitToday = true;
        }
    }

    /// <summary>
    /// Releases any pen hold and switches to FollowPlayer, which UpdateBasicBehaviour turns into
    /// LeadState on the next frame. The animal is also registered with the player's leading state.
    /// </summary>
    public void LeadAnimal()
    {
        _animalPenState?.FreeAnimal();
        Mode = SystemMode.FollowPlayer;
        OnStartLeading?.Invoke();
        KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>().AddLedAnimal(this);
    }
    /// <summary>
    /// A harnessed horse stays still in place, and an animal in a pen keeps AnimalPen mode.
    /// Anything else returns to Normal. The animal is always removed from the player's led list.
    /// </summary>
    public virtual void StopLeadingAnimal()
    {
        var aiHorse = GetComponent<AIHorseV2_0>();
        if (aiHorse != null && aiHorse.Harnessed)
        {
            Mode = SystemMode.StayStill;
        }
        else if (Mode != SystemMode.AnimalPen)
        {
            Mode = SystemMode.Normal;
        }
        KazioStates.Instance.GetKazioStateByType<CharacterState_LeadingHorse>().RemoveLedAnimal(this);
    }

    /// <summary>
    /// Called on wake-up. A live, non-wild, hungry animal eats from the nearest food container
    /// without walking there.
    /// </summary>
    public void AutoFeed()
    {
        if (_health.StateHealth == AIHealth.HealthState.Dead ||
            _health.StateHealth == AIHealth.HealthState.Stunned) return;

        if (_isWild) return;

        if (!_health.IsHungry()) return;

        if (_searchEatState == null) return;

        // The nearest container is stored in NearestAnimalFoodContainer, and
        // ResetAnimalFoodContainer clears it again after eating.
        NearestAnimalFoodContainer = _searchEatState.FindNearestOne(false);

        if (NearestAnimalFoodContainer == null || NearestAnimalFoodContainer.IsEmpty() || _health.IsCompletelyStuffed())
            return;

        // player hint
        Player player = Player.Instance;
        // The spoken hint plays only if the container is within 4 units of the player.
        if (Vector3.Distance(NearestAnimalFoodContainer.transform.position, player.transform.position) < 4f)
        {
            player.SpeakAbility.Speak("Animals_Eating_So_Fast");
        }

        // Asks for a full MaxHunger portion. Whatever Eat returns is removed from hunger.
        _health.ReduceHunger(NearestAnimalFoodContainer.Eat(_health.MaxHunger, true));
        ResetAnimalFoodContainer();
    }

    public virtual void OnSleep(bool bInBed) { }
    /// <summary>
    /// Wake-up sequence. Meat state is refreshed first, which also happens for wild animals. Tame
    /// animals then give birth, may grow up, and auto-feed.
    /// </summary>
    public void OnGetUp()
    {
        AnimalDeadChangeMeat();

        if (_isWild)
            return;

        SpawnChildAnimal();
        CheckTimeGrowth();
        AutoFeed();
    }
    public virtual void OnSit() { }
    #endregion

    #region Date and Time update

    /// <summary>
    /// Applies the time step reported by TimeController to pregnancy, growth, steroid decay and
    /// lifespan in that order.
    /// </summary>
    public virtual void TimeHasChanged(DateTime currentDateTime)
    {
        TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
        // Any step longer than 259,200 seconds (72 hours) is ignored entirely, so none of the four
        // updates runs for it.
        float secondsAmount = (float)deltaTimeSpan.TotalSeconds;

        // skip massive time jump
        if (secondsAmount > 259200f)
            return;

        PregnantTimeHasChanged(secondsAmount);
        UpdateTimeGrowth(secondsAmount);
        BoostTime(secondsAmount);
        UpdateLifeExpectancy(secondsAmount);
    }

    /// <summary>
    /// Only live, non-wild females progress. Pregnancy advances while pregnant, and the recovery
    /// that gates the next pregnancy advances otherwise. Both are capped at 1.1.
    /// </summary>
    private void PregnantTimeHasChanged(float seconds)
    {
        if (_sex == Sex.Male || _isWild) return;

        if (_health.StateHealth == AIHealth.HealthState.Dead) return;

        // With PregnantMutli 1.4e-6, one in-game day of 86,400 seconds adds about 0.121, and a
        // value above 1 makes the animal due.
        if (_isPregnant)
        {
            _pregnantTime += seconds * PregnantMutli;
            _pregnantTime = Mathf.Clamp(_pregnantTime, 0, 1.1f);
        }
        else
        {
            // Recovery runs at 0.66 of the pregnancy rate, about 12.5 days to reach 1, or half
            // that inside a pen with straw.
            float boost = 1;
            if (IsInsideStrawedPen()) boost = 2f;

            _recoveryTimePreg += (seconds * PregnantMutli) * 0.66f * boost;
            _recoveryTimePreg = Mathf.Clamp(_recoveryTimePreg, 0, 1.1f);
        }

        if (DebugAnimalState.isActiveAndEnabled)
        {
            DebugAnimalState.UpdateIsPregnant(_isPregnant);
            DebugAnimalState.UpdatePregnantTime(_pregnantTime);
            DebugAnimalState.UpdatePregnantRec(_recoveryTimePreg);
        }
    }

    /// <summary>
    /// Growth runs only while the stage is not exactly 1. At _growMulti 1, 0 reaches the 0.6 adult
    /// threshold after 300,000 seconds, about 3.5 days.
    /// </summary>
    private void UpdateTimeGrowth(float seconds)
    {
        if (_growStage == 1) return;
        if (_health.StateHealth == AIHealth.HealthState.Dead) return;

        _growStage += seconds * _growMulti * 0.000002f;
        _growStage = Mathf.Clamp01(_growStage);
    }

    /// <summary>
    /// Lifespan ticks only for non-wild, non-show, living, non-resistant animals, and only when the
    /// custom game mode enables dying. Dropping below zero kills the animal.
    /// </summary>
    private void UpdateLifeExpectancy(float seconds)
    {
        if (IsWild || _showAnimal || _health == null || _health.StateHealth == AIHealth.HealthState.Dead || _timeResistance || !CustomModeManager.Instance.GetAnimalsDying)
            return;

        _currentLifeExpectancy = UpdateCurrentLifeExpBody(_currentLifeExpectancy, seconds);
        if (_currentLifeExpectancy < 0)
        {
            _health.Kill();
        }
    }

    /// <summary>
    /// Subtracts the elapsed seconds converted to days. A value of 10 with 43,200 seconds returns
    /// 9.5.
    /// </summary>
    public static float UpdateCurrentLifeExpBody(float currLifeExp, float seconds)
    {
        return currLifeExp -= (seconds / _lifeExpectancyMulti);
    }

    #endregion

    /// <summary>
    /// Maps the dose onto four levels: above 2 gives 1, above 1 gives 0.66, above 0 gives 0.33,
    /// otherwise 0.
    /// </summary>
    public float GetLevelOfSteroids()
    {
        if (_doseOfSteroids > 2)
            return 1;
        if (_doseOfSteroids > 1)
            return 0.66f;
        if (_doseOfSteroids > 0)
            return 0.33f;
        return 0;
    }

    /// <summary>
    /// Clamps the dose to 0..3 and recolours the particles. Small, child, wild, flying, show and
    /// pet animals keep their current dose, which also makes BoostTime do nothing for them.
    /// </summary>
    public void SetStimpackDose(float dose)
    {
        if (_isSmall || _isChild || _isWild || _isFlying || _showAnimal || _isPet) return;

        _doseOfSteroids = dose;
        _doseOfSteroids = Mathf.Clamp(_doseOfSteroids, 0, 3);

        _stimpackParticles.SetColorBasedOnDose(_doseOfSteroids);
    }

    /// <summary>
    /// Adds to the dose and recolours. It does not clamp; the next BoostTime passes through
    /// SetStimpackDose, which does.
    /// </summary>
    public void TakeBoostFromStimpanks(float dose = 1)
    {
        Debug.Log("Take boost from steroids: " + transform.name);
        _doseOfSteroids += dose;
        _stimpackParticles.SetColorBasedOnDose(_doseOfSteroids);
    }

    /// <summary>
    /// Decays the dose by 0.0001 per in-game second. An hour of 3,600 seconds removes 0.36, and
    /// negative steps are ignored.
    /// </summary>
    public void BoostTime(float seconds)
    {
        if (seconds < 0)
            return;

        float dose = _doseOfSteroids - (seconds * 0.0001f);
        SetStimpackDose(dose);
    }

    /// <summary>
    /// Sets Tied mode every time but builds the chain only once. The chain runs from the
    /// _jointChain bone to a point on the terrain found by a downward ray, or to a point just ahead
    /// of the animal when the ray hits nothing.
    /// </summary>
    public void TieAnimalToGround()
    {
        Mode = SystemMode.Tied;
        if (_chain != null)
            return;
        _chain = Instantiate(SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Chain", "Other")).GetComponent<Chain>();
        _chain.transform.position = transform.position;
        Vector3 targetPoint = transform.position + transform.forward + Vector3.up * 0.1f;

        Ray ray = new Ray(_jointChain.position, Vector3.down);
        if (Physics.Raycast(ray, out RaycastHit hit, _timerCheckSourceFood, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
        {
            targetPoint = hit.point;
            targetPoint += Vector3.up * 0.1f;
        }

        // The chain receives this animal, its start bone and the anchor point lifted 0.1 units.
        _chain.SetupStartEndPoint(targetPoint, _jointChain, this);
    }

    /// <summary>
    /// Leaves Tied mode and breaks any chain. When called from the Untie interaction, the item
    /// returned by Break goes into the player's inventory with the count popup and a sound.
    /// </summary>
    public void UntieAnimal(bool intera = false)
    {
        Mode = SystemMode.Normal;
        if (_chain != null)
        {
            var chain = _chain.Break();
            _chain = null;

            if (intera)
            {
                var inventory = Player.Instance.Inventory;
                inventory.AddItemToInventory(chain, 1);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(chain.ItemData.Icon, 1, true);
                inventory.PlayRandomSound();
            }
        }
    }

    /// <summary>
    /// True only when the animal is flagged as in a pen, has a pen assigned, and that pen has some
    /// straw.
    /// </summary>
    public bool IsInsideStrawedPen()
    {
        if (_isAnimalInAnimalPen && AnimalPen && AnimalPen.StrawLevel > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Finds a threat and reports the state to react with. Forced sleepers ignore everything.
    /// Active scary points within range come first, then, for wild animals, the player by sight or
    /// noise, then chickens, which flee a nearby player.
    /// </summary>
    public override bool DetectPredator(out Type typeOfReaction)
    {
        if (IsForcedToSleep)
        {
            typeOfReaction = null;
            return false;
        }

        if (_animalsManager && _animalsManager.ScaryPoints.Count > 0)
        {
            foreach (var sp in _animalsManager.ScaryPoints)
            {
                if (sp.gameObject.activeInHierarchy)
                {
                    float distance = Vector3.Distance(sp.transform.position, transform.position);
                    float range;
                    // Wild animals react to a scary point at its full range and others at a third;
                    // guards ignore scary points altogether.
                    if (_isWild)
                        range = sp.Range;
                    else
                        range = sp.Range / 3;

                    if (distance < range && !_isGuard)
                    {
                        posOfEnemy = sp.transform.position;
                        Enemy = sp.gameObject;
                        typeOfReaction = ReactToEnemy();
                        return true;
                    }
                }
            }
        }
        if (_isWild)
        {
            Vector3 myPos = transform.position;
            var playerPos = _playerObject.transform.position;
            var playerPos2 = playerPos;
            playerPos2.y = myPos.y;
            // Direction from the animal to the player, flattened to the animal's height, so slopes
            // do not change the sight test.
            var fromPlayerToMe2 = (playerPos2 - myPos).normalized;
            float dotPlayerAndMeFromMyView2 = Vector3.Dot(transform.forward, fromPlayerToMe2);
            float dist = Vector3.Distance(playerPos, myPos);
            float playerSpeed = 0;
            // Noise range is the speed of whatever the player moves with times 5 times
            // _weightSoundDetect. At 4 units per second and weight 1, the animal hears the player
            // within 20 units.
            if (_player.GetIsPlayerOnAnimal)
            {
                Rigidbody rb = _player.GetRidingFPPActivity.GetAnimalRB;
                if (rb)
                {
                    playerSpeed = rb.velocity.magnitude * 5 * _weightSoundDetect;
                }
            }
            else if (_player.GetIsPlayerOnBike)
            {
                var bike = _player.GetRidingBikeActivity.Bike;
                if (bike != null)
                {
                    playerSpeed = bike.Rigidbody.velocity.magnitude * 5 * _weightSoundDetect;
                }
            }
            else
            {
                playerSpeed = _playerRigidBody.velocity.magnitude * 5 * _weightSoundDetect;
            }

            // Sight triggers within the scaled radius when the dot with the animal's forward is
            // above -0.4, meaning the player is not far behind, and the animal is not asleep.
            if (dist < _distanceDetectPlayerBaseOnVision * _weightSoundDetect && dotPlayerAndMeFromMyView2 > -0.4f && _currentState.GetType() != typeof(SleepState))
            {
                posOfEnemy = Player.Instance.transform.position;
                Enemy = Player.Instance.gameObject;
                typeOfReaction = ReactToEnemy();
                return true;
            }
            if (dist < playerSpeed)
            {
                posOfEnemy = Player.Instance.transform.position;
                Enemy = Player.Instance.gameObject;
                typeOfReaction = ReactToEnemy();
                return true;
            }
        }
        // Applies only to the exact AIChickenV2 type. The flag is true when the player is closer
        // than 5 units, and eating or sleeping chickens ignore it.
        if (GetType() == typeof(AIChickenV2))
        {
            var stateType = _currentState.GetType();
            bool distanceFromPlayerIsbig = Vector3.Distance(Player.Instance.transform.position, transform.position) < 5f;
            if (stateType != typeof(EatState) &&
                stateType != typeof(GoEatState) &&
                stateType != typeof(GoToSleepState) &&
                stateType != typeof(SleepState) &&
                distanceFromPlayerIsbig)
            {
                posOfEnemy = Player.Instance.transform.position;
                Enemy = Player.Instance.gameObject;
                typeOfReaction = ReactToEnemy();
                return true;
            }
        }

        typeOfReaction = null;
        return false;
    }

    /// <summary>
    /// Chooses the state a threat leads to. Without an enemy, or while tied, the result is
    /// IdleState.
    /// </summary>
    public override Type ReactToEnemy()
    {
        if (Enemy && Mode != SystemMode.Tied)
        {
            if (_isFlying)
            {
                // Flyers with a stork take-off state always use it. Other flyers take off unless
                // already taking off, flying or running away, which requires those three states to
                // be registered.
                if (_avaibleStates.ContainsKey(typeof(StorkTakeOffState)))
                {
                    return typeof(StorkTakeOffState);
                }
                // A flyer already in one of these states falls through, restarts the running-away
                // timer and gets IdleState back.
                if (_currentState != _avaibleStates[typeof(TakeOffState)] &&
                    _currentState != _avaibleStates[typeof(FlyState)] &&
                    _currentState != _avaibleStates[typeof(RunningAwayState)])
                {
                    return typeof(TakeOffState);
                }
            }
            else
            {
                // During the BackToBase window, ground animals keep walking instead of reacting.
                if (GoingBackToBase)
                {
                    return typeof(GoForTheWalkState);
                }
                // Guards idle once the player is dead, chase the player as enemy, and move towards
                // any other enemy; non-guards run away.
                if (_isGuard)
                {
                    if (_player.Health.IsDead())
                        return typeof(IdleState);

                    if (Enemy == Player.Instance.gameObject)
                    {
                        return typeof(ChasePlayerState);
                    }
                    return typeof(MoveTowardsSoundState);
                }
                return typeof(RunningAwayState);
            }

            timeLeftRunningAway = timerRunningAway;
        }
        return typeof(IdleState);
    }

    public void RunAway(GameObject enemy)
    {
        Enemy = enemy;
        SwitchToNewState(typeof(RunningAwayState));
    }

    /// <summary>
    /// Fills the player's interaction list. Disabled, state-less or dead animals offer nothing.
    /// Outside a pen, leading, untie, kick, ride, hat, naming, species actions and catching are
    /// considered; inside a pen, only take-out and milking.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        if (!enabled || _currentState == null)
            return;

        if (_health.StateHealth == AIHealth.HealthState.Dead)
            return;

        if (!GetIsAnimalInAnimalPen)
        {
            LeadAnimalInteractive(list);
            TieInteractive(list);

            // Kick needs a registered KickedState, an expired cooldown, no trip to a pen, and a
            // mode other than Tied or OnTransport.
            if (_avaibleStates.ContainsKey(typeof(KickedState)) && _timeLeftKick < 0 && !_goingToAnimalPen && Mode != SystemMode.Tied && Mode != SystemMode.OnTransport)
                list.Add(new Interaction("Kick", null, this.gameObject, KickAnimal));

            MountInteractive(list);

            if (!_isWild && !_isSmall)
            {
                list.Add(new Interaction("Put_on_hat", typeof(PutHatOnAnimalActivity), this.gameObject));
                list.Add(new Interaction("Give_name_animal", typeof(GiveNameAnimalActivity), this.gameObject));
            }

            // Sleeping animals offer no milking, calving or shoeing.
            if (_currentState.GetType() != typeof(SleepState))
            {
                CowInteractive(list, false);
                GoatInteractive(list);
                HorseInteractive(list);
            }

            // Catch needs a HoldState. It is offered when the animal has no FireEffect component,
            // or when its fire is off.
            if (_avaibleStates.ContainsKey(typeof(HoldState)))
            {
                var fireEffect = gameObject.GetComponent<FireEffect>();
                if (fireEffect != null)
                {
                    if (fireEffect.FireState == FireEffect.State.Off)
                    {
                        list.Add(new Interaction("Catch", null, this.gameObject, CatchAnimal));

                    }
                }
                else
                {
                    list.Add(new Interaction("Catch", null, this.gameObject, CatchAnimal));

                }
            }

        }
        else if (this.AnimalPen != null)
        {
            // Pen animals offer the pen's shared take-out interaction.
            list.Add(this.AnimalPen.GetTakeOutAnimal);
            if (_currentState.GetType() != typeof(SleepState))
            {
                CowInteractive(list, true);
                GoatInteractive(list);
            }
        }
    }

    /// <summary>
    /// Adult female cows can be milked. Calving is offered outside a pen once _pregnantTime passes
    /// 1, which is the route for births SpawnChildAnimal skips when help is needed.
    /// </summary>
    private void CowInteractive(List<Interaction> result, bool bInsidePen)
    {
        AICowV2_0 cow = GetComponent<AICowV2_0>();
        if (cow && cow._sex == Sex.Female)
        {
            if (!IsChild)
                result.Add(new Interaction("Milk_a_cow", typeof(MilkingCowActivity), this.gameObject));

            if (!bInsidePen && _pregnantTime > 1)
                result.Add(new Interaction("CalfBirth", typeof(DeliverCalfActivity), this.gameObject));
        }
    }

    private void GoatInteractive(List<Interaction> result)
    {
        AIGoat goat = GetComponent<AIGoat>();
        if (goat && goat._sex == Sex.Female && !IsChild)
        {
            result.Add(new Interaction("Milk_a_cow", typeof(MilkingGoatActivity), this.gameObject));
        }
    }

    private void HorseInteractive(List<Interaction> result)
    {
        AIHorseV2_0 horse = GetComponent<AIHorseV2_0>();
        // Shoeing needs an adult horse, a HammerHoldingBehaviour on the player object, and at
        // least 4 of the horse's shoe item in the player's inventory.
        if (horse && !horse.IsChild && _playerObject.GetComponent<HammerHoldingBehaviour>() && _playerObject.GetComponent<Inventory>().Contains(horse.HorseShoeItemData, 4))
        {
            result.Add(new Interaction("Shoeing_horse", typeof(ShoeHorseActivity), this.gameObject));
        }
    }

    /// <summary>
    /// The lead toggle is offered only when the animal has LeadState, is not in ShowPlace,
    /// SleepInPlace, Tied or OnTransport mode, and is not heading to a pen. The current state picks
    /// Lead or Stop_leading.
    /// </summary>
    private void LeadAnimalInteractive(List<Interaction> result)
    {
        if (_avaibleStates.ContainsKey(typeof(LeadState)) &&
            Mode != SystemMode.ShowPlace &&
            Mode != SystemMode.SleepInPlace &&
            !_goingToAnimalPen &&
            Mode != SystemMode.Tied &&
            Mode != SystemMode.OnTransport)
        {
            if (_currentState.GetType() == typeof(LeadState))
                result.Add(new Interaction("Stop_leading", null, this.gameObject, StopLeadingAnimal));
            else
                result.Add(new Interaction("Lead", null, this.gameObject, LeadAnimal));
        }
    }

    private void MountInteractive(List<Interaction> result)
    {
        if (_avaibleStates.ContainsKey(typeof(RidingState)) && !_isSmall && !_isPet && !_goingToAnimalPen && !_isChild && Mode != SystemMode.Tied && Mode != SystemMode.OnTransport && !_blockRiding)
        {
            Mountable mountCheck = GetComponent<Mountable>();

            // Ride is hidden only when the player is drunk and the animal has a Mountable
            // component; it is offered otherwise, reusing the interaction built in Awake.
            if (!(_player.IsDrunk && mountCheck))
                result.Add(RideInteraction);
        }
    }

    private void TieInteractive(List<Interaction> result)
    {
        if (Mode == SystemMode.Tied)
        {
            result.Add(new Interaction("Untie", null, this.gameObject, () =>
            {
                UntieAnimal(true);
            }));
        }
    }

    /// <summary>
    /// Opens a _timerGoBack-second window in which ReactToEnemy makes ground animals walk instead
    /// of fleeing or guarding.
    /// </summary>
    public void BackToBase()
    {
        GoingBackToBase = true;
        _timeLeftGoBack = _timerGoBack;
    }
    public void SetGuard(Transform placeGuard, float radius)
    {
        _isGuard = true;
        _placeToGuard = placeGuard;
        _guardRadius = radius;
    }

    public void DisableGuard()
    {
        _isGuard = false;
    }

    public void StartRiding()
    {
        SwitchToNewState(typeof(RidingState));
    }

    public void EndRiding()
    {
        SwitchToNewState(typeof(IdleState));
    }

    /// <summary>
    /// Plays a random loud or ordinary clip at pitch 0.9 to 1.1. The idle sound timer is re-rolled
    /// only if a clip was available.
    /// </summary>
    public void PlayRandomSoundNow(bool loud)
    {
        bool playSound = false;
        float randomValue = UnityEngine.Random.Range(0.9f, 1.1f);
        _audioSource.pitch = randomValue;
        if (loud)
        {
            if (_loudRandomAudio.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, _loudRandomAudio.Count);
                _audioSource.clip = _loudRandomAudio[index];
                playSound = true;
            }
        }
        else
        {
            if (_ordinaryRandomAudio.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, _ordinaryRandomAudio.Count);
                _audioSource.clip = _ordinaryRandomAudio[index];
                playSound = true;
            }
        }

        if (playSound)
        {
            _audioSource.Play();
            RandomizeTimerSound();
        }
    }

    public void ResetTimerCheckSourceFood()
    {
        _timeLeftCheckSourceFood = _timerCheckSourceFood;
    }

    private IEnumerator ShitCDCountDown()
    {
        yield return new WaitForSeconds(3);
        _shitCD = false;
    }

    /// <summary>
    /// While the player sleeps at night, any animal that is neither dead nor asleep is handled
    /// here. Crows go back to the manager's buffer. Tame animals with a path component are forced
    /// to sleep once, because IsForcedToSleep blocks repeats.
    /// </summary>
    protected void CheckHoursSleepWhenPlayerIsSleepingUpdate()
    {
        if (!_physiology.IsSleeping) return;

        bool notCorrectTypeForSleepOnPlayerSleeping = false;
        if (_currentState != null)
        {
            System.Type stateType = _currentState.GetType();
            notCorrectTypeForSleepOnPlayerSleeping =
                stateType != typeof(DeadState) &&
                stateType != typeof(SleepState);
        }

        if (AnimalsManager.Instance.IsNight && notCorrectTypeForSleepOnPlayerSleeping)
        {
            if (GetComponent<AICrowV2>())
            {
                ReturnAnimalToBufor();
                return;
            }

            if (_customAIPath && !IsForcedToSleep && !_isWild)
            {
                ForceSleep();
            }
        }
    }

    /// <summary>
    /// Registers the shared states and caches the pen, sleep and food-search states that other
    /// methods use directly. Subclasses extend the dictionary through the base call chain.
    /// </summary>
    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(IdleState), new IdleState(this.gameObject));
        _avaibleStates.Add(typeof(GoForTheWalkState), new GoForTheWalkState(this.gameObject));
        _avaibleStates.Add(typeof(RunningAwayState), new RunningAwayState(this.gameObject));
        _avaibleStates.Add(typeof(SearchEatPathState), new SearchEatPathState(this.gameObject));
        _avaibleStates.Add(typeof(GoEatState), new GoEatState(this.gameObject));
        _avaibleStates.Add(typeof(GoEatCropState), new GoEatCropState(this.gameObject));
        _avaibleStates.Add(typeof(EatState), new EatState(this.gameObject));
        _avaibleStates.Add(typeof(AnimalPenState), new AnimalPenState(this.gameObject));
        _avaibleStates.Add(typeof(DeadState), new DeadState(this.gameObject));
        _avaibleStates.Add(typeof(GoToSleepState), new GoToSleepState(this.gameObject));
        _avaibleStates.Add(typeof(SleepState), new SleepState(this.gameObject));

        _animalPenState = _avaibleStates[typeof(AnimalPenState)] as AnimalPenState;
        GoToSleepState = _avaibleStates[typeof(GoToSleepState)] as GoToSleepState;
        _searchEatState = _avaibleStates[typeof(SearchEatPathState)] as SearchEatPathState;
    }

    protected override void SetupComponentsFromOtherObjects()
    {
        base.SetupComponentsFromOtherObjects();
        _animalsManager = AnimalsManager.Instance;
    }

    /// <summary>
    /// Path failures switch to idle after 0.1 seconds through the ChangeToIdle method invoked by
    /// name.
    /// </summary>
    public void ErrorReaction()
    {
        Invoke("ChangeToIdle", 0.1f);
    }

    /// <summary>
    /// Frees this animal's eating slot at the remembered container, if it has one, and forgets the
    /// container.
    /// </summary>
    public void ResetAnimalFoodContainer()
    {
        AnimalFoodContainer animalFoodContainer = NearestAnimalFoodContainer;

        if (animalFoodContainer != null)
        {
            PositionToEat posToEat = animalFoodContainer.PosToEatByAnimal(this.gameObject);

            if (posToEat != null)
                posToEat.Reset();

            NearestAnimalFoodContainer = null;
        }
    }

    /// <summary>
    /// Debug mode uses a fixed 5-second flight timer; otherwise a random value between 10 and 60
    /// seconds.
    /// </summary>
    public void ResetTimerFly()
    {
        if (DebugMode)
        {
            TimeLeftFly = 5;
            return;
        }

        TimeLeftFly = UnityEngine.Random.Range(_timerCheckSourceFood, 60);
    }

    public void ReturnAnimalToBufor()
    {
        _animalsManager.ReturnAnimalToBufor(this.gameObject);
    }

    /// <summary>
    /// Ambient sounds are suppressed only while the state is SleepState; with no state they still
    /// play.
    /// </summary>
    protected void CheckUpdateSound()
    {
        var state = _currentState != null ? _currentState.GetType() : null;
        if (state != null)
        {
            if (state != typeof(SleepState))
            {
                UpdateSound();
            }
        }
        else
        {
            UpdateSound();
        }

    }

    /// <summary>
    /// When the timer expires, a running-away animal uses a loud clip if it has any. Nothing plays
    /// unless ordinary clips exist, and the timer is re-rolled only after playing.
    /// </summary>
    protected virtual void UpdateSound()
    {
        _timeLeftSound -= Time.deltaTime;

        if (_timeLeftSound < 0)
        {
            if (_ordinaryRandomAudio.Count > 0)
            {
                if (CurrentStateType == typeof(RunningAwayState) && _loudRandomAudio.Count > 0)
                {
                    int indexAudio = UnityEngine.Random.Range(0, _loudRandomAudio.Count);
                    _audioSource.clip = _loudRandomAudio[indexAudio];
                }
                else
                {
                    int indexAudio = UnityEngine.Random.Range(0, _ordinaryRandomAudio.Count);
                    _audioSource.clip = _ordinaryRandomAudio[indexAudio];
                }

                _audioSource.Play();

                RandomizeTimerSound();
            }
        }
    }

    /// <summary>
    /// Runs only when UpdateHealth returns true. It plays ambient sound and then forces the state
    /// the current Mode demands.
    /// </summary>
    protected void UpdateBasicBehaviour()
    {
        if (UpdateHealth())
        {
            CheckUpdateSound();

            switch (Mode)
            {
                case SystemMode.FirePanic:
                case SystemMode.Guard:
                case SystemMode.Normal:
                case SystemMode.BeinHold:
                    break;
                case SystemMode.FollowPlayer:
                    SwitchToNewState(typeof(LeadState));
                    break;
                case SystemMode.AnimalPen:
                    if (_currentState != null)
                    {
                        // A sleeping pen animal is switched only when the pen state is OUT, so
                        // animals already asleep inside the pen are not woken.
                        var nextStateType = _currentState.GetType() != typeof(SleepState);
                        var statePen = _animalPenState.Mode == global::AnimalPenState.State.OUT;
                        if (nextStateType || statePen)
                            SwitchToNewState(typeof(AnimalPenState));
                    }
                    break;
                case SystemMode.StayStill:
                case SystemMode.OnTransport:
                    SwitchToNewState(typeof(IdleState));
                    break;
                case SystemMode.Tied:
                    SwitchToNewState(typeof(IdleState));
                    break;
                case SystemMode.StayStillCauseOfDistance:
                    if (CheckMovementForFarPlayer())
                        SwitchToNewState(typeof(IdleState));
                    break;
            }
        }
    }

    /// <summary>
    /// Refreshes _goingToAnimalPen on a random 1 to 9 frame interval instead of every frame.
    /// </summary>
    private void CheckGoingToAnimalPenStatusUpdate()
    {
        if (Time.frameCount % _randomFrameCheckGoingAnimalPen == 0)
        {
            _randomFrameCheckGoingAnimalPen = UnityEngine.Random.Range(1, 10);
            if (_currentState != null)
                _goingToAnimalPen = _currentState.GetType() == typeof(AnimalPenState) || Mode == SystemMode.AnimalPen;
        }
    }

    /// <summary>
    /// Tame animals farther than 100 units, the value of MaxDirt, from the player freeze in
    /// StayStillCauseOfDistance unless tied, still, penned, shown, transported, dead or asleep. A
    /// led animal is released first. Coming back within range restores Normal.
    /// </summary>
    protected virtual void UpdatePlayerDistance()
    {
        if (Time.frameCount % _randomFrameCheckDistancePlayer != 0)
            return;

        _randomFrameCheckDistancePlayer = UnityEngine.Random.Range(30, 50);

        float maxDistanceFromPlayer = MaxDirt;
        if (!IsWild)
        {
            if (Vector3.Distance(transform.position, _player.transform.position) > maxDistanceFromPlayer
                && Mode != SystemMode.Tied
                && Mode != SystemMode.StayStill
                && Mode != SystemMode.AnimalPen
                && Mode != SystemMode.ShowPlace
                && Mode != SystemMode.OnTransport
                && CurrentStateType != typeof(DeadState)
                && CurrentStateType != typeof(SleepState)
                )
            {
                if (Mode == SystemMode.FollowPlayer)
                {
                    StopLeadingAnimal();
                }
                Mode = SystemMode.StayStillCauseOfDistance;
            }
            else if (Mode == SystemMode.StayStillCauseOfDistance)
            {
                // Only an animal frozen by distance is released here; other modes are untouched.
                Mode = SystemMode.Normal;
            }
        }
    }

    /// <summary>
    /// Animals being led or heading to a pen may be teleported.
    /// </summary>
    public override bool CanTeleport()
    {
        return _goingToAnimalPen || Mode == SystemMode.FollowPlayer;
    }

    public virtual void RegenResource()
    {
    }

    /// <summary>
    /// Fat animals are marked not starving for their meat.
    /// </summary>
    public void AnimalDeadChangeMeat()
    {
        GetComponent<AnimalDead>().MakeStarve(!_health.IsFat(), null);
    }

    public void ResetAnimal()
    {
        //it's cause fatness calculation decseases if rebinded animal (rescale transform).
        if (GetType() != typeof(AIHorseV2_0))
        {
            _animator.Rebind();
        }
        _health.ResetHealth();
        // Falls back to IdleState directly, bypassing SwitchToNewState, when any states are
        // registered.
        if (_avaibleStates != null)
        {
            if (_avaibleStates.Count > 0)
            {
                _currentState = _avaibleStates[typeof(IdleState)];
            }
        }
    }

    protected void RandomizeTimerSound()
    {
        float randomVal = UnityEngine.Random.Range(floorSound, ceilSound);
        _timeLeftSound = randomVal;
    }

    /// <summary>
    /// Teleports onto the sleeping place and enters SleepState at once.
    /// </summary>
    public void ForceSleepAtPlace(PlaceToSleep placeToSleep)
    {
        IsForcedToSleep = true;
        PlaceToSleep = placeToSleep;
        transform.position = PlaceToSleep.transform.position;
        SwitchToNewState(typeof(SleepState));
    }

    /// <summary>
    /// Walks to sleep instead. Zeroing the wait lets GoToSleepState look for a place immediately,
    /// and a passed place replaces PlaceToSleep.
    /// </summary>
    public void ForceSleep(PlaceToSleep placeToSleep = null)
    {
        IsForcedToSleep = true;
        if (placeToSleep != null)
            PlaceToSleep = placeToSleep;
        GoToSleepState.SetTimeLeftWaitForPlaceToSleep = 0;
        SwitchToNewState(typeof(GoToSleepState));
    }

    /// <summary>
    /// Resolves a saved sleeping-place ID. The animal is forced to sleep only if the place accepts
    /// its exact type; a missing place is logged.
    /// </summary>
    public void ForceAnimalSleepByIDSleepPlace(int id)
    {
        if (_animalsManager == null) return;

        PlaceToSleep = _animalsManager.FindPlaceToSleepByID(id);

        if (PlaceToSleep != null)
        {
            if (PlaceToSleep.TypeOfAnimal.Contains(this.GetType()))
            {
                IsForcedToSleep = true;
                SwitchToNewState(typeof(GoToSleepState));
            }
        }
        else
        {
            Debug.LogError("Sleep place is null, name: " + transform.name);
        }
    }

    /// <summary>
    /// Releases the occupied flag before forgetting the place so another animal can use it.
    /// </summary>
    public void ClearPlaceToSleep()
    {
        if (PlaceToSleep != null)
            PlaceToSleep.IsOccupied = false;

        PlaceToSleep = null;
    }

    /// <summary>
    /// Puts the animal in pen mode with the pen's path, return and stay points. When the pen state
    /// is not built yet, the IN switch is delayed.
    /// </summary>
    public void GoToAnimalPen(AnimalPen animalPen, bool bStillLoadingAfterAll)
    {
        Mode = SystemMode.AnimalPen;
        AnimalPen = animalPen;
        _customPath = animalPen.GetCustomPath;
        _animalPenPointToReturn = animalPen.ReturnPoint.position;
        _animalPenPointToStay = animalPen.StayPoint;
        this.AnimalPen.SetAIAnimal = this;

        if (_animalPenState == null)
        {
            StartCoroutine("SetAnimalPenModeDelay");
        }
        else
        {
            _animalPenState.Mode = global::AnimalPenState.State.IN;
        }

        // While loading, an animal more than 0.5 units from the stay point is placed on it.
        if (bStillLoadingAfterAll)
        {
            if (Vector3.Distance(transform.position, AnimalPenPointToStay.position) > 0.5f)
                transform.position = AnimalPenPointToStay.position;
        }
    }

    /// <summary>
    /// Waits three frames so the state machine can exist before the pen state is set to IN.
    /// </summary>
    private IEnumerator SetAnimalPenModeDelay()
    {
        for (int i = 0; i < 3; i++)
            yield return 0;
        _animalPenState.Mode = global::AnimalPenState.State.IN;
    }

    public void GoOutAnimalPen()
    {
        _animalPenState.Mode = global::AnimalPenState.State.OUT;
    }

    /// <summary>
    /// Animals within 50 units of the manager's home keep their current wander point. Farther ones
    /// cast a ray down from a height of 300 over 400 units, against layer mask 2048, and wander
    /// around the hit point.
    /// </summary>
    public void SetPosToMoveAround()
    {
        if (Vector3.Distance(transform.position, _animalsManager.HomePosition.position) < 50)
        {
            return;
        }
        var pos = transform.position;
        pos.y = 300;
        Ray ray = new Ray(pos, Vector3.down);
        if (Physics.Raycast(ray, out RaycastHit hit, 400, 2048))
        {
            PosForWalkingAround = hit.point;
        }
    }

    public void ResetPointToMoveAround()
    {
        PosForWalkingAround = Vector3.zero;
    }

    /// <summary>
    /// Lowers dirt and shows cleanliness as 1 minus dirt over MaxDirt. Dirt 40 shows 0.6. Clamping
    /// happens on the next UpdateDirt.
    /// </summary>
    public void CleanAnimal(float cleanAmount, bool showProgress = true)
    {
        _dirt -= cleanAmount;

        float progress = 1.0f - (_dirt / MaxDirt);
        if (showProgress)
            GUIProgressBar.Instance.SetAmount(progress);
    }

    public void MakeDirtyCheat()
    {
        _dirt = MaxDirt;
    }

    /// <summary>
    /// Once a second, adds elapsed in-game days times _dirtMulit, unless the pen has straw. It then
    /// clamps dirt and swaps the body material only when the dirt band changes.
    /// </summary>
    protected void UpdateDirt()
    {
        _timeLeftCheckDirtDate -= Time.deltaTime;

        // Inside a straw pen the timer and date are not refreshed, so the days spent there are
        // added on the first check after leaving.
        if (_timeLeftCheckDirtDate < 0)
            if (!IsInsideStrawedPen())
                _dirt += CalculateDirtBaseOnDate() * _dirtMulit;

        _dirt = Mathf.Clamp(_dirt, 0, MaxDirt);

        if (_dirtLevelMaterial.Length == 0) return;

        int arrayLength = _dirtLevelMaterial[0]._materials.Length;

        int newDirtIndex = -1;
        // Bands are equal slices of 0..100. With four materials each band is 25 wide. Dirt 30
        // picks index 1, dirt 25 picks index 0 because the first match wins, and dirt 100 picks
        // index 3.
        float intervalSize = MaxDirt / arrayLength;

        for (int i = 0; i < arrayLength; i++)
        {
            var minInterval = i * intervalSize;
            var maxInterval = (i + 1) * intervalSize;
            if (_dirt >= minInterval && _dirt <= maxInterval)
            {
                newDirtIndex = i;
                break;
            }
        }

        if (_lastIndexDirt != newDirtIndex)
        {
            _lastIndexDirt = newDirtIndex;
            SetDirtMat(newDirtIndex);
        }
    }

    private void SetDirtMat(int index)
    {
        foreach (var bodyPart in _animalsBodyMeshRenderers)
        {
            var materials = bodyPart.materials;

            // Only material slot 0 of each renderer is replaced, using the row for the current
            // colour.
            materials[0] = _dirtLevelMaterial[_randomColor]._materials[index];
            bodyPart.materials = materials;
        }
    }

    private void RefreshDateCheckDirt()
    {
        _lastDateDirtCheck = _timeController.CurrentDate;
    }

    private void ResetTimerCheckDate()
    {
        _timeLeftCheckDirtDate = _timerCheckDirtDate;
    }

    /// <summary>
    /// Returns the in-game days since the previous check and restarts both the one-second timer and
    /// the date baseline.
    /// </summary>
    private float CalculateDirtBaseOnDate()
    {
        double daysDifference = (_timeController.CurrentDate - _lastDateDirtCheck).TotalDays;
        ResetTimerCheckDate();
        RefreshDateCheckDirt();
        return (float)daysDifference;
    }

    /// <summary>
    /// Picks a random colour index and applies it, either as a whole material or as the _MainTex of
    /// every material. An empty list leaves the current colour.
    /// </summary>
    public virtual void RandomizeColorOfAnimal()
    {
        if (_colorChangeModeMaterial)
        {
            int colorCount = _colorMaterials.Count;
            if (colorCount == 0) return;

            _randomColor = UnityEngine.Random.Range(0, colorCount);
            foreach (var bodyPart in _animalsBodyMeshRenderers)
            {
                bodyPart.material = _colorMaterials[_randomColor];
            }

        }
        else
        {
            int colorCount = _colorTextures.Count;
            if (colorCount == 0) return;

            _randomColor = UnityEngine.Random.Range(0, colorCount);

            foreach (var bodyPart in _animalsBodyMeshRenderers)
            {
                var materials = bodyPart.materials;

                foreach (var material in materials)
                {
                    material.SetTexture("_MainTex", _colorTextures[_randomColor]);
                }
                bodyPart.materials = materials;
            }
        }
    }

    /// <summary>
    /// Applies a known index, as used by loading and ChangeToAdult. Texture mode skips an empty
    /// list; material mode indexes _colorMaterials directly.
    /// </summary>
    public void SetColorOfAnimal(int index)
    {
        _randomColor = index;

        if (_colorChangeModeMaterial)
        {
            foreach (var bodyPart in _animalsBodyMeshRenderers)
            {
                bodyPart.material = _colorMaterials[_randomColor];
            }
        }
        else
        {
            if (_colorTextures.Count != 0)
            {
                foreach (var bodyPart in _animalsBodyMeshRenderers)
                {
                    var materials = bodyPart.materials;

                    foreach (var material in materials)
                    {
                        material.SetTexture("_MainTex", _colorTextures[index]);
                    }
                    bodyPart.materials = materials;
                }
            }
        }
    }

    /// <summary>
    /// Stores the hat, reusing the item already in the hat container, otherwise adding it. It then
    /// parents the item to _hatPlace with the item data's position and rotation offsets at unit
    /// scale.
    /// </summary>
    public void SetHat(Item item)
    {
        _hatItem = item;
        if (_hatItem != null)
        {
            if (_itemContainerHat.GetFirstItemFromDictionary() == null)
            {
                _itemContainerHat.AddItem(_hatItem, 1, false);
            }
            GameObject itemObject = _itemContainerHat.GetFirstItemFromDictionary().gameObject;
            itemObject.SetActive(true);
            itemObject.transform.parent = _hatPlace;
            itemObject.transform.localPosition = Vector3.zero + item.ItemData.GetPosOffsetHat;
            itemObject.transform.localRotation = Quaternion.identity;
            itemObject.transform.Rotate(item.ItemData.GetRotOffsetHat, Space.Self);
            itemObject.transform.localScale = Vector3.one;
        }
    }
    public void GenerateItemContainerHat()
    {
        if (_itemContainerHat == null)
        {
            _itemContainerHat = new ItemContainer(transform, false);
        }
    }

    /// <summary>
    /// Spawns a fresh dropped copy of the hat from its prefab at the worn hat's pose. A small
    /// impulse from a randomly offset point below it pushes it off, and the container is emptied.
    /// </summary>
    public void DropHat()
    {
        if (_hatItem)
        {
            //spawn hat on the ground
            GameObject itemAfterChangeObject = GameObject.Instantiate(_hatItem.ItemData.ItemPrefab.gameObject);
            itemAfterChangeObject.transform.position = _hatItem.transform.position;
            itemAfterChangeObject.transform.rotation = _hatItem.transform.rotation;
            Rigidbody rb = itemAfterChangeObject.GetComponent<Rigidbody>();
            rb.isKinematic = false;

            itemAfterChangeObject.GetComponent<Item>().Initialize(Item.ItemState.DROPPED);
            var randomOffset = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f));
            rb.AddExplosionForce(_timerCheckSourceFood, itemAfterChangeObject.transform.position - Vector3.up * 0.2f + randomOffset, 1, 0f, ForceMode.Impulse);

            ClearItemContainerHat();
        }
    }
    public void ClearItemContainerHat()
    {
        _hatItem = null;
        if (_itemContainerHat != null) _itemContainerHat.RemoveAllItems();
    }

    /// <summary>
    /// Starts a pregnancy from zero. Exact AICowV2_0 instances need help one time in four, since
    /// values 0 to 3 are drawn and only 0 sets the flag.
    /// </summary>
    public void GetPregnant()
    {
        _isPregnant = true;
        _recoveryTimePreg = 0;
        _pregnantTime = 0;

        if (GetType() == typeof(AICowV2_0))
        {
            int prob = UnityEngine.Random.Range(0, 4);
            if (prob == 0)
                _needHelpWithPregnancy = true;
            else
                _needHelpWithPregnancy = false;
        }
    }

    public void EndPregnant()
    {
        _isPregnant = false;
        _recoveryTimePreg = 0;
        _pregnantTime = 0;
    }

    /// <summary>
    /// Waits one frame before clearing pregnancy data; SpawnChildAnimal runs it on each newborn.
    /// </summary>
    public IEnumerator DelayedEndPregnant()
    {
        yield return 0;
        EndPregnant();
    }

    /// <summary>
    /// True only above 1. Values up to the 1.1 cap mark an animal ready for another pregnancy.
    /// </summary>
    public bool CheckRecoveryTime()
    {
        if (_recoveryTimePreg <= 1)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Replaces this child with the adult prefab for its type and sex at the same pose. Name,
    /// colour, HP, hat and remaining life carry over before this object is destroyed.
    /// </summary>
    private void ChangeToAdult()
    {
        var animal = Instantiate(AnimalsBreedingManager.Instance.GetPrefabBySexAndType(this.GetType(), _sex), DynamicsHolder.Instance.transform);
        animal.transform.SetPositionAndRotation(transform.position, transform.rotation);

        AIAnimal2_0 aIAnimal2_0 = animal.GetComponent<AIAnimal2_0>();
        AIHealth aIHealth = animal.GetComponent<AIHealth>();

        aIAnimal2_0.SetPersonalName = _personalName;
        aIAnimal2_0.SetColorOfAnimal(_randomColor);
        aIHealth.SetHP(_health.HP);
        aIAnimal2_0.SetHat(_hatItem);
        aIAnimal2_0.RandomizeColorOfAnimal();
        aIAnimal2_0.SetCurrentLifeExpcetancy = _currentLifeExpectancy;

        Destroy(gameObject);
    }

    /// <summary>
    /// Runs on wake-up for living animals; a child whose stage passed 0.6 becomes an adult.
    /// </summary>
    private void CheckTimeGrowth()
    {
        if (_health == null || _health.StateHealth == AIHealth.HealthState.Dead) return;

        //stage of adult
        if (_growStage > 0.6f && _isChild)
        {
            ChangeToAdult();
        }
    }

    /// <summary>
    /// Gives birth when due, unless the birth needs help. Without a child prefab the count drops to
    /// 0 and the error is logged, but pregnancy still ends.
    /// </summary>
    private void SpawnChildAnimal()
    {
        if (_needHelpWithPregnancy) return;

        if (_isPregnant && _pregnantTime > 1)
        {
            var prefab = m_ChildPrefab;
            // With _howManyChildrenToSpawn 3, the draw gives 0 to 2, so the litter has 1 to 3.
            int randomAmountOfAnimals = UnityEngine.Random.Range(0, _howManyChildrenToSpawn) + 1;

            if (prefab == null)
            {
                randomAmountOfAnimals = 0;
                Debug.LogError(name + " has no child animal prefab set!");
            }

            for (int i = 0; i < randomAmountOfAnimals; i++)
            {
                var animal = Instantiate(prefab);
                animal.transform.SetParent(DynamicsHolder.Instance.transform);
                AIAnimal2_0 aIAnimal2_0 = animal.GetComponent<AIAnimal2_0>();
                // In a pen, young appear at the pen's return point at the mother's height, pulled
                // 0.3 units back along their own forward.
                if (AnimalPen != null)
                {
                    animal.transform.position = AnimalPen.ReturnPoint.position;
                    animal.transform.position = new Vector3(animal.transform.position.x, transform.position.y, animal.transform.position.z);
                    animal.transform.position -= animal.transform.forward * 0.3f;
                }
                else
                {
                    // Outside a pen, young line up to the mother's right: the first at 0.2 units,
                    // the second at 0.6, each lifted 0.2.
                    animal.transform.position = transform.position + transform.right * 0.4f * (i + 0.5f) + Vector3.up * 0.2f;
                }

                // Chicks start at grow stage 1, so UpdateTimeGrowth never advances them. Other
                // young start at 0, get a random sex, and unlock the new-life achievement.
                if (GetType() == typeof(AIChickenV2))
                {
                    aIAnimal2_0.SetGrowStage = 1;
                }
                else
                {
                    aIAnimal2_0.SetGrowStage = 0;
                    aIAnimal2_0.RanomizeSex();
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.NewLife);
                }

                StartCoroutine(animal.GetComponent<AIAnimal2_0>().DelayedEndPregnant());
            }
            EndPregnant();
        }

    }

    /// <summary>
    /// Draws 0 or 1 and casts it to Sex.
    /// </summary>
    public void RanomizeSex()
    {
        int sex = UnityEngine.Random.Range(0, 2);
        _sex = (Sex)sex;
    }

    /// <summary>
    /// Writes 21 '|' fields, in the order ReadAdditionaInfoFromSave expects, and ends with '^'. A
    /// dead animal writes AnimalDead's record instead.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string data = null;

        if (_health == null)
        {
            _health = GetComponent<AIHealth>();
        }
        if (_health.StateHealth == AIHealth.HealthState.Dead)
        {
            //Dead animal
            return GetComponent<AnimalDead>().GiveInfoForSave();
        }

        AnimalDead animalDead = GetComponent<AnimalDead>();
        string hp = _health.HP.ToString();

        int indexPlaceToSleep = -1;
        if (PlaceToSleep != null)
            indexPlaceToSleep = PlaceToSleep.SaveID;

        string dirt = Dirt.ToString();
        string lastDateDirtCheck = Utils.DateTimeToString(_lastDateDirtCheck, GameManager.Instance.CurrentDateStringCulture);
        string hungerAmount = _health.GetHunger.ToString();
        string lastHungerCheck = Utils.DateTimeToString(_health.LastHungerCheck, GameManager.Instance.CurrentDateStringCulture);
        string isHungry = animalDead.IsHungry.ToString();
        string growStage = _growStage.ToString();
        float fatness = _health.GetFatness;
        float doseOfSteroids = _doseOfSteroids;
        GenerateItemContainerHat();
        Item itemHat = _itemContainerHat.GetFirstItemFromDictionary();
        // A missing hat writes an empty field, which loading skips.
        var hat = itemHat ? itemHat.ItemData.Name : null;

        data += hp + "|";
        data += indexPlaceToSleep + "|";
        data += (dirt + "|");
        data += (lastDateDirtCheck + "|");
        data += (hungerAmount + "|");
        data += (lastHungerCheck + "|");
        data += (isHungry + "|");
        data += (_randomColor + "|");
        data += (fatness.ToString() + "|");
        data += (hat + "|");
        data += (_personalName + "|");
        data += (_isPregnant.ToString() + "|");
        data += (_pregnantTime + "|");
        data += (_recoveryTimePreg.ToString() + "|");
        data += (growStage + "|");
        data += (_needHelpWithPregnancy.ToString() + "|");
        data += (((int)_sex).ToString() + "|");
        data += (doseOfSteroids.ToString() + "|");
        data += (Mode == SystemMode.Tied).ToString() + "|";
        data += _currentLifeExpectancy + "|";
        data += _sick;

        data += ("^");
        return data;
    }

    /// <summary>
    /// Dead animals report their dead item data's name so the save identifies them as an item;
    /// living ones return null.
    /// </summary>
    public override string GiveCustomName()
    {
        if (_health.StateHealth == AIHealth.HealthState.Dead)
        {
            string deadItemData = GetComponent<AnimalDead>().DeadItemData.name;
            return "ItemData:" + deadItemData;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Parses the '|' record written by GiveAdditionalInfoSave, up to the first '^', and returns
    /// the remaining '^' segments for the next reader. Fields are guarded by data.Length, so
    /// shorter records leave the later fields at their current values.
    /// </summary>
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        List<string> newList = info.Split('^').OfType<string>().ToList();
        string[] data = newList[0].Split('|');

        int readedHP = int.Parse(data[0]);
        int readedindexPlaceToSleep = int.Parse(data[1]);
        _dirt = Utils.GetFloat(data[2]);
        _lastDateDirtCheck = Utils.StringToDateTime(data[3], GameManager.Instance.CurrentDateStringCulture);
        // data[4] holds the hunger amount and data[5] the last hunger check date. The locals keep
        // the names they have and are applied to _health after all fields are read.
        float lastHungerCheck = Utils.GetFloat(data[4]);
        DateTime lastDeathTime = Utils.StringToDateTime(data[5], GameManager.Instance.CurrentDateStringCulture);
        bool isHungry = bool.Parse(data[6]);
        // Colour is clamped to the active list. With an empty list the clamp yields -1, which the
        // next check turns into 0.
        if (data.Length >= 8)
        {
            int randomColor = Utils.GetInt(data[7]);

            if (_colorChangeModeMaterial)
            {
                randomColor = Mathf.Clamp(randomColor, 0, _colorMaterials.Count - 1);
            }
            else
            {
                randomColor = Mathf.Clamp(randomColor, 0, _colorTextures.Count - 1);
            }

            if (randomColor < 0)
            {
                randomColor = 0;
            }
            SetColorOfAnimal(randomColor);
        }
        if (data.Length >= 9)
        {
            float fatness = Utils.GetFloat(data[8]);
            GetComponent<AIHealth>().SetFatness = fatness;
        }
        // Instantiates the hat prefab from its saved item name and wears it.
        if (data.Length >= 10)
        {
            string hatString = data[9];

            if (!string.IsNullOrEmpty(hatString))
            {
                GenerateItemContainerHat();
                ItemData hatData = SaveFileManager.Instance.GetItemDataByString(hatString);
                Item item = GameObject.Instantiate(hatData.ItemPrefab);
                SetHat(item);
            }
        }
        if (data.Length >= 11)
        {
            //Personal items
            string personalName = data[10];
            _personalName = personalName;
        }
        if (data.Length >= 14)
        {
            //Pregnant
            string isPregnantString = data[11];
            string pregnantTimeString = data[12];
            string recoveryPregTimeString = data[13];
            _isPregnant = bool.Parse(isPregnantString);
            _pregnantTime = Utils.GetFloat(pregnantTimeString);
            _recoveryTimePreg = Utils.GetFloat(recoveryPregTimeString);
        }
        if (data.Length >= 17)
        {
            //Grow time
            _growStage = Utils.GetFloat(data[14]);
            _needHelpWithPregnancy = bool.Parse(data[15]);
            _sex = (Sex)Utils.StringToInt(data[16]);
        }

        // Applies the saved hunger flag to the meat state before HP and hunger are restored below.
        GetComponent<AnimalDead>().MakeStarve(isHungry, _nameOfAnimal);

        if (data.Length >= 18)
        {
            float doseOfSteroids = Utils.GetFloat(data[17]);
            // Doses at or below 0.0001 are zeroed directly. Larger ones go through
            // SetStimpackDose, so disallowed animal kinds keep their current dose.
            if (doseOfSteroids > 0.0001f)
                SetStimpackDose(doseOfSteroids);
            else
                _doseOfSteroids = 0;
        }

        // A saved tied flag rebuilds the chain and Tied mode.
        if (data.Length >= 19 && bool.Parse(data[18]))
            TieAnimalToGround();

        if (data.Length >= 20)
        {
            _currentLifeExpectancy = Utils.GetFloat(data[19]);
        }
        if (data.Length >= 21)
        {
            _sick = bool.Parse(data[20]);
        }

        // Health may not be cached yet when loading runs early, so it is fetched before hunger,
        // its check date and HP are set.
        if (!_health)
            _health = GetComponent<AIHealth>();
        _health.SetHunger = lastHungerCheck;
        _health.SetLastHungerCheck = lastDeathTime;
        _health.SetHP(readedHP);
        AnimalDeadChangeMeat();

        // Index -1 means no sleeping place was saved.
        if (readedindexPlaceToSleep != -1)
            StartCoroutine(GoToSleepDelayFromLoad(readedindexPlaceToSleep));

        // Drops this animal's segment and hands the remaining '^' segments back to the caller.
        newList.RemoveRange(0, 1);
        return newList.ToArray();
    }

    /// <summary>
    /// Waits 60 frames for the scene to settle, then sends the animal to its saved sleeping place
    /// unless it is already sleeping or going to sleep.
    /// </summary>
    private IEnumerator GoToSleepDelayFromLoad(int id)
    {
        for (int i = 0; i < 60; i++)
        {
            yield return 0;
        }

        if (_currentState == null || (_currentState.GetType() != typeof(SleepState) && _currentState.GetType() != typeof(GoToSleepState)))
            ForceAnimalSleepByIDSleepPlace(id);
    }

    public override void PostLoad()
    {
    }

    public override string GetCategoryOfObjectDataBase()
    {
        return null;
    }
}
