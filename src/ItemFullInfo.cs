/*
 * A holder pairing an Item, its ItemData and a running count.
 */
using UnityEngine;

public class ItemFullInfo
{
    public ItemData Data;
    public Item Item;
    public int Count;

    public ItemFullInfo(Item item, int count)
    {
        Item = item;
        Data = item.ItemData;
        Count = count;
    }
}
