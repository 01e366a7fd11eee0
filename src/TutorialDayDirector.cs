/*
 * Sets up the tutorial day when this component is enabled and undoes part of that setup when it is
 * disabled. OnEnable freezes the clock at a fixed date, forces clear weather, turns off player
 * movement and drinking effects, and locks most GUI panels, doors and item piles. It then uses
 * delayed invokes to turn off the camera controller after 2 s and to give TutorialManager its
 * ordered queue of steps after 4 s. The public door, sleep-place and pen members let later code
 * reopen parts of the farm. Sleeping in a bed moves the game to day 7.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialDayDirector : DayDirector, IOnPlayerSleepListener
{
    /// <summary>
    /// Assigned in Awake, so a second instance would overwrite it.
    /// </summary>
    public static TutorialDayDirector Instance;

    public Transform SticksPosition, StickObjects, Pigsty,
        PigGoSleepEnd, BarnPos, ShowHome, SleepWhenPlowing;

    [SerializeField]
    private Transform _showBarnToLeadHorse;

    [SerializeField]
    private FieldModifier m_FieldModifier;

    public AIHorseV2_0 AIHorse;

    public GameObject TutorialTable, FieldAreaMarker;

    [Header("Doors")]
    [SerializeField]
    private Door[] _barnDoors;
    [SerializeField]
    private Door[] _houseDoors;
    [SerializeField]
    private Door[] _fenceDoors;

    [SerializeField]
    private AnimalPen _animalPen;

    public Transform GetShowBarnToLeadHorse { get { return _showBarnToLeadHorse; } }

    public AnimalPen GetAnimalPen { get { return _animalPen; } }

    [SerializeField]
    private AnimalPen[] _allAnimalPens;

    public AnimalPen[] GetAllAnimalPens { get { return _allAnimalPens; } }

    [Header("PlaceToSleep")]
    [SerializeField]
    PlaceToSleep[] _placesToSleep;

    [Header("Other")]
    [SerializeField]
    private TutorialManager _tutorialManager;


    /// <summary>
    /// Instance is set here rather than in OnEnable, so it is already available when the first
    /// OnEnable runs.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The manager can run from now on, but its Update finds no queue and leaves the current
        // condition null. It idles until StartConditionQueueInvoke hands it the steps.
        _tutorialManager.gameObject.SetActive(true);

        // Switches off interaction on every ItemStack found in the scene. OnDelayedLodingDone
        // repeats this, so stacks that arrive with later loading are blocked as well.
        ActivatePileOfItems(false);

        player.IsDrunk = false;
        player.Physiology.ChangeMode(PhysiologyMode.tutorial);
        player.GetComponent<InputBasedMovementController>().enabled = false;

        _aiFluffy.GoToSleep(pigStartingPosition);

        CameraController.Instance.SetMode(CameraController.Mode.Default);
        // Noon on a fixed date. TimePassMode.Stop is set just before the date, so the clock stays
        // at this value.
        DateTime TimeOfDay = new DateTime(1945, 5, 20, 12, 0, 0, DateTimeKind.Local);

        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        TimeController.Instance.SetCurrentDate(TimeOfDay);

        // The dolly effect is turned off before the camera is reset to its default mode and pose.
        CameraController.Instance.GetComponent<CameraDollyEffect>().enabled = false;
        CameraController.Instance.SetMode(CameraController.Mode.Default);
        CameraController.Instance.ResetToDefault();

        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.ClearSunny, false);

        EnviroManager.Instance.ForceWetness(0.0f);
        EnviroManager.Instance.SetToCurrentDate();

        GUIInteractions.Instance.HideInteractions();



        // All door groups and sleeping places start non-interactive. The public MakeInteractive
        // and ActivatePlaceToSleep methods turn them back on.
        MakeInteractiveBarnDoors(false);
        MakeInteractiveHouseDoors(false);
        MakeInteractiveFenceDoors(false);
        ActivatePlaceToSleep(false);

        CropManager.GetInstance().ActivateProjectors();

        m_FieldModifier.Apply();

        // The base class's day-started event is raised only if something subscribed to it.
        if (OnDayStarted != null)
            OnDayStarted();

        // Invoke calls methods by name after the delay: the camera is turned off at 2 s and the
        // steps are queued at 4 s. CancelInvoke in OnDisable drops both if the component is
        // disabled sooner.
        Invoke("StartConditionQueueInvoke", 4.0f);
        Invoke("TurnOffCameraInvoke", 2.0f);

        // The horse is registered as this pen's artificial animal. OnDisable clears the animal
        // from every pen in _allAnimalPens.
        _animalPen.SetArtificialAnimal(AIHorse);

        // This handler is removed again in OnDisable.
        MultiSceneManager.Instance.OnDelayedLodingDoneEvent += OnDelayedLodingDone;

        Player.Instance.GetComponent<Alcoholism>().enabled = false;

        GameManager.Instance.SetCheckpoint(Checkpoint.Tutorial);
        GUIManager.Instance.Inventory.LockSleepHere = true;

        // Lock GUI
        GUIManager.Instance.Inventory.SetMoralityVisible(false);
        GUIManager.Instance.GUIBuilding.SetLocked = true;
        QuestManager.Instance.SetLocked(true);
        GUIManager.Instance.Map.SetLocked(true);
        GUIManager.Instance.Map.SetLimitedMode(true);
        // These flags are static, so they affect every instance of their class. OnDisable does not
        // reset them, so they stay set after the tutorial ends.
        GUIInventory.ms_bLocked = true;

        // Lock Other
        HarvestAble.ms_bGlobalLock = true;
        RandomLoot.ms_bGlobalLock = true;
        // The global ItemStack lock is left off. Individual stacks are blocked through
        // ActivatePileOfItems instead.
        ItemStack.ms_bGlobalLock = false;

        CropManager.GetInstance().ForceCropPatchesRefresh();
    }

    /// <summary>
    /// Only sleeping in a bed changes the day. Any other sleep does nothing here.
    /// </summary>
    public void OnSleep(bool bInBed)
    {
        if (bInBed)
        {
            GameManager.Instance.SetDay(7);
        }
    }

    public void OnGetUp()
    {

    }

    public void OnSit()
    {

    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // CancelInvoke with no argument cancels every pending Invoke on this MonoBehaviour.
        CancelInvoke();
        MultiSceneManager.Instance.OnDelayedLodingDoneEvent -= OnDelayedLodingDone;

        _tutorialManager.gameObject.SetActive(false);
        ActivatePileOfItems(true);
        MakeInteractiveFenceDoors(true);

        // Clears the animal from every pen, not only the one the horse was assigned to.
        for (int i = 0; i < _allAnimalPens.Length; i++)
        {
            _allAnimalPens[i].NullAnimal();
        }
    }

    /// <summary>
    /// Zeroes the camera's rotation before disabling its controller, so the view stays fixed until
    /// the controller is enabled again.
    /// </summary>
    private void TurnOffCameraInvoke()
    {
        CameraController.Instance.transform.rotation = Quaternion.Euler(Vector3.zero);
        CameraController.Instance.enabled = false;
    }

    /// <summary>
    /// The steps run in the order they are enqueued here, from the welcome screen through to going
    /// to bed. TutorialManager dequeues the next step only after the current one's Update returns
    /// true. Every entry asks for its layout and uses no custom layout.
    /// </summary>
    void StartConditionQueueInvoke()
    {
        Queue<TutorialManager.TutorialConditionInfo> infoQueue =
                        new Queue<TutorialManager.TutorialConditionInfo>();


        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(WelcomeScreenCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(MouseCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(BaseMovementCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(RunMovementCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(SneakMovementCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(LookAtPigCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(KazekVisionCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(CollectSticksCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(EatApplesCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(DrinkWaterCondition), true, null));

        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(StartLeadingHorseCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(CheckLeadingCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(ConnectHorseToPlowCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(PlowFieldCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(LeadHorseToBarnCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(ShowHomeCondition), true, null));
        infoQueue.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(GoToBedCondition), true, null));


        _tutorialManager.CreateConditionsQueue(infoQueue);

        Debug.Log("Unhunger the horse :)");

        // The horse's hunger is zeroed and the horse is shod at the moment the queue starts.
        AIHorse.GetComponent<AnimalHealth>().ReduceHungerToZero();
        AIHorse.ShodHorse();
    }

    public void MakeInteractiveBarnDoors(bool b)
    {
        foreach (Door door in _barnDoors)
        {
            door.ReturnInteractions = b;
        }
    }

    public void MakeInteractiveHouseDoors(bool b)
    {
        foreach (Door door in _houseDoors)
        {
            door.ReturnInteractions = b;
        }
    }

    public void MakeInteractiveFenceDoors(bool b)
    {
        foreach (Door door in _fenceDoors)
        {
            door.ReturnInteractions = b;
        }
    }

    /// <summary>
    /// Searches the whole scene on every call.
    /// </summary>
    private void ActivatePileOfItems(bool b)
    {
        var stacks = Utils.FindAllObjectsOfTypeInScene<ItemStack>();
        foreach (ItemStack stack in stacks)
        {
            stack.ReturnInteraction = b;
        }
    }

    /// <summary>
    /// Shows or hides the sleeping places by activating or deactivating their GameObjects.
    /// </summary>
    public void ActivatePlaceToSleep(bool active)
    {
        foreach (var sleepPlace in _placesToSleep)
        {
            sleepPlace.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Subscribed in OnEnable and unsubscribed in OnDisable.
    /// </summary>
    public void OnDelayedLodingDone()
    {
        ActivatePileOfItems(false);
    }

    /// <summary>
    /// Unlocks the camera's rotation once the date fade-out finishes.
    /// </summary>
    protected override void OnDateFadeoutComplete()
    {
        CameraController.Instance.SetRotationLock(false);
    }
}
