/*
 * Chooses where fishing is better and where treasure floats on the river, using a list of 2D
 * positions (world x and z) loaded from a JSON text asset. Each new time period draws five fishing
 * spots and seven treasure spots as distinct indices into that list and moves pre-created marker
 * and treasure objects there. The save string stores those indices. Hooks and boats query the
 * active spots by horizontal distance, and collected treasure slots are marked -1.
 * GeneratePlaceWithFish builds the position list by sampling a grid over the river.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlacesBetterFishingManager : MonoBehaviour, ISaveManager
{
    [Serializable]
    public struct PlacesData
    {
        public Vector2[] Positions;
    }

    /// <summary>
    /// Compared with the current period ID (Item1) and year (Item2) when a new period starts; a
    /// match keeps the loaded spots instead of rolling new ones.
    /// </summary>
    public (int, int) LoadedSeasonID { get; set; }

    public static PlacesBetterFishingManager Instance;
    [SerializeField] private TextAsset _dataFile;
    [SerializeField] private Transform _debugParent;
    [SerializeField] private Transform _startPoint;
    [SerializeField] private Transform _endPoint;

    [Header("Parents")] [SerializeField] private Transform _parentForVisFishingSpots;
    [SerializeField] private Transform _randomTreasureParent;

    [Header("Prefabs")] [SerializeField] private GameObject _visFishSpotPref;
    [SerializeField] private WaterRandomTreasure _randomTreasurePref;

    /// <summary>
    /// Candidate positions in world x and z, shared by fishing and treasure spots.
    /// </summary>
    private Vector2[] _possiblePositionsForFish;
    private const float _radiusReqForFishingSpots = 11f;
    private const float _height = 65.5f;
    private const float _additionalHeightForTreasures = -0.18f;

    /// <summary>
    /// Slot i holds an index into the candidate positions and drives child i of its parent; in the
    /// treasure array, -1 marks a collected treasure.
    /// </summary>
    private int[] _activeFishingSpots;
    private int[] _activeTreasureSpots;
    private const float _reqDistanceToTakeTreasure = 5f;
    private const int _amountItemsToRandomize = 3;

    private const int _maxFishingSpots = 5;
    private const int _maxTreasurePlaces = 7;
    private const float _reqDistFromTerrain = 80;

    private const string _dividerTreasure = "<Treasure>";

    [SerializeField] private Ingredient[] _itemsToRandomize;


    private void Awake()
    {
        Instance = this;

        // Marker objects are created once and only repositioned later, so child indices match slot
        // indices as long as the parents start empty.
        for (int i = 0; i < _maxFishingSpots; i++)
        {
            GameObject visPref = Instantiate(_visFishSpotPref, _parentForVisFishingSpots);
            visPref.transform.position = Vector3.zero;
        }

        for (int i = 0; i < _maxTreasurePlaces; i++)
        {
            GameObject visPref = Instantiate(_randomTreasurePref.gameObject, _randomTreasureParent);
            visPref.transform.position = Vector3.zero;
        }

        _activeFishingSpots = new int[_maxFishingSpots];
        _activeTreasureSpots = new int[_maxTreasurePlaces];
        LoadPossibleFishingSpots();
    }

    private void Start()
    {
        TimeController.Instance.OnNewTimePeriod += () =>
        {
            if (LoadedSeasonID.Item2 == TimeController.Instance.CurrentDate.Year &&
                LoadedSeasonID.Item1 == TimeController.Instance.CurrentTimePeriodID)
                return;

            RandomizeFishingAndTreasureSpots();
        };
    }

    public void GeneratePlaceWithFish()
    {
        List<Vector2> positions = new List<Vector2>();

        Collider riverCollider = GameObject.Find("River Polygon").GetComponent<Collider>();

        #region Generate Points Code

        Vector3 diffVector = _endPoint.position - _startPoint.position;

        int xCount = 30;
        int yCount = 30;

        for (int iz = 0; iz < yCount; iz++)
        {
            // Offsets use step (i + 1) of 30, so the grid skips the start corner and ends exactly
            // on the end point. With a 300-unit span along x, the columns sit 10, 20 … 300 units
            // from the start.
            float zOffset = (diffVector.z / yCount) * (iz + 1);
            for (int ix = 0; ix < xCount; ix++)
            {
                float xOffset = (diffVector.x / xCount) * (ix + 1);

                Vector3 pos = _startPoint.position + new Vector3(xOffset, 0, zOffset);

                Vector2 pos2d = new Vector2(pos.x, pos.z);
                // Each accepted point also gets a debug sphere at water height under the debug
                // parent.
                if (CheckPointDistanceFromTerrain(pos2d, riverCollider))
                {
                    GameObject fishSpot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    fishSpot.transform.position = new Vector3(pos.x, _height, pos.z);
                    fishSpot.transform.SetParent(_debugParent);

                    positions.Add(pos2d);
                }
            }
        }

        Debug.Log($"Number of generated points: {positions.Count}");

        #endregion

        WritePositionsToFile(positions);
    }

    /// <summary>
    /// Rejects a point if terrain rises above the river surface anywhere on rings of radius 1 to 80
    /// around it. Rings are sampled every 45 degrees with 0 and 360 both included, giving 9 rays
    /// per ring and 720 in all. Each ray casts down from a height of 1000 against the river
    /// collider and the terrain layer, and the two hit heights are compared.
    /// </summary>
    private bool CheckPointDistanceFromTerrain(Vector2 point, Collider riverCollider)
    {
        float deegreeStep = 45;
        Vector3 origin = new Vector3(point.x, 0, point.y);
        for (float i = 1; i <= _reqDistFromTerrain; i += 1)
        {
            for (float j = 0; j <= 360; j += deegreeStep)
            {
                Vector3 raycastCircleDir = Vector3.forward * i;
                raycastCircleDir = Quaternion.AngleAxis(j, Vector3.up) * raycastCircleDir;
                Vector3 from = origin + raycastCircleDir;
                from.y = 1000;

                Ray ray = new Ray(from, Vector3.down);

                riverCollider.Raycast(ray, out var riverHit, 2000);
                Physics.Raycast(ray, out var terrainHit, 2000, Utils.ms_iLayerMask_Terrain);

                // if point on terrain higher than point on river - there are terrain noar riverbank hence not valid position
                if (terrainHit.point.y > riverHit.point.y)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Uses horizontal distance only; a hook within 11 units of any active fishing spot, boundary
    /// included, counts.
    /// </summary>
    public bool CheckHookIsInFishingSpot(Vector3 hookPos)
    {
        Vector2 hookPos2D = new Vector2(hookPos.x, hookPos.z);
        foreach (var spotIndex in _activeFishingSpots)
        {
            Vector2 activeFishingSpot = _possiblePositionsForFish[spotIndex];

            if (Vector2.Distance(hookPos2D, activeFishingSpot) <= _radiusReqForFishingSpots)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the treasure slot whose spot lies strictly closer than 5 units to the boat, or -1 if
    /// none; slots holding -1 are skipped.
    /// </summary>
    public int IsWaterRandomTreasureIsCloseEnough(Vector2 boatPos)
    {
        for (int i = 0; i < _maxTreasurePlaces; i++)
        {
            if (_activeTreasureSpots[i] != -1)
            {
                Vector2 treasurePos = _possiblePositionsForFish[_activeTreasureSpots[i]];

                if (Vector2.Distance(boatPos, treasurePos) < _reqDistanceToTakeTreasure)
                    return i;
            }
        }

        return -1;
    }

    public WaterRandomTreasure GetTreasureByIndex(int i)
    {
        if (i < 0 || i >= _maxTreasurePlaces)
        {
            Debug.LogError($"Can't get treasure at index: {i}");
            return null;
        }

        // The slot index doubles as the child index under the treasure parent.
        return _randomTreasureParent.GetChild(i).GetComponent<WaterRandomTreasure>();
    }

    /// <summary>
    /// Hides the treasure, parks it at the origin and frees its slot, so it is no longer found near
    /// boats and saves as -1.
    /// </summary>
    public void SetTreasureAsInactive(int index)
    {
        Transform treasureTR = _randomTreasureParent.GetChild(index);
        treasureTR.gameObject.SetActive(false);
        treasureTR.position = Vector3.zero;
        _activeTreasureSpots[index] = -1;
    }

    /// <summary>
    /// Gives the player random ingredients from _itemsToRandomize, each one at most once. The count
    /// is 3 clamped to one less than the list length: 5 ingredients give 3, 3 give 2, and one or
    /// none give nothing.
    /// </summary>
    public void GetItemsFromTreasure()
    {
        List<int> valuesAllreadyUsed = new List<int>();
        for (int i = 0; i < _itemsToRandomize.Length; i++)
            valuesAllreadyUsed.Add(i);

        int amountItemsToRandomize = Mathf.Clamp(_amountItemsToRandomize, 0, valuesAllreadyUsed.Count - 1);
        Inventory inventory = Player.Instance.Inventory;
        for (int i = 0; i < amountItemsToRandomize; i++)
        {
            // The drawn ingredient index is removed afterwards, so it cannot repeat.
            int value = valuesAllreadyUsed[Random.Range(0, valuesAllreadyUsed.Count)];
            Ingredient ingredient = _itemsToRandomize[value];
            inventory.AddItemsToInventory(ingredient._itemData, (int)ingredient._fAmount);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon,
                (int)ingredient._fAmount, true);

            valuesAllreadyUsed.Remove(value);
        }

        inventory.PlayRandomSound();
    }

    private void LoadPossibleFishingSpots()
    {
        var data = JsonUtility.FromJson<PlacesData>(_dataFile.text);

        _possiblePositionsForFish = data.Positions;
    }

    /// <summary>
    /// Draws without replacement from all candidate indices, fishing slots first, so the 12 chosen
    /// spots all differ. The list needs at least 12 positions for every draw to find one.
    /// </summary>
    private void RandomizeFishingAndTreasureSpots()
    {
        // add all indexes
        List<int> valuesAllreadyUsed = new List<int>();
        for (int j = 0; j < _possiblePositionsForFish.Length; j++)
            valuesAllreadyUsed.Add(j);

        for (int i = 0; i < _maxFishingSpots; i++)
        {
            int rIndex = Random.Range(0, valuesAllreadyUsed.Count);
            _activeFishingSpots[i] = valuesAllreadyUsed[rIndex];
            valuesAllreadyUsed.RemoveAt(rIndex);
        }

        for (int i = 0; i < _maxTreasurePlaces; i++)
        {
            int rIndex = Random.Range(0, valuesAllreadyUsed.Count);
            _activeTreasureSpots[i] = valuesAllreadyUsed[rIndex];
            valuesAllreadyUsed.RemoveAt(rIndex);
        }

        RefreshVisActiveFishSpot();
    }

    private void RefreshVisActiveFishSpot()
    {
        for (int i = 0; i < _maxFishingSpots; i++)
        {
            Vector2 spotPos = _possiblePositionsForFish[_activeFishingSpots[i]];
            Transform spot = _parentForVisFishingSpots.GetChild(i);
            spot.position = new Vector3(spotPos.x, _height, spotPos.y);
        }

        for (int i = 0; i < _maxTreasurePlaces; i++)
        {
            int spotIndex = _activeTreasureSpots[i];

            // A slot loaded as -1 stays hidden and reset.
            if (spotIndex == -1)
            {
                SetTreasureAsInactive(i);
                continue;
            }

            Transform treasureTR = _randomTreasureParent.GetChild(i);
            WaterRandomTreasure treasureItem = treasureTR.GetComponent<WaterRandomTreasure>();

            Vector2 treasurePos = _possiblePositionsForFish[spotIndex];

            treasureTR.gameObject.SetActive(true);
            // Treasure sits 0.18 below the fishing marker height of 65.5, at 65.32.
            treasureTR.position = new Vector3(treasurePos.x, _height + _additionalHeightForTreasures, treasurePos.y);
            treasureTR.rotation = new Quaternion(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f),
                Random.Range(0f, 360f));

            // Both calls come after positioning, so they see the new position.
            treasureItem.SetupAttachmentPos(treasureTR.position);

            treasureItem.ResetForces();
        }
    }

    /// <summary>
    /// Writes the positions in the PlacesData shape that LoadPossibleFishingSpots parses to
    /// Resources/FishingPositions.json under Application.dataPath, replacing any earlier file.
    /// </summary>
    private void WritePositionsToFile(List<Vector2> positions)
    {
        PlacesData data = new PlacesData()
        {
            Positions = positions.ToArray()
        };

        string json = JsonUtility.ToJson(data);
        File.WriteAllText(Application.dataPath + "/Resources/FishingPositions.json", json);
    }

    /// <summary>
    /// Format is five fishing indices joined by &amp;, the &lt;Treasure&gt; divider, then seven
    /// treasure indices, such as
    /// 4&amp;17&amp;9&amp;30&amp;2&lt;Treasure&gt;11&amp;-1&amp;5&amp;8&amp;21&amp;40&amp;3. Each
    /// Remove drops the trailing &amp; of its group.
    /// </summary>
    public string SaveInformation()
    {
        string info = "";

        for (int i = 0; i < _maxFishingSpots; i++)
        {
            info += _activeFishingSpots[i] + "&";
        }

        info = info.Remove(info.Length - 1);
        info += _dividerTreasure;

        for (int i = 0; i < _maxTreasurePlaces; i++)
        {
            info += _activeTreasureSpots[i] + "&";
        }

        info = info.Remove(info.Length - 1);

        return info;
    }

    /// <summary>
    /// A missing divider, wrong counts or an index past the end of the list discards the save and
    /// rolls fresh spots instead.
    /// </summary>
    public void LoadInformation(string info)
    {
        string[] data = info.Split(new[] {_dividerTreasure}, StringSplitOptions.None);
        if (data.Length != 2)
        {
            RandomizeFishingAndTreasureSpots();
            return;
        }

        string[] fishData = data[0].Split('&');
        string[] treasureData = data[1].Split('&');

        if (fishData.Length != _maxFishingSpots)
        {
            RandomizeFishingAndTreasureSpots();
            return;
        }

        if (treasureData.Length != _maxTreasurePlaces)
        {
            RandomizeFishingAndTreasureSpots();
            return;
        }

        for (int i = 0; i < _maxFishingSpots; i++)
        {
            int index = Utils.GetInt(fishData[i]);
            if (index > _possiblePositionsForFish.Length - 1)
            {
                RandomizeFishingAndTreasureSpots();
                return;
            }

            _activeFishingSpots[i] = index;
        }

        for (int i = 0; i < _maxTreasurePlaces; i++)
        {
            int index = Utils.GetInt(treasureData[i]);
            if (index > _possiblePositionsForFish.Length - 1)
            {
                RandomizeFishingAndTreasureSpots();
                return;
            }

            _activeTreasureSpots[i] = index;
        }

        RefreshVisActiveFishSpot();
    }

    public void PostLoad()
    {
    }
}
