using UnityEngine;

[CreateAssetMenu(fileName = "QuestFarmAnimalsData", menuName = "QuestDatas/FarmAnimals")]
public class QuestFarmAnimalsData : QuestCollectionData
{
    /// <summary>
    /// This data adds only this list to the collection data.
    /// </summary>
    [Header("Items to obtain THE FARMER'S WAY to complete.")]
    [SerializeField] private Ingredient[] m_ItemsToFarm;        // items to obtain THE FARMER'S WAY
}
