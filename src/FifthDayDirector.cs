/*
 * Sets up the free-roam day. On enable it unlocks time, the GUI and the global harvest, stack and
 * loot locks, resets the pig, restores the terrain and crops, and optionally fills a starter seed
 * crate. Follow-up steps are scheduled with Invoke, and OnDisable cancels them. A short timer
 * counted down in Update switches EnableCopyItems to true 0.8 seconds after each enable. When the
 * version data limits demo days, a handler on TimeController.OnNewTimePeriod hides the scene after
 * two periods. Two seconds in, ChestTrick moves the contents of the temporary seed crate and bed
 * chest into their built counterparts, waiting for the save load first when the game was started
 * from a savegame.
 */
using System;
using UnityEngine;
using FLProject;

public class FifthDayDirector : DayDirector {
    [Header("Custom references")]
    [SerializeField]
    private Kitchen m_Kitchen;

    [SerializeField]
    private SlaughterBench m_SlaughterBench; //enable interactions

    [SerializeField]
    private GameObject m_FieldMask;

    [Header("Starting items lying around")]
    [SerializeField]
    private GameObject m_StartingItems;
    /// <summary>
    /// Temporary crate. OnEnable fills it when free-roam starting items are enabled. OnGameLoaded
    /// copies its container into the Item found under m_CrateOfSeedsBuild and then deactivates the
    /// crate.
    /// </summary>
    [Header("Crate in the barn containing seeds")]
    [SerializeField]
    private Item m_CrateOfSeeds;
    [SerializeField]
    private GameObject m_CrateOfSeedsBuild;
    /// <summary>
    /// Each entry adds _fAmount copies of its item data, truncated to an int, so an amount of 2.9
    /// adds 2 items and 0.5 adds none.
    /// </summary>
    [SerializeField]
    private Ingredient[] m_CrateOfSeedsStartingItems;

    [Header("Bed chest at home")]
    [SerializeField]
    private Item m_BedChest;
    [SerializeField]
    private Item m_BedChestFurniture;

    [SerializeField]
    private PortableLight m_BedroomLight;
    [SerializeField]
    private FieldModifier m_FieldModifier;
#pragma warning disable 0649
    [SerializeField]
    private GameObject _drunkKazik;
#pragma warning restore 0649
    #region Kitchen Flips
    private DateTime m_NewGameStartingDate;

    /// <summary>
    /// Set to false by ResetTimerEnableCopy and OnApplicationQuit. Update sets it to true once
    /// _timeLeftEnableCopy drops below zero.
    /// </summary>
    private bool _enableCopyItems;
    private const float _timerEnableCopy = 0.8f;
    private float _timeLeftEnableCopy;
    #region Kitchen Flips


    /// <summary>
    /// The period ID passed to SetTimePeriod at the start of the day. It is also the baseline that
    /// CheckForDemoTimeLimit subtracts.
    /// </summary>
    private int m_iStartPeriodID = 5;
    #endregion

    /// <summary>
    /// Reads false for about 0.8 seconds after each enable. At 60 frames per second that is roughly
    /// 48 frames.
    /// </summary>
    public bool EnableCopyItems { get { return _enableCopyItems; } }
    #endregion


#pragma warning disable CS0649
    [SerializeField]

    private GameObject _demoInvisWalls;
#pragma warning restore CS0649

    protected override void OnEnable() {
        base.OnEnable();

        _fridge.ReturnInteraction = true;

        // Must run on every enable so the copy flag starts false again even if a previous enable
        // already set it.
        ResetTimerEnableCopy();

        if (WorldItemsManager.Instance != null) {
            WorldItemsManager.Instance.IsRefreshPerSeason = true;
        }

        barn.OnDayStarted(BarnManager.DayState.Day5);

        CameraController.Instance.SetMode(CameraController.Mode.Default);

        TimeController.Instance.BlockTimePeriods(false);
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        TimeController.Instance.SetTimePeriod(m_iStartPeriodID, 6, 1946, 0);
        TimeController.Instance.SurvivedDays = 0;
        _aiFluffy.transform.position = pigStartingPosition.position;
        _aiFluffy.WakeUp();
        _aiFluffy.DoneShowingPlace();
        _aiFluffy.ResetAnimal();


        if (m_Kitchen != null) {
            m_Kitchen.enabled = true;
            m_Kitchen.GetComponent<Collider>().enabled = true;
        }

        if (m_SlaughterBench != null) {
            m_SlaughterBench.enabled = true;
            m_SlaughterBench.GetComponent<Collider>().enabled = true;
        }

        if (m_BedroomLight) {
            m_BedroomLight.SetOn(false);
        }


        // The crate is activated and filled only when the version flag is on. When the flag is
        // off, the crate keeps whatever active state it had, and OnGameLoaded copies from it only
        // if it is active.
        m_StartingItems.SetActive(Version.Instance.GetVersionData.EnableFreeRoamStartingItems);
        if (Version.Instance.GetVersionData.EnableFreeRoamStartingItems) {
            m_CrateOfSeeds.gameObject.SetActive(true);
            m_CrateOfSeeds.GenerateContainer();
            foreach (Ingredient item in m_CrateOfSeedsStartingItems) {
                for (int i = 0; i < (int)item._fAmount; i++) {
                    m_CrateOfSeeds.ItemContainer.AddItemFromData(item._itemData);
                }
            }
        }

        m_FieldMask.SetActive(false);
        TerrainManager.Instance.RestoreOriginalSplatMaps(true);
        CropManager.GetInstance().ActivateProjectors();
        m_FieldModifier.Apply();

        OnDayStarted?.Invoke();

        player.gameObject.SetActive(true);
        _aiFluffy.gameObject.SetActive(true);

        #region demo stuff
        if (Version.Instance.GetVersionData.DemoDayLimit) {
            TimeController timeController = TimeController.Instance;
            // From now on, CheckForDemoTimeLimit runs on every new time period.
            timeController.OnNewTimePeriod += CheckForDemoTimeLimit;
        }
        #endregion
        GameManager.Instance.DayTutorial.ActivatePlaceToSleep(true);


        GUIInteractions.Instance.UnHideInteractions();

        GUIManager.Instance.Inventory.LockSleepHere = false;

        GUIManager.Instance.Inventory.SetMoralityVisible(false);
        GUIManager.Instance.GUIBuilding.SetLocked = !Version.Instance.GetVersionData.EnableBuildingSystem;
        GUIManager.Instance.Map.SetLimitedMode(false);
        GUIManager.Instance.Map.SetLocked(false);
        QuestManager.Instance.SetLocked(Version.Instance.GetVersionData.LockQuests);
        GUIInventory.ms_bLocked = false;
        HarvestAble.ms_bGlobalLock = false;
        ItemStack.ms_bGlobalLock = false;
        RandomLoot.ms_bGlobalLock = false;
        WeatherForecast.Instance.RandomWeatherEnabled = true;

        // New-game and tutorial autostarts get the spoken line and the quest start after 5
        // seconds. Every other mode only shows the physiology UI after 2 seconds.
        if (GameManager.ms_iMode == GameManager.Mode.AutostartNewGame || GameManager.ms_iMode == GameManager.Mode.AutostartTutorial) {
            Invoke("SaySomethingSmart", 5);
        } else {
            Invoke("DelayedInit", 2);
        }

        // ChestTrick is scheduled by name, so OnDisable's CancelInvoke drops it if the director is
        // disabled within 2 seconds.
        Invoke("ChestTrick", 2f);

        Player.Instance.GetComponent<Alcoholism>().enabled = SettingsGame.Instance.alcoholism;

        GameManager.Instance.SetCheckpoint(Checkpoint.None);

       AnimalsManager.Instance.RefreshLastHungerCheckInAllAnimals();

       FindObjectOfType<AstarPath>().maxNearestNodeDistance = 10;

       WeatherForecast.Instance.ForceBaseWeather();
       CropManager.GetInstance().ForceCropPatchesRefresh();


        #region Demo help items
        // Demo builds keep the invisible walls on and add three tools plus 20 of each of two
        // planters to the player's inventory. Other builds turn the walls off.
        if (Version.Instance.IsDemo()) {
            _demoInvisWalls.SetActive(true);

            Inventory inventory = Player.Instance.Inventory;
            SaveFileManager sfm = SaveFileManager.Instance;
            inventory.AddItemToInventory(sfm.GetItemDataByString("Scythe"));
            inventory.AddItemToInventory(sfm.GetItemDataByString("Hoe"));
            inventory.AddItemToInventory(sfm.GetItemDataByString("FishingRod"));
            inventory.AddItemsToInventory(sfm.GetItemDataByString("PlanterCorn"), 20);
            inventory.AddItemsToInventory(sfm.GetItemDataByString("PlanterBeet"), 20);
        } else {
            _demoInvisWalls.SetActive(false);
        }

        #endregion

        if (_drunkKazik != null) {
            Destroy(_drunkKazik);
        }
        // Runs after _drunkKazik is destroyed, so assets it alone referenced can be freed.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The timer keeps decreasing after the flag is set. Only ResetTimerEnableCopy raises it again.
    /// </summary>
    private void Update() {
        _timeLeftEnableCopy -= Time.deltaTime;
        if (_timeLeftEnableCopy < 0) {
            _enableCopyItems = true;
        }
    }

    /// <summary>
    /// CancelInvoke drops any of SaySomethingSmart, DelayedInit or ChestTrick that is still
    /// pending.
    /// </summary>
    protected override void OnDisable() {
        base.OnDisable();

        OnDayEnded?.Invoke();

        StopAllCoroutines();
        CancelInvoke();
    }

    private void ShowWelcomeScreen() {
        GUIKnowledgeBase.Instance.TryToShowTopic("WelcomeToBackersDemo");

    }
    #region demo stuff
    /// <summary>
    /// Compares the current period ID with the start period. With a start of 5, nothing happens at
    /// period 6, and from period 7 on it deactivates every child, the player and the pig, clears
    /// interactions and opens the demo limit window. It repeats on each later period.
    /// </summary>
    private void CheckForDemoTimeLimit() {
        Debug.Log("CheckForDemoTimeLimit: " + TimeController.Instance.CurrentTimePeriodID);

        if (TimeController.Instance.CurrentTimePeriodID - m_iStartPeriodID >= 2) {
            for (int i = 0; i < transform.childCount; i++) {
                Transform child = transform.GetChild(i);
                if (child != null) {
                    child.gameObject.SetActive(false);
                }

            }

            if (player != null) { player.gameObject.SetActive(false); }
            if (_aiFluffy != null) { _aiFluffy.gameObject.SetActive(false); }

            GUIInteractions.Instance.ClearInteractions("Demo limit");

            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.OpenDemoLimitWindow();
            GUIManager.Instance.ShowPhysiologyUI(false);
        }
    }
    #endregion

    #region Kitchen Flips
    private void ResetTimerEnableCopy() {
        _timeLeftEnableCopy = _timerEnableCopy;
        _enableCopyItems = false;
    }
    /// <summary>
    /// Keeps EnableCopyItems false while the application shuts down.
    /// </summary>
    private void OnApplicationQuit() {
        _enableCopyItems = false;
    }
    #endregion

    #region Functions
    private void SaySomethingSmart() {
        player.SpeakAbility.Speak("NewGame_Started");

        // The quest system is told about the new game only when quests are not locked by the
        // version data.
        if (!Version.Instance.GetVersionData.LockQuests) {
            QuestManager.Instance.OnNewGameStarted();
        }

        GUIManager.Instance.ShowPhysiologyUI(true);
    }

    private void DelayedInit() {
        GUIManager.Instance.ShowPhysiologyUI(true);
    }

    /// <summary>
    /// For the two savegame autostart modes, the transfer is deferred until SaveFileManager raises
    /// OnPostLoad. If there is no SaveFileManager, the transfer does not happen. Every other mode
    /// transfers at once.
    /// </summary>
    private void ChestTrick() {
        if (GameManager.ms_iMode == GameManager.Mode.AutostartContinueFromSavegame || GameManager.ms_iMode == GameManager.Mode.AutostartFromSelectedSavegame) {
            if (SaveFileManager.Instance) {
                SaveFileManager.Instance.OnPostLoad += OnGameLoaded;
            } else {
                return;
            }
        } else {
            OnGameLoaded();
        }
    }

    /// <summary>
    /// Contents are copied only when both source and target are active. The source is deactivated
    /// in every case, so it is hidden even when nothing was copied.
    /// </summary>
    private void OnGameLoaded() {
        if (m_CrateOfSeeds.gameObject.activeSelf && m_CrateOfSeedsBuild.gameObject.activeSelf) {
            m_CrateOfSeedsBuild.GetComponentInChildren<Item>().ItemContainer.AddItemsFromContainer(m_CrateOfSeeds.ItemContainer);
        }
        m_CrateOfSeeds.gameObject.SetActive(false);

        if (m_BedChest.gameObject.activeSelf && m_BedChestFurniture.gameObject.activeSelf) {
            m_BedChestFurniture.GetComponentInChildren<Item>().ItemContainer.AddItemsFromContainer(m_BedChest.ItemContainer);
        }
        m_BedChest.gameObject.SetActive(false);
    }
    #endregion
}
