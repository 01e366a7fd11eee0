/*
 * Counts rifle kills per animal type listed in QuestHuntingData and completes once each count
 * reaches its target. Kills arrive through the AnimalShotDead event, whose extra data is compared
 * with each prefab's name. Counters are saved as colon-separated integers after the base fields
 * and read back from field 7 onward.
 */
using System;
using UnityEngine;

public class QuestHunting : Quest
{
    private QuestHuntingData m_MyData = null;
    private int[] m_iCounters = null;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestHuntingData;
        m_iCounters = new int[m_MyData.AnimalsToHuntCount];

        // init
        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            m_iCounters[i] = 0;
        }
    }

    public override string GetStats()
    {
        string sRes = "";
        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            // Lines are joined with "<br>" and labelled by localizing the prefab name.
            sRes += LocalizedTexts.Get(m_MyData.GetAnimalToHunt(i).m_Prefab.name) + "  " + m_iCounters[i] + " / " + m_MyData.GetAnimalToHunt(i).m_iCount + "<br>";
        }
        return sRes;
    }

    public override string GetSaveData()
    {
        string sRes = base.GetSaveData() + ":";

        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            sRes += m_iCounters[i];
            if (i < m_iCounters.Length - 1)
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

        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            m_iCounters[i] = int.Parse(rows[i + 7]);
        }
    }

    public override void OnEvent(Event e, string sAdditionalData)
    {
        base.OnEvent(e, sAdditionalData);

        if (e == Event.AnimalShotDead)
        {
            for (int i = 0; i < m_iCounters.Length; ++i)
            {
                ObjectCounter or = m_MyData.GetAnimalToHunt(i);
                // This is an exact name match, so a kill reported as "Deer(Clone)" does not count
                // for a prefab named "Deer".
                if (or.m_Prefab.name == sAdditionalData)
                {
                    m_iCounters[i]++;
                    // Counts stop at the target: with a target of 2, a third kill leaves the
                    // counter at 2.
                    if (m_iCounters[i] > or.m_iCount)
                    {
                        m_iCounters[i] = or.m_iCount;
                    }
                }
            }
        }
        // This runs for every event, not only AnimalShotDead, and may set completion back to
        // false.
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        bool bCompleted = true;
        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            ObjectCounter or = m_MyData.GetAnimalToHunt(i);
            if (m_iCounters[i] < or.m_iCount)
            {
                bCompleted = false;
            }
        }

        SetCompleted(bCompleted);
    }
}
