/*
 * Completes one bar setup step when a bar event matching the configured check mode arrives: enough
 * seats, a proper name, the bar opened, or a customer served. A matching event that completes the
 * quest returns early and skips the base handler. Any other event, including a bar event for a
 * different mode, falls through to Quest.OnEvent for starting conditions, completion conditions
 * and relay to subquests.
 */
using UnityEngine;

public class QuestBar : Quest
{
    public enum CheckMode { SeatsSetup, BarName, BarOpening, BarCustomer, _MAX};

    [Header("Bar stuff")]
    [SerializeField] private CheckMode m_iCheckMode = CheckMode.SeatsSetup;
    [SerializeField] private int m_iSeatsRequired = 4;

    public override void OnEvent(Event e, string sData)
    {
        // Count changed?
        if (e == Event.BarSeatCountChanged)
        {
            if (m_iCheckMode == CheckMode.SeatsSetup)
            {
                int iValue;
                // sData carries the new seat count as text. With 4 seats required, "5" completes
                // and "3" falls through to the base handler, as does text that isn't an integer.
                if (int.TryParse(sData, out iValue))
                {
                    if (iValue >= m_iSeatsRequired)
                    {
                        SetCompleted(true);
                        GUIQuestNotifier.Instance.OnQuestChanged(this);
                        return;
                    }
                }
            }
        }
        else if (e == Event.BarRenamed)
        {
            if (m_iCheckMode == CheckMode.BarName)
            {
                if (BarManager.Instance.IsProperlyNamed())
                {
                    SetCompleted(true);
                    GUIQuestNotifier.Instance.OnQuestChanged(this);
                    return;
                }
            }
        }
        else if (e == Event.BarOpenedOrClosed)
        {
            if (m_iCheckMode == CheckMode.BarOpening)
            {
                if (BarManager.Instance.Opened)
                {
                    SetCompleted(true);
                    GUIQuestNotifier.Instance.OnQuestChanged(this);
                    return;
                }
            }
        }
        else if (e == Event.BarCustomerServed)
        {
            // Any single served customer completes this mode; no count is kept.
            if (m_iCheckMode == CheckMode.BarCustomer)
            {
                // Another one!
                SetCompleted(true);
                GUIQuestNotifier.Instance.OnQuestChanged(this);
                return;
            }
        }

        base.OnEvent(e, sData);
    }

    public override string GetStats()
    {
        if (m_iCheckMode == CheckMode.SeatsSetup)
        {
            // Shows the live seat total against the requirement, for example "label: 3 / 4".
            return LocalizedTexts.Get("Bar_GuestSeats") + ": " + BarManager.Instance.AllFoodSeatsCount + " / " + m_iSeatsRequired;
        }

        return base.GetStats();
    }
}
