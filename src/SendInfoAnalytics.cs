/*
 * Accumulates play statistics for analytics (income, sleep, alcohol, sawmill logs and races) and
 * exposes per-season averages. Game systems add to the sums through the AddTo methods.
 * TimeController events advance the season count or reset the race count. The values are saved
 * through ISaveManager as a pipe-separated string.
 */
using System;
using UnityEngine;

public class SendInfoAnalytics : MonoBehaviour, ISaveManager
{
    public static SendInfoAnalytics Instance;

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);
    private MultiSceneManager _multiSceneManager;

    //save variables
    private int _sumOfIncomePerSeason = 0;
    private int _sumOfSleep = 0;
    private int _sumOfAlcohol = 0;
    private int _numberOfLogsProcessedInSawmill = 0;
    private int _numberOfSeasonsForLogs = 0;

    private int _sumOfRace = 0;
    private int _numberYearsForRace = 0;


    //some getters
    public int GetAvarageIncomeMoneyPerSeason
    {
        get
        {
            // Integer division: 1000 income over 3 seasons reports 333. With no season counted
            // yet, the getters return 0 instead of dividing by zero.
            if (_numberOfSeasonsForLogs != 0)
                return _sumOfIncomePerSeason / _numberOfSeasonsForLogs;

            return 0;
        }
    }

    public int GetAvarageSleepPerSeason
    {
        get
        {
            if (_numberOfSeasonsForLogs != 0)
                return _sumOfSleep / _numberOfSeasonsForLogs;

            return 0;
        }
    }

    public int GetAvarageAlcoholPerSeason
    {
        get
        {
            if (_numberOfSeasonsForLogs != 0)
                return _sumOfAlcohol / _numberOfSeasonsForLogs;

            return 0;
        }
    }

    /// <summary>
    /// This is not averaged: the running total is reported only once at least one season has been
    /// counted.
    /// </summary>
    public int GetLogsProcessed
    {
        get
        {
            if (_numberOfSeasonsForLogs != 0)
                return _numberOfLogsProcessedInSawmill;

            return 0;
        }
    }

    public int GetAvarageRacePerYear
    {
        get
        {
            return _sumOfRace;
        }
    }


    //code
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        TimeController.Instance.OnNewTimePeriod += RefreshNumberOfSeasons;
        TimeController.Instance.OnNewYear += RefreshNumberOfYears;

        _multiSceneManager = MultiSceneManager.Instance;
    }

    public void AddToIncome(int money)
    {
        _sumOfIncomePerSeason += money;
    }

    public void AddToSleepSum(int sleepHours)
    {
        _sumOfSleep += sleepHours;
    }

    public void AddToAlcoholSum(int sumAlcohol)
    {
        _sumOfAlcohol += sumAlcohol;
    }

    public void AddToRace()
    {
        _sumOfRace++;
    }

    public void AddToLogsProcessedInSawmill(int sumLogs)
    {
        _numberOfLogsProcessedInSawmill += sumLogs;
    }

    public void RefreshNumberOfSeasons()
    {
        // Time events raised while a save is loading, or before the multi-scene load is done, are
        // ignored, so restoring a save does not count extra seasons.
        if (SaveFileManager.IsLoading || _multiSceneManager.m_iMode != MultiSceneManager.Mode.Done) return;

        _numberOfSeasonsForLogs++;
    }

    public void RefreshNumberOfYears()
    {
        if (SaveFileManager.IsLoading || _multiSceneManager.m_iMode != MultiSceneManager.Mode.Done) return;

        // The race count is kept per year: each new year resets it to zero.
        _sumOfRace = 0;
    }


    // saving system
    public void LoadInformation(string info)
    {
        // Fields are read by position 0 to 6, in the order SaveInformation writes them; a new
        // field has to be appended at the end of both methods to keep older strings readable in
        // step.
        string[] ldata = info.Split('|');
        int fieldCount = ldata.Length;

        Utils.CheckParamWithIndex(ref _numberOfSeasonsForLogs, ldata, 0);
        Utils.CheckParamWithIndex(ref _sumOfIncomePerSeason, ldata, 1);
        Utils.CheckParamWithIndex(ref _sumOfSleep, ldata, 2);
        Utils.CheckParamWithIndex(ref _sumOfAlcohol, ldata, 3);
        Utils.CheckParamWithIndex(ref _numberOfLogsProcessedInSawmill, ldata, 4);
        Utils.CheckParamWithIndex(ref _sumOfRace, ldata, 5);
        Utils.CheckParamWithIndex(ref _numberYearsForRace, ldata, 6);
    }

    public void PostLoad() { }

    public string SaveInformation()
    {
        // Example: 3 seasons, 1000 income, 24 sleep, 2 alcohol, 10 logs, 1 race and 0 years give
        // "3|1000|24|2|10|1|0".
        string saveString = "";

        saveString += _numberOfSeasonsForLogs.ToString() + "|";
        saveString += _sumOfIncomePerSeason.ToString() + "|";
        saveString += _sumOfSleep.ToString() + "|";
        saveString += _sumOfAlcohol.ToString() + "|";
        saveString += _numberOfLogsProcessedInSawmill + "|";
        saveString += _sumOfRace + "|";
        saveString += _numberYearsForRace;

        return saveString;
    }
}
