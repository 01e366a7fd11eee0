/*
 * Base for events that run while the game clock is in one of the configured time periods and,
 * optionally, within an hour range. Refresh makes the decisions. It runs on every new time period
 * when periods are set, and once per accumulated in-game hour from Update. It starts, expires or
 * resets the event based on the started and completed flags. Subclasses extend the protected
 * virtual hooks and can set m_bCompleted. SaveInformation and LoadInformation keep both flags and
 * the hour timer in a colon-separated string.
 */
using UnityEngine;

public class SpecialEvent : MonoBehaviour, ISaveManager
{
    [Tooltip("Will attempt to launch this event if one of those periods occur.")]
    [SerializeField] private TimePeriodPreset[] m_TimePeriods;

    [Tooltip("Hours within the event occurs. Leave 0 and 0 to ignore it.")]
    [SerializeField] private int m_iStartHour;
    [SerializeField] private int m_iEndHour;

    protected bool m_bStarted;
    protected bool m_bCompleted;
    int m_iRefreshTimer;

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {
        if(m_TimePeriods.Length > 0)
        {
            TimeController.Instance.OnNewTimePeriod += Refresh;
        }
    }

    private void Update()
    {
        // Each frame's in-game seconds are truncated to an int before they are added, so a frame
        // of 0.9 s adds nothing. A negative time step is clamped to 0.
        m_iRefreshTimer += (int)TimeController.Instance.DeltaTimeSpan.TotalSeconds;
        if(m_iRefreshTimer < 0)
        {
            m_iRefreshTimer = 0;
        }
        // 3600 in-game seconds is one hour, which forces a refresh even when the time period does
        // not change.
        if(m_iRefreshTimer >= 3600)
        {
            m_iRefreshTimer = 0;
            Refresh();
        }
    }

    void Refresh()
    {
        bool bTime = IsMyTimePeriod(TimeController.Instance.CurrentTimePeriod);
        bool bHours = IsMyHours(TimeController.Instance.CurrentDate.Hour);

        // A completed event stays completed until its period ends, then resets so it can run again
        // in a later matching period.
        if (m_bCompleted)
        {
            if (!bTime)
            {
                Reset();
            }
        }
        else
        {
            if (!m_bStarted)
            {
                if (bTime && bHours)
                {
                    OnStarted();
                }
                else
                {
                    // ForceExpired runs on every refresh that falls outside the window while the
                    // event has not started.
                    ForceExpired();
                }
            }
            else
            {
                // A started event expires as soon as either the period or the hour check fails.
                if (!(bHours && bTime))
                {
                    OnExpired();
                }
            }
        }
    }

    void Reset()
    {
        m_bCompleted = m_bStarted = false;
        Debug.Log(this.name + " reset");
    }

    protected virtual void OnStarted()
    {
        Debug.Log(this.name + " started");
        m_bStarted = true;
    }

    protected virtual void OnExpired()
    {
        Debug.Log(this.name + " expired");
        Reset();
    }

    protected virtual void ForceExpired()
    {

    }

    protected virtual void OnQuestCompleted(Quest q)
    {

    }

    private bool IsMyTimePeriod(TimePeriodPreset timePeriod)
    {
        foreach (TimePeriodPreset tpp in m_TimePeriods)
        {
            if (tpp == timePeriod)
            {
                return true;
            }
        }
        return false;
    }

    bool IsMyHours(int currentHour)
    {
        // Start and end of 0 mean any hour. Otherwise the range is inclusive and does not wrap: 20
        // to 23 matches 20:00 through 23:59, while 22 to 2 matches no hour.
        if(m_iStartHour == 0 && m_iEndHour == 0)
        {
            return true;
        }
        return ((currentHour >= m_iStartHour) && (currentHour <= m_iEndHour));
    }

    public virtual string SaveInformation()
    {
        string sRet = "";
        // For example, an active event that has started but is not completed, with 1200 s on its
        // timer, saves "1:0:1200". An inactive object saves "INACTIVE".
        if (this.gameObject.activeSelf)
        {
            sRet += (m_bStarted ? "1" : "0")+":";
            sRet += (m_bCompleted ? "1" : "0") + ":";
            sRet += m_iRefreshTimer;
        }
        else
        {
            sRet = "INACTIVE";
        }
        return sRet;
    }

    public virtual void LoadInformation(string info)
    {
        // "INACTIVE" or a string without ':' leaves every field unchanged. Loading never changes
        // the object's active state.
        if (!info.Contains("INACTIVE"))
        {
            if (info.Contains(":"))
            {
                string[] sSplit = info.Split(':');
                m_bStarted = (sSplit[0] == "1");
                m_bCompleted = (sSplit[1] == "1");
                m_iRefreshTimer = int.Parse(sSplit[2]);
                if(m_iRefreshTimer < 0)
                {
                    m_iRefreshTimer = 0;
                }
            }
        }
    }
    public virtual void PostLoad() {}
}
