/*
 * Asset listing the items and amounts QuestHarvesting counts. GetItemToHarvest indexes the array
 * directly, so idx must be below ItemsToHarvestCount.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestHarvestingData", menuName = "QuestDatas/Harvesting")]
public class QuestHarvestingData : QuestData
{
    [Header("Items and amounts to HARVEST (personally) to complete.")]
    [SerializeField] private Ingredient[] m_ItemsToHarvest;

    public int ItemsToHarvestCount
    {
        get { return m_ItemsToHarvest.Length; }
    }

    public Ingredient GetItemToHarvest(int idx)
    {
        return m_ItemsToHarvest[idx];
    }
}
