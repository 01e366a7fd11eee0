/*
 * Holds the ingredient list, each an item plus an amount, that the collection, cooking and
 * delivery quests read by index through the count and the getter.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "QuestCollectionData", menuName = "QuestDatas/Collection")]

public class QuestCollectionData : QuestData

{

    [Header("Items and amounts to collect to complete.")]

    [SerializeField]

    private Ingredient[] m_ItemsToCollect;



    public int ItemsToCollectCount { get { return m_ItemsToCollect.Length; } }



    public Ingredient GetItemToCollect(int idx)

    {

        return m_ItemsToCollect[idx];

    }

    

}
