/*
 * Holds every Race under this object and coordinates the shared parts of racing. At Awake it
 * collects the races, including inactive ones, and calls Init on each. Once Start runs, it
 * forwards time-period events to every race. It finds races by NPC or object name. For the
 * countdown it plays a sound and triggers the starter animation each second, until OnRaceStarted
 * plays a go sound instead. A live or a dead pig starter is chosen from Fluffy's health. Fluffy is
 * hidden while the live one is shown and shown again by OnRestored. Saving writes each race's
 * cooldown days keyed by object name.
 */
using UnityEngine;

public class RaceManager : MonoBehaviour, ISaveManager
{
    [SerializeField]
    private AnimalHealth m_Fluffy;
    [SerializeField]
    private GameObject m_PigStarter;
    [SerializeField]
    private GameObject m_PigDead;
    [SerializeField]
    private AudioClip[] m_acCountdownSounds;
    [SerializeField]
    private AudioClip[] m_acGoSounds;

    private Race[] m_AllRaces;
    private AudioSource m_AS;
    private Animator m_StarterAnimator;

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    public static RaceManager Instance;

    private void Awake()
    {
        // Set in Awake, so other code can read Instance from Start onward.
        Instance = this;
        m_AS = GetComponent<AudioSource>();
        Init();
    }

    private void Start()
    {
        // Subscribing in Start rather than Awake lets TimeController assign its own Instance in
        // its Awake first.
        var tc = TimeController.Instance;
        tc.OnNewTimePeriod += OnNewTimePeriod;
    }

    private void OnNewTimePeriod()
    {
        foreach(Race r in m_AllRaces)
        {
            r.OnNewTimePeriod();
        }
    }

    private void Init()
    {
        // The true argument includes inactive child races.
        m_AllRaces = GetComponentsInChildren<Race>(true);
        foreach (Race r in m_AllRaces)
        {
            r.Init();
        }
    }

    public Race GetRaceForNPC(string sNPCName)
    {
        foreach (Race r in m_AllRaces)
        {
            // The first race claiming this NPC wins, and null means none does.
            if (r.IsForNPC(sNPCName)) return r;
        }

        return null;
    }

    public Race GetRaceByName(string sRaceName)
    {
        foreach (Race r in m_AllRaces)
        {
            if (r.name == sRaceName) return r;
        }

        return null;
    }

    public void PrepareRace(Race r)
    {
        GUIManager.Instance.CloseAllWindows();
        GUIInteractions.Instance.ClearInteractions("RaceStarted");
        r.SetMode(Race.Mode.Preparing);
    }

    public void OnCountdownStarted(Race r)
    {
        // CountdownSFX runs immediately and then every second until OnRaceStarted cancels it by
        // the same method name.
        InvokeRepeating("CountdownSFX", 0f, 1f);
        m_PigStarter.SetActive(false);
        m_PigDead.SetActive(false);
        GameObject goStarter;
        if (m_Fluffy.HP > 0 && m_Fluffy.gameObject.activeSelf)
        {
            goStarter = m_PigStarter;
        }
        else
        {
            goStarter = m_PigDead;
        }
        // CountdownSFX and OnRaceStarted both trigger this Animator.
        m_StarterAnimator = goStarter.GetComponent<Animator>();
        r.SetupStarter(goStarter);
        if (m_PigStarter.activeSelf) m_Fluffy.gameObject.SetActive(false);

        //charge the entry fee
        if(r.EntryFee > 0)
            Player.Instance.ChangeMoneyViaGameMechanic(-r.EntryFee);
    }

    public void OnRaceStarted()
    {
        CancelInvoke("CountdownSFX");
        // The integer Random.Range excludes its maximum, so the index runs from 0 to Length-1.
        PlaySFX(m_acGoSounds[Random.Range(0, m_acGoSounds.Length)]);
        m_StarterAnimator.SetTrigger("Go");
    }

    public void OnRestored()
    {
        if (m_PigStarter.activeSelf) m_Fluffy.gameObject.SetActive(true);
        m_PigStarter.SetActive(false);
        m_PigDead.SetActive(false);
    }

    //check if any race is underway at the moment
    public bool IsAnyRaceUnderwayNow()
    {
        foreach(Race r in m_AllRaces)
        {
            if (r.IsUnderway()) return true;
        }
        return false;
    }

    private void CountdownSFX()
    {
        PlaySFX(m_acCountdownSounds[Random.Range(0, m_acCountdownSounds.Length)]);
        m_StarterAnimator.SetTrigger("Countdown");
    }
    private void PlaySFX(AudioClip ac)
    {
        m_AS.PlayOneShot(ac);
    }

    #region SAVE/LOAD
    public string SaveInformation()
    {
        // With races A (cooldown 2) and B (cooldown 0), the result is "Race>A:2|B:0<Race".
        string sInfo = "";
        string sRaces = "Race>";
        for (int i = 0; i < m_AllRaces.Length; ++i)
        {
            sRaces += m_AllRaces[i].name + ":" + m_AllRaces[i].CooldownDays;
            if (i < m_AllRaces.Length - 1) sRaces += "|";
        }
        sRaces += "<Race";
        sInfo += sRaces;
        return sInfo;
    }

    public void LoadInformation(string info)
    {
        // Without the marker, no cooldowns change.
        if (info.Contains("Race>"))
        {
            string sRaces = Utils.ExtractString(info, "Race>", "<Race");
            string[] sSingles = null;
            if (sRaces.Contains("|"))
            {
                sSingles = sRaces.Split('|');
            }
            else
            {
                sSingles = new string[1];
                sSingles[0] = sRaces;//note: assume whoever prepared the info is correct
            }
            foreach (string s in sSingles)
            {
                // Each entry is name:days, so "A:2" sets race A's cooldown to 2.
                string[] data = s.Split(':');
                // Race names must match current child names; an unknown name gives null and is
                // skipped.
                Race r = GetRaceByName(data[0]);
                if (r == null) continue;
                r.CooldownDays = int.Parse(data[1]);
            }
        }
    }

    /// <summary>
    /// No work is needed after loading.
    /// </summary>
    public void PostLoad() {}
    #endregion
}
