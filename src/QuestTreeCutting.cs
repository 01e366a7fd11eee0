/*
 * Counts TreeCut events and completes the quest once the count reaches m_iTreesToCut, saving the
 * counter after the base data.
 */
using UnityEngine;

//Cut d trees
public class QuestTreeCutting : Quest
{
    [Header("Tree cutting")]
    [SerializeField]
    private int m_iTreesToCut = 1;

    private int m_iTreeCounter = 0;


    public override string GetStats()
    {
        return LocalizedTexts.Get("TreesCut") + ": " + m_iTreeCounter + " / " + m_iTreesToCut;
    }

    public override string GetSaveData()
    {
        string sData = base.GetSaveData() + ":";
        sData += m_iTreeCounter;
        return sData;
    }

    public override void SetupFromData(string data)
    {
        //SetupFromData from Quest
        base.SetupFromData(data);

        // The counter is field 7; int.Parse throws if that field is not a number.
        string[] parts = data.Split(':');

        //Getting own data
        m_iTreeCounter = int.Parse(parts[7]);
    }

    public override void OnEvent(Event e)
    {
        base.OnEvent(e);

        if (e == Event.TreeCut)
        {
            m_iTreeCounter++;
        }

        // Checked after every event; with 3 trees required, the third TreeCut completes the quest.
        CheckForCompletion();
    }

    private void CheckForCompletion()
    {
        if (m_iTreeCounter >= m_iTreesToCut)
        {
            SetCompleted(true);
        }
    }
}
