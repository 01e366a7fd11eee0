/*
 * Tracks how much of a set of harvestable child objects has been cleared and turns that into a
 * progress fraction for a quest. Start collects every HarvestAble under this object, inactive ones
 * included, and takes their number as the total. Update polls on a timer, and Refresh counts the
 * survivors, recomputes progress and raises a quest event only when the count changed, pruning
 * gone entries. The cheat hides all tracked objects at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmCleaningManager : MonoBehaviour
{
    public static FarmCleaningManager Instance;
    private int m_iTotalObjects = 10;
    private int m_iPreviousCount = 10;

    private float m_fTimer = 2.0f;
    private float m_fProgress = 0.0f;

    List<HarvestAble> m_Harvestables = new List<HarvestAble>();
    List<int> m_ToRemove = new List<int>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        HarvestAble[] harvestables = GetComponentsInChildren<HarvestAble>(true);

        foreach (HarvestAble harvestable in harvestables)
        {
            m_Harvestables.Add(harvestable);
        }

        int iCount;
        m_iPreviousCount = iCount = m_Harvestables.Count;

        m_iTotalObjects = iCount; ;
    }

    void Update()
    {
        m_fTimer -= Time.deltaTime;

        if(m_fTimer <= 0.0f)
            Refresh();
    }

    void Refresh()
    {
        // After the first 2-second delay, polling repeats once per second.
        m_fTimer = 1.0f;

        int count = 0;

        for(int i = 0; i < m_Harvestables.Count; i++)
        {
            // Unity's bool test is false for destroyed objects, so destroyed and deactivated
            // entries are both queued for removal.
            if (m_Harvestables[i] && m_Harvestables[i].gameObject.activeSelf)
                count++;
            else
                m_ToRemove.Add(i);
        }

        if(count != m_iPreviousCount)
        {
            m_iPreviousCount = count;
            // Progress is measured against the starting total: 4 of 10 left gives 1 - 0.4 = 0.6.
            m_fProgress = 1.0f - ((float)count / (float)m_iTotalObjects);
            QuestManager.Instance.OnQuestEvent(Quest.Event.FarmCleaningOccured);

            // Indices are nulled first and then dropped from the back, so removals never shift
            // positions still to be handled.
            for (int i = 0; i < m_ToRemove.Count; i++)
            {
                m_Harvestables[m_ToRemove[i]] = null;
            }
            m_ToRemove.Clear();

            for (int i = m_Harvestables.Count - 1; i >= 0; i--)
            {
                if (!m_Harvestables[i])
                    m_Harvestables.RemoveAt(i);
            }
        }
    }

    public float GetProgress()
    {
        return m_fProgress;
    }

    public void Cheat_CleanTheFarm()
    {
        for (int i = 0; i < m_Harvestables.Count; i++)
        {
            m_Harvestables[i].gameObject.SetActive(false);
        }

        m_fProgress = 1.0f;
        QuestManager.Instance.OnQuestEvent(Quest.Event.FarmCleaningOccured);
    }
}
