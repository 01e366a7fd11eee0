/*
 * Tracks counters for several achievements and unlocks each one through AchievementsManager once
 * its threshold is reached. Gameplay code feeds the counters through the Add methods. Five checks
 * run in turn from a coroutine, one per frame, while the Joker, fish and ARealMan checks run only
 * when their Check method is called. The daily counters reset on each new time period and the
 * apple count on each new year, but a reset is skipped while the current period matches
 * LoadedSeasonID. A TimeHasChanged listener adds up waking time, and six counters are saved and
 * loaded as one pipe-separated string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementCounter : MonoBehaviour, ISaveManager, ITimeHasChangedListener
{
    public static AchievementCounter Instance;
    private AchievementsManager _achievementManager;
    private AINPC[] _npcRelations;
    private int _alcoholProducedInOneDay;
    private int _applesProducedInYear;
    private int _peopleDrenchedShit; 
    private int _stolenObjects;
    private int _fishGathereByBombs;
    private float _timeDidntSleep;
    private bool _didntSleepAchievementAlreadySent;
    private List<GameObject> _listOfChickens;
    /// <summary>
    /// Pair of (time period ID, year). The daily resets are skipped while both parts match the
    /// current date; the yearly apple reset is skipped while the year matches.
    /// </summary>
    public (int, int) LoadedSeasonID { get; set; }
    /// <summary>
    /// CheckingAchievements calls these in order, so adding an entry here puts that check into the
    /// rotation.
    /// </summary>
    public System.Action[] _achievementsCheck;
    private void Awake()
    {
        Instance = this;
        _achievementsCheck = new System.Action[]
        {
            UpdateCheckSaint,
            UpdateCheckFeatherySea,
            UpdateCheckApples,
            UpdateCheckNumberOfBottles,
            UpdateCheckStolenObjects 
        };
    }

    /// <summary>
    /// Runs as a coroutine. The time subscriptions and the chicken list are set up at once. It then
    /// waits frame by frame for NPCDelayedBuffer.Instance, builds the NPC array, and only after
    /// that starts polling, because UpdateCheckSaint reads that array.
    /// </summary>
    private IEnumerator Start()
    {
        _achievementManager = AchievementsManager.Instance;
        TimeController tc = TimeController.Instance;
        tc.OnNewTimePeriod += ResetAlcoholProducedDaily;
        tc.OnNewTimePeriod += ResetJokerDaily;
        tc.OnNewTimePeriod += ResetStolenObjectDaily;
        tc.OnNewYear += ResetApplesYearly;
        NPCDelayedBuffer buffer = NPCDelayedBuffer.Instance;
        _listOfChickens = AnimalsManager.Instance.GetLisOfActivesChikens;

        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        // Polls once per frame until the buffer instance exists.
        while (!buffer)
        {
            buffer = NPCDelayedBuffer.Instance;
            yield return 0;
        }

        _npcRelations = new AINPC[buffer.ListOfNPCs.Count];

        for(int i = 0; i < _npcRelations.Length; i++)
        {
            _npcRelations[i] = buffer.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
        }

        StartCoroutine(CheckingAchievements());
    }

    /// <summary>
    /// Runs one check per frame and cycles through the array forever; with five checks, each one
    /// runs every fifth frame.
    /// </summary>
    private IEnumerator CheckingAchievements()
    {
        while (true)
        {
            for (int i = 0; i < _achievementsCheck.Length; i++)
            {
                _achievementsCheck[i]();
                yield return 0;
            }
        }
    }

    void UpdateCheckSaint()
    {
        // Every polled check returns early once its achievement is recorded locally, so an
        // unlocked achievement costs only this lookup.
        if (_achievementManager.CheckAchievementLocal(AchievementNames.Saint)) return;

        int numberOfCordialPeople = 0;
 

        foreach (AINPC npc in _npcRelations)
        {
            if (npc.GetPlayerRelationsLevel() == AINPC.PlayerRelationsLevel.Cordial)
            {
                numberOfCordialPeople++;
            }
        }
        // Unlocks when five or more NPCs are at the Cordial relation level.
        if (numberOfCordialPeople >= 5)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.Saint);
        }
    }
    private void UpdateCheckFeatherySea()
    {
        if (_achievementManager.CheckAchievementLocal(AchievementNames.FeatherySea)) return;

        if (_listOfChickens.Count >= 50)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.FeatherySea);
        }
    }


    public void AddJoker()
    {
        _peopleDrenchedShit++;
    }

    /// <summary>
    /// This check is not in the polling array, so it runs only when called; it unlocks at three or
    /// more in the current period.
    /// </summary>
    public void CheckJoker()
    {
       if(_peopleDrenchedShit >= 3)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.Joker);
        }
    }

    private void ResetJokerDaily()
    {
        if (LoadedSeasonID.Item2 == TimeController.Instance.CurrentDate.Year && LoadedSeasonID.Item1 == TimeController.Instance.CurrentTimePeriodID)
            return;

        _peopleDrenchedShit = 0;
    }

    public void AddAlcoholProducedInOneDay()
    {
        _alcoholProducedInOneDay++;
    }

    private void ResetAlcoholProducedDaily()
    {
        if (LoadedSeasonID.Item2 == TimeController.Instance.CurrentDate.Year && LoadedSeasonID.Item1 == TimeController.Instance.CurrentTimePeriodID)
            return;

        _alcoholProducedInOneDay = 0;
    }

    public void UpdateCheckNumberOfBottles()
    {
        if (_achievementManager.CheckAchievementLocal(AchievementNames.NoCountryForSoberMen)) return;

        if (_alcoholProducedInOneDay >= 20)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.NoCountryForSoberMen);
        }
    }

    public void AddAppleProducedInYear(int numberOfApples)
    {
        _applesProducedInYear += numberOfApples;
    }

    private void ResetApplesYearly()
    {
        // Only the year is compared here, because this method is subscribed to OnNewYear.
        if (LoadedSeasonID.Item2 == TimeController.Instance.CurrentDate.Year)
            return;

        _applesProducedInYear = 0;
    }

    void UpdateCheckApples()
    {
        if (_achievementManager.CheckAchievementLocal(AchievementNames.ApplesEverywhere)) return;

        if (_applesProducedInYear >= 150)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.ApplesEverywhere);
        }
    }

    public void AddStolenObject()
    {
        _stolenObjects++;
    }

    private void ResetStolenObjectDaily()
    {
        if (LoadedSeasonID.Item2 == TimeController.Instance.CurrentDate.Year && LoadedSeasonID.Item1 == TimeController.Instance.CurrentTimePeriodID)
            return;

        _stolenObjects = 0;
    }

    void UpdateCheckStolenObjects()
    {
        if (_achievementManager.CheckAchievementLocal(AchievementNames.StickyHands)) return;

        if (_stolenObjects >= 5)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.StickyHands);
        }
    }

    public void AddFishGatheredByBombs(int fishGathered)
    {
        _fishGathereByBombs += fishGathered;
    }

    public void CheckFishGathereByBombs()
    {
        if (_fishGathereByBombs >= 30)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.NavalWarfare);
        }
    }

    /// <summary>
    /// toSkip names one condition that counts as met without checking it. For example, passing
    /// "Tree" treats the tree as present, so only the garage and the wife are checked.
    /// </summary>
    public void CheckRealMan(string toSkip)
    {
        bool isGarageCreated = toSkip == "Garage";
        bool isWifeCreated = toSkip == "Wife";
        bool isTreeCreated = toSkip == "Tree";

        if (!isGarageCreated)
        {
            List<BuildingAdministrator.BuildingInfo> buildingsCreatedByPlayer = BuildingAdministrator.Instance.GetBuildingsCreatedByPlayer;
            foreach (BuildingAdministrator.BuildingInfo info in buildingsCreatedByPlayer)
            {
                // A garage is recognised by a substring match on the building object's name.
                if (info.Building.gameObject.name.Contains("Garage"))
                {
                    isGarageCreated = true;
                    break;
                }
            }
        }

        if (!isWifeCreated && WifeManager.Instance.GetCurrentWife != null)
        {
            isWifeCreated = true;
        }

        if (!isTreeCreated)
        {
            Transform growingParent = CropManager.GetInstance().GetGrowingParent();
            // Any child of the crop growing parent that has an AppletreeGrowing component counts
            // as a tree.
            foreach(Transform t in growingParent)
            {
                if (t.GetComponent<AppletreeGrowing>())
                {
                    isTreeCreated = true;
                    break;
                }
            }
        }

        if(isGarageCreated && isWifeCreated && isTreeCreated)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.ARealMan);
        }
    }

    public void ResetTimeDidntSleep()
    {
        _timeDidntSleep = 0;
    }

    /// <summary>
    /// Adds each time step to the waking total. A single step of more than 43200 seconds (12 hours)
    /// adds nothing at all, and once 86400 seconds (24 hours) have accumulated the achievement
    /// unlocks.
    /// </summary>
    public void TimeHasChanged(System.DateTime currentDateTime)
    {
        System.TimeSpan t = TimeController.Instance.DeltaTimeSpan;
        float deltatime = (float)t.TotalSeconds;

        if (deltatime > 43200f) //if passed more than 12 hour
        {
            return;
        }

        if(_didntSleepAchievementAlreadySent)
        {
            return;
        }

        _timeDidntSleep += deltatime;
        // For example, 200 steps of 432 seconds reach 86400 and unlock it; the flag then stops any
        // further accumulation.
        if (_timeDidntSleep >= 86400f)
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.AllINeedIsMoreCofee);
            _didntSleepAchievementAlreadySent = true;
        }
    }

    #region saveRelated
    /// <summary>
    /// Writes six values in a fixed order, each followed by '|', so the string ends with a trailing
    /// separator. LoadInformation reads them back by the same indexes.
    /// </summary>
    public string SaveInformation()
    {
        string info = "";
        info += _alcoholProducedInOneDay + "|";
        info += _peopleDrenchedShit + "|";
        info += _applesProducedInYear + "|";
        info += _stolenObjects + "|";
        info += _fishGathereByBombs + "|";
        info += _timeDidntSleep + "|";

        return info;
    }

    /// <summary>
    /// Indexes 0 to 5 must match the order used in SaveInformation; reordering either side shifts
    /// every value.
    /// </summary>
    public void LoadInformation(string info)
    {

        string[] split = info.Split(new char[] { '|' });
        Utils.CheckParamWithIndex(ref _alcoholProducedInOneDay,     split,  0);
        Utils.CheckParamWithIndex(ref _peopleDrenchedShit,          split,  1);
        Utils.CheckParamWithIndex(ref _applesProducedInYear,        split,  2);
        Utils.CheckParamWithIndex(ref _stolenObjects,               split,  3);
        Utils.CheckParamWithIndex(ref _fishGathereByBombs,          split,  4);
        Utils.CheckParamWithIndex(ref _timeDidntSleep,              split,  5);
    }

    public void PostLoad()
    { }

    #endregion
}
