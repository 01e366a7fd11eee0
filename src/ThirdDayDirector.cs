/*
 * Runs another day as a stage machine that Update advances through boolean flags: reach the tool
 * seller, sell tools, buy alcohol, go home, drink from the well, eat from storage, then sleep.
 * ProcessDay and TellAStory only play timed lines and set the first objective; progress is checked
 * in Update. OnEnable forces low stats and rain, restocks or locks shops, and saves then clears
 * the version's LockShops flag; OnDisable restores the shops and that flag and cancels pending
 * coroutines and invokes. Sleeping in bed or sitting schedules SetNextDay, which sets the day
 * index to 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ThirdDayDirector : DayDirector, IOnPlayerSleepListener
{
    [Header("Custom references")]
    [SerializeField] Bike _bike;
    [SerializeField] Well _well;
    [SerializeField] Item _storage;
    [SerializeField] CustomPathNoAStar _customPathToWell;
    [SerializeField] CustomPathNoAStar _customPathToZalesie;
    [SerializeField] Transform _pigPoiHouseMarker;
    [SerializeField] Transform _goToSleepPigPoiPositionMarker;
    [SerializeField] Transform _timeLapseCameraTransform;
    [SerializeField] Transform _ToolSellerMarker;
    [SerializeField] Transform _BoozeSellerMarker;
    [SerializeField] Transform _graphEndMarker;
    [SerializeField] Door[] _mainDoors;
    [SerializeField] ItemData[] m_AlcoholItems;
    [SerializeField] Ingredient[] m_GroceryShopStock;
    [SerializeField] Ingredient[] m_ToolStandStock;
    [SerializeField] GameObject _demoInvisWalls;

    #region vars
    /// <summary>
    /// Stage flags. Each is set to true once and never reset here; Update tests them in this order,
    /// so only the first unfinished stage is checked each frame.
    /// </summary>
    bool _gotToZalesie = false;
    bool _soldTools = false;
    bool _boughtAlcohol = false;
    bool _drunkWaterFromWell = false;
    bool _ateFromStorage = false;
    bool _changeGoPosPig = false;
    bool _closeHomeTalk = false;
    /// <summary>
    /// Holds the version data's LockShops value from OnEnable so OnDisable can put it back.
    /// </summary>
    bool m_bLockShops;
    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();

        player.IsDrunk = false;
        player.Physiology.ChangeMode(PhysiologyMode.tutorial);
        player.Physiology.ForceHunger(25);
        player.Physiology.ForceEnergy(25);
        player.Physiology.ForceHydration(25);
        _aiFluffy.SetPointOfInterest(_aiFluffy.transform.position, null);
        _aiFluffy.Day3Special(true);
        barn.OnDayStarted(BarnManager.DayState.Day3);

        // Null entries in _mainDoors are skipped.
        foreach (var door in _mainDoors)
        {
            if (door)
            {
                door.ArtificialOpen();
            }
        }

        Player.Instance.ForceAmountMoney(0);

        CameraController.Instance.enabled = true;
        CameraController.Instance.SetMode(CameraController.Mode.Default);

        TimeController.Instance.BlockTimePeriods(false);
        TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
        TimeController.Instance.SetTimePeriod(6, 7, 1945, 0);

        WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.Rain, false);

        EnviroManager.Instance.ForceWetness(0);
        EnviroManager.Instance.SetToCurrentDate();

        if (CropManager.IsInstance())
        {
            CropManager.GetInstance().ForceVegetationGrowthProgress(.5f);
        }

        GUIInteractions.Instance.UnHideInteractions();

        // Stealing and fighting are locked in every shop. Shops are told apart by name substring:
        // the grocery match is tested first, so a name with both substrings gets grocery stock.
        // Every other shop is locked temporarily.
        foreach (Shop shop in Utils.FindAllObjectsOfTypeInScene<Shop>())
        {
            shop.LockStealing(true);
            shop.LockFighting(true);
            if (shop.name.Contains("GroceryShop_Logic"))
            {
                shop.ForceStock(m_GroceryShopStock);
            }
            else if (shop.name.Contains("ToolsStand_Logic"))
            {
                shop.ForceStock(m_ToolStandStock);
            }
            else
            {
                shop.LockTemporarily(true);
            }
        }

        m_bLockShops = Version.Instance.GetVersionData.LockShops;
        Version.Instance.GetVersionData.LockShops = false;

        // FindItem must find each listed item, since its result is dereferenced. Marking them
        // quest-related ties in with CheckIfToolsSold, which waits for all of them to leave the
        // player.
        foreach (Ingredient item in m_ItemsToEQ)
        {
            Player.Instance.Inventory.FindItem(item._itemData).IsQuestRelated = true;
        }

        CropManager.GetInstance().ActivateProjectors();
        OnDayStarted?.Invoke();
        StartCoroutine(ProcessDay());

        Player.Instance.GetComponent<Alcoholism>().enabled = false;

        GameManager.Instance.SetCheckpoint(Checkpoint.BikeReturn);

        GUIManager.Instance.Inventory.LockSleepHere = true;
        GUIManager.Instance.Inventory.SetMoralityVisible(false);
        GUIManager.Instance.GUIBuilding.SetLocked = true;
        GUIManager.Instance.Map.SetLimitedMode(true);
        GUIManager.Instance.Map.SetLocked(false);
        QuestManager.Instance.SetLocked(true);
        HarvestAble.ms_bGlobalLock = true;
        ItemStack.ms_bGlobalLock = true;
        RandomLoot.ms_bGlobalLock = true;
        CropManager.GetInstance().ForceCropPatchesRefresh();

        // A wider nearest-node search, 100 here against 10 on the crow day.
        FindObjectOfType<AstarPath>().maxNearestNodeDistance = 100f;

        _demoInvisWalls.SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Shops are unlocked even where only stealing and fighting were locked. StopAllCoroutines
        // ends TellAStory, and CancelInvoke drops any pending SetNextDay or PigGoStorageDelay.
        player.Physiology.ChangeMode(PhysiologyMode.normal);
        Bed.DisableReason();
        _guiObjectives.DisplayObjective(Quests.ID.ReturnHome, false);
        _guiObjectives.DisplayObjective(Quests.ID.LieDown, false);

        foreach (Shop shop in Utils.FindAllObjectsOfTypeInScene<Shop>())
        {
            shop.LockStealing(false);
            shop.LockFighting(false);
            shop.LockTemporarily(false);
        }

        Version.Instance.GetVersionData.LockShops = m_bLockShops;

        OnDayEnded?.Invoke();

        StopAllCoroutines();
        CancelInvoke();

        if (_demoInvisWalls != null)
            _demoInvisWalls.SetActive(false);
    }

    private void Update()
    {
        if (!_gotToZalesie)
        {
            // The first stage ends when the player is strictly within 30 units of the tool seller
            // marker.
            if (Vector3.Distance(Player.Instance.transform.position, _ToolSellerMarker.position) < 30)
            {
                _gotToZalesie = true;
                player.SpeakAbility.Speak("Sell_Tools");
                _guiObjectives.DisplayObjective(Quests.ID.ReachZalesie, false);
                _guiObjectives.DisplayObjective(Quests.ID.SellTools, true);
            }
        }
        else if (!_soldTools)
        {
            if (CheckIfToolsSold())
            {
                _soldTools = true;
                player.SpeakAbility.Speak("Buy_Alcohol");
                _guiObjectives.DisplayObjective(Quests.ID.SellTools, false);
                _guiObjectives.DisplayObjective(Quests.ID.BuyAlcohol, true);
                _aiFluffy.SetPointOfInterest(_BoozeSellerMarker.position, null);
            }
        }
        else if (!_boughtAlcohol)
        {
            if (CheckIfBoughtAlcohol())
            {
                _boughtAlcohol = true;
                player.SpeakAbility.Speak("Kazio_Day3_Line3");
                StartCoroutine(TellAStory());
                _guiObjectives.DisplayObjective(Quests.ID.BuyAlcohol, false);
                _guiObjectives.DisplayObjective(Quests.ID.ReturnHome, true);

                _aiFluffy.SetPointOfInterest(_graphEndMarker.position, null);
            }
        }
        else
        {
            // The first frame after the alcohol stage sends _aiFluffy toward the well along the
            // custom path. It then returns, so the home checks start next frame.
            if (!_changeGoPosPig)
            {
                _aiFluffy.SetPointOfInterest(_well.transform.position, _customPathToWell);
                _changeGoPosPig = true;
                return;
            }
            if (!_drunkWaterFromWell)
            {
                // The home stages run only while the player is within 40 units of the house
                // marker.
                float distance = Vector3.Distance(Player.Instance.transform.position, _pigPoiHouseMarker.position);
                if (distance < 40)
                {
                    // One-shot: the storage is disabled and the bed refuses sleep until the player
                    // has drunk.
                    if (!_closeHomeTalk)
                    {
                        _closeHomeTalk = true;
                        player.SpeakAbility.Speak("Drink_Water_Before_Sleep");
                        _storage.enabled = false;
                        _guiObjectives.DisplayObjective(Quests.ID.ReturnHome, false);
                        _guiObjectives.DisplayObjective(Quests.ID.DrinkWaterFromWell, true);
                        Bed.MakeReasonCantSleep("Cant_Sleep_Hunger_Thirst");
                        _aiFluffy.Day3Special(false);
                    }
                    // The player counts as having drunk once a DrinkWaterFromWellActivity
                    // component is present on them. This re-enables the storage, narrows the bed's
                    // refusal and sends _aiFluffy to the storage after 4 s.
                    if (player.GetComponent<DrinkWaterFromWellActivity>())
                    {
                        _drunkWaterFromWell = true;
                        player.SpeakAbility.Speak("Eat_Before_Sleep");
                        Bed.MakeReasonCantSleep("Cant_Sleep_Hunger");
                        _storage.enabled = true;
                        _guiObjectives.DisplayObjective(Quests.ID.DrinkWaterFromWell, false);
                        _guiObjectives.DisplayObjective(Quests.ID.EatFromStorage, true);
                        Invoke("PigGoStorageDelay", 4);
                    }
                }
            }
            else if (!_ateFromStorage)
            {
                // Needs hunger at exactly 100; 99.9 does not pass. Then the bed restriction is
                // lifted.
                if (player.Physiology.Hunger == 100)
                {
                    Bed.DisableReason();
                    _ateFromStorage = true;
                    player.SpeakAbility.Speak("Go_Sleep");
                    _guiObjectives.DisplayObjective(Quests.ID.EatFromStorage, false);
                    _guiObjectives.DisplayObjective(Quests.ID.LieDown, true);
                    _aiFluffy.GoToSleep(_goToSleepPigPoiPositionMarker);
                }
            }
        }
    }

    IEnumerator ProcessDay()
    {
        _guiObjectives.DisplayObjective(Quests.ID.ReachZalesie, true);
        yield return new WaitForSeconds(5);
        GUIManager.Instance.ShowPhysiologyUI(true);

        playerSpeakAbility.Speak("Kazio_Day3_Line1");

        _aiFluffy.SetPointOfInterest(_ToolSellerMarker.position, _customPathToZalesie);

        yield return new WaitForSeconds(5);

        playerSpeakAbility.Speak("Kazio_Day3_Line2");

        yield return new WaitForSeconds(5);

        playerSpeakAbility.Speak("Kazio_Day3_Line4");
        yield return null;
    }

    /// <summary>
    /// Six story lines spaced 15 s apart, about 90 s in all. Started once when alcohol is bought.
    /// </summary>
    IEnumerator TellAStory()
    {
        yield return new WaitForSeconds(15);
        playerSpeakAbility.Speak("Kazio_Day3_Story1");
        yield return new WaitForSeconds(15);
        playerSpeakAbility.Speak("Kazio_Day3_Story2");
        yield return new WaitForSeconds(15);
        playerSpeakAbility.Speak("Kazio_Day3_Story3");
        yield return new WaitForSeconds(15);
        playerSpeakAbility.Speak("Kazio_Day3_Story4");
        yield return new WaitForSeconds(15);
        playerSpeakAbility.Speak("Kazio_Day3_Story5");
        yield return new WaitForSeconds(15);
        playerSpeakAbility.Speak("Kazio_Day3_Story6");
        yield return null;
    }

    public void OnGetUp()
    {
    }

    public void OnSleep(bool bInBed)
    {
        // Sleep outside a bed is ignored; only a bed ends the day.
        if (!bInBed)
        {
            return;
        }
        _guiObjectives.DisplayObjective(Quests.ID.ReturnHome, false);
        _guiObjectives.DisplayObjective(Quests.ID.LieDown, false);
        GUIManager.Instance.GUIPhysiology.SetupDreamHints(false);

        _aiFluffy.GoToSleep(_goToSleepPigPoiPositionMarker);
        // Stats are maxed and the day index is set half a second later through Invoke.
        Player.Instance.Physiology.SetMax();
        Invoke("SetNextDay", .5f);
    }

    void PigGoStorageDelay()
    {
        _aiFluffy.SetPointOfInterest(_storage.transform.position, null);
    }

    void SetNextDay()
    {
        GameManager.Instance.SetDay(2);
    }

    /// <summary>
    /// Sitting also ends the day: the player sleeps without changing the time mode, and the day
    /// advances after 10 s.
    /// </summary>
    public void OnSit()
    {
        _guiObjectives.DisplayObjective(Quests.ID.ReturnHome, false);
        _guiObjectives.DisplayObjective(Quests.ID.LieDown, false);
        player.GetComponent<SleepingActivity>().SleepWithoutChangingTimePassMode();
        GUIInteractions.Instance.ClearInteractions("3rd day on sit");
        _aiFluffy.GoToSleep(_goToSleepPigPoiPositionMarker);
        Invoke("SetNextDay", 10);
    }

    /// <summary>
    /// True only when no listed item is in the backpack or equipped; an empty list returns true at
    /// once.
    /// </summary>
    bool CheckIfToolsSold()
    {
        // Jeżeli nie równa się 0 to nie sprzedano
        foreach (Ingredient ingredient in m_ItemsToEQ)
        {
            if (Player.Instance.Inventory.GetNumberOfItemsInBackpack(ingredient._itemData) > 0)
                return false;
            if (Player.Instance.Inventory.IsItemEquipped(ingredient._itemData))
                return false;
        }
        return true;
    }

    /// <summary>
    /// True as soon as any listed alcohol is in the backpack; an equipped bottle is not checked,
    /// and an empty array gives false.
    /// </summary>
    bool CheckIfBoughtAlcohol()
    {
        foreach (ItemData alcohol in m_AlcoholItems)
        {
            if (Player.Instance.Inventory.GetNumberOfItemsInBackpack(alcohol) > 0)
            {
                return true;
            }
        }
        return false;
    }
}
