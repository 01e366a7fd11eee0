/*
 * Pairs an ItemData with a count; a slot counts as empty when it has no data or a count of zero or
 * below, and Clear sets both to that state. Clone copies the data reference and the count into a
 * new slot.
 */
using UnityEngine;

[System.Serializable]
public class ItemSlot
{
    [SerializeField]
    private ItemData _itemData;

    [SerializeField]
    private int _duplicates = 1;

    public ItemData ItemData { get => _itemData; set => _itemData = value; }
    public int Duplicates { get => _duplicates; set => _duplicates = value; }
    public bool IsEmpty => _itemData == null || _duplicates <= 0;

    public virtual void Clear()
    {
        _itemData = null;
        _duplicates = 0;
    }

    public ItemSlot Clone()
    {
        ItemSlot slot = new ItemSlot();

        if (ItemData != null) 
        {
            slot.ItemData = ItemData;
        }
        else
        {
            slot.ItemData = null;
        }

        slot.Duplicates = Duplicates;

        return slot;
    }
}
