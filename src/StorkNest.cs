/*
 * Keeps one stork per nest. It spawns the Stork prefab at the nest under DynamicsHolder, gives the
 * stork a reference back to the nest, tracks whether that stork has died or flown away, and saves
 * both flags. On each wake-up it checks the season with Utils.CheckIfInSeasonPeriod: inside the
 * spring-to-summer window a flown-away stork is brought back, and outside it a living stork is
 * spawned if needed and then hidden. Loading a save restores the flags and respawns or hides the
 * stork to match them.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class StorkNest : MonoBehaviour, ISaveObject, IOnPlayerSleepListener
{
    AIStork _aiStork;
    private bool _storkIsDead;
    private bool _flewAway;
    #region // Save
    public int SaveID { get; set; }
    public virtual bool IgnoreSave { get; set; }
    /// <summary>
    /// Position at Awake; on load the nest is moved back here if it has drifted more than 15 units.
    /// </summary>
    Vector3 m_vOriginalPos = Vector3.zero;
    public bool LoadedBySave { get; set; }
    #endregion

    private void Awake()
    {
        m_vOriginalPos = transform.position;
    }

    private void Start()
    {
        // A nest restored from a save skips this spawn; ReadAdditionaInfoFromSave spawns its stork
        // instead.
        if(!_storkIsDead && !LoadedBySave)
        {
            SpawnStork();
        }
    }

    /// <summary>
    /// Marks the nest as having no living stork, so later wake-ups and loads do not respawn one,
    /// and drops the reference.
    /// </summary>
    public void InformAboutDeadStork()
    {
        _storkIsDead = true;
        _aiStork.IgnoreSave = false;
        _aiStork = null;
    }

    private void SpawnStork()
    {
        // This guard keeps a nest from ever holding two storks.
        if (_aiStork)
            return;

        GameObject stork = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Stork", "Forest Animals");
        _aiStork = Instantiate(stork, transform.position, Quaternion.identity).GetComponent<AIStork>();
        _aiStork.transform.parent = DynamicsHolder.Instance.transform;
        _aiStork.SetNest = this;
    }

    private void FlyAway(bool b)
    {
        // Flying away deactivates the stork's GameObject instead of moving it.
        _aiStork.gameObject.SetActive(!b);
        _flewAway = b;
    }

    private void OnDestroy()
    {
    }

    public void OnSleep(bool bInBed)
    {

    }

    public void OnGetUp()
    {
        if (Utils.CheckIfInSeasonPeriod((int)TimeController.Instance.CurrentTimePeriod.PeriodSeason, (int)TimePeriodPreset.Season.SPRING, (int)TimePeriodPreset.Season.SUMMER))
        // if storks are back
        {
            if(_flewAway)
            {
                FlyAway(false);
                if (!_aiStork)
                {
                    SpawnStork();
                }
                else
                {
                    _aiStork.ResetInNest();
                }
            }
        }
        // if storks flew away
        else if (!_storkIsDead)
        {
            if (!_aiStork)
            {
                SpawnStork();
            }

            if(!_flewAway)
            {
                FlyAway(true);
            }

        }
    }

    public void OnSit()
    {

    }

    #region SaveRelated
    public string GiveCustomName()
    {
        return null;
    }
    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }
    public string GiveAdditionalInfoSave()
    {
        // Saves two booleans joined by '|'; for example, "False|True" means a living stork that
        // has flown away.
        return _storkIsDead + "|" + _flewAway;
    }
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        if (Vector3.Distance(transform.position, m_vOriginalPos) > 15.0f)
        {
            transform.position = m_vOriginalPos;
        }


        string[] split = info.Split(new char[] { '|' });
        // bool.Parse throws if either field is missing or is not a boolean word, so the string
        // must follow the format written by GiveAdditionalInfoSave.
        _storkIsDead = bool.Parse(split[0]);
        _flewAway = bool.Parse(split[1]);
        if(!_storkIsDead)
        {
            SpawnStork();
            if (_flewAway)
            {
                FlyAway(true);
            }
        }
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }
    public void PostLoad()
    { }
    #endregion
}
