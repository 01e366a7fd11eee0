/*
 * Runs a placeable animal food trough. It holds several ItemContainers, accepts only foods that
 * its linked animals list as favourites, and hands out eating spots (PositionToEat) to animals.
 * Awake builds the containers and spots before Start computes the accepted foods and the put-food
 * interaction, and save and load call the same builder, which only builds while no container
 * exists. Each Tick it settles the Rigidbody once it rests upright on terrain, refreshes the
 * fill-level graphic, counts down the feeding block and FX cooldown set by Eat and SpawnDestroyFX,
 * and updates debug output. Registration with AnimalsManager follows enable, disable and the
 * landing check.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class AnimalFoodContainer : Item , IOnPlayerSleepListener
{
    /// <summary>
    /// When true, any item whose collider hits this container is passed to Process; when false,
    /// collisions are ignored.
    /// </summary>
    [SerializeField]
    bool m_bAcceptThrownStuff = false;

    /// <summary>
    /// Each direct child of this transform becomes one PositionToEat in GeneRateItemContainers.
    /// </summary>
    [SerializeField]
    Transform _positionsToEat;
    /// <summary>
    /// Each entry's AIAnimal2_0.FavouriteFood list is merged into PlaceAbleFood in Start, which
    /// reads that component without a null check.
    /// </summary>
    [SerializeField]
    List<GameObject> _animals;
    /// <summary>
    /// One ItemContainer is created per transform, in list order, and that order is also the order
    /// of the '^'-separated save segments.
    /// </summary>
    [SerializeField]
    List<Transform> _itemContainerTransforms;
    
    /// <summary>
    /// Cap on the summed GetTotalSpace of all containers that Process enforces, and the denominator
    /// of the fill ratio used by the graphics.
    /// </summary>
    [SerializeField] float _foodLimit = 100;
    /// <summary>
    /// Seconds left before BlockGivingFood clears; Eat sets it to _timerGivingFood and Tick counts
    /// it down.
    /// </summary>
    float _timeLeftGivingFood;
    private const float _timerGivingFood = 3;

    /// <summary>
    /// Half-extents (x, z) of the overlap box every PositionToEat tests; the box's vertical
    /// half-extent is fixed at 0.5 there.
    /// </summary>
    [SerializeField] Vector2 _colliderBoxSize;
    /// <summary>
    /// Distance along each spot's forward axis at which its overlap box is centred.
    /// </summary>
    [SerializeField] float _colliderBoxOffsetZ;

    ItemData _currentFood;

    List<PositionToEat> _posToEatObjects = null;

    private List<ItemContainer> _itemContainers = new List<ItemContainer>();
    
    [Header("Debug")]
    [SerializeField] private DebugAnimalFoodContainer _debug;
    [SerializeField] bool _updateDebug = false;

    /// <summary>
    /// Frame intervals for the periodic checks in UpdateKinematic, re-rolled after each check
    /// (30–200 and 100–400), which spreads the checks of many containers over different frames.
    /// </summary>
    private float _frameCheckActive = 100;
    private float _frameCheckCollisions = 200;

    public List<GameObject> Animals => _animals;
    /// <summary>
    /// Distinct foods this container accepts, filled once in Start.
    /// </summary>
    public List<ItemData> PlaceAbleFood { get; private set; } = new List<ItemData>();

    public override bool HasMultipleContainers { get { return true; } }

    /// <summary>
    /// Creates the backing list on first read, so callers never see null even before any spot is
    /// added.
    /// </summary>
    List<PositionToEat> _posToEat
    {
        get
        {
            if(_posToEatObjects == null)
                _posToEatObjects = new List<PositionToEat>();
            return _posToEatObjects;
        }
    }

    /// <summary>
    /// Offered first by GetInteractions; it is created in Start, so it stays null until Start has
    /// run.
    /// </summary>
    private Interaction _putFood { get; set; }
    public float FoodLimit => _foodLimit;
    /// <summary>
    /// Stays true for _timerGivingFood seconds after each Eat call and is cleared in Tick.
    /// </summary>
    public bool BlockGivingFood { get; private set; } = false;
    public List<ItemContainer> ItemContainers => _itemContainers;

    public ItemData CurrentFood => _currentFood;

    public bool IsUpdateDebug => _updateDebug;

    /// <summary>
    /// Fill-level graphics ordered from empty to full; UpdateVisuals keeps exactly one active.
    /// </summary>
    [SerializeField]
    List<GameObject> _graphicGO = new List<GameObject>();
    /// <summary>
    /// Starts at -1 so the first real choice differs and every graphic object gets set.
    /// </summary>
    int _currentGraphic = -1;

    #region FXs

    [Header("FX")]


    [SerializeField]
    private GameObject[] m_DestroyFXs;


    [SerializeField]
    private GameObject m_DestroyFXDefault;

    [SerializeField]
    private Transform m_tFXSpawnPoint;



    /// <summary>
    /// One clip from this array, chosen at random, plays on the player's audio source with each
    /// destroy effect.
    /// </summary>
    [Header("Audio")]


    [SerializeField]
    private AudioClip[] m_acDestroyClips;

    #endregion

    /// <summary>
    /// While above zero, SpawnDestroyFX does nothing; it is set to 0.5 after each effect and
    /// reduced in Tick.
    /// </summary>
    float m_fDestroyFXCooldown = 0;

    protected override void Awake()
    {
        base.Awake();
        // Built here so _posToEat and the containers already exist when Start runs the first
        // collision check.
        GeneRateItemContainers();
    }


    protected override void Start()
    {
        base.Start();
        BuildListOfAvaibleFood();
        _putFood = new Interaction("PutFood", typeof(PutFoodInAnimalContainerActivity), gameObject);

        // Re-tests every spot now that the scene is set up; the spot constructors already tested
        // once in Awake.
        CheckValiablePlaceToEatByCollision();
    }

    /// <summary>
    /// Registers as a food source and only then runs the base OnEnable; while AnimalsManager does
    /// not exist yet, it re-invokes itself every 0.1 s until it does.
    /// </summary>
    protected override void OnEnable()
    {
        if (AnimalsManager.Instance != null)
        {
            AnimalsManager.Instance.AddSourceFood(this);
            base.OnEnable();
        }
        else
        {
            Invoke("OnEnable", 0.1f);
        }
    }   
    
    /// <summary>
    /// Mirrors OnEnable: unregisters, or retries every 0.1 s until the manager exists.
    /// </summary>
    protected override void OnDisable()
    {
        if (AnimalsManager.Instance != null)
        {
            AnimalsManager.Instance.RemoveSourceFood(this);
            base.OnDisable();
        }
        else
        {
            Invoke("OnDisable", 0.1f);
        }
    }
    void OnCollisionEnter(Collision collision)
    {

        if(m_bAcceptThrownStuff)
        {
            Item targetItem = collision.collider.GetComponent<Item>();
            if (targetItem != null)
            {
                Process(targetItem);
            }
        }

    }


    /// <summary>
    /// Stores one thrown item. It rejects foods not in PlaceAbleFood and items that would pass
    /// FoodLimit, then prefers a container already holding that food, otherwise the first
    /// completely empty one; if neither exists the item is left alone. Example: limit 100, current
    /// size 95, item size 10 gives space 5, which is less than 10, so the item is rejected.
    /// </summary>
    void Process(Item item)
    {
        if (!IsItemAvaible(item.ItemData))
            return;

        float haveSpace = FoodLimit - GetCurrentSize();
        float targetSize = item.ItemData.Size;

        if (haveSpace < targetSize)
            return;

        
        foreach (ItemContainer itemContainer in _itemContainers)
        {
            if (itemContainer.GetNumberOfItems(item.ItemData) > 0)
            {
                itemContainer.AddItemsFromData(item.ItemData,1);
                Destroy(item.gameObject);
                SpawnDestroyFX(item.ItemData);
                return;
            }     
        }

        foreach (ItemContainer itemContainer in _itemContainers)
        {
            if (itemContainer.GetNumberOfAllItems()==0)
            {
                itemContainer.AddItemsFromData(item.ItemData, 1);
                Destroy(item.gameObject);
                SpawnDestroyFX(item.ItemData);
                return;
            }
        }
    }

    /// <summary>
    /// Spawns the matching effect, or the default one, and plays a random clip; during the cooldown
    /// nothing happens, so a burst of thrown items yields at most one effect per 0.5 s.
    /// </summary>
    void SpawnDestroyFX(ItemData destroyed)
    {
        if (m_fDestroyFXCooldown > 0) return;

        var name = "DestroyFX_" + destroyed.name;
        foreach (var destroyFX in m_DestroyFXs)
        {
            if(destroyFX.name == name)
            {
                var powderFX = GameObject.Instantiate(destroyFX);
                powderFX.transform.position = m_tFXSpawnPoint.position;

                Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
                m_fDestroyFXCooldown = .5f;
                return;
            }

        }

        var defaultFX = GameObject.Instantiate(m_DestroyFXDefault);
        defaultFX.transform.position = m_tFXSpawnPoint.position;



        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acDestroyClips[UnityEngine.Random.Range(0, m_acDestroyClips.Length)]);
        m_fDestroyFXCooldown = .5f;
    }

    /// <summary>
    /// Removes food until the taken energy reaches a target and returns that energy. The target is
    /// maxHunger / 5, or maxHunger / 1.5 when eatAllInOne. Containers are scanned in order, adding
    /// one item's Energy at a time. Example: maxHunger 50 gives target 10; items worth 4 each add
    /// up to 4, 8, 12, so three items are taken and 12 is returned. If the stock runs out first,
    /// the smaller sum is returned. It also sets the feeding block for 3 s.
    /// </summary>
    public float Eat(float maxHunger , bool eatAllInOne = false)
    {
        _timeLeftGivingFood = _timerGivingFood;
        BlockGivingFood = true;

        float foodTogive = maxHunger/5;

        if(eatAllInOne)
        {
            foodTogive = maxHunger / 1.5f;
        }


        float energy = 0;

        // Maps container index to the number of items to remove from that container.
        Dictionary<int, int> remoItems = new Dictionary<int, int>();

        for (int i = 0; i < _itemContainers.Count; i++)
        {
            foreach (var listItems in _itemContainers[i].ContainedItems)
            {

                int numberOfItem = 0;
                for (int j = 0; j < listItems.Value; j++)
                {
                    energy += listItems.Key.ItemData.NutritionValues.Energy;
                    numberOfItem++;
                    if (energy >= foodTogive) break;
                }
                remoItems.Add(i, numberOfItem);
                if (energy >= foodTogive) break;
            }

            if (energy >= foodTogive) break;
        }


        // Removal runs after the scan so no ContainedItems dictionary changes while it is being
        // enumerated; each container removes its count from its first stored item type.
        foreach (var removKeyValuePair in remoItems)
        {
            var remoCtr = _itemContainers[removKeyValuePair.Key];
            Debug.Log("Remove item: " + remoCtr.GetFirstItemDataFromDictionary().Name +" ,value: " + removKeyValuePair.Value);
            remoCtr.RemoveItemsByData(remoCtr.GetFirstItemDataFromDictionary(), removKeyValuePair.Value);
        }

        Debug.Log("Eaten: " + energy);

        return energy;
    }

    /// <summary>
    /// True if at least one spot is neither claimed nor blocked by a placement collider.
    /// </summary>
    public bool CheckVaiablePositions()
    {
        foreach (var pos in _posToEat)
        {
            if (pos.IsAvaible())
                return true;
        }

        return false;
    }

    /// <summary>
    /// With no containers at all this returns true.
    /// </summary>
    public bool IsEmpty()
    {
        bool result = true;
        foreach(var itemCtr in ItemContainers)
        {
            if (!itemCtr.IsEmpty())
            {
                result = false;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Example: size 40 with limit 100 gives 0.4; size 120 is clamped to 1.
    /// </summary>
    private float NormalizedAmountOfFood()
    {
        float normalized = GetCurrentSize() / _foodLimit;
        return Mathf.Clamp01(normalized);
    }

    /// <summary>
    /// The result is in the same size units as FoodLimit and ItemData.Size.
    /// </summary>
    public float GetCurrentSize()
    {
        float result = 0;

        foreach (ItemContainer itemCtr in ItemContainers)
        {
            result += itemCtr.GetTotalSpace();
        }

        return result;
    }



    /// <summary>
    /// Starts at -1 so the first Tick always evaluates the graphics.
    /// </summary>
    float _lastNomralizedSize = -1;
	public override void Tick()
	{
        base.Tick();

        UpdateKinematic();
        UpdateVisuals();
       



        // The timer may keep falling below zero; what matters is only that it has passed zero
        // since the last Eat.
        _timeLeftGivingFood -= Time.deltaTime;

        if(_timeLeftGivingFood<0)
        {
            BlockGivingFood = false;
        }


        if (m_fDestroyFXCooldown > 0)
        {
            m_fDestroyFXCooldown -= Time.deltaTime;
        }
        UpdateDebug();
    }

    /// <summary>
    /// Picks the highest index i whose threshold i / Count is at or below the fill ratio, but moves
    /// index 0 to 1 while any food remains, so index 0 shows only when empty. Example with 4
    /// graphics (thresholds 0, 0.25, 0.5, 0.75): ratio 0.6 gives 2, ratio 0.1 gives 0 then 1, ratio
    /// 1 gives 3. It does nothing when the ratio has not changed.
    /// </summary>
    void UpdateVisuals()
    {
        float normalized = NormalizedAmountOfFood();
        int GFXCount = _graphicGO.Count;
        int newGraphic = -1;
        float division = 1f / GFXCount;

        if(normalized == _lastNomralizedSize)
        {
            return;
        }
        _lastNomralizedSize = normalized;

        for (int i = GFXCount - 1; i >= 0; i--)
        {
            float changePoint = i * division;
            if (normalized >= changePoint)
            {
                newGraphic = i;
                break;
            }
        }

        if (normalized > 0 && newGraphic == 0)
        {
            newGraphic = 1;
        }

        if (_currentGraphic != newGraphic)
        {
            _currentGraphic = newGraphic;
            for (int i = 0; i < GFXCount; i++)
            {
                var go = _graphicGO[i];

                if (i == newGraphic)
                {
                    go.SetActive(true);
                }
                else
                {
                    go.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// While the body is not kinematic, every few frames it unregisters as a food source and casts
    /// 1.2 units down from 1 unit above its pivot onto terrain. If the surface normal is within
    /// about 45 degrees of the container's up axis (dot above 0.7), it freezes the body, registers
    /// again and re-tests its spots. While kinematic, it only re-tests the spots at random
    /// intervals.
    /// </summary>
    private void UpdateKinematic()
    {
        if (!Rigidbody.isKinematic)
        {
            if (Time.frameCount % _frameCheckActive == 0)
            {
                AnimalsManager.Instance?.RemoveSourceFood(this);

                Vector3 upOffset = new Vector3(0, 1, 0);
                Ray ray = new Ray(this.transform.position + upOffset, Vector3.down);
				if (Physics.Raycast(ray, out RaycastHit hit, 1.2f, Utils.ms_iLayerMask_Terrain))
				{
					if(Vector3.Dot(this.transform.up, hit.normal) > 0.7f)
					{
						Rigidbody.isKinematic = true;
						AnimalsManager.Instance?.AddSourceFood(this);
						CheckValiablePlaceToEatByCollision();
					}
				}
                _frameCheckActive = UnityEngine.Random.Range(30, 200);
            }
        }
        else
        {
            if (Time.frameCount % _frameCheckCollisions == 0)
            {
                _frameCheckCollisions = UnityEngine.Random.Range(100, 400);
                CheckValiablePlaceToEatByCollision();
            }
        }
    }

    void UpdateDebug()
    {
        if (!_updateDebug)
            return;

        _debug?.UpdateAnimalType(_animals);
        _debug?.UpdateCurrentFood(ItemContainers);
        _debug?.UpdateCurrentSize(ItemContainers);
    }

    private void CheckValiablePlaceToEatByCollision()
    {
        foreach (var pos in _posToEat)
        {
            pos.CheckCollision();
        }
    }

    /// <summary>
    /// Builds both lists only while no container exists yet, so Awake, save and load can all call
    /// it; spots come from the children of _positionsToEat and containers from
    /// _itemContainerTransforms.
    /// </summary>
    private void GeneRateItemContainers()
    {
        if (_itemContainers.Count > 0) return;

        foreach (Transform tr in _positionsToEat)
        {
            _posToEat.Add(new PositionToEat(tr, this, _colliderBoxSize, _colliderBoxOffsetZ));
        }

        foreach(var trContainer in _itemContainerTransforms)
        {
            var cont = new ItemContainer(trContainer, false);
            _itemContainers.Add(cont);
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        // Frees every spot and re-tests it for blocking colliders.
        ResetAllPositions();

    }
	public void OpenUI()
	{
		GUIManager.Instance.OpenAnimalFoodContainer(this);
	}

	/// <summary>
	/// Claims the first free spot for go and returns its transform, or null when none is free;
	/// spots are released only through ResetAllPositions.
	/// </summary>
	public Transform GetPositionToEat(GameObject go)
    {
        foreach (PositionToEat posToEat in _posToEat)
        {
            if (posToEat.IsAvaible())
            {
                posToEat.MakeTaken(go);
                return posToEat.GetTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// Each food is added once even when several animals list it.
    /// </summary>
    private void BuildListOfAvaibleFood()
    {
        foreach (var animal in _animals)
        {
            var aiAnimal = animal.GetComponent<AIAnimal2_0>();
            foreach (var food in aiAnimal.FavouriteFood)
            {
                if (!PlaceAbleFood.Contains(food))
                {
                    PlaceAbleFood.Add(food);
                }
            }
        }

        _debug?.UpdateFoodType(PlaceAbleFood);
    }

    /// <summary>
    /// Check if item can be put in container
    /// </summary>
    /// <param name="itemData"></param>
    /// <returns>true if item can be put in container</returns>
    public bool IsItemAvaible(ItemData itemData)
    {
        return PlaceAbleFood.Contains(itemData);
    }

    /// <summary>
    /// Moves every container's contents into the player's inventory, then clears each container.
    /// </summary>
    public override void EmptyMultipleContainersWhenPickUp()
    {
        base.EmptyMultipleContainersWhenPickUp();

        foreach (var container in ItemContainers)
        {
            Player.Instance.Inventory.AddItemsFromContainer(container);
            container.RemoveAllItems();
        }
    }

    public PositionToEat PosToEatByAnimal(GameObject animal)
    {
        foreach (var pos in _posToEat)
        {
            if (pos.Animal == animal)
                return pos;
        }

        return null;
    }

    public void ResetAllPositions()
    {
        foreach (var pos in _posToEat)
        {
            pos.Reset();
        }
    }

    /// <summary>
    /// Sleeping frees every spot, so animals must ask for a spot again afterwards.
    /// </summary>
    public void OnSleep(bool bInBed)
    {
        ResetAllPositions();
    }

    public void OnGetUp() { }
    public void OnSit() { }

    public override void GetInteractions(List<Interaction> list)
    {
        base.GetInteractions(list);
        // Index 0 makes putting food the first listed interaction.
        list.Insert(0, _putFood);
    }
    #region Save/Load

    /// <summary>
    /// Joins each container's content string with '^', one segment per container in list order, and
    /// strips the trailing '^' left by the loop; for example, segments a and b give "a^b".
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string result = null;
        GeneRateItemContainers();

        foreach (var container in ItemContainers)
        {
            result += container.GetContentInfoInString() + "^";
        }

        result = result.Remove(result.Length-1, 1);

        return result;
    }

    /// <summary>
    /// Segment i goes to container i, so the container count and order must match those at save
    /// time; the containers are built first so they exist even if this runs before Awake. Returns
    /// null.
    /// </summary>
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        GeneRateItemContainers();
        string[] cArr = info.Split('^');


        for (int i = 0; i < _itemContainers.Count; i++)
        {
            _itemContainers[i].SetContainerWithString(cArr[i]);
        }
        return null;
    }
    #endregion
}
