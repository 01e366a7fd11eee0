/*
 * Counts how many of each listed item the player harvests, capped at the target amounts from
 * QuestHarvestingData, and completes once every target is met. Init sizes the counters. They are
 * reported as stats lines separated by "<br>" and saved as colon-separated integers after the base
 * fields, which SetupFromData reads from field 7 onward.
 */
using System;
using UnityEngine;

// <summary>
// side note: this quest SHOULD be added to quests when player 'E'-mouse picks crops + animal products by hand...
//				thus, all existing methods should be alright...
// </summary>
public class QuestHarvesting : Quest
{
    private QuestHarvestingData m_MyData = null;
    private int[] m_iCounters = null;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestHarvestingData;
        m_iCounters = new int[m_MyData.ItemsToHarvestCount];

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
            // The target is a float cast to int, so an amount of 4.9 both shows and counts as 4.
            sRes += LocalizedTexts.Get(m_MyData.GetItemToHarvest(i)._itemData.name) + "  " + m_iCounters[i] + " / " + (int)m_MyData.GetItemToHarvest(i)._fAmount + "<br>";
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

        for(int i = 0; i < m_iCounters.Length; ++i)
		{
            // Each field must be a whole number, as GetSaveData writes it.
            m_iCounters[i] = int.Parse(rows[i + 7]);
        }
    }

    public override void OnPlayerHarvestedItems(ItemData data, int iQuantity)
    {
        base.OnPlayerHarvestedItems(data, iQuantity);

        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            Ingredient harvest = m_MyData.GetItemToHarvest(i);
            if (harvest._itemData == data)
            {
                m_iCounters[i] += iQuantity;
                // Capping keeps saved and shown counts at the target: with a target of 5, a count
                // of 3 plus a harvest of 4 stores 5, not 7.
                if (m_iCounters[i] > (int)harvest._fAmount)
                {
                    m_iCounters[i] = (int)harvest._fAmount;
                }
            }
        }
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        bool bCompleted = true;
        for (int i = 0; i < m_iCounters.Length; ++i)
        {
            Ingredient harvest = m_MyData.GetItemToHarvest(i);
            if (m_iCounters[i] < (int)harvest._fAmount)
            {
                bCompleted = false;
            }
        }

        // This passes false too, so the quest is uncompleted whenever any counter is below its
        // target.
        SetCompleted(bCompleted);
    }
}
