/*
 * Completes when the kitchen holds at least the firewood amount from QuestFirewoodData, checked on
 * each firewood event and once at start. The stats text truncates the kitchen amount, so 7.8 out
 * of 10 shows as "7 / 10".
 */
using UnityEngine;
using FLProject;

public class QuestFirewood : Quest
{
    private QuestFirewoodData m_MyData = null;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestFirewoodData;
    }

    public override string GetStats()
    {
        return LocalizedTexts.Get("RequiredFirewood") + "  " + 
            (int)Kitchen.Instance.GetFirewoodLeft() + " / " + m_MyData.Firewood;
    }

    public override void OnEvent(Event e)
    {
        base.OnEvent(e);

        if (e == Event.FirewoodAddedToKitchen)
        {
            if(Kitchen.Instance.GetFirewoodLeft() >= m_MyData.Firewood)
            {
                SetCompleted(true);
            }
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        OnEvent(Event.FirewoodAddedToKitchen);
    }
}
