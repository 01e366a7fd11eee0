/*
 * Counts the player's animals per prefab listed in QuestMaintainLivestockData, adding one on each
 * new animal and subtracting one on each death. Completion depends on the data's
 * AllAnimalsToComplete switch: either every count reaches its target, or any single one does.
 * Counters are saved as colon-separated integers after the base fields and restored from field 7
 * onward.
 */
using System;
using UnityEngine;

public class QuestMaintainLivestock : Quest
{
    private QuestMaintainLivestockData m_MyData = null;
    private int[] m_iCounters = null;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestMaintainLivestockData;
        m_iCounters = new int[m_MyData.AnimalsCount];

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
            string sName = m_MyData.GetAnimalCounter(i).m_Prefab.name;
            // The label is the prefab name cut before its first upper-case "V", so "CowV2" is
            // localized as "Cow".
            if (sName.Contains("V"))
			{
                sName = sName.Substring(0, sName.IndexOf("V"));
            }
            sRes += LocalizedTexts.Get(sName) + "  " + m_iCounters[i] + " / " + m_MyData.GetAnimalCounter(i).m_iCount + "<br>";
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
            // A field absent from a shorter save leaves that counter at its current value, which
            // is zero after Init.
            if(i + 7 < rows.Length)
            {
                m_iCounters[i] = int.Parse(rows[i + 7]);
            }
        }
    }

    public override void OnPlayerGotNewAnimal(GameObject prefab)
    {
        base.OnPlayerGotNewAnimal(prefab);

        for (int i = 0; i < m_MyData.AnimalsCount; ++i)
        {
            // Matches either the prefab itself or an instance name with "(Clone)" removed, so
            // "Cow(Clone)" counts for the prefab "Cow".
            if (m_MyData.GetAnimalCounter(i).m_Prefab == prefab ||
                m_MyData.GetAnimalCounter(i).m_Prefab.name == prefab.name.Replace("(Clone)", ""))
            {
                m_iCounters[i]++;
            }
        }
        CheckForCompletion();
    }

    public override void OnAnimalDeath(GameObject dead)
    {
        base.OnPlayerGotNewAnimal(dead);

        for (int i = 0; i < m_MyData.AnimalsCount; ++i)
        {
            // A death is matched by a substring of the dead object's name, and counts never go
            // below zero.
            if (dead.name.Contains(m_MyData.GetAnimalCounter(i).m_Prefab.name))
            {
                m_iCounters[i]--;
                if (m_iCounters[i] < 0)
                {
                    m_iCounters[i] = 0;
                }
            }
        }
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        // Before the start, counters still change but completion is left alone; SetStarted re-runs
        // this check.
        if (!IsStarted())
            return;

        if (m_MyData.AllAnimalsToComplete)
        {
            bool bCompleted = true;
            for (int i = 0; i < m_MyData.AnimalsCount; ++i)
            {
                if (m_iCounters[i] < m_MyData.GetAnimalCounter(i).m_iCount)
                {
                    bCompleted = false;
                }
            }

            SetCompleted(bCompleted);
        }
		else
		{
            // Completion is only set to true here: with targets 2 and 3, counts of 2 and 0
            // complete the quest.
            for (int i = 0; i < m_MyData.AnimalsCount; ++i)
            {
                if (m_iCounters[i] >= m_MyData.GetAnimalCounter(i).m_iCount)
				{
                    SetCompleted(true);
                    break;
                }
            }
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        CheckForCompletion();
    }
}
