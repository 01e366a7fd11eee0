/*
 * Splits a square area of the world into a grid of cells, gives each cell a biome, and keeps only
 * the cells around the tracked transform active. Awake builds the grid and its neighbour links,
 * then Start either reads biomes from terrain textures and writes spawn positions to a binary file
 * (Save), restores both from that file (Load), or only reads biomes (Random). Each frame
 * UpdateActiveDeactiveItems moves CurrentCell toward the tracked transform and activates or
 * deactivates cells. The grid, the item buffer and the SaveDataGrid arrays are shared state. Awake
 * must run before anything that reads Instance or AmountOfCells, including the SaveDataGrid
 * constructor.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using AwesomeTechnologies.VegetationSystem;
using UnityEngine.AddressableAssets;

public class WorldItemsManager : MonoBehaviour, IOnPlayerSleepListener
{
    #region GRID_PROPERTIES
    /// <summary>
    /// Assigned in Awake only when the manager is not turned off, so callers see null while
    /// _turnOff is set.
    /// </summary>
    public static WorldItemsManager Instance;
    /// <summary>
    /// When set, Awake, Start, the per-frame update and the debug toggle all return early, so no
    /// grid is ever built.
    /// </summary>
    [SerializeField] private bool _turnOff;
    public bool TurnOff { get => _turnOff; }
    /// <summary>
    /// Cells in row-major order by ascending z, then ascending x, and a cell's index equals its ID
    /// and its position in the saved biome array.
    /// </summary>
    public List<SquareGrid> Grid { get; private set; } = new List<SquareGrid>();
    /// <summary>
    /// Grid corner points, (density + 1) squared of them, with z as the outer loop; cells are built
    /// from pairs of these points.
    /// </summary>
    private List<Vector3> _points = new List<Vector3>();
    /// <summary>
    /// Eight markers, one per slot of a cell's NeighbourCells array, moved each frame to the
    /// current cell's neighbours.
    /// </summary>
    private List<GameObject> _neighbourCellsDebug = new List<GameObject>();
    private List<GameObject> _pointsDebug = new List<GameObject>();
    private List<Canvas> _namesOfBiomsDebug = new List<Canvas>();
    public BiomCellScriptableObject[] Bioms { get; private set; }
    [SerializeField] private Mode SaveMode = Mode.Load;

    public SquareGrid CurrentCell { get; private set;}
    private Vector3 _positionOfPlayer = Vector3.zero;
    /// <summary>
    /// Used as the raycast mask when sampling terrain textures in ReadBiomsFromTerrain.
    /// </summary>
    public LayerMask TerrainLayer { get; private set; } = 2048; //terrain layer
    public LayerMask ExceptionMask { get; private set; } = 2097152; //Exception layer to placement

    /// <summary>
    /// Half the side length of the square grid; the grid spans from -_origin to +_origin on both x
    /// and z.
    /// </summary>
    [SerializeField] private float _origin = 2000;
    [SerializeField] private float _heightOfDebug = 300f;
    /// <summary>
    /// Number of cells along each side; the grid holds _densityOfGrid squared cells.
    /// </summary>
    [SerializeField] private int _densityOfGrid = 15;
    #endregion

    #region DEBUG
    [Header("Debug")]
    [SerializeField] private GameObject _gridPointPrefab;
    [SerializeField] private GameObject _currentCellDebugPrefab;
    [SerializeField] private GameObject _neighboursPrefab;
    GameObject _currentCellDebug;
    /// <summary>
    /// The transform whose position drives which cells are active; it is read every frame.
    /// </summary>
    [SerializeField] private Transform _playerExample;
    [SerializeField] private Canvas _canvasPrefabNameOfBiom;
    [Header("Debug")]
    [SerializeField] private bool _isDebugOn = true;
    #endregion


    private SaveFileManager _saveManager;

    private TerrainDetector _terrainDetector;

    [Header("Handlers")]
    [SerializeField] private Transform _itemsHandler;
    [SerializeField] private Transform _pointsHandler;

    /// <summary>
    /// Cell that was current on the previous cell change; comparing it with CurrentCell detects
    /// when the tracked transform has crossed into another cell.
    /// </summary>
    private SquareGrid _lastCell;
    private ItemBufor _itemBufor;
    private SaveDataGrid _saveDataGrid; //class to save our world in file

    public static int Version { get; private set; } = 3;

    /// <summary>
    /// Stays -1 until Awake runs; SaveDataGrid sizes its BiomNames array from this value.
    /// </summary>
    public int AmountOfCells { get; private set; } = -1;
    public static int ErrorCounter { get; set; } = 0;

    /// <summary>
    /// Cells per grid row, taken as the square root of Grid.Count and used for neighbour index
    /// arithmetic.
    /// </summary>
    private int _cellsSqrt;

    private void Awake()
    {
        if (_turnOff)
        {
            return;
        }

        // Order matters here: Instance is set before SaveDataGrid is constructed because its
        // constructor reads Instance.AmountOfCells.
        ErrorCounter = 0;
        
        // With the default density of 15 this gives 225 cells.
        AmountOfCells = (int)Mathf.Pow(_densityOfGrid, 2);

        Debug.Log("Save Mode: " + SaveMode);
        Instance = this;
        _itemBufor = new ItemBufor(_itemsHandler); 

        _saveDataGrid = new SaveDataGrid(PositionSaveFileSize);

        _currentCellDebug = Instantiate(_currentCellDebugPrefab, transform);

        // Eight markers match the eight neighbour slots a cell can have.
        for (int i = 0; i < 8; i++)
        {
            _neighbourCellsDebug.Add(Instantiate(_neighboursPrefab, transform));
        }

        LoadBioms();
        // The default origin of 2000 gives a square from (-2000, 0, -2000) to (2000, 0, 2000).
        CreateGrid(new Vector3(-_origin, 0, -_origin), new Vector3(_origin, 0, _origin), _densityOfGrid);

    }

    private void Start()
    {
   
        if (_turnOff)
        {
            return;
        }

        // These singletons are fetched in Start rather than Awake, so their own Awake has run by
        // now.
        _terrainDetector = TerrainDetector.Instance;
        _saveManager = SaveFileManager.Instance;
        switch (SaveMode)
        {
            case Mode.Save:
                SaveProcedure();
                break;
                
            case Mode.Load:
                LoadProcedure();
                break;

            // Random mode only classifies biomes from terrain; it generates no spawn positions and
            // fills no item buffer.
            case Mode.Random:
                RandomProcedure();
                break;
        }

        // Runs after whichever procedure filled the buffer, so it sees all items added by
        // GenerateItemsInBufor.
        _itemBufor.RestartItemBufor();

        if (_isDebugOn)
        {
            _itemBufor.DebugItemBuforShowAllItems();
            StartDebug();

        }

    }

    private void Update()
    {
        // Cell activation runs before the debug visibility toggle.
        UpdateActiveDeactiveItems();
        DebugUpdate();
    }

    /// <summary>
    /// No bounds check; id must be within 0 and Grid.Count - 1.
    /// </summary>
    public SquareGrid GetCellByID(int id)
    {
        return Grid[id];
    }

    /// <summary>
    /// While the tracked transform sits at the world origin, the per-frame update steers
    /// CurrentCell toward the cells around the origin and deactivates cells left behind; the saved
    /// position is then restored and tracking walks back.
    /// </summary>
    public IEnumerator RefreshWithSamePositions()
    {
        Vector3 playerPos = _playerExample.position;
        _playerExample.position = Vector3.zero;

        yield return new WaitForSeconds(0.05f);
        _saveManager.ClearWorldItemsPositionsInUse();

        yield return new WaitForSeconds(0.05f);
        _playerExample.position = playerPos;
    }

    //runs if player wants to plant something in same area
    public void RemoveItemFromPositionInUseFromCloseCells(int index, int cellID)
    {


        // Only the given cell's PositionsInUse is searched; when nothing matches, null comes back
        // and nothing is removed.
        ItemPositionRotation itemPositionRotation = SearchCloseCellsWithItemIndexPositionInUse(index, cellID, out SquareGrid cell, out int iterator);
        if(itemPositionRotation != null)
        {
            // Position, rotation, index and harvested flag are parallel lists, so the same slot is
            // removed from all four to keep them aligned.
            itemPositionRotation.Positions.RemoveAt(iterator);
            itemPositionRotation.EulerRotations.RemoveAt(iterator);
            itemPositionRotation.Index.RemoveAt(iterator);
            itemPositionRotation.IsHarvested.RemoveAt(iterator);
        }

    }

    public void MarkHarvested(int index, int cellID)
    {
        // Unlike removal, the entry keeps its slot and is only flagged, so index lookups still
        // find it.
        ItemPositionRotation itemPositionRotation = SearchCloseCellsWithItemIndexPositionInUse(index, cellID, out SquareGrid cell, out int iterator);
        if (itemPositionRotation != null)
        {
            itemPositionRotation.IsHarvested[iterator] = true;
        }
    }

    /// <summary>
    /// Scans each ItemPositionRotation of the cell in order and returns the first one whose Index
    /// list holds the value, with that value's slot in iterator; cell stays null and iterator 0
    /// when nothing matches.
    /// </summary>
    private ItemPositionRotation SearchCloseCellsWithItemIndexPositionInUse(int index, int cellID, out SquareGrid cell, out int iterator)
    {
        cell = null;
        iterator = 0;
        //we are searching for item we seleced which is in PositionsInUse
        foreach (ItemPositionRotation item in Grid[cellID].PositionsInUse)
        {
            for (int i = 0; i < item.Index.Count; i++)
            {
                if (item.Index[i] == index)
                {
                    cell = Grid[cellID];
                    iterator = i;
                    return item;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Lays out corner points, then builds one cell per interior point from that point and the
    /// point one row up and one column right, then links each cell to up to eight neighbours.
    /// Example with density 15 and origin 2000: step 266.67, points 16 by 16 = 256, and 225 cells.
    /// </summary>
    private void CreateGrid(Vector3 start, Vector3 end, int density)
    {
        float xRange = Mathf.Abs(start.x - end.x);
        float zRange = Mathf.Abs(start.z - end.z);
        
        float discretizationForX = xRange / density;
        float discretizationForZ = zRange / density;
 

        //nested for loops because we need to specify 4 points to create a cell
        //this for loops creates all grid points
        for (float z = start.z; z <= end.z; z += discretizationForZ)
        {
            for (float x = start.x; x <= end.x; x += discretizationForX)
            {
                //spawning points
                Vector3 p = new Vector3(x, _heightOfDebug, z);
                if (_isDebugOn)
                {
                    GameObject gridPoint = Instantiate(_gridPointPrefab, p, Quaternion.identity);
                    _pointsDebug.Add(gridPoint);
                    gridPoint.transform.parent = _pointsHandler;
                }
                _points.Add(p);
            }
        }


        // For the default grid this is 16 points per row.
        float numberOfRows = Mathf.Sqrt(_points.Count);
        // += 1 skips useless numberOfRows
        float GridIteration = _points.Count - numberOfRows - 1;
        int k = 0;
        for (int i = 0; i < GridIteration; i++)
        {
            // Skips the last point of each row, whose diagonal partner would wrap into the next
            // row; with 16 per row, i = 15, 31, ..., 223 are skipped, leaving 239 - 14 = 225
            // cells.
            if (((i + 1) % (int)numberOfRows) != 0 || i == 0)
            {
                // The point i + numberOfRows + 1 is diagonally opposite, one row up and one column
                // right; for i = 0 that is point 17 at (-1733.33, -1733.33).
                Grid.Add(new SquareGrid(_points[i], _points[i + (int)numberOfRows + 1], this, _itemBufor, k));
                k++;
            }
        }

        if (_isDebugOn)
        {
            foreach (SquareGrid s in Grid)
            {
                Canvas a = Instantiate(_canvasPrefabNameOfBiom, transform);
                Vector3 c = s.Center;
                c.y = _heightOfDebug;
                a.transform.position = c;
                _namesOfBiomsDebug.Add(a);
            }
        }

        Debug.Log("Number Of cells: " + Grid.Count);

        // With 225 cells this is 15.
        _cellsSqrt = (int) Mathf.Sqrt(Grid.Count);

        // Neighbour slots: 0 down-left, 1 down, 2 down-right, 3 left, 4 right, 5 up-left, 6 up, 7
        // up-right, where down means one row lower in z. Example for cell 16: left 15, right 17,
        // down-left 0, down 1, down-right 2, up-left 30, up 31, up-right 32.
        for (int i = 0; i < Grid.Count; i++)
        {

            int cellLeft = i - 1;
            int cellRight = i + 1;

            // Cells at the start of a row, where i % 15 is 0, get no left neighbour so links do
            // not wrap to the previous row.
            if(cellLeft >= 0 && (i % _cellsSqrt) != 0)
            {
                Grid[i].NeighbourCells[3] = Grid[cellLeft];
            }

            // Cells at the end of a row, such as 14 where 15 % 15 is 0, get no right neighbour.
            if ((cellRight % _cellsSqrt) != 0)
            {
                Grid[i].NeighbourCells[4] = Grid[cellRight];
            }

            int cellLeftDownCorner = (i - (_cellsSqrt)) - 1;
            int cellDown = (i - (_cellsSqrt));
            int cellRightDownCorner = (i - (_cellsSqrt)) + 1;

            // The diagonal slots depend on the left and right links set just above, which keeps
            // diagonals from wrapping across row ends.
            if(Grid[i].NeighbourCells[3] != null && cellLeftDownCorner >= 0)
            {
                Grid[i].NeighbourCells[0] = Grid[cellLeftDownCorner];
            }

            if(cellDown >= 0)
            {
                Grid[i].NeighbourCells[1] = Grid[cellDown];
            }

            if(Grid[i].NeighbourCells[4] != null && cellRightDownCorner >= 0)
            {
                Grid[i].NeighbourCells[2] = Grid[cellRightDownCorner];
            }

            int cellLeftTopCorner = i + (_cellsSqrt) - 1;
            int cellUp = i + (_cellsSqrt);
            int cellRightTopCorner = i + (_cellsSqrt) + 1;

            if(Grid[i].NeighbourCells[3] != null && cellLeftTopCorner < Grid.Count)
            {
                Grid[i].NeighbourCells[5] = Grid[cellLeftTopCorner];
            }

            if (cellUp < Grid.Count)
            {
                Grid[i].NeighbourCells[6] = Grid[cellUp];
            }

            if (Grid[i].NeighbourCells[4] != null && cellRightTopCorner < Grid.Count)
            {
                Grid[i].NeighbourCells[7] = Grid[cellRightTopCorner];
            }
        }
    }

    /// <summary>
    /// Returns the first biome whose asset name matches exactly, or null with a log message.
    /// </summary>
    public BiomCellScriptableObject FindBiomScriptableObjectByName(string biomName)
    {
        foreach (BiomCellScriptableObject biom in Bioms)
        {
            if (biom.name == biomName)
            {
                return biom;
            }
        }

        Debug.Log("No biom with this name");
        return null;
    }

    private void GenerateItemsInBufor()
    {
        Debug.Log("Generate item bufor");

        // Each prefab is passed with this fixed count, whatever its biome density.
        int numberOfInstanceOfItem = 217; //selected by generator because was most common

        // Runs once per cell, so a prefab used by several cells' biomes is passed to the buffer
        // once for each of those cells and each spawn entry that lists it.
        foreach (SquareGrid s in Grid)
        {
            foreach (BiomCellScriptableObject.ObjectsDensity spawn in s.TypeOfBiom.ListOfSpawn)
            {
                foreach(GameObject p in spawn.SpawnPrefab)
                {
                    _itemBufor.AddItemToBufor(p, numberOfInstanceOfItem);
                }
            }
        }
    }

    /// <summary>
    /// A temporary parent is made for the cells' generation work and destroyed once every cell has
    /// generated its positions.
    /// </summary>
    private void GenerateNewPositionsToUseForAllGrid()
    {
       
        GameObject handler = new GameObject("posHandler");

        foreach (SquareGrid s in Grid)
        {
            s.GeneratePositionsToUse(handler.transform);
        }

        Destroy(handler);

    }

    /// <summary>
    /// Reads Grid[0] to Grid[AmountOfCells - 1], so Grid must have at least AmountOfCells entries
    /// and every one of them a biome; a null TypeOfBiom would throw here.
    /// </summary>
    private void SaveBiomsInHardSaveFile()
    {
        string[] BiomNames = new string[AmountOfCells];
        for (int i = 0; i < AmountOfCells; i++)
        {
            BiomNames[i] = Grid[i].TypeOfBiom.name;
        }

        _saveDataGrid.SaveBioms(BiomNames);

        // The tally is only logged; for example 225 cells might report Forest 120, Field 80, River
        // 25.
        Dictionary<string, int> MapOfBioms = new Dictionary<string, int>();
        foreach (string s in BiomNames)
        {
            if (MapOfBioms.ContainsKey(s))
            {
                MapOfBioms[s]++;
            }
            else
            {
                MapOfBioms.Add(s, 1);
            }
        }

        foreach(KeyValuePair<string, int> kvPair in MapOfBioms)
        {
            Debug.Log("Biom: " + kvPair.Key + " ,number: " + kvPair.Value);
        }
    }

    /// <summary>
    /// Big positions of a cell are written before its small ones, cell by cell in grid order, each
    /// into the next free slot of the save arrays.
    /// </summary>
    private void SavePositionsToUseAndBiomsInHardSaveFile()
    {

        foreach (SquareGrid cell in Grid)
        {
            foreach (PossiblePositionToSpawn p in cell.PositionsToSpawnBIG)
            {
                _saveDataGrid.AddPositionToSaveData(p);

            }

            foreach (PossiblePositionToSpawn p in cell.PositionsToSpawnSMALL)
            {
                _saveDataGrid.AddPositionToSaveData(p);

            }

        }

    }

    /// <summary>
    /// Records the current season and then lets each cell choose what occupies its positions; the
    /// density check only logs and never stops generation.
    /// </summary>
    public void GenerateAndSetPositionInUse()
    {
        _currentSeason = TimeController.Instance.CurrentTimePeriod.PeriodSeason;
        CheckCompatibilityOfBiomDensitiesWithPositions();
        foreach (SquareGrid grid in Grid)
        {
            grid.SetObjectsToPositionsInUse();
        }

        
    }

    /// <summary>
    /// For each biome and each of the four seasons, sums the densities of spawn entries active in
    /// that season, split by item size, and compares the sums with a third of the per-cell position
    /// counts. With integer division the limits are 70 / 3 = 23 small and 20 / 3 = 6 big; three
    /// small entries of density 10 give 30 and log an error.
    /// </summary>
    private void CheckCompatibilityOfBiomDensitiesWithPositions()
    {
        //Checking if biom.Density is able to generate objects this position put not use. Position are stored forever.
        foreach(BiomCellScriptableObject biom in Bioms)
        {
            for (int currentSeason = 0; currentSeason < 4; currentSeason++)
            {
                int numberOfPositionsSmall = 0, numberOfPositionsBig = 0;
                foreach (BiomCellScriptableObject.ObjectsDensity density in biom.ListOfSpawn)
                {
                    if(Utils.CheckIfInSeasonPeriod(currentSeason, (int)density.seasonBeginning, (int)density.seasongEnding))
                    {
                        if(density.sizeOfItem == BiomCellScriptableObject.ObjectsDensity.SizeOfItem.SMALL)
                        {
                            numberOfPositionsSmall += density.Density;
                        }

                        if(density.sizeOfItem == BiomCellScriptableObject.ObjectsDensity.SizeOfItem.BIG)
                        {
                            numberOfPositionsBig += density.Density;
                        }
                    }
                }

                if (numberOfPositionsSmall > PositionPerCellSMALL / _densityDivider)
                {
                    Debug.LogError("Seasone: " + currentSeason + " Biom: " + biom.name + " too much density on small objects. Max density for small: " + (PositionPerCellSMALL / _densityDivider) + " ,we have: " + numberOfPositionsSmall);
                }

                if (numberOfPositionsBig > PositionsPerCellBIG / _densityDivider)
                {
                    Debug.LogError("Seasone: " + currentSeason + "Biom: " + biom.name + " too much density on big objects. Max density for big: " + (PositionsPerCellBIG / _densityDivider) + " ,we have: " + numberOfPositionsBig);
                }
            }
        }
    }

    private void UpdateActiveDeactiveItems()
    {
        if (_turnOff)
        {
            return;
        }

        

        // First search: a full scan picks the cell whose centre is nearest the tracked transform
        // and activates it.
        _positionOfPlayer = _playerExample.position;
        //WE ARE SEARCING FOR CURRENT CELL
        if (CurrentCell == null)
        {
            int kolejno = 0;
            float max = float.PositiveInfinity;

            foreach (SquareGrid s in Grid)
            {
                float distance = Vector3.Distance(s.Center, _positionOfPlayer);
                if (distance < max)
                {
                    max = distance;
                    CurrentCell = s;
                }
                kolejno++;
            }

            _lastCell = CurrentCell;
            CurrentCell?.Activate();
        }
        else
        {
            // Afterwards only neighbours are checked and the first one closer than the current
            // centre is taken, so CurrentCell moves at most one cell per frame and a fast jump
            // takes several frames to catch up.
            foreach (SquareGrid e in CurrentCell.NeighbourCells)
            {
                if (e != null)
                {
                    if (Vector3.Distance(e.Center, _playerExample.position) < Vector3.Distance(CurrentCell.Center, _playerExample.position))
                    {
                        CurrentCell = e;
                        break;
                    }
                }
            }
        }

        // On a cell change, each neighbour of the old cell that is neither the new current cell
        // nor one of its neighbours is deactivated, so active cells stay within the block around
        // CurrentCell.
        if (CurrentCell != _lastCell)
        {
            foreach (SquareGrid lastCell in _lastCell.NeighbourCells)
            {
                bool isCurrent = false;
                foreach (SquareGrid item in CurrentCell.NeighbourCells)
                {
                    if (lastCell == item || (lastCell == CurrentCell))
                    {
                        isCurrent = true;
                        break;

                    }

                }

                if (!isCurrent && (lastCell != null))
                {
                    lastCell.Deactive();
                    if (_isDebugOnLog)
                        Debug.Log("Turn off cell: " + lastCell.ID);
                }

            }
            _lastCell = CurrentCell;
        }


        // Debuging purpose: showing current cell, changing color active in future
      
        Vector3 CenterOfDebug = CurrentCell.Center;
        CenterOfDebug.y = _heightOfDebug;

        _currentCellDebug.transform.position = CenterOfDebug;

        int i = 0;
        // Marker i follows neighbour slot i; missing neighbours park their marker at the world
        // origin.
        foreach (SquareGrid cell in CurrentCell.NeighbourCells)
        {
            if (cell == null)
            {
                _neighbourCellsDebug[i].transform.position = Vector3.zero;
            }
            else
            {
                Vector3 CenterOfDebugCell = cell.Center;
                CenterOfDebugCell.y = _heightOfDebug;
                _neighbourCellsDebug[i].transform.position = CenterOfDebugCell;
                if (cell.IsActive == false)
                {
                    // Neighbours are activated here each frame when inactive, which also covers
                    // cells newly in range after a move.
                    cell.Activate();
                }

            }
            i++;
        }
    }

    /// <summary>
    /// With CurrentCell null, the next update does a full nearest-cell scan and reactivates from
    /// scratch.
    /// </summary>
    public void ResetPlayerPosition()
    {
        CurrentCell = null;

        foreach (SquareGrid e in Grid)
        {
            e.Deactive();
        }
    }

    /// <summary>
    /// Deactivates and discards the old grid before rerunning Awake and Start in Save mode, which
    /// rebuilds the grid, reclassifies biomes and rewrites the save file.
    /// </summary>
    public void ButtonSaveProcedure()
    {
        SaveMode = Mode.Save;
        ResetPlayerPosition();
        Grid.Clear();
        _points.Clear();
        Awake();
        Start();
    }

    /// <summary>
    /// Order matters: biomes must be set before they are saved and before positions are generated,
    /// and positions must be in use before the item buffer is filled from the cells' biomes.
    /// </summary>
    private void SaveProcedure()
    {

        ReadBiomsFromTerrain();
        SaveBiomsInHardSaveFile();

        GenerateNewPositionsToUseForAllGrid();
         
        SavePositionsToUseAndBiomsInHardSaveFile();

        GenerateAndSetPositionInUse();
        GenerateItemsInBufor();


        // Gives the first null slot's index plus one, or the array length when no slot is null;
        // only the log uses it.
        int numberOfBioms = 0;
        for (int i = 0; i < _saveDataGrid.BiomNames.Length; i++)
        {
            if(_saveDataGrid.BiomNames[i] == null)
            {
                numberOfBioms = i + 1;
                break;
            }

            numberOfBioms = _saveDataGrid.BiomNames.Length;
        }

        // Index of the first unused slot, which equals the number of positions written; it stays 0
        // when no slot is unused.
        int countPositions = 0;
        for (int i = 0; i < _saveDataGrid.IDPosition.Length; i++)
        {
            if (_saveDataGrid.IDPosition[i] == -1)
            {
                countPositions = i;
                break;
            }
        }

        Debug.Log("Everything is fine probb :), bioms: " + numberOfBioms + ", lenghth of positions: " + countPositions);
        SaveSystemGrid.Save(_saveDataGrid);
      

    }

    private void LoadProcedure()
    {
        // When no file can be read, falls back to a full Save procedure, so the first run creates
        // the file.
        SaveDataGrid data = SaveSystemGrid.Load();

        if(data == null)
        {
            SaveProcedure();
            return;
        }


        _saveDataGrid = data;

        LoadCellBiomsFromSaveFile();
        LoadPositionsToUseFromHARDSaveFile();

        //Player Create character / Load data and choose character
        if (!SaveFileManager.StartGameFromLoad)
        {
            Utils.DebugRed("Generate and set new pos in use bcs its new game");
            GenerateAndSetPositionInUse();
        }
        

        GenerateItemsInBufor();
    }

    /// <summary>
    /// Clearing first is needed because generation adds to each cell's PositionsInUse.
    /// </summary>
    public void RefreshAllPositionsInUseWithNewPositions()
    {
        ClearPositionsInUse();
        GenerateAndSetPositionInUse();
        GenerateItemsInBufor();
    }

    private void ClearPositionsInUse()
    {
        foreach (SquareGrid s in Grid)
        {
            s.PositionsInUse.Clear();
        }
    }

    /// <summary>
    /// Cell i gets the biome whose asset name equals saved entry i; a name with no matching asset
    /// leaves the cell's biome unchanged.
    /// </summary>
    private void LoadCellBiomsFromSaveFile()
    {
        for (int i = 0; i < Grid.Count; i++)
        {
            foreach (BiomCellScriptableObject boim in Bioms)
            {
                if (boim.name == _saveDataGrid.BiomNames[i])
                {
                    Grid[i].TypeOfBiom = boim;
                    break;
                }
            }


        }
    }

    /// <summary>
    /// Reads slots in order until the first -1 position ID, which marks the end of written data,
    /// and appends each entry to the big or small list of the cell it names; other size values are
    /// skipped.
    /// </summary>
    private void LoadPositionsToUseFromHARDSaveFile()
    {
        for (int i = 0; i < _saveDataGrid.IDSquareGrid.Length; i++)
        {
            if (_saveDataGrid.IDPosition[i] == -1)
            {
                Debug.Log("SaveData == -1, last good from laod file cell:" + _saveDataGrid.IDSquareGrid[i - 1]);
                break;
            }

            int ID = _saveDataGrid.IDSquareGrid[i];
            int IDPosition = _saveDataGrid.IDPosition[i];


            Vector3 posToSpawn = new Vector3(_saveDataGrid.PositionX[i], _saveDataGrid.PositionY[i], _saveDataGrid.PositionZ[i]);
            Vector3 rotationToSpawn = new Vector3(_saveDataGrid.RotationX[i], _saveDataGrid.RotationY[i], _saveDataGrid.RotationZ[i]);

            switch (_saveDataGrid.SizeOfItem[i])
            {
                case (int)(BiomCellScriptableObject.ObjectsDensity.SizeOfItem.SMALL):
                    {
                        Grid[ID].PositionsToSpawnSMALL.Add(new PossiblePositionToSpawn(ID, IDPosition, (BiomCellScriptableObject.ObjectsDensity.SizeOfItem)_saveDataGrid.SizeOfItem[i], posToSpawn, rotationToSpawn));
                        break;
                    }
                case (int)BiomCellScriptableObject.ObjectsDensity.SizeOfItem.BIG:
                    Grid[ID].PositionsToSpawnBIG.Add(new PossiblePositionToSpawn( ID, IDPosition, (BiomCellScriptableObject.ObjectsDensity.SizeOfItem)_saveDataGrid.SizeOfItem[i], posToSpawn, rotationToSpawn));
                    break;
            }

        }
    }

    private void RandomProcedure()
    {
        ReadBiomsFromTerrain();
    }

    /// <summary>
    /// Loads every biome asset under a Resources folder named Bioms; biome lookups elsewhere
    /// compare against these asset names.
    /// </summary>
    private void LoadBioms()
    {
        Bioms = Resources.LoadAll<BiomCellScriptableObject>("Bioms");
    }

    private void SetAllCellsRandom()
    {
        foreach (SquareGrid s in Grid)
        {
                s.TypeOfBiom = Bioms[Random.Range(0, Bioms.Length)];
        }
    }

    /// <summary>
    /// Samples each cell on a grid of points spaced a tenth of the cell width apart, about 10 by 10
    /// = 100 samples for the default cell of 266.67, and picks the biome from the most common
    /// terrain texture. Rays start at y = 500 and reach 700 units down, so terrain between y = 500
    /// and y = -200 is found.
    /// </summary>
    private void ReadBiomsFromTerrain()
    {

        float amountTexture = 10f; 
        float distance = Mathf.Abs(Grid[0].Pos1.x - Grid[0].Pos2.x) / amountTexture;

        Ray ray = new Ray();
        ray.direction = Vector3.down;

        //loop each cell
        for (int i = 0; i < Grid.Count; i++)
        {
        // Texture name to sample count, rebuilt for every cell.
        Dictionary<string, int> textureMap = new Dictionary<string, int>();

            //this two loopy make from grid a lot of gird to check textures
            for (float z = Grid[i].Pos1.z; z < Grid[i].Pos2.z; z += distance)
            {
                for (float x = Grid[i].Pos1.x; x < Grid[i].Pos2.x; x += distance)
                {
                    float iteratorForX = x;
                    float iteratorForZ = z;
                    Vector3 debugRayPos = new Vector3(iteratorForX, 500, iteratorForZ);


                    ray.origin = debugRayPos; //SHOOT RAY FROM VERY TOP
                    if (Physics.Raycast(ray, out RaycastHit raycastHit, 700f, TerrainLayer))
                    {
                        // get terrain data
                        Terrain terrain = raycastHit.collider.GetComponent<Terrain>();
                        if (terrain)
                        {
                            // Gets texture index
                            Texture textureIdx = _terrainDetector.GetActiveTerrainTextureIdx(raycastHit.point, terrain);
                            if (textureMap.ContainsKey(textureIdx.name))
                            {
                                textureMap[textureIdx.name]++;
                            }
                            else
                            {
                                textureMap.Add(textureIdx.name, 1);
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Cant hit terrain: " + debugRayPos);
                    }
                }
            }

            if (textureMap.Count == 0)
            {
                Debug.Log("Texture amount is empty");
            }


            string textureMax = null;
            // Only a strictly larger count replaces the leader, so on a tie the texture met first
            // in enumeration wins.
            foreach (KeyValuePair<string, int> kvp in textureMap)
            {
                if (textureMax == null)
                {
                    textureMax = kvp.Key;
                }
                else
                {
                    if (kvp.Value > textureMap[textureMax])
                    {
                        textureMax = kvp.Key;
                    }
                }
            }


            // Texture names are tested in order, so a name containing both Mossy and Grass maps to
            // Forest, and a cell with no terrain hits gets the NULL biome.
            if (textureMax == null)
            {
                Grid[i].TypeOfBiom = GetBiomByName("NULL");
            }
            else if (textureMax.Contains("Mossy"))
            {
                Grid[i].TypeOfBiom = GetBiomByName("Forest");
            }
            else if (textureMax.Contains("Sand") || textureMax.Contains("Rock"))
            {
                Grid[i].TypeOfBiom = GetBiomByName("River");
            }
            else if (textureMax.Contains("Grass"))
            {
                Grid[i].TypeOfBiom = GetBiomByName("Field");
            }
            else
            {
                Grid[i].TypeOfBiom = GetBiomByName("NULL");
            }
        }

    }

    /// <summary>
    /// Same lookup as FindBiomScriptableObjectByName but reports a miss as an error.
    /// </summary>
    private BiomCellScriptableObject GetBiomByName(string nameOfBiom)
    {
        foreach (BiomCellScriptableObject s in Bioms)
        {
            if (s.name == nameOfBiom)
            {
                return s;
            }
        }
        Debug.LogError("No biom with this name");
        return null;
    }

    private void SetAllCells(string biomName)
    {
        foreach (SquareGrid s in Grid)
        {
           
                s.TypeOfBiom = FindBiomScriptableObjectByName(biomName);
            
        }
    }

    private void ShowNeighbours(SquareGrid s)
    {
        foreach (SquareGrid n in s.NeighbourCells)
        {
            if (n != null)
            {
                Debug.DrawLine(n.Center, s.Center, Color.green, 1f);
            }
        }
    }
    /// <summary>
    /// Draws each cell's neighbour links for one second, one cell per second, so walking the full
    /// 225-cell grid takes 225 seconds.
    /// </summary>
    IEnumerator ShowAllNeighbours()
    {
        for (int i = 0; i < Grid.Count; i++)
        {
            ShowNeighbours(Grid[i]);
            yield return new WaitForSeconds(1f);
        }
    }

    IEnumerator TestSeq(float f)
    {
        yield return new WaitForSeconds(f);
        Debug.Log("Spawn");
        yield return new WaitForSeconds(f);
        Debug.Log("EnaItem");
    }

    #region DEBUG_FUNCTIONS
    [SerializeField] private bool _isDebugOnLog;
    void StartDebug()
    {
        // Labels are filled only when the first label still reads NULL; each label then shows its
        // cell's biome name and ID.
        if (_namesOfBiomsDebug[0].transform.GetChild(0).GetComponent<Text>().text == "NULL")
        {
            for (int i = 0; i < _namesOfBiomsDebug.Count; i++)
            {
                if (Grid[i].TypeOfBiom != null)
                {
                    _namesOfBiomsDebug[i].transform.GetChild(0).GetComponent<Text>().text = Grid[i].TypeOfBiom.name + " " + Grid[i].ID;
                }

            }
        }
    }

    void DebugUpdate()
    {
        ActivateEverythingDebug(_isDebugOn);
    }

    void ActivateEverythingDebug(bool b)
    {
        if (_turnOff)
            return;


        // The state is compared with the current-cell marker only, so all debug objects are
        // toggled together once per change rather than every frame.
        if (_currentCellDebug.activeSelf != b)
        {
            _currentCellDebug.SetActive(b);
            foreach (GameObject a in _neighbourCellsDebug)
            {
                a.SetActive(b);
            }
            foreach (GameObject a in _pointsDebug)
            {
                a.SetActive(b);
            }

            for (int i = 0; i < _namesOfBiomsDebug.Count; i++)
            {
                _namesOfBiomsDebug[i].gameObject.SetActive(b);
            }
        }
    }

    #endregion

    /// <summary>
    /// Season captured each time positions in use are generated.
    /// </summary>
    private TimePeriodPreset.Season _currentSeason { get; set; }
    public TimePeriodPreset.Season GetCurrentSeason { get => _currentSeason; }
    public bool IsRefreshPerSeason { get; set; }
    private TimePeriodPreset.Season _lastRefreshSeason { get; set; }
    public TimePeriodPreset.Season GetLastRefreshSeason { get => _lastRefreshSeason;}
    public TimePeriodPreset.Season SetLastRefreshSeason { set => _lastRefreshSeason = value; }

    /// <summary>
    /// Positions in use are regenerated on waking only when per-season refresh is on and the season
    /// has changed since the last refresh; the new season is then stored so waking again in the
    /// same season does nothing.
    /// </summary>
    public void OnGetUp()
    {
        TimePeriodPreset.Season curSeason = TimeController.Instance.CurrentTimePeriod.PeriodSeason;
        bool isDifferentFromLastRefresh = (_lastRefreshSeason != curSeason);

        if (IsRefreshPerSeason & isDifferentFromLastRefresh)
        {
            RefreshAllPositionsInUseWithNewPositions();
            _lastRefreshSeason = curSeason;
            Debug.Log("World items get up");
        }
    }

    public void OnSleep(bool bInBed)
    {
        
    }

    public void OnSit()
    {
        
    }

    /// <summary>
    /// Counts every index in every cell's PositionsInUse, one per placed item, and also logs how
    /// many cells hold any.
    /// </summary>
    public int CalculateRequiredMemoryForSaveFile()
    {
        int requiredMemory = 0;
        int occupiedCells = 0;

        foreach (SquareGrid cell in Grid)
        {
            if (cell.PositionsInUse.Count != 0)
            {
                occupiedCells++;
            }

            foreach (ItemPositionRotation item in cell.PositionsInUse)
            {
                foreach (int index in item.Index)
                {
                    requiredMemory++;
                }
            }
        }

        Debug.Log("Required memory for save file: " + requiredMemory + " , occupied cells: " + occupiedCells);
        return requiredMemory;
    }

    #region STATIC
    //memory for list position to use, STATIC
    public const int PositionSaveFileSize = 2000000;

    public const int PositionsPerCellBIG = 20;
    public const int PositionPerCellSMALL = 70;
    public const float DistanceRequiredBig = 2;
    public const float DistanceRequiredSmall = 0.2f;
    /// <summary>
    /// Biome density sums per season must stay within a third of the per-cell position counts.
    /// </summary>
    private const int _densityDivider = 3;
    #endregion

    #region SAVE_MANAGER

    [System.Serializable]
    public class SaveDataGrid
    {
        public string[] BiomNames;
        /// <summary>
        /// Cursor to the first slot that may be free, so each add does not rescan from zero; being
        /// a field, it is serialized with the arrays.
        /// </summary>
        private int freeIndex;
        public int[] IDSquareGrid;
        public int[] IDPosition;
        public int[] SizeOfItem;

        public float[] PositionX;
        public float[] PositionY;
        public float[] PositionZ;
        public float[] RotationX;
        public float[] RotationY;
        public float[] RotationZ;

        public SaveDataGrid(int memory)
        {

            // Requires WorldItemsManager.Instance to be set and AmountOfCells computed, as Awake
            // does just before constructing it.
            BiomNames = new string[WorldItemsManager.Instance.AmountOfCells];
            IDSquareGrid = new int[memory];
            IDPosition = new int[memory];
            SizeOfItem = new int[memory];

            PositionX = new float[memory];
            PositionY = new float[memory];
            PositionZ = new float[memory];
            RotationX = new float[memory];
            RotationY = new float[memory];
            RotationZ = new float[memory];

            // Float arrays stay at zero; only the three int arrays get the -1 marker that readers
            // check.
            for (int i = 0; i < memory; i++)
            {
                IDSquareGrid[i] = -1;
                IDPosition[i] = -1;
                SizeOfItem[i] = -1;
            }

        }

        /// <summary>
        /// biomNames must not be longer than AmountOfCells or the copy throws.
        /// </summary>
        public void SaveBioms(string[] biomNames)
        {
            for(int i = 0; i < biomNames.Length; i++)
            {
                BiomNames[i] =  biomNames[i];
                if(biomNames.Length - 1 == i)
                {
                    Debug.Log("iterations: " + i);
                }
            }
        }

        /// <summary>
        /// Writes into the first unused slot at or after freeIndex and returns that slot; when
        /// every slot is used, nothing is written and 0 is returned.
        /// </summary>
        public int AddPositionToSaveData(PossiblePositionToSpawn possiblePositionToSpawn)
        {

            for (int i = freeIndex; i < IDSquareGrid.Length; i++)
            {
                if (IDSquareGrid[i] == -1)
                {
                    freeIndex = i + 1;
                    IDSquareGrid[i] = possiblePositionToSpawn.CellID;
                    IDPosition[i] = possiblePositionToSpawn.IDPosition;
                    SizeOfItem[i] = (int)possiblePositionToSpawn.Size;
                    PositionX[i] = possiblePositionToSpawn.Position.x;
                    PositionY[i] = possiblePositionToSpawn.Position.y;
                    PositionZ[i] = possiblePositionToSpawn.Position.z;
                    RotationX[i] = possiblePositionToSpawn.EulerRotation.x;
                    RotationY[i] = possiblePositionToSpawn.EulerRotation.y;
                    RotationZ[i] = possiblePositionToSpawn.EulerRotation.z;

                    return i;
                }
            }

            return 0;

        }
    }

    public static class SaveSystemGrid
    {
        /// <summary>
        /// Resolved under the project's data folder; Load also tries the platform streaming assets
        /// folder when this file is absent.
        /// </summary>
        private static readonly string _path = Application.dataPath + "/StreamingAssets/ItemGridSave/itemGrid.farmer";
        public static void Save(SaveDataGrid saveDataGrid)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            Debug.Log("Save positions items in file: " + _path);



            // FileMode.Create replaces any existing file with the new data.
            FileStream stream = new FileStream(_path, FileMode.Create);

            formatter.Serialize(stream, saveDataGrid);
            stream.Close();
        }

        /// <summary>
        /// Returns null only when neither path holds a file; deserialization uses a custom type
        /// binder on both paths, while Save writes without one.
        /// </summary>
        public static SaveDataGrid Load()
        {
            FileStream stream;

            if (File.Exists(_path))
            {
                Debug.Log("Load grid from file: " + _path);
                BinaryFormatter formatterEditor = new BinaryFormatter();
                formatterEditor.Binder = new SerializationBinderFromUnityToFL("FLProject");
                stream = new FileStream(_path, FileMode.Open);
   
                SaveDataGrid data = formatterEditor.Deserialize(stream) as SaveDataGrid;
                stream.Close();
                return data;
            }
            else
            {
                Debug.Log("Save file not found in: " + _path);

                Debug.Log("Build Mode activated");
                string pathBuild = Application.streamingAssetsPath + "/ItemGridSave/itemGrid.farmer";
                if (!File.Exists(pathBuild))
                {
                    return null;
                }
                Debug.Log("Load grid from file: " + pathBuild);
                BinaryFormatter formatterBuild = new BinaryFormatter();
                formatterBuild.Binder = new SerializationBinderFromUnityToFL("FLProject");
                stream = new FileStream(pathBuild, FileMode.Open);

                SaveDataGrid data = formatterBuild.Deserialize(stream) as SaveDataGrid;
                stream.Close();
                return data;
            }


        }

    }
    #endregion

    /// <summary>
    /// Chosen in the inspector and read in Start; ButtonSaveProcedure switches it to Save.
    /// </summary>
    private enum Mode
    {
        Save,
        Load,
        Random
    }
}
