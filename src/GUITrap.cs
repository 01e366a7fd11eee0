/*
 * Shows a trap's single bait slot and its status. Init(Trap) binds a trap and shows its bait, and
 * SetItem decides what happens to a placed item. Every change ends in RefreshStatus, which
 * recolors the forest, trap and bait icons and the fill bar. The parameterless Init maps status
 * values 0 to 2 to bad, moderate and good colors and gives each status icon the shared hover info
 * panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUITrap : SingleSlotItem, IControllerNavigationWindow
{
    [SerializeField] private Image _forestIcon;
    [SerializeField] private Image _trapIcon;
    [SerializeField] private Image _baitIcon;
    [SerializeField] private Image _fillChance;
    [SerializeField] private Image _fillBackground;
    [SerializeField] private GameObject _info;

    [SerializeField] private Color m_cGoodColor;
    [SerializeField] private Color m_cModerateColor;
    [SerializeField] private Color m_cBadColor;

    /// <summary>
    /// Init fills this with keys 0, 1 and 2 only; a status value outside that range makes
    /// RefreshStatus throw KeyNotFoundException.
    /// </summary>
    private Dictionary<int, Color> _numberAndColor = new();
    private Trap _trap;

    public override void ClearItemFromSlotInSpecificObject()
    {
        // The bait is cleared and the trap recalculated first, so the closing RefreshStatus shows
        // the status without bait.
        _trap.Bait = null;
        _trap.CheckBait();
        _trap.RecalculateStatus();
        ItemContainer.RemoveAllItems();
        _guiItemSlot.Initialize(null, 1);
 
        HideInfo();

        RefreshStatus(_trap);
    }

    public override void Open()
    {
        base.Open();

        // While this window is open, the inventory navigates toward this window's navigation list.
        GUIManager.Instance.Inventory.NavTarget = nl;

        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();
        HideInfo();

        if (ControllerSupport.Instance) //closed after stop
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public override void Init()
    {
        base.Init();
        
        // Runs once per window, since Add throws on a repeated key.
        _numberAndColor.Add(0, m_cBadColor);
        _numberAndColor.Add(1, m_cModerateColor);
        _numberAndColor.Add(2, m_cGoodColor);

        GUITrapInfo trapInfo = _info.GetComponent<GUITrapInfo>();
        _forestIcon.GetComponent<GUITrapStatus>().GuiTrapInfo = trapInfo;
        _baitIcon.GetComponent<GUITrapStatus>().GuiTrapInfo = trapInfo;
        _trapIcon.GetComponent<GUITrapStatus>().GuiTrapInfo = trapInfo;
        _fillBackground.GetComponent<GUITrapStatus>().GuiTrapInfo = trapInfo;
    }

    public void Init(Trap trap)
    {
        _trap = trap;
        // _trap is assigned first because SetItem and RefreshStatus read it.
        SetItem(trap.Bait, trap.ItemContainer, false);
    }

    public void RefreshStatus(Trap trap)
    {
        _forestIcon.color = _numberAndColor[trap.GetForestStatus];
        _trapIcon.color = _numberAndColor[trap.GetTrapStatus];
        _baitIcon.color = _numberAndColor[trap.GetBaitStatus];

        // The overall status is scaled against 6. For example, 5 gives about 0.83 and the good
        // color, 4 gives about 0.67 and moderate, and 2 gives about 0.33 and bad.
        int maxStatus = 6;

        float result = (float)_trap.GetoverallStatus / maxStatus;
        _fillChance.fillAmount = result;
        if (result >= 0.8f)
        {
            _fillChance.color = m_cGoodColor;
        }
        else if (result < 0.8f && result > 0.4f)
        {
            _fillChance.color = m_cModerateColor;
        }
        else
        {
            _fillChance.color = m_cBadColor;
        }
    }

    public override void SetItem(Item item, ItemContainer itemContainer, bool swapItems)
    {
        if (itemContainer != null)
        {
            ItemContainer = itemContainer;
        }

        if (item)
        {
            // Non-consumable items are not kept: one unit of their data goes to the player's
            // inventory, the placed object is destroyed and the slot is left as it was.
            if (!item.ItemData.IsConsumable)
            {
                Player.Instance.Inventory.AddItemsToInventory(item.ItemData, 1);
                Destroy(item.gameObject);
            }
            else
            {
                // When a bait is already held and swapItems is set, the old bait goes back to the
                // player before the new one is stored and set on the trap. Otherwise an item whose
                // data the container does not hold yet is added, and one already held is only
                // redisplayed.
                if (ItemContainer.ContainedItems.Count != 0 & swapItems)
                {
                    Debug.Log("Swap items");
                    BackToPlayer();
                    _guiItemSlot.Initialize(item);
                    ItemContainer.AddItem(item);
                    _trap.SetBait(item);
                }
                else if (!ItemContainer.Contains(item.ItemData, 1))
                {
                    _guiItemSlot.Initialize(item);
                    ItemContainer.AddItem(item);
                    _trap.SetBait(item);
                }
                else
                {
                    _guiItemSlot.Initialize(item);
                }
            }
        }
        else
        {
            // A null item empties the slot, the trap's bait and the container.
            _guiItemSlot.Initialize(null, 1);
            _trap.SetBait(null);
            ItemContainer.RemoveAllItems();
        }
        RefreshStatus(_trap);
    }

    private void ShowInfo()
    {
        _info.SetActive(true);
    }

    private void HideInfo()
    {
        _info.SetActive(false);
    }

    private void OnGamepadCancel()
    {
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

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

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // Returns the first empty slot as the transfer target, or null when all are filled.
        for (int i = 0; i < _guiItemSlots.Count; i++)
        {
            GUIItemSlot guiItemSlot = _guiItemSlots[i];
            if (guiItemSlot.IsEmpty)
            {
                return guiItemSlot;
            }
        }
        return null;
    }
}
