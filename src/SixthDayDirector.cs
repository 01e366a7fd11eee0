/*
 * Runs one day as a linear tutorial. OnEnable resets the player's stats, the clock, the weather,
 * the UI locks and the scene props, then starts ProcessDay. ProcessDay walks the player through
 * its stages in order: gather cut grass, place a new stack, fetch the fork, fill the composter,
 * clear gunk into the manure container, take the gun and shoot every crow. Each stage polls a
 * world condition, then swaps the visible objective, moves _aiFluffy's point of interest and
 * outlines the next target. OnDisable undoes the fence-door, _aiFluffy and composter-callback
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Steamworks;
using RootMotion.FinalIK;


public class SixthDayDirector : DayDirector
{
    #region Instance
    /// <summary>
    /// Set in Awake and never cleared by this class, so it still points at this director after it
    /// is disabled.
    /// </summary>
    public static SixthDayDirector Instance;
    #endregion

    #region vars
    [Header("Custom references")]
    [SerializeField] DynamicItemStack _grassStack;
    [SerializeField] Fork _fork;
    [SerializeField] ItemData _forkItemData;
    [SerializeField] ItemData _gunItemData;
    [SerializeField] ItemData _bulletItemData;
    [SerializeField] ItemData _grassCutItemData;
    [SerializeField] ManureContainer _composter;
    [SerializeField] ManureContainer _manureContainer;
    [SerializeField] Transform _customComposterPosition;
    [SerializeField] Transform _customManureContainerPosition;
    [SerializeField] Transform _placeForNewStack;
    [SerializeField] Transform _gunkParent;
    [SerializeField] Transform _tableWithGun;
    [SerializeField] Transform _birdsShootingScene;
    [SerializeField] Gun _gun;
    [SerializeField] Door[] _fenceDoors;
    [SerializeField] Door[] _houseDoors;
    /// <summary>
    /// Each entry pairs a crow with its seat; SetupBirds reads both, and the final stage of
    /// ProcessDay polls each crow's AIHealth.
    /// </summary>
    [SerializeField] PlaceToSeatAndCrow[] _placeForCrows;
    /// <summary>
    /// Filled from the children of _gunkParent in OnEnable; Unity reports a destroyed Item as null,
    /// and ProcessDay counts those nulls as collected gunk.
    /// </summary>
    List<Item> _gunks = new List<Item>();

    [Serializable]
    public struct PlaceToSeatAndCrow
    {
        public AICrowV2 AICrow;
        public SeatBirds SeatsBirds;
    }

    Transform _playersTransform;
    Inventory _inventory;
    #endregion

    #region Game Cycle
    void Awake()
    {
        Instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The tutorial physiology mode, with hunger, energy and hydration all forced to 100 and
        // money set to 0, keeps needs and buying out of the tutorial.
        player.IsDrunk = false;
        player.Physiology.ChangeMode(PhysiologyMode.tutorial);
        player.Physiology.ForceHunger(100);
        player.Physiology.ForceEnergy(100);
        player.Physiology.ForceHydration(100);
        barn.OnDayStarted(BarnManager.DayState.Day6);
        Player.Instance.ForceAmountMoney(0);
        _inventory = Player.Instance.Inventory;

        CameraController.Instance.enabled = true;
        CameraController.Instance.SetMode(CameraController.Mode.Default);

        DateTime dateChosen = new DateTime(1945, 6, 20, 12, 0, 0, DateTimeKind.Local);
        // Time passing is stopped, so the forced period and date hold for the whole day.
        TimeController.Instance.BlockTimePeriods(false);
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        TimeController.Instance.SetTimePeriod(5, 7, 1945, 0);
        TimeController.Instance.SetCurrentDate(dateChosen);

        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.ClearSunny, false);
        EnviroManager.Instance.ForceWetness(0);
        EnviroManager.Instance.SetToCurrentDate();
        if (CropManager.IsInstance())
        {
            CropManager.GetInstance().ForceVegetationGrowthProgress(.3f);
        }

        GUIInteractions.Instance.UnHideInteractions();
        CropManager.GetInstance().ActivateProjectors();
        OnDayStarted?.Invoke();
        StartCoroutine(ProcessDay());

        GUIManager.Instance.Inventory.ShowEquippedSlot(true);

        Player.Instance.GetComponent<Alcoholism>().enabled = false;

        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.SetMoralityVisible(false);
        GUIManager.Instance.GUIBuilding.SetLocked = true;
        GUIManager.Instance.Map.SetLimitedMode(true);
        GUIManager.Instance.Map.SetLocked(false);
        QuestManager.Instance.SetLocked(true);
        // These global flags lock harvesting, item stacks and random loot, while the inventory GUI
        // stays usable.
        HarvestAble.ms_bGlobalLock = true;
        ItemStack.ms_bGlobalLock = true;
        RandomLoot.ms_bGlobalLock = true;

        GUIInventory.ms_bLocked = false;

        // Limits how far A* searches for the nearest walkable node; an AstarPath must exist in the
        // scene or this line throws.
        FindObjectOfType<AstarPath>().maxNearestNodeDistance = 10;

        // The fork and the gunk stay hidden until ProcessDay reaches their stages; iterating
        // _gunkParent's children works while the parent is inactive.
        _fork.gameObject.SetActive(false);
        _gunkParent.gameObject.SetActive(false);
        foreach (Transform child in _gunkParent)
        {
            _gunks.Add(child.GetComponent<Item>());
        }

        // Every fence and house door is closed and made non-interactive, which keeps the player in
        // the area until the crows are dead.
        MakeInteractiveFenceDoors(false);
        MakeInteractiveHouseDoors(false);
        foreach (Door fenceDoor in _fenceDoors)
        {
            fenceDoor.ArtificialClose();
        }
        foreach (Door houseDoor in _houseDoors)
        {
            houseDoor.ArtificialClose();
        }

        _tableWithGun.gameObject.SetActive(false);
        _birdsShootingScene.gameObject.SetActive(false);

        // _aiFluffy cannot be hurt or ridden, and the gun and fork are protected, so the tutorial
        // cannot lose its key objects.
        _aiFluffy.GetComponent<AIHealth>().SetInvincible = true;
        _aiFluffy.SetBlockRiding = true;

        _gun.SetImmuneToDamage = true;
        _gun.IsProtected = true;
        _fork.IsProtected = true;

        GameManager.Instance.SetCheckpoint(Checkpoint.CrowShooting);

        _playersTransform = Player.Instance.transform;

        // Items the composter rejects are put back in play near the manure container: 2 units
        // above _customManureContainerPosition, shifted up to 0.5 on X and Z so they don't stack,
        // with velocity cleared so they fall straight, then re-initialised as dropped.
        _composter.OnWrongItem = (Item item) =>
        {
            float randomX = UnityEngine.Random.Range(-.5f, .5f);
            float randomZ = UnityEngine.Random.Range(-.5f, .5f);
            item.transform.position = _customManureContainerPosition.position + Vector3.up * 2 + new Vector3(randomX, 0, randomZ);
            Rigidbody rb = item.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            item.Initialize(Item.ItemState.DROPPED);
        };

        CropManager.GetInstance().ForceCropPatchesRefresh();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The restore steps are skipped while the application is quitting.
        if (QuitManager.GetIsApplicationQuitting) return;

        MakeInteractiveFenceDoors(true);

        _aiFluffy.GetComponent<AIHealth>().SetInvincible = false;
        _aiFluffy.SetBlockRiding = false;

        _composter.OnWrongItem = null;
    }

    IEnumerator ProcessDay()
    {
        yield return new WaitForSeconds(1);
        _guiObjectives.DisplayObjective(Quests.ID.CollectHay, true);

        // The stack is given exactly the 30 cut-grass items that the next wait loop expects in the
        // inventory.
        _grassStack.ForcedAddItems(_grassCutItemData, 30);
        _aiFluffy.SetPointOfInterest(_grassStack.transform.position, null);
        AddOutline(_grassStack.GetCombinedObject().gameObject);

        yield return new WaitForSeconds(4f);
        playerSpeakAbility.Speak("Kazio_Day6_Line1");

        // Waits one frame per pass. It ends once the inventory holds 30 cut grass, or once the
        // stack object is destroyed.
        do
        {
            yield return 0;
        }
        while (!_inventory.Contains(_grassCutItemData, 30) && _grassStack != null);

        yield return new WaitForSeconds(1);
        _aiFluffy.SetPointOfInterest(_placeForNewStack.position, null);

        playerSpeakAbility.Speak("Kazio_Day6_Line2");
        _guiObjectives.DisplayObjective(Quests.ID.CollectHay, false);
        _guiObjectives.DisplayObjective(Quests.ID.PutHay, true);

        AddOutline(_composter.gameObject);
        bool isNewStackPlaced = false;

        // Every 0.5 s, scans every DynamicItemStack in the scene. The stage counts as done if any
        // stack is strictly within 6 units of _placeForNewStack (5.9 passes, 6.0 doesn't), or if
        // the player has no cut grass left.
        do
        {
            yield return new WaitForSeconds(0.5f);
            var stacks = FindObjectsOfType<DynamicItemStack>();
            isNewStackPlaced = false;
            foreach (var stack in stacks)
            {
                if (Vector3.Distance(stack.transform.position, _placeForNewStack.position) < 6f)
                {
                    isNewStackPlaced = true;
                    break;
                }
            }

            if (!_inventory.Contains(_grassCutItemData, 1))
            {
                isNewStackPlaced = true;
            }
        }
        while (!isNewStackPlaced);

        yield return new WaitForSeconds(1);
        playerSpeakAbility.Speak("Kazio_Day6_Line3");
        _guiObjectives.DisplayObjective(Quests.ID.FindFork, true);
        _guiObjectives.DisplayObjective(Quests.ID.PutHay, false);
        AddOutline(_fork.gameObject);

        // The fork was deactivated in OnEnable and appears only now.
        if (_fork != null)
        {
            _fork.gameObject.SetActive(true);
            _aiFluffy.SetPointOfInterest(_fork.transform.position, null);
        }

        // Ends once the fork is destroyed, sits in the backpack or is equipped; checked once per
        // frame.
        while (true)
        {
            if (_fork == null || _inventory.Backpack.ItemContainer.Contains(_forkItemData, 1) || (_inventory.EquippedItem != null && _inventory.EquippedItem.ItemData == _forkItemData))
            {
                playerSpeakAbility.Speak("Kazio_Day6_Line3");
                break;
            }
            yield return 0;
        }

        yield return new WaitForSeconds(1);
        playerSpeakAbility.Speak("Kazio_Day6_Line4");
        _guiObjectives.DisplayObjective(Quests.ID.PutGrassInComposter, true);
        _guiObjectives.DisplayObjective(Quests.ID.FindFork, false);

        _aiFluffy.SetPointOfInterest(_customComposterPosition.position, null);
        AddOutline(_composter.gameObject);
        TutorialGUI.Instance.ActivateSingleLayout("LMBToUse");

        // Waits until the composter's Fill is strictly greater than 1.1.
        while (true)
        {
            if (_composter.Fill > 1.1f)
                break;
            yield return 0;
        }

        TutorialGUI.Instance.TurnOffAllLayouts();
        playerSpeakAbility.Speak("Kazio_Day6_Line5");
        _guiObjectives.DisplayObjective(Quests.ID.PutGrassInComposter, false);
        _guiObjectives.DisplayObjective(Quests.ID.CollectGunk, true);
        _gunkParent.gameObject.SetActive(true);
        _aiFluffy.SetPointOfInterest(_gunkParent.position, null);
        AddOutline(_manureContainer.gameObject);

        // Each gunk child is initialised as dropped, walking from the last index down; every child
        // needs a Gunk component.
        for (int i = _gunkParent.childCount - 1; i >= 0; i--)
        {
            _gunkParent.GetChild(i).GetComponent<Gunk>().Initialize(Item.ItemState.DROPPED);
        }

        // Recounts destroyed gunk each frame and moves on once at least two are gone; with 5
        // gunks, 2 destroyed ends the loop.
        while (true)
        {
            int numberOfDestroyedGunks = 0;
            foreach (var gunk in _gunks)
            {
                if (gunk == null) numberOfDestroyedGunks++;
            }
            if (numberOfDestroyedGunks > 1)
                break;
            yield return 0;
        }

        _aiFluffy.SetPointOfInterest(_customManureContainerPosition.position, null);

        // The manure container must pass a Fill of 0.3 before the gun stage starts.
        while (true)
        {
            if (_manureContainer.Fill > .3f)
                break;
            yield return 0;
        }

        playerSpeakAbility.Speak("Kazio_Day6_Line6");
        _guiObjectives.DisplayObjective(Quests.ID.CollectGunk, false);
        _guiObjectives.DisplayObjective(Quests.ID.FindGun, true);

        // The gun table and the crow scene become active, and SetupBirds runs a second later, once
        // they are live.
        _tableWithGun.gameObject.SetActive(true);
        _birdsShootingScene.gameObject.SetActive(true);
        AddOutline(_gun.gameObject);

        yield return new WaitForSeconds(1);
        SetupBirds();
        _aiFluffy.SetPointOfInterest(_tableWithGun.position, null);

        // Taking the gun, whether it is destroyed, in the backpack or equipped, also grants 200
        // bullets.
        while (true)
        {
            if (_gun == null || _inventory.Backpack.ItemContainer.Contains(_gunItemData, 1) || (_inventory.EquippedItem != null && _inventory.EquippedItem.ItemData == _gunItemData))
            {
                playerSpeakAbility.Speak("Kazio_Day6_Line7");
                _guiObjectives.DisplayObjective(Quests.ID.KillBirds, true);
                _guiObjectives.DisplayObjective(Quests.ID.FindGun, false);
                _inventory.AddItemsToInventory(_bulletItemData, 200);
                break;
            }
            yield return 0;
        }

        ClearOutline();

        // The lambda captures shotDone, so the gun's first use ends the wait. OnUse is then
        // cleared, so later shots no longer touch this coroutine.
        bool shotDone = false;
        _gun.OnUse = () => { shotDone = true; };
        while (true)
        {
            if (shotDone)
            {
                _gun.OnUse = null;
                playerSpeakAbility.Speak("Kazio_Day6_Line8");
                break;
            }
            yield return 0;
        }

        yield return new WaitForSeconds(5);
        playerSpeakAbility.Speak("Kazio_Day6_Line9");

        while (true)
        {
            bool isEverythingDead = true;
            foreach (var crow in _placeForCrows)
            {
                // Any crow still Healthy keeps the loop going; it is polled every 0.5 s. Every entry
                // needs an AICrow with an AIHealth.
                if (crow.AICrow.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Healthy)
                {
                    isEverythingDead = false;
                    break;
                }
            }

            if (isEverythingDead)
            {
                break;
            }

            yield return new WaitForSeconds(0.5f);
        }

        // After the last crow falls, a line plays and a 5 s pause follows before the doors reopen
        // and the day advances to index 4.
        playerSpeakAbility.Speak("Kazio_Day6_Line10");
        yield return new WaitForSeconds(5);

        ClearOutline();
        MakeInteractiveHouseDoors(true);
        MakeInteractiveFenceDoors(true);

        _guiObjectives.DisplayObjective(Quests.ID.KillBirds, false);

        GameManager.Instance.SetDay(4);
    }

    /// <summary>
    /// Sets ReturnInteractions on each fence door; an empty array changes nothing. Used with false
    /// in OnEnable and true at the end of the day and in OnDisable.
    /// </summary>
    public void MakeInteractiveFenceDoors(bool b)
    {
        foreach (Door fenceDoor in _fenceDoors)
        {
            fenceDoor.ReturnInteractions = b;
        }
    }

    public void MakeInteractiveHouseDoors(bool b)
    {
        foreach (Door houseDoor in _houseDoors)
        {
            houseDoor.ReturnInteractions = b;
        }
    }

    void SetupBirds()
    {
        foreach (var placeForCrow in _placeForCrows)
        {
            // Takes the first child of each seat's GetPosForBirds transform as the crow's
            // PlaceForBirds; a seat with no children throws here.
            PlaceForBirds placeForBirds = placeForCrow.SeatsBirds.GetPosForBirds.transform.GetChild(0).GetComponent<PlaceForBirds>();
            placeForCrow.AICrow.ForceTutorialMode(placeForBirds);
        }
    }
    #endregion
}
