/*
 * Serves as the player's central component. It keeps a singleton, caches its sibling components,
 * indexes activity presets by activity type, and tracks money, drunkenness, cigarettes and the
 * running activity. Each frame it releases buffered money gains as one notification, decays
 * drunkenness, makes remarks at the world border, and, when no activity runs, turns the camera's
 * aimed object into interaction options. Interactions chosen in the GUI arrive in OnInteraction,
 * which either adds and starts an Activity component or invokes the interaction's action. The
 * death event from PlayerHealth ends the activity and disables movement and IK; ResetPlayer turns
 * them back on. FixedUpdate catches falls below the map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using UnityEngine.Serialization;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Awake keeps the first instance and destroys the GameObject of any later one.
    /// </summary>
    public static Player Instance;

    [SerializeField] private int m_iStartMoney;
    [SerializeField] private BehaviourPuppet _puppetBehaviour;
    [SerializeField] private PuppetMaster _puppetMaster;
    [SerializeField] private AdditionalAudioSource _additionalAudioSource;
    [SerializeField] private AdditionalItemHolder _additionalItemHolder;

    [SerializeField] Sprite m_CoinIcon = null;
    [SerializeField] AudioClip[] m_MoneySounds = null;


    private ActivityPreset[] _activityPresets;
    /// <summary>
    /// Filled in Awake with one preset per activity type; later presets for the same type are
    /// skipped with a warning.
    /// </summary>
    private Dictionary<Type, ActivityPreset> _activityPresetsByActivityType;
    private Activity _currentActivity;
    private Animator _animator;
    
    private float _drunkLevel;

    /// <summary>
    /// Counts down only while at the border. It starts at zero, so the first remark comes
    /// immediately.
    /// </summary>
    float m_fBorderCommentTimer = 0.0f;

    public AdditionalAudioSource AdditionalAudioSource => _additionalAudioSource;
    public AdditionalItemHolder AdditionalItemHolder => _additionalItemHolder;

    public float DrunkLevel => _drunkLevel;
    public PuppetMaster PuppetMaster => _puppetMaster;
    public BehaviourPuppet PuppetBehaviour => _puppetBehaviour;
    public Activity CurrentActivity => _currentActivity;
    public SpeakAbility SpeakAbility { get; private set; }
    public Rigidbody Rigidbody { get; private set; }
    public Collider Collider { get; private set; }
    public Physiology Physiology { get; private set; }
    public MoralitySystem MoralitySystem { get; private set; }
    public Inventory Inventory { get; private set; }
    public Clothing Clothing { get; private set; }

    private int _money;
    public int GetMoney => _money;

    public InputBasedMovementController InputBasedMovementController { get; private set; }
    public InteractionSystem FinalIkInteractionSystem { get; set; }
    public Grounder FinalIkGrounder { get; set; }
    public Animator Animator { get; private set; }
    public PlayerHealth Health { get; set; }

    /// <summary>
    /// Interaction options stay listed for this many seconds after something interactive was last
    /// aimed at or an item was last held.
    /// </summary>
    private float _timeToForget = 0.1f;
    private float _lastTimeObjectSeen = float.NegativeInfinity;

    private CheatDetectionManager _cheatDetectionManager;

    private RidingBikeActivity _ridingBikeActivity;
    public RidingBikeActivity SetRidingBikeActivity { set => _ridingBikeActivity = value; }
    public RidingBikeActivity GetRidingBikeActivity => _ridingBikeActivity;

    private RidingFPPActivity _ridingFPPActivity;
    public RidingFPPActivity SetRidingFppActivity { set => _ridingFPPActivity = value; }
    public RidingFPPActivity GetRidingFPPActivity => _ridingFPPActivity;

    private bool _isPlayerOnBike;
    public bool SetIsPlayerOnBike { set => _isPlayerOnBike = value; }
    public bool GetIsPlayerOnBike => _isPlayerOnBike;

    private bool _isPlayerOnAnimal;
    public bool SetIsPlayerOnAnimal { set => _isPlayerOnAnimal = value; }
    public bool GetIsPlayerOnAnimal => _isPlayerOnAnimal;

    public Dictionary<Type, ActivityPreset> ActivityPresetsByActivityType
    {
        get => _activityPresetsByActivityType;
        set => _activityPresetsByActivityType = value;
    }

    public bool IsDrunk
    {
        get
        {
            // Any positive level counts as drunk, including small remainders of the per-second
            // decay.
            return _drunkLevel > float.Epsilon;
        }
        set
        {
            // Setting true makes the player fully drunk at 1, and false makes the player sober at
            // 0.
            _drunkLevel = value ? 1 : 0;
        }
    }

    private int _howManyCigaretteSmoked;
    public int GetHowManyCigaretteSmoked => _howManyCigaretteSmoked;
    public int SetHowManyCigaretteSmoked { set => _howManyCigaretteSmoked = value; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            // Returning here skips all component caching on the duplicate.
            return;
        }

        Health = GetComponent<PlayerHealth>();

        _animator = GetComponent<Animator>();

        // Loads every ActivityPreset asset under the Resources folder "ActivitiesPresets".
        _activityPresets = Resources.LoadAll<ActivityPreset>("ActivitiesPresets");
        ActivityPresetsByActivityType = new Dictionary<Type, ActivityPreset>();

        foreach (var preset in _activityPresets)
        {
            if (!ActivityPresetsByActivityType.ContainsKey(preset.ActivityType))
            {
                ActivityPresetsByActivityType.Add(preset.ActivityType, preset);
            }
            else
            {
                Debug.LogWarning("More than one Activity Preset per Activity detected. That is not supported : " + preset.name);
            }
        }

        SpeakAbility = GetComponent<SpeakAbility>();
        Rigidbody = GetComponent<Rigidbody>();
        Collider = GetComponent<Collider>();
        Physiology = GetComponent<Physiology>();
        MoralitySystem = GetComponent<MoralitySystem>();
        Inventory = GetComponent<Inventory>();
        Clothing = GetComponent<Clothing>();
        InputBasedMovementController = GetComponent<InputBasedMovementController>();
        FinalIkInteractionSystem = GetComponent<InteractionSystem>();
        FinalIkGrounder = GetComponent<Grounder>();

        Animator = GetComponent<Animator>();
        Animator.logWarnings = false;

        _money = m_iStartMoney;
    }

    private void Start()
    {
        // Cigarettes reset each time period, except while a save is loading, so a count set during
        // loading is kept.
        TimeController.Instance.OnNewTimePeriod += () =>
        {
            if (!SaveFileManager.IsLoading)
            {
                _howManyCigaretteSmoked = 0;
            }
        };

        GUIInteractions.Instance.OnInteractionSelected += OnInteraction;
        _cheatDetectionManager = SaveFileManager.Instance.GetComponent<CheatDetectionManager>();

        // Creates Settings when none exists; otherwise reapplies the existing settings.
        if (Settings.Instance == null)
        {
            new Settings();
        }
        else
        {
            Settings.Instance.ApplyAll();
        }
    }

    void OnEnable()
    {
        Health.OnDeathEvent += OnDeath;

        // Every enable also sobers the player.
        IsDrunk = false;
    }

    void OnDisable()
    {
        Health.OnDeathEvent -= OnDeath;
    }

    private void OnDestroy()
    {
        if(WorldItemsManager.ErrorCounter > 0 )
            Debug.Log("WIM Counter Error: " + WorldItemsManager.ErrorCounter);
    }

    private void Update()
    {
        // Gains within 0.2 s of each other are merged. For example, +5 and then +3 a tenth of a
        // second later show one +8 notification 0.2 s after the second gain.
        if (_moneyBuffer > 0)
        {
            _timeLeftRealeaseMoney -= Time.deltaTime;
            if (_timeLeftRealeaseMoney < 0)
            {
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_CoinIcon, _moneyBuffer, true);
                SpeakAbility.GetAudioSource().PlayOneShot(m_MoneySounds[UnityEngine.Random.Range(0, m_MoneySounds.Length)]);
                _moneyBuffer = 0;
            }
        }

        // Drops by 1 per 60 seconds, so a fully drunk player sobers in one minute. The clamp keeps
        // the level from going below zero.
        _drunkLevel -= Time.deltaTime / 60.0f;
        _drunkLevel = Mathf.Clamp01(_drunkLevel);

        if ( IsAtBorder() )
        {
            m_fBorderCommentTimer -= Time.deltaTime;
            if ( m_fBorderCommentTimer <= 0.0f )
            {
                // The integer overload excludes its upper bound, so keys run from WorldBorder_1 to
                // WorldBorder_4.
                SpeakAbility.Speak("WorldBorder_" + UnityEngine.Random.Range(1, 5));
                // The next remark comes 10 to 20 seconds later.
                m_fBorderCommentTimer = UnityEngine.Random.Range(10.0f, 20.0f);
            }
        }

        // No interaction scanning runs while an activity is active.
        if (_currentActivity)
        {
            GUIInteractions.Instance.SetDebug("Activity != null");
            return;
        }

        CheckForInteractions();
    }

    private void FixedUpdate()
    {
        ProtectUnderMapFall();
    }

    public void AddDrunkLevel(float fAdd)
    {
        _drunkLevel += fAdd;
        // The threshold is tested before clamping, so each drink that lands at 0.9 or above raises
        // the quest event again. For example, 0.8 + 0.2 = 1.0 fires the event and stays 1.
        if (_drunkLevel >= 0.9f)
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerGotDrunk);
        }
        _drunkLevel = Mathf.Clamp01(_drunkLevel);
    }

    public void SetDrunkLevel(float fLvl)
    {
        // Unlike AddDrunkLevel, this neither clamps nor raises the quest event.
        _drunkLevel = fLvl;
    }

    public void Teleport(Vector3 position, Quaternion rotation)
    {
        // Moves the root rigidbody and the puppet ragdoll together, then makes the camera jump to
        // its target without blending.
        Rigidbody.position = position;
        Rigidbody.rotation = rotation;

        Debug.Log("PLAYER TELEPORT TO: " + position);

        PuppetMaster.Teleport(position, rotation, false);
        CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
    }

    public void ResetPlayer(Vector3 position, Quaternion rotation)
    {
        if (_currentActivity)
        {
            // The activity ends before teleporting, so its cleanup runs at the old position.
            _currentActivity.EndActivity();
        }

        Teleport(position, rotation);
        

        Rigidbody.velocity = Vector3.zero;
        Rigidbody.angularVelocity = Vector3.zero;

        // Clears motion on every ragdoll body as well, so the puppet keeps no fall speed.
        foreach (var r in PuppetMaster.transform.GetComponentsInChildren<Rigidbody>())
        {
            r.velocity = Vector3.zero;
            r.angularVelocity = Vector3.zero;
        }
        _animator.SetTrigger("Reset");

        // Undoes what OnDeath disables and refills physiology and health.
        Physiology.enabled = true;
        Physiology.SetMax();

        InputBasedMovementController.enabled = true;
        FinalIkInteractionSystem.enabled = true;
        FinalIkGrounder.enabled = true;
        IsDrunk = false;
        Health.ResetHp();
    }

    public void ResetPlayer()
    {
        ResetPlayer(this.transform.position, this.transform.rotation);
    }

    /// <summary>
    /// Whether the current activity is of the given type; with no current activity it is
    /// NullActivity.
    /// </summary>
    public bool CompareCurrentActivity(Type activityType)
    {
        // With no activity the type is NullActivity, so
        // CompareCurrentActivity(typeof(NullActivity)) is true when the player is idle.
        Type currentType = _currentActivity != null ? _currentActivity.GetType() : typeof(NullActivity);
        return currentType == activityType;
    }

    public Activity ForceSetActivity(Type activityType, GameObject interactionTarget)
    {
        // The component type is looked up again from its simple name, so Type.GetType must be able
        // to find it without a namespace or assembly qualifier.
        _currentActivity =
            (Activity)this.gameObject.AddComponent(System.Type.GetType(activityType.Name)); ;

        Interaction interaction = new Interaction("", activityType, interactionTarget);
        _currentActivity.ForceActivity(interaction);

        return _currentActivity;
    }

    private void ProtectUnderMapFall()
    {
        // Only runs once the player is more than 100 units below the origin plane.
        if (transform.position.y < -100)
        {
            // Casts straight down from height 1000 at the same x and z, against all layers, to
            // find ground to put the player back on.
            if (Physics.Raycast(
                new Vector3(transform.position.x, 1000, transform.position.z),
                Vector3.down, out var hit, Mathf.Infinity, -1))
            {
                Rigidbody.velocity = Vector3.zero;
                Rigidbody.angularVelocity = Vector3.zero;

                foreach (var r in PuppetMaster.transform.GetComponentsInChildren<Rigidbody>())
                {
                    r.velocity = Vector3.zero;
                    r.angularVelocity = Vector3.zero;
                }

                ResetPlayer(hit.point, Quaternion.identity);
            }
            else
            {
                // With no ground below, infinite damage kills the player.
                Health.DealDamage(global::Health.DamageMode.Default, Mathf.Infinity);
            }
        }
    }

    private void CheckForInteractions()
    {
        if (Health.IsDead())
        {
            GUIInteractions.Instance.SetDebug("> Player Dead");
            return;
        }

        GameObject detectedGameObject = CameraController.Instance.AimedAt;
        // A held object counts only while its GameObject is active.
        bool isHoldingObject = _additionalItemHolder.ObjectBeingHeld && _additionalItemHolder.ObjectBeingHeld.activeSelf;

        // An aimed object counts only if it has a component implementing IInteractive.
        if (detectedGameObject && detectedGameObject.GetComponent<IInteractive>() != null)
        {
            GUIInteractions.Instance.SetInteractions(detectedGameObject);
            // Aiming or holding refreshes the timestamp that delays clearing.
            ResetLastTimeObjectSeen();
        }

        else if (isHoldingObject)
        {
            ResetLastTimeObjectSeen();
            GUIInteractions.Instance.SetDebug("Player Additional Hldr.");

        }
        else if (Time.time - _lastTimeObjectSeen > _timeToForget)
        {
            // The string passed to ClearInteractions differs at each of the three call sites in
            // this class.
            GUIInteractions.Instance.ClearInteractions("Player 1");
        }
    }

    public void ResetLastTimeObjectSeen() {
        _lastTimeObjectSeen = Time.time;
    }

    public void OnInteraction(Interaction selectedInteraction)
    {
        if (Health.IsDead())
        {
            return;
        }
        if (GUIManager.Instance.PauseMenu.IsOpened)
        {
            return;
        }

        // Options are cleared before the selection is acted on.
        GUIInteractions.Instance.ClearInteractions("Player 2");

        if (selectedInteraction != null)
        {
            if (_currentActivity == null)
            {
                if (selectedInteraction.ActivityType != null)
                {
                    // Same lookup by simple type name as in ForceSetActivity.
                    _currentActivity =
                        (Activity)this.gameObject.AddComponent(
                            System.Type.GetType(selectedInteraction.ActivityType.Name)); ;
                    _currentActivity.StartActivity(selectedInteraction);
                }
                else
                {
                    // An interaction with neither an activity type nor an action does nothing.
                    selectedInteraction.Action?.Invoke();
                }
            }
            else
            {
                // Both branches invoke the action, so a running activity is never replaced by a
                // new one here.
                if (_currentActivity.GetType() == selectedInteraction.ActivityType)
                {
                    selectedInteraction.Action?.Invoke();
                }
                else
                {
                    selectedInteraction.Action?.Invoke();
                }
            }
        }
    }

    private void OnDeath()
    {
        if (_currentActivity)
        {
            _currentActivity.EndActivity();
        }
        GUIInteractions.Instance.ClearInteractions("Player 3");
        GUIManager.Instance.CloseAllWindows();
        // These components are turned back on by ResetPlayer.
        Physiology.enabled = false;
        InputBasedMovementController.enabled = false;
        FinalIkInteractionSystem.enabled = false;
        FinalIkGrounder.enabled = false;
        Inventory.HolsterEquippedItem();
    }

    public void ChangeMoneyViaGameMechanic( int change)
    {
        
        // A change of zero goes through the loss branch with an amount of 0.
        if (change > 0)
            OnMoneyGained(change);
        else
        {
            int amount = Mathf.Abs(change);
            OnMoneyLost(amount);
        }
        _money += change;
        // Notifications and cheat reporting use the raw change. For example, with 30 money a
        // change of -50 reports a loss of 50, and the stored value becomes 0.
        _money = Mathf.Clamp(_money, 0, 999999999);

        if ( _money >= 100000)
        {
            // The unlock call is made on every change that leaves 100000 or more.
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.MidasIveNeverHeardOfHim);
        }

        _cheatDetectionManager.ChangeMoney(change);
    }

    public void SetMoneyViaSaveFile(int amount)
    {
        // Save loading sets money silently, with no notification, sound or cheat report.
        _money = amount;
        _money = Mathf.Clamp(_money, 0, 999999999);

        if (_money >= 100000)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.MidasIveNeverHeardOfHim);
        }
    }

    public void ForceAmountMoney(int amount)
    {
        _money = amount;
        _money = Mathf.Clamp(_money, 0, 999999999);
        if (_money >= 100000)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.MidasIveNeverHeardOfHim);
        }
        // The cheat manager receives the amount before clamping.
        _cheatDetectionManager.SetMoney(amount);
    }

    private int _moneyBuffer = 0;
    private const float _timerReleaseMoney = .2f;
    private float _timeLeftRealeaseMoney = 0f;

    void OnMoneyGained(int iGain)
    {
        _moneyBuffer += iGain;
        // Each new gain restarts the 0.2 s wait.
        _timeLeftRealeaseMoney = _timerReleaseMoney;

        QuestManager.Instance.OnPlayerMoneyChanged( iGain );
        SendInfoAnalytics.Instance.AddToIncome(iGain);
    }

    void OnMoneyLost(int iLost)
    {
        // Losses are shown and sounded at once instead of being buffered.
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_CoinIcon, iLost, false);
        SpeakAbility.GetAudioSource().PlayOneShot(m_MoneySounds[UnityEngine.Random.Range(0, m_MoneySounds.Length)]);

        QuestManager.Instance.OnPlayerMoneyChanged( -iLost );
    }

    WorldBorderField m_WBF = null;

    public void SetWorldBorderActive( WorldBorderField wbf )
    {
        m_WBF = wbf;
    }

    public bool IsAtBorder()
    {
        // Being at the border means a border field is set; passing null to SetWorldBorderActive
        // clears it.
        return m_WBF != null;
    }

    public bool IsDead()
    {
        return Health.IsDead();
    }

    public Vector3 GetBorderDir()
    {
        // Only meaningful while IsAtBorder is true.
        return m_WBF.transform.forward;
    }
}
