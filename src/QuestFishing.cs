/*
 * Tracks which fish from a QuestCollectionData list the player has caught, with one flag per
 * entry, matched by the caught item's ItemData. The flags are saved after the base fields as
 * colon-separated 1/0 values and read back from field 7 onward.
 */
using System;
using UnityEngine;

public class QuestFishing : Quest
{
    private QuestCollectionData m_MyData = null;
    private bool[] m_bFishChecks = null;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_MyData = m_Data as QuestCollectionData;
        m_bFishChecks = new bool[m_MyData.ItemsToCollectCount];

        // init
        for (int i = 0; i < m_bFishChecks.Length; ++i)
        {
            m_bFishChecks[i] = false;
        }
    }

    public override string GetSaveData()
    {
        string sRes = base.GetSaveData() + ":";

        for (int i = 0; i < m_bFishChecks.Length; ++i)
        {
            sRes += m_bFishChecks[i] ? "1" : "0";
            if (i < m_bFishChecks.Length - 1)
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

        for (int i = 0; i < m_bFishChecks.Length; ++i)
        {
            m_bFishChecks[i] = rows[i + 7] == "1";
        }
    }

    public override void OnPlayerCaughtFish(ItemData data)
    {
        base.OnPlayerCaughtFish(data);

        for (int i = 0; i < m_bFishChecks.Length; ++i)
        {
            // A single catch marks every unmarked entry that uses the same ItemData.
            if (!m_bFishChecks[i] && m_MyData.GetItemToCollect(i)._itemData == data)
            {
                m_bFishChecks[i] = true;
            }
        }
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        // This starts at false and turns true when any flag is set, so catching one entry out of
        // three is enough to complete.
        bool bCompleted = false;
        for (int i = 0; i < m_bFishChecks.Length; ++i)
        {
            if (m_bFishChecks[i])
            {
                bCompleted = true;
            }
        }

        if (bCompleted)
        {
            SetCompleted(true);
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        // The check runs on start so that catches restored from a save take effect.
        CheckForCompletion();
    }
}
