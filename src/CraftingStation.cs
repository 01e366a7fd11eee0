/*
 * Provides the base for crafting stations: it holds the stations's work slots, indexed access to
 * them and a flag for whether the player is at the station. Its virtual hooks do nothing by
 * default. As an item receiver it accepts every item and every source container.
 */
using UnityEngine;
using System;

public class CraftingStation : MonoBehaviour, IItemReceiver
{
    public enum Type
    {
        Kitchen,
        Workshop,
        Slaughter,
        Woodworks,
        Distillery,
        SewingStation,
        Oven
    }

    [SerializeField] protected CraftingSlot[] m_Slots;
    protected bool m_bPlayerAtStation;

    public Action OnUsed
    {
        get;
        set;
    }

    public virtual void Awake()
    {
    }

    //access
    public virtual void OpenUI() 
    {
    }

    //IItemReceiver
    public virtual bool OnItemAdded(Item itemData, float fAmount, ItemContainer sourceContainer, GUIItemSlot slot)
    {
        return true;
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        return true;
    }

    //slots
    public CraftingSlot GetSlot(int iSlotID)
    {
        // The index is used directly into the slots array.
        return m_Slots[iSlotID];
    }

    public int SlotCount
    {
        get
        {
            return m_Slots.Length;
        }
    }

    public bool IsPlayerAtStation()
    {
        return m_bPlayerAtStation;
    }
}
