/*
 * A small tree that can be felled. Update moves it from Falling to Falled once it touches the
 * ground, then to End once every branch is gone, and at that point the main log becomes a free
 * rigidbody that can be towed and worked. Apple trees also carry seasonal fruit, shown by
 * _visualRepresentation, which the player harvests by a timed action, ArtificialWifeHarvest
 * collects, or falling spills. The fruit flags are appended to the base save text, and
 * SetTreeState rebuilds a saved state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SmallTreeCutDown : TreeCutDown, IInteractive
{
    [Header("Appletree")]
    [SerializeField] private bool _isAppleTree;
    [SerializeField] private ItemData _fruitItemData;
    [SerializeField] private GameObject _visualRepresentation;

    private TimeController _timeController;

    /// <summary>
    /// Separates the base class save text from the apple tree's own three flags.
    /// </summary>
    const string _smallTreeDivider = "<smallTree>";
    List<Interaction> _interactions = new List<Interaction>();
    List<Interaction> _noFruitsInteractions = new List<Interaction>();
    /// <summary>
    /// Fruit only shows in this season, and both CheckSeason and PostLoad compare against it.
    /// </summary>
    private TimePeriodPreset.Season _seasonUpdate = TimePeriodPreset.Season.AUTUMN;

    private float _timeLeftGetItems;
    const float _timerGetItems = 2f;
    public const int HowManyItemsToGet = 50;
    /// <summary>
    /// Set once the tree starts to fall, and after that no season brings the fruit back.
    /// </summary>
    private bool _itemsDroppedForever;
    /// <summary>
    /// Becomes true once visible fruit is hidden, and is cleared when the season leaves autumn, so
    /// each autumn allows one crop.
    /// </summary>
    private bool _harvested;

    public ItemData GetFruitItemData => _fruitItemData;

    public bool IsAppleTree => _isAppleTree;

    protected override void Awake()
    {
        // Links the log's WoodworkItem back to this tree with the fixed ID 2. Two "Harvest"
        // interactions are built: one starts HarvestActivity, and the other has no activity and
        // only plays NoHarvestMessage.
        int idStatic = 2;
        WoodworkItem woodworkItem = _mainLogTree.GetComponent<WoodworkItem>();

        woodworkItem.TreeCutDown = this;
        woodworkItem.IDWoodWorkItem = idStatic;

        RefreshCompleteMode(true);

        if (_isAppleTree)
        {
            _interactions.Add(new Interaction("Harvest", typeof(HarvestActivity), gameObject));
            _noFruitsInteractions.Add(new Interaction("Harvest", null, gameObject, NoHarvestMessage));
        }
    }
    protected override void Start()
    {
        SendRequestID();
        if (!_fromScene)
        {
            transform.SetParent(DynamicsHolder.Instance.transform, true);
        }

        _timeController = TimeController.Instance;
        if (_isAppleTree)
        {
            _timeController.OnNewTimePeriod += CheckSeason;
        }
    }
    protected override void Update()
    {
        switch (TreeState)
        {
            case StateOfTree.Falling:
                // Shovelling stays blocked while the tree falls, and FalledDrag is invoked by name
                // 0.6 s after the tree lands.
                _blockShovelling = true;
                if (IsTreeOnGround())
                {
                    TreeState = StateOfTree.Falled;
                    Invoke("FalledDrag", 0.6f);
                    TurnOnAllBranchesCollision();
                    _blockShovelling = false;
                }
                break;
            case StateOfTree.Falled:
                // The log is released only when every branch object is inactive. It then gets a
                // new Rigidbody, moves under DynamicsHolder on layer 10 and has Towable and
                // WoodworkItem turned on, and the falling part is destroyed.
                bool isTurnOff = true;
                foreach (var branch in _branches)
                {
                    if (branch.activeSelf)
                    {
                        isTurnOff = false;
                    }
                }
                if (isTurnOff)
                {
                    TreeState = StateOfTree.End;
                    SetRigidBodyPartCutDown(_mainLogTree.gameObject.AddComponent<Rigidbody>());
                    _mainLogTree.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    _mainLogTree.SetLayer(10, true);
                    Towable towable = _mainLogTree.GetComponent<Towable>();
                    if (towable != null)
                    {
                        towable.enabled = true;
                    }
                    WoodworkItem woodworkItem = _mainLogTree.GetComponent<WoodworkItem>();
                    if (woodworkItem != null)
                    {
                        woodworkItem.enabled = true;
                    }
                    Destroy(_partOfTreeToFall.gameObject);
                }
                break;
            case StateOfTree.End:
                break;
        }
    }
    protected override void StartFalling()
    {
        base.StartFalling();

        if (_isAppleTree)
        {
            // Fruit still on the tree is spilled within radius 2 as 50 copies of the item found by
            // the name "Apple", not as _fruitItemData.
            if (!_itemsDroppedForever && IsThereObjectsToHarvest())
            {
                GameObject fruitsSpawner = Instantiate(SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("RadialSpawnerBranches", "Other"));
                ItemData itemData = SaveFileManager.Instance.GetItemDataByString("Apple");

                fruitsSpawner.transform.position = transform.position;
                RadialSpawner radialSpawner = fruitsSpawner.GetComponent<RadialSpawner>();

                radialSpawner.SetObjectsToSpawn = new GameObject[] { itemData.ItemPrefab.gameObject };
                radialSpawner.SetAmountOfItems = HowManyItemsToGet;
                radialSpawner.SetRadius = 2;

                SetObjectsHarvest(false);
            }
            // Set even when no fruit was dropped, so a felled apple tree never grows fruit again.
            _itemsDroppedForever = true;
        }
    }
    public override string GiveAdditionalInfoSave()
    {
        // An apple tree saves the base text, then the divider, then the harvested, dropped and
        // visible flags, for example "...<smallTree>True|False|False".
        string res = base.GiveAdditionalInfoSave();
        if (_isAppleTree)
        {
            res += _smallTreeDivider;
            res += _harvested.ToString() + "|" + _itemsDroppedForever.ToString() + "|" + _visualRepresentation.activeSelf.ToString();
        }
        return res;
    }
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        if (_isAppleTree)
        {
            // An apple tree's save text must contain the divider, because index 1 is read, and
            // only the text before the divider goes to the base class.
            string[] splitData = info.Split(new string[] { _smallTreeDivider }, StringSplitOptions.None);
            string[] additonalSmallData = splitData[1].Split('|');
            _harvested = bool.Parse(additonalSmallData[0]);
            _itemsDroppedForever = bool.Parse(additonalSmallData[1]);
            _visualRepresentation.SetActive(bool.Parse(additonalSmallData[2]));
            return base.ReadAdditionaInfoFromSave(splitData[0]);
        }
        else
        {
            return base.ReadAdditionaInfoFromSave(info);
        }
    }
    public override void PostLoad()
    {
        base.PostLoad();
        if (_isAppleTree)
        {
            // After loading, fruit is shown only in autumn and only when it was neither dropped
            // nor harvested; in other cases this override changes nothing.
            if (TimeController.Instance.CurrentTimePeriod.PeriodSeason == _seasonUpdate && !_itemsDroppedForever && !_harvested)
            {
                SetObjectsHarvest(true);
            }
        }
    }
    public override void SetTreeState(StateOfTree stateOfTree, string additionalInfo)
    {
        TreeState = stateOfTree;
        switch (TreeState)
        {
            case StateOfTree.Static:
                // In the Static state, additionalInfo is the integer passed to
                // TurnOffNumberOfPieces.
                int intAdditionalInfo = int.Parse(additionalInfo);
                TurnOffNumberOfPieces(intAdditionalInfo);
                break;
            case StateOfTree.Falling:
                TurnOffAllPieces();
                MakeFallingTree();
                RefreshCompleteMode(false);
                break;
            case StateOfTree.Falled:
                MakeFalled(additionalInfo);
                break;
            case StateOfTree.End:
                TurnOffAllPieces();
                TurnOffAllBranches();

                // In the End state, field 0 holds the log position or "_" when no log remains, and
                // field 1 holds the log's Euler rotation. Fields 6 and 7 hold the minimum and
                // maximum effect range, with "_" in field 6 meaning no effects, and fields 2 to 5
                // are not read here.
                string[] data = additionalInfo.Split('|');
                if (data[0] != "_")
                {
                    _mainLogTree.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    _mainLogTree.SetLayer(10, true);
                    _mainLogTree.transform.position = data[0].StringToVector3();
                    _mainLogTree.transform.rotation = Quaternion.Euler(data[1].StringToVector3());

                    Rigidbody rigidbody = _mainLogTree.AddComponent<Rigidbody>();
                    rigidbody.mass = 250;
                    rigidbody.drag = 0.5f;
                    rigidbody.angularDrag = AngularDragLog;
                    rigidbody.isKinematic = false;
                    rigidbody.useGravity = true;

                    _mainLogTree.GetComponent<Collider>().enabled = true;
                    Towable towable = _mainLogTree.GetComponent<Towable>();
                    if (towable != null)
                    {
                        towable.enabled = true;
                    }
                    WoodworkItem woodworkItem = _mainLogTree.GetComponent<WoodworkItem>();
                    if (woodworkItem != null)
                    {
                        woodworkItem.enabled = true;
                    }
                }
                else
                {
                    Destroy(_mainLogTree);
                }
                if (data[6] != "_")
                {
                    WoodworkItem woodworkItem = _mainLogTree.GetComponent<WoodworkItem>();
                    float minRange = data[6].GetFloat();
                    float maxRange = data[7].GetFloat();

                    woodworkItem.SetEffects(minRange, maxRange);
                }

                // The standing tree's own collider is turned off, since only the log is left.
                GetComponent<Collider>().enabled = false;
                Destroy(_partOfTreeToFall.gameObject);
                break;
        }
    }
    private void NoHarvestMessage()
    {
        Player.Instance.SpeakAbility.Speak("Apple_Autumn");
    }
    /// <summary>
    /// Runs on each new time period. Outside autumn, the fruit is hidden first, which can set
    /// _harvested, and then _harvested is cleared, so this order leaves it false. In autumn, fruit
    /// shows unless it was already dropped or harvested, so a tree harvested in autumn stays bare
    /// until the next autumn.
    /// </summary>
    private void CheckSeason()
    {
        if (_timeController.CurrentTimePeriod.PeriodSeason != _seasonUpdate)
        {
            SetObjectsHarvest(false);
            _harvested = false;
        }
        else if (_timeController.CurrentTimePeriod.PeriodSeason == _seasonUpdate && !_itemsDroppedForever && !_harvested)
        {
            SetObjectsHarvest(true);
        }
    }
    public bool IsThereObjectsToHarvest()
    {
        if (_visualRepresentation != null)
        {
            return _visualRepresentation.activeSelf;
        }
        return false;
    }
    public void ResetTimer()
    {
        _timeLeftGetItems = _timerGetItems;
    }
    /// <summary>
    /// Called once per frame during a harvest, it returns the remaining fraction; for example, 1.5
    /// of 2 seconds left gives 0.75. Once the time drops below zero, the fruit is hidden and 50
    /// fruit go to the inventory, the yearly counter, the quest manager and the on-screen count.
    /// The ratio returned on that frame is negative.
    /// </summary>
    public float MeasureTimeUpdate()
    {
        _timeLeftGetItems -= Time.deltaTime;
        float processRatio = _timeLeftGetItems / _timerGetItems;
        if (_timeLeftGetItems < 0)
        {
            SetObjectsHarvest(false);
            Player.Instance.GetComponent<Inventory>().AddItemsToInventory(_fruitItemData, HowManyItemsToGet);
            AchievementCounter.Instance.AddAppleProducedInYear(HowManyItemsToGet);
            QuestManager.Instance.OnPlayerHarvestedItems(_fruitItemData, HowManyItemsToGet);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(_fruitItemData.Icon, HowManyItemsToGet, true);
        }
        return processRatio;
    }
    /// <summary>
    /// Puts a crop into the given container instead of the player's inventory, and does not notify
    /// the quest manager. It returns false when the tree is not an apple tree or shows no fruit.
    /// </summary>
    public bool ArtificialWifeHarvest(ItemContainer ic)
    {
        if (_isAppleTree && IsThereObjectsToHarvest())
        {
            SetObjectsHarvest(false);
            AchievementCounter.Instance.AddAppleProducedInYear(HowManyItemsToGet);
            ic.AddItemsFromData(_fruitItemData, HowManyItemsToGet);
            return true;
        }
        return false;
    }
    public void SetObjectsHarvest(bool b)
    {
        // Hiding visible fruit counts as a harvest, while showing fruit never clears the flag.
        if (_visualRepresentation.activeSelf && b == false)
        {
            _harvested = true;
        }
        _visualRepresentation.SetActive(b);
    }
    public void GetInteractions(List<Interaction> list)
    {
        // Non-apple trees add no interactions.
        if (_isAppleTree)
        {
            if (IsThereObjectsToHarvest())
            {
                list.AddRange(_interactions);
            }
            else
            {
                list.AddRange(_noFruitsInteractions);
            }
        }
    }
}
