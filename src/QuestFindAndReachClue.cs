/*
 * Completes when the player reaches a child QuestClueSpot, which Init finds and gives a reference
 * to this quest. The spot's spotted and reached states are saved after the base fields and
 * restored into the spot on load. Reaching the spot switches on the configured objects.
 */
using System;
using UnityEngine;

public class QuestFindAndReachClue : Quest
{
	[SerializeField] private GameObject[] m_ObjectsToActivateOnCompletion;  // things to activate when the hint spot is reached

    private QuestClueSpot m_Spot;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);
        m_Spot = GetComponentInChildren<QuestClueSpot>();
        m_Spot.Init(this);
    }

    public override void SetStarted()
    {
        base.SetStarted();

        m_Spot.OnQuestStarted();
    }

    public override string GetStats()
    {
        if(m_Spot.IsSpotted())
		{
            return LocalizedTexts.Get("QuestClue_WasSpotted");
        }
        return LocalizedTexts.Get("QuestClue_Hint");
    }

    public void OnClueSpotReached(bool bForced)
    {
        // A forced reach only switches on the objects; it neither completes the quest nor notifies
        // the spot.
        if(!bForced)
		{
            SetCompleted(true);
            m_Spot.OnQuestCompleted();
        }

        for(int iIdx = 0; iIdx < m_ObjectsToActivateOnCompletion.Length; ++iIdx)
        {
            m_ObjectsToActivateOnCompletion[iIdx].SetActive(true);
        }
    }

    public override string GetSaveData()
    {
        string sRes = base.GetSaveData() + ":";

        sRes += m_Spot.IsSpotted() ? "1" : "0";
        sRes += ":";
        sRes += m_Spot.IsReached() ? "1" : "0";

        return sRes;
    }

    public override void SetupFromData(string data)
    {
        base.SetupFromData(data);

        string[] rows = data.Split(':');

        // Saves without the two extra fields skip the restore, and a spotted flag is ignored for a
        // quest that is already completed.
        if (rows.Length > 7)
        {
            bool bVisited = (rows[7] == "1");
            bool bVisitedCompleted = (rows[8] == "1");

            if (bVisited && !IsCompleted())
            {
                m_Spot.ForceSpotted();
            }
            if (bVisitedCompleted)
            {
                m_Spot.ForceReached();
            }
        }

        // Restarts the spot's started behaviour for a loaded quest that is still in progress.
        if (IsStarted() && !IsCompleted())
        {
            m_Spot.OnQuestStarted();
        }
    }
}
