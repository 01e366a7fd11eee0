/*
 * Drives a single-slot window for a Seeder. Init binds it to the seeder's item container and
 * capacity limit, and opens the shared container window beside it when the seeder finds a nearby
 * storage item. Drops are checked by CheckPossibilityToPutItem, which returns how many items fit
 * (or -1 for items the seeder rejects) and whether the current stack will be swapped; SetItem then
 * applies the drop. Every change to the container ends in Refresh, which rebuilds the slot view.
 * Open and Close pair the gamepad event subscriptions, and gamepad focus moves between this
 * window's navigation and the container window's.
 */
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.Dark;

public class GUISeeder : SingleSlotItem, IControllerNavigationWindow
{
    [SerializeField]
    private GameObject m_ItemContainerHint = default;
    [SerializeField]
    private GameObject m_ControllerHint = default;

    /// <summary>
    /// Last count returned by CheckPossibilityToPutItem; it stays -1 until the first check.
    /// </summary>
    private int _duplicates = -1;
    private Seeder m_Seeder;

    /// <summary>
    /// Empties the seeder, then its container, then resets the slot view; m_Seeder must already be
    /// set by Init.
    /// </summary>
    public override void ClearItemFromSlotInSpecificObject()
    {
        m_Seeder.ClearContents();

        ItemContainer.RemoveAllItems();

        _guiItemSlot.Initialize(null, 1);

        Refresh();
    }

    /// <summary>
    /// Must run before any member that uses m_Seeder or ItemContainer. _itemContainers is cleared
    /// so that containers from an earlier seeder are not kept.
    /// </summary>
    public void Init(Seeder seeder)
    {
        m_Seeder = seeder;
        ItemContainer = seeder.ItemContainer;
        _itemContainers.Clear();
        _limit = seeder.CapacityLimit;


        Item _chest = m_Seeder.FindClosestStorage();

        // With storage nearby, the shared container window opens in the upper-right and the hint
        // asking for a container is hidden; otherwise the hint is shown.
        if (_chest != null)
        {
            var _gui = GUIManager.Instance;

            var _guiChest = _gui.GUIContainerWindow;
            _guiChest.Open();
            _guiChest.SetContainerUIAlignment(GUIContainerWindow.Alignment.UpperRight);
            _guiChest.Initialize(_chest.ItemContainer, "Chest", string.Empty);
            _guiChest.ShowControllerHint(false);
            m_ItemContainerHint.SetActive(false);
        }
        else
        {
            m_ItemContainerHint.SetActive(true);
        }

        Refresh();
    }

    public override void Open()
    {
        base.Open();

        GUIManager.Instance.Inventory.NavTarget = nl;
        // The handlers added here are removed in Close, so Open and Close must stay paired.
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnGamepadRightBumper;
    }

    public override void Close()
    {
        base.Close();

        // Unity's bool check skips unsubscribing once the singleton no longer exists.
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnGamepadRightBumper;
        }
    }

    public override void Refresh()
    {
        Item item = ItemContainer.GetFirstItemFromDictionary();
        if (item == null)
        {
            GUIItemSlot.Initialize(null, 1);
        }
        else
        {
            // The slot shows the count of the first item; for example, 4 of one seed gives a stack
            // of 4.
            int spaceUsed = ItemContainer.GetNumberOfItems(item);

            GUIItemSlot.Initialize(item, spaceUsed);
        }

        GUIItemSlot.GetComponent<Selectable>().interactable = true;
    }

    protected override void Update()
    {
        base.Update();
        if (ControllerSupport.Instance.IsActive())
        {
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_Y))
            {
                OnGamepadY();
            }
        }
    }

    /// <summary>
    /// With swap and a different item, the old stack goes back to the player and the new one
    /// replaces it. With swap and the same name the counts merge, so 3 dropped on 2 gives 5.
    /// Without swap the container is simply refilled.
    /// </summary>
    public override void SetItem(Item item, int numberOfItems, bool swap)
    {
        var _container = ItemContainer;

        if (swap)
        {
            Item _other = _container.GetFirstItemFromDictionary();
            int _otherCount = _container.GetNumberOfItems(_other);

            if (item.ItemData.Name != _other.ItemData.Name)
            {
                _container.RemoveAllItems();
                Player.Instance.Inventory.AddItemsToInventory(_other.ItemData, _otherCount);
                _container.AddItemsFromData(item.ItemData, numberOfItems);
            }
            else
            {
                _container.RemoveAllItems();
                int _newAmount = numberOfItems + _otherCount;
                _container.AddItemsFromData(item.ItemData, _newAmount);
            }
        }
        else
        {
            _container.RemoveAllItems();
            _container.AddItemsFromData(item.ItemData, numberOfItems);
        }

        Refresh();
    }

    protected override void BackToPlayer(int duplicates, ItemData itemData)
    {
        // A count of 0 still returns one item, so 0 and 1 both give one back.
        duplicates = duplicates == 0 ? 1 : duplicates;
        Player.Instance.Inventory.AddItemsToInventory(itemData, duplicates);
    }

    public override int CheckPossibilityToPutItem(ItemData itemData, int numberOfItems, GUIItemSlot hovered, out bool swap)
    {
        swap = false;

        SetHovered = hovered;

        // For an item the seeder accepts, swap is set when the container already holds something.
        // A different item is sized against an empty seeder, because the old stack will leave. The
        // same item is sized against the space that is still free.
        var _container = m_Seeder.ItemContainer;

        if (m_Seeder.IsApplicableItem(itemData))
        {
            if (_container.IsEmpty())
            {
                _duplicates = CalculateSpaceForItem(itemData, numberOfItems);

                if (_duplicates == 0)
                {
                    SpeakAbility.SpeakNoMoreSpace();
                }

                return _duplicates;
            }
            else
            {
                swap = true;
                ItemData _other = _container.GetFirstItemDataFromDictionary();
                if (itemData != _other)
                {
                    _duplicates = CalculateSpaceForItem(itemData, numberOfItems, passHoveredContainer: true);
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
        }
        else
        {
            return -1;
        }
    }

    private int CalculateSpaceForItem(ItemData itemData, int numberOfItems, bool passHoveredContainer = false)
    {
        // The count that fits is free space divided by item size, rounded and clamped to
        // 0..numberOfItems. For example, _limit 10 with 4 used and size 2 gives (10-4)/2 = 3, so 3
        // of 5 fit. With passHoveredContainer the used space counts as 0, giving 5.
        float _seederSpaceUsed = passHoveredContainer ? 0f : m_Seeder.ItemContainer.GetTotalSpace();
        return Mathf.Clamp(Mathf.RoundToInt((_limit - _seederSpaceUsed) / itemData.Size), 0, numberOfItems);
    }

    private void OnGamepadCancel()
    {
        // Cancel closes the window only while neither the context menu nor the amount slider is
        // open.
        if (GUIManager.Instance.GUIItemContextMenu.IsOpened == false && GUIManager.Instance.GUIAmountSlider.IsOpened == false)
        {
            Close();
        }
    }
    private void OnGamepadRightBumper()
    {
        // Moves gamepad focus from this window to the container window and hides this window's
        // hint.
        if (nl.enabled && GUIManager.Instance.GUIContainerWindow.IsOpened)
        {
            nl.OnDeactivated();
            GUIManager.Instance.GUIContainerWindow.GetComponent<ControllerNavigation>().OnActivated();

            m_ControllerHint.SetActive(false);
        }
    }
    private void OnGamepadY()
    {
        // Y transfers the selected item from whichever navigation is active: from this window to
        // the container window, or back again.
        if (GUIManager.Instance.GUIContainerWindow.IsOpened)
        {
            if (nl.enabled)
            {
                GUIManager.Instance.Inventory.ForceItemTransfer(nl, GUIManager.Instance.GUIContainerWindow.GetComponent<ControllerNavigation>());
            }
            else
            {
                GUIManager.Instance.Inventory.ForceItemTransfer(GUIManager.Instance.GUIContainerWindow.GetComponent<ControllerNavigation>(), nl);
            }
        }
    }

    public bool OnBackAction()
    {
        return false;
    }

    public void OnActivated()
    {
        // On gaining focus, this window's hint hides, and the container window shows its hint only
        // while a controller is in use.
        m_ControllerHint.SetActive(false);

        if (GUIManager.Instance.GUIContainerWindow.IsOpened)
        {
            GUIManager.Instance.GUIContainerWindow.ShowControllerHint(ControllerSupport.Instance.IsActive());
        }
    }

    public void OnDeactivated()
    {
        // On losing focus, the hint is shown only while a controller is active.
        m_ControllerHint.SetActive(ControllerSupport.Instance.IsActive());
    }

    public void OnReactivated()
    {
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // Returns the first empty slot, or null when every slot is filled.
        for (int i = 0; i < _guiItemSlots.Count; i++)
        {
            GUIItemSlot _targetSlot = _guiItemSlots[i];
            if (_targetSlot.IsEmpty)
                return _targetSlot;
        }
        return null;
    }
}
