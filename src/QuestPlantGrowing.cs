/*
 * Completes the quest once the CropManager reports at least the configured number of growing
 * plants for each listed ingredient. It checks on start, after each planting and on a forced
 * check.
 */
using UnityEngine;

//Check for way more than one plant of each type. (if growed)
public class QuestPlantGrowing : Quest 
{

    [Header("Growing plant objects")]
    [SerializeField]
    private Ingredient[] m_Plants;


    public override void SetStarted()
    {
        base.SetStarted();

        CheckForCompletion();
    }

    public override void OnPlayerPlantedPlant(ItemData planterItemData)
    {
        base.OnPlayerPlantedPlant(planterItemData);

        CheckForCompletion();
    }

    public override string GetStats()
    {

        string sStats = "";

        CropManager cM = CropManager.GetInstance();

        for (int i=0; i<m_Plants.Length; i++)
        {
            // Required amounts are stored as floats and truncated here, so 2.9 shows as 2.
            sStats += LocalizedTexts.Get(m_Plants[i]._itemData.name)+ "  " + cM.GetGrowingPlantCount(m_Plants[i]._itemData) + " / " + (int)m_Plants[i]._fAmount + "<br>"; 
        }

        return sStats;
    }

    private void CheckForCompletion()
    {
        CropManager cM = CropManager.GetInstance();

        bool bComplete = true;

        foreach(Ingredient ing in m_Plants) 
        {
            if (cM.HasGrowingPlant(ing._itemData,(int)ing._fAmount) == false)
            {
                bComplete = false;
            }          
        }

        // Only ever marks the quest completed; a failing check leaves the current state unchanged.
        if (bComplete)
        {
            SetCompleted(true);
        }
    }

    public override void ForceCheckForCompletion()
    {
        base.ForceCheckForCompletion();
        CheckForCompletion();
    }

}
