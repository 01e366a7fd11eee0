/*
 * Marks named NPCs as beaten when the player wins fights against them, and completes the quest
 * once all of them are beaten. Init sizes the victory flags from QuestFightData, and they are
 * saved after the base fields as colon-separated 1/0 values.
 */
using System;
using UnityEngine;

public class QuestFight : Quest
{
    private QuestFightData m_MyData = null;
    private bool[] m_bVictories = null;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestFightData;
        m_bVictories = new bool[m_MyData.NamesCount];

        // init
        for (int i = 0; i < m_bVictories.Length; ++i)
        {
            m_bVictories[i] = false;
        }
    }

    public override string GetSaveData()
    {
        string sRes = base.GetSaveData() + ":";

        for (int i = 0; i < m_bVictories.Length; ++i)
        {
            sRes += m_bVictories[i] ? "1" : "0";
            if (i < m_bVictories.Length - 1)
            {
                sRes += ":";
            }
        }

        return sRes;
    }

    public override void SetupFromData(string data)
    {
        base.SetupFromData(data);

        string[] rows = data.Split(':');

        for (int i = 0; i < m_bVictories.Length; ++i)
        {
            // The flags begin at field 7, after the base's part of the string.
            m_bVictories[i] = rows[i + 7] == "1";
        }
    }

    public override void OnPlayerWonFight(string sNPCName)
    {
        base.OnPlayerWonFight(sNPCName);

        for (int i = 0; i < m_bVictories.Length; ++i)
        {
            if (!m_bVictories[i])
            {
                string sName = m_MyData.GetName(i);
                // This is a substring match, so a win over "Guard_2" marks an entry named "Guard",
                // and one win can mark several entries whose names it contains.
                if (sNPCName.Contains(sName))
                {
                    m_bVictories[i] = true;
                }
            }
        }
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        bool bCompleted = true;
        for (int i = 0; i < m_bVictories.Length; ++i)
        {
            if (!m_bVictories[i])
            {
                bCompleted = false;
            }
        }

        // Completion is only ever set to true here, never back to false.
        if (bCompleted)
        {
            SetCompleted(true);
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        // The check runs on start so that victories restored from a save complete the quest at
        // once.
        CheckForCompletion();
    }

}
