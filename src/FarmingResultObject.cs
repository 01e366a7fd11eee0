/*
 * Lets the player pick this object up: its single Pick interaction adds every configured
 * ingredient through the player's inventory and destroys the object, or plays a no-space line when
 * the backpack container lacks room.
 */
using UnityEngine;

public class FarmingResultObject : FlailableItem, IInteractive
{
    [SerializeField]
    private Ingredient[] m_PickResultingItems;
    public override void GetInteractions(System.Collections.Generic.List<Interaction> list)
    {
        list.Add(new Interaction("Pick", null, gameObject, OnPickedUp));
    }

    private void OnPickedUp()
    {
        Inventory i = Player.Instance.Inventory;
        ItemContainer ic = i.Backpack.ItemContainer;

        // Space needed sums amount times item size, e.g. 3 × 0.5 plus 1 × 2 gives 3.5; nothing is
        // added unless that total is within DeltaSpace.
        float fSpaceNeeded = 0.0f;
        foreach(Ingredient ii in m_PickResultingItems)
        {
            fSpaceNeeded += ii._fAmount * ii._itemData.Size;
        }

        if (fSpaceNeeded <= ic.DeltaSpace())
        {
            //adding looted items into inventory
            foreach (Ingredient ing in m_PickResultingItems)
            {
                i.AddItemsToInventory(ing);

            }
            Destroy(gameObject);
        }
        else
        {
            SpeakAbility.SpeakNoMoreSpace();
        }
    }

    public int GetResultingItemsCount()
    {
        return m_PickResultingItems.Length;
    }
    public Ingredient GetResultingItem(int idx)
    {
        return m_PickResultingItems[idx];
    }

}
