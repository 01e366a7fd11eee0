/*
 * Runs a held fishing rod as a per-frame state machine: holding, fishing with a cast hook and
 * rope, landing a catch with a net animation, and lying on the ground after a drop. Tick switches
 * on the rod state each frame. A cast moves to fishing, and the coroutine started by
 * ActivateCatchFishCouroutine waits a distance-based delay before spawning a fish or a bag on the
 * hook. While fishing, the player's pulling wears down the rope and letting go heals it. Once the
 * catch is close, the getFish branch steps through a nested animation state and adds the catch to
 * the inventory. CompleteRestart and PartRestart put the hook, rope, net, spawned fish, coroutine
 * and GUI prompts back to the holding state.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Item subclass whose per-frame work happens in Tick, with equip, store, drop and destroy hooks
/// resetting the shared state it keeps in the fields below.
/// </summary>
public class FishingRod : Item
{
    #region Serialized fields

    /// <summary>
    /// Blend animator whose Forward and Sides floats RodBend eases each frame to show how hard the
    /// fish pulls and to which side.
    /// </summary>
    [SerializeField] private Animator                  _animatorBlendFishingRod;
    [SerializeField] private Rope                      _rope;
    [SerializeField] private Hook                      _hook;
    /// <summary>
    /// Instantiated by CreateWaterTrail at the water surface under the hook and parented to the
    /// spawned fish.
    /// </summary>
    [SerializeField] private GameObject                _waterTrailPrefab;
    [SerializeField] private GameObject                m_FishSplashPrefab;

    /// <summary>
    /// Clips are played one-shot through the player's speak audio source, most with a random volume
    /// between 0.8 and 1.
    /// </summary>
    [Header("Audio")]
    [SerializeField] private AudioClip[] m_acCastWhooshes;
    [SerializeField] private AudioClip   m_acLineBreakWarning;
    [SerializeField] private AudioClip   m_acLineBroken;
    [SerializeField] private AudioClip   m_acFishSplash;
    [SerializeField] private AudioClip   m_acFishOnHook;
    [SerializeField] private AudioClip   _hookFallInWater;
    
    #endregion

    #region Private fields

    // Animator
    private  int                       _forwardFloatAnimator = Animator.StringToHash("Forward");
    /// <summary>
    /// Parameter ids are hashed once per instance, so RodBend's GetFloat and SetFloat calls avoid
    /// string lookups.
    /// </summary>
    private  int                       _sidesFloatAnimator   = Animator.StringToHash("Sides");
    
    // Water trail
    private  GameObject                _waterTrailHandler;
    /// <summary>
    /// Particle system of the current trail; its emission rate follows the fish speed in the
    /// fishing branch of Tick.
    /// </summary>
    private  ParticleSystem            _particleSystemWaterTrail;
    
    // Other
    private  Player                    _player;
    private  InputBasedMovementController _inputBasedMovementController;
    
    /// <summary>
    /// Handle of the running CatchFish coroutine. It is stopped on restart and destroy so a pending
    /// bite cannot spawn a fish after the rod was reset.
    /// </summary>
    private  Coroutine                 _handlerCo;
    private  FishingRod.StateFishingRod _stateFishingRod;
    private  FishingRod.AnimationState _animationState;
    
    /// <summary>
    /// Current local x of the rod. It rests at .325 and eases toward .1 while fishing, and
    /// LerpToMiddle writes it into the local position.
    /// </summary>
    private  float                     _positionX            = .325f;
    /// <summary>
    /// Which left-mouse prompt TutorialGUI shows; nothing leaves the prompt untouched.
    /// </summary>
    private  Tutorial                  _state                = Tutorial.nothing;
    
    /// <summary>
    /// Landing net, kept inactive under the rod and moved under the player only during the getFish
    /// animation.
    /// </summary>
    [SerializeField] private Transform                 _pickUpNet;
    [SerializeField] private Transform                 _bend;
    [SerializeField] private Transform                 _reel;
    
    #endregion

    #region Serialized and public fields
    // Delay
    private       float _timeLeftGetFish;
    /// <summary>
    /// Countdowns decremented every Tick without a lower bound; a negative value means the action
    /// is allowed again.
    /// </summary>
    private       float _timeLeftTalkNoWater;
    /// <summary>
    /// Cooldown in seconds that PartRestart arms, during which Use ignores input, so a new cast
    /// cannot follow a reset at once.
    /// </summary>
    private       float _timerCastHook = 1.3f;
    private       float _timeLeftCastHook;

    // Damage
    private const float _power                      = 1000; 
    /// <summary>
    /// Rope damage applied each frame the player pulls a fish whose target velocity exceeds
    /// Strength; it is not scaled by frame time.
    /// </summary>
    private const float _damageDealByPullingFish    = 9f;
    private const float _healAmountRope             = 50f;
    /// <summary>
    /// Horizontal distance between rod and fish beyond which every extra unit becomes rope damage
    /// in that frame.
    /// </summary>
    private const float _maxDistance                = 20f;
    /// <summary>
    /// Horizontal distance from the player at which the fishing branch switches to landing the
    /// fish.
    /// </summary>
    private const float _distanceRequiredGetFish    = 6f;
    /// <summary>
    /// Rate of the fishGoUp progress; at 1.3 per second the lift takes about 0.77 s.
    /// </summary>
    private const float _speedFishUp                = 1.3f;
    private       float _sideTargetPull;
    
    // Reel
    private float _distanceReel; 
    private float _distanceBetweenHookAndFishingRod;

    /// <summary>
    /// Progress from 0 to 1 of the fish lift in fishGoUp, reset to 0 in the start step.
    /// </summary>
    private float _lerpValue;
    /// <summary>
    /// Fish speed as a fraction of its maximum, set by RodBend and used to pick the rope curve when
    /// not pulling.
    /// </summary>
    private float _fractionOfFishVelocity;

    /// <summary>
    /// True while the use input is held during fishing, false otherwise.
    /// </summary>
    public bool Pull;

    /// <summary>
    /// Becomes true once the rod reaches its fishing x, switching LerpToMiddle from easing to
    /// Shake; any non-fishing call clears it.
    /// </summary>
    private bool _isOnPositionInLerp;
    
    private float _currentShaking;

    // Offset
    private       float _timeLeftOffset;
    /// <summary>
    /// Seconds the net waits at its raised position before the fish is lowered.
    /// </summary>
    private       float _timerOffset              = 1f;
    /// <summary>
    /// Number of distance rows of downward rays CheckPossibilityCastCatch casts in front of the
    /// player.
    /// </summary>
    private const int   _numberOfRaycastCheckGround = 15;


    /// <summary>
    /// Evaluated on the 0 to 1 lift progress and scaled by 2 on y to add a vertical arc to the fish
    /// path.
    /// </summary>
    [SerializeField] private AnimationCurve _fishCurve;
    private float _velocityFish;
    #endregion
    

    #region Properties
    /// <summary>
    /// Tells the Item base which holding behaviour to pair with this item.
    /// </summary>
    public override Type ItemHoldingBehaviourType => typeof(FishingRodHoldingBehaviour);
    public GameObject CurrentFishObject { get; set; }
    /// <summary>
    /// Fish component of the spawned catch, cached in CatchFish and read for its current velocity
    /// in Tick.
    /// </summary>
    private Fish _currentFish { get; set; }
    /// <summary>
    /// Cancel interaction built in Awake; the fishing branch forces it onto the GUI each frame, and
    /// it calls CompleteRestart.
    /// </summary>
    private Interaction _cancel { get; set; }
    /// <summary>
    /// Source of fish, bag items and remaining fish count. It must be set before a bite resolves,
    /// because CatchFish and the end step use it without a null check.
    /// </summary>
    public WaterFishing WaterFishing { get; set; }
    
    /// <summary>
    /// Fixed pull strength; a fish whose target velocity is above 1 makes pulling damage the rope.
    /// </summary>
    public float Strength => 1;
    /// <summary>
    /// Set by BasicInit so Start does not repeat the initialisation if OnEquipped already ran it.
    /// </summary>
    private bool _wasAlreadInit { get; set; }
    
    // Comments
    private string[] _commentSmall;
    /// <summary>
    /// Speech keys for each fish size, filled by SetCommentsAmount and indexed by a random 0 to 2
    /// in the end step.
    /// </summary>
    private string[] _commentMedium;
    private string[] _commentBig;

    // Fish ani
    private Vector3 _fishLocalPositionStart;
    
    // Offset curve
    private Vector3 _localPositionOfHook;


    /// <summary>
    /// The rope warning repeats at most once per 3 seconds while the rope HP stays below 15.
    /// </summary>
    private float _timeLeftSayRedRope;
    private float _timerSayRedRope = 3f;
    #endregion

    /// <summary>
    /// Builds three speech keys per fish size before anything else runs, and wires the cancel
    /// interaction to CompleteRestart.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        SetCommentsAmount(3);
        _cancel = new Interaction("Fishing_Cancel", gameObject, CompleteRestart);
    }

    /// <summary>
    /// Caches the player and its movement controller; BasicInit runs only if equipping has not
    /// already done it.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _player = Player.Instance;
        _inputBasedMovementController = _player.GetComponent<InputBasedMovementController>();

        if (!_wasAlreadInit)
        {
            BasicInit();
        }
    }

    /// <summary>
    /// Each frame, advances the timers and then runs the branch of the current rod state; on ground
    /// there is no branch.
    /// </summary>
    public override void Tick()
    {
        base.Tick();
        
        // Decrementing before the switch means a cast or speech cooldown keeps counting down
        // whatever the state.
        _timeLeftTalkNoWater -= Time.deltaTime;
        _timeLeftCastHook -= Time.deltaTime;
        switch (_stateFishingRod)
        {
            // Idle holding shows the cast prompt and relaxes bend, side pull and, once a cast has
            // disabled the animator, the rod position.
            case StateFishingRod.holding:
                TutorialGUI();
                _state = Tutorial.throwHook;
                RodBend(false);
                if (!Animator.enabled)   LerpToMiddle(false);
                RotationReel();
                break;
            case StateFishingRod.fishing:
                // Forced every frame so the cancel option stays visible for the whole fishing
                // phase.
                GUIInteractions.Instance.ForceSetInteraction(_cancel);
                TutorialGUI();
                _state = Tutorial.pullFish;
                LerpToMiddle(true);
                RotationReel();
                RodFaceToHook();
                RodBend(false);
                // Until CatchFish spawns a fish, only the rod position, reel and facing follow the
                // hook.
                if (CurrentFishObject)
                {
                    // Particle water trail
                    var emission = _particleSystemWaterTrail.emission;

                    // The trail rate is the fish velocity times 60, clamped to 0 to 6, then times
                    // 4. For example, a velocity of 0.05 gives 3, which gives 12 particles per
                    // second, and the maximum is 24.
                    var targetVelocity = _currentFish.CurrentVelocity * 60;
                    _velocityFish = Mathf.MoveTowards(_velocityFish, targetVelocity, 1f * Time.deltaTime);
                    _velocityFish = Mathf.Clamp(targetVelocity, 0, 6);
                    emission.rateOverTime = _velocityFish * 4;

                    // Check
                    CheckConditiotnRope();
                    if (_stateFishingRod != StateFishingRod.fishing) break;

                    RodBend(true);
                    // Holding the use input pulls. Releasing heals the rope by 50 per frame and
                    // picks the rope curve from the fish speed fraction: below 0.3 it curves down,
                    // otherwise up.
                    if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
                    {
                        PullFish();
                    }
                    else
                    {
                        Pull = false;
                        _rope.Heal(_healAmountRope);
                        if (_fractionOfFishVelocity < .3f)
                        {
                            _rope.DownCurve();
                        }
                        else
                        {
                            _rope.UpCurve();
                        }
                    }
                 
                    // check distance between player and fish
                    var playerFlattenPos = CurrentFishObject.transform.position;
                    playerFlattenPos[1] = _player.transform.position.y;
                    if (Vector3.Distance(playerFlattenPos, _player.transform.position) <
                        _distanceRequiredGetFish)
                    {
                        _stateFishingRod = StateFishingRod.getFish;
                        if (_waterTrailHandler != null)
                        {
                            Destroy(_waterTrailHandler);
                        }
                    }
                }
                break;
            case StateFishingRod.getFish:
                TutorialGUI();
                RodBend(false);
                LerpToMiddle(false);
                // The landing animation advances start, fishGoUp, fishGoDown, netGoBack and end,
                // staying in each step until its target is reached.
                switch (_animationState)
                {
                    case AnimationState.start:
                    {
                        // Runs for a single frame: splash effect and sound, then the fish is
                        // frozen and reparented for the scripted lift.
                        var splash = Instantiate(m_FishSplashPrefab);
                        splash.transform.position = CurrentFishObject.transform.position;
                        _player.SpeakAbility.GetAudioSource().PlayOneShot(m_acFishSplash, UnityEngine.Random.Range(0.8f, 1f));
                        var fish = CurrentFishObject.GetComponent<Fish>();
                        // Disabling the Fish component, and the Animator for real fish, stops them
                        // from moving the transform while this code animates it.
                        fish.enabled = false;
                        if (fish.GetSizeOfFish != Fish.SizeOfFishType.Bag)
                        {
                            CurrentFishObject.GetComponent<Animator>().enabled = false;
                        }
                        _rope.TurnOnRope(false);
                        transform.rotation = Quaternion.Euler(0, 0, 0);
                        // Parenting to the player puts all following lerps in player-local space.
                        // The start local position is recorded as the lift origin.
                        CurrentFishObject.transform.SetParent(_player.transform);
                        _fishLocalPositionStart = CurrentFishObject.transform.localPosition;
                        if (fish.GetSizeOfFish != Fish.SizeOfFishType.Bag)
                        {
                            CurrentFishObject.transform.forward = Vector3.up;
                            _hook.transform.localPosition = Vector3.zero;
                        }

                        _hook.transform.up = Vector3.up;
                        _pickUpNet.gameObject.SetActive(true);
                        _pickUpNet.SetParent(_player.transform);
                        // The net appears at the player's right side, turned 180 degrees, before
                        // it rises.
                        _pickUpNet.localPosition = new Vector3(.98f, 0, .1f);
                        _pickUpNet.localRotation = Quaternion.Euler(0, 180, 0);
                        _lerpValue = 0;
                        _timeLeftOffset = _timerOffset;
                        _animationState = AnimationState.fishGoUp;
                    }
                        break;
                    case AnimationState.fishGoUp:
                    {
                        // Calc fish local position.
                        Vector3 fishPosition = new Vector3(0f, 2, 1.2f);
                        // The lift moves the fish to (0, 2, 1.2) and the net to (.9, .6, .23),
                        // both in player-local space.
                        Vector3 netPosition = new Vector3(.9f, .6f, .23f);
                        _lerpValue += Time.deltaTime * _speedFishUp;
                        _lerpValue = Mathf.Clamp(_lerpValue, 0, 1);


                        // The curve adds a vertical bump on top of the straight lerp; at progress
                        // 0.5, a curve value of 0.5 adds 1 unit of height.
                        var offset = _fishCurve.Evaluate(_lerpValue) * new Vector3(0, 2f, 0);

                        // Set fish position
                        CurrentFishObject.transform.localPosition = Vector3.Lerp(_fishLocalPositionStart, fishPosition, _lerpValue) + offset;

                        // Net up
                        _pickUpNet.localPosition =
                            Vector3.Lerp(_pickUpNet.localPosition, netPosition, Time.deltaTime * 2f);
                        // The net turns toward a yaw of 127 degrees at 40 degrees per second while
                        // it eases up.
                        _pickUpNet.localRotation = Quaternion.RotateTowards(_pickUpNet.localRotation,
                            Quaternion.Euler(0, 127, 0), Time.deltaTime * 40f);

                        // If pick net on position, wait.
                        if ((_pickUpNet.transform.localPosition - netPosition).magnitude < 0.05f)
                        {
                            // The delay counts down only once the net is within 0.05 of its
                            // target, so the fish waits a full _timerOffset above the net.
                            _timeLeftOffset -= Time.deltaTime;
                            if (_timeLeftOffset < 0)
                            {
                                _animationState = AnimationState.fishGoDown;
                            }
                        }
                    }
                        break;
                    case AnimationState.fishGoDown:
                    {
                        // The fish eases down to (0, 1, 1) in player space, and the hook is reset
                        // once it arrives within 0.05.
                        var fishPlace = new Vector3(0, 1f, 1f);
                        CurrentFishObject.transform.localPosition = Vector3.Lerp(
                            CurrentFishObject.transform.localPosition, fishPlace, Time.deltaTime * 2f);

                        if ((CurrentFishObject.transform.localPosition - fishPlace).magnitude < 0.05f)
                        {
                            _animationState = AnimationState.netGoBack;
                            _hook.Reset();
                        }
                    }
                        break;
                    case AnimationState.netGoBack:
                    {
                        var netPlace = new Vector3(1.2f, .4f, -1.5f);
                        // Parenting the fish to the net makes it ride along while the net swings
                        // back behind the player.
                        CurrentFishObject.transform.SetParent(_pickUpNet);
                        _pickUpNet.localPosition =
                            Vector3.Lerp(_pickUpNet.localPosition, netPlace, Time.deltaTime * 3f);
                        _pickUpNet.localRotation = Quaternion.RotateTowards(_pickUpNet.localRotation,
                            Quaternion.Euler(0, 180, 0), Time.deltaTime * 40f);
                        if ((_pickUpNet.transform.localPosition - netPlace).magnitude < 0.05f)
                        {
                            _animationState = AnimationState.end;
                        }
                    }
                        break;
                    case AnimationState.end:
                    {
                        // The reward step runs once, then CompleteRestart destroys the caught
                        // object and returns to holding.
                        var   fish               = CurrentFishObject.GetComponent<Fish>();
                        var   inventory          = Player.Instance.Inventory;
                        var   speakAbility       = _player.GetComponent<SpeakAbility>();
                        if (fish.GetSizeOfFish != Fish.SizeOfFishType.Bag)
                        {
                            var itemData         = fish.ItemData;
                            var dataItemToInsert = fish.ItemData;
                            var itemName         = itemData.Name;
                            // Integer Random.Range excludes its upper bound, so 0 to 2 matches the
                            // three keys from SetCommentsAmount(3).
                            int random           = UnityEngine.Random.Range(0, 3);
                            // Only real fish are reported to WaterFishing as caught; a bag adds
                            // its items instead.
                            WaterFishing.CatchFish();
                            switch (fish.GetSizeOfFish)
                            {
                                case Fish.SizeOfFishType.Small:
                                    speakAbility.Speak(_commentSmall[random]);
                                    break;
                                case Fish.SizeOfFishType.Medium:
                                    speakAbility.Speak(_commentMedium[random]);
                                    break;
                                case Fish.SizeOfFishType.Big:
                                    speakAbility.Speak(_commentBig[random]);
                                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.ItWasThisBig);
                                    break;
                            }
                        
                            if (_player.GetComponent<SailBoatActivity>())
                            {
                                AchievementsManager.Instance.UnlockAchievement(AchievementNames.TheYoungManAndRiver);
                            }

                            inventory.AddItemToInventory(dataItemToInsert);
                            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(dataItemToInsert.Icon, 1, true);
                            QuestManager.Instance.OnPlayerCaughtFish(dataItemToInsert);
                        }
                        else
                        {
                            var items = WaterFishing.ReturnRandomItemsForBag();
                            foreach (var item in items)
                            {
                                // Bag amounts are stored as floats and truncated to int for the
                                // inventory and the counter, so an amount of 2.7 adds 2.
                                inventory.AddItemsToInventory(item._itemData, (int)item._fAmount);
                                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(item._itemData.Icon,
                                    (int)item._fAmount, true);
                            }

                            speakAbility.Speak("Fishing_Random_Bag");
                        }
                        inventory.PlayRandomSound();
                        CompleteRestart();
                    }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Tears down everything the rod spawned or changed, so nothing outlives the rod: hook,
    /// coroutine, fish, trail, the movement lock and GUI prompts.
    /// </summary>
    public override void OnDestroy()
    {
        // While the application is quitting, none of the cleanup below runs.
        if (QuitManager.GetIsApplicationQuitting)
        {
            return;
        }

        if (_hook != null)
        {
            Destroy(_hook);
        }

        if (_handlerCo != null) StopCoroutine(_handlerCo);

        if (CurrentFishObject)
        {
            // The fish is unparented before Destroy, which Unity defers to the end of the frame,
            // so it leaves the hierarchy at once.
            CurrentFishObject.transform.parent = null;
            Destroy(CurrentFishObject);
        }

        _inputBasedMovementController?.ChangeToOnlyRotation(false);

        if (_waterTrailHandler != null) Destroy(_waterTrailHandler);

        GUIInteractions.Instance.ShowLMBAction(false);
        GUIInteractions.Instance.SetDefaultActionStayVisible(false);
    }

    /// <summary>
    /// A cast is ignored until the post-restart cooldown has run out.
    /// </summary>
    public override void Use()
    {
        if (_timeLeftCastHook > 0) return;
        base.Use();
    }

    /// <summary>
    /// Full reset: state, hook, rope, net and fish through PartRestart, then the animator through
    /// RestartAnimator.
    /// </summary>
    public void CompleteRestart()
    {
        PartRestart();
        RestartAnimator();
    }

    
    /// <summary>
    /// Returns to holding: the net goes back under the rod, hook and rope are reset, any pending
    /// bite is stopped and the spawned fish is destroyed. It also arms the cast cooldown, unlocks
    /// movement and hides the prompts.
    /// </summary>
    private void PartRestart()
    {
        _animationState = AnimationState.start;
        _pickUpNet.SetParent(transform);
        _pickUpNet.gameObject.SetActive(false);
        _hook.Reset();
        _rope.Restart();
        _rope.TurnOnRope(false);
        _stateFishingRod = StateFishingRod.holding;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        // Stopping the coroutine keeps a bite still waiting from spawning a fish into the fresh
        // state.
        if (_handlerCo != null) StopCoroutine(_handlerCo);
        if (CurrentFishObject)
        {
            CurrentFishObject.transform.parent = null;
            Destroy(CurrentFishObject);
        }
        // With the 1.3 s cooldown, Use refuses a new cast right after a reset.
        _timeLeftCastHook = _timerCastHook;
        _inputBasedMovementController?.ChangeToOnlyRotation(false);
        _state = Tutorial.nothing;
        if (_waterTrailHandler != null)
        {
            Destroy(_waterTrailHandler);
        }
        GUIInteractions.Instance.ShowLMBAction(false);
        GUIInteractions.Instance.SetDefaultActionStayVisible(false);
    }

    /// <summary>
    /// Storing the rod aborts any cast or landing in progress.
    /// </summary>
    public override void OnStored(Transform storageTransform)
    {
        base.OnStored(storageTransform);
        CompleteRestart();
    }

    /// <summary>
    /// PartRestart runs first so nothing is in flight. After the base drop setup, hook and rope are
    /// hidden and the state becomes onGround, which Tick ignores.
    /// </summary>
    protected override void InitializeDropped()
    {
        PartRestart();
        base.InitializeDropped();
        _hook.gameObject.SetActive(false);
        _rope.gameObject.SetActive(false);
        _hook.Reset();
        _stateFishingRod = StateFishingRod.onGround;
        _state           = Tutorial.nothing;
        GUIInteractions.Instance.ShowLMBAction(false);
        GUIInteractions.Instance.SetDefaultActionStayVisible(false);
    }

    /// <summary>
    /// BasicInit hides the hook, then it is shown again, made kinematic so physics leaves it at the
    /// rod tip, and put back at its stored local position.
    /// </summary>
    public override void OnEquipped()
    {
        base.OnEquipped();
        BasicInit();
        _hook.gameObject.SetActive(true);
        _rope.gameObject.SetActive(true);
        // The hook stays kinematic until Hook.Throw launches it.
        _hook.GetComponent<Rigidbody>().isKinematic = true;
        _hook.transform.localPosition = _localPositionOfHook;
        transform.localRotation       = Quaternion.Euler(Vector3.zero);
        _stateFishingRod              = StateFishingRod.holding;
        GUIKnowledgeBase.Instance.TryToShowTopic("Fishing");
    }

    #region Non-tick

    /// <summary>
    /// Starts the bite wait and plays the splash sound of the hook landing; the handle is stored so
    /// restarts can stop it.
    /// </summary>
    public void ActivateCatchFishCouroutine()
    {
        _handlerCo = StartCoroutine(CatchFish());
        _player.SpeakAbility.GetAudioSource().PlayOneShot(_hookFallInWater, UnityEngine.Random.Range(0.8f, 1f));
    }

    /// <summary>
    /// Casts only when every ray in front of the player finds water. It launches the hook with
    /// _power, disables the animator and locks movement to rotation only.
    /// </summary>
    private void ThrowHook()
    {
        if (CheckPossibilityCastCatch())
        {
            _stateFishingRod = StateFishingRod.fishing;
            _rope.TurnOnRope(true);
            _hook.Throw(_power);
            Animator.enabled = false;
            _stateFishingRod = StateFishingRod.fishing;
            _state = Tutorial.pullFish;
            if (CurrentFishObject)
            {
                // A fish left over from an earlier cast is destroyed so only one catch exists at a
                // time.
                Destroy(CurrentFishObject);
            }
            _inputBasedMovementController.ChangeToOnlyRotation(true);
            
            _player.SpeakAbility.GetAudioSource().PlayOneShot(m_acCastWhooshes[UnityEngine.Random.Range(0, m_acCastWhooshes.Length)]);
        }
    }

    #endregion

    #region Main logic

    /// <summary>
    /// With true, the rod eases to x .1 and then shakes; with false, it eases back to .325 and
    /// rotates to identity at 200 degrees per second.
    /// </summary>
    private void LerpToMiddle(bool b)
    {
        var position = transform.localPosition;
        // The position uses the _positionX value from before this frame's lerp, so the new value
        // shows on the next call.
        position[0] = _positionX;
        if (b)
        {
            float placeX = .1f;
            if (_isOnPositionInLerp)
            {
                Shake(position);
            }
            else
            {
                // Once within 0.002 of the target, the flag switches later calls from easing to
                // Shake.
                if (Mathf.Abs(_positionX - placeX) < 0.002f)
                {
                    _isOnPositionInLerp = true;
                }

                _positionX = Mathf.Lerp(_positionX, placeX, Time.deltaTime * 2f);
            }
        }
        else
        {
            float placeX = .325f;
            _isOnPositionInLerp = false;
            _positionX = Mathf.Lerp(_positionX, placeX, Time.deltaTime * 3f);
            transform.localRotation =
                Quaternion.RotateTowards(transform.localRotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * 200f);
        }
        
        transform.localPosition = position;
    }

    /// <summary>
    /// Shifts the given center along x by a sine of time with amplitude 1. With dot at -0.3, the
    /// frequency is (1 - 0.3) * 5 = 3.5 radians per second.
    /// </summary>
    private void Shake(Vector3 center)
    {
        if (CurrentFishObject)
        {
            var dot = CurrentFishObject.GetComponent<Fish>().DotPullDirection;
            dot = -.3f; //close to - You should pull fish closer to you
            var speed = (1 + dot) * 5;
            _currentShaking = speed;
            var magnitude = 1f;
            var treshhold = _currentShaking;
            center.x += Mathf.Sin(Time.time * treshhold) * magnitude;
            transform.localPosition = center;
        }
    }

   
    /// <summary>
    /// Waits a random delay that falls off with the cube of the hook distance, then attaches a fish
    /// or a bag to the hook.
    /// </summary>
    private IEnumerator CatchFish()
    {
        var distance = Vector3.Distance(_player.transform.position, _hook.transform.position);
        // The floor of the wait is k / distance cubed. For example, at 20 units 80000 / 8000 gives
        // a wait of 10 to 15 s, and at 10 units it gives 80 to 85 s.
        var k = 80 * 1000f;
        var fishingSpot = PlacesBetterFishingManager.Instance.CheckHookIsInFishingSpot(_hook.transform.position);

        if (fishingSpot)
        {
            Player.Instance.SpeakAbility.Speak("Fishing_Spot");
            // A better fishing spot divides k by 3, so at 20 units the wait becomes about 3.3 to
            // 8.3 s.
            k /= 3;
        }
        
        float floor, ceiling;
        floor             = k / Mathf.Pow(distance, 3f);
        ceiling           = floor + 5f;

        Debug.Log($"Floor: {floor} ,ceiling: {ceiling} ,distance: {distance}");

        // The float Random.Range picks the delay anywhere between floor and floor plus 5.
        _timeLeftGetFish = UnityEngine.Random.Range(floor, ceiling);

        yield return new WaitForSeconds(_timeLeftGetFish);
        if (WaterFishing.AmountOfFishWater <= 0)
        {
            CompleteRestart();
            _player.SpeakAbility.Speak("No_more_fish_in_water");
            yield return null;
        }
        else if (UnityEngine.Random.Range(0, 13) == 0 && WaterFishing.ListOfItemsBagIsVaiable())
        {
            // Reached with a 1 in 13 chance, from the integer range 0 to 12, when the water has
            // bag items; the bag prefab is loaded by name.
            var items = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("BagFishingModel", "Other");
            CurrentFishObject = Instantiate(items);
        }
        else
        {
            CurrentFishObject = WaterFishing.GetRandomFish();
            if (CurrentFishObject == null)
            {
                CompleteRestart();
                _player.SpeakAbility.Speak("No_more_fish_in_water");
                yield return null;
            }
        }

        _currentFish = CurrentFishObject.GetComponent<Fish>();
        CreateWaterTrail();
        if (_currentFish.GetSizeOfFish == Fish.SizeOfFishType.Bag)
        {
            // A bag hangs 1 unit below the hook and a fish 0.27 below, before the hook attaches
            // the object.
            CurrentFishObject.transform.position = _hook.transform.position + new Vector3(0f, -1f, 0f);
        }
        else
        {
            // A fish caught at a better spot has its strength reduced.
            if (fishingSpot) _currentFish.ReduceStrength();
            CurrentFishObject.transform.position = _hook.transform.position + new Vector3(0f, -0.27f, 0f);
        }
        _hook.AttachFish(CurrentFishObject);
        _player.SpeakAbility.GetAudioSource().PlayOneShot(m_acFishOnHook, UnityEngine.Random.Range(0.8f, 1f));
    }

    /// <summary>
    /// Finds the water surface under the hook and spawns a trail just above it; if no water is hit,
    /// no trail is created.
    /// </summary>
    private void CreateWaterTrail()
    {
        // Calc position.
        var pos = _hook.transform.position;
        // The ray starts at y 300 and reaches 500 units down against mask 16, which is layer 4,
        // Unity's built-in Water layer.
        pos.y = 300;
        var maxFlow = 500;
        var waterMask = 16;

        RaycastHit hitWater;
        if (Physics.Raycast(new Ray(pos, Vector3.down), out hitWater, maxFlow, waterMask))
        {
            _waterTrailHandler = Instantiate(_waterTrailPrefab);
            _particleSystemWaterTrail = _waterTrailHandler.GetComponent<ParticleSystem>();
            var posWaterTrailHandler = hitWater.point;
            posWaterTrailHandler.y += .05f;
            // The trail is parented to the fish while keeping its world pose, so it follows the
            // fish once placed.
            _waterTrailHandler.transform.SetParent(CurrentFishObject.transform, true);
            StartCoroutine(WaterTrailPosDelay(posWaterTrailHandler));
        }
    }

    /// <summary>
    /// Waits one frame, then moves the trail to the surface point 0.05 above the water.
    /// </summary>
    private IEnumerator WaterTrailPosDelay(Vector3 pos)
    {
        yield return 0;
        _waterTrailHandler.transform.position = pos;
    }

    /// <summary>
    /// Turns the rod in yaw only, toward the hook's position flattened to the rod's height.
    /// </summary>
    private void RodFaceToHook()
    {
        var direction = _hook.transform.position;
        direction[1] = transform.position.y;
        direction -= transform.position;
        var rot = Quaternion.LookRotation(direction, Vector3.up);
        transform.eulerAngles = new Vector3(0, rot.eulerAngles.y, 0);
    }

    /// <summary>
    /// Marks the pull and raises the rope curve. The rope loses 9 HP each frame the fish's target
    /// velocity is above Strength.
    /// </summary>
    private void PullFish()
    {
        Pull = true;
        _rope.GetComponent<Rope>().UpCurve();

        if (CurrentFishObject && CurrentFishObject.GetComponent<Fish>().TargetVelocity > Strength)
        {
            _rope.DealDamage(_damageDealByPullingFish);
        }
    }

    /// <summary>
    /// Damages the rope by distance, warns when HP is low and, on a broken line, resets the rod.
    /// </summary>
    private void CheckConditiotnRope()
    {
        var hookPosition = CurrentFishObject.transform.position;
        hookPosition[1] = transform.position.y;

        // With the fish 23 units away horizontally, the rope takes 3 damage this frame; at 20 or
        // less it takes none.
        var distanceTotal = Vector3.Distance(transform.position, hookPosition);
        var damage        = distanceTotal - _maxDistance;
        _timeLeftSayRedRope -= Time.deltaTime; 
        
        // The warning needs HP below 15 and the 3 s countdown run out, then rearms the countdown.
        if (_timeLeftSayRedRope < 0 && _rope.HP < 15)
        {
                _player.SpeakAbility.Speak("Fishing_LineWarning");
                _player.SpeakAbility.GetAudioSource().PlayOneShot(m_acLineBreakWarning);
                _timeLeftSayRedRope =_timerSayRedRope;
        }

        if (damage > 0)
        {
            _rope.DealDamage(damage);
        }

        // A broken rope resets everything through CompleteRestart. The caller then stops this
        // frame's fishing logic.
        if (_rope.IsDead())
        {
            _player.SpeakAbility.Speak("Fishing_LineBroken");
            _player.SpeakAbility.GetAudioSource().PlayOneShot(m_acLineBroken);
            CompleteRestart();
        }
    }

    /// <summary>
    /// Spins the reel by how fast the hook distance changes, using a smoothed copy of that distance
    /// as reference.
    /// </summary>
    private void RotationReel()
    {
        _distanceBetweenHookAndFishingRod =
            Vector3.Distance(transform.position, _hook.transform.position);

        // _distanceReel lags the real distance, so their difference measures recent change in line
        // length.
        _distanceReel = Mathf.Lerp(_distanceReel, _distanceBetweenHookAndFishingRod,
            Time.deltaTime * 3f);
        
        var distanceDifferent = _distanceReel - _distanceBetweenHookAndFishingRod;
        
        var power = _power;
        
        // Changes of 0.1 or less leave the reel still.
        if (Mathf.Abs(distanceDifferent) > 0.1f)
        {
            // A difference of 0.5 at a delta time of 0.016 turns the reel 1000 * 0.5 * 0.016 = 8
            // degrees, negative while the line shortens and positive while it lengthens.
            _reel.Rotate(new Vector3(0,0,power*-distanceDifferent*Time.deltaTime));
        }
    }

    /// <summary>
    /// With true, sets bend and side-pull targets from the fish; with false, all targets are 0.
    /// Every call eases toward them.
    /// </summary>
    private void RodBend(bool b)
    {
        var valueZ = _bend.localEulerAngles.z;
        var speedForward = _animatorBlendFishingRod.GetFloat(_forwardFloatAnimator);
        var targetForward = 0f;
        var targetSpeedForward = 0f;
        _sideTargetPull = 0;
        if (b)
        {
            var fish = CurrentFishObject.GetComponent<Fish>();
            // Fish speed as a fraction of its maximum; 0.5 bends the rod toward 30 degrees and
            // drives Forward toward 0.5.
            _fractionOfFishVelocity = fish.TargetVelocity / fish.MaxFishVelocity;

            targetForward = _fractionOfFishVelocity * 60;
            targetSpeedForward = _fractionOfFishVelocity;
            
            var playerPosition = _player.transform.position;
            var playerCameraForward =  CameraController.Instance.transform.right;
            playerCameraForward.y = 0;
            playerCameraForward = playerCameraForward.normalized;
            var directionToFish = (CurrentFishObject.transform.position - playerPosition).normalized;

            // The fish lies on the side, to the player's flattened camera right or left, whose
            // offset point it is nearer to.
            var right = Vector3.Distance(CurrentFishObject.transform.position, playerPosition + playerCameraForward);
            var left = Vector3.Distance(CurrentFishObject.transform.position, playerPosition - playerCameraForward);

            // The dot product with the flat camera forward is clamped to 0.9 to 1 and mapped to 0
            // to 1. For example, 0.95 gives (1 - 0.95) / 0.1 = 0.5, and 0.9 or less, about 26
            // degrees off, gives 1.
            var dotPlayerFishingRod = Vector3.Dot(ForwardCamera(), directionToFish);
            dotPlayerFishingRod = Mathf.Clamp(dotPlayerFishingRod, .9f, 1);
            dotPlayerFishingRod = 1 - dotPlayerFishingRod;
            dotPlayerFishingRod /= (1 - .9f);

            if (right > left)
            {
                _sideTargetPull = 1f * dotPlayerFishingRod;
            }
            else
            {
                _sideTargetPull = -1f * dotPlayerFishingRod;
            }
        }

        // Bend and Forward ease at half delta time per frame, the side pull three times faster.
        valueZ = Mathf.Lerp(valueZ, targetForward, Time.deltaTime*.5f);
        speedForward = Mathf.Lerp(speedForward, targetSpeedForward, Time.deltaTime*.5f);
        SideCurrentPull = Mathf.Lerp(SideCurrentPull, _sideTargetPull, Time.deltaTime*.5f*3f);
        _bend.localEulerAngles = new Vector3(0, 0, valueZ);
        _animatorBlendFishingRod.SetFloat(_forwardFloatAnimator, speedForward);
        _animatorBlendFishingRod.SetFloat(_sidesFloatAnimator, SideCurrentPull);
    }
    
    /// <summary>
    /// Smoothed side pull from -1 to 1 that RodBend feeds to the Sides parameter; it is readable
    /// from outside.
    /// </summary>
    public float SideCurrentPull { get; private set; }

    /// <summary>
    /// Casts 15 rows by 3 downward rays in front of the player. Each ray that hits ground, or hits
    /// nothing, makes the result false.
    /// </summary>
    private bool CheckPossibilityCastCatch()
    {
        float maxDistance = 1.6f;
        int maxRange = 10;
        var result = true;
        for (var i = 0; i < _numberOfRaycastCheckGround; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                var orientationCast = ForwardCamera();
                // The three directions are the flat camera forward turned by -10, 0 and +10
                // degrees.
                orientationCast = Quaternion.Euler(0, -maxRange + j * maxRange, 0) * orientationCast;
                var checkPosition =
                    _player.transform.position + orientationCast * (i + 1) * maxDistance;

                // Each ray starts 2 above the player's height and is 4 long, so only surfaces
                // within 2 units above or below that height count.
                checkPosition[1] += 2f;

                var origin = new Ray(checkPosition, Vector3.down);
                var length = 4f;
                // Layer 4 and layer 11 are tested, and a hit on layer 11, the ground mask, rejects
                // the cast.
                var maskWaterAndGround = 1 << 4 | 1 << 11;
                var maskGround = 1 << 11;
                if (Physics.Raycast(origin, out var hit, length, maskWaterAndGround))
                {
                    if (((1 << hit.collider.gameObject.layer) & maskGround) != 0)
                    {
                        result = false;
                        DebugDrawWeb(checkPosition, false);
                    }
                    else
                    {
                        DebugDrawWeb(checkPosition, true);
                    }
                }
                else
                {
                    result = false;
                    DebugDrawWeb(checkPosition, false);
                }
            }
        }

        // The no-water line is spoken at most once per 1.5 s of failed checks.
        if (!result)
        {
            var nameOfCommend = "Fishing_NoWaterInRange";
            if (_timeLeftTalkNoWater < 0)
            {
                _player.GetComponent<SpeakAbility>().Speak(nameOfCommend);
                _timeLeftTalkNoWater = 1.5f;
            }
        }
 
        return result;
    }

    /// <summary>
    /// Sets and shows the left-mouse prompt for the current step; nothing leaves the GUI as it is.
    /// </summary>
    private void TutorialGUI()
    {
        switch (_state)
        {
            case Tutorial.throwHook:
            {
                GUIInteractions.Instance.SetupLMBAction("Fishing_Cast");
                GUIInteractions.Instance.ShowLMBAction(true);
            }
                break;
            case Tutorial.pullFish:
            {
                GUIInteractions.Instance.SetupLMBAction("Fishing_Pull");
                GUIInteractions.Instance.ShowLMBAction(true);
            }
                break;
        }
    }

    /// <summary>
    /// Records the hook's local position for OnEquipped to restore, then hides rope and hook until
    /// equipped.
    /// </summary>
    private void BasicInit()
    {
        _wasAlreadInit      = true;
        _rope.gameObject.SetActive(false);
        _localPositionOfHook = _hook.transform.localPosition;
        _hook.Reset();
        _hook.gameObject.SetActive(false);
    }

    #region Logic but might be usefull

    /// <summary>
    /// Fills each array with numbered speech keys; with amount 3, the small keys run from
    /// Small_Fish_1 to Small_Fish_3.
    /// </summary>
    private void SetCommentsAmount(int amount)
    {
        _commentSmall  = new string[amount];
        _commentMedium = new string[amount];
        _commentBig    = new string[amount];
        for (var i = 0; i < amount; i++)
        {
            _commentSmall[i]  = "Small_Fish_" + (i + 1);
            _commentMedium[i] = "Medium_Fish_" + (i + 1);
            _commentBig[i]    = "Big_Fish_" + (i + 1);
        }
    }

    /// <summary>
    /// Draws a 4-unit line down from the ray start for 5 s, green where water was hit and red
    /// otherwise.
    /// </summary>
    private void DebugDrawWeb(Vector3 pos, bool result)
    {
        Color color;
        if (result)
        {
            color = Color.green;
        }
        else
        {
            color = Color.red;
        }

        Debug.DrawLine(pos, pos+Vector3.down*4, color, 5f);
    }

    /// <summary>
    /// Returns the camera forward flattened to the horizontal plane and normalised.
    /// </summary>
    private Vector3 ForwardCamera()
    {
        var playerPosition = _player.transform.position;
        var playerDirection = (transform.position - playerPosition).normalized;
        var cameraForward = CameraController.Instance.transform.forward;
        cameraForward.y = 0;
        cameraForward = cameraForward.normalized;
        return cameraForward;
    }

    /// <summary>
    /// Dot product of the flat player-to-hook direction with the player forward, clamped to 0 to 1,
    /// so a hook behind or beside the player gives 0.
    /// </summary>
    private float CalculateDotBetweenHook()
    {
        var hook = new Vector3(_hook.transform.position.x, 0f, _hook.transform.position.z);
        var player = new Vector3(_player.transform.position.x, 0f, _player.transform.position.z);
        var calc = Vector3.Dot((hook - player).normalized, _player.transform.forward);
        calc = Mathf.Clamp(calc, 0, 1);
        return calc;
    }

    /// <summary>
    /// Which left-mouse prompt TutorialGUI shows.
    /// </summary>
    private enum Tutorial
    {
        throwHook,
        pullFish,
        nothing
    }

    /// <summary>
    /// Top-level rod state switched on in Tick; onGround has no branch there.
    /// </summary>
    private enum StateFishingRod
    {
        onGround,
        holding,
        fishing,
        getFish
    }

    /// <summary>
    /// Steps of the landing animation inside getFish; CompleteRestart returns it to start.
    /// </summary>
    private enum AnimationState
    {
        start,
        fishGoUp,
        fishGoDown,
        netGoBack,
        end
    }
    #endregion

    #endregion
}
