/*
 * Keeps wild and farm animals in the scene. Wild species are pre-instantiated as inactive children
 * of per-species bufor Transforms, activated near forest cells around the player, and parked again
 * once far away. Awake builds the bufors and a Type-to-list registry of active animals. Update
 * tracks the player's grid cell to claim and release up to 15 forest spawn slots, returns distant
 * animals to their bufors and derives IsNight from the clock. Start wires day events that respawn
 * crows around HomePosition and groups forest cells into Forests after a short delay; sleep
 * requests queued during a frame are resolved in LateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimalsManager : MonoBehaviour, IOnPlayerSleepListener, ISaveManager, ITimeHasChangedListener
{
    /// <summary>
    /// Assigned in Awake only when _turnOff is false; with _turnOff set this manager never
    /// registers itself here.
    /// </summary>
    public static AnimalsManager Instance { get; set; }
    /// <summary>
    /// Recomputed every frame by CheckDarkness from the clock hour, except while the post-load
    /// countdown runs, when the value restored by LoadInformation is kept; also written into the
    /// save string.
    /// </summary>
    public bool IsNight { get; private set; } = false;

    [SerializeField] private bool _turnOff;

    /// <summary>
    /// The four invisible walls bound the spawn area: ActivateAnimalViaPositionSpawner rejects
    /// positions closer than DistanceRequiredFromHomeToBeIndependent to any of them, using x for
    /// west and east and z for south and north.
    /// </summary>
    [SerializeField] private Transform _invisWallN;
    [SerializeField] private Transform _invisWallS;
    [SerializeField] private Transform _invisWallE;
    [SerializeField] private Transform _invisWallW;

    /// <summary>
    /// Handed to HardResetAnimalManager in Awake; the getter exposes the same list instance.
    /// </summary>
    [SerializeField] private List<Transform> _hardResetPositions = new List<Transform>();
    private HardResetAnimalManager _hardResetAnimalManager;
    public bool TurnOff { get { return _turnOff; } }
    public List<Transform> HardResetPositions { get { return _hardResetPositions; } }
    public HardResetAnimalManager HardResetAnimalManager { get { return _hardResetAnimalManager; } }


    [SerializeField] private TimeSlicerAnimals _timeSlicerAnimals;

    /// <summary>
    /// Number of crows released around HomePosition by each initial spawn.
    /// </summary>
    [Header("How many animals:")]
    [SerializeField] private int _initCrows = 10;

    /// <summary>
    /// Parents that hold the inactive, pre-instantiated wild animals of one species each;
    /// InitBuforInfo pairs each with its AI type and name. Normal animals are kept at the first
    /// child index and special ones at the end.
    /// </summary>
    [Header("Transforms Bufor")]
    [SerializeField] private Transform _buforBoar;
    [SerializeField] private Transform _buforRabbit;
    [SerializeField] private Transform _buforCrow;
    [SerializeField] private Transform _buforStag;
    [SerializeField] private Transform _buforDoe;
    [SerializeField] private Transform _buforFox;

    /// <summary>
    /// Looked up by exact NameOfAnimal in ReturnAnimalByName; the bufor names "boar", "crow",
    /// "stag", "doe" and "fox" must each have an entry for their bufors to be filled with a prefab.
    /// </summary>
    [Header("Animal Prefabs")]
    [SerializeField] private List<AnimalInfoPossibleToSpawn> _animalsPossibleSpawn = new List<AnimalInfoPossibleToSpawn>();

    /// <summary>
    /// Matched by GameObject name against a bufor's SpecialName in AddAnimalToBufor.
    /// </summary>
    [Header("Special Animals")]
    [SerializeField] private List<GameObject> _specialAnimalPrefabs = new List<GameObject>();

    /// <summary>
    /// Holds five entries (boar, crow, stag, doe, fox). Lookups by Type use List.Find, which for a
    /// struct list returns a default BuforInfo with a null BuforTransform when nothing matches.
    /// </summary>
    private List<BuforInfo> _buforTransforms;
    public List<AnimalInfoPossibleToSpawn> AnimalsPossibleSpawn { get { return _animalsPossibleSpawn; } }

    [Header(" ")]
    [Header("Demo: ")]
    [SerializeField] private Transform _day5;
    /// <summary>
    /// Parent for every activated wild animal; both activation paths reparent here with the world
    /// position kept.
    /// </summary>
    [SerializeField] private Transform _animalsEmpty;
    /// <summary>
    /// Found as a child named HomePosition in Awake; used as the center for home crow spawns and
    /// assigned to CenterOfBirdMovement of every activated animal.
    /// </summary>
    private Transform _homePosition;
    public Transform HomePosition { get { return _homePosition; } }

    /// <summary>
    /// Per-species lists of active animals; InitActiveLists registers each under its AI type in
    /// _animalActiveLists, and AddAnimalToBase and RemoveAnimalFromBase edit them through that
    /// dictionary.
    /// </summary>
    public List<GameObject> ListActiveBoars { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveRabbits { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveCrows { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveStag { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveDoe { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveFox { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveBears { get; private set; } = new List<GameObject>();
    public List<GameObject> ListActiveStorks { get; private set; } = new List<GameObject>();
    private List<GameObject> _listActiveHorses = new List<GameObject>();
    /// <summary>
    /// Shared by AIPig and AIFluffy in _animalActiveLists, so it holds both kinds.
    /// </summary>
    private List<GameObject> _listActivePigs = new List<GameObject>();
    /// <summary>
    /// Rectangles on the XZ plane tested by CheckPositionIsOnlyForPig; Awake adds the single entry.
    /// </summary>
    public List<PlaceForPigInfo> PlacesForPig { get; private set; } = new List<PlaceForPigInfo>();
    private List<GameObject> _listActiveChickens = new List<GameObject>();
    private List<GameObject> _listActiveCows = new List<GameObject>();
    private List<GameObject> _listActiveGoats = new List<GameObject>();
    private List<GameObject> _listOfSheeps = new List<GameObject>();
    private List<GameObject> _listOfDogs = new List<GameObject>();
    private List<GameObject> _listOfCats = new List<GameObject>();
    /// <summary>
    /// Keyed by the exact runtime type of an animal's AIAnimal2_0 component; the indexer throws
    /// KeyNotFoundException for a type not added in InitActiveLists.
    /// </summary>
    private Dictionary<Type, List<GameObject>> _animalActiveLists = new Dictionary<Type, List<GameObject>>();
    public List<GameObject> GetLisOfActivesChikens { get { return _listActiveChickens; } }
    public Dictionary<Type, List<GameObject>> GetAnimalActiveLists { get { return _animalActiveLists; } }


    /// <summary>
    /// Created in Awake; AddScaryPointToList keeps it free of duplicates.
    /// </summary>
    public List<ScaryPoint> ScaryPoints { get; private set; }

    /// <summary>
    /// Fixed set of 15 slots filled in Awake; a BiomID of -1 marks a free slot that
    /// FindFreeSpawnPositionAndSetPosition may claim.
    /// </summary>
    private List<SpawnPositionBiom> _spawnPositions = new List<SpawnPositionBiom>();
    /// <summary>
    /// Initial BiomPosition given to every slot in Awake.
    /// </summary>
    private Vector3 _nullVector = new Vector3(-9999, -9999, -9999);
    /// <summary>
    /// Fixed 200 slots of animals waiting to leave the player's view; a null entry is free.
    /// </summary>
    private GameObject[] _animalsReturnToBufor = new GameObject[200];

    private TrapManager _trapManager {  get; set; }
    public TrapManager GetTrapManager { get { return _trapManager; } }

    public bool StayStill { get; private set; }
    /// <summary>
    /// Cleared every night by CheckDarkness, so a daytime frame on Day05 triggers one more initial
    /// spawn.
    /// </summary>
    bool _initialSpawnDone { get; set; } = false;

    private List<AnimalFoodContainer> _animalFoodsContainers = new List<AnimalFoodContainer>();
    public List<AnimalFoodContainer> AnimalFoodContainers { get { return _animalFoodsContainers; } }
    private List<PlaceToSleep> _placesToSleep = new List<PlaceToSleep>();
    public List<PlaceToSleep> PlacesToSleep { get { return _placesToSleep; } }
    public bool GetBlockSleeping { get { return _blockSleeping; } }
    /// <summary>
    /// Filled by SendPlaceToSleepRequest and drained in LateUpdate.
    /// </summary>
    private List<AIAnimal2_0> _placeToSleepRequests = new List<AIAnimal2_0>();

    [SerializeField] private Transform _fluffyPlace;
    [Header("Fluffy")]
    [SerializeField] private AIFluffy _aiFluffy;

    private SquareGrid _currentCell;
    private BiomCellScriptableObject _forestBiom;
    private WorldItemsManager _worldItemsManager;

    public System.ValueTuple<int, int> LoadedSeasonID { get; set; } = new(-1, -1);

    [Header("Birds")]
    public List<PlaceForBirds> BirdsSeats = new List<PlaceForBirds>();
    public List<Forest> Forests = new List<Forest>();

    [Header("Debug")]
    [SerializeField] private bool _debugMode = false;
    [TextArea(10, 100)]
    [SerializeField] private string _debugText;

    private AnimalsBreedingManager _animalsBreedings;
    public AnimalsBreedingManager AnimalsBreedingManager { get { return _animalsBreedings; } }

    /// <summary>
    /// Number of normal animals each bufor is filled to in Awake and topped up to after
    /// DeactivateAllAnimalsFromList or a sleep in bed; ShowCurrentCellInfo also uses it as its
    /// frame period.
    /// </summary>
    private const int _numberOfObjectsInBufor = 60;

    /// <summary>
    /// Special animals added per bufor that has a SpecialName, at init and on refill.
    /// </summary>
    private const int _numberOfRareAnimalsPerBufor = 6;

    private Player _player; //Player Instance
    private TimeController _timeController;

    /// <summary>
    /// Margin in world units kept from every invisible wall when spawning wild animals.
    /// </summary>
    public const float DistanceRequiredFromHomeToBeIndependent = 50;

    /// <summary>
    /// When true, SaveInformation inserts extra text between the two fields, so the second one no
    /// longer parses as a bool on load.
    /// </summary>
    bool _forceErrorInSaveFile = false;
    public bool SetForceErrorInSaveFile { set { _forceErrorInSaveFile = value; } }




    /// <summary>
    /// Setting _turnOff skips all setup, Instance included, and disables the component so Start and
    /// Update do not use managers that were never created.
    /// </summary>
    private void Awake()
    {
        if (_turnOff)
        {
            enabled = false;
            return;
        }

        Instance = this;
        _trapManager = new TrapManager();
        ScaryPoints = new List<ScaryPoint>();
        _homePosition = transform.Find("HomePosition");
        // InitBuforInfo must run before InitBufor, which iterates _buforTransforms, and
        // InitActiveLists before the breeding manager's coroutine receives _animalActiveLists.
        InitBuforInfo();
        InitActiveLists();
        _animalsBreedings = new AnimalsBreedingManager();
        StartCoroutine(_animalsBreedings.DelayedSetup(_animalActiveLists));
        // Instantiates 60 normal animals in each of the five bufors plus 6 special ones for boar,
        // stag and fox: 60*5 + 6*3 = 318 inactive objects.
        InitBufor(_numberOfObjectsInBufor);

        // Preallocates the 15 spawner slots that CurrentCellUpdate hands out; a 16th forest cell
        // in view finds no free slot and only logs an error.
        for(int i = 0; i < 15; i++)
        {
            _spawnPositions.Add(new SpawnPositionBiom(-1, _nullVector));
        }

        // The only pig-reserved rectangle; its start is the smaller corner on both x and z, which
        // CheckPositionIsOnlyForPig relies on.
        PlacesForPig.Add(new PlaceForPigInfo(new Vector3(-306, 0, 423), new Vector3(-284, 0, 436), "House"));       //house

        _hardResetAnimalManager = new HardResetAnimalManager(_hardResetPositions);

    }

    private void Start()
    {
        // Other singletons are read here, after every Awake has run.
        _timeController = TimeController.Instance;
        _worldItemsManager = WorldItemsManager.Instance;
        _player = Player.Instance;
        // Day01 only clears crows; Day02 to Day05 each run InitialSpawn when they start.
        GameManager.Instance.Day01.OnDayStarted += ClearSkyBirds;
        GameManager.Instance.Day02.OnDayStarted += InitialSpawn;
        GameManager.Instance.Day03.OnDayStarted += InitialSpawn;
        GameManager.Instance.Day04.OnDayStarted += InitialSpawn;
        GameManager.Instance.Day05.OnDayStarted += InitialSpawn;
        // Every cell's TypeOfBiom is compared against this reference; it stays null when
        // WorldItemsManager is missing.
        _forestBiom = _worldItemsManager?.FindBiomScriptableObjectByName("Forest");

        // Each new time period resets the breeding manager's already-checked flag.
        _timeController.OnNewTimePeriod += _animalsBreedings.ResetAlreadyCkecked;

        // A fresh game unblocks sleeping at once; a loaded game keeps it blocked until PostLoad's
        // 100-frame delay ends.
        if (!SaveFileManager.StartGameFromLoad)
        {
            _blockSleeping = false;
        }
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        // FormForests and then InitForest run 0.1 s later through Invoke by method name, so
        // renaming FormForestDelay requires updating this string.
        Invoke("FormForestDelay", 0.1f);
    }

    private void FormForestDelay()
    {
        FormForests();
        InitForest();
    }

    private void Update()
    {
        // Per frame: refresh spawn slots for the player's cell, send at most one distant animal
        // back to its bufor, then update night state and day-start work.
        CurrentCellUpdate();
        CheckIfAnimalsFromReturnBuforAreInFieldOfView();
        CheckDarkness();

        // Rebuilds _debugText each frame for the inspector text area: bufor child counts with
        // special counts, then every active list with names and instance IDs, logging an error for
        // any null entry.
        if (_debugMode)
        {
            string text = null;
                text += $"Wild animals in bufors: \n";
                foreach (var buforInfo in _buforTransforms)
                {
                    text += $"name: {buforInfo.NameOfBufor}, units: {buforInfo.BuforTransform.childCount} special: {buforInfo.GetNumberOfSpecialUnits()}\n";
                }

                text += $"Animals per list of animals:\n";

                text += "\n";
                foreach (var list in _animalActiveLists)
                {
                    text += $"Type of animals: {list.Key}\n";
                    foreach (var animal in list.Value)
                    {
                        if(animal == null)
                        {
                            text += "null\n";
                            Debug.LogError($"Animals IS NULL in animals manager type of: {list.Key}");
                        }
                        else
                        {
                            text += $"{animal.name}         ID:{animal.GetInstanceID()}\n";
                        }

                    }
                    text += "\n";
                }
                _debugText = text;

        }

    }

    private void CheckDarkness()
    {
        // During the post-load countdown IsNight keeps the loaded value. Otherwise hours 0-5 and
        // 22-23 are night: 5:59 is night, 6:00 is day, 22:00 is night.
        if (!_loadingOffsetTime)
        {
            if (TimeController.Instance.CurrentDate.Hour <= 5 || TimeController.Instance.CurrentDate.Hour >= 22)
            {
                IsNight = true;
            }
            else
            {
                IsNight = false;
            }
        }

        // At night both once-per-day flags are cleared, so the first daytime frame refreshes sleep
        // places and, on Day05, spawns crows again.
        if (IsNight)
        {
            _refreshPosSleepDone = false;
            _initialSpawnDone = false;
            return;
        }

        RefreshPositionSleepUpdate();

        // While Day05 is active this respawns crows on the first daytime frame after each night,
        // in addition to the OnDayStarted subscription.
        if (!_initialSpawnDone && GameManager.Instance.Day05.gameObject.activeSelf)
        {
            InitialSpawn();
        }

    }

    private void LateUpdate()
    {
        // Requests are served in arrival order, so an earlier requester claims the nearest free
        // place first; clearing afterwards means each request is handled once.
        foreach (var animal in _placeToSleepRequests)
        {
            FindClosestPlaceToSleep(animal);
        }
        _placeToSleepRequests.Clear();
    }

    /// <summary>
    /// Hours 0-5 mark every active crow's AICrowV2 as night and other hours clear it; every entry
    /// in ListActiveCrows must carry AICrowV2.
    /// </summary>
    private void ControllNumberOfCrowsUpdate()
    {
        DateTime date = _timeController.CurrentDate;
        int hour = date.Hour;
        if (hour >= 0 && hour < 6)
        {
            foreach (var item in ListActiveCrows)
            {
                item.GetComponent<AICrowV2>().IsNight = true;
            }
        }
        else
        {
            foreach (var item in ListActiveCrows)
            {
                item.GetComponent<AICrowV2>().IsNight = false;
            }
        }
    }

    /// <summary>
    /// Spawns one wild animal of g's type near a spawner slot. The order is: forest cap check, a
    /// 1-in-randomRange roll (Range(0, 6) gives 0-5, so 1 in 6 by default), a terrain position
    /// within ±10 of the slot, then the wall margin. Only then is an animal taken from the bufor,
    /// so a failed roll or position leaves the bufor untouched.
    /// </summary>
    public void ActivateAnimalViaPositionSpawner(GameObject g, SpawnPositionBiom spawnPositionBiom, int randomRange = 6)
    {
        int forestID = spawnPositionBiom.GetForestIDByCellID();
        Type t = g.GetComponent<AIAnimal2_0>().GetType();
        // The forest is found from the slot's cell; a full forest logs and skips.
        if (!Forests[forestID].CheckSpaceForTypeOfAnimal(t))
        {
            Debug.Log($"Too much animal in forestID: {forestID} of type: {t}");
            return;
        }
        int chance = UnityEngine.Random.Range(0, randomRange);
        if (chance == 0)
        {
            Vector3 pos = RandomizePositionToSpawn(spawnPositionBiom.BiomPosition);
            // Vector3.zero is the failure value of RandomizePositionToSpawn: either no terrain was
            // hit or a WorldItemsException surface lies under the point.
            if(pos == Vector3.zero)
            {
                return;
            }

            // Example: with the west wall at x = -500 the spawn x must be at least -450; a point
            // at -470 is dropped.
            if (pos.x < _invisWallW.position.x + DistanceRequiredFromHomeToBeIndependent ||
                pos.x > _invisWallE.position.x - DistanceRequiredFromHomeToBeIndependent ||
                pos.z < _invisWallS.position.z + DistanceRequiredFromHomeToBeIndependent ||
                pos.z > _invisWallN.position.z - DistanceRequiredFromHomeToBeIndependent)
            {
                return;
            }
            GameObject g2 = ActivateAnimalFromBufor(g);
            g2.transform.SetPositionAndRotation(pos, Quaternion.identity);
            // SetParent with worldPositionStays true keeps the position just set.
            g2.transform.SetParent(_animalsEmpty, true);
            var _aiAnimal2_0 = g2.GetComponent<AIAnimal2_0>();
            _aiAnimal2_0.CenterOfBirdMovement = HomePosition;
            // A random yaw replaces the identity rotation set above.
            float rotate = UnityEngine.Random.Range(-180f, 180f);
            g2.transform.rotation = Quaternion.Euler(new Vector3(0, rotate, 0));

            // ResetAnimal runs after placement and rotation.
            _aiAnimal2_0.ResetAnimal();

            if (spawnPositionBiom != null)
            {
                // Records the animal in the slot's first empty entry and only then counts it
                // against the forest cap; with no empty entry the animal stays active but is
                // neither recorded nor counted.
                for (int i = 0; i < spawnPositionBiom.SpawnedAnimals.Length; i++)
                {
                    if (spawnPositionBiom.SpawnedAnimals[i] == null)
                    {
                        spawnPositionBiom.SpawnedAnimals[i] = g2;
                        Forests[forestID].AddAnimalToCurrentNumber(t);
                        return;
                    }
                }
                Debug.LogError("No more space in spawned animals");
            }
        }
    }

    /// <summary>
    /// Counts hat-wearing animals among cows, pigs (including AIFluffy, which shares the pig list),
    /// horses, goats and sheep; chickens, dogs, cats and the wild lists are not checked.
    /// </summary>
    public int CheckHowManyAnimalsHasHats()
    {
        int count = 0;
        for (int i = 0; i < _listActiveCows.Count; i++)
        {
            if (_listActiveCows[i].GetComponent<AIAnimal2_0>().GetItemHat)
            {
                count++;
            }
        }
        for (int i = 0; i < _listActivePigs.Count; i++)
        {
            if (_listActivePigs[i].GetComponent<AIAnimal2_0>().GetItemHat)
            {
                count++;
            }
        }
        for (int i = 0; i < _listActiveHorses.Count; i++)
        {
            if (_listActiveHorses[i].GetComponent<AIAnimal2_0>().GetItemHat)
            {
                count++;
            }
        }
        for (int i = 0; i < _listActiveGoats.Count; i++)
        {
            if (_listActiveGoats[i].GetComponent<AIAnimal2_0>().GetItemHat)
            {
                count++;
            }
        }
        for (int i = 0; i < _listOfSheeps.Count; i++)
        {
            if (_listOfSheeps[i].GetComponent<AIAnimal2_0>().GetItemHat)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Parks every animal of one list in the bufor of the first entry's type and empties the list,
    /// then tops that bufor back up to 60 children. Example: 45 children after parking gives k = 15
    /// new normal animals, while 70 children adds none. Null entries are skipped.
    /// </summary>
    private void DeactivateAllAnimalsFromList(List<GameObject> list)
    {
        if (list.Count == 0)
        {
            return;
        }
        // Every entry is taken to share the first entry's type, since only one bufor is looked up.
        Type t = list[0].GetComponent<AIAnimal2_0>().GetType();
        Transform bufor = null;
        bool find = false;
        for (int i = list.Count - 1; i >= 0; i--)
        {
            GameObject animal = list[i];
            if (animal == null)
            {
                continue;
            }
            if (!find)
            {
                // The bufor is looked up once, at the first non-null animal.
                bufor = _buforTransforms.Find(x => x.TypeOfBufor == t).BuforTransform;
                find = true;
            }
            animal.SetActive(false);
            animal.transform.SetParent(bufor, false);
        }
        list.Clear();
        int k = _numberOfObjectsInBufor - bufor.childCount;
        if (k <= 0)
        {
            return;
        }
        for (int i = 0; i < k; i++)
        {
            AddAnimalToBufor(_buforTransforms.Find(x => x.BuforTransform == bufor), null);
        }
    }

    /// <summary>
    /// Picks a random point within ±30 on x and z of HomePosition (home true) or of the world
    /// origin (home false), then casts 2000 units down from y = 1000 onto the Terrain layer.
    /// Returns the hit point, or Vector3.zero when nothing is hit.
    /// </summary>
    private Vector3 RandomizePositionToSpawn(bool home)
    {
        Vector3 vec = Vector3.zero;
        Vector3 pos = Vector3.zero;

        if (home)
        {
            pos = _homePosition.position;
            pos[0] = pos[0] + UnityEngine.Random.Range(-30f, 30f);
            pos[2] = pos[2] + UnityEngine.Random.Range(-30f, 30f);
            pos[1] = 1000;
        }
        else
        {
            pos[0] = pos[0] + UnityEngine.Random.Range(-30f, 30f);
            pos[2] = pos[2] + UnityEngine.Random.Range(-30f, 30f);
            pos[1] = 1000;
        }

        Ray ray = new Ray(pos, Vector3.down);
        LayerMask layer = LayerMask.GetMask("Terrain");
        if (Physics.Raycast(ray, out RaycastHit hit, 2000f, layer))
        {
            vec = hit.point;
        }

        return vec;
    }

    /// <summary>
    /// Same downward terrain test around the given point, but over a ±10 square, and with a prior
    /// raycast against the WorldItemsException layer, triggers included.
    /// </summary>
    private Vector3 RandomizePositionToSpawn(Vector3 animalPosAround)
    {
        Vector3 pos = animalPosAround;
        float forestPlaceAround = 10;
        pos[0] = pos[0] + UnityEngine.Random.Range(-forestPlaceAround, +forestPlaceAround);
        pos[2] = pos[2] + UnityEngine.Random.Range(-forestPlaceAround, +forestPlaceAround);
        pos[1] = 1000;

        Ray ray = new Ray(pos, Vector3.down);
        LayerMask layer = LayerMask.GetMask("Terrain");
        LayerMask layerWorldItem = LayerMask.GetMask("WorldItemsException");
        //nie pozwalam spawnowac na worldItems (przystanki itp)
        if (Physics.Raycast(ray, out RaycastHit worldItemHit, 2000f, layerWorldItem, QueryTriggerInteraction.Collide))
        {
            // Rejecting here means a point over such an object fails even when terrain lies below
            // it.
            pos = Vector3.zero;
            return pos;
        }
        if (Physics.Raycast(ray, out RaycastHit hit, 2000f, layer))
        {
            pos = hit.point;
        }
        else
            pos = Vector3.zero;

        return pos;
    }

    /// <summary>
    /// Each AI type maps to the list that AddAnimalToBase fills; AIFluffy and AIPig share one list.
    /// Dictionary.Add throws on a duplicate key, so this runs once, from Awake.
    /// </summary>
    private void InitActiveLists()
    {
        _animalActiveLists.Add(typeof(AIBoarV2), ListActiveBoars);
        _animalActiveLists.Add(typeof(AIRabbit), ListActiveRabbits);
        _animalActiveLists.Add(typeof(AICrowV2), ListActiveCrows);
        _animalActiveLists.Add(typeof(AIDeer), ListActiveStag);
        _animalActiveLists.Add(typeof(AIDoe), ListActiveDoe);
        _animalActiveLists.Add(typeof(AIFox), ListActiveFox);
        _animalActiveLists.Add(typeof(AIBear), ListActiveBears);
        _animalActiveLists.Add(typeof(AIStork), ListActiveStorks);
        _animalActiveLists.Add(typeof(AIHorseV2_0), _listActiveHorses);
        _animalActiveLists.Add(typeof(AIFluffy), _listActivePigs);
        _animalActiveLists.Add(typeof(AIPig), _listActivePigs);
        _animalActiveLists.Add(typeof(AIChickenV2), _listActiveChickens);
        _animalActiveLists.Add(typeof(AICowV2_0), _listActiveCows);
        _animalActiveLists.Add(typeof(AIGoat), _listActiveGoats);
        _animalActiveLists.Add(typeof(AISheep), _listOfSheeps);
        _animalActiveLists.Add(typeof(AIDog), _listOfDogs);
        _animalActiveLists.Add(typeof(AICat), _listOfCats);
    }

    /// <summary>
    /// Keeps spawner slots in step with the player's cell. The current cell and each neighbour that
    /// is a forest cell without a slot claims a free one; then every claimed slot whose BiomID is
    /// neither the current cell nor a neighbour is reset. Free slots (BiomID -1) are never reset.
    /// </summary>
    private void CurrentCellUpdate()
    {
        _currentCell = _worldItemsManager != null ? _worldItemsManager.CurrentCell : null;
        if (_currentCell == null)
        {
            return;
        }
        if (_currentCell.TypeOfBiom == _forestBiom && !_spawnPositions.Exists(x => x.BiomID == _currentCell.ID))
        {
            FindFreeSpawnPositionAndSetPosition(_currentCell.ID, _currentCell.Center);
        }
        foreach (SquareGrid cell in _currentCell.NeighbourCells)
        {
            if (cell.TypeOfBiom == _forestBiom && !_spawnPositions.Exists(x => x.BiomID == cell.ID))
            {
                FindFreeSpawnPositionAndSetPosition(cell.ID, cell.Center);
            }
        }
        // Indices are collected first and the slots are reset after the loop, not removed, so the
        // list keeps its 15 entries.
        List<int> indexToRemove = new List<int>();
        foreach (SpawnPositionBiom item in _spawnPositions)
        {
            bool find = false;
            if (_currentCell.ID == item.BiomID)
            {
                find = true;
            }
            else
            {
                foreach (SquareGrid x in _currentCell.NeighbourCells)
                {
                    if (x.ID == item.BiomID)
                    {
                        find = true;
                        break;
                    }
                }
            }
            if (!find && item.BiomID != -1)
            {
                indexToRemove.Add(_spawnPositions.IndexOf(item));
            }
        }
        foreach (int i in indexToRemove)
        {
            _spawnPositions[i].ResetSpawner();
        }
    }

    /// <summary>
    /// Claims the first free slot by setting its cell ID and center, then activates it. With all 15
    /// taken the cell gets no spawner, and CurrentCellUpdate tries again on the next frame.
    /// </summary>
    private void FindFreeSpawnPositionAndSetPosition(int cellID, Vector3 pos)
    {
        for (int i = 0; i < _spawnPositions.Count; i++)
        {
            if (_spawnPositions[i].BiomID == -1)
            {
                _spawnPositions[i].BiomID = cellID;
                _spawnPositions[i].BiomPosition = pos;
                _spawnPositions[i].ActivateSpawner();
                return;
            }
        }
        Debug.LogError("Animals Manager: cant find free spawn position");
    }

    /// <summary>
    /// Queues an animal to be returned once it is far from the player, in the first null slot of
    /// the 200; when all are taken the call only logs.
    /// </summary>
    public void FindFreeSpotAnimalsReturnBufor(GameObject animal)
    {
        for (int i = 0; i < _animalsReturnToBufor.Length; i++)
        {
            if (_animalsReturnToBufor[i] == null)
            {
                _animalsReturnToBufor[i] = animal;
                return;
            }
        }
        Debug.LogError("Animals Manager: no more space in animalReturnBufor");
    }

    /// <summary>
    /// Dead queued animals are dropped without being returned. A live one more than 80 units from
    /// the player is parked in its bufor and the method returns, so at most one animal goes back
    /// per frame. Example: three queued animals all 90 away take three frames.
    /// </summary>
    private void CheckIfAnimalsFromReturnBuforAreInFieldOfView()
    {
        float t = Time.realtimeSinceStartup;
        for (int i = 0; i < _animalsReturnToBufor.Length; i++)
        {
            if (_animalsReturnToBufor[i] != null)
            {
                if (_animalsReturnToBufor[i].GetComponent<AnimalHealth>().StateHealth == AIHealth.HealthState.Dead)
                {
                    _animalsReturnToBufor[i] = null;
                    continue;
                }
                if (Vector3.Distance(_player.transform.position, _animalsReturnToBufor[i].transform.position) > 80)
                {
                    ReturnAnimalToBufor(_animalsReturnToBufor[i]);
                    _animalsReturnToBufor[i] = null;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Called once from Awake with 60: each bufor gets that many normal animals, and those with a
    /// SpecialName also get 6 special ones.
    /// </summary>
    private void InitBufor(int initValue)
    {
        foreach (BuforInfo info in _buforTransforms)
        {
            for (int i = 0; i < initValue; i++)
            {
                AddAnimalToBufor(info, null);
            }
            if (!string.IsNullOrEmpty(info.SpecialName))
            {
                for (int i = 0; i < _numberOfRareAnimalsPerBufor; i++)
                {
                    AddAnimalToBufor(info, info.SpecialName);
                }
            }
        }
    }

    /// <summary>
    /// Crow and doe have no SpecialName, so they never receive special animals.
    /// </summary>
    private void InitBuforInfo()
    {
        var newList = new List<BuforInfo>()
        {
            new BuforInfo(typeof(AIBoarV2), "boar", _buforBoar, this, "BoarWhite"),
            new BuforInfo(typeof(AICrowV2), "crow", _buforCrow, this),
            new BuforInfo(typeof(AIDeer), "stag", _buforStag, this, "DeerStagWhite"),
            new BuforInfo(typeof(AIDoe), "doe", _buforDoe, this),
            new BuforInfo(typeof(AIFox), "fox", _buforFox, this, "FoxWhite"),
        };
        _buforTransforms = newList;
    }

    /// <summary>
    /// A null or empty customName instantiates the species prefab named like the bufor. Otherwise
    /// it takes the first _specialAnimalPrefabs entry whose GameObject name equals customName; g
    /// stays null when none matches.
    /// </summary>
    private void AddAnimalToBufor(BuforInfo bufor, string customName = null)
    {
        GameObject g = null;
        bool special = !string.IsNullOrEmpty(customName);
        if (!special)
        {
            g = ReturnAnimalByName(bufor.NameOfBufor);
        }
        else
        {
            foreach (var specialGO in _specialAnimalPrefabs)
            {
                if (specialGO.name == customName)
                {
                    g = specialGO;
                    break;
                }
            }
        }
        bufor.AddObjectFromPrefabToBufor(g, special);
    }

    /// <summary>
    /// Finds the bufor whose first child has g's exact AI type and activates that child. With a
    /// SpecialName, Range(0, 8) == 0 gives a 1-in-8 chance to take the last child instead, which is
    /// special when any specials remain, since they are kept at the end. The animal is reparented
    /// to _animalsEmpty keeping its world position; the caller places it.
    /// </summary>
    private GameObject ActivateAnimalFromBufor(GameObject go)
    {
        Type t = go.GetComponent<AIAnimal2_0>().GetType();
        foreach (BuforInfo bufor in _buforTransforms)
        {
            GameObject animal = bufor.BuforTransform.GetChild(0).gameObject;
            if (animal.GetComponent<AIAnimal2_0>().GetType() == t)
            {
                if (!string.IsNullOrEmpty(bufor.SpecialName) && UnityEngine.Random.Range(0, 8) == 0)
                {
                    animal = bufor.BuforTransform.GetChild(bufor.BuforTransform.childCount - 1).gameObject;
                }
                animal.SetActive(true);
                animal.transform.SetParent(_animalsEmpty, true);
                animal.GetComponent<AIAnimal2_0>().CenterOfBirdMovement = HomePosition;
                return animal;
            }
        }
        Debug.LogError("No animal in bufor: " + go.transform.name);
        return null;
    }

    /// <summary>
    /// Parks an animal: deactivates it, reparents it to its type's bufor with local values kept,
    /// and restores the order ActivateAnimalFromBufor depends on: special animals last, normal ones
    /// at index 0.
    /// </summary>
    public void ReturnAnimalToBufor(GameObject g)
    {
        Type type = g.GetComponent<AIAnimal2_0>().GetType();
        Transform bufor = _buforTransforms.Find(x => x.TypeOfBufor == type).BuforTransform;
        g.SetActive(false);
        g.transform.SetParent(bufor, false);
        if (g.GetComponent<AIAnimal2_0>().IsSpecial)
        {
            g.transform.SetAsLastSibling();
        }
        else
        {
            g.transform.SetSiblingIndex(0);
        }
    }

    /// <summary>
    /// Marks the day's spawn done at once, so CheckDarkness does not repeat it, and defers the work
    /// by 0.1 s through Invoke by name.
    /// </summary>
    private void InitialSpawn()
    {
        _initialSpawnDone = true;
        Invoke("InitialSpawnDelay", 0.1f);
    }

    /// <summary>
    /// Parks every active crow (refilling the crow bufor to 60) before releasing _initCrows new
    /// ones around HomePosition, so repeated calls don't pile up crows.
    /// </summary>
    private void InitialSpawnDelay()
    {
        DeactivateAllAnimalsFromList(ListActiveCrows);
        CloseHomeBirdSpawner(ReturnAnimalByName("crow"), _initCrows);
    }

    private void ClearSkyBirds()
    {
        DeactivateAllAnimalsFromList(ListActiveCrows);
    }

    /// <summary>
    /// With no bird seats registered yet, it retries every 0.5 s through WaitForSeats until at
    /// least one exists. Then it releases numberOfAnimals crows at home-area terrain points and
    /// sends each skyward after 0.1 s.
    /// </summary>
    private void CloseHomeBirdSpawner(GameObject g, int numberOfAnimals)
    {
        if (BirdsSeats.Count == 0)
        {
            StartCoroutine(WaitForSeats(g, numberOfAnimals));
            return;
        }

        for (int i = 0; i < numberOfAnimals; i++)
        {
            GameObject g2 = ActivateAnimalFromBufor(g);
            g2.transform.position = RandomizePositionToSpawn(true);
            g2.GetComponent<AICrowV2>().MoveToSkyWithDelay(0.1f);
        }
    }

    IEnumerator WaitForSeats(GameObject g, int i)
    {
        yield return new WaitForSeconds(0.5f);
        CloseHomeBirdSpawner(g, i);

    }

    /// <summary>
    /// Adds g once to the list registered for t; t must be a key from InitActiveLists.
    /// </summary>
    public void AddAnimalToBase(Type t, GameObject g)
    {
        List<GameObject> list = _animalActiveLists[t];
        if (!list.Contains(g))
            list.Add(g);
    }

    /// <summary>
    /// Removes g from the list registered for t if present; t must be a key from InitActiveLists.
    /// </summary>
    public void RemoveAnimalFromBase(Type t, GameObject g)
    {
        List<GameObject> list = _animalActiveLists[t];
        if (list.Contains(g))
            list.Remove(g);
    }

    /// <summary>
    /// Ignores a point already in the list, compared with ==.
    /// </summary>
    public void AddScaryPointToList(ScaryPoint scaryPoint)
    {
        foreach (ScaryPoint item in ScaryPoints)
        {
            if (item == scaryPoint)
                return;
        }
        ScaryPoints.Add(scaryPoint);
    }

    /// <summary>
    /// Removes the first matching point; breaking right after Remove keeps the foreach from
    /// continuing over the changed list.
    /// </summary>
    public void RemoveScaryPointFromList(ScaryPoint scaryPoint)
    {
        foreach (ScaryPoint item in ScaryPoints)
        {
            if (item == scaryPoint)
            {
                ScaryPoints.Remove(item);
                break;
            }
        }
    }

    /// <summary>
    /// Returns the prefab of the first entry whose NameOfAnimal equals name exactly
    /// (case-sensitive); logs and returns null when none matches.
    /// </summary>
    public GameObject ReturnAnimalByName(string name)
    {
        foreach (AnimalInfoPossibleToSpawn item in _animalsPossibleSpawn)
        {
            if (item.NameOfAnimal == name)
            {
                return item.GameObjectAnimal;
            }
        }

        Debug.LogError("No animal with this name");
        return null;
    }

    /// <summary>
    /// Every registered animal must carry AIHealth; the same holds for MakeAllAnimalsHungry and
    /// ReduceHungerAllAnimal.
    /// </summary>
    public void RefreshLastHungerCheckInAllAnimals()
    {
        foreach (var pair in _animalActiveLists)
        {
            foreach (var animalGO in pair.Value)
            {
                animalGO.GetComponent<AIHealth>().RefreshLastHungerCheckWithCurrentDate();
            }
        }
    }

    /// <summary>
    /// A container already listed is ignored, so repeated registration adds it only once.
    /// </summary>
    public void AddSourceFood(AnimalFoodContainer foodContainer)
    {
        if (_animalFoodsContainers.Contains(foodContainer))
        {
            return;
        }
        _animalFoodsContainers.Add(foodContainer);
    }

    /// <summary>
    /// Removing a container that isn't listed does nothing.
    /// </summary>
    public void RemoveSourceFood(AnimalFoodContainer foodContainer)
    {
        if (!_animalFoodsContainers.Contains(foodContainer))
        {
            return;
        }
        _animalFoodsContainers.Remove(foodContainer);
    }

    /// <summary>
    /// Returns each container, once, whose Animals include any object with a component of ai's
    /// exact runtime type; an absent component gives a null that tests false.
    /// </summary>
    public List<AnimalFoodContainer> FindContainersForAnimal(AIAnimal2_0 ai)
    {
        List<AnimalFoodContainer> freeContainers = new List<AnimalFoodContainer>();

        foreach (AnimalFoodContainer source in _animalFoodsContainers)
        {
            foreach (var animalGO in source.Animals)
            {
                if (animalGO.GetComponent(ai.GetType()) && !freeContainers.Contains(source))
                {
                    freeContainers.Add(source);
                }
            }
        }

        return freeContainers;
    }

    public void AddPlaceToSleep(PlaceToSleep place)
    {
        if (_placesToSleep.Contains(place))
        {
            return;
        }
        _placesToSleep.Add(place);
    }

    public void RemovePlaceToSleep(PlaceToSleep place)
    {
        if (!_placesToSleep.Contains(place))
        {
            return;
        }
        _placesToSleep.Remove(place);
    }

    /// <summary>
    /// The request is resolved in LateUpdate, so PlaceToSleep is not yet set when this returns.
    /// </summary>
    public void SendPlaceToSleepRequest(AIAnimal2_0 animal)
    {
        _placeToSleepRequests.Add(animal);
    }

    /// <summary>
    /// Candidates are places that are not occupied, not tied to an animal pen, and whose
    /// TypeOfAnimal lists the animal's exact runtime type. The nearest by straight-line distance is
    /// marked occupied and assigned; with no candidate the animal's PlaceToSleep is left as it was.
    /// </summary>
    public void FindClosestPlaceToSleep(AIAnimal2_0 animal)
    {
        List<PlaceToSleep> freeSleepPlaces = new List<PlaceToSleep>();
        foreach (var place in PlacesToSleep)
        {
            if (place.IsOccupied || place.GetAnimalPen != null)
            {
                continue;
            }
            foreach (Type t in place.TypeOfAnimal)
            {
                if (t == animal.GetType())
                {
                    freeSleepPlaces.Add(place);
                    break;
                }
            }
        }
        float dist = Mathf.Infinity;
        PlaceToSleep final = null;
        foreach (var place in freeSleepPlaces)
        {
            float newDist = Vector3.Distance(place.transform.position, animal.transform.position);
            if (newDist < dist)
            {
                dist = newDist;
                final = place;
            }
        }
        if (final == null)
        {
            return;
        }
        final.IsOccupied = true;
        animal.PlaceToSleep = final;
    }

    /// <summary>
    /// Returns the first place with that SaveID, or null when none has it.
    /// </summary>
    public PlaceToSleep FindPlaceToSleepByID(int id)
    {
        return PlacesToSleep.Find(x => x.SaveID == id);
    }

    /// <summary>
    /// Set after the first daytime refresh and cleared every night by CheckDarkness, so occupancy
    /// is reset once per day.
    /// </summary>
    private bool _refreshPosSleepDone = false;

    /// <summary>
    /// Frees every place on the first daytime frame after a night, so claims from the previous
    /// night don't block new requests.
    /// </summary>
    private void RefreshPositionSleepUpdate()
    {
        if (_refreshPosSleepDone)
        {
            return;
        }

        foreach (var place in PlacesToSleep)
        {
            place.IsOccupied = false;
        }

        _refreshPosSleepDone = true;
    }

    public void MakeAllAnimalsHungry()
    {
        foreach (var pair in _animalActiveLists)
        {
            foreach (var animalGO in pair.Value)
            {
                animalGO.GetComponent<AIHealth>().ForceMaxHunger();
            }
        }
    }

    public void ReduceHungerAllAnimal()
    {
        foreach (var pair in _animalActiveLists)
        {
            foreach (var animalGO in pair.Value)
            {
                animalGO.GetComponent<AIHealth>().ReduceHungerToZero();
            }
        }
    }

    /// <summary>
    /// Stores the flag and switches the mode of every registered animal except AIStork, which is
    /// matched by exact type.
    /// </summary>
    public void StayStillCommand(bool b)
    {
        StayStill = b;
        foreach (var pair in _animalActiveLists)
        {
            foreach (var animalGO in pair.Value)
            {
                if (animalGO.GetComponent<AIAnimal2_0>().GetType() == typeof(AIStork)) continue;

                if (b)
                {
                    animalGO.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
                }
                else
                {
                    animalGO.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.Normal;
                }
            }
        }
    }

    /// <summary>
    /// Logs the child count per bufor, specials included.
    /// </summary>
    private void DebugBuforObjectCount()
    {
        foreach (var buforInfo in _buforTransforms)
        {
            Debug.Log(buforInfo.NameOfBufor + " ,animals: " + buforInfo.BuforTransform.childCount);
        }
    }

    /// <summary>
    /// The Vector2's y is treated as world z. Bounds are strict and assume StartPosition holds the
    /// smaller x and z. Example: (-300, 430) lies inside the house rectangle and returns true;
    /// (-306, 430) sits on its edge and returns false.
    /// </summary>
    public bool CheckPositionIsOnlyForPig(Vector2 pos)
    {
        float x = pos.x;
        float z = pos.y;
        foreach (var place in PlacesForPig)
        {
            if (x > place.StartPosition.x && z > place.StartPosition.z &&
                x < place.EndPosition.x && z < place.EndPosition.z)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// animalType must be a full type name found in the assembly that defines AIAnimal2_0; the
    /// resolved Type becomes the key whose cap is overwritten for that forest.
    /// </summary>
    public void SetForestFromLoad(int forestID, string animalType, int maxNumber)
    {
        Type t = typeof(AIAnimal2_0).Assembly.GetType(animalType);
        Forests[forestID]._animalsAndMaxNumber[t] = maxNumber;
    }

    private List<SquareGrid> _forestBioms = new List<SquareGrid>();

    /// <summary>
    /// Groups forest cells into Forests. Each unchecked cell seeds a new forest and takes every
    /// later unchecked cell whose center lies within 200 of the seed's center; distance is measured
    /// to the seed only, not chained. Example: centers at x = 0, 150 and 300 give forests {0, 150}
    /// and {300}. Forest IDs count from 0 in creation order, matching indices into Forests.
    /// </summary>
    private void FormForests()
    {
        if (_worldItemsManager == null || _worldItemsManager.TurnOff)
        {
            return;
        }
        // The elapsed time and counts are only logged.
        float t = Time.realtimeSinceStartup;
        Forests.Clear();
        foreach (var cell in _worldItemsManager.Grid)
        {
            if (cell.TypeOfBiom == _forestBiom)
            {
                _forestBioms.Add(cell);
            }
        }
        bool[] checkedBioms = new bool[_forestBioms.Count];
        float placeChangeForestID = 200;
        int forestID = 0;

        for (int i = 0; i < _forestBioms.Count; i++)
        {
            if (checkedBioms[i])
            {
                continue;
            }
            List<int> newForestIDS = new List<int>();
            newForestIDS.Add(_forestBioms[i].ID);
            for (int j = i + 1; j < _forestBioms.Count; j++)
            {
                if (checkedBioms[j])
                {
                    continue;
                }

                if (Vector3.Distance(_forestBioms[i].Center, _forestBioms[j].Center) < placeChangeForestID)
                {
                    newForestIDS.Add(_forestBioms[j].ID);
                    checkedBioms[j] = true;
                }
            }
            Forests.Add(new Forest(forestID, newForestIDS));

            checkedBioms[i] = true;
            forestID++;
        }
        Debug.Log($"Number of forests: {Forests.Count}");
        Debug.Log($"Check number of forests in bioms: {CheckNumberOfAllBiomsInForests()}");
        t = Time.realtimeSinceStartup - t;
        Debug.Log($"Form Forests time: {t*1000} ms");


        // Caps are set only after all forests are formed.
        foreach (Forest forest in Forests)
        {
            forest.InitForestWithMaxAnimalCap();
        }
    }

    /// <summary>
    /// In debug mode, a collider-less cube scaled by 30 is placed at y = 500 over each forest cell;
    /// every forest then initialises its current animal counts. Runs right after FormForests from
    /// FormForestDelay.
    /// </summary>
    private void InitForest()
    {
        foreach (Forest forest in Forests)
        {
            if (_debugMode)
            {
                foreach (int cellID in forest.CellIDs)
                {
                    SquareGrid cell = WorldItemsManager.Instance.GetCellByID(cellID);
                    GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    Destroy(g.GetComponent<Collider>());
                    g.transform.localScale *= 30;
                    g.transform.position = cell.Center;
                    Vector3 pos = g.transform.position;
                    pos.y = 500;
                    g.transform.position = pos;
                }
            }
            forest.InitCurrentNumberOfAnimals();
        }
    }

    /// <summary>
    /// Measures distance on the horizontal plane only, since each cell center takes pos.y; returns
    /// Infinity when there are no forests.
    /// </summary>
    public float GetDistanceToNearestForestCell(Vector3 pos)
    {
        float shortestDist = Mathf.Infinity;
        foreach (Forest forest in Forests)
        {
            foreach (int cellID in forest.CellIDs)
            {
                Vector3 cello = WorldItemsManager.Instance.GetCellByID(cellID).Center;
                cello.y = pos.y;
                float newDist = Vector3.Distance(cello, pos);
                if (newDist < shortestDist)
                {
                    shortestDist = newDist;
                }
            }
        }
        return shortestDist;
    }

    /// <summary>
    /// Sums cells over all forests, counting an empty forest as one.
    /// </summary>
    private int CheckNumberOfAllBiomsInForests()
    {
        int count = 0;
        foreach (Forest item in Forests)
        {
            if (item.CellIDs.Count == 0)
            {
                count++;
            }
            else
            {
                count += item.CellIDs.Count;
            }
        }
        return count;
    }

    /// <summary>
    /// Every 60th frame, logs how many neighbours of the current cell are forest; _currentCell must
    /// be set.
    /// </summary>
    private void ShowCurrentCellInfo()
    {
        if (Time.frameCount % _numberOfObjectsInBufor == 0)
        {
            int count = 0;
            foreach (var c in _currentCell.NeighbourCells)
            {
                if (c.TypeOfBiom == _forestBiom)
                {
                    count++;
                }
            }
            Debug.Log($"CurrentCell: {_currentCell.ID}. HowManyForest: {count}");
        }
    }

    /// <summary>
    /// Sleeping in bed tops every bufor except crow back up to 60 normal and, where set, 6 special
    /// animals. Whether or not bInBed is true, a healthy AIFluffy more than 70 from the player and
    /// not in a pen is moved to _fluffyPlace, stops being led, refreshes its path mask and goes
    /// idle. The breeding check runs last.
    /// </summary>
    public void OnSleep(bool bInBed)
    {
        if (bInBed)
        {
            foreach (var info in _buforTransforms)
            {
                if (info.NameOfBufor == "crow")
                {
                    continue;
                }
                info.CheckNumberOfAnimalsInBufor();
            }
        }
        if(_aiFluffy != null)
        {
            var h = _aiFluffy.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Healthy;
            var dist = Vector3.Distance(_aiFluffy.transform.position, Player.Instance.transform.position) > 70;
            if (h && dist)
            {
                if (_aiFluffy.AnimalPen == null)
                {
                    CustomAIPath customAI = _aiFluffy.GetComponent<CustomAIPath>();
                    _aiFluffy.transform.position = _fluffyPlace.position;
                    _aiFluffy.StopLeadingAnimal();
                    customAI.RefreshMaskGraph();
                    _aiFluffy.ChangeToIdle();
                }
            }
        }
        _animalsBreedings.CheckVariablesToPregnantAnimals();
    }

    public void OnGetUp()
    {

    }

    public void OnSit()
    {
    }

    /// <summary>
    /// The format is "&lt;alreadyChecked&gt;&amp;&lt;IsNight&gt;", e.g. "True&amp;False";
    /// LoadInformation splits it on '&amp;'.
    /// </summary>
    public string SaveInformation()
    {
        string outputInfo = _animalsBreedings.GetAlreadyChecked.ToString() + "&";
        if (_forceErrorInSaveFile)
        {
            outputInfo += "eqeqewq";
        }
        outputInfo += IsNight.ToString();
        return outputInfo;
    }

    /// <summary>
    /// True from LoadInformation until TimeHasChanged has consumed 2600 seconds of game time; while
    /// true, CheckDarkness keeps the loaded IsNight.
    /// </summary>
    bool _loadingOffsetTime;
    double _timeLeftLoadingTimeOffset;

    /// <summary>
    /// parse[0] must be a bool string, or bool.Parse throws FormatException. A string with no
    /// '&amp;' only restores the breeding flag and starts no countdown.
    /// </summary>
    public void LoadInformation(string info)
    {
        string[] parse = info.Split('&');
        _animalsBreedings.SetAlreadyChecked = bool.Parse(parse[0]);
        if(parse.Length > 1)
        {
            _loadingOffsetTime = true;
            // Example: game-time steps of 60 s reach -40 after 44 calls, which ends the countdown.
            _timeLeftLoadingTimeOffset = 2600;
            IsNight = Boolean.Parse(parse[1]);
        }
    }

    public void PostLoad()
    {
        StartCoroutine(EnableSleepingDelay());

    }

    /// <summary>
    /// yield return 0 waits one frame each time, so sleeping unblocks 100 frames after PostLoad.
    /// </summary>
    IEnumerator EnableSleepingDelay()
    {
        for (int i = 0; i < 100; i++)
        {
            yield return 0;
        }
        _blockSleeping = false;
    }

    /// <summary>
    /// Starts true; Start clears it for a new game and EnableSleepingDelay clears it for a loaded
    /// one.
    /// </summary>
    private bool _blockSleeping = true;

    /// <summary>
    /// Uses the span's total length in seconds.
    /// Negative spans are ignored.
    /// </summary>
    public void TimeHasChanged(DateTime currentDateTime)
    {
        var dtSpan = TimeController.Instance.DeltaTimeSpan;

        float seconds = (float)dtSpan.TotalSeconds;
        if (seconds < 0)
        {
            return;
        }

        // Before any load the remaining value is 0, so the check below stays false until a
        // countdown has run past zero.
        if (_loadingOffsetTime)
        {
            _timeLeftLoadingTimeOffset -= seconds;
        }

        if(_timeLeftLoadingTimeOffset < 0)
        {
            _loadingOffsetTime = false;
        }
    }

    /// <summary>
    /// Describes one bufor: the parent Transform, its AI type, the name used to find the prefab,
    /// and an optional special prefab name. As a struct, copies share the same Transform and
    /// manager; only SpecialName is writable from outside.
    /// </summary>
    public struct BuforInfo
    {
        public Transform BuforTransform { get; private set; }
        public Type TypeOfBufor { get; private set; }
        public string SpecialName;
        public string NameOfBufor { get; private set; }
        private AnimalsManager _animalsManager;

        public BuforInfo(Type typeOfBufor, string nameOfBufor, Transform buforTransform,
            AnimalsManager animalsManager, string specialName = null)
        {
            TypeOfBufor = typeOfBufor;
            NameOfBufor = nameOfBufor;
            BuforTransform = buforTransform;
            SpecialName = specialName;
            _animalsManager = animalsManager;
        }

        /// <summary>
        /// Counts children flagged IsSpecial; every child must carry AIAnimal2_0.
        /// </summary>
        public int GetNumberOfSpecialUnits()
        {
            int count = 0;
            foreach (Transform item in BuforTransform)
            {
                if (item.GetComponent<AIAnimal2_0>().IsSpecial)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetNumberOfNormalUnits()
        {
            return BuforTransform.childCount - GetNumberOfSpecialUnits();
        }

        /// <summary>
        /// Instantiates under the bufor and deactivates, keeping specials at the end and normal
        /// ones at index 0, the order ActivateAnimalFromBufor reads.
        /// </summary>
        public void AddObjectFromPrefabToBufor(GameObject prefab, bool isSpecial)
        {
            GameObject g = UnityEngine.Object.Instantiate(prefab, BuforTransform);
            g.SetActive(false);
            if (isSpecial)
            {
                g.transform.SetAsLastSibling();
                g.GetComponent<AIAnimal2_0>().IsSpecial = true;
            }
            else
            {
                g.transform.SetSiblingIndex(0);
            }
        }

        /// <summary>
        /// Adds only the missing amounts, clamped at zero. Example: 52 normal and 4 special
        /// children add 8 normal and 2 special; 65 normal adds none and removes nothing.
        /// </summary>
        public void CheckNumberOfAnimalsInBufor()
        {
            int howManyToAdd = _numberOfObjectsInBufor - GetNumberOfNormalUnits();
            howManyToAdd = Mathf.Clamp(howManyToAdd, 0, int.MaxValue);
            for (int i = 0; i < howManyToAdd; i++)
            {
                GameObject g = _animalsManager.ReturnAnimalByName(NameOfBufor);
                AddObjectFromPrefabToBufor(g, false);
            }
            if (string.IsNullOrEmpty(SpecialName))
            {
                return;
            }
            int howManySpecial = _numberOfRareAnimalsPerBufor - GetNumberOfSpecialUnits();
            howManySpecial = Mathf.Clamp(howManySpecial, 0, int.MaxValue);
            for (int i = 0; i < howManySpecial; i++)
            {
                // Goes through the manager so the special prefab is found by name in
                // _specialAnimalPrefabs.
                _animalsManager.AddAnimalToBufor(this, SpecialName);
            }
        }
    }

    /// <summary>
    /// An axis-aligned rectangle on the XZ plane; CheckPositionIsOnlyForPig ignores the y of both
    /// corners.
    /// </summary>
    public struct PlaceForPigInfo
    {
        public Vector3 StartPosition { get; private set; }
        public Vector3 EndPosition { get; private set; }
        public string NameOfPlace { get; private set; }

        public PlaceForPigInfo(Vector3 start, Vector3 end, string name)
        {
            StartPosition = start;
            EndPosition = end;
            NameOfPlace = name;
        }
    }

    /// <summary>
    /// Serializable so the inspector can edit the _animalsPossibleSpawn list of name and prefab
    /// pairs.
    /// </summary>
    [Serializable]
    public struct AnimalInfoPossibleToSpawn
    {
        public string NameOfAnimal;
        public GameObject GameObjectAnimal;
    }
}
