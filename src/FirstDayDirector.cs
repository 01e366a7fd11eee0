/*
 * Scripts the opening fire day. On enable it puts the player to bed, forces a fixed date and storm
 * weather, and locks the inventory, building, quests, harvesting and looting. It also subscribes
 * to barn events and starts the ProcessDay coroutine. ProcessDay plays the intro camera, two
 * thunder strikes, the wake-up and dialog, and then shows the release-animals objective. Barn
 * events drive the rest. Opening the barn switches to the fire objective. Extinguishing or burning
 * schedules SetNextDay 6 seconds later. OnDisable unsubscribes, puts out all fire and restores
 * several settings unless the application is quitting.
 */
using System;
using System.Collections;
using UnityEngine;

public class FirstDayDirector : DayDirector {
    [Header("Custom references")]
    [SerializeField]
    private GameObject _cameraIntroAnimation;

    [SerializeField]
    private ThunderStrikeEvent _thunderStrikeEvent01;
    [SerializeField]
    private ThunderStrikeEvent _thunderStrikeEvent02;

    [SerializeField]
    private Transform _barnPigPoiPositionMarker;

    [SerializeField]
    private Bucket m_Bucket;
    [SerializeField]
    private Bucket[] _moreBuckets;

    [SerializeField]
    private Transform _bedroomCameraTransform;
    [SerializeField]
    private PortableLight m_BedroomLight;

    [SerializeField]
    private CameraProfile m_CutSceneCameraProfile;
    [SerializeField]
    private GameObject _doorInHouse;
    [SerializeField]
    private Door[] _stableBoxDoors;
    [SerializeField]
    private Door[] _houseDoors;


    [SerializeField]
    private GameObject _demoInvisWalls;


    [SerializeField]
    private GameObject m_DrunkKazekActor;


    /// <summary>
    /// The intro camera stays hidden from load, so it plays only when OnEnable activates it.
    /// </summary>
    private void Awake() {
        _cameraIntroAnimation.SetActive(false);
    }

    protected override void OnEnable() {

        base.OnEnable();

        player.IsDrunk = false;
       player.ForceSetActivity(typeof(SleepingActivity), bed.gameObject);
        _aiFluffy.GoToSleep(pigStartingPosition);
        
        barn.ResetBarn();

        // These three subscriptions are removed in OnDisable, so repeated enables do not stack
        // handlers.
        barn.OnOpened += OnBarnOpen;
        barn.OnExtinguished += OnBarnExtinguished;
        barn.OnBurnt += OnBarnBurnt;
        barn.OnDayStarted(BarnManager.DayState.Day1);


        CameraController.Instance.SetMode(CameraController.Mode.Default);
        _cameraIntroAnimation.SetActive(true);

        DateTime date = new DateTime(1945, 9, 20, 23, 0, 0, DateTimeKind.Local);
        TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
        // Time periods stay blocked for this day. FifthDayDirector calls BlockTimePeriods(false).
        TimeController.Instance.BlockTimePeriods(true);
        TimeController.Instance.SetCurrentDate(date);
        TimeController.Instance.SetStartingDate(date);
        TimeController.Instance.ForceAstronomicalDate(1946, 8, 8);

        // set storm weather
        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.Storm, true);
        EnviroManager.Instance.ForceWetness(1f);
        EnviroManager.Instance.SetToCurrentDate();

        GUIInteractions.Instance.HideInteractions();

        if (m_BedroomLight) {
            m_BedroomLight.SetOn(true);
        }
        // m_Bucket is null-checked here. The _moreBuckets elements are used without a check.
        if (m_Bucket) {
            m_Bucket.IsProtected = true;
        }

        foreach (Bucket bucket in _moreBuckets) {
            bucket.IsProtected = true;
        }

        GUIManager.Instance.GUIPhysiology.EnableBars(true, true, true);
        GUIManager.Instance.GUIPlayerHealth.EnableHealthBar(true);

        if (CropManager.IsInstance()) {
            CropManager.GetInstance().ForceVegetationGrowthProgress(1f);
        }

        OpenHouseDoors();
        CloseStableBoxDoors();
        CropManager.GetInstance().ActivateProjectors();
        OnDayStarted?.Invoke();

        StartCoroutine(ProcessDay());

        CameraController.Instance.OverrideProfile(m_CutSceneCameraProfile);

        GUIManager.Instance.GUIPhysiology.SetBlacknessVisible(false);
        GUIManager.Instance.GUIPhysiology.SetupDreamHints(false);


        // The inventory stays locked until ProcessDay unlocks it, 17 seconds after enable (9 + 1 +
        // 3 + 3 + 1).
        GUIInventory.ms_bLocked = true;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);
        GUIManager.Instance.Inventory.LockSleepHere = true;

        GUIManager.Instance.Inventory.SetMoralityVisible(false);
        GUIManager.Instance.GUIBuilding.SetLocked = true;
        GUIManager.Instance.Map.SetLimitedMode(true);
        QuestManager.Instance.SetLocked(true);
        GUIManager.Instance.Map.SetLocked(false);

        HarvestAble.ms_bGlobalLock = true;
        ItemStack.ms_bGlobalLock = true;
        RandomLoot.ms_bGlobalLock = true;
        WeatherForecast.Instance.RandomWeatherEnabled = false;

        Player.Instance.GetComponent<Alcoholism>().enabled = false;

        GameManager.Instance.SetCheckpoint(Checkpoint.Fire);

        // The bed refuses sleep with this reason until OnDisable calls DisableReason.
        bed.MakeReasonCantSleep("Cant_Sleep_Fire_Day");

        barn.TurnTrophies(false);

        _doorInHouse.SetActive(false);

        CropManager.GetInstance().ForceCropPatchesRefresh();


        _demoInvisWalls.SetActive(true);
        StartCoroutine(BucketsSetup());       

    }

    /// <summary>
    /// Each yield return 0 waits one frame, so the buckets become static only after five frame
    /// updates following the enable.
    /// </summary>
    IEnumerator BucketsSetup() {
        yield return 0;
        yield return 0;
        yield return 0;
        yield return 0;
        yield return 0;
        if (m_Bucket) {
            m_Bucket.Initialize(Item.ItemState.STATIC);
        }

        foreach (Bucket bucket in _moreBuckets) {
            bucket.Initialize(Item.ItemState.STATIC);
        }
    }


    /// <summary>
    /// Hides both day-one objectives when the objectives GUI exists. The block under the quitting
    /// check skips scene and GUI restoration during application shutdown.
    /// </summary>
    protected override void OnDisable() {

        base.OnDisable();

        if (_guiObjectives) {
            _guiObjectives.DisplayObjective(Quests.ID.PutOutTheFire, false);
            _guiObjectives.DisplayObjective(Quests.ID.ReleaseAnimalsFromBarn, false);
        }

        OnDayEnded?.Invoke();

        _cameraIntroAnimation.SetActive(false);

        barn.OnOpened -= OnBarnOpen;
        barn.OnExtinguished -= OnBarnExtinguished;
        barn.OnBurnt -= OnBarnBurnt;
        // Puts out any fire still burning, so the barn does not carry fire into the next day.
        barn.ExtinguishFireAll();

        StopAllCoroutines();
        CancelInvoke();

        CameraController.Instance.OverrideProfile(null);

        if (!QuitManager.GetIsApplicationQuitting) {
            GUIManager.Instance.GUIPhysiology.SetBlacknessVisible(true);
            bed.DisableReason();
            WeatherForecast.Instance.RandomWeatherEnabled = true;
            _doorInHouse.SetActive(true);
            if(_demoInvisWalls) {
                _demoInvisWalls.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs as a fixed timeline. The first thunder comes at 9 s, the camera jumps to the bedroom at
    /// 10 s, the second thunder at 13 s, and the player gets up at 16 s. The inventory unlocks at
    /// 17 s and the player is drunk at 18 s. Time stops and the objective appears at 21 s, and the
    /// pig points to the barn at 22 s.
    /// </summary>
    private IEnumerator ProcessDay() {
        yield return new WaitForSeconds(9f);
        _thunderStrikeEvent01.StartEvent();

        yield return new WaitForSeconds(1f);
        _cameraIntroAnimation.SetActive(false);
        // The camera is placed at the bedroom transform in the same step that turns the intro
        // animation off.
        CameraController.Instance.transform.position = _bedroomCameraTransform.position;
        CameraController.Instance.transform.rotation = _bedroomCameraTransform.rotation;

        yield return new WaitForSeconds(3f);
        _thunderStrikeEvent02.StartEvent();

        _aiFluffy.SetPointOfInterest(pigStartingPosition.position);

        yield return new WaitForSeconds(3f);
        player.GetComponent<SleepingActivity>().GetUp();

        yield return new WaitForSeconds(1f);
        m_DrunkKazekActor.SetActive(false);

        GUIInteractions.Instance.UnHideInteractions();
        GUIInventory.ms_bLocked = false;

        yield return new WaitForSeconds(1f);
        player.IsDrunk = true;

        playerSpeakAbility.Speak("Kazio_Day1_Line1");

        yield return new WaitForSeconds(3f);
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        _guiObjectives.DisplayObjective(Quests.ID.ReleaseAnimalsFromBarn, true);

        playerSpeakAbility.Speak("Kazio_Day1_Line2");

        yield return new WaitForSeconds(1f);
        _aiFluffy.SetPointOfInterest(_barnPigPoiPositionMarker.position);

        GUIManager.Instance.ShowPhysiologyUI(true);

        yield return null;
    }

    /// <summary>
    /// Every frame, the pig stops showing the place once all fire is out, or once the barn door is
    /// open and the player has equipped an item whose ItemData matches m_Bucket's.
    /// </summary>
    private void Update() {
        var hasItem = Player.Instance.Inventory.EquippedItem != null;
        var hasBucket = false;
        if(hasItem) {
            hasBucket = Player.Instance.Inventory.EquippedItem.ItemData == m_Bucket.ItemData;
        }
        if (barn.IsAllExtinguished || (barn.IsDoorOpen && hasItem && hasBucket)) {
            _aiFluffy.DoneShowingPlace();
        }
    }

    /// <summary>
    /// Both this handler and OnBarnExtinguished schedule SetNextDay by name, so OnDisable's
    /// CancelInvoke drops it if the day ends first.
    /// </summary>
    public void OnBarnBurnt() {
        _guiObjectives.DisplayObjective(Quests.ID.PutOutTheFire, false);
        
        Invoke("SetNextDay", 6f);
    }

    public void OnBarnExtinguished() {
        _guiObjectives.DisplayObjective(Quests.ID.PutOutTheFire, false);
        playerSpeakAbility.Speak("Kazio_Day1_Line4");
        Invoke("SetNextDay", 6f);
    }

    /// <summary>
    /// Swaps objectives from releasing the animals to putting out the fire, and points the pig at
    /// the first bucket.
    /// </summary>
    public void OnBarnOpen() {
        _guiObjectives.DisplayObjective(Quests.ID.ReleaseAnimalsFromBarn, false);
        _guiObjectives.DisplayObjective(Quests.ID.PutOutTheFire, true);
        _aiFluffy.SetPointOfInterest(m_Bucket.transform.position);
        playerSpeakAbility.Speak("Kazio_Day1_Line3");
    }


    public void SetNextDay() {
        GameManager.Instance.SetDay(3);
    }

    public void OnSit() {
    }

    private void CloseStableBoxDoors() {
        foreach (Door door in _stableBoxDoors) {
            door.ArtificialClose();
        }
    }

    private void OpenHouseDoors() {
        Debug.Log("Artificial open");
        foreach (Door door in _houseDoors) {
            door.ArtificialOpen();
        }
    }

    /// <summary>
    /// Unlocks camera rotation once the date fade-out has finished.
    /// </summary>
    protected override void OnDateFadeoutComplete() {
        CameraController.Instance.SetRotationLock(false);
    }
}
