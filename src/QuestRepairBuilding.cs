/*
 * Completes the quest once each building objective placed in the scene has been repaired or built
 * at its spot. SetStarted credits buildings whose BuildingManager already reports them repaired.
 * OnBuildingBuilt credits a newly built object with a matching name at an objective's position,
 * and both recompute completion. GetBuildingObjectiveAt finds the open, active objective at a
 * position.
 */
using UnityEngine;

//Quest class for multiple buildings repairation
public class QuestRepairBuilding : Quest
{
    [SerializeField]
    private GameObject[] m_BuildingObjectives;

    [SerializeField]
    private string[] m_ObjectsToLocNames;

    /// <summary>
    /// One flag per objective, at the same index as m_BuildingObjectives and m_ObjectsToLocNames.
    /// </summary>
    private bool[] m_bChecks;

    public override void Init(Quest parentQuest)
    {
        base.Init(parentQuest);

        m_bChecks = new bool[m_BuildingObjectives.Length];
        for (int i = 0; i < m_bChecks.Length; i++)
        {
            m_bChecks[i] = false;
        }
    }

    public override string GetStats()
    {
        string sStats = "";

        for (int i = 0; i < m_BuildingObjectives.Length; i++)
        {
            sStats += LocalizedTexts.Get(m_ObjectsToLocNames[i]) + (m_bChecks[i] ? LocalizedTexts.Get("CookingReady") : "") + "\n";
        }

        return sStats;
    }

    public override bool GetBuildingObjectiveAt(Vector3 v, out GameObject result)
    {
        // The base result is overwritten below in both branches.
        base.GetBuildingObjectiveAt(v, out result);

        int iObjID = GetObjectiveIDAt(v, true);
        if (iObjID != -1)
        {
            result = m_BuildingObjectives[iObjID];
            return true;
        }
        else
        {
            result = null;
            return false;
        }
    }


    public override string GetSaveData()
    {
        //GetSaveData from Quest
        string sData = base.GetSaveData() + ":";
        // Writes 1 or 0 per objective, separated by colons; two objectives with only the second
        // done append ":0:1".
        for (int i = 0; i < m_bChecks.Length; i++)
        {
            sData += m_bChecks[i] ? "1" : "0";

            if (i < m_bChecks.Length - 1)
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
            // Own flags are read from index 7 onward, so this relies on the base data taking seven
            // colon-separated fields.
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
                if (m_BuildingObjectives[i].GetComponent<BuildingManager>().Repaired)
                {
                    m_bChecks[i] = true;
                }
            }
        }

        CheckForCompletion();
    }

    //Called from Quest on event build
    public override void OnBuildingBuilt(GameObject building)
    {
        base.OnBuildingBuilt(building);

        Debug.Log("QM.Buidling build " + building.name);

        // Visibility is ignored here, so a built object can match an inactive objective at the
        // same spot.
        int iObjID = GetObjectiveIDAt(building.transform.position, false);
        if (iObjID == -1)
        {
            return;
        }

        //Names of blueprint and objective building are equal?
        if (m_BuildingObjectives[iObjID].name != building.name.Replace("(Clone)", ""))
        {
            // Returns without credit when the built object's name, minus the "(Clone)" Unity adds
            // to instantiated copies, differs from the objective's name.
            return;
        }

        Debug.Log("QM building obj " + iObjID + " completed.");
        m_bChecks[iObjID] = true;

        //If a building is completed, make it immune to destruction
        Building b = building.GetComponent<Building>();
        if (b != null)
        {
            b.SetImmuneToDestroy = true;
        }

        CheckForCompletion();
    }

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

        // Reports incomplete while any flag is false; with no objectives the quest completes.
        SetCompleted(bCompleted);
    }

    private int GetObjectiveIDAt(Vector3 vPos, bool bCheckIfVisible)
    {
        for (int i = 0; i < m_BuildingObjectives.Length; i++)
        {
            if (m_bChecks[i] == false)
            {
                // With bCheckIfVisible set, inactive objectives are skipped.
                if (m_BuildingObjectives[i].activeSelf || !bCheckIfVisible)
                {
                    // Only the horizontal offset counts: an objective 0.1 off on x and z and 5 off
                    // in height gives about 0.14, within 0.2, and matches.
                    Vector3 v = m_BuildingObjectives[i].transform.position - vPos;
                    v.y = 0;
                    if (v.magnitude <= 0.2f)
                    {
                        return i;
                    }
                }
            }
        }

        return -1;
    }
}
