/*
 * Builds a snapshot of the game state into one serializable object, with all of the work done in
 * the constructor. The constructor first runs PreSave on every IPrePostSave script in the scene.
 * It then copies player, inventory, weather, time and world-item data, then scene ISaveObject
 * scripts, then the saveable children of DynamicsHolder, then ISaveManager strings and forest
 * animal limits, and finally runs PostSave. Data about many objects is kept as parallel arrays or
 * lists, where one index across a group describes one object. Several fixed arrays are filled by
 * asking Utils.SearchFirstFreeSpaceStringArray for the next slot in one of their string arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// klasa do przechowywania wszystkich informacji z save file
/// </summary>
[System.Serializable]
public class SaveFileIO
{
    [SerializeField] public bool CustomMode;
    /// <summary>
    /// Set to true when the version data is flagged beta; otherwise, if GameManager reports beta,
    /// it takes the result of CheckCurrentWithBetaVersion; otherwise it keeps its default of false.
    /// </summary>
    [SerializeField] public bool BetaVersion;
    [SerializeField] public bool AutoSave;

    #region Player Status

    /// <summary>
    /// Holds the world position as x, y, z at indices 0 to 2.
    /// </summary>
    [SerializeField] public float[] PlayerPosition = new float[3];
    /// <summary>
    /// Holds Unity eulerAngles in degrees, x, y, z.
    /// </summary>
    [SerializeField] public float[] PlayerRotation = new float[3];
    [SerializeField] public float[] CameraPosition = new float[3];
    /// <summary>
    /// Index 0 is the controller's RotX and index 1 its RotY, not a transform rotation.
    /// </summary>
    [SerializeField] public float[] CameraRotation = new float[2];
    /// <summary>
    /// Layout is year, month, day, hour, minute; seconds are not kept.
    /// </summary>
    [SerializeField] public int[] Date = new int[5];
    /// <summary>
    /// Layout is hunger, hydration, energy, then HP from PlayerHealth.
    /// </summary>
    [SerializeField] public float[] Status = new float[4];
    [SerializeField] public float BodyTemperature;
    [SerializeField] public float InGameTime;
    public int Age { get; set; }

    /// <summary>
    /// Layout is Intensity, AlcoholLevel, NeedToDrink, LiverDamage.
    /// </summary>
    [SerializeField] public float[] Alcoholism = new float[4];
    public int SurvivedDays { get; set; }


    [SerializeField] public string StateData = "";
    [SerializeField] public bool OldAge;
    [SerializeField] public bool IsBeaten;
    [SerializeField] public int HowManySmoked;



    #endregion

    #region MoralitySystem
    /// <summary>
    /// Sized from Player.Instance.MoralitySystem.CommitedToday.Count; each entry is that
    /// collection's value cast to int.
    /// </summary>
    public int[] MoralityCommitedToday { get; set; }
    public int MoralityLevel { get; set; }
    public bool BadActionCommited { get; set; }
    #endregion
    #region Version

    /// <summary>
    /// Filled from the global Version singleton's CurrentAsString; the constructor always sets
    /// DateStringCulture to "Universal".
    /// </summary>
    public string Version { get; set; }
    public string DateStringCulture { get; set; }

    #endregion
    #region Inventory Status

    /// <summary>
    /// EQItemData and EQItemAdditionalInfo share indices, with one slot per unit rather than per
    /// stack. For example, an item held twice plus another held once gives three slots, and the
    /// first item's name appears in two of them.
    /// </summary>
    [SerializeField] public string[] EQItemData;
    [SerializeField] public string[] EQItemAdditionalInfo;
    /// <summary>
    /// Index 0 is the equipped item's name and index 1 its additional info; both stay null when
    /// nothing is equipped.
    /// </summary>
    [SerializeField] public string[] EquippedItem = new string[2];
    [SerializeField] public int EQAmountOfMoney;
    #endregion

    #region Wheather Forecast

    /// <summary>
    /// Holds the forecast's current weather type enum cast to int.
    /// </summary>
    [SerializeField] public int WeatherType;
    [SerializeField] public float Snowness;
    [SerializeField] public float Wetness;
    [SerializeField] public float Temperature;
    #endregion
    #region TimePeriods

    [SerializeField] public int TimePeriodID;

    #endregion

    #region PickingHandling
    /// <summary>
    /// These four arrays share indices, with one entry per position of each ItemPositionRotation in
    /// every grid cell. Cell IDs and indices are stored as ushort, so they hold 0 to 65535.
    /// </summary>
    [SerializeField] public ushort[] PosInUseCellID;
    [SerializeField] public ushort[] PosInUseID;
    [SerializeField] public bool[] IsHarvesed;
    [SerializeField] public string[] NameOfPrefab;

    #endregion
    #region Dynamic Objects

    /// <summary>
    /// parent which is SaveableObj script
    /// </summary>
    public List<string> DynamicObjectNames { get; set; } = new List<string>();

    /// <summary>
    /// utilized for saving and loading additional information for object like Jar which contain capsule etc.
    /// </summary>
    public List<string> DynamicObjectAdditionalInformations { get; set; } = new List<string>();

    /// <summary>
    /// type of SaveObject instance e.g., StoreableItem
    /// </summary>
    public List<string> DynamicObjectsTypeNames { get; set; } = new List<string>();

    /// <summary>
    /// Only Necesery for objects like Candle, and more in future, can be end null for items like pills, can, etc. Why to save data which are not necesery for other objects?
    /// </summary>
    public List<string> DynamicObjectsCategories { get; set; } = new List<string>();

    /// <summary>
    /// These lists, together with the names, infos, type names and categories above, get one entry
    /// per saved child of DynamicsHolder, in visiting order. A loader must read index i from each
    /// of them together.
    /// </summary>
    public List<bool> DynamicObjectIsActive { get; set; } = new List<bool>();
    public List<float> DynamicObjectPositionX { get; set; } = new List<float>();
    public List<float> DynamicObjectPositionY { get; set; } = new List<float>();
    public List<float> DynamicObjectPositionZ { get; set; } = new List<float>();
    public List<float> DynamicObjectRotationX { get; set; } = new List<float>();
    public List<float> DynamicObjectRotationY { get; set; } = new List<float>();
    public List<float> DynamicObjectRotationZ { get; set; } = new List<float>();
    /// <summary>
    /// A string, not an int: the SaveIDs of every ISaveObject script on the object joined with ';',
    /// for example "4;7".
    /// </summary>
    public List<string> DynamicSaveID { get; set; } = new List<string>();
    #endregion

    #region SaveableMonoBehaviour
    /// <summary>
    /// These lists get one entry per scene MonoBehaviour that is not null and not skipped by
    /// SkipMonoInSaveFile, all at the same index.
    /// </summary>
    public List<float> NoDynamicPosX { get; set; } = new List<float>();
    public List<float> NoDynamicPosY { get; set; } = new List<float>();
    public List<float> NoDynamicPosZ { get; set; } = new List<float>();
    public List<float> NoDynamicRotX { get; set; } = new List<float>();
    public List<float> NoDynamicRotY { get; set; } = new List<float>();
    public List<float> NoDynamicRotZ { get; set; } = new List<float>();
    public List<bool> NoDynamicIsObjectActive { get; set; } = new List<bool>();

    /// <summary>
    /// some objects like wet material needs some additional information to be loaded
    /// </summary>
    public List<string> NoDynamicAdditionalInfo { get; set; } = new List<string>();
    /// <summary>
    /// Holds the full type name from GetType().ToString(), including any namespace.
    /// </summary>
    public List<string> NoDynamicType { get; set; } = new List<string>();
    /// <summary>
    /// script.name is the name of the GameObject the script sits on.
    /// </summary>
    public List<string> NoDynamicNameOfObject { get; set; } = new List<string>();
    public List<int> NoDynamicSaveID { get; set; } = new List<int>();
    #endregion

    #region Extra Objects

    /// <summary>
    /// Each entry is "&lt;type name&gt;_&lt;SaveInformation()&gt;" for one ISaveManager in the
    /// scene.
    /// </summary>
    public List<string> InformationForAdditionalObjects = new List<string>();

    #endregion

    #region Date
    /// <summary>
    /// ForestID, TypeOfAnimal and MaxNumberOfAnimal are parallel fixed arrays of 10000 slots, one
    /// per forest and animal-type pair. Unused slots keep 0 or null.
    /// </summary>
    [SerializeField]
    public int[] ForestID = new int[10000];
    [SerializeField]
    public string[] TypeOfAnimal = new string[10000];
    [SerializeField]
    public int[] MaxNumberOfAnimal = new int[10000];


    /// <summary>
    /// The default of 1 is replaced by saveFileManager.CurrentSaveID in the constructor.
    /// </summary>
    public int CurrentSaveID { get; set; } = 1;

    /// <summary>
    /// Field initializers run before the constructor body, so both values are read when the object
    /// is created; LastRefSeason needs WorldItemsManager.Instance to exist by then.
    /// </summary>
    public int VersionOfWIM = WorldItemsManager.Version;
    public int LastRefSeason = (int)WorldItemsManager.Instance.GetLastRefreshSeason;
    #endregion
    /// <summary>
    /// zbiera stan gracza, świata i obiektów sceny do zapisu
    /// </summary>
    public SaveFileIO(SaveFileManager saveFileManager, GameObject player, TimeController timeController)
    {
        // Computed before anything else; this count sizes the four picking arrays further down.
        int size = WorldItemsManager.Instance.CalculateRequiredMemoryForSaveFile();
        
        if (global::Version.Instance.GetVersionData.IsBetaVerion)
        {
            BetaVersion = true;
        }

        else if (GameManager.Instance.GetBeta)
        {
            BetaVersion = global::Version.Instance.CheckCurrentWithBetaVersion();
        }
        // Pushes the computed beta flag back to GameManager, so it matches what this save records.
        GameManager.Instance.SetBetaInfo = BetaVersion;

        CustomMode = CustomModeManager.CustomModeActivated;

        Version = global::Version.Instance.CurrentAsString;
        DateStringCulture = "Universal";

        //services
        Physiology playerPhysiology = player.GetComponent<Physiology>();
        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        Inventory playerInventory = player.GetComponent<Inventory>();
        EnviroManager enviroManager = EnviroManager.Instance;
        ItemContainer itemContainer = playerInventory.Backpack.ItemContainer;
        var alcoslism = player.GetComponent<Alcoholism>();
        var moralitySystem = player.GetComponent<MoralitySystem>();
        InGameTime = saveFileManager.InGameTime;

        // The scene scripts are collected once and reused for the PreSave, non-dynamic,
        // save-manager and PostSave passes.
        List<MonoBehaviour> sceneObjects = Utils.FindAllObjectsOfTypeInScene<MonoBehaviour>();
        CurrentSaveID = saveFileManager.CurrentSaveID;

        foreach (MonoBehaviour script in sceneObjects)
        {
            if (script == null)
            {
                continue;
            }

            // PreSave runs on every hook before any value is read, so everything captured below
            // reflects the state after PreSave.
            if (script as IPrePostSave != null)
            {
                (script as IPrePostSave).PreSave();
            }
        }

        // The array length comes from Player.Instance, while the values come from the component on
        // the passed player object.
        MoralityCommitedToday = new int[Player.Instance.MoralitySystem.CommitedToday.Count];
        MoralityLevel = moralitySystem.GetMoralityLevel();
        BadActionCommited = moralitySystem.BadActionCommited;

        for (int i = 0; i < MoralityCommitedToday.Length; i++)
        {
            MoralityCommitedToday[i] = (int)moralitySystem.CommitedToday[i];
        }

        PlayerPosition[0] = player.transform.position.x;
        PlayerPosition[1] = player.transform.position.y;
        PlayerPosition[2] = player.transform.position.z;

        // Unity reports these eulerAngles in degrees in the range 0 to 360.
        PlayerRotation[0] = player.transform.rotation.eulerAngles.x;
        PlayerRotation[1] = player.transform.rotation.eulerAngles.y;
        PlayerRotation[2] = player.transform.rotation.eulerAngles.z;

        CameraPosition[0] = CameraController.Instance.transform.position.x;
        CameraPosition[1] = CameraController.Instance.transform.position.y;
        CameraPosition[2] = CameraController.Instance.transform.position.z;

        CameraRotation[0] = CameraController.Instance.RotX;
        CameraRotation[1] = CameraController.Instance.RotY;

        Status[0] = playerPhysiology.Hunger;
        Status[1] = playerPhysiology.Hydration;
        Status[2] = playerPhysiology.Energy;
        Status[3] = playerHealth.HP;
        Age = playerPhysiology.Age;
        BodyTemperature = playerPhysiology.BodyTemperature;
        SurvivedDays = timeController.SurvivedDays;

        Alcoholism[0] = alcoslism.Intensity;
        Alcoholism[1] = alcoslism.AlcoholLevel;
        Alcoholism[2] = alcoslism.NeedToDrink;
        Alcoholism[3] = alcoslism.LiverDamage;

        StateData = KazioStates.Instance.GetSaveData();
        OldAge = Physiology.ms_bOldAgeEnabled;
        IsBeaten = playerPhysiology.IsBeaten;
        HowManySmoked = Player.Instance.GetHowManyCigaretteSmoked;

        // Only year, month, day, hour and minute of the DateTime are copied.
        DateTime currentDate = timeController.CurrentDate;
        Date[0] = currentDate.Year;
        Date[1] = currentDate.Month;
        Date[2] = currentDate.Day;
        Date[3] = currentDate.Hour;
        Date[4] = currentDate.Minute;

        #region Inventory
        // Sizing by total unit count gives the slot loop below exactly one slot per unit.
        int howManyItems = Player.Instance.Inventory.Backpack.ItemContainer.GetNumberOfAllItems();

        EQItemData = new string[howManyItems];
        EQItemAdditionalInfo = new string[howManyItems];


        foreach (KeyValuePair<Item, int> item in itemContainer.ContainedItems)
        {
            // GiveAdditionalInfoSave is called once per unit, so every unit of a stack records the
            // info of the same Item key.
            for (int i = 0; i < item.Value; i++)
            {
                int freeSpace = Utils.SearchFirstFreeSpaceStringArray(EQItemData);
                string additionalInfo = item.Key.GiveAdditionalInfoSave();
                EQItemData[freeSpace] = item.Key.ItemData.Name;
                EQItemAdditionalInfo[freeSpace] = additionalInfo;
            }
        }

        if (playerInventory.EquippedItem != null)
        {
            EquippedItem[0] = playerInventory.EquippedItem.ItemData.Name;
            EquippedItem[1] = playerInventory.EquippedItem.GiveAdditionalInfoSave();

        }

        EQAmountOfMoney = Player.Instance.GetMoney;

        #endregion

        #region WeatherForecast

        WeatherType = (int)WeatherForecast.Instance.CurrentWeatherType;
        Wetness = enviroManager.Wetness;
        Temperature = enviroManager.CurrentTemperature;
        Snowness = enviroManager.GetSetSnowness;

        #endregion
        #region TimePeriods

        TimePeriodID = TimeController.Instance.CurrentTimePeriodID;

        #endregion
        #region HandlingPicking
        // Each array is sized by the count computed at the start of the constructor, and the grid
        // loop writes into slots found free in NameOfPrefab.
        PosInUseCellID = new ushort[size];
        PosInUseID = new ushort[size];
        IsHarvesed = new bool[size];
        NameOfPrefab = new string[size];

        foreach (SquareGrid grid in WorldItemsManager.Instance.Grid)
        {
            foreach (ItemPositionRotation item in grid.PositionsInUse)
            {
                for (int position = 0; position < item.Positions.Count; position++)
                {
                    int freeSpace = Utils.SearchFirstFreeSpaceStringArray(NameOfPrefab);
                    // CellID and Index are narrowed to ushort when stored.
                    PosInUseCellID[freeSpace] = (ushort)item.CellID;
                    PosInUseID[freeSpace] = (ushort)item.Index[position];
                    IsHarvesed[freeSpace] = item.IsHarvested[position];
                    NameOfPrefab[freeSpace] = item.ItemToSpawn.name;
                }
            }
        }
        #endregion
        #region non dynamic Object Save
        // This second pass over the same script list records one entry per remaining script, even
        // when several scripts sit on one GameObject.
        foreach (MonoBehaviour script in sceneObjects)
        {
            if (script == null
                || SaveFileManager.Instance.SkipMonoInSaveFile(script))
            {
                continue;
            }

            ISaveObject saveObject = script as ISaveObject;

            Vector3 transformPos = script.transform.position;
            // Holds the transform's eulerAngles in degrees, taken from the script's GameObject.
            Vector3 transformRotation = script.transform.eulerAngles;
            if (saveObject == null)
            {
                Debug.Log("iSaveObject == null");
            }
            string additionalInformation = saveObject.GiveAdditionalInfoSave();
            string typeName = script.GetType().ToString();

            #region Add to list
            NoDynamicPosX.Add(transformPos.x);
            NoDynamicPosY.Add(transformPos.y);
            NoDynamicPosZ.Add(transformPos.z);
            NoDynamicRotX.Add(transformRotation.x);
            NoDynamicRotY.Add(transformRotation.y);
            NoDynamicRotZ.Add(transformRotation.z);
            NoDynamicAdditionalInfo.Add(additionalInformation);
            NoDynamicType.Add(typeName);
            NoDynamicNameOfObject.Add(script.name);
            NoDynamicIsObjectActive.Add(script.gameObject.activeSelf);
            NoDynamicSaveID.Add(saveObject.SaveID);
            #endregion
        }
        #endregion

        #region Dynamic Object Save
        // Enumerating a Transform visits only its direct children, so deeper descendants of
        // DynamicsHolder are not saved as separate entries.
        foreach (Transform dynamicTransform in DynamicsHolder.Instance.transform)
        {
            ISaveObject saveObject = dynamicTransform.GetComponent<ISaveObject>();

            // Children with no ISaveObject component, or with IgnoreSave set, add nothing to any
            // of the parallel lists.
            if (saveObject == null || saveObject.IgnoreSave)
            {
                continue;
            }
            #region addToList
            #region new
            bool addInLoopCategory = false;
            Item item = dynamicTransform.GetComponent<Item>();


            // A custom name of the form "ItemData:<name>" marks the object as an item. For
            // example, "ItemData:Can" splits into ["ItemData","Can"] and the saved name becomes
            // "Can".
            string customName = saveObject.GiveCustomName();
            bool customNameYes = false;
            string[] split = null;
            if (!string.IsNullOrEmpty(customName))
            {
                split = customName.Split(':');

                if (split[0] == "ItemData")
                {
                    customNameYes = true;
                }
            }

            // Items and custom-named objects add a null category here and set addInLoopCategory,
            // so the script loop below adds no second category.
            if (item != null || customNameYes)
            {
                if (customNameYes)
                {
                    DynamicObjectNames.Add(split[1]);
                }
                else
                {
                    DynamicObjectNames.Add(item.ItemData.name);
                }
                
                DynamicObjectsCategories.Add(null);
                addInLoopCategory = true;
            }

            else
            {
                // Unity appends "(Clone)" to instantiated objects; for example, "Jar(Clone)" is
                // saved as "Jar".
                string dynName = dynamicTransform.name;
                dynName = dynName.Replace("(Clone)", "");

                DynamicObjectNames.Add(dynName);
            }
            #endregion
            DynamicObjectPositionX.Add(dynamicTransform.position.x);
            DynamicObjectPositionY.Add(dynamicTransform.position.y);
            DynamicObjectPositionZ.Add(dynamicTransform.position.z);

            DynamicObjectRotationX.Add(dynamicTransform.rotation.eulerAngles.x);
            DynamicObjectRotationY.Add(dynamicTransform.rotation.eulerAngles.y);
            DynamicObjectRotationZ.Add(dynamicTransform.rotation.eulerAngles.z);

            DynamicObjectIsActive.Add((dynamicTransform).gameObject.activeSelf);

            #endregion

            MonoBehaviour[] scripts = (dynamicTransform).GetComponents<MonoBehaviour>();

            string additionalInfo = null;
            string typeName = null;
            string saveIDs = null;

            // Each ISaveObject script appends its info, full type name and SaveID, each followed
            // by ';'. For example, scripts with IDs 4 and 7 build "4;7;". Only the first such
            // script supplies the category.
            if (!customNameYes)
            {
                foreach (MonoBehaviour script in scripts)
                {
                    if (script as ISaveObject != null)
                    {
                        ISaveObject iSaveObject = script as ISaveObject;
                        additionalInfo += iSaveObject.GiveAdditionalInfoSave() + ";";
                        typeName += script.GetType() + ";";
                        saveIDs += iSaveObject.SaveID + ";";

                        if (!addInLoopCategory)
                        {
                            DynamicObjectsCategories.Add(iSaveObject.GetCategoryOfObjectDataBase());
                            addInLoopCategory = true;
                        }
                    }
                }
            }
            else
            {
                // Custom-named objects record only the main ISaveObject's info and ID, with the
                // type fixed to "Item".
                additionalInfo = saveObject.GiveAdditionalInfoSave();
                typeName = "Item;";
                saveIDs += saveObject.SaveID + ";";

                Debug.Log("custom name ID: " + saveObject.SaveID + " ,transform name: " + dynamicTransform.name);
            }

            // Remove drops the last character of each string; in the loop branch that character is
            // the trailing ';', so "4;7;" becomes "4;7".
            additionalInfo = additionalInfo.Remove(additionalInfo.Length - 1);
            typeName = typeName.Remove(typeName.Length - 1);
            saveIDs = saveIDs.Remove(saveIDs.Length - 1);

            DynamicObjectAdditionalInformations.Add(additionalInfo);
            DynamicObjectsTypeNames.Add(typeName);
            DynamicSaveID.Add(saveIDs);
        }
        #endregion

        #region savemanager
        // The timing covers only the search for ISaveManager scripts and is logged in milliseconds
        // further down.
        float seconds = Time.realtimeSinceStartup;
        List<MonoBehaviour> iSaveManagers = new List<MonoBehaviour>();
        foreach (MonoBehaviour script in sceneObjects)
        {
            if (script as ISaveManager != null)
            {
                iSaveManagers.Add(script);
            }
        }
        seconds = Time.realtimeSinceStartup - seconds;

        foreach (MonoBehaviour saveManager in iSaveManagers)
        {
            ISaveManager iSaveManager = saveManager as ISaveManager;

            // The type name and the manager's SaveInformation are joined with '_' into one entry.
            string typeName = saveManager.GetType().ToString() + "_" + iSaveManager.SaveInformation();

            InformationForAdditionalObjects.Add(typeName);
        }
        #endregion
        Debug.Log("SaveTime: " + (seconds * 1000) + " ms");

        // Adds one slot per animal type per forest, using the first free slot in TypeOfAnimal.
        foreach (Forest forest in AnimalsManager.Instance.Forests)
        {
            foreach (KeyValuePair<Type, int> kvp in forest._animalsAndMaxNumber)
            {
                int freeSpace = Utils.SearchFirstFreeSpaceStringArray(TypeOfAnimal);
                ForestID[freeSpace] = forest.ID;
                TypeOfAnimal[freeSpace] = kvp.Key.ToString();
                MaxNumberOfAnimal[freeSpace] = kvp.Value;
            }
        }



        // Runs PostSave only after all data has been gathered, mirroring the PreSave pass at the
        // start.
        foreach (MonoBehaviour script in sceneObjects)
        {
            if (script == null)
            {
                continue;
            }

            if ((script as IPrePostSave) != null)
            {
                (script as IPrePostSave).PostSave();
            }
        }


        // When DebugError is set, MakeArtificialError is called after the snapshot is complete.
        if (saveFileManager.DebugError)
        {
            saveFileManager.MakeArtificialError();
        }
    }
}
