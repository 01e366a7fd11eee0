/*
 * Records which placed objectives have been powered and completes the quest once all of them are.
 * OnElectricitySetup and GetElectrificationObjectiveAt both find an objective by flat distance
 * through GetObjectiveIDAt. The m_bChecks flags it sets drive the stats text, the completion check
 * and the colon-separated save string. Init must run first, because it sizes m_bChecks to the
 * objective array.
 */
using System;
using UnityEngine;

// <summary>
// Quest: Connect objectives to grid.
// </summary>
public class QuestElectrify : Quest
{
	[SerializeField] private GameObject[] m_ElectrifyObjectives;        // objectives to electrify - usually a boxes with sockets, fridge, etc.
    /// <summary>
    /// Localization keys are matched to m_ElectrifyObjectives by index, so this array needs at
    /// least as many entries as the objectives.
    /// </summary>
    [SerializeField] private string[] m_ObjectsToLocNames;

    private bool[] m_bChecks;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_bChecks = new bool[m_ElectrifyObjectives.Length];

        // init
        for (int i = 0; i < m_bChecks.Length; ++i)
        {
            m_bChecks[i] = false;
        }
    }

    public override string GetStats()
    {
        string sRes = "";
        for (int i = 0; i < m_ElectrifyObjectives.Length; ++i)
        {
            sRes += LocalizedTexts.Get(m_ObjectsToLocNames[i]) + (m_bChecks[i] ? " - " + LocalizedTexts.Get("CookingReady") : "") + "\n";
        }
        return sRes;
    }

    public override void Clear()
    {
        base.Clear();

        for (int i = 0; i < m_bChecks.Length; ++i)
        {
            m_bChecks[i] = false;
        }
    }

    public override bool GetElectrificationObjectiveAt(Vector3 v, out GameObject result)
    {
        base.GetElectrificationObjectiveAt(v, out result);

        int iIdx = GetObjectiveIDAt(v, true);
        if(iIdx != -1)
		{
            result = m_ElectrifyObjectives[iIdx];
            return true;
		}

        // Whatever the base call wrote to result is overwritten on both paths.
        result = null;
        return false;
    }

    public override string GetSaveData()
    {
        string sRes = base.GetSaveData() + ":";

        for (int i = 0; i < m_bChecks.Length; ++i)
		{
            sRes += m_bChecks[i] ? "1" : "0";
            if (i < m_bChecks.Length - 1)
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

        for (int i = 0; i < m_bChecks.Length; ++i)
		{
            // Fields 0 to 6 of the split string are treated as the base's part, so the flags start
            // at index 7; with two objectives where only the first is powered, the save ends in
            // ":1:0".
            m_bChecks[i] = rows[i + 7] == "1";
        }
    }

    public override void SetStarted()
    {
        base.SetStarted();

        CheckForCompletion();
    }

    public override void OnElectricitySetup(GameObject obj)
    {
        base.OnElectricitySetup(obj);

        int iIdx = GetObjectiveIDAt(obj.transform.position, false);
        if(iIdx == -1)
		{
            return;
		}

        m_bChecks[iIdx] = true;

        // The flag is recorded even when the quest is no longer active; only the completion check
        // waits on IsStillActive.
        if (IsStillActive())
        {
            CheckForCompletion();
        }
    }

    private void CheckForCompletion()
    {
        bool bCompleted = true;
        for (int i = 0; i < m_bChecks.Length; ++i)
        {
            if (!m_bChecks[i])
            {
                bCompleted = false;
            }
        }

        // This passes false as well as true, so completion is recomputed from the flags on every
        // call.
        SetCompleted(bCompleted);
    }

    private int GetObjectiveIDAt(Vector3 vPos, bool bCheckIfVisible)
    {
        for (int i = 0; i < m_ElectrifyObjectives.Length; ++i)
        {
            // Powered objectives are always skipped, and inactive ones only when bCheckIfVisible
            // is true. Height is ignored: an objective at (1, 5, 1) matches the position (1.1, 0,
            // 1.1), whose flat distance is about 0.14 and so within 0.2.
            if (!m_bChecks[i] && (m_ElectrifyObjectives[i].activeSelf || !bCheckIfVisible))
            {
                Vector3 v = m_ElectrifyObjectives[i].transform.position - vPos;
                v.y = 0f;
                if (v.magnitude <= 0.2f)
                {
                    return i;
                }
            }
        }

        return -1;
    }
}
