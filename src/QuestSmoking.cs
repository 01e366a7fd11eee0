/*
 * Completes the quest once the player has smoked with every listed NPC. Each name is marked when a
 * CigaretteSmokedWithNPC event carries it, and the visit flags are saved after the base data.
 */
using UnityEngine;

//Quest class that instructs to smoke with several NPCs.
public class QuestSmoking : Quest
{
    [SerializeField]
    private string[] m_sSmokerNames;
    
    /// <summary>
    /// One flag per entry in m_sSmokerNames, at the same index.
    /// </summary>
    private bool[] m_bSmokersVisited;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_bSmokersVisited = new bool[m_sSmokerNames.Length];
        for (int i = 0; i < m_bSmokersVisited.Length; i++)
        {
            m_bSmokersVisited[i] = false;
        }
    }

    public override string GetStats()
    {
        string sStats = "";

        for (int i = 0; i < m_sSmokerNames.Length; i++)
        {
            sStats += LocalizedTexts.Get(m_sSmokerNames[i]) + "  " + (m_bSmokersVisited[i] ? LocalizedTexts.Get("Yes") : LocalizedTexts.Get("No")) + "<br>";
        }

        return sStats;
    }


    public override string GetSaveData()
    {
        //GetSaveData from Quest
        string sData = base.GetSaveData() + ":";
        // Appends 1 or 0 per smoker, separated by colons; ":1:0" means two smokers with only the
        // first visited.
        for (int i = 0; i < m_bSmokersVisited.Length; i++)
        {
            sData += m_bSmokersVisited[i] ? "1" : "0";

            if (i < m_bSmokersVisited.Length - 1)
            {
                sData += ":";
            }
        }

        return sData;
    }

    public override void SetupFromData(string data)
    {
        //SetupFromData from Quest
        base.SetupFromData(data);

        string[] parts = data.Split(':');

        //Getting own data
        for (int i = 0; i < m_bSmokersVisited.Length; i++)
        {
            // Skips fields missing from shorter saves, leaving those flags unchanged.
            if (i + 7 < parts.Length)
            {
                m_bSmokersVisited[i] = parts[i + 7] == "1";
            }
        }
    }

    public override void OnEvent(Event e, string sAdditionalData)
    {
        base.OnEvent(e, sAdditionalData);

        if (e == Event.CigaretteSmokedWithNPC)
        {
            for (int i = 0; i < m_sSmokerNames.Length; i++)
            {
                // Names are compared exactly, and duplicate entries are all marked by the same
                // event.
                if (m_sSmokerNames[i] == sAdditionalData)
                {
                    m_bSmokersVisited[i] = true; 
                }
            }
        }

        // Runs after every event, not only smoking ones; with an empty name list the quest
        // completes on the first event.
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        bool bCompleted = true;
        for (int i = 0; i < m_bSmokersVisited.Length; i++)
        {
            if (m_bSmokersVisited[i] == false)
            {
                bCompleted = false;
            }
        }

        // Passes false as well, so the quest reads incomplete while any smoker is unvisited.
        SetCompleted(bCompleted);
    }
}
