/*
 * Destroys its GameObject a set number of time periods after activation. Activate loads the
 * countdown and subscribes to TimeController's period event; each period decrements the countdown,
 * and reaching zero schedules SelfDestructNow half a second later. Reparenting under
 * DynamicsHolder reactivates the timer when _activateOnStart is set, and reparenting elsewhere
 * deactivates it. The remaining count is saved, and PostLoad resubscribes if any remains.
 */
using UnityEngine;

public class TimePeriodTimeout : MonoBehaviour, ISaveObject
{
    [Tooltip("After amount of day-months pass this object will self destruct.")]
    [SerializeField] private int m_iTimePeriodsToSelfDestruct;
    private int m_iCountDown = 0;

    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    private bool m_bSelfDestructCalled = false;
    /// <summary>
    /// Set once the delayed destroy is scheduled, so later periods do not schedule it again.
    /// </summary>
    private bool m_bInvokeCalled = false;

    /// <summary>
    /// Tracks the event subscription so that Activate, Deactivate and PostLoad never add or remove
    /// it twice.
    /// </summary>
    private bool m_bLinkedToTC = false;

    [SerializeField] private bool _activateOnStart = false;

    private void Start()
    {
        if(_activateOnStart)
        {
            Activate();
        }
    }
    private void OnDestroy()
    {
        if(m_bLinkedToTC)
        {
            m_bLinkedToTC = false;
            TimeController.Instance.OnNewTimePeriod -= OnNewTimePeriod;
        }

        m_bSelfDestructCalled = true;
    }

    private void OnTransformParentChanged()
    {
        if (transform.parent != DynamicsHolder.Instance.transform)
        {
            Deactivate();
        }
        else
        {
            if (_activateOnStart)
            {
                Activate();
            }
        }
    }

    /// <summary>
    /// Example: with 3 periods, the third event takes the count from 1 to 0 and schedules the
    /// destroy. A count already at 0 never triggers anything.
    /// </summary>
    private void OnNewTimePeriod()
    {
        if (m_bInvokeCalled) return;

        if(m_iCountDown > 0)
        {
            m_iCountDown--;

            if (m_iCountDown <= 0)
            {
                try
                {
                    m_bInvokeCalled = true;
                    Invoke("SelfDestructNow", 0.5f);
                }
                catch
                {
                    Debug.Log("Exception: TimePeriodTimeout.Invoke");
                }
            }
        }
    }

    public void Activate()
    {
        // Each activation restarts the countdown from the full value.
        m_iCountDown = m_iTimePeriodsToSelfDestruct;
        if(!m_bLinkedToTC)
        {
            m_bLinkedToTC = true;
            TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
        }
    }

    public void Deactivate()
    {
        m_iCountDown = 0;
        if (m_bLinkedToTC)
        {
            m_bLinkedToTC = false;
            TimeController.Instance.OnNewTimePeriod -= OnNewTimePeriod;
        }
    }

    public void SelfDestructNow()
    {
        // OnDestroy also sets this flag, so a scheduled call does nothing after the object is
        // gone.
        if (m_bSelfDestructCalled) return;

        m_bSelfDestructCalled = true;

        try
        {
            Utils.DebugRed(this.name + " destroyed (time period timeout).");

            m_bLinkedToTC = false;
            TimeController.Instance.OnNewTimePeriod -= OnNewTimePeriod;
            Destroy(this.gameObject);
        }
        catch
        {
            Debug.Log("Exception: TimePeriodTimeout.SelfDestructNow");
        }
    }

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
        string sInfo = "";
        string sBaseInfo = "Basic>";
        // Saved as "Basic>n<Basic", where n is the remaining period count.
        sBaseInfo += m_iCountDown;
        sBaseInfo += "<Basic";

        sInfo += sBaseInfo;

        return sInfo;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string sBaseInfo = Utils.ExtractString(info, "Basic>", "<Basic");
        m_iCountDown = int.Parse(sBaseInfo);

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    /// <summary>
    /// Only resubscribes when the loaded count still has periods left.
    /// </summary>
    public void PostLoad()
    {
        if (m_iCountDown > 0 && !m_bLinkedToTC)
        {
            m_bLinkedToTC = true;
            TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
        }
    }
}
