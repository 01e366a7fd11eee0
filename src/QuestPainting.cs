/*
 * Tracks paint targets that each need a given paint mode, and completes the quest once every
 * target is matched. Init finds the targets by scene object name. SetStarted credits targets that
 * are already painted correctly, and OnPaintablePainted credits later paint events. Both then
 * recompute completion from m_bChecks. The per-target flags are added to the base save string and
 * read back from field seven on load.
 */
using UnityEngine;

//Quest class for paining one or more buildings 
//in certain colors.
public class QuestPainting : Quest
{
    [SerializeField]
    private Paintable[] m_ObjectsToPaint;

    [SerializeField]
    private string[] m_ObjectsToPaintNames;

    [SerializeField]
    private string[] m_ObjectsToLocNames;

    [SerializeField]
    private Paintable.PaintMode[] m_ColorsToUse;

    /// <summary>
    /// One flag per entry of m_ObjectsToPaint, at the same index; the name, label and mode arrays
    /// are read with these indices too.
    /// </summary>
    private bool[] m_bChecks;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_bChecks = new bool[m_ObjectsToPaint.Length];
        for (int i = 0; i < m_bChecks.Length; i++)
        {
            m_bChecks[i] = false;
        }

        // A lookup that fails only logs an error and leaves the entry assigned in the inspector in
        // place.
        for (int i = 0; i < m_ObjectsToPaintNames.Length; i++)
        {
            GameObject o = GameObject.Find(m_ObjectsToPaintNames[i]);
            if (o != null)
            {
                Paintable p = o.GetComponent<Paintable>();
                if (p != null)
                {
                    m_ObjectsToPaint[i] = p;
                }
                else
                {
                    Debug.LogError("QM Paintable '" + m_ObjectsToPaintNames[i] + "' not found.");
                }
            }
            else
            {
                Debug.LogError("QM GameObject '" + m_ObjectsToPaintNames[i] + "' not found.");
            }
        }
    }

    public override string GetStats()
    {
        string sStats = "";

        for (int i=0; i< m_ObjectsToPaint.Length; i++)
        {
            // Each target gets one line: its localized label, followed by the "CookingReady" text
            // once its flag is set.
            sStats += LocalizedTexts.Get(m_ObjectsToLocNames[i]) + (m_bChecks[i] ? LocalizedTexts.Get("CookingReady") : "") +  "\n"; 
        }

        return sStats;
    }

    public override string GetSaveData()
    {
        //GetSaveData from Quest
        string sData = base.GetSaveData() + ":";
        // Writes 1 or 0 per target, separated by colons; three targets with only the first done
        // append ":1:0:0" to the base data.
        for (int i = 0; i < m_bChecks.Length; i++)
        {
            sData += m_bChecks[i] ? "1" : "0";

            if (i< m_bChecks.Length - 1)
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
        for (int i = 0; i < m_bChecks.Length; i++)
        {
            // Own flags start after the base quest's fields, so this relies on the base data
            // taking exactly seven colon-separated parts.
            m_bChecks[i] = parts[i + 7] == "1";
        }
    }

    public override void SetStarted()
    {
        //SetStarted from Quest
        base.SetStarted();

        for (int i = 0; i < m_bChecks.Length; i++)
        {
            if (m_bChecks[i] == false)
            {
                // Any accepts every mode except Clear.
                if (m_ObjectsToPaint[i].CurrentMode == m_ColorsToUse[i] ||
                    (m_ColorsToUse[i] == Paintable.PaintMode.Any && m_ObjectsToPaint[i].CurrentMode != Paintable.PaintMode.Clear)
                   )
                {
                    m_bChecks[i] = true;
                }
            }
        }

        CheckForCompletion();
    }

    //Called from Quest on event
    public override void OnPaintablePainted(Paintable p)
    {
        base.OnPaintablePainted(p);

        Debug.Log("QM.Buidling painted " + p.name + " to " + p.CurrentMode);

        // Only targets not yet credited are searched, so repainting a finished target returns -1
        // and changes nothing.
        int iObjID = GetObjectiveID(p);
        if (iObjID == -1)
        {
            return;
        }

        // A target of Clear is never completed by a paint event, only by the start check.
        if (m_ColorsToUse[iObjID] == Paintable.PaintMode.Clear)
        {
            return;
        }

        // Any accepts whatever mode the event reports; otherwise the new mode must equal the
        // required one.
        if (m_ColorsToUse[iObjID] != Paintable.PaintMode.Any)
        {
            if (m_ColorsToUse[iObjID] != p.CurrentMode)
            {
                return;
            }
        }

        Debug.Log("QM paint obj " + iObjID + " completed.");
        m_bChecks[iObjID] = true;

        CheckForCompletion();
    }

    /// <summary>
    /// Sets completion from the flags each time, so the quest is reported incomplete while any flag
    /// is still false.
    /// </summary>
    private void CheckForCompletion()
    {
        bool bCompleted = true;
        for (int i = 0; i < m_bChecks.Length; i++)
        {
            if (m_bChecks[i] == false)
            {
                bCompleted = false;
            }
        }

        SetCompleted(bCompleted);
    }

    private int GetObjectiveID(Paintable p)
    {
        for (int i = 0; i < m_ObjectsToPaint.Length; i++)
        {
            if (m_bChecks[i] == false)
            {
                if (m_ObjectsToPaint[i] == p)
                {
                    return i;
                }
            }
        }

        return -1;
    }
}
