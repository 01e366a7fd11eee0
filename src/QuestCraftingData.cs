/*
 * Asset listing the ingredients, each an item and an amount, that the player must produce;
 * QuestCrafting reads them by index.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "QuestCraftingData", menuName = "QuestDatas/Crafting")]

public class QuestCraftingData : QuestData

{

    [Header("Objects player must make himself somehow.")]

    [SerializeField]

    private Ingredient[] m_ObjectsToCraft;



    public int ObjectsToCraftCount { get { return m_ObjectsToCraft.Length; } }



    public Ingredient GetObjectToCraft(int idx)

    {

        return m_ObjectsToCraft[idx];

    }

}
