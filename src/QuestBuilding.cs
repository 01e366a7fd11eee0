using UnityEngine;

/// <summary>
/// Completes once every building objective proxy placed in the scene has been built at its own
/// spot.
/// </summary>
public class QuestBuilding : Quest
{
	[SerializeField] private GameObject[] m_BuildingObjectives = null;
	[SerializeField] private string[] m_ObjectsToLocNames = null;

	private bool[] m_bChecks = null;

	public override void Init(Quest parentQuest)
	{
		base.Init(parentQuest);

		// Init arrays
		m_bChecks = new bool[m_BuildingObjectives.Length];
		for (int i=0; i<m_bChecks.Length; i++)
		{
			m_bChecks[i] = false;
			m_BuildingObjectives[i].SetActive(false);
		}

		// We might have already completed or we could be a 'multi building phase'
		CheckForCompletion();
	}

	public override string GetStats()
	{
		string str = "";
		for (int i=0; i<m_BuildingObjectives.Length; i++)
		{
			// Display count + check
			str += LocalizedTexts.Get(m_ObjectsToLocNames[i]) + (m_bChecks[i]?LocalizedTexts.Get("CookingReady"):"") + "\n";
		}
		return str;
	}

	public override bool GetBuildingObjectiveAt (Vector3 v, out GameObject result)
	{
		// The base call only gives subquests a chance to fill result; its answer is overwritten
		// below.
		base.GetBuildingObjectiveAt(v, out result);

		// Find objective at location
		int iObjID = GetObjectiveIDAt(v, true);
		if (iObjID != -1) 
		{
			// Found
			result = m_BuildingObjectives[iObjID];
			return true;
		}

		// Not found
		result = null;
		return false;
	}

	public override string GetSaveData ()
	{
		string str = base.GetSaveData();
		// Each objective appends ":built&visible" after the seven base fields, e.g. "...:1&0:0&1".
		str += ":";

		for (int i=0; i<m_bChecks.Length; i++)
		{
			str += m_bChecks[i]?"1":"0";

            // Also save visible state of building phase object
            str += "&" + (m_BuildingObjectives[i].activeSelf ? "1" : "0");

            if (i < m_bChecks.Length-1) str += ":";
		}

		return str;
	}

	public override void SetupFromData (string data)
	{
		base.SetupFromData(data);

		string[] split = data.Split(':');
		for (int i=0; i<m_bChecks.Length; i++)
		{
            // Objective i sits at field 7 + i, so the number of objectives must match the one in
            // the save.
            string[] buildData = split[7 + i].Split('&');
			m_bChecks[i] = (buildData[0] == "1");
            m_BuildingObjectives[i].SetActive(buildData[1] == "1");
        }

        // In case of existing save
        if (IsStarted() && !IsCompleted())
        {
            for (int i = 0; i < m_bChecks.Length; i++)
            {
                if (!m_bChecks[i]) m_BuildingObjectives[i].SetActive(true);
            }
        }
	}

	public override void SetStarted()
	{
		base.SetStarted ();

		// Show objectives
		for (int i=0; i<m_BuildingObjectives.Length; i++)
		{
			m_BuildingObjectives[i].SetActive(true);
		}
	}

	public override void OnBuildingBuilt(GameObject building)
	{
		base.OnBuildingBuilt(building);

		// One of the objectives?
		int iObjID = GetObjectiveIDAt(building.transform.position, false);
		if (iObjID == -1) return;
		// Names must match after the "(Clone)" suffix is stripped from the instance name.
		if (m_BuildingObjectives[iObjID].name != building.name.Replace("(Clone)", "")) return;

		Debug.Log("QM building obj " + iObjID + " completed.");

		m_bChecks[iObjID] = true;
		m_BuildingObjectives[iObjID].SetActive(false);	// Hide "under construction" prefab

		// Set 'immune to destroy' flag so that this ingamelog message doesn't trigger again later

		// This will trigger even if the quest goes on to use the bldg, so we have to remember the object state as well
		Building b = building.GetComponent<Building>();
		// Marking the building immune means that destroying it later will not count against this
		// objective.
		if (b != null) b.SetImmuneToDestroy = true;

		CheckForCompletion();
	}

	public override void OnScaffoldingPlaced(GameObject building)
	{
		base.OnScaffoldingPlaced(building);

		// One of the objectives?
		int iObjID = GetObjectiveIDAt(building.transform.position, true);
		if (iObjID == -1) return;
		if (m_BuildingObjectives[iObjID].name != building.name.Replace("(Clone)", "")) return;

		Debug.Log("QM building obj " + iObjID + " started.");

		// Hide proxy if a building has been placed at this location (either planned, repair or upgrade)
		m_BuildingObjectives[iObjID].SetActive(false);	// Hide "under construction" prefab
	}

	public override void OnBuildingDestroyed(GameObject building)
	{
		base.OnBuildingDestroyed(building);

		// One of the objectives?
		int iObjID = GetObjectiveIDAt(building.transform.position, false);
		if (iObjID == -1) return;

		// Similar name required
		if (m_BuildingObjectives[iObjID].name != building.name.Replace("(Clone)", "")) return;

		Debug.Log("QM building obj " + iObjID + " destroyed.");

		// Show blueprint proxy again
		m_BuildingObjectives[iObjID].SetActive(true);
	}

	// Is the object one of the building objectives?
	public override bool IsPartOf(GameObject part) 
	{
		// One of the objectives?
		int iObjID = GetObjectiveIDAtNoChecks(part.transform.position);
		if (iObjID == -1) return false;

		// Similar name required
		if (m_BuildingObjectives[iObjID].name != part.name.Replace("(Clone)", "")) return false;

		return true; 
	}

	// All of the objectives complete the quest
	private void CheckForCompletion()
	{
		bool bComplete = true;
		for (int i=0; i<m_bChecks.Length; i++)
		{
			if (!m_bChecks[i]) bComplete = false;
		}

		// Passing false can clear a completion, but SetCompleted acts only when the value changes.
		SetCompleted(bComplete);
	}

	/// <summary>
	/// Returns the first unchecked objective within 0.35 units horizontally, or -1. Height is
	/// ignored, e.g. an offset of (0.3, 5, 0.1) gives about 0.32, which matches.
	/// </summary>
	private int GetObjectiveIDAt(Vector3 vPos, bool bCheckIfVisible)
	{
		// Find quest objective that has same position as the one specified
		for (int i=0; i<m_bChecks.Length; i++)
		{
			// Not completed previously?
			if (m_bChecks[i]) continue;

            // Must be visible (not already built)?
            if (bCheckIfVisible && !m_BuildingObjectives[i].activeSelf) continue;

			// Explicit position check (no other way around this)
			Vector3 v = m_BuildingObjectives[i].transform.position - vPos;
			v.y = 0f;
			if (v.magnitude <= 0.35f)	// <- hacky magic number
			{
				return i;
			}
		}
		return -1;
	}

	// Same as above but doesn't check for 'm_bChecks'
	private int GetObjectiveIDAtNoChecks(Vector3 vPos)
	{
		// Find quest objective that has same position as the one specified
		for (int i=0; i<m_BuildingObjectives.Length; i++)
		{
			// Explicit position check (no other way around this)
			Vector3 v = m_BuildingObjectives[i].transform.position - vPos;
			v.y = 0f;
			if (v.magnitude <= 0.35f)	// <- hacky magic number
			{
				return i;
			}
		}
		return -1;
	}
}
