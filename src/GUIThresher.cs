/*
 * Runs the inventory window for a processing machine. Init looks on the given object for a
 * Thresher, ChaffCutter, Harvester or HandQuern and takes the first one found, in that order. It
 * copies that machine's input and output containers into _itemContainers and _processedContainers
 * and stores its capacity limit. When an item is dropped, the inherited flow asks
 * CheckPossibilityToPutItem how many items fit and then calls SetItem to store them; OnTakeAll
 * moves every output into the player's inventory. Refresh runs every frame from Update and copies
 * both container lists into the slot lists by index, while Open and Close pair up the gamepad
 * cancel subscription and the quern's PlayerAtWork flag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GUIThresher : SingleSlotItem, IControllerNavigationWindow
{ 
     
    /// <summary>
    /// Only one of the four machine references is acted on. Every branch below checks them in the
    /// same order, Thresher first, so an object with several of these components is treated as the
    /// first match.
    /// </summary>
    private Thresher m_Thresher
    {
        get;
        set;
    }
    
    private ChaffCutter m_ChaffCutter
    {
        get;
        set;
    }

	private Harvester m_Harvester {
		get;
		set;
	}
    
    private HandQuern m_HandQuern
    {
        get;
        set;
    }
    
    /// <summary>
    /// Output slots, matched by index to _processedContainers. The list needs at least as many
    /// slots as the machine has output containers, because Refresh indexes both lists with the same
    /// counter.
    /// </summary>
    [SerializeField]
    protected List<GUIItemSlot> _guiProcessedItemSlots = new List<GUIItemSlot>();
    [SerializeField] private GameObject m_LabelThresher;
    [SerializeField] private GameObject m_LabelCutter;
    [SerializeField] private GameObject m_LabelHarvester;
    [SerializeField] private GameObject m_LabelHandQuern;

    /// <summary>
    /// Last result of CheckPossibilityToPutItem: -1 before any check, otherwise the number of items
    /// that fit.
    /// </summary>
    private int _duplicates = -1;
    private List<ItemContainer> _processedContainers = new List<ItemContainer>();

    // The window's own navigation, which GUIWindow.StartInit finds on this object.
    private ControllerNavigation _navigation => nl;

    /// <summary>
    /// An empty override, so nothing from the base Awake runs for this window.
    /// </summary>
    protected override void Awake()
    {
    }

    /// <summary>
    /// Refreshing every frame lets the slots follow the machine's containers as their contents
    /// change while the window is open.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        Refresh();
    }

    /// <summary>
    /// Empties whichever container GetItemContainerBySlot resolves for the hovered slot, whether it
    /// is an input or an output.
    /// </summary>
    public override void ClearItemFromSlotInSpecificObject()
    {
        GetItemContainerBySlot().RemoveAllItems();
        Refresh();
    }

    public void Init(GameObject machine)
    {
        m_Thresher = machine.GetComponent<Thresher>();
        m_ChaffCutter = machine.GetComponent<ChaffCutter>();
        m_Harvester = machine.GetComponent<Harvester>();
        m_HandQuern = machine.GetComponent<HandQuern>();

        // Clearing first means that calling Init again for a different machine does not keep the
        // previous machine's containers.
        _itemContainers.Clear();
        _processedContainers.Clear();
        
        // Each branch takes the machine's input and output containers and its CapacityLimit, then
        // shows only the matching title label.
        if (m_Thresher != null)
        {
            foreach (ItemContainer usedContainer in m_Thresher.ItemContainers)
            {
                _itemContainers.Add(usedContainer);
            }

            foreach (ItemContainer containedContainer in m_Thresher.ProcessedContainers)
            {
                _processedContainers.Add(containedContainer);
            }
            _limit = m_Thresher.CapacityLimit;


            m_LabelThresher.SetActive(true);
            m_LabelCutter.SetActive(false);
            m_LabelHarvester.SetActive(false);
            m_LabelHandQuern.SetActive(false);
        }
        else if (m_ChaffCutter != null)
        {
            foreach (ItemContainer usedContainer in m_ChaffCutter.ItemContainers)
            {
                _itemContainers.Add(usedContainer);
            }

            foreach (ItemContainer containedContainer in m_ChaffCutter.ProcessedContainers)
            {
                _processedContainers.Add(containedContainer);
            }

            _limit = m_ChaffCutter.CapacityLimit;
            
            m_LabelThresher.SetActive(false);
            m_LabelCutter.SetActive(true);
            m_LabelHarvester.SetActive(false);
            m_LabelHandQuern.SetActive(false);
        }
        else if (m_Harvester != null)
        {
            foreach (ItemContainer usedContainer in m_Harvester.ItemContainers)
            {
                _itemContainers.Add(usedContainer);
            }

            foreach (ItemContainer containedContainer in m_Harvester.ProcessedContainers)
            {
                _processedContainers.Add(containedContainer);
            }

            _limit = m_Harvester.CapacityLimit;
            
            m_LabelThresher.SetActive(false);
            m_LabelCutter.SetActive(false);
            m_LabelHarvester.SetActive(true);
            m_LabelHandQuern.SetActive(false);
        }
        else if (m_HandQuern != null)
        {
            foreach (ItemContainer usedContainer in m_HandQuern.ItemContainers)
            {
                _itemContainers.Add(usedContainer);
            }

            foreach (ItemContainer containedContainer in m_HandQuern.ProcessedContainers)
            {
                _processedContainers.Add(containedContainer);
            }

            _limit = m_HandQuern.CapacityLimit;
            
            m_LabelThresher.SetActive(false);
            m_LabelCutter.SetActive(false);
            m_LabelHarvester.SetActive(false);
            m_LabelHandQuern.SetActive(true);
            // Only the quern has a PlayerAtWork flag; Open sets it again and Close clears it.
            m_HandQuern.PlayerAtWork = true;
        }
        Refresh();
    }

    public override void Open()
    {
        base.Open();
        // Controller navigation goes to this window's own ControllerNavigation while the window is
        // open.
        GUIManager.Instance.Inventory.NavTarget = _navigation;
        // Close removes this handler. The check there on ControllerSupport.Instance skips the
        // removal when that object has already been destroyed.
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
        
        if (m_HandQuern != null)
        {
            m_HandQuern.PlayerAtWork = true;
        }
    }
    
    public override void Close()
    {
        base.Close();
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;    
        }

        if (m_HandQuern)
        {
            m_HandQuern.PlayerAtWork = false;
        }
    }

    public override void SetItem(Item item, int numberOfItems, bool swap)
    {
        ItemContainer container = GetItemContainerBySlot();

        // CheckPossibilityToPutItem sets swap only when the target container already holds items,
        // so GetFirstItemFromDictionary has an item to return here.
        if (swap) {
			Item firstItem = container.GetFirstItemFromDictionary();
			int firstItemNumber = container.GetNumberOfItems(firstItem);
			// Stacks are compared by ItemData.Name. A different name sends the old stack back to
			// the player's inventory before the new stack goes in. The same name merges the two,
			// so 3 dropped onto 4 leaves one stack of 7.
			if (item.ItemData.Name != firstItem.ItemData.Name) {
				container.RemoveAllItems();
				Player.Instance.Inventory.AddItemsToInventory(firstItem.ItemData, firstItemNumber);
				container.AddItemsFromData(item.ItemData, numberOfItems);
			} else {
				container.RemoveAllItems();
				int combinedCount = numberOfItems + firstItemNumber;
				container.AddItemsFromData(item.ItemData, combinedCount);
			}
        } else {
            container.RemoveAllItems();
            container.AddItemsFromData(item.ItemData, numberOfItems);
        }
        Refresh();
    }

    /// <summary>
    /// Returns -1 when the active machine does not accept the item; otherwise it returns how many
    /// of numberOfItems fit, from 0 to numberOfItems. It also records the hovered slot, which
    /// GetItemContainerBySlot and SetItem then act on. A result of 0 on the empty-slot or same-item
    /// path plays the no-space voice line.
    /// </summary>
    public override int CheckPossibilityToPutItem(ItemData itemData, int numberOfItems, GUIItemSlot hovered, out bool swap)
    {
        swap = false;
        SetHovered = hovered;

        // GetItemContainerBySlot resolves the container through the hovered slot, so this call has
        // to come after SetHovered.
        ItemContainer itemContainer = GetItemContainerBySlot();
        if ((m_Thresher != null && m_Thresher.IsItemAvaible(itemData)) ||
            (m_ChaffCutter != null && m_ChaffCutter.IsItemAvaible(itemData)) ||
			(m_Harvester != null && m_Harvester.IsItemAvaible(itemData)) ||
            (m_HandQuern != null && m_HandQuern.IsItemAvailable(itemData)))
        {
            if (itemContainer.IsEmpty())
            {
                _duplicates = CalculateSpaceForItem(itemData, numberOfItems);
                if (_duplicates == 0)
                {
                    SpeakAbility.SpeakNoMoreSpace();
                }

                return _duplicates;
            }

            swap = true;
            ItemData inContainerItemData = itemContainer.GetFirstItemDataFromDictionary();
            // For a different item the space check passes true, so the outgoing item's space is
            // treated as free. No "no space" voice line is played on this branch.
            if (itemData != inContainerItemData)
            {
                _duplicates = CalculateSpaceForItem(itemData, numberOfItems, true);
            }
            else
            {
                _duplicates = CalculateSpaceForItem(itemData, numberOfItems);
                if (_duplicates == 0)
                {
                    SpeakAbility.SpeakNoMoreSpace();
                }
            }

            return _duplicates;
        }

        return -1;
    }

    protected override void BackToPlayer()
    {
    }

    protected override void BackToPlayer(int duplicates, ItemData itemData)
    {
        // A count of 0 is raised to 1, so at least one item always goes back to the inventory.
        if (duplicates == 0)
        {
            duplicates = 1;
        }        
        
        Player.Instance.Inventory.AddItemsToInventory(itemData, duplicates);
    }

    /// <summary>
    /// Adds up GetTotalSpace over every input container of the active machine and turns the room
    /// left under _limit into a count of items of itemData.Size, clamped to 0..numberOfItems. With
    /// passHoveredContainer, the hovered container's space is subtracted first, as if its contents
    /// were already gone. Example: with _limit 10, 7 used and size 2, the result is 3/2 = 1.5,
    /// which Mathf.RoundToInt rounds to 2. With 11 used the value is negative and clamps to 0.
    /// </summary>
    private int CalculateSpaceForItem(ItemData itemData, int numberOfItems, bool passHoveredContainer = false)
    {
        float currInThresher = 0;
        if (m_Thresher != null)
        {
            foreach (ItemContainer container in m_Thresher.ItemContainers)
            {
                currInThresher += container.GetTotalSpace();
            }
        }
        else if (m_ChaffCutter != null)
        {
            foreach (ItemContainer container in m_ChaffCutter.ItemContainers)
            {
                currInThresher += container.GetTotalSpace();
            }
        }
        else if (m_Harvester != null)
        {
            foreach (ItemContainer container in m_Harvester.ItemContainers)
            {
                currInThresher += container.GetTotalSpace();
            }
        }
        else if (m_HandQuern != null)
        {
            foreach (ItemContainer container in m_HandQuern.ItemContainers)
            {
                currInThresher += container.GetTotalSpace();
            }
        }

        if (passHoveredContainer)
        {
            currInThresher -= GetItemContainerBySlot().GetTotalSpace();
        }

        return Mathf.Clamp(Mathf.RoundToInt((_limit - currInThresher) / itemData.Size), 0, numberOfItems);
    }

    /// <summary>
    /// Rebuilds every input slot and then every output slot from the container at the same index.
    /// An empty container clears its slot; otherwise the slot shows the first item and that item's
    /// count. Each slot is made interactable again, and the slot whose navigation element reports
    /// itself selected is selected again through Unity's Selectable.
    /// </summary>
    public override void Refresh()
    {
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            Item item = _itemContainers[i].GetFirstItemFromDictionary();
            Selectable selectable = _guiItemSlots[i].GetComponent<Selectable>();
            ControllerNavigationElement navElement = _guiItemSlots[i].GetComponent<ControllerNavigationElement>();
            if (item == null)
            {
                _guiItemSlots[i].Initialize(null);
            }
            else
            {
                int amount = _itemContainers[i].GetNumberOfItems(item);
                _guiItemSlots[i].Initialize(item, amount);
            }

            selectable.interactable = true;
            if (_navigation.enabled && navElement.IsSelected())
            {
                selectable.Select();
            }
        }

        for (int i = 0; i < _processedContainers.Count; i++)
        {
            Item item = _processedContainers[i].GetFirstItemFromDictionary();
            Selectable selectable = _guiProcessedItemSlots[i].GetComponent<Selectable>();
            ControllerNavigationElement navElement = _guiProcessedItemSlots[i].GetComponent<ControllerNavigationElement>();
            if (item == null)
            {
                _guiProcessedItemSlots[i].Initialize(null);
            }
            else
            {
                int amount = _processedContainers[i].GetNumberOfItems(item);
                _guiProcessedItemSlots[i].Initialize(item, amount);
            }

            selectable.interactable = true;
            if (_navigation.enabled && navElement.IsSelected())
            {
                selectable.Select();
            }
        }
    }

    /// <summary>
    /// When the base lookup returns null and the hovered slot is an output slot, its index in
    /// _guiProcessedItemSlots picks the container in _processedContainers. This relies on both
    /// lists being in the same order.
    /// </summary>
    public override ItemContainer GetItemContainerBySlot()
    {
        ItemContainer itemContainer = base.GetItemContainerBySlot();
        if (itemContainer == null && _guiProcessedItemSlots.Contains(Hovered))
        {
            int index = _guiProcessedItemSlots.IndexOf(Hovered);
            return _processedContainers[index];
        }
        return itemContainer;
    }

    /// <summary>
    /// Does nothing while the amount slider is open. Otherwise it adds every stack in the active
    /// machine's output containers to the player's inventory, reports each stack to
    /// QuestManager.OnPlayerBoughtItem and clears the container. It reads the machine's
    /// ProcessedContainers directly, not _processedContainers, then refreshes this window and the
    /// inventory window and plays an inventory sound.
    /// </summary>
    public void OnTakeAll()
    {
        if (GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            return;
        }
        Inventory inventory = Player.Instance.Inventory;
        if (m_Thresher != null)
        {
            for (int i = 0; i < m_Thresher.ProcessedContainers.Count; i++)
            {
                ItemContainer processedContainer = m_Thresher.ProcessedContainers[i];
                for (int j = 0; j < processedContainer.ContainedItems.Count; j++)
                {
                    // Clear runs only after every pair in the container has been read, so
                    // ContainedItems keeps the same count for the whole inner loop.
                    KeyValuePair<Item, int> pair = processedContainer.ContainedItems.ElementAt(j);
                    inventory.AddItemToInventory(pair.Key, pair.Value);
                    QuestManager.Instance.OnPlayerBoughtItem(pair.Key.ItemData, pair.Value);
                }
                processedContainer.Clear();
            }
        }
        else if (m_ChaffCutter != null)
        {
            for (int i = 0; i < m_ChaffCutter.ProcessedContainers.Count; i++)
            {
                ItemContainer processedContainer = m_ChaffCutter.ProcessedContainers[i];
                for (int j = 0; j < processedContainer.ContainedItems.Count; j++)
                {
                    KeyValuePair<Item, int> pair = processedContainer.ContainedItems.ElementAt(j);
                    inventory.AddItemToInventory(pair.Key, pair.Value);
                    QuestManager.Instance.OnPlayerBoughtItem(pair.Key.ItemData, pair.Value);
                }
                processedContainer.Clear();
            }
        }
        else if (m_Harvester != null)
        {
            for (int i = 0; i < m_Harvester.ProcessedContainers.Count; i++)
            {
                ItemContainer processedContainer = m_Harvester.ProcessedContainers[i];
                for (int j = 0; j < processedContainer.ContainedItems.Count; j++)
                {
                    KeyValuePair<Item, int> pair = processedContainer.ContainedItems.ElementAt(j);
                    inventory.AddItemToInventory(pair.Key, pair.Value);
                    QuestManager.Instance.OnPlayerBoughtItem(pair.Key.ItemData, pair.Value);
                }
                processedContainer.Clear();
            }

            // Only the harvester branch calls RefreshGrainBags after its outputs are emptied.
            m_Harvester.RefreshGrainBags();
        }
        else if (m_HandQuern != null)
        {
            for (int i = 0; i < m_HandQuern.ProcessedContainers.Count; i++)
            {
                ItemContainer processedContainer = m_HandQuern.ProcessedContainers[i];
                for (int j = 0; j < processedContainer.ContainedItems.Count; j++)
                {
                    KeyValuePair<Item, int> pair = processedContainer.ContainedItems.ElementAt(j);
                    inventory.AddItemToInventory(pair.Key, pair.Value);
                    QuestManager.Instance.OnPlayerBoughtItem(pair.Key.ItemData, pair.Value);
                }
                processedContainer.Clear();
            }
        }
        
        Refresh();
        GUIManager.Instance.Inventory.Refresh();
        Player.Instance.Inventory.PlayRandomSound();
    }
    
    /// <summary>
    /// Closes the window on the gamepad cancel action unless the item context menu or the amount
    /// slider is open; with either of those open, cancel leaves this window open.
    /// </summary>
    private void OnGamepadCancel()
    {
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();        
        }
    }

    /// <summary>
    /// Returning false leaves the back action unhandled by this window.
    /// </summary>
    public bool OnBackAction()
    {
        return false;
    }
    
    public void OnActivated()
    {
    }

    public void OnDeactivated()
    {
    }

    public void OnReactivated()
    {
    }

    /// <summary>
    /// Picks an input slot for a transfer. It first tries an occupied slot holding the same
    /// ItemData where CheckPossibilityToPutItem says at least one more item fits, then the first
    /// empty slot, and otherwise returns null. The empty-slot pass makes no capacity check, and the
    /// first pass also changes the hovered slot and may play the no-space voice line.
    /// </summary>
    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
		// First try same item
		for (int slotIdx = 0; slotIdx < _guiItemSlots.Count; ++slotIdx) {
			GUIItemSlot slot = _guiItemSlots[slotIdx];
			if (!slot.IsEmpty && slot.Item.ItemData == sourceSlot.Item.ItemData) {
				bool b;
				int count = CheckPossibilityToPutItem(sourceSlot.Item.ItemData, 1, slot, out b);
				if (count > 0) {
					return slot;
				}
			}
		}

		// Next try empty slots
		for (int slotIdx = 0; slotIdx < _guiItemSlots.Count; ++slotIdx) {
			GUIItemSlot slot = _guiItemSlots[slotIdx];
			if (slot.IsEmpty) {
				return slot;
			}
		}

		return null;
	}
}
