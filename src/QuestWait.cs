using UnityEngine;

//Implementation of quest class for waiting an amount of in game days.
public class QuestWait : Quest
{
    [SerializeField]
    private int m_iDays = 0;
    /// <summary>
    /// Counted only while connected to the time controller; it starts again from the saved value
    /// after loading.
    /// </summary>
    private int m_iDaysGone = 0;

    private bool m_bConnectedToTC = false;

    public override void SetStarted()
    {
        base.SetStarted();

        //SPECIAL: Init for waiting days
        if (m_iDays > 0 && m_bConnectedToTC == false)
        {
            m_bConnectedToTC = true;

            TimeController tc = TimeController.Instance;

            tc.OnNewTimePeriod += OnNextDay;
        }
    }

    private void OnNextDay()
    {
        // A zero target never subscribes, so this guard only matters if m_iDays changes.
        if (m_iDays > 0)
        {
            m_iDaysGone++;
            if (m_iDaysGone >= m_iDays)
            {
                SetCompleted(true);
            }
        }
    }

    //Additional Data Fields:
    //0: In game days gone
    public override string GetSaveData()
    {
        string data = base.GetSaveData() + ":";

        data += m_iDaysGone;

        return data;
    }

    public override void SetupFromData(string data)
    {
        base.SetupFromData(data);

        string[] parts = data.Split(':');

        // Throws if the save lacks the day count.
        m_iDaysGone = int.Parse(parts[7]);

        if (IsStarted() && IsCompleted() == false && m_bConnectedToTC == false)
        {
            //SPECIAL: If days available, link with time controller.
            //Done after init to make day events of base class appear at correct time.
            m_bConnectedToTC = true;

            TimeController tc = TimeController.Instance;

            // Reconnects here because SetStarted may not run again on load.
            tc.OnNewTimePeriod += OnNextDay;
        }
    }
}
