/*
 * Unlocks Steam achievements at most once per session through a singleton component. Awake
 * publishes the instance and calls Refresh, which turns every operation off when custom mode is
 * active or the version data disables achievements. UnlockAchievement first records the name in a
 * session dictionary. With debug on, it only reports to the debug GUI. Otherwise it checks that
 * Steam is initialized and that Steam does not already hold the achievement, then calls
 * SetAchievement and StoreStats.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it stays null until this component has awoken, and a later instance's
    /// Awake replaces it.
    /// </summary>
    public static AchievementsManager Instance;

    [SerializeField]
    private GUIAchievemntsDebug _guiDebug;

    //It ensures, that each achievment will show only one time
    private Dictionary<string, bool> _achievSent = new Dictionary<string, bool>();

    /// <summary>
    /// When true, UnlockAchievement shows each call on _guiDebug and never reaches Steam.
    /// </summary>
    private bool _debug = false;
    private bool _achievementsDisabled = false; //Custom mode, full DD for example

    public bool SetAchievementDisabled { set { this._achievementsDisabled = value; } }
    public bool GetAchievementDisabled { get { return this._achievementsDisabled; } }

    private void Awake()
    {
        Instance = this;

        //Check if disabled
        Refresh();
    }

    public void Refresh()
    {
        // The flag changes only here and through SetAchievementDisabled, so Refresh must run again
        // after custom mode or version data change.
        _achievementsDisabled = (CustomModeManager.CustomModeActivated || !Version.Instance.GetVersionData.EnableAchievements);
    }

    #region UnlockAchievements

    private bool IsAchievementUnlocked(string achievmentName)
    {
        // A false result can mean disabled or Steam not initialized, not only that the achievement
        // is locked.
        if (_achievementsDisabled)
            return false;

        if (!SteamManager.Initialized) //Ignore when pressing achievements out of steam
        {
            Debug.LogError("AchievementsManager, is achievement unlocked: Steam is not initialized. Name of achievement: " + achievmentName);
            return false;
        }

        bool bAchieved;
        SteamUserStats.GetAchievement(achievmentName, out bAchieved);

        return bAchieved;
    }

    public bool CheckAchievementLocal(string nameOfAchievement)
    {
        // Reports every achievement as already sent while disabled. Otherwise it reads only this
        // session's dictionary, where an absent key yields false.
        if (_achievementsDisabled)
            return true;

        bool _sent;
        _achievSent.TryGetValue(nameOfAchievement, out _sent);

        return _sent;
    }

    public void UnlockAchievement(string achievmentName)
    {     
        if (_achievementsDisabled)
            return;

        //Was this achievement already sent in this session
        bool _sent;
        _achievSent.TryGetValue(achievmentName, out _sent);
        // The name is marked before any Steam check. A later call this session returns early even
        // if this one stopped at the Steam check or StoreStats failed.
        if (!_sent)
            _achievSent[achievmentName] = true; //Set, that this achievement was sent already
      
        if (_debug)
        {
            // Passes whether the name had been sent before this call, so repeats are visible.
            _guiDebug.ShowAchievement(achievmentName, _sent);
            return;
        }

        if (_sent)
            return;

        if (!SteamManager.Initialized) //Ignore when pressing achievements out of steam
        {
            Debug.LogError("AchievementsManager, unlock achievement: Steam is not initialized. Name of achievement: " + achievmentName);
            return;
        }

        bool isAchieved;
        SteamUserStats.GetAchievement(achievmentName, out isAchieved);
        if (isAchieved)
        {
            Debug.Log("Achievement already done: " + achievmentName);
            return;
        }

        SteamUserStats.SetAchievement(achievmentName);
        // The StoreStats result is only logged and does not change the session record.
        bool bSuccess = SteamUserStats.StoreStats();

        if (bSuccess)
            Debug.Log("Stats saved for achievement: " + achievmentName);
        else
            Debug.Log("Stats save failed for achievement: " + achievmentName);
    }

    public void ResetAllAchievements()
    {
        if (_achievementsDisabled)
            return;

        if (!SteamManager.Initialized)
        {
            Debug.LogError("AchievementsManager, reset all achievements: Steam is not initialized");
            return;
        }

        // The true argument makes Steam reset achievements as well as stats. The session
        // dictionary is left as it is, so names already sent still return early.
        SteamUserStats.ResetAllStats(true);
    }

    #endregion
};
