/*
 * A placeable hunting trap item with two ways to catch prey. While armed, its trigger collider
 * damages an animal body part or player that enters and then disarms. Separately, each time the
 * player gets up after sleeping it checks whether a randomly scheduled prey date has passed and,
 * if so, spawns an already-dead animal at the trap. The delay comes from three scores (forest
 * closeness, crowding by other armed traps, bait appeal) combined into an overall status; arming
 * and disarming register with the trap manager and rescore every other armed trap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Trap : Item, IOnPlayerSleepListener
{
    public GameObject TrapPrefab;

    [SerializeField] private GameObject[] _animalInfo;
    [SerializeField] private Animator _clavsAnimator;
    [SerializeField] private Collider _collider;

    /// <summary>
    /// Armed state: decides which interactions are offered, whether trigger contacts hurt, whether
    /// prey is rolled and how much is saved.
    /// </summary>
    private bool _isActive;

    public bool GetIsActive => _isActive;
    public Item Bait { get; set; }

    /// <summary>
    /// The prey date is always measured from this arming date, even when the delay is re-rolled
    /// later.
    /// </summary>
    private DateTime _setTrapDate { get; set; }
    private DateTime _timeGetPrey { get; set; }

    /// <summary>
    /// Scores run 0 to 2, except that the forest score can be -1.
    /// </summary>
    private int _forestStatus { get; set; }
    private int _trapStatus { get; set; }
    private int _baitStatus { get; set; }
    private int _overallStatus { get; set; }

    public int GetBaitStatus => _baitStatus;
    public int GetForestStatus => _forestStatus;
    public int GetTrapStatus => _trapStatus;
    public int GetoverallStatus => _overallStatus;

    private const float _damageToPlayer = 20f;

    private AnimalsManager _animalsManager = null;
    private Player _player = null;
    private TimeController _timeController = null;

    /// <summary>
    /// Highest possible overall status: three scores of at most 2 each.
    /// </summary>
    private const int _maxOverallStatus = 6;

    /// <summary>
    /// Integer Random.Range excludes the upper bound, so the base delay is 30 to 89 days.
    /// </summary>
    private const int _minRandomTime = 30;
    private const int _maxRandomTime = 90;

    /// <summary>
    /// Days removed from each step of the status-based delay; larger values shorten the wait for
    /// well-placed traps.
    /// </summary>
    [SerializeField]
    private int _subtractDays;

    public override Type ItemHoldingBehaviourType
    {
        get { return typeof(TrapHoldingBehaviour); }
    }

    protected override void Awake()
    {
        base.Awake();
        // this piece of code is ugly but necessary for prefabs that are not pooled
        _clavsAnimator.SetBool(_isClosedBoolAnimator, true);
    }

    void Start()
    {
        base.Start();

        _player = Player.Instance;
        _timeController = TimeController.Instance;
        _animalsManager = AnimalsManager.Instance;
    }

    /// <summary>
    /// Re-closes the jaws every tick while equipped, so the held trap never shows open.
    /// </summary>
    public override void Tick()
    {
        base.Tick();

        if (CurrentItemState == ItemState.EQUIPPED)
        {
            // fix a bug where user can open the trap while equipping it
            _clavsAnimator.SetBool(_isClosedBoolAnimator, true);
        }
    }

    /// <summary>
    /// Replaces the inherited Open action: an armed trap offers baiting, an unarmed one offers
    /// arming, and picking up is always offered.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        base.GetInteractions(list);

        //Remove open interaction
        Interaction o = list.Find(x => x.Name == "Open");
        if (o != null) list.Remove(o);

        if (_isActive)
        {
            list.Add(new Interaction("PutBait", typeof(PutBaitTrapActivity), gameObject));
        }
        else
        {
            list.Add(new Interaction("ActivateTrap", typeof(SetTrapActivity), gameObject));
        }

        Interaction d = new Interaction("Pick", typeof(PickingUpActivity), gameObject);
        list.Add(d);
    }

    public void OpenUI()
    {
        GUIManager.Instance.OpenTrapWindow(this);
    }


    private void OnTriggerEnter(Collider other)
    {
        KillAnimal(other);
    }

    /// <summary>
    /// Equipping or storing disarms the trap and makes the collider solid, so it no longer raises
    /// trigger events.
    /// </summary>
    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
        DeactivateTrap();
        _collider.isTrigger = false;

        GUIKnowledgeBase.Instance.TryToShowTopic("HuntingTrap");
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();
        DeactivateTrap();
        _collider.isTrigger = false;


    }

    /// <summary>
    /// A dropped trap is fixed in place with a trigger collider but stays unarmed until SetTrap, so
    /// contacts do nothing yet.
    /// </summary>
    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        Rigidbody.isKinematic = true;
        Collider.isTrigger = true;
        _clavsAnimator.SetBool(_isClosedBoolAnimator, true);
    }

    /// <summary>
    /// An animal hit takes 2 melee damage, and the morality and quest events fire only when
    /// DealDamage returns true; a player takes 20 damage and hears a spoken line. Either hit
    /// disarms the trap until it is set again.
    /// </summary>
    private void KillAnimal(Collider other)
    {
        if (_isActive)
        {
            Debug.Log("Kill Animal");
            var playerHealth = other.GetComponent<PlayerHealth>();

            var bodyPart = other.GetComponent<BodyPartAnimal>();
            if (bodyPart != null)
            {
                DeactivateTrap();
                if (bodyPart.AnimalHealth.DealDamage(2, AIHealth.Mode.MeleeWeapon, true))
                {
                    MoralitySystem.Instance.OnAction(MoralityActionType.KillAnimalWithTrap);
                    string aiAnimal = bodyPart.AnimalHealth.GetComponent<AIAnimal2_0>().NameOfAnimal; // The name of animal is not similar to prefab name
                    QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead, aiAnimal);
                }
            }

            if (playerHealth != null)
            {
                DeactivateTrap();
                playerHealth.DealDamage(Health.DamageMode.Default, _damageToPlayer);
                _player.GetComponent<SpeakAbility>().Speak("HurtByHuntingTrap");
            }


        }
    }

    /// <summary>
    /// Nothing happens unless the trap is armed and the current date is strictly after the prey
    /// date.
    /// </summary>
    private void RandomPrey()
    {
        if (!_isActive)
        {
            return;
        }

        if (DateTime.Compare(_timeController.CurrentDate, _timeGetPrey) > 0)
        {
            Debug.Log("Date is Correct");
            var animal = RandomizeAnimal();
            // A null pick leaves the trap armed with its bait, so the roll repeats on the next
            // get-up.
            if (!animal)
            {
                return;
            }
            var createdObject = Instantiate(animal);
            createdObject.transform.position = transform.position;



            // The spawned animal is killed at once, leaving a carcass; the trap then disarms and
            // its bait is cleared.
            createdObject.GetComponent<AIHealth>().Kill();

            Debug.Log("Name of dead animal in trap:" + createdObject.name);
            DeactivateTrap();
            NullBait();
            MoralitySystem.Instance.OnAction(MoralityActionType.KillAnimalWithTrap);
        }
    }

    /// <summary>
    /// With bait, candidates are spawnable animals whose FavouriteFood includes the bait's
    /// ItemData; without bait, every spawnable animal is a candidate. If no animal likes the bait,
    /// any spawnable animal is picked. A crow pick returns null.
    /// </summary>
    private GameObject RandomizeAnimal()
    {
        GameObject currentAnimalInList;
        List<GameObject> foodAnimal = new List<GameObject>();
        foreach (var animalSpawn in _animalsManager.AnimalsPossibleSpawn)
        {
            if (Bait)
            {
                var animal = animalSpawn.GameObjectAnimal.GetComponent<AIAnimal2_0>();
                foreach (var item in animal.FavouriteFood)
                {
                    if (Bait.ItemData == item)
                    {
                        foodAnimal.Add(animal.gameObject);
                        break;
                    }
                }
            }
            else
            {
                foodAnimal.Add(animalSpawn.GameObjectAnimal);
            }
        }

        if (foodAnimal.Count == 0)
        {
            var count = _animalsManager.AnimalsPossibleSpawn.Count;
            var index = UnityEngine.Random.Range(0, count);

            currentAnimalInList = _animalsManager.AnimalsPossibleSpawn[index].GameObjectAnimal;
        }
        else
        {
            currentAnimalInList = foodAnimal[UnityEngine.Random.Range(0, foodAnimal.Count)];
        }

        if (currentAnimalInList.GetComponent<AICrowV2>())
        {
            return null;
        }



        return currentAnimalInList;
    }

    /// <summary>
    /// Order matters: the trap registers itself and records the arming date before rescoring,
    /// because RecalculateOtherTraps walks the active list with this trap in it and the timer adds
    /// its delay to the arming date. The final timer call then rolls a fresh delay for this trap.
    /// </summary>
    public void SetTrap()
    {
        _animalsManager.GetTrapManager.AddTrap(this);
        _setTrapDate = _timeController.CurrentDate;
        Debug.Log("SetTrapDate: " + _setTrapDate);
        _isActive = true;
        _clavsAnimator.SetBool(_isClosedBoolAnimator, false);
        RecalculateOtherTraps();
        RandomizeTimerToGetAnimal();
        Initialize(ItemState.STATIC);

        _collider.isTrigger = true;
    }

    /// <summary>
    /// Recalculates all traps with other statuses
    /// and rebuilds the timer for the traps for which the results changed
    /// </summary>
    private void RecalculateOtherTraps()
    {
        // Each trap's scores are snapshotted and recomputed, and its timer re-rolled only if any
        // of the three changed; the new prey date still counts from that trap's own arming date.
        foreach (var item in AnimalsManager.Instance.GetTrapManager.GetActiveTraps)
        {
            var forestStatus = item.GetForestStatus;
            var trapStatus = item.GetTrapStatus;
            var baitStatus = item.GetBaitStatus;

            item.RecalculateStatus();

            if (forestStatus != item.GetForestStatus || trapStatus != item.GetTrapStatus ||
                baitStatus != item.GetBaitStatus)
            {
                item.RandomizeTimerToGetAnimal();
            }
        }
    }

    public void RecalculateStatus()
    {
        float distToNearestForestPoint = AnimalsManager.Instance.GetDistanceToNearestForestCell(transform.position);
        _forestStatus = CalculateForestStatus(distToNearestForestPoint);
        _trapStatus = CalculateTrapStatus();
        _baitStatus = CalculateBaitStatus();
        // The overall status reads the other three scores, so it is computed last.
        _overallStatus = CalculateOverallStatus();
    }

    private void DeactivateTrap()
    {
        _isActive = false;
        _clavsAnimator.SetBool(_isClosedBoolAnimator, true);

        // The trap leaves the manager before the rescore, so the remaining traps no longer count
        // it as a neighbour.
        AnimalsManager.Instance.GetTrapManager.RemoveTrap(this);

        RecalculateOtherTraps();
    }

    /// <summary>
    /// Status below 3 adds a million days, pushing prey far beyond the arming date. Otherwise rev =
    /// 6 - status and the base roll is averaged with a second roll: status 4 with _subtractDays 10
    /// gives rev 2 and a range of 40 to 99; rolls of 50 and 70 give (50 + 70) / 2 = 60 days.
    /// </summary>
    public void RandomizeTimerToGetAnimal()
    {
        var days = UnityEngine.Random.Range(_minRandomTime, _maxRandomTime);
        TimeSpan span;

        if (_overallStatus < 3)
        {
            days += 1000000;
        }
        else
        {
            var rev = _maxOverallStatus - _overallStatus;

            var minRand = rev * (_minRandomTime - _subtractDays);
            var maxRand = 60 + rev * (_minRandomTime - _subtractDays);
            var timeReverse = UnityEngine.Random.Range(minRand, maxRand);

            days += timeReverse;
            days /= 2;
        }

        span = new TimeSpan(days, 0, 0, 0);
        _timeGetPrey = _setTrapDate.Add(span);
    }

    /// <summary>
    /// Only a non-null bait rescores and re-rolls; setting null keeps the old scores and prey date.
    /// </summary>
    public void SetBait(Item item)
    {
        Bait = item;
        if (Bait != null)
        {
            RecalculateStatus();
            RandomizeTimerToGetAnimal();
        }
    }

    public void CheckBait()
    {
        // Unity's bool test also catches a destroyed bait object, which is then cleared along with
        // the container.
        if (!Bait)
            NullBait();
    }

    /// <summary>
    /// The trap's item container is where loaded bait is held, so it is emptied along with the
    /// reference.
    /// </summary>
    public void NullBait()
    {
        Bait = null;
        if (ItemContainer != null)
        {
            ItemContainer.RemoveAllItems();
        }


    }

    /// <summary>
    /// Over 50 m gives 0, between 30 and 50 m gives 1, under 30 m gives 2; exactly 30 or 50 m falls
    /// through to -1.
    /// </summary>
    private int CalculateForestStatus(float distance)
    {
        float forestStatusInLen = 50f;
        float hardToGetstatus = 30f;
        int forestStatus;

        if (distance > forestStatusInLen)
        {
            forestStatus = 0;
        }
        else if (distance < forestStatusInLen && distance > hardToGetstatus)
        {
            forestStatus = 1;
        }
        else if (distance < hardToGetstatus)
        {
            forestStatus = 2;
        }
        else
        {
            return -1;
        }

        return forestStatus;
    }

    /// <summary>
    /// When this trap is registered it appears in the list at distance 0 and counts itself: alone
    /// gives a count of 1 and status 2, one neighbour gives status 1, two or more neighbours give
    /// 0.
    /// </summary>
    private int CalculateTrapStatus()
    {
        // Every other trap in 15 m
        IList<Trap> list = _animalsManager.GetTrapManager.GetActiveTraps;

        int countTraps = 0;
        float distanceToOther = 15f;
        foreach (Trap other in list)
        {
            var dist = Vector3.Distance(transform.position, other.transform.position);
            if (dist < distanceToOther)
            {
                countTraps++;
            }
        }

        int trapStatus;
        if (countTraps >= 3)
        {
            trapStatus = 0;
        }
        else if (countTraps == 2)
        {
            trapStatus = 1;
        }
        else if (countTraps <= 1)
        {
            trapStatus = 2;
        }
        else
        {
            return -1;
        }

        return trapStatus;
    }

    /// <summary>
    /// No bait gives 0, bait no spawnable animal favours gives 1, favoured bait gives 2.
    /// </summary>
    private int CalculateBaitStatus()
    {
        int baitStatus;
        if (Bait != null)
        {
            bool check = IsAnyAnimalLikeThisFood();
            if (check)
            {
                baitStatus = 2;
            }
            else
            {
                baitStatus = 1;
            }
        }
        else
        {
            baitStatus = 0;
        }

        return baitStatus;
    }

    /// <summary>
    /// A forest score of 0 forces status 1, which is below the threshold of 3 in
    /// RandomizeTimerToGetAnimal. Otherwise the scores sum: forest 2, lone trap 2 and no bait 0
    /// give 4.
    /// </summary>
    private int CalculateOverallStatus()
    {
        if (_forestStatus == 0)
            return 1;

        return _trapStatus + _baitStatus + _forestStatus;
    }

    /// <summary>
    /// Only called with a non-null Bait.
    /// </summary>
    private bool IsAnyAnimalLikeThisFood()
    {
        foreach (var animalSpawn in _animalsManager.AnimalsPossibleSpawn)
        {
            var animal = animalSpawn.GameObjectAnimal.GetComponent<AIAnimal2_0>();
            foreach (var item in animal.FavouriteFood)
            {
                if (Bait.ItemData == item)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fields are separated by '^'. Armed: "True^arming date^prey date^", plus "bait name^_^" when
    /// baited; unarmed: "False^_". Dates use the game's current culture format.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string trapData = null;
        trapData += _isActive.ToString() + '^';
        if (_isActive)
        {
            trapData += Utils.DateTimeToString(_setTrapDate, GameManager.Instance.CurrentDateStringCulture) + '^';
            trapData += Utils.DateTimeToString(_timeGetPrey, GameManager.Instance.CurrentDateStringCulture) + '^';

            if (Bait != null)
            {
                trapData += Bait.ItemData.name + '^';
                trapData += "_^";
            }
        }
        else
        {
            trapData += '_';
        }

        return trapData;
    }

    /// <summary>
    /// The manager is fetched here in case Start has not yet assigned it. For an armed trap without
    /// bait, the trailing '^' leaves an empty fourth field, so no bait is made; otherwise that
    /// field holds the bait's item data name, and a new bait instance goes into the emptied
    /// container. Always returns null.
    /// </summary>
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        if (_animalsManager == null)
        {
            _animalsManager = AnimalsManager.Instance;
        }

        if (string.IsNullOrEmpty(info))
        {
            return null;
        }

        var atributes = info.Split('^');
        bool isActive = bool.Parse(atributes[0]);
        _isActive = isActive;
        _clavsAnimator.SetBool(_isClosedBoolAnimator, !isActive);
        if (isActive)
        {
            _animalsManager.GetTrapManager.AddTrap(this);
            _setTrapDate = Utils.StringToDateTime(atributes[1], GameManager.Instance.CurrentDateStringCulture);
            _timeGetPrey = Utils.StringToDateTime(atributes[2], GameManager.Instance.CurrentDateStringCulture);
            if (atributes[3] != "")
            {
                NullBait();
                var baitItemData = SaveFileManager.Instance.GetItemDataByString(atributes[3]);
                Bait = Instantiate(baitItemData.ItemPrefab);
                ItemContainer.AddItem(Bait, 1, false);
            }
        }
        else
        {
            NullBait();
        }

        return null;
    }

    public void OnSleep(bool bInBed)
    {
        // nothing necessary
    }

    /// <summary>
    /// Prey is only rolled when the player gets up.
    /// </summary>
    public void OnGetUp()
    {
        RandomPrey();
    }

    public void OnSit()
    {
        //Nothing
    }

    /// <summary>
    /// Hashed once so animator calls use the integer id instead of the name.
    /// </summary>
    private int _isClosedBoolAnimator = Animator.StringToHash("IsClosed");

    [SerializeField]
    [TextArea(3, 10)]
    private string _debug;
}
