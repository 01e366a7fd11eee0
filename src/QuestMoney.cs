/*
 * Completes the quest when the player's money reaches the amount in its QuestMoneyData asset, and
 * reopens it when a change leaves the total short.
 */
using UnityEngine;
//Quest type with money as goal
public class QuestMoney : Quest
{
    private QuestMoneyData m_MyData;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestMoneyData;
    }

    public override string GetStats()
    {
        return LocalizedTexts.Get("RequiredMoney") + "  " + Player.Instance.GetMoney + " / " + m_MyData.Money;
    }

    public override void OnPlayerMoneyChanged(int iGain)
    {
        if (Player.Instance.GetMoney + iGain >= m_MyData.Money)
        {
            SetCompleted(true);
        }
        else
        {
            SetCompleted(false);
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        // A zero gain checks the current balance, so a player who already holds enough finishes at
        // start.
        OnPlayerMoneyChanged(0);
    }
}
