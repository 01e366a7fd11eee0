/*
 * Hides the treasure objects until the quest starts, then shows them, and grants the quest's money
 * change once completion is seen during an event. The visible and unearthed flags are saved after
 * the base data. On load, the objects stay shown only while they are visible and not yet
 * unearthed.
 */
using UnityEngine;

public class QuestTreasure : Quest
{
    [SerializeField]
    private GameObject[] m_TreasureObjects;

    private bool m_bVisible = false;
    private bool m_bUnearthed = false;


    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        foreach (GameObject g in m_TreasureObjects)
        {
            // Init hides them every time; a loaded save shows them again through SetupFromData.
            g.SetActive(false);
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        foreach (GameObject g in m_TreasureObjects)
        {
            g.SetActive(true);
        }

        m_bVisible = true;
    }

    public override void OnEvent(Event e, string sAdditionalData)
    {
        base.OnEvent(e, sAdditionalData);

        // Pays the money change once, the first time the quest is seen completed.
        if (IsCompleted() && !m_bUnearthed)
        {
            m_bUnearthed = true;

            Player.Instance.ChangeMoneyViaGameMechanic(GetMoneyChange());
        }
    }

    //Additional Data Fields:
    //0: visible?
    //1: unearthed?
    public override string GetSaveData()
    {
        string data = base.GetSaveData() + ":";

        data +=
            (m_bVisible ? "1" : "0") + ":" +
            (m_bUnearthed ? "1" : "0");


        return data;
    }

    public override void SetupFromData(string data)
    {
        base.SetupFromData(data);

        string[] parts = data.Split(':');

        //Empty data? Call inited from save bug.
        if (parts.Length > 7)
        {
            m_bVisible = parts[7] == "1";
            m_bUnearthed = parts[8] == "1";

            foreach (GameObject g in m_TreasureObjects)
            {
                // A save with "1:0" in the two fields shows the treasure, while "1:1" keeps it
                // hidden.
                g.SetActive(!m_bUnearthed && m_bVisible);
            }
        }
    }
}
