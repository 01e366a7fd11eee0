/*
 * Keeps an in-memory list of short summaries of save files, so menus can read them without loading
 * whole saves again. LoadSaveFilesToDataBase walks the files in SaveSystemGame.Path and passes
 * each file name to AddSaveFileToList. That method loads the file through SaveSystemGame.Load,
 * builds a QuickInfo from it and appends it unless an entry with that name already exists.
 * GetFileToContinue and GetQuickDataByName read the list, and RemoveSaveFileFromList drops entries
 * by name. FindAndRemoveAutoSaveIfOverLimit deletes the oldest autosave files through
 * SaveSystemGame.DeleteSaveFile. Its loop only stops once this list holds five or fewer autosave
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class QuickAccessToSaveFileDataBase
{
    #region Variables

    //what is information in file to manage  MainMenu
    public class QuickInfo
    {
        /// <summary>
        /// date is the save stamp taken from the file name, which GetFileToContinue and the
        /// autosave pruning order by; dateInGame is the date stored inside the save.
        /// </summary>
        public QuickInfo(string name,
                            DateTime date,
                            DateTime dateInGame,
                            bool autoSave,
                            bool steamCloud,
                            float gameTime,
                            int money,
                            int age,
                            bool beta,
                            bool customMode)
        {
            _name = name;
            _dateSave = date;
            _dateInGame = dateInGame;
            _autoSave = autoSave;

            _steamCloud = steamCloud;
            _gameTime = gameTime;
            _money = money;

            _age = age;
            _beta = beta;
            _customMode = customMode;
        }

        private string _name;
        private DateTime _dateSave;

        private DateTime _dateInGame;
        private bool _autoSave;

        private bool _steamCloud;
        private float _gameTime;
        private int _money;

        private int _age;
        private bool _beta;
        private bool _customMode;

        public string GetName { get { return _name; } }
        public DateTime GetDateTime { get { return _dateSave; } }

        public DateTime GetDateInGame { get { return _dateInGame; } }
        public bool GetAutoSave { get { return _autoSave; } }

        public bool GetCloud { get { return _steamCloud; } }
        public float GetGameTime { get { return _gameTime; } }
        public int GetMoney { get { return _money; } }

        public int GetAge { get { return _age; } }
        public bool GetBeta { get { return _beta; } }
        public bool GetCustomMode { get { return _customMode; } }

    }

    /// <summary>
    /// Upper limit on autosave entries; pruning deletes until the count is at most this.
    /// </summary>
    private const int _howManyAutoSavesInRot = 5;

    /// <summary>
    /// Entries are matched by exact file name; AddSaveFileToList skips a name already present.
    /// </summary>
    private List<QuickInfo> _listOfSaveInfo = new List<QuickInfo>();
    /// <summary>
    /// Returns the live list rather than a copy, so changes a caller makes show up in every later
    /// lookup.
    /// </summary>
    public List<QuickInfo> ListOfSaveInfo
    {
        get
        {
            return _listOfSaveInfo;
        }
    }
    #endregion

    /// <summary>
    /// Returns the name of the entry with the latest save date, or null for an empty list. The
    /// strict comparison makes the first of several equal dates win.
    /// </summary>
    public string GetFileToContinue()
    {
        // Starting floor: an entry dated at or before 0001-01-01 01:01:01 is never chosen.
        DateTime earlyData = new DateTime(1, 1, 1, 1, 1, 1);
        string fileName = null;
        foreach (var item in _listOfSaveInfo)
        {
            if (DateTime.Compare(item.GetDateTime, earlyData) > 0)
            {
                earlyData = item.GetDateTime;
                fileName = item.GetName;
            }
        }
        return fileName;
    }

    public QuickInfo GetQuickDataByName(string nameOfFile)
    {
        // Returns the first exact name match, or null when none exists.
        return _listOfSaveInfo.Find(x => x.GetName == nameOfFile);
    }

    //---- Load -----
    public void LoadSaveFilesToDataBase()
    {
        var filesInDirectory = Directory.GetFiles(SaveSystemGame.Path);
        var lenghtOfArray = filesInDirectory.Length;
        foreach (var item in filesInDirectory)
        {
            // Only the bare file name is kept, so it matches the names used by Load, lookups and
            // removals.
            string fileName = Path.GetFileName(item);
            AddSaveFileToList(fileName);
        }
    }

    public void AddSaveFileToList(string nameOfFile)
    {
        QuickInfo info = _listOfSaveInfo.Find(x => x.GetName == nameOfFile);
        if (info == null)
        {
            var isError = false;
            SaveFileIO load = null;

            try
            {
                load = SaveSystemGame.Load(nameOfFile);

            }
            catch (Exception e)
            {
                Debug.LogError("LOG ERROR: Quick accessTo Save File:  Load Game List: " + e.Message);
                isError = true;
            }
            // A file that fails to load is logged and left out of the list; the rest of the scan
            // carries on.
            if (isError) return;

            // The stored array is read as year, month, day, hour, minute, and seconds are set to
            // 0. For example, {2020, 5, 3, 14, 30} becomes 3 May 2020, 14:30:00.
            var dateFromSave = new DateTime(load.Date[0], load.Date[1], load.Date[2], load.Date[3], load.Date[4], 0);
            var isSteamCloud = SteamCloud.Instance.IsThisSaveFileFromCloud(nameOfFile);
            info = new QuickInfo(nameOfFile,
                                SaveSystemGame.NameOfFileToDate(nameOfFile),
                                dateFromSave,
                                load.AutoSave,
                                isSteamCloud,
                                load.InGameTime,
                                load.EQAmountOfMoney,
                                load.Age,
                                load.BetaVersion,
                                load.CustomMode
                                );

            _listOfSaveInfo.Add(info);

        }
    }

    public void RemoveSaveFileFromList(string nameOfFile)
    {
        _listOfSaveInfo.RemoveAll(x => x.GetName == nameOfFile);
    }

    public void FindAndRemoveAutoSaveIfOverLimit()
    {
        var needClearing = true;
        while (needClearing)
        {
            // Recounted on every pass, because each deletion must shrink the list before the loop
            // can end.
            var removingList = _listOfSaveInfo.FindAll(x => x.GetAutoSave == true);
            needClearing = removingList.Count > _howManyAutoSavesInRot;

            if (needClearing)
            {
                // Sorts newest first, so the last element is the oldest. With seven autosaves, the
                // two oldest are deleted on two passes.
                removingList.Sort((x, y) => y.GetDateTime.CompareTo(x.GetDateTime));
                SaveSystemGame.DeleteSaveFile(removingList[removingList.Count - 1].GetName);
            }
        }
        var getAutoSaveFilesCount = _listOfSaveInfo.FindAll(x => x.GetAutoSave == true);
        Debug.Log("Number of files with autoSave: " + getAutoSaveFilesCount.Count);

    }

}
