/*
 * Saves the game to files and restores a running scene from them, as a single scene-wide
 * MonoBehaviour. Awake loads item data and prefab categories from Resources. Start subscribes a
 * renaming pass that gives every saveable scene object a unique name, which loading later uses to
 * match saved records. Update advances in-game time and triggers an auto-save when enough time has
 * passed and the pause menu allows it. Loading first places the camera and player, waits for
 * MultiSceneManager to finish loading, then MidLoad restores the player, inventory, world-item
 * grid, instantiated objects, named scene objects, managers, time and weather, and finally calls
 * PostLoad on everything it restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.IO;

using System.Globalization;

public class SaveFileManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other components can reach it from their own Start onward; a second
    /// instance would overwrite it.
    /// </summary>
    public static SaveFileManager Instance;
    /// <summary>
    /// Raised once by ThirtySecondsDelayAfterLoading, 30 seconds after a load finishes.
    /// </summary>
    public System.Action OnDelayedAfterLoadingThirtySeconds;

    GameObject _player;
    Inventory _inventory;
    TimeController _timeController;
    EnviroManager _enviroManager;
    ScreenShotHandler _screenShotHandler;
    CheatDetectionManager _cheatDetectorManager;
    GUIPauseMenu _pauseMenu;

    public LoadAssetFromResource LoadAssetsFromResource { get; private set; }
    /// <summary>
    /// Filled once in Awake by LoadAllItemDatas; GetItemDataByString searches it in list order, so
    /// the first entry with a matching name wins.
    /// </summary>
    public List<ItemData> ItemDatas { get; private set; } = new List<ItemData>();
    /// <summary>
    /// Maps a base object name to the last suffix number handed out for it; cleared at the start of
    /// every renaming pass.
    /// </summary>
    public Dictionary<string, int> NamesAndNumberOfMono = new Dictionary<string, int>();
    /// <summary>
    /// Next ID that GiveSaveID hands out. It starts at 1 because 0 means "no ID yet", and MidLoad
    /// overwrites it from the save so new IDs continue after the loaded ones.
    /// </summary>
    public int CurrentSaveID { get; set; } = 1;
    public System.Action OnPostLoad { get; set; }

    private float _timeInGameMulti = 1.0f;
    /// <summary>
    /// Accumulates Time.deltaTime scaled by _timeInGameMulti; MidLoad replaces it with the saved
    /// value.
    /// </summary>
    public float InGameTime = 0.0f;
    public bool DebugError = false;
    public List<int> AnimalsInPenAlreadyLoaded = new List<int>();

    /// <summary>
    /// Seconds of Time.deltaTime since the last auto-save or failed attempt; other code can reset
    /// it through SetTimeAutoSave.
    /// </summary>
    private float _timeAutoSave = 0.0f;
    /// <summary>
    /// 1200 seconds, i.e. twenty minutes of Time.deltaTime between auto-saves.
    /// </summary>
    private const float _timeRequirementAutoSave = (60.0f * 20.0f);
    private bool _optionsAutoSave = true;
    /// <summary>
    /// Set while SetCorrectPlayerPosition polls; cleared by OnAllLoadingDoneByMSM.
    /// </summary>
    private bool m_bWaitingForMSM = false;

    /// <summary>
    /// True from LoadSaveFile until the end of the load coroutine.
    /// </summary>
    public static bool IsLoading { get; private set; }
    public static bool StartGameFromLoad { get; set; }
    public float SetTimeInGameMulti { set { _timeInGameMulti = value; } }
    public float GetTimeInGameMulti { get { return _timeInGameMulti; } }
    public bool SetOptionsAutoSave { set { _optionsAutoSave = value; } }
    public bool GetOptionsAutoSave { get { return _optionsAutoSave; } }
    public float SetTimeAutoSave { set { _timeAutoSave = value; } }
    /// <summary>
    /// True only when the timer has passed 1200 seconds and the player's auto-save option is on.
    /// </summary>
    private bool _isAutoSaveVaiable
    {
        get
        {
            return _timeAutoSave > _timeRequirementAutoSave && _optionsAutoSave;
        }
    }
    /// <summary>
    /// Sets Instance before anything else, so other components can use it from Start onward. Item
    /// data and prefab lists must be ready before any load asks for them.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // Every PrefabsLoadByCategory asset under Resources/PrefabsSaveLoad; MidLoad uses these to
        // instantiate saved objects that are not items.
        var myItemList = Resources.LoadAll("PrefabsSaveLoad", typeof(PrefabsLoadByCategory)).Cast<PrefabsLoadByCategory>().ToList();

        LoadAssetsFromResource = new LoadAssetFromResource(myItemList);
        LoadAllItemDatas();
        _cheatDetectorManager = GetComponent<CheatDetectionManager>();
    }
    /// <summary>
    /// Relies on Player, TimeController, EnviroManager, ScreenShotHandler, MultiSceneManager and
    /// GUIManager instances existing by now.
    /// </summary>
    void Start()
    {
        _player = Player.Instance.gameObject;
        _inventory = _player.GetComponent<Inventory>();
        _timeController = TimeController.Instance;
        _enviroManager = EnviroManager.Instance;
        _screenShotHandler = ScreenShotHandler.Instance;

        // Names are regenerated each time MultiSceneManager reports delayed loading done, so they
        // reflect the scene contents at that moment.
        MultiSceneManager.Instance.OnDelayedLodingDoneEvent += GenerateIndyvidualNamesForObjectsInScene;
        _pauseMenu = GUIManager.Instance.PauseMenu;
    }

    // Update is called once per frame
    void Update()
    {
        // With a multiplier of 2 and a 0.5 s frame, in-game time grows by 1.
        InGameTime += Time.deltaTime * _timeInGameMulti;

        //Time save

        _timeAutoSave += Time.deltaTime;

        AutoSaveCheck();

    }
    /// <summary>
    /// On success the timer restarts from 0. On failure it is set to 1080, which is 120 seconds
    /// short of the threshold, so the next attempt comes two minutes later instead of every frame.
    /// </summary>
    private void AutoSaveCheck()
    {
        if (_isAutoSaveVaiable)
        {
            if (SaveGameForAutoSave())
            {
                _timeAutoSave = 0;
                Debug.Log("Successful auto save");
            }
            else
            {
                Debug.Log("Can't auto save here");
                _timeAutoSave = _timeRequirementAutoSave - 120.0f;
            }
        }
    }

    /// <summary>
    /// Saves only when the pause menu's CanSaveNow(true) allows it. It returns whether a save
    /// happened, so AutoSaveCheck can choose its retry delay.
    /// </summary>
    public bool SaveGameForAutoSave()
    {

        if (_pauseMenu.CanSaveNow(true))
        {
            Debug.Log("Saving AutoSave");
            SaveGame(true);
            Player.Instance.SpeakAbility.Speak("GameSavedSuccessfully");
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// IDs are given only once. With CurrentSaveID 5, an object whose SaveID is 0 or negative gets
    /// 5 and the counter becomes 6; an object that already has 3 keeps it and the counter stays.
    /// </summary>
    public void GiveSaveID(ISaveObject saveObject)
    {
        if (saveObject.SaveID > 0)
        {
            return;
        }
        saveObject.SaveID = CurrentSaveID;
        CurrentSaveID++;
    }

    /// <summary>
    /// Scans every ISaveObject in the scene. It returns null after logging an error when no ID
    /// matches, and also returns null when the match is not a MonoBehaviour.
    /// </summary>
    public MonoBehaviour GetSaveObjectByID(int id)
    {
        ISaveObject item = Utils.FindAllObjectsOfTypeInScene<ISaveObject>().Find(x => x.SaveID == id);
        if (item == null)
        {
            Debug.LogError("Save file manager: cant find object with ID: " + id);
        }
        return item as MonoBehaviour;
    }

    /// <summary>
    /// Gives each saveable object a name of the form base_n. The base is the current name with
    /// everything from its first '(' to its last ')' removed and trailing spaces trimmed. For
    /// example, "Rock (3)" becomes "Rock_0", and a later "Rock (7)" becomes "Rock_1". MidLoad finds
    /// non-dynamic objects by these names, so both must walk the scene with the same filter.
    /// </summary>
    public void GenerateIndyvidualNamesForObjectsInScene()
    {

        NamesAndNumberOfMono.Clear();
        List<GameObject> WorldObjects = Utils.FindAllGameObjectsInScene();
        foreach (var go in WorldObjects)
        {
            if (SkipObjectInSaveFile(go))
            {
                continue;
            }

            string name = go.name;
            char[] charr = name.ToCharArray();

            int firstBr = -1;
            int lastBr = -1;

            // firstBr records the first '(' only, while lastBr is updated on every ')', so nested
            // or repeated brackets are removed as one span.
            for (int i = 0; i < charr.Length; i++)
            {
                if (charr[i] == '(' && firstBr == -1)
                {
                    firstBr = i;
                }
                if (charr[i] == ')')
                {
                    lastBr = i;
                }

            }
            if (firstBr != -1 && lastBr != -1)
            {
                int lengthOfDel = lastBr - firstBr + 1;
                name = name.Remove(firstBr, lengthOfDel);
            }

            charr = name.ToCharArray();

            // Walks backwards, dropping spaces left behind by the bracket removal, and stops at
            // the first character that is not a space.
            for (int i = charr.Length - 1; i >= 0; i--)
            {
                if (charr[i] != ' ')
                {
                    break;
                }
                name = name.Remove(i);
            }

            string toAdd = name;
            // The first object with a base name gets suffix 0; each further one increments the
            // stored count before it is used.
            if (NamesAndNumberOfMono.ContainsKey(name))
            {
                NamesAndNumberOfMono[name]++;
            }
            else
            {
                NamesAndNumberOfMono.Add(name, 0);
            }
            toAdd += "_" + NamesAndNumberOfMono[name];
            go.name = toAdd;
        }
    }
    /// <summary>
    /// Skips any object with no ISaveObject component, and any object SkipInSaveFileBody rejects.
    /// </summary>
    public bool SkipObjectInSaveFile(GameObject go)
    {
        if (go.GetComponent<ISaveObject>() == null || SkipInSaveFileBody(go))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Skips a component that is not an ISaveObject, one flagged IgnoreSave, one under a skipped
    /// hierarchy, or one whose transform name contains "Clone)", the suffix Unity adds to
    /// instantiated copies.
    /// </summary>
    public bool SkipMonoInSaveFile(MonoBehaviour mb)
    {
        bool saveInterface = mb is ISaveObject;
        bool ignore = false;

        if (saveInterface)
        {
            ignore = (mb as ISaveObject).IgnoreSave;
        }

        bool contBool = mb.transform.name.Contains("Clone)");

        return !saveInterface || SkipInSaveFileBody(mb.gameObject) || contBool || ignore;
    }
    /// <summary>
    /// Rejects objects saved by other routes. That covers anything whose root is DynamicsHolder,
    /// anything under the player, WorldItemsManager, AnimalsManager or BuildingAdministrator, and
    /// anything whose direct parent is a container Item or an ItemStack. It also covers anything
    /// under GameManager except the Day05 subtree. With no Player instance nothing is rejected.
    /// </summary>
    public bool SkipInSaveFileBody(GameObject go)
    {
        if (Player.Instance == null)
            return false;

        bool respawnedItem = go.transform.root == DynamicsHolder.Instance.transform;
        bool itemInPlayerInventory = go.transform.IsChildOf(Player.Instance.transform);
        // WorldItemsManager may be absent; in that case this check is false instead of throwing.
        bool worldItem = WorldItemsManager.Instance != null ? go.transform.IsChildOf(WorldItemsManager.Instance.transform) : false;
        bool respawnedAnimal = go.transform.IsChildOf(AnimalsManager.Instance.transform);
        bool Building = go.transform.IsChildOf(BuildingAdministrator.Instance.transform);

        bool IsInventory = false;
        bool IsItemStack = false;

        Transform parentTransform = go.transform.parent;
        if (parentTransform != null)
        {
            Item item = parentTransform.GetComponent<Item>();
            ItemStack eqSlot = parentTransform.GetComponent<ItemStack>();
            if (item != null && item.ItemData.IsContainer)
            {
                IsInventory = true;
            }
            if (eqSlot != null)
            {
                IsItemStack = true;
            }
        }
        // An object under GameManager is skipped unless it sits inside GameManager.Day05, whose
        // objects are kept.
        bool inGameManager = go.transform.IsChildOf(GameManager.Instance.transform);
        bool inDay05Fader = false;
        if (inGameManager)
        {
            inDay05Fader = !go.transform.IsChildOf(GameManager.Instance.Day05.transform);
        }

        return respawnedItem || IsInventory || IsItemStack || itemInPlayerInventory || worldItem || respawnedAnimal || Building || inDay05Fader;
    }

    /// <summary>
    /// Empties every grid cell's PositionsInUse, so the load can refill them from the save without
    /// mixing in the current session's positions.
    /// </summary>
    public void ClearWorldItemsPositionsInUse()
    {
        foreach (var cell in WorldItemsManager.Instance.Grid)
        {
            cell.PositionsInUse.Clear();
        }
    }
    /// <summary>
    /// Builds the file name from local time as day_month_year_hour_minute_second.save, with no zero
    /// padding. Two saves within the same second therefore get the same name. The screenshot takes
    /// the same stem with .png, because Remove(Length - 5) strips the five characters of ".save".
    /// </summary>
    public string SaveGame(bool autoSave = false)
    {
        SaveFileIO saveFile = new SaveFileIO(this, _player, _timeController);
        DateTime currentDay = DateTime.Now;
        string nameOfFile = null;
        nameOfFile += currentDay.Day + "_";
        nameOfFile += currentDay.Month + "_";
        nameOfFile += currentDay.Year + "_";
        nameOfFile += currentDay.Hour + "_";
        nameOfFile += currentDay.Minute + "_";
        nameOfFile += currentDay.Second;

        nameOfFile += ".save";

        string SS_NameOfFile = nameOfFile.Remove(nameOfFile.Length - 5);
        SS_NameOfFile += ".png";
        _screenShotHandler.TakeScreenShot(SS_NameOfFile);

        saveFile.AutoSave = autoSave;
        SaveSystemGame.Save(saveFile, nameOfFile);
        // After each save, asks the save database to drop the auto-save beyond its limit.
        SteamCloud.Instance.QuickAccessToSaveFileDataBase.FindAndRemoveAutoSaveIfOverLimit();
        return nameOfFile;
    }

    /// <summary>
    /// Hides the GUI and starts the load coroutine by its string name; IsLoading stays true until
    /// that coroutine finishes.
    /// </summary>
    public void LoadSaveFile(string nameOfFile)
    {
        IsLoading = true;
        GUIManager.Instance.gameObject.SetActive(false);
        StartCoroutine("SetCorrectPlayerPosition", nameOfFile);
    }
    public void LoadContinue()
    {
        if (!CheckIfThereIsFileToContinue(out string nameOfFile))
        {
            Debug.LogError("No File to continue");
            return;
        }
        LoadSaveFile(nameOfFile);
    }
    /// <summary>
    /// Returns false with a null name when there is no SteamCloud instance or it has no file to
    /// continue.
    /// </summary>
    public static bool CheckIfThereIsFileToContinue(out string nameOfFile)
    {
        if (SteamCloud.Instance)
        {
            nameOfFile = SteamCloud.Instance.QuickAccessToSaveFileDataBase.GetFileToContinue();
            Utils.DebugGreen("continue name of file: " + nameOfFile);
            if (nameOfFile != null)
            {
                return true;
            }
            return false;
        }
        nameOfFile = null;
        return false;


    }
    /// <summary>
    /// Handler for MultiSceneManager.OnAllLoadingDoneEvent; clearing the flag ends the wait loop in
    /// SetCorrectPlayerPosition.
    /// </summary>
    void OnAllLoadingDoneByMSM()
    {
        Debug.Log("Waiting for MSM is over.");
        m_bWaitingForMSM = false;
    }

    public void MakeArtificialError()
    {
        GameObject goNull = null;
        goNull.GetComponent<AIAnimal2_0>();
    }

    /// <summary>
    /// Loads the file, then places the camera and player first so MultiSceneManager loads scenes
    /// around the saved spot. It waits until that loading is done and pauses streaming of scenes
    /// and world items while MidLoad runs. Afterwards it places the camera and player again and
    /// re-enables streaming and the GUI.
    /// </summary>
    IEnumerator SetCorrectPlayerPosition(string nameOfFile)
    {
        SaveFileIO saveFile = SaveSystemGame.Load(nameOfFile);
        _cheatDetectorManager.SetTimeINGameForRAMCheck(saveFile.InGameTime);
        // Only saves not marked "Universal" need a culture for their date strings. Dev-console
        // builds try to detect it from the saved data, while release builds use the system's
        // current culture. Both are reset to InvariantCulture at the end of loading.
        if (Version.Instance.GetVersionData.EnableDevConsole)
        {
            Utils.DebugGreen("Check culture in Beta");
            if (saveFile.DateStringCulture != "Universal")
            {
                Utils.DebugGreen("Culture is not universal in Beta");
                DetectSystemCulture(saveFile);
            }
        }
        else
        {
            Utils.DebugGreen("Check culture in release");
            if (saveFile.DateStringCulture != "Universal")
            {
                Utils.DebugGreen("Culture is not universal in release");
                GameManager.Instance.CurrentDateStringCulture = CultureInfo.CurrentCulture;
                Debug.Log("Current culture: " + GameManager.Instance.CurrentDateStringCulture.Name);
            }
        }

        CameraController.Instance.transform.position = new Vector3(saveFile.CameraPosition[0], saveFile.CameraPosition[1], saveFile.CameraPosition[2]);

        CameraController.Instance.SetRotation(saveFile.CameraRotation[0], saveFile.CameraRotation[1]);

        _player.transform.position = new Vector3(saveFile.PlayerPosition[0], saveFile.PlayerPosition[1], saveFile.PlayerPosition[2]);
        _player.transform.rotation = Quaternion.Euler(new Vector3(saveFile.PlayerRotation[0], saveFile.PlayerRotation[1], saveFile.PlayerRotation[2]));

        Debug.Log("PLAYER POS: " + _player.transform.position);

        // Subscribe and set the flag before yielding, so the completion event cannot be missed by
        // the polling loop.
        MultiSceneManager.Instance.SetHoldForLoading(false);
        MultiSceneManager.Instance.OnAllLoadingDoneEvent += OnAllLoadingDoneByMSM;
        m_bWaitingForMSM = true;
        CustomModeManager.CustomModeActivated = saveFile.CustomMode;
        AchievementsManager.Instance.Refresh();

        while (m_bWaitingForMSM)
        {
            yield return new WaitForFixedUpdate();
        }

        MultiSceneManager.Instance.OnAllLoadingDoneEvent -= OnAllLoadingDoneByMSM;

        Debug.Log("Proper loading started");

        // Scene streaming and world-item updates are paused so they do not act on a half-restored
        // world.
        MultiSceneManager.Instance.enabled = false;
        WorldItemsManager.Instance.enabled = false;

        Physiology physiology = _player.GetComponent<Physiology>();

        // The player is parked at the origin and then 100 units below it while objects are
        // restored; the saved position is applied again after MidLoad.
        _player.transform.position = Vector3.zero;

        // Date holds year, month, day, hour and minute in that order; seconds and milliseconds are
        // set to zero.
        System.DateTime date = new DateTime(year: saveFile.Date[0], month: saveFile.Date[1], day: saveFile.Date[2], saveFile.Date[3], saveFile.Date[4], 0, 0);

        List<ISaveManager> additionalObjects = new List<ISaveManager>();
        List<ISaveObject> dynamicItems = new List<ISaveObject>();
        List<ISaveObject> noDynamicObject = new List<ISaveObject>();

        InGameTime = saveFile.InGameTime;

        yield return new WaitForSeconds(0.05f);


        _player.transform.position = Vector3.zero + Vector3.down * 100f;

        // In the editor an exception in MidLoad propagates. In builds it is caught, logged and
        // reported through the error notifier, and the coroutine then goes on to re-enable
        // managers and the GUI.
        if (Application.isEditor)
        {
            Debug.Log("Mid Load editor");
            MidLoad(saveFile, physiology, date, dynamicItems, noDynamicObject, additionalObjects);
        }
        else
        {
            try
            {
                Debug.Log("Mid load build");
                MidLoad(saveFile, physiology, date, dynamicItems, noDynamicObject, additionalObjects);
            }
            catch (Exception error)
            {

                Debug.LogError("Load error/exc message : " + error.Message + " ,Exception in file: " + nameOfFile);
                Debug.LogError("Load error/esc stack trace: " + error.StackTrace);
                Debug.LogError("Load error/esc source: " + error.Source);
                GUIManager.Instance.GUIErrorNotifier.Open();
            }
        }


        // Waits one frame before the final placement of camera and player.
        yield return 0;



        CameraController.Instance.transform.position = new Vector3(saveFile.CameraPosition[0], saveFile.CameraPosition[1], saveFile.CameraPosition[2]);
        CameraController.Instance.SetRotation(saveFile.CameraRotation[0], saveFile.CameraRotation[1]);

        _player.transform.position = new Vector3(saveFile.PlayerPosition[0], saveFile.PlayerPosition[1], saveFile.PlayerPosition[2]);
        _player.transform.rotation = Quaternion.Euler(new Vector3(saveFile.PlayerRotation[0], saveFile.PlayerRotation[1], saveFile.PlayerRotation[2]));


        // Returns physiology to normal mode after MidLoad switched it to tutorial mode.
        physiology.ChangeMode(PhysiologyMode.normal);

        MultiSceneManager.Instance.enabled = true;
        WorldItemsManager.Instance.enabled = true;

        GUIManager.Instance.gameObject.SetActive(true);

        WorldItemsManager.Instance.ResetPlayerPosition();

        IsLoading = false;
        StartCoroutine(ThirtySecondsDelayAfterLoading());
        Preloader.Instance?.RemoveYourself();
        // Later date parsing uses the invariant culture again; the detected or system culture
        // applied only while loading.
        GameManager.Instance.CurrentDateStringCulture = CultureInfo.InvariantCulture;
        CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
        Debug.Log("Proper loading ended");
    }

    /// <summary>
    /// Uses scaled time, so a paused timeScale delays the event.
    /// </summary>
    IEnumerator ThirtySecondsDelayAfterLoading()
    {
        yield return new WaitForSeconds(30f);
        OnDelayedAfterLoadingThirtySeconds?.Invoke();
    }

    /// <summary>
    /// Restores state in a fixed order: morality, status, inventory, world-item grid, instantiated
    /// dynamic objects, named scene objects, managers, then time and weather. PostLoad runs only
    /// after every object and manager has read its saved info, so cross-references by SaveID can be
    /// resolved. The caller's lists are filled here and hold everything that received PostLoad.
    /// </summary>
    void MidLoad(SaveFileIO saveFile, Physiology physiology, DateTime date, List<ISaveObject> dynamicItems, List<ISaveObject> noDynamicObjects, List<ISaveManager> managers)
    {
        physiology.ChangeMode(PhysiologyMode.tutorial);

        Assembly myAssembly = typeof(ISaveObject).Assembly;
        Assembly myAssemblyManager = typeof(ISaveManager).Assembly;

        // Restoring the counter keeps IDs given after the load from colliding with loaded ones.
        CurrentSaveID = saveFile.CurrentSaveID;


        #region Moral
        MoralitySystem mSys = Player.Instance.MoralitySystem;
        mSys.SetMoralityLevel = saveFile.MoralityLevel;
        mSys.BadActionCommited = saveFile.BadActionCommited;
        mSys.CommitedToday.Clear();

        // Morality actions are stored as ints and cast back to MoralityActionType.
        for (int i = 0; i < saveFile.MoralityCommitedToday.Length; i++)
        {
            mSys.CommitedToday.Add((MoralityActionType)saveFile.MoralityCommitedToday[i]);
        }
        mSys.DayStarted = false;
        #endregion

        #region Status
        //Status and foundational info
        physiology.ForceHunger(saveFile.Status[0]);
        // Status indices: 0 hunger, 1 hydration, 2 energy, 3 health.
        physiology.ForceHydration(saveFile.Status[1]);
        physiology.ForceEnergy(saveFile.Status[2]);

        physiology.Age = saveFile.Age;
        physiology.SetBodyTemperature = saveFile.BodyTemperature;

        Player.Instance.SetHowManyCigaretteSmoked = saveFile.HowManySmoked;
        TimeController.Instance.SurvivedDays = saveFile.SurvivedDays;
        _player.GetComponent<PlayerHealth>().SetHPFromSave(saveFile.Status[3]);
        _player.GetComponent<PlayerHealth>().RefreshHPStatus();

        // Old age stays off while alcoholism and states are set up, then takes the saved value.
        Physiology.ms_bOldAgeEnabled = false;
        _player.GetComponent<Alcoholism>().ForceSetup(saveFile.Alcoholism[0], saveFile.Alcoholism[1], saveFile.Alcoholism[2], saveFile.Alcoholism[3]);
        #endregion

        KazioStates.Instance.StopAll(true);
        KazioStates.Instance.SetupFromData(saveFile.StateData);
        Physiology.ms_bOldAgeEnabled = saveFile.OldAge;
        physiology.IsBeaten = saveFile.IsBeaten;

        #region Inventory
        // The saved item arrays are fixed length; the first null name ends the list, and
        // EQItemAdditionalInfo is read at the same index.
        _inventory.Clear(true);
        Item addedItem = null;
        for (int i = 0; i < saveFile.EQItemData.Length; i++)
        {
            if (saveFile.EQItemData[i] == null)
            {
                break;
            }
            addedItem = _inventory.AddItemToInventory(GetItemDataByString(saveFile.EQItemData[i]));

            string info = saveFile.EQItemAdditionalInfo[i];

            if (info != null)
            {
                addedItem.ReadAdditionaInfoFromSave(info);
            }
        }

        //Equipped item

        if (saveFile.EquippedItem[0] != null)
        {
            addedItem = _inventory.Equip(GetItemDataByString(saveFile.EquippedItem[0]));
            addedItem.ReadAdditionaInfoFromSave(saveFile.EquippedItem[1]);
        }

        // Money is applied after items, so clearing the inventory does not affect it.
        Player.Instance.SetMoneyViaSaveFile(saveFile.EQAmountOfMoney);

        #endregion

        #region World Items manager
        WorldItemsManager wim = WorldItemsManager.Instance;
        wim.SetLastRefreshSeason = (TimePeriodPreset.Season)saveFile.LastRefSeason;
        ClearWorldItemsPositionsInUse();

        // When the saved world-items version differs from the current one, the saved positions are
        // not read; new positions in use are generated instead.
        int currentWimVersionNumber = WorldItemsManager.Version;

        //generate new position in use because of old save files saved wrongly!

        if (currentWimVersionNumber != saveFile.VersionOfWIM)
        {
            Utils.DebugRed("Old WIM version number: " + saveFile.VersionOfWIM + " ,new WIM version: " + currentWimVersionNumber + "new position in use generated");
            wim.GenerateAndSetPositionInUse();
        }
        else
        {
            ItemPositionRotation itemPos = null;
            BiomCellScriptableObject biom = null;
            SquareGrid grid = null;
            float time = Time.realtimeSinceStartup;


            //loading from save

            for (int i = 0; i < saveFile.NameOfPrefab.Length; i++)
            {
                // Parallel fixed-length arrays: the first null prefab name ends them, and each
                // index pairs a cell ID, a position ID and a harvested flag.
                if (saveFile.NameOfPrefab[i] == null)
                {
                    break;
                }

                grid = wim.Grid[saveFile.PosInUseCellID[i]];
                biom = grid.TypeOfBiom;
                int positionID = saveFile.PosInUseID[i];
                bool isHarvested = saveFile.IsHarvesed[i];

                GameObject prefabBreseOne = FindGamePrefabFromBiomByName(
                    biom: biom,
                    nameOfPrefab: saveFile.NameOfPrefab[i]);

                // Resolves a position ID to its stored position and rotation in that cell.
                SearchPositionToUseFromCellToFindPosRotByIndex(grid.ID,
                    positionID,
                    out Vector3 posToUse,
                    out Vector3 rotToUse);

                itemPos = new ItemPositionRotation(returnedPrefab: prefabBreseOne,
                    cellIndex: grid.ID,
                    pos: posToUse,
                    rot: rotToUse,
                    poitionID: positionID,
                    isHarvesed: isHarvested);

                wim.Grid[saveFile.PosInUseCellID[i]].AddObjectToPositionsInUse(itemPos);
            }

            wim.ResetPlayerPosition();

            // Elapsed realtime seconds times 1000 gives the logged milliseconds.
            time = Time.realtimeSinceStartup - time;
            Debug.Log(string.Format("Loading time WIM: {0} ms", time * 1000));
        }
        #endregion

        #region Dynamic
        float timeDyn = Time.realtimeSinceStartup;
        ItemData its = null;

        // One record can hold several components. Types, infos and IDs are ';'-separated lists in
        // the same order, so "A;B" with "x;" and "12;13" gives A info x and ID 12, and B no info
        // and ID 13. If any listed type derives from Item, the object comes from its ItemData
        // prefab; otherwise it comes from a prefab found by name and category.
        for (int i = 0; i < saveFile.DynamicObjectsTypeNames.Count; i++)
        {
            bool item = false;
            string[] multiTypes = saveFile.DynamicObjectsTypeNames[i].Split(';');
            string[] infoTypes = saveFile.DynamicObjectAdditionalInformations[i].Split(';');
            string[] multiSaveID = saveFile.DynamicSaveID[i].Split(';');

            Type[] typesToApply = new Type[multiTypes.Length];

            for (int j = 0; j < multiTypes.Length; j++)
            {
                // Types are resolved only in the assembly that defines ISaveObject; a name not
                // found there gives null, which IsAssignableFrom treats as not an Item.
                typesToApply[j] = myAssembly.GetType(multiTypes[j]);
                if (typeof(Item).IsAssignableFrom(typesToApply[j]))
                {
                    item = true;
                }
            }
            GameObject itemGameObject = null;

            its = this.GetItemDataByString(saveFile.DynamicObjectNames[i]);
            if (item)
            {

                if (its != null && its.ItemPrefab != null)
                {
                    itemGameObject = Instantiate(its.ItemPrefab.gameObject);
                }
            }
            else
            {
                // Records named "Stork" are skipped before any object is created.
                if (saveFile.DynamicObjectNames[i] == "Stork")
                {
                    continue;
                }
                GameObject toLoad = LoadAssetsFromResource.SearchPrefabBaseByName(saveFile.DynamicObjectNames[i], saveFile.DynamicObjectsCategories[i]);
                if (toLoad != null)
                {
                    itemGameObject = Instantiate(toLoad);
                }
            }

            Vector3 pos = new Vector3(saveFile.DynamicObjectPositionX[i], saveFile.DynamicObjectPositionY[i], saveFile.DynamicObjectPositionZ[i]);
            Quaternion rot = Quaternion.Euler(saveFile.DynamicObjectRotationX[i], saveFile.DynamicObjectRotationY[i], saveFile.DynamicObjectRotationZ[i]);

            if (itemGameObject != null)
            {
                itemGameObject.transform.SetPositionAndRotation(pos, rot);
                itemGameObject.SetActive(saveFile.DynamicObjectIsActive[i]);
                // Parenting under DynamicsHolder makes SkipInSaveFileBody exclude these objects
                // from the name-based matching below.
                itemGameObject.transform.SetParent(DynamicsHolder.Instance.transform);
                for (int j = 0; j < typesToApply.Length; j++)
                {
                    var toChange = itemGameObject.GetComponent(typesToApply[j]) as ISaveObject;
                    if (toChange == null)
                    {
                        Debug.LogError($"Error: iSaveObject is null in object:{itemGameObject.transform.name} with type: {typesToApply[j]}");
                        continue;
                    }
                    toChange.LoadedBySave = true;
                    dynamicItems.Add(item: toChange);
                    // The ID comes from the same position in the ';' list as the component type.
                    toChange.SaveID = Utils.StringToInt(multiSaveID[j]);
                    if (!string.IsNullOrEmpty(infoTypes[j]))
                    {
                        toChange.ReadAdditionaInfoFromSave(infoTypes[j]);
                    }
                }
            }
            else
            {
                Debug.LogError("Dynamic objects gameobject null");
            }
        }
        // Runs once after all dynamic objects exist.
        DynamicsHolder.Instance.ControlNumberOfItems();
        timeDyn = Time.realtimeSinceStartup - timeDyn;
        Debug.Log(string.Format("Loading time Dynamic: {0} ms", timeDyn * 1000));
        #endregion

        timeDyn = Time.realtimeSinceStartup;

        // Uses the same filter as the renaming pass, so saved names match the names given by
        // GenerateIndyvidualNamesForObjectsInScene.
        List<GameObject> WorldObjects = Utils.FindAllGameObjectsInScene();

        List<GameObject> objectsWithoutSkip = new List<GameObject>();
        foreach (var go in WorldObjects)
        {
            if (SkipObjectInSaveFile(go) == true)
            {
                continue;
            }
            objectsWithoutSkip.Add(go);
        }

        GameObject[] arrayToSearch = objectsWithoutSkip.ToArray();

        for (int i = 0; i < saveFile.NoDynamicNameOfObject.Count; i++)
        {
            #region Game object loading
            string name = saveFile.NoDynamicNameOfObject[i];
            GameObject gameObj = Utils.FindGameObjectInArrayByName(arrayToSearch, name);
            if (gameObj == null)
            {
                Debug.LogError("Object with this name doesnt exist in world: " + saveFile.NoDynamicNameOfObject[i]);
            }
            else
            {
                // On objects with an Item component, the Animator is switched off before the saved
                // transform is applied.
                if (gameObj.GetComponent<Item>())
                {
                    Animator animator = gameObj.GetComponent<Animator>();

                    if (animator != null)
                    {
                        animator.enabled = false;
                    }
                }

                gameObj.SetActive(saveFile.NoDynamicIsObjectActive[i]);

                Vector3 pos = new Vector3(saveFile.NoDynamicPosX[i], saveFile.NoDynamicPosY[i], saveFile.NoDynamicPosZ[i]);
                Vector3 rot = new Vector3(saveFile.NoDynamicRotX[i], saveFile.NoDynamicRotY[i], saveFile.NoDynamicRotZ[i]);

                gameObj.transform.SetPositionAndRotation(pos, Quaternion.Euler(rot));
                // If the type or component is missing, the object keeps its restored transform and
                // active state but reads no saved data and gets no PostLoad.
                Type myType = myAssembly.GetType(saveFile.NoDynamicType[i]);

                if (myType == null)
                {
                    Debug.LogError($"Type is null for object: {gameObj}");
                }
                ISaveObject saveObject = myType != null ? gameObj.GetComponent(myType) as ISaveObject : null;

                if (saveObject == null)
                {
                    Debug.Log("no dynamic load type: " + saveFile.NoDynamicType[i] + ", name of object: " + gameObj.name + ", instance ID: " + gameObj.GetInstanceID());
                    continue;
                }
                saveObject.LoadedBySave = true;
                string addInfo = saveFile.NoDynamicAdditionalInfo[i];
                if (!string.IsNullOrEmpty(addInfo))
                {
                    saveObject.ReadAdditionaInfoFromSave(addInfo);
                }

                saveObject.SaveID = saveFile.NoDynamicSaveID[i];
                noDynamicObjects.Add(saveObject);
            }
            #endregion


        }

        timeDyn = Time.realtimeSinceStartup - timeDyn;
        Debug.Log(string.Format("Loading time No Dynamic: {0} ms", timeDyn * 1000));

        #region Advanced checks
        timeDyn = Time.realtimeSinceStartup;

        string managerName;
        string additionalInfo = null;

        // Each entry reads "TypeName_info". It is split at the first '_', so "Weather_1_2" gives
        // manager "Weather" and info "1_2".
        foreach (var saveFileText in saveFile.InformationForAdditionalObjects)
        {
            managerName = saveFileText;
            for (int i = 0; i < saveFileText.Length; i++)
            {
                if (saveFileText.ToCharArray()[i] == '_')
                {
                    managerName = managerName.Remove(i);
                    additionalInfo = saveFileText.Substring(i + 1);
                    break;
                }
            }
            // Shop entries are deliberately skipped with a logged error.
            if (managerName == "Shop" || managerName == "SawmillShop" || managerName == "AnimalShop" || managerName == "VehicleShop")
            {
                Debug.LogError("Shop manager error skip. Ignore this error for type: " + managerName);
                continue;
            }
            Type myType = myAssemblyManager.GetType(managerName);
            // Matches a scene ISaveManager whose runtime type is exactly the named type;
            // subclasses do not match.
            ISaveManager saveManager = Utils.FindAllObjectsOfTypeInScene<ISaveManager>().Find(x => x.GetType() == myType);

            if (saveManager == null)
            {
                Debug.LogError("Manager is null");
                continue;
            }

            saveManager.LoadInformation(additionalInfo);
            // Records the saved time period ID together with the saved year.
            saveManager.LoadedSeasonID = (saveFile.TimePeriodID, date.Year);
            managers.Add(saveManager);
        }

        timeDyn = Time.realtimeSinceStartup - timeDyn;
        Debug.Log(string.Format("Loading time Manager: {0} ms", timeDyn * 1000));

        //TIme controller
        timeDyn = Time.realtimeSinceStartup;

        // Time is set before weather and environment; snowness and wetness are assigned and then
        // refreshed so their effects update.
        _timeController.SetTimePeriod(saveFile.TimePeriodID, date.Hour, date.Year, date.Minute);
        WeatherForecast.Instance.ForceWeather((WeatherForecast.WeatherType)saveFile.WeatherType);

        _enviroManager.SetCurrentTemperature(saveFile.Temperature);

        _enviroManager.GetSetSnowness = saveFile.Snowness;
        _enviroManager.Wetness = saveFile.Wetness;

        _enviroManager.RefreshSnowness();
        _enviroManager.RefreshWetness();
        timeDyn = Time.realtimeSinceStartup - timeDyn;
        Debug.Log(string.Format("Loading time Weather: {0} ms", timeDyn * 1000));
        #endregion

        timeDyn = Time.realtimeSinceStartup;

        // Dynamic objects get PostLoad first, then named scene objects, then managers.
        foreach (ISaveObject saveObject in dynamicItems)
        {
            saveObject.PostLoad();

        }
        foreach (ISaveObject saveObject in noDynamicObjects)
        {
            saveObject.PostLoad();

        }

        foreach (ISaveManager manager in managers)
        {
            manager.PostLoad();
        }

        // Forest arrays are fixed length; the first null animal type ends them.
        for (int i = 0; i < saveFile.TypeOfAnimal.Length; i++)
        {
            if (saveFile.TypeOfAnimal[i] == null)
            {
                break;
            }
            // Each forest gets the saved animal type and maximum count by ID.
            AnimalsManager.Instance.SetForestFromLoad(saveFile.ForestID[i], saveFile.TypeOfAnimal[i], saveFile.MaxNumberOfAnimal[i]);
        }

        // Listeners run after every PostLoad and forest setup.
        OnPostLoad?.Invoke();

        timeDyn = Time.realtimeSinceStartup - timeDyn;
        Debug.Log(string.Format("Loading time Post load: {0} ms", timeDyn * 1000));
    }

    /// <summary>
    /// Looks for the position ID in the cell's small spawn list first, then the big one. If neither
    /// has it, an error is logged and a default-constructed PossiblePositionToSpawn supplies the
    /// outputs.
    /// </summary>
    private void SearchPositionToUseFromCellToFindPosRotByIndex(int cellID, int positionID, out Vector3 pos, out Vector3 rot)
    {
        PossiblePositionToSpawn possiblePosition = new PossiblePositionToSpawn();
        List<PossiblePositionToSpawn> SMALL = WorldItemsManager.Instance.Grid[cellID].PositionsToSpawnSMALL;
        List<PossiblePositionToSpawn> BIG = WorldItemsManager.Instance.Grid[cellID].PositionsToSpawnBIG;
        if (SMALL.Exists(x => x.IDPosition == positionID))
        {
            possiblePosition = SMALL.Find(x => x.IDPosition == positionID);
        }
        else if (BIG.Exists(x => x.IDPosition == positionID))
        {
            possiblePosition = BIG.Find(x => x.IDPosition == positionID);
        }
        else
        {
            Debug.LogError("I cant find position to spawn by index: " + positionID + " ,in cellID: " + cellID);
        }
        pos = possiblePosition.Position;
        rot = possiblePosition.EulerRotation;
    }

    /// <summary>
    /// Returns the first prefab with an exact name match across all spawn entries of the biome, or
    /// null after logging an error.
    /// </summary>
    GameObject FindGamePrefabFromBiomByName(BiomCellScriptableObject biom, string nameOfPrefab)
    {
        foreach (var prefabSpawnInfo in biom.ListOfSpawn)
        {
            foreach (var prefab in prefabSpawnInfo.SpawnPrefab)
            {
                if (prefab.name == nameOfPrefab)
                {
                    return prefab;
                }
            }
        }
        Debug.LogError("Cant find gameObject with name: " + nameOfPrefab + " in biom: " + biom.name);
        return null;
    }

    /// <summary>
    /// Compares names lower-cased, so "Axe" and "axe" match; null or empty input returns null
    /// without searching.
    /// </summary>
    public ItemData GetItemDataByString(string nameOfItem)
    {
        if (string.IsNullOrEmpty(nameOfItem))
        {
            return null;
        }
        nameOfItem = nameOfItem.ToLower();
        return ItemDatas.Find(x => x.Name.ToLower() == nameOfItem);
    }
    /// <summary>
    /// The root folder is loaded first, then each subfolder, and list order decides which entry
    /// GetItemDataByString returns when names repeat.
    /// </summary>
    void LoadAllItemDatas()
    {
        ConnectPartToMainItemDataList(folder: null);

        ConnectPartToMainItemDataList(folder: "AnimalsDead");
        ConnectPartToMainItemDataList(folder: "Christmas");
        ConnectPartToMainItemDataList(folder: "Cloths");
        ConnectPartToMainItemDataList(folder: "Consumables");
        ConnectPartToMainItemDataList(folder: "Cooking");
        ConnectPartToMainItemDataList(folder: "Crafting");
        ConnectPartToMainItemDataList(folder: "Farming");
        ConnectPartToMainItemDataList(folder: "Firewood");
        ConnectPartToMainItemDataList(folder: "Fish");
        ConnectPartToMainItemDataList(folder: "GeneralTrade");
        ConnectPartToMainItemDataList(folder: "Haloween");
        ConnectPartToMainItemDataList(folder: "LivestockTrade");
        ConnectPartToMainItemDataList(folder: "Materials");
        ConnectPartToMainItemDataList(folder: "Misc");
        ConnectPartToMainItemDataList(folder: "Repairing/Tractor");
        ConnectPartToMainItemDataList(folder: "Tools");
        ConnectPartToMainItemDataList(folder: "VehicleTrade");

    }
    /// <summary>
    /// Finds the first entry whose text before the first '_' is "NPCDelayedBuffer" and removes that
    /// prefix. It splits the rest into records on '^' and fields on '_', and takes fields 3 and 8
    /// of each record as sample date strings. It then tries the installed specific cultures in
    /// order and keeps the first that parses every sample. If there is no such entry it returns
    /// early; if no culture fits, the current culture is left as it was.
    /// </summary>
    void DetectSystemCulture(SaveFileIO saveFile)
    {
        Debug.Log("Detect Culture");
        string npcDelayedBufferString = null;
        foreach (var objectInfo in saveFile.InformationForAdditionalObjects)
        {
            string[] splitValues = objectInfo.Split('_');
            if (splitValues[0] == "NPCDelayedBuffer")
            {
                npcDelayedBufferString = objectInfo;
                break;
            }
        }

        if (string.IsNullOrEmpty(npcDelayedBufferString))
        {
            return;
        }

        npcDelayedBufferString = npcDelayedBufferString.Replace("NPCDelayedBuffer_", "");

        var sampleDateValues = new List<string>();

        Debug.Log($"Culture result: {npcDelayedBufferString}");
        var dateStrings = npcDelayedBufferString.Split('^');
        foreach (var dateString in dateStrings)
        {
            var dateTable = dateString.Split('_');
            sampleDateValues.Add(dateTable[3]);
            sampleDateValues.Add(dateTable[8]);
        }

        // Culture order comes from GetCultures, so when several cultures parse all samples the
        // earliest in that list is chosen.
        var all = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);

        for (int k = 0; k < all.Length; k++)
        {
            var correctCulture = all[k];
            bool faultCulture = false;

            try
            {
                foreach (var value in sampleDateValues)
                {
                    System.DateTime date = System.DateTime.Parse(value, correctCulture);
                }
            }
            catch
            {
                faultCulture = true;
            }

            if (faultCulture == false)
            {
                Debug.Log("Correct culture: " + correctCulture.Name);
                GameManager.Instance.CurrentDateStringCulture = correctCulture;
                // Logs the first sample as parsed by the chosen culture, as a check.
                var test = sampleDateValues[0];
                DateTime dateSample = Utils.StringToDateTime(test, GameManager.Instance.CurrentDateStringCulture);
                Debug.Log($"Example: {test} ,as date: day: {dateSample.Day} , month: {dateSample.Month} ,year: {dateSample.Year}");
                return;
            }
        }
        Utils.DebugRed("Cant find correct culture");

    }

    /// <summary>
    /// A null or empty folder loads Resources/ItemsDatas itself; otherwise it loads that subfolder,
    /// adding results to ItemDatas.
    /// </summary>
    void ConnectPartToMainItemDataList(string folder)
    {
        if (string.IsNullOrEmpty(folder))
        {
            var itemDataTable = Resources.LoadAll<ItemData>("ItemsDatas");
            ItemDatas.AddRange(itemDataTable);
            return;
        }

        var itemDataTableFromFolder = Resources.LoadAll<ItemData>("ItemsDatas/" + folder);
        ItemDatas.AddRange(itemDataTableFromFolder);
    }

    public struct InfoAboutItemsInWorldItemsManager
    {
        public int ItemIndex;
        public int CellID;

        public InfoAboutItemsInWorldItemsManager(int itemIndex, int cellID)
        {
            ItemIndex = itemIndex;
            CellID = cellID;
        }
    }
}
