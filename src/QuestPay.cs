/*
 * Completes a payment quest when goods are delivered to the named recipient NPC and the player can
 * afford the price, which is then deducted.
 */
using UnityEngine;

//Implementation of quest class for paying a courier quest.
public class QuestPay : Quest
{
    [SerializeField]
    private int m_iPrice = 100;

    [SerializeField]
    private string m_sRecipientNPCName = "";


    public override string GetStats()
    {
        string sStats = "";

        // Once the quest is completed, the stats text is empty.
        if (IsCompleted() == false)
        {
            sStats += LocalizedTexts.Get("Price") + ":  " + Player.Instance.GetMoney + " / " + m_iPrice + "<br>";
        }

        return sStats;
    }

    public override void OnDeliverGoodsToNPC(AINPC npc)
    {
        base.OnDeliverGoodsToNPC(npc);

        if (npc.GetMyActualName() != m_sRecipientNPCName)
        {
            return;
        }

        if (CheckIfPlayerPrepared())
        {
            Player.Instance.ChangeMoneyViaGameMechanic(-m_iPrice);

            SetCompleted(true);
        }
        else
        {
            npc.SpeakAblity.Speak(LocalizedTexts.Get("NPC_DeliveryError_" + Random.Range(1, 4)));
        }
    }

    public bool CheckIfPlayerPrepared()
    {
        return Player.Instance.GetMoney >= m_iPrice;
    }

    public bool IsRecipient(string sNPCName)
    {
        return m_sRecipientNPCName == sNPCName;
    }
}
