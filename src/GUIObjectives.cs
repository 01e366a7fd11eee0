/*
 * Keeps one text object per quest ID, cloned from the "!Template" child in Start and hidden until
 * DisplayObjective shows it. Each clone is named after its ID, and GetObjectiveByID finds it by
 * scanning for that name. Awake publishes the component as Instance and OnDestroy clears it along
 * with the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIObjectives: MonoBehaviour
{
    public static GUIObjectives Instance { get; private set; }

    private List<GameObject> m_AllObjectives = new List<GameObject>();

    private void Awake()
    {
        Instance = this;
    }
    private void OnDestroy()
    {
        if (Instance != null)
        {
            Instance = null;
            m_AllObjectives.Clear();
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        GameObject template = transform.Find("!Template").gameObject;
        // Covers IDs from ReleaseAnimalsFromBarn up to but excluding _MAX, so IDs before
        // ReleaseAnimalsFromBarn get no objective.
        for (Quests.ID iID = Quests.ID.ReleaseAnimalsFromBarn; iID < Quests.ID._MAX; ++iID)
        {
            GameObject objective = GameObject.Instantiate(template);
            objective.transform.SetParent(transform, false);
            objective.name = $"{iID}";
            objective.SetActive(false);
            objective.GetComponent<Text>().text = LocalizedTexts.Get($"Obj_{iID}");
            m_AllObjectives.Add(objective);
        }

        template.SetActive(false);
    }

    public void DisplayObjective(Quests.ID iObjectiveID, bool bShow)
    {
        // Without an Instance the call does nothing.
        if (Instance == null)
            return; // ignore gameplay engine-mode!
        GameObject objective = GetObjectiveByID(iObjectiveID);
        if (objective)
        {
            // finally show updated objective text
            objective.SetActive(bShow);
            // The text is looked up again each time it is shown, using the object's name as the
            // ID.
            if (bShow)
                objective.GetComponent<Text>().text = LocalizedTexts.Get($"Obj_{objective.name}");
        }
        else
            Debug.LogWarning($"Objective not found: '{iObjectiveID}'");
    }

    /// <summary>
    /// IDs before ReleaseAnimalsFromBarn have no object, so they return null and DisplayObjective
    /// logs a warning.
    /// </summary>
    public GameObject GetObjectiveByID(Quests.ID iObjectiveID)
    {
        foreach(GameObject o in m_AllObjectives)
        {
            if (o.name == $"{iObjectiveID}")
                return o;
        }

        return null;
    }
}
