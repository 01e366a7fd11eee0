/*
 * Runs a humanoid non-player character: a type-keyed state machine for idle, walking, guarding,
 * falling, fleeing, going home, sleeping and bar states, which the SpecialState field can force
 * each frame. It also keeps a player-relations score that every method here clamps to -100..100,
 * and that score decides which interactions, dialogue lines and facial blend-shape weights the
 * player sees. Awake caches components and subscribes to the body-loaded event. Start registers
 * with NPCManager and the time-period event, and OnDestroy undoes both unless the application is
 * quitting. Clothing changes for sleep, gifts and winter are applied again in OnBodyLoaded,
 * because sleeping or waking before the body has loaded would have nothing to dress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Adds NPC states, relations, shop, quest, wife and clothing behaviour on top of AIBasic, using
/// its _currentState, _avaibleStates, _health and path fields.
/// </summary>
public class AINPC : AIBasic
{
    /// <summary>
    /// When false, DetectPredator returns false at once, so this NPC ignores both scary points and
    /// an aggressive player.
    /// </summary>
    public bool ReactForDanger;
    [Header("Walking around")]
    [SerializeField] private Transform _placeToWalkAround;
    [SerializeField] private float _walkAroundRadius;
    
    [Header("Guard")]
    [SerializeField] private Transform _placeToGuard;
    [SerializeField] private float _guardRadius;
    
    [Header("Shop")]
    [SerializeField] private Transform _fallPlace;
    [SerializeField] private Transform _shopPlace;
    [SerializeField] private Transform _fightPlace;
    
    [Header("Home")]
    [SerializeField] private string _homeName;
    
    /// <summary>
    /// Assigned from outside through NPCPlaceSet; nothing in this class reads it except the getter.
    /// </summary>
    private NPCPlace _npcPlace;
    /// <summary>
    /// Filled in Awake from NPCLookAtPlayer and can be replaced through SetBlendShapes; UpdateSmile
    /// and the smoke-face methods write weights to it.
    /// </summary>
    private SkinnedMeshRenderer _blendShapes;
    private bool _blockTurningOff;
    public float FightPlaceHeightOffset;
    /// <summary>
    /// Counts down every frame; SpeakBeaten and SpeakTooSober only speak while it is below zero,
    /// then reset it to 3 seconds.
    /// </summary>
    private float _speakAblityTimeLeft;
    
    private const float _speakAblityTimer = 3f;

    [Header("Player relations")] 
    [SerializeField] private int m_iInitialPlayerRelations;
    /// <summary>
    /// Added to PlayerRelations by OnRelationsEvent; the steal value is used for both stealing and
    /// looting.
    /// </summary>
    [SerializeField] private int m_iFightReaction = -25;
    [SerializeField] private int m_iStealReaction = -25;
    [SerializeField] private int m_iKillReaction = -90;
    /// <summary>
    /// OnGiftFromPlayer matches a given item against each entry and adds the entry's _fAmount,
    /// truncated to int, to relations.
    /// </summary>
    [SerializeField] private Ingredient [] m_PotentialGifts;
    /// <summary>
    /// GeneralTalk falls back to this story index when the next story text key does not exist.
    /// </summary>
    [SerializeField] private int m_iRepeatStoryLine = 0;
    [SerializeField] private ItemData [] m_UniqueItems;
    [SerializeField] private ItemData [] m_BuybackItems;

    [Header("Smoking")]
    [SerializeField] private Transform _smokePlace;
    [SerializeField] private bool _likeSmoke;
    /// <summary>
    /// Set to 5 seconds after each fluid hit and counted down in Update; while positive,
    /// OnFluidContact returns without effect.
    /// </summary>
    private float m_fFluidContactCooldown;
    /// <summary>
    /// Last relations value written to the blend shape, so UpdateSmile writes only when relations
    /// change; it starts at 0, so a starting value of 0 causes no write.
    /// </summary>
    private int _playerRelFromLastFrame;
    /// <summary>
    /// Clothing the player gave this NPC. It is worn again on waking and on body load, and null
    /// means default clothing; RevertClothing hands it back.
    /// </summary>
    private ItemData m_DressGiftItemData;
    
    // Wife
    private Interaction _wifeManagment;
    private bool _isWife;
    private bool _engaged;
    
    [Header("Wife")]
    [SerializeField] private TaskWife[] _tasksForWife;
    [SerializeField] private string[] _perksNames;
    [SerializeField] private Dowry _dowry;
    
    [Serializable]
    public class Dowry
    {
        [SerializeField] private int _money;
        [SerializeField] private List<Ingredient> _ings = new List<Ingredient>();

        public int GetMoney => _money;
        public List<Ingredient> GetIngs => _ings;
        
        public void Fulfill()
        {
            var player = Player.Instance;
            
            // The player receives the money first and then each ingredient, with its float amount
            // truncated to int, for example 2.7 gives 2 items.
            player.ChangeMoneyViaGameMechanic(_money);

            foreach(var ing in _ings)
                player.Inventory.AddItemsToInventory(ing._itemData, (int)ing._fAmount);
        }
    }
    
    // Clothing
    [Header("Clothing")]
    [SerializeField] GameObject m_Ring;
    /// <summary>
    /// Night socks are initialised and hidden in Awake, shown 0.3 s after GoSleep and hidden again
    /// by WakeUp.
    /// </summary>
    [SerializeField] private BoneMapper m_NightSocks;
    [SerializeField] private ItemData m_NightDressItemData;

    /// <summary>
    /// Parallel to m_MaterialsToApply: RevertToDefaultClothing puts material i on the renderer
    /// named at index i, so the material array must be at least as long.
    /// </summary>
    [SerializeField] private string [] m_sRendererNamesToApply;
    [SerializeField] private Material [] m_MaterialsToApply;
    /// <summary>
    /// Objects with these names are re-enabled when default clothing is restored.
    /// </summary>
    [SerializeField] private string [] m_sRendererNamesToEnable;

	// Clothing / Wintering
	[SerializeField] BoneMapper m_WinterClothes;

	// FinalIK
	private RootMotion.FinalIK.FullBodyBipedIK m_FBIK;
	/// <summary>
	/// Both FinalIK components start disabled in Awake; EnableFinalIK switches them together and
	/// skips whichever one is absent.
	/// </summary>
	private RootMotion.FinalIK.InteractionSystem m_IS;
    
    // Bar / Tavern
    [Header("Bar / Tavern")]
    [SerializeField] private int m_iMinBarReputationToCome = 1;
    
    /// <summary>
    /// Its loading status gates UpdateSmile, and its body-loaded event calls OnBodyLoaded.
    /// </summary>
    private BodyConnect _bodyConnect;

    #region Properties

    public override bool IgnoreSave { get; set; } = true;

    /// <summary>
    /// Write-only setter paired with a private-set property, so other classes can assign the flag
    /// under a separate name.
    /// </summary>
    public bool SetPlayerWasAgressive
        { set { this.PlayerWasAgressive = value; } }
    public bool PlayerWasAgressive { get; private set; }

    public DateTime SetLastTimePlayerWasAgressive
        { set { this.LastTimePlayerWasAgressive = value; } }
    /// <summary>
    /// Game-clock date of the last aggression; CheckResetPlayerBad measures elapsed days from it.
    /// </summary>
    public DateTime LastTimePlayerWasAgressive { get; private set; }

    protected AnimalsManager _animalsManager { get; set; }
    protected NPCManager _npcManager { get; set; }

    /// <summary>
    /// Cached from the state dictionary in InitializeStateMachine so OnDisable can interrupt the
    /// fall without a lookup.
    /// </summary>
    public FallStandUpState FallState { get; private set; }

    public Transform PlaceToWalkAround => _placeToWalkAround;

    public float WalkAroundRadius => _walkAroundRadius;
    
    public Transform PlaceToGuard
    {
        get => _placeToGuard;
        set => _placeToGuard = value;
    }
    
    public float GuardRadius => _guardRadius;

    public Shop Shop { get; set; }

    public Transform FallPlace => _fallPlace;

    public Transform ShopPlace => _shopPlace;

    /// <summary>
    /// Returns the bar's fight point while BarManager lists this NPC as present, otherwise the shop
    /// fight place, which is null after ResetShop.
    /// </summary>
    public Transform GetFightPlace()
    {
        return BarManager.Instance.IsNPCPresent(this) ? BarManager.Instance.FightPoint : _fightPlace;
    }

    public string HomeName => _homeName;

    public NPCPlace NPCPlaceSet { set => _npcPlace = value; }
    public NPCPlace NPCPlaceGet => _npcPlace;

    public NPCLookAtPlayer LookAtPlayer { get; private set; }
    
    public NPCSpeakingAbility SpeakAblity { get; private set; }

    public SkinnedMeshRenderer SetBlendShapes { set => _blendShapes = value; }

    public bool SetBlockTurningOff { set => _blockTurningOff = value; }
    public bool GetBlockTurningOff => _blockTurningOff;

    public bool IsBeaten { get; private set; }

    public bool LikeSmoke => _likeSmoke;
    public Transform SmokePlace => _smokePlace;

    public int SetStoryTextID { set => StoryTextID = value; }
    /// <summary>
    /// Story lines start at index 1 and advance by one on each GeneralTalk.
    /// </summary>
    public int StoryTextID { get; private set; } = 1;
    
    public int SetPlayerRelations { set => PlayerRelations = value; }
    /// <summary>
    /// Every change made by this class clamps it to -100..100; the public setter and the initial
    /// value in Awake do not clamp.
    /// </summary>
    public int PlayerRelations { get; private set; }

    public Ingredient [] PotentialGifts => m_PotentialGifts;
    
    public ItemData[] UniqueItems => m_UniqueItems;
    public ItemData[] BuybackItems => m_BuybackItems;

    public bool GetIsWife => _isWife;
    public bool CanBeWife => _tasksForWife.Length > 0;

    public bool SetEngaged { set => _engaged = value; }
    public bool GetEngaged => _engaged;
    
    public TaskWife[] GetTasksForWife => _tasksForWife;
    public string[] GetPerksNames => _perksNames;
    public Dowry GetDowry => _dowry;

    public int MinBarReputationToCome => m_iMinBarReputationToCome;

    #endregion


    /// <summary>
    /// Calls base.Awake before touching LoadedBySave or components.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        if (!LoadedBySave)
            PlayerRelations = m_iInitialPlayerRelations;

        // components
        _blendShapes = this.GetComponent<NPCLookAtPlayer>().GetBlendShapes;

        // Interactions
        _wifeManagment = new Interaction(LocalizedTexts.Get("Wife_Managment"), gameObject, OpenWifeManagmentUI);

        m_FBIK = this.GetComponent<RootMotion.FinalIK.FullBodyBipedIK>();
        m_IS = this.GetComponent<RootMotion.FinalIK.InteractionSystem>();
        
        _bodyConnect = GetComponent<BodyConnect>();
        // Subscribing here, before the body finishes loading, lets OnBodyLoaded put on sleep or
        // gift clothing once the meshes exist.
        _bodyConnect.OnBodyLoadedEvent += OnBodyLoaded;
        
        EnableFinalIK(false);

        // Init runs before the object is hidden, so the bone mapping exists when the socks are
        // shown later.
        if (m_NightSocks)
        {
            m_NightSocks.Init();
            m_NightSocks.gameObject.SetActive(false);
        }

        if (m_WinterClothes)
        {
            m_WinterClothes.Init();
            m_WinterClothes.gameObject.SetActive(false);
        }
    }

    protected override void Start()
    {
        base.Start();
        _animalsManager = AnimalsManager.Instance;

        _npcManager = NPCManager.Instance;
        // Registration is undone in OnDestroy; TimeController may be missing, hence the guard on
        // subscribing.
        _npcManager.AddNPCToBase(this);

        if (TimeController.Instance)
            TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
    }

    
    /// <summary>
    /// Registers nine states keyed by their type; SwitchToNewState and the special-state logic look
    /// states up by these keys, and Dictionary.Add throws if a key is added twice.
    /// </summary>
    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();
        
        _avaibleStates.Add(typeof(IdleHumanoidState), new IdleHumanoidState(gameObject));
        _avaibleStates.Add(typeof(WalkingStateHumanoid), new WalkingStateHumanoid(gameObject));
        _avaibleStates.Add(typeof(GuardState), new GuardState(gameObject));
        _avaibleStates.Add(typeof(FallStandUpState), new FallStandUpState(gameObject));
        _avaibleStates.Add(typeof(WalkAroundHumanoidState), new WalkAroundHumanoidState(gameObject));
        _avaibleStates.Add(typeof(RunningAwayHumanoidState), new RunningAwayHumanoidState(gameObject));
        _avaibleStates.Add(typeof(NPCGoHomeState), new NPCGoHomeState(gameObject));
        _avaibleStates.Add(typeof(SleepingHumanoidState), new SleepingHumanoidState(gameObject));
        _avaibleStates.Add(typeof(NPCAtTheBarState), new NPCAtTheBarState(gameObject));

        FallState = _avaibleStates[typeof(FallStandUpState)] as FallStandUpState;
    }

    public enum SpecialStates
    {
        ForceIdleState, Guard, WalkAround, ReturnHome, AtTheBar, None
    }
    
    public SpecialStates SpecialState = SpecialStates.None;

    /// <summary>
    /// Timers tick first, then the forced special state is applied, then the face weight, and
    /// base.Update runs last, so a forced switch happens before the base update in the same frame.
    /// </summary>
    protected override void Update()
    {
        _speakAblityTimeLeft -= Time.deltaTime;
        m_fFluidContactCooldown -= Time.deltaTime;

        // A stunned NPC is never forced into a special state, so stun handling is not overridden.
        if(_health.StateHealth != AIHealth.HealthState.Stunned)
        {
            // special updates must be forced in given state
            switch (SpecialState)
            {
                // Forcing never replaces fleeing or sleeping, and does nothing before the first
                // state exists.
                case SpecialStates.ForceIdleState:
                    if (_currentState != null && _currentState.GetType() != typeof(RunningAwayHumanoidState) && _currentState.GetType() != typeof(SleepingHumanoidState))
                        SwitchToNewState(typeof(IdleHumanoidState), false);
                    break;
                case SpecialStates.Guard :
                    if (_currentState != null && _currentState.GetType() != typeof(RunningAwayHumanoidState) && _currentState.GetType() != typeof(SleepingHumanoidState))
                        SwitchToNewState(typeof(GuardState), false);
                    break;
                case SpecialStates.WalkAround :
                    // Walk-around only replaces the plain walking state, so idle or other states
                    // are left to reach walking on their own first.
                    if (_currentState != null && _currentState.GetType() == typeof(WalkingStateHumanoid) && _currentState.GetType() != typeof(SleepingHumanoidState))
                        SwitchToNewState(typeof(WalkAroundHumanoidState), false);
                    break;
                case SpecialStates.ReturnHome:
                    if (_currentState != null && _currentState.GetType() != typeof(RunningAwayHumanoidState) && _currentState.GetType() != typeof(SleepingHumanoidState))
                        SwitchToNewState(typeof(NPCGoHomeState), false);
                    break;
                case SpecialStates.AtTheBar:
                    if (_currentState != null && _currentState.GetType() != typeof(RunningAwayHumanoidState) && _currentState.GetType() != typeof(SleepingHumanoidState))
                        SwitchToNewState(typeof(NPCAtTheBarState), false);
                    break;
            }
        }
        
        UpdateSmile();
        
        base.Update();
    }

    /// <summary>
    /// Starts in Idle when no state exists yet, then passes whatever type Tick returns to
    /// SwitchToNewState every frame.
    /// </summary>
    protected override void UpdateStateMachine()
    {
        if (_currentState == null)
        {
            _currentState = _avaibleStates[typeof(IdleHumanoidState)];
            _currentState.StartState();
        }

        var next = _currentState.Tick();
        SwitchToNewState(next, false);
    }

    public void MakeFall()
    {
        SwitchToNewState(typeof(FallStandUpState), false);
        // Look-at is turned off while falling; nothing in this class turns it back on.
        LookAtPlayer.enabled = false;
    }

    public void GoHome()
    {
        // Only sets the flag; Update then forces NPCGoHomeState on the next frames until
        // ResetReturnHome clears it.
        SpecialState = SpecialStates.ReturnHome;
    }

    public void GoSleep()
    {
        SwitchToNewState(typeof(SleepingHumanoidState), false);
        // Night dress is worn with keep set to false, so any gifted dress stays recorded for
        // WakeUp.
        TryToWearClothingAtOnce(m_NightDressItemData, false);

        // Invoke calls the method by name, so renaming DelayedSocksWearing would silently stop the
        // socks from appearing.
        Invoke("DelayedSocksWearing", 0.3f); // Body's not loaded yet

        if (m_WinterClothes)
            m_WinterClothes.gameObject.SetActive(false);
    }
    
    public void DelayedSocksWearing()
    {
        if (m_NightSocks)
            m_NightSocks.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns false and changes nothing unless the NPC is currently sleeping; otherwise it
    /// switches to idle and restores day clothing.
    /// </summary>
    public bool WakeUp()
    {
        if (_currentState != null && _currentState.GetType() == typeof(SleepingHumanoidState))
        {
            SwitchToNewState(typeof(IdleHumanoidState), false);

            // Restores the gifted dress if there is one, otherwise the default materials and
            // renderers.
            if (m_DressGiftItemData)
                TryToWearClothingAtOnce(m_DressGiftItemData, true);
            else
                RevertToDefaultClothing();

            if (m_NightSocks)
                m_NightSocks.gameObject.SetActive(false);

            RefreshWinterClothes();
            return true;
        }
        else
            return false;
    }

    public void ResetReturnHome()
    {
        SpecialState = SpecialStates.None;
    }
    
    public override void SetUpSelfComponents()
    {
        base.SetUpSelfComponents();
        
        LookAtPlayer = GetComponent<NPCLookAtPlayer>();
        SpeakAblity = GetComponent<NPCSpeakingAbility>();
    }

    public void SetBeaten(bool isBeaten)
    {
        IsBeaten = isBeaten;
    }
    
    /// <summary>
    /// Reports a danger and the state type to switch to. The first active scary point whose range
    /// contains this NPC wins, but tractor points are skipped and the scan continues. Player points
    /// also mark the player as aggressive.
    /// </summary>
    public override bool DetectPredator(out Type typeOfReaction)
    {
        typeOfReaction = null;

        if(!ReactForDanger)
            return false;

        // all NPCs react, no matter of shop etc.
        if(_animalsManager && _animalsManager.ScaryPoints.Count > 0)
        {
            foreach(var scaryPoint in _animalsManager.ScaryPoints)
            {
                // Range test is strict: at exactly Range distance the point is ignored.
                if(scaryPoint.gameObject.activeInHierarchy && Vector3.Distance(scaryPoint.transform.position, transform.position) < scaryPoint.Range)
                {
                    if(scaryPoint.Source == ScaryPoint.SourceType.PLAYER)
                        PlayerMakeSomethingBad();
                    if(scaryPoint.Source != ScaryPoint.SourceType.TRACTOR)
                    {
                        posOfEnemy = scaryPoint.transform.position;
                        Enemy = scaryPoint.gameObject;
                        typeOfReaction = ReactToEnemy();
                        return true;
                    }
                }
            }
        }

        // While the flag is set, being within 10 units of the player counts as danger; the flag is
        // checked for expiry first.
        if(PlayerWasAgressive)
        {
            CheckResetPlayerBad();
            if(Vector3.Distance(Player.Instance.transform.position, transform.position) < 10)
            {
                posOfEnemy = Player.Instance.transform.position;
                Enemy = Player.Instance.gameObject;
                typeOfReaction = ReactToEnemy();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Flee when an enemy object is set; otherwise fall back to idle.
    /// </summary>
    public override Type ReactToEnemy()
    {
        if(Enemy)
        {
            return typeof(RunningAwayHumanoidState);
        }
        else
        {
            return typeof(IdleHumanoidState);
        }
    }

    void PlayerMakeSomethingBad()
    {
        PlayerWasAgressive = true;
        LastTimePlayerWasAgressive = TimeController.Instance.CurrentDate;
    }

    void CheckResetPlayerBad()
    {
        // Flag clears after 0.1 game days, that is 2.4 hours; the clamp turns a negative span,
        // such as a date earlier than the stored one, into 0 so the flag stays set.
        float elapsedDays = Mathf.Clamp((float)(TimeController.Instance.CurrentDate - LastTimePlayerWasAgressive).TotalDays, 0f, float.PositiveInfinity);
        if (elapsedDays >= 0.1f)
            PlayerWasAgressive = false;
    }

    /// <summary>
    /// Stores the shop anchors and the custom path; it does not change SpecialState.
    /// </summary>
    public void SetupShop(Transform shopPlace, Transform fallPlace, Transform fightPlace, CustomPathNoAStar customPath)
    {
        _shopPlace = shopPlace;
        _fallPlace = fallPlace;
        _fightPlace = fightPlace;

        _customPath = customPath;
    }

    /// <summary>
    /// Needs a non-null _shopPlace. It teleports the NPC, drops its current path and forces idle;
    /// ForceIdleState then keeps it idle until something resets SpecialState.
    /// </summary>
    public void ReturnToCorrectPositionShop()
    {
        SpecialState = SpecialStates.ForceIdleState;

        transform.position = _shopPlace.position;
        transform.forward = _shopPlace.forward;

        _customAIPath.NullPath();
        ChangeToIdle(true);
    }

    /// <summary>
    /// Clears the forced state and anchors but leaves the Shop reference in place.
    /// </summary>
    public void ResetShop()
    {
        SpecialState = SpecialStates.None;
        
        _shopPlace = null;
        _fallPlace = null;
        _fightPlace = null;
    }

    public void SetupGuard(Transform place, float radius)
    {
        _placeToGuard = place;
        _guardRadius = radius;

        SpecialState = SpecialStates.Guard;
    }
    
    public void SetupWalkAround(Transform place, float radius)
    {
        _placeToWalkAround = place;
        _walkAroundRadius = radius;

        SpecialState = SpecialStates.WalkAround;
    }

    void OnDestroy()
    {
        // While the application quits, unregistering from NPCManager and the time event is
        // skipped.
        if(!QuitManager.GetIsApplicationQuitting)
        {
            _npcManager?.RemoveNPCFromBase(this);

            if (TimeController.Instance)
                TimeController.Instance.OnNewTimePeriod -= OnNewTimePeriod;
        }
    }
    
    protected void OnDisable()
    {
        // collider causes pushing out, so make sure the collider still being stunned by anything situated near
        if(_health.StateHealth == AIHealth.HealthState.Stunned)
            FallState.Interupt();
    }

    /// <summary>
    /// Offers no entry at all while there is no state, while falling or fleeing, while returning
    /// home, or while guarding when not beaten and relations are below 80. At -100 the only entry
    /// is the go-away line.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        var guardAndEnemyClose = SpecialState == SpecialStates.Guard && !IsBeaten && PlayerRelations < 80;
        var findingHomeNow = SpecialState == SpecialStates.ReturnHome;

        if (_currentState == null
            || _currentState.GetType() == typeof(FallStandUpState)
            || guardAndEnemyClose
            || findingHomeNow
            || _currentState.GetType() == typeof(RunningAwayHumanoidState))
            return;

        if (PlayerRelations > -100)
            list.Add(new Interaction("NPC_Interact", null, gameObject, OpenInteractionUI));
        else
            list.Add(new Interaction("NPC_Interact", null, gameObject, GoAwayMessage));

    }

    /// <summary>
    /// Builds the submenu in a fixed order: trade, quest, talk, smoke, fight, race, wife, pets.
    /// Each entry has its own gate.
    /// </summary>
    public virtual List<Interaction> GetInteractionList()
    {
        var list = new List<Interaction>();

        // Trade appears only for a shopkeeper not forced into any special state and with a Shop
        // assigned; a shop without setup just logs.
        if (SpecialState == SpecialStates.None && _shopPlace != null && Shop != null)
        {
            if(Shop.IsDLCLocked())
                list.Add(new Interaction(LocalizedTexts.Get("NPC_Trade"), null, gameObject, TradeDLCLockedMessage));
            else if(Shop.IsSetup())
                list.Add(new Interaction(LocalizedTexts.Get("NPC_Trade"), null, gameObject, Shop.OpenUI));
            else
                Debug.Log("Exception: There is no setup for shop " + Shop.name + " at NPC " + GetMyActualName());
        }
        
        // While the quest manager is locked, both quest entries and Talk are left out.
        if(!QuestManager.Instance.IsLocked())
        {
            var quest = QuestManager.Instance.GetQuestForNPC(GetMyActualName());

            if (quest != null && !quest.IsDLCLocked())
            {
                // At most one quest entry is offered, with priority pending reward, then delivery
                // to this NPC, then an unstarted quest.
                if (quest.IsRewardPending())
                    list.Add(new Interaction(LocalizedTexts.Get("NPC_QuestRewards"), null, gameObject, QuestRewards));
                else if (quest.IsDeliveryTo(GetMyActualName()))
                    list.Add(new Interaction(LocalizedTexts.Get("NPC_Delivery"), null, gameObject, QuestDelivery));
                else if (!quest.IsStarted())
                    list.Add(new Interaction(LocalizedTexts.Get("NPC_Quest"), null, gameObject, QuestStart));
            }
            else
                Debug.Log("No quest for NPC: '" + GetMyActualName() + "''");

            list.Add(new Interaction(LocalizedTexts.Get("NPC_Talk"), null, gameObject, Talk));
            
        }

        if (!IsChild)
            list.Add(new Interaction(LocalizedTexts.Get("NPC_SmokeCigarette"), typeof(SmokeCigaretteWithNPCActivity), gameObject));

        // Shop fights need a shop free of fight and version locks and a non-child NPC. The else
        // branch covers every NPC with a special state or without a shop place, with only the
        // child and version locks applied.
        if (SpecialState == SpecialStates.None && _shopPlace != null)
        {
            if (Shop != null && !Shop.m_bFightingLocked && !Version.Instance.GetVersionData.LockShops && !Version.Instance.GetVersionData.LockFights && !IsChild)
            {
                if (IsBeaten)
                    list.Add(new Interaction(LocalizedTexts.Get("NPC_Fight"), null, gameObject, SpeakBeaten));
                else
                {
                    // The player must have a drunk level of at least 0.3 to start a real fight;
                    // below that the NPC only speaks the too-sober line.
                    if(Player.Instance.DrunkLevel >= 0.3f)
                        list.Add(new Interaction(LocalizedTexts.Get("NPC_Fight"), typeof(FightActivity), gameObject));
                    else
                        list.Add(new Interaction(LocalizedTexts.Get("NPC_Fight"), null, gameObject, SpeakTooSober));
                }
            }
        }
        else if(!IsChild && !Version.Instance.GetVersionData.LockFights) // At the Bar
        {
            if(IsBeaten)
            {
                Interaction newFightInteractionForBar = new Interaction(LocalizedTexts.Get("NPC_Fight"), null, gameObject, SpeakBeaten);
                list.Add(newFightInteractionForBar);
            }
            else
            {
                if(Player.Instance.DrunkLevel >= 0.3f)
                    list.Add(new Interaction(LocalizedTexts.Get("NPC_Fight"), typeof(FightActivity), gameObject));
                else
                    list.Add(new Interaction(LocalizedTexts.Get("NPC_Fight"), null, gameObject, SpeakTooSober));
            }
        }

        // racing
        if (!Version.Instance.GetVersionData.LockFights && RaceManager.Instance.GetRaceForNPC(GetMyActualName()) != null)
            list.Add(new Interaction(LocalizedTexts.Get("NPC_Race"), null, gameObject, RaceNow));

        // wife managment
        if (Version.Instance.GetVersionData.EnableWife && _isWife)
            list.Add(_wifeManagment);
        
        // Pet entries use the Shop's implicit bool check and show the price in the label, for
        // example the localized text followed by " (50)".
        if (Shop && SpecialState == SpecialStates.None)
        {
            if (Shop.DogForSale)
                list.Add(new Interaction(LocalizedTexts.Get("NPC_GetDog") + " (" + Shop.DogPrice + ")", null, gameObject, SpawnDog));
            if (Shop.CatForSale)
                list.Add(new Interaction(LocalizedTexts.Get("NPC_GeCat") + " (" + Shop.CatPrice + ")", null, gameObject, SpawnCat));
        }
        
        return list;
    }

    /// <summary>
    /// Removes an interaction by its name on a given list, if it's there.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="sName"></param>
    protected void RemoveInteractionByName(List<Interaction> list, string sName)
    {
        // Removes only the first entry whose Name matches and stops there.
        for(int i = 0; i < list.Count; i++)
        {
            if(list[i].Name == sName)
            {
                list.RemoveAt(i);
                return;
            }
        }
    }

    void OpenInteractionUI()
    {
        QuestManager.Instance.OnNPCInteraction(this);
        GUIManager.Instance.OpenNPCInteractionsWindow(this);
    }

    void OpenWifeManagmentUI()
    {
        GUIManager.Instance.CloseAllWindows();
        GUIManager.Instance.GUIWife.Open();
    }

    public void OpenWifeRoadHeart()
    {
        if (_isWife)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Flirt_WifeResponse_" + UnityEngine.Random.Range(1,5)));
            return;
        }
            
        if (GetPlayerRelationsLevel() >= AINPC.PlayerRelationsLevel.Cordial)
        {
            // The quest named "Romance_" plus this NPC's name is assumed to exist; a null result
            // would throw on the next line.
            Quest quest = QuestManager.Instance.GetQuestByName("Romance_" + GetMyActualName());
            if (!quest.IsStarted() && !quest.IsCompleted())
            {
                quest.SetStarted();
                GUIQuestNotifier.Instance.OnQuestChanged(quest);
            }

            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.GUIRoadHeart.Open();
            GUIManager.Instance.GUIRoadHeart.Init(this);
        }
        else
        {
            var rand = UnityEngine.Random.Range(0,4);
            SpeakAblity.Speak( LocalizedTexts.Get(string.Format("Flirt_RelationsTooLow_{0}", rand)));
        }
    }

    void GoAwayMessage()
    {
        SpeakAblity.Speak(LocalizedTexts.Get("Shop_NoTradeWithBully_" + UnityEngine.Random.Range(1, 4)));
    }

    void AtTheBarMessage()
    {
        SpeakAblity.Speak(LocalizedTexts.Get("Bar_NPCNotNow_" + UnityEngine.Random.Range(1, 5)));
    }

    /// <summary>
    /// Invoked by name from OnFluidContact after a 1 s delay.
    /// </summary>
    public void ForceFight()
    {
        Activity.ForceActivityFromOtherObject(new Interaction("Fight", typeof(FightActivity), gameObject));
    }

    /// <summary>
    /// The key is passed unlocalized to the player's speak ability, with a suffix from 1..4; the
    /// shared 3 s timer limits how often it fires.
    /// </summary>
    public void SpeakBeaten()
    {
        if (_speakAblityTimeLeft < 0)
        {
            _speakAblityTimeLeft = _speakAblityTimer;
            string notif = "Opponent_beaten_";
            int rand = UnityEngine.Random.Range(1, 5);
            notif += rand;
            Player.Instance.SpeakAbility.Speak(notif);
        }
    }

    public void SpeakTooSober()
    {
        if (_speakAblityTimeLeft < 0)
        {
            _speakAblityTimeLeft = _speakAblityTimer;
            string notif = "Too_sober_to_fight_";
            // Suffix range 1..3.
            int rand = UnityEngine.Random.Range(1, 4);
            notif += rand;
            Player.Instance.SpeakAbility.Speak(notif);
            return;
        }
    }

    /// <summary>
    /// Does nothing until the body is Loaded. On a change it writes relations clamped to 0..100 as
    /// the weight of blend shape 33, so -40 gives 0 and 65 gives 65.
    /// </summary>
    void UpdateSmile()
    {
        if (_bodyConnect.GetLoadingStatus != AddressableConnect.LoadingStatus.Loaded)
            return;

        if (_playerRelFromLastFrame != PlayerRelations)
        {
            _playerRelFromLastFrame = PlayerRelations;

            _blendShapes.SetBlendShapeWeight(33, Mathf.Clamp(PlayerRelations, 0, 100));
        }
    }

    public void MakeSmokeFace()
    {
        // Weight 50 on blend shape 67; ReturnToNoSmokeFace sets it back to 0.
        _blendShapes.SetBlendShapeWeight(67, 50);
    }

    public void ReturnToNoSmokeFace()
    {
        _blendShapes.SetBlendShapeWeight(67, 0);
    }

    /// <summary>
    /// Marks this NPC as the wife, registers it with WifeManager, activates every wife task and
    /// shows the ring if one is assigned.
    /// </summary>
    public void MakeWife()
    {
        _isWife = true;

        WifeManager.Instance.MakeCurrentWife(this);
        
        foreach(TaskWife tw in _tasksForWife)
            tw.SetIsTaskActivated = true;

        if (m_Ring != null)
        {
            m_Ring.SetActive(true);
        }

        AchievementCounter.Instance.CheckRealMan("Wife");
    }

    /// <summary>
    /// Declared from worst to best; GeneralTalk compares levels with &lt;, so the order must stay
    /// as it is.
    /// </summary>
    public enum PlayerRelationsLevel
    {
        Hostile,
        Hateful,
        Resentful,
        Neutral,
        Friendly,
        Cordial
    }

    public enum RelationsEvent
    {
        PlayerStoleMyStuff,
        PlayerStartedFight,
        PlayerKilledMe,
        PlayerLootedMe,
        PlayerDidMyQuest
    }

    /// <summary>
    /// Adds the configured reaction, or a fixed +50 for a finished quest, then clamps. For example
    /// 10 plus the default kill reaction of -90 gives -80.
    /// </summary>
    public void OnRelationsEvent(RelationsEvent ev)
    {
        if(ev == RelationsEvent.PlayerKilledMe)
            PlayerRelations += m_iKillReaction;
        else if(ev == RelationsEvent.PlayerLootedMe)
            PlayerRelations += m_iStealReaction;
        else if (ev == RelationsEvent.PlayerStartedFight)
            PlayerRelations += m_iFightReaction;
        else if (ev == RelationsEvent.PlayerStoleMyStuff)
            PlayerRelations += m_iStealReaction;
        else if (ev == RelationsEvent.PlayerDidMyQuest)
            PlayerRelations += 50;

        PlayerRelations = Mathf.Clamp(PlayerRelations, -100, 100);
    }

    public void OnFluidContact(Fluid.Type type)
    {
        // While the cooldown runs, further hits are ignored completely.
        if (m_fFluidContactCooldown > 0.0f) return;

        // Light fluids cost 20 points, for example 30 becomes 10. Manure and compost cost 60 and,
        // unless the NPC is already beaten, start a fight after 1 s.
        if(type == Fluid.Type.Water || type == Fluid.Type.Milk || type == Fluid.Type.Ash)
            PlayerRelations = Mathf.Clamp(PlayerRelations - 20, -100, 100);
        else if(type == Fluid.Type.Manure || type == Fluid.Type.Compost)
        {
            if(!IsBeaten)
                Invoke("ForceFight", 1.0f);

            PlayerRelations = Mathf.Clamp(PlayerRelations - 60, -100, 100);

            AchievementCounter.Instance.AddJoker();
            AchievementCounter.Instance.CheckJoker();
        }

        // Any other fluid type changes nothing, but still restarts the cooldown and triggers a
        // snarl.
        m_fFluidContactCooldown = 5;

        SpeakAblity.SnarlRandomly();
    }

    /// <summary>
    /// Lifts relations from -100 to -90 at every new time period, so the hostile go-away state
    /// lasts at most until the next period.
    /// </summary>
    public void OnNewTimePeriod()
    {
        if(PlayerRelations <= -100)
            PlayerRelations = -90;
    }

    /// <summary>
    /// Boundaries are inclusive upward: -100 is Hostile, -60 Hateful, -30 Resentful, -29 to 30
    /// Neutral, 31 to 80 Friendly, 81 and above Cordial.
    /// </summary>
    public PlayerRelationsLevel GetPlayerRelationsLevel()
    {
        if(PlayerRelations <= -100)
            return PlayerRelationsLevel.Hostile;
        else if(PlayerRelations <= -60)
            return PlayerRelationsLevel.Hateful;
        else if(PlayerRelations <= -30)
            return PlayerRelationsLevel.Resentful;
        else if(PlayerRelations <= 30)
            return PlayerRelationsLevel.Neutral;
        else if(PlayerRelations <= 80)
            return PlayerRelationsLevel.Friendly;
        else
            return PlayerRelationsLevel.Cordial;
    }

    /// <summary>
    /// Requires at least one of the item in the backpack. For each matching entry in the gift list
    /// it applies the gain, refreshes the UI, takes one item away and puts clothing on at once.
    /// </summary>
    public void OnGiftFromPlayer(ItemData data)
    {
        Inventory inventory = Player.Instance.Inventory;
        if(inventory.GetNumberOfItemsInBackpack(data) > 0)
        {
            foreach(Ingredient ingredient in m_PotentialGifts)
            {
                if (ingredient._itemData == data)
                {
                    ChangePlayerRelations((int)ingredient._fAmount);

                    GUIManager.Instance.GUINPCInteraction.Refresh();

                    inventory.RemoveItem(data, 1);
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(data.Icon, 1, false);

                    if (ingredient._itemData.ItemType == ItemType.Clothing)
                        TryToWearClothingAtOnce(ingredient._itemData, true);
                }
            }
        }
        else
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_NoGiftItemOnMe"));
            SpeakAblity.SpeakRandomly();
        }
    }

    public void OnSmokeWithPlayer()
    {
        ChangePlayerRelations(20);
    }

    public void GeneralTalk()
    {
        string id;
        if(GetPlayerRelationsLevel() < PlayerRelationsLevel.Neutral)
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_WillNotTalk_" + UnityEngine.Random.Range(1, 5)));
        }
        else
        {
            if (_isWife)
            {
                SpeakAblity.Speak(LocalizedTexts.Get("WifeGeneralTalk_" + UnityEngine.Random.Range(1, 6)));
            }
            else
            {
                // Same result as GetMyActualName, giving keys such as Name_Story_3.
                id = base.name.Replace("_RM_0", "");
                id += "_Story_" + StoryTextID;

                // When the next key is missing, the index jumps to m_iRepeatStoryLine and that key
                // is used without being checked. With stories 1..4 and a repeat line of 2, the NPC
                // speaks 1,2,3,4, then 2,3,4 over and over.
                if (!LocalizedTexts.Has(id))
                {
                    StoryTextID = m_iRepeatStoryLine;

                    id = base.name.Replace("_RM_0", "");
                    id += "_Story_" + StoryTextID;
                }

                SpeakAblity.Speak(LocalizedTexts.Get(id));
                // The index advances after speaking, so the next call asks for the following line.
                StoryTextID = StoryTextID + 1;
            }
        }
        SpeakAblity.SpeakRandomly();
    }

    /// <summary>
    /// Shows an unstarted quest, says it was already given if it is running, and says nothing if it
    /// is completed.
    /// </summary>
    void QuestStart()
    {
        Quest quest = QuestManager.Instance.GetQuestForNPC(GetMyActualName());
        if (quest != null)
        {
            if (!quest.IsStarted())
                GUIManager.Instance.GUINPCInteraction.ShowQuest(quest);
            else if (!quest.IsCompleted())
                SpeakAblity.Speak(LocalizedTexts.Get("NPC_QuestAlreadyGiven"));
        }
        else
            Debug.LogError("But there is no quest for " + name);
    }

    void Talk()
    {
        GUIManager.Instance.GUINPCInteraction.SetMode(GUINPCInteraction.Mode.Dialogue, false);
    }

    void TradeDLCLockedMessage()
    {
        SpeakAblity.Speak(LocalizedTexts.Get("DLC_Locked"));
    }
    
    public void OnMaxRelationsCheck()
    {
        // Only Cordial relations (above 80) send the OK event to the quest manager.
        if (GetPlayerRelationsLevel() == AINPC.PlayerRelationsLevel.Cordial)
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.NPC_MaxRelationsCheck_OK, GetMyActualName());
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_Agrees_" + UnityEngine.Random.Range(1, 5)));
        }
        else
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_Refuses_" + UnityEngine.Random.Range(1, 5)));
        }
    }

    /// <summary>
    /// Item and quest progress are granted before the money is taken; any item whose name contains
    /// "Ring" unlocks the Croesus achievement.
    /// </summary>
    public void OnPlayerBuyUniqueItemAttempt(ItemData itemData)
    {
        if(Player.Instance.GetMoney >= itemData.Price)
        {
            Player.Instance.Inventory.AddItemsToInventory(itemData, 1);
            Player.Instance.ChangeMoneyViaGameMechanic(-itemData.Price);
            QuestManager.Instance.OnPlayerBoughtItem(itemData, 1);

            if (itemData.Name.Contains("Ring"))
                AchievementsManager.Instance.UnlockAchievement(AchievementNames.Croesus);
        }
        else
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Shop_CannotAfford_" + UnityEngine.Random.Range(1, 5)));
        }
    }

    void QuestDelivery()
    {
        QuestManager.Instance.OnDeliverGoodsToNPC(this);
        GUIManager.Instance.GUINPCInteraction.Refresh();
    }

    /// <summary>
    /// Applies rewards only for a quest that is both started and completed; every other case only
    /// logs an error.
    /// </summary>
    void QuestRewards()
    {
        Quest quest = QuestManager.Instance.GetQuestForNPC(GetMyActualName());
        if (quest != null)
        {
            if (quest.IsStarted())
            {
                if (quest.IsCompleted())
                {
                    QuestManager.Instance.ApplyQuestRewards(quest, this);
                    GUIManager.Instance.GUINPCInteraction.Refresh();

                    SpeakAblity.Speak(LocalizedTexts.Get("NPC_ThankYou_" + UnityEngine.Random.Range(1, 5)));
                    QuestManager.Instance.OnQuestCompletionChange(quest);
                }
                else
                    Debug.LogError("Quest '" + quest.name + "' still not completed " + name);
            }
            else
                Debug.LogError("Quest '" + quest.name + "' not even started for " + name);
        }
        else
            Debug.LogError("But there is no quest for " + name);
    }

    public void ChangePlayerRelations(int iChange)
    {
        PlayerRelations += iChange;
        // Clamping keeps the range, for example 95 plus 20 gives 100.
        PlayerRelations = Mathf.Clamp(PlayerRelations, -100, 100);
    }

    /// <summary>
    /// Dresses this NPC through the player's Clothing component by passing this transform as the
    /// target. With bAndKeepIt the item becomes the remembered gift dress.
    /// </summary>
    void TryToWearClothingAtOnce(ItemData data, bool bAndKeepIt)
    {
        var clothingItem = data.ItemPrefab as ClothingItem;
        Player.Instance.Clothing.PutOn(clothingItem, transform);

        // There can be flickering, force right LOD! This also gives more performance.
        var LODGroupComponent = GetComponentInChildren<LODGroup>();
        if (LODGroupComponent)
            LODGroupComponent.ForceLOD(0);

        if (bAndKeepIt)
            SetDressData(data);
    }

    /// <summary>
    /// Undoes clothing by reapplying the configured materials and re-enabling the named renderers;
    /// renderer names not found are skipped.
    /// </summary>
    void RevertToDefaultClothing()
    {
        for (int i = 0; i < m_sRendererNamesToApply.Length; i++)
        {
            Transform rendererToApply = Utils.FindTransform(transform, m_sRendererNamesToApply[i]);
            if(rendererToApply)
                rendererToApply.GetComponent<Renderer>().sharedMaterial = m_MaterialsToApply[i];
        }

        for (int i = 0; i < m_sRendererNamesToEnable.Length; i++)
        {
            Transform rendererToEnable = Utils.FindTransform(transform, m_sRendererNamesToEnable[i]);
            if(rendererToEnable)
                rendererToEnable.gameObject.SetActive(true);
        }

        // ForceLOD(-1) hands LOD selection back to Unity after TryToWearClothingAtOnce pinned it
        // to LOD 0.
        gameObject.GetComponentInChildren<LODGroup>().ForceLOD(-1);
    }

    /// <summary>
    /// Only acts when a gift dress is stored: the NPC goes back to default clothing and the item
    /// returns to the player's inventory.
    /// </summary>
    public void RevertClothing()
    {
        if (m_DressGiftItemData != null)
        {
            RevertToDefaultClothing();
            Player.Instance.Inventory.AddItemToInventory(m_DressGiftItemData);
            m_DressGiftItemData = null;
        }
    }

    public string GetDressDataName()
    {
        // Returns the asset name, or the literal "NULL" when no gift dress is stored.
        return m_DressGiftItemData != null ? m_DressGiftItemData.name : "NULL";
    }

    public void SetDressData(ItemData data)
    {
        m_DressGiftItemData = data;
    }

    void RefreshWinterClothes()
    {
        if (m_WinterClothes)
            m_WinterClothes.gameObject.SetActive(TimeController.Instance.CurrentTimePeriod.PeriodSeason == TimePeriodPreset.Season.WINTER);
    }

    /// <summary>
    /// A purchase is possible only when the matching scene object exists and is inactive;
    /// activating it is the purchase, paid at the item's price.
    /// </summary>
    public void OnBuybackItem(ItemData data)
    {
        GameObject vehicleToBuyback = FindBuybackItem(data);
        if (vehicleToBuyback && !vehicleToBuyback.activeSelf)
        {
            if(Player.Instance.GetMoney >= data.Price)
            {
                vehicleToBuyback.SetActive(true);
                Player.Instance.ChangeMoneyViaGameMechanic(-data.Price);
            }
            else
            {
                SpeakAblity.Speak(LocalizedTexts.Get("Shop_CannotAfford_" + UnityEngine.Random.Range(1, 5)));
            }
        }
    }

    /// <summary>
    /// Maps four fixed item asset names to vehicle objects under fixed scene parents. The harvester
    /// is offered only after its quest is completed, and any other item gives null.
    /// </summary>
    public GameObject FindBuybackItem(ItemData data)
    {
        GameObject vehicleToFind = null;

        if (data.name == "VehicleMotorcycle_3w")
        {
            Transform tr = Utils.FindTransform(GameObject.Find("LootSheds").transform, "Motorcycle_3w_0");
            if(tr)
                vehicleToFind = tr.gameObject;

            return vehicleToFind;
        }
        else if (data.name == "VehicleTractorOld")
        {
            Transform tr = Utils.FindTransform(GameObject.Find("KaziksFarm").transform, "Tractor_0");
            if(tr)
                vehicleToFind = tr.gameObject;

            return vehicleToFind;
        }
        else if (data.name == "VehicleTractorNew")
        {
            Transform tr = Utils.FindTransform(GameObject.Find("Delayed_Content_1").transform, "TractorNew_0");
            if(tr)
                vehicleToFind = tr.gameObject;

            return vehicleToFind;
        }
        else if (data.name == "VehicleHarvester" && QuestManager.Instance.GetQuestByName("Harvester").IsCompleted())
        {
            Transform tr = Utils.FindTransform(GameObject.Find("HarvesterRelated").transform, "Harvester_KZB3B_0");
            if(tr)
                vehicleToFind = tr.gameObject;

            return vehicleToFind;
        }

        return null;
    }

    /// <summary>
    /// If the NPC sleeps it wears the night dress without keeping it; otherwise it puts the stored
    /// gift dress back on. Winter clothes are refreshed in both cases.
    /// </summary>
    public void OnBodyLoaded()
    {
        if(_currentState != null && _currentState.GetType() == typeof(SleepingHumanoidState))
            TryToWearClothingAtOnce(m_NightDressItemData, false);
        else
        {
            if(m_DressGiftItemData != null)
                TryToWearClothingAtOnce(m_DressGiftItemData, true);
        }

        RefreshWinterClothes();
    }

    public string GetMyActualName()
    {
        // Removes "_RM_0" from the object name; quests, races and story keys are looked up by this
        // value.
        return name.Replace("_RM_0", "");
    }

    /// <summary>
    /// Checks DLC availability, then limits the player to one dog by looking for its prefab name,
    /// then charges the price and spawns the dog at the shop's pet point.
    /// </summary>
    void SpawnDog()
    {
        if(!DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_1_PimpMyCottage))
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_PetsDLCLocked"));
            return;
        }

        if(DynamicsHolder.Instance.HasObjectNamed(Shop.DogForSale.name))
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_OneDogOnly"));
            return;
        }

        if(Player.Instance.GetMoney >= Shop.DogPrice)
        {
            GameObject go = GameObject.Instantiate(Shop.DogForSale, DynamicsHolder.Instance.transform);
            // Instantiate adds "(Clone)" to the name, so resetting it is what lets the one-dog
            // check find this instance later.
            go.name = Shop.DogForSale.name;

            go.transform.position = Shop.PetSpawnPoint.position;
            go.transform.rotation = Shop.PetSpawnPoint.rotation;

            Player.Instance.ChangeMoneyViaGameMechanic(-Shop.DogPrice);
            go.GetComponent<AIAnimal2_0>().PlayRandomSoundNow(true);

            CameraController.LookAtAndHighlight(go, Color.green);
        }
        else
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Shop_CannotAfford_" + UnityEngine.Random.Range(1, 5)));
        }
    }

    /// <summary>
    /// Same flow as SpawnDog, applied to the shop's cat prefab and price.
    /// </summary>
    void SpawnCat()
    {
        if(!DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_1_PimpMyCottage))
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_PetsDLCLocked"));
            return;
        }

        if(DynamicsHolder.Instance.HasObjectNamed(Shop.CatForSale.name))
        {
            SpeakAblity.Speak(LocalizedTexts.Get("NPC_OneCatOnly"));
            return;
        }

        if(Player.Instance.GetMoney >= Shop.CatPrice)
        {
            GameObject go = GameObject.Instantiate(Shop.CatForSale, DynamicsHolder.Instance.transform);
            go.name = Shop.CatForSale.name;

            go.transform.position = Shop.PetSpawnPoint.position;
            go.transform.rotation = Shop.PetSpawnPoint.rotation;

            Player.Instance.ChangeMoneyViaGameMechanic(-Shop.CatPrice);
            go.GetComponent<AIAnimal2_0>().PlayRandomSoundNow(true);

            CameraController.LookAtAndHighlight(go, Color.green);
        }
        else
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Shop_CannotAfford_" + UnityEngine.Random.Range(1, 5)));
        }
    }

    void RaceNow()
    {
        // Only one race may run at a time; otherwise the NPC's race info window is shown.
        if(RaceManager.Instance.IsAnyRaceUnderwayNow())
        {
            SpeakAblity.Speak(LocalizedTexts.Get("Racing_Underway"));
            return;
        }

        Race race = RaceManager.Instance.GetRaceForNPC(GetMyActualName());
        GUIManager.Instance.GUINPCInteraction.ShowMain(false);
        GUIRacing.Instance.ShowRaceInfo(race);
    }

	/// <summary>
	/// Turns the full-body IK and interaction system on or off together.
	/// </summary>
	public void EnableFinalIK(bool s)
	{
		if (m_FBIK != null)
			m_FBIK.enabled = s;

		if (m_IS != null)
			m_IS.enabled = s;
	}

}
