/*
 * Base window for item slots whose contents live in ItemContainers. SetItem places an item into
 * the current container. GetItemContainerBySlot maps a GUI slot to the container at the same
 * index, so _guiItemSlots and _itemContainers are kept as parallel lists. Escape or the EQ input
 * action closes the window on any frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class SingleSlotItem : GUIWindow
{
    [SerializeField] private bool _oneItemOnly = true;

    /// <summary>
    /// Starts at -1, and Limit only reads it, so only subclasses can give it another value.
    /// </summary>
    protected float _limit { get; set; } = -1;
    protected List<ItemContainer> _itemContainers = new List<ItemContainer>();

    [SerializeField] protected List<GUIItemSlot> _guiItemSlots = new List<GUIItemSlot>();

    [SerializeField] protected GUIItemSlot _guiItemSlot;

    public abstract void ClearItemFromSlotInSpecificObject();

    public GUIItemSlot SetHovered { set => Hovered = value; }
    public GUIItemSlot Hovered
    {
        get;
        protected set;
    }
    public GUIItemSlot GUIItemSlot { get => _guiItemSlot; }
    public ItemContainer ItemContainer
    {
        get;
        protected set;
    }
    public bool OneItemOnly { get => _oneItemOnly; }
    public float Limit
    {
        get => _limit;
    }

    protected virtual void Awake()
    {
        // The main slot is told which window owns it before any item is set.
        _guiItemSlot.SingleSlotItem = this;
    }
    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }
    }
    /// <summary>
    /// A non-null itemContainer replaces the stored one, and a null keeps the last one. If the
    /// container already holds something and swapItems is true, its contents go back to the player
    /// and the new item is not added. Otherwise one unit is added, and the GUI slot is also
    /// initialised when the container already reports that ItemData. A null item only resets the
    /// GUI slot, and Refresh runs in every case.
    /// </summary>
    public virtual void SetItem(Item item, ItemContainer itemContainer, bool swapItems)
    {
        if (itemContainer != null)
        {
            ItemContainer = itemContainer;
        }
        if (ItemContainer == null)
        {
            Debug.Log("Single slot item, Set Item Item Container NULL");
        }
        if (item)
        {
            if ((ItemContainer.ContainedItems.Count != 0) & swapItems)
            {
                BackToPlayer();
            }
            else
            {
                if (!ItemContainer.Contains(item.ItemData, 1))
                {
                    Debug.Log("Add item: " + item.name);
                    ItemContainer.AddItem(item, 1, false);
                }
                else
                {
                    _guiItemSlot.Initialize(item, 1);
                    Debug.Log("gui Item slot init Single Slot");
                    ItemContainer.AddItem(item, 1, false);
                }
            }
        }
        else
        {
            Debug.Log("Single slot item null gui");
            _guiItemSlot.Initialize(null, 1);
        }
        Refresh();
    }
    public virtual void SetItem(Item item, int numberOfItems, bool swap)
    {

    }
    public virtual void SetItem(Item item, int numberOfItems, ItemContainer itemContainer, bool swap)
    {

    }
    /// <summary>
    /// The base version refuses every placement by returning -1 with swap set to false.
    /// </summary>
    public virtual int CheckPossibilityToPutItem(ItemData itemData, int numberOfItems, GUIItemSlot hovered, out bool swap)
    {
        swap = false;
        return -1;
    }

    public override void Close()
    {
        base.Close();
    }

    public virtual ItemContainer GetItemContainerBySlot()
    {
        if (_guiItemSlots.Contains(Hovered))
        {
            int index = _guiItemSlots.IndexOf(Hovered);
            return _itemContainers[index];
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Unlike the parameterless overload, this one does not check membership, so hovered must be
    /// one of _guiItemSlots.
    /// </summary>
    public ItemContainer GetItemContainerBySlot(GUIItemSlot hovered)
    {
        int index = _guiItemSlots.IndexOf(hovered);
        return _itemContainers[index];
    }
    protected virtual void BackToPlayer()
    {
        // Only one unit of the first stored ItemData is returned before the whole container is
        // emptied.
        Player.Instance.Inventory.AddItemsToInventory(ItemContainer.GetFirstItemDataFromDictionary(), 1);
        ItemContainer.RemoveAllItems();
    }
    protected virtual void BackToPlayer(int duplicates, ItemData itemData)
    {
    }
}
