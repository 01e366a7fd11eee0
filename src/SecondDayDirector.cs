/*
 * Runs the second story day. On enable it resets player, time, GUI and world locks for the
 * Rebuilding checkpoint, equips a protected hammer and starts ProcessDay, which shows the repair
 * objective and then starts the timed story lines. Update steers the _aiFluffy animal: after a
 * short delay it goes to the woodshed, and once a plank is in the backpack it goes to the barn and
 * a one-off KazekVision tutorial is shown. The barn's all-repaired event leads, after timed
 * Invokes, to SetNextDay and then to EndDemo. OnDisable undoes the subscription, coroutines,
 * pending Invokes and fence locks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SecondDayDirector : DayDirector
{
    [Header("Custom references")]
    [SerializeField] private ItemData _hammerItemData;
    [SerializeField] private ItemData _woodenPlankItemData;
    [SerializeField] private Transform _woodshedPosPig;
    [SerializeField] private Transform _thankyouCameraTransform;
    [SerializeField] private PortableLight m_BedroomLight;

    /// <summary>
    /// Destroyed through ForceElementsDestruction only when the day starts with Rebuilding already
    /// the current checkpoint.
    /// </summary>
    [Header("Those elements will be set to destroyed on checkpoint continue")]
    [SerializeField] private BuildingRepairElement[] m_ElementsToDestroy;

    [SerializeField] protected Transform pigSleepPosition;
    [SerializeField] protected Transform pigShowBarnPosition;
    [SerializeField] private Door[] _fenceDoors;

    [SerializeField] private GameObject m_InvisibleWalls;

    private Hammer _hammer;
    private bool _isHammerTaken = false;
    private bool _isPlankTaken = false;
    private bool _isBarnRepaired = false;
    /// <summary>
    /// Counts down from _timerDelay; guidance in Update starts only once it is below zero.
    /// </summary>
    private float _timeLeftDelay = 0f;
    private const float _timerDelay = 2f;
    private const float _timerKazekVision = 15f;
    /// <summary>
    /// OnEnable resets this to _timerKazekVision (15), so the 10 here only lasts until then.
    /// </summary>
    private float _timeLeftKazekVision = 10f;
    private bool _showKazekVision = false;
    private bool _showOnceToolTipKazekVision = false;
    [SerializeField] private GameObject _demoInvisWalls;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Alcohol was already consumed on the previous day
        player.IsDrunk = false;

        _hammer = player.Inventory.Equip(_hammerItemData) as Hammer;
        // Equip's result is cast to Hammer, so the hammer item data must equip a Hammer or this
        // line throws.
        _hammer.IsProtected = true;

        _aiFluffy.Mode = AIAnimal2_0.SystemMode.StayStill;
        // Elements are destroyed only if the player continues from this checkpoint
        if (GameManager.Instance.CurrentCheckpoint == Checkpoint.Rebuilding)
        {
            ForceElementsDestruction();
        }

        // Removed again in OnDisable, so re-enabling does not stack handlers.
        barn.OnAllRepaired += OnBarnRepaired;
        barn.OnDayStarted(BarnManager.DayState.Day2);

        CameraController.Instance.enabled = true;
        CameraController.Instance.SetMode(CameraController.Mode.Default);
        TimeController.Instance.BlockTimePeriods(false);
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        TimeController.Instance.SetTimePeriod(8, 9, 1945, 0);

        // Make harvestable crops no longer grow
        if (CropManager.IsInstance())
        {
            CropManager.GetInstance().ForceVegetationGrowthProgress(1f);
        }

        GUIInteractions.Instance.UnHideInteractions();

        _isHammerTaken = false;
        _isPlankTaken = false;
        _isBarnRepaired = false;
        // Guidance starts _timerDelay (2 s) after the day begins.
        _timeLeftDelay = _timerDelay;

        if (m_BedroomLight)
            m_BedroomLight.SetOn(false);

        CropManager.GetInstance().ActivateProjectors();

        StartCoroutine(ProcessDay());
        OnDayStarted?.Invoke();

        Player.Instance.GetComponent<Alcoholism>().enabled = false;

        GameManager.Instance.SetCheckpoint(Checkpoint.Rebuilding);

        GUIManager.Instance.Inventory.LockSleepHere = false;
        GUIManager.Instance.Inventory.SetMoralityVisible(false);
        GUIManager.Instance.Map.SetLimitedMode(true);
        GUIManager.Instance.GUIBuilding.SetLocked = true;

        QuestManager.Instance.SetLocked(true);
        GUIManager.Instance.Map.SetLocked(false);

        HarvestAble.ms_bGlobalLock = true;
        ItemStack.ms_bGlobalLock = false;
        RandomLoot.ms_bGlobalLock = true;

        GUIInventory.ms_bLocked = false;
        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        LockFenceDoors(true);
        // Invoked by method name; CancelInvoke in OnDisable drops it if the day ends within 4
        // seconds.
        Invoke("InvisibleWallsDelayed", 4f);

        barn.TurnTrophies(false);
        CropManager.GetInstance().ForceCropPatchesRefresh();

        _timeLeftKazekVision = _timerKazekVision;
        _showKazekVision = false;
        _showOnceToolTipKazekVision = false;

        _demoInvisWalls.SetActive(true);
    }

    void Update()
    {
		Inventory inventory = Player.Instance.Inventory;

        if (_timeLeftDelay < 0f)
        {
            // The first frame after the delay only sends the animal to the woodshed, and the flag
            // marks that step done.
            if (!_isHammerTaken)
            {
                _isHammerTaken = true;
                _aiFluffy.SetPointOfInterest(_woodshedPosPig.position);
            }
            else if (_isHammerTaken && inventory.Backpack.ItemContainer.Contains(_woodenPlankItemData, 1f) && !_isPlankTaken)
            {
                _isPlankTaken = true;
                _aiFluffy.SetPointOfInterest(pigShowBarnPosition.position);
                _showKazekVision = true;
            }
        }
        else
        {
            _timeLeftDelay -= Time.deltaTime;
        }

        // With 15 seconds the tutorial layout opens on the first frame and closes when the timer
        // drops below zero; after that the condition fails and this block stops.
        if(_showKazekVision && _timeLeftKazekVision >= 0f)
        {
            _timeLeftKazekVision -= Time.deltaTime;

            if(_showOnceToolTipKazekVision == false)
            {
                _showOnceToolTipKazekVision = true;
                TutorialGUI.Instance.ActivateSingleLayout("KazekVision");
            }

            if(_timeLeftKazekVision < 0f)
            {
                TutorialGUI.Instance.DeactivateCurrentLayout();
            }
        }   
	}

    protected override void OnDisable()
    {	
        base.OnDisable();
        OnDayEnded?.Invoke();
		
        barn.OnAllRepaired -= OnBarnRepaired;

        // For security
        StopAllCoroutines();
        CancelInvoke();

        _guiObjectives.DisplayObjective(Quests.ID.RepairFireDamage, false);

        // Unlocking only restores interactions and does not reopen the doors.
        LockFenceDoors(false);

        // Only when the application is not quitting
        if (false == QuitManager.GetIsApplicationQuitting)
        {
            m_InvisibleWalls.SetActive(false);
            _demoInvisWalls.SetActive(false);
        }
    }

    IEnumerator ProcessDay()
    {
        yield return new WaitForSeconds(4f);

        GUIManager.Instance.ShowPhysiologyUI(true);

        playerSpeakAbility.Speak("Kazio_Day2_Line1");
        _guiObjectives.DisplayObjective(Quests.ID.RepairFireDamage, true);

        yield return new WaitForSeconds(2f);

        // Started as its own coroutine, so the story keeps running after ProcessDay ends.
        StartCoroutine(CR_TellStory());

        yield return null;
    }

    public void OnBarnRepaired()
    {
        Debug.Log("Day2.OnBarnRepaired");

        _guiObjectives.DisplayObjective(Quests.ID.RepairFireDamage, false);
        _isBarnRepaired = true;
        // The next-day sequence starts 10 seconds later, giving the repair line time to play.
        Invoke("SetNextDay", 10f);
        playerSpeakAbility.Speak("Kazio_Day2_Line4a");
    }

    public void KillAllAnimalsBurnBarn()
    {
        BarnManager barnManager = BarnManager.Instance;

        // Set barns as damaged
        barnManager.DamageAll();

        // Animals are killed only when the barn door is closed. Each child of Animals is moved to
        // the PosDeadAnimals child with the same index, and the index advances for non-animal
        // children too, so that list must be at least as long as the child list.
        if (barnManager.IsDoorOpen == false)
        {
            Transform animals = transform.Find("Animals");
            List<Transform> deadPositions = new List<Transform>();

            foreach(Transform dp in transform.Find("Animals/PosDeadAnimals"))
            {
                deadPositions.Add(dp);
            }

            int i = 0;

            foreach(Transform a in animals)
            {
                if (a.GetComponent<AIHealth>())
                {
                    a.GetComponent<AIHealth>().Kill();
                    a.position = deadPositions[i].position;
                }

                i++;
            }
        }
    }
    
    void SetNextDay()
    {
        // In the demo the camera freezes on the thank-you pose and the day's children, the player
        // and the animal are hidden. The resets below run in both builds.
        if (Version.Instance.IsDemo())
        {
            ForceCameraTransform(_thankyouCameraTransform);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            player.gameObject.SetActive(false);
            _aiFluffy.gameObject.SetActive(false);
            GUIInteractions.Instance.ClearInteractions("2nd day");
        }

        PlayerPrefs.SetInt("IntroCompleted", 1);
        Player.Instance.GetComponent<Alcoholism>().Reset();
        KazioStates.Instance.ResetAll();

        // Alcohol was already consumed on the previous day
        Player.Instance.IsDrunk = false;

        // After 2 more seconds EndDemo opens the demo info window, or starts free roam in the full
        // game.
        Invoke("EndDemo", 2f);
    }

    IEnumerator CR_TellStory()
    {
        float fInterval = 30f;

        // First line after 20 seconds, then one every 30 seconds, so Line6 is spoken 200 seconds
        // after the coroutine starts.
        yield return new WaitForSeconds(20f);
        playerSpeakAbility.Speak("Story_Day2_Line0");
        
        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day2_Line1");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day2_Line2");
        
        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day2_Line3");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day2_Line4");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day2_Line5");

        yield return new WaitForSeconds(fInterval);
        playerSpeakAbility.Speak("Story_Day2_Line6");
    }

    private void ForceCameraTransform(Transform transform)
    {
        // The controller is disabled first so its own update no longer runs and cannot move the
        // camera away from the forced pose.
        CameraController.Instance.enabled = false;
        CameraController.Instance.transform.position = transform.position;
        CameraController.Instance.transform.rotation = transform.rotation;
    }

    void EndDemo()
    {
        if (Version.Instance.IsDemo())
        {
            GUIManager.Instance.OpenDemoInfoWindow();
        }
        else
        {
            GameManager.Instance.OnFreeRoam();
        }
    }

    void ForceElementsDestruction()
    {
        foreach(BuildingRepairElement e in m_ElementsToDestroy)
        {
            e.ArtificialBuildingDestroy();
        }
    }

    // For situation when when player resets secondday during this day
    void InvisibleWallsDelayed()
    {
        m_InvisibleWalls.SetActive(true);
    }

    public void LockFenceDoors(bool b)
    {
        Debug.Log("LockFenceDoors " + b);

        foreach (Door d in _fenceDoors)
        {
            if (b)
            {
                // Locking closes each door and withholds its interactions, so the player cannot
                // reopen it.
                d.ArtificialClose();
                d.ReturnInteractions = false;
            }
            else
            {
                d.ReturnInteractions = true;
            }
        }
    }

    protected override void OnDateFadeoutComplete()
    {
        base.OnDateFadeoutComplete();
		// Player vision is activated 1 second after the date fade-out finishes.
		Invoke("ForcePlayerVision", 1f);
    }

    void ForcePlayerVision()
    {
        PlayerVision.Instance.OnActivate();
    }
}
