/*
 * Workshop window where the player moves damaged items from their inventory onto a single repair
 * slot. Init stores the Workshop, adjusts the player inventory and opens the window. Open freezes
 * player movement until Close, shows the repair area only when repair is unlocked and available,
 * and makes this object the repair slot's receiver so drops reach OnItemAdded. Each Update finds
 * the hovered or gamepad-selected slot and shows the repair cost for a dragged or hovered item.
 * OnItemAdded checks the source container, repairability, damage and affordability in that order
 * before the Workshop repairs the item.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Collections.Generic;

public class GUIWorkshop : GUIWindow, IItemReceiver, IControllerNavigationWindow
{
    [SerializeField] GameObject m_Repairing;
    [SerializeField] GUIItemSlot m_RepairSlot;  
    /// <summary>
    /// Paired with m_uiItemRepairPriceValues by index; both need at least as many entries as any
    /// requirement list.
    /// </summary>
    [SerializeField] Image[] m_uiItemRepairPriceIcons;
    [SerializeField] TextMeshProUGUI[] m_uiItemRepairPriceValues;
    TextMeshProUGUI m_uiItemInfoName;
    TextMeshProUGUI m_uiItemInfoDescription;
    TextMeshProUGUI m_uiItemInfoWeight;

    private Workshop m_Workshop;
    private GUIInventory m_PlayerInventory;
    private GUIItemSlot m_HoveredSlot;
    /// <summary>
    /// Movement state captured in Open and restored in Close.
    /// </summary>
    bool m_bWasPlayerWalkingEnabled = true;

    #region UNITY_METHODS
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }

        CheckForHoveredGuiItemSlot();
        RefreshItemInfo();
    }
    #endregion

    #region PUBLIC_METHODS
    public override void Open()
    {
        base.Open();

        // Disable player movement
        { 
            InputBasedMovementController movementController = Player.Instance.GetComponent<InputBasedMovementController>();
            // Saved so Close restores the previous state instead of always enabling movement.
            m_bWasPlayerWalkingEnabled = movementController.enabled;
            movementController.enabled = false;
        }

        // Locked or unavailable repair hides the whole repair section.
        if (m_Workshop.IsRepairingLocked() || !m_Workshop.IsRepairAvailable())
            m_Repairing.SetActive(false);
        else
            m_Repairing.SetActive(true);

        m_RepairSlot.Receiver = this.gameObject;
        Refresh();
        // A second refresh 0.2 s later; Invoke finds DelayedRefresh by name, so renaming it breaks
        // this silently.
        Invoke("DelayedRefresh", 0.2f);

        // Activate controller navigation over slots
        nl.OnActivated();

        // Inventory now responsible
        GUIManager.Instance.Inventory.NavTarget = nl;

        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }
    public override void Close()
    {
        base.Close();

        // m_PlayerInventory stays null until Init, so a Close before Init skips these calls.
        if (m_PlayerInventory != null)
        {
            m_PlayerInventory.ResetoreDefaultIconsAlpha();
            m_PlayerInventory.ShowEquippedSlot(true);
        }

        // Enable player movement
        if (Player.Instance != null)
            Player.Instance.GetComponent<InputBasedMovementController>().enabled = m_bWasPlayerWalkingEnabled;

        if (GUIItemContextMenu.Instance.IsOpened)
            GUIItemContextMenu.Instance.Close();

        if (ControllerSupport.Instance)
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
    }

    public void Init(Workshop ws)
    {
        m_Workshop = ws;
        m_PlayerInventory = GUIManager.Instance.Inventory;
        m_PlayerInventory.HideSleepButton();
        m_PlayerInventory.ShowEquippedSlot(false);
        Open();
    }

    public override void Refresh()
    {
        base.Refresh();
        m_PlayerInventory.RefreshBy(m_Workshop);
    }

    private void CheckForHoveredGuiItemSlot()
    {
        m_HoveredSlot = null;

        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current
                && EventSystem.current.currentSelectedGameObject
                && EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>())
            {
                m_HoveredSlot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();
            }
        }
        else
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current) { pointerId = -1 };
            pointer.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);

            GUIItemSlot slot = null;
            for (int i = 0; i < raycastResults.Count; i++)
            {
                slot = raycastResults[i].gameObject.GetComponent<GUIItemSlot>();
                if (slot)
                {
                    m_HoveredSlot = slot;
                    return;
                }
            }
        }
    }

    private void RefreshItemInfo()
    {
        // Precedence: a dragged item first, then no slot or an empty slot, then this window's own
        // slot, then any other slot.
        Item beingDragged = GUIItemGrabber.Instance.GetItem;
        if (beingDragged != null)
        {
            // A dragged item is gated by CanBeRepaired, while a hovered item is gated by
            // CanBeBroken.
            bool bRepairAvailable = m_Workshop.IsRepairAvailable() && beingDragged.ItemData.CanBeRepaired;
            SetRepairRequirements(bRepairAvailable, m_Workshop.GetRepairRequirements(beingDragged));
        }
        else if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
        {
            SetRepairRequirements(false, null);
        }
        // Own item, show item info
        else if (IsMySlot(m_HoveredSlot))
        {
            m_uiItemInfoName.text = m_HoveredSlot.Item.ItemData.NameLocalized;
            m_uiItemInfoDescription.text = m_HoveredSlot.Item.ItemData.GetDescription();
            // One decimal place, with a comma turned into a dot, so 2,5 from a decimal-comma
            // locale shows as 2.5.
            m_uiItemInfoWeight.text = string.Format("{0:F1}", m_HoveredSlot.Item.ItemData.Mass).Replace(",", ".");
            SetRepairRequirements(false, null);
        }
        // Player item, show repair requirements
        else
        {
            bool bRepairAvailable = m_Workshop.IsRepairAvailable() && m_HoveredSlot.Item.ItemData.CanBeBroken;
            SetRepairRequirements(bRepairAvailable, m_Workshop.GetRepairRequirements(m_HoveredSlot.Item));
        }
    }

    /// <summary>
    /// Returns false on every path, including a successful repair; only drops on m_RepairSlot are
    /// acted on.
    /// </summary>
    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
    {
        if (slotDroppedOn == m_RepairSlot)
        {
            // Rejects items whose source is not the player's inventory container.
            if (CanAddItem(sourceContainer))
            {
                Debug.Log("THIS!");
                return false;
            }

            if (!item.ItemData.CanBeRepaired)
            {
                Player.Instance.SpeakAbility.Speak("NothingToRepair");
                return false;
            }

            // A normalized value of 1 or more counts as already repaired.
            if (item.GetDamageNormalized() >= 1.0f)
            {
                Player.Instance.SpeakAbility.Speak("ItemAlreadyRepaired");
                return false;
            }

            if (!m_Workshop.CanPlayerAfford(item))
            {
                Player.Instance.SpeakAbility.Speak("Build_MissingMaterial");
                return false;
            }

            // The Workshop takes the cost, then the item restores itself, then the views refresh
            // and the quest event fires.
            m_Workshop.OnItemRepairedByPlayer(item);
            item.OnRepaired();

            Player.Instance.SpeakAbility.Speak("RepairComplete_2");

            Refresh();
            m_PlayerInventory.Refresh();
            m_PlayerInventory.RefreshBy(m_Workshop);
            Invoke("DelayedRefresh", 0.2f);

            QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerRepairedItem);
            return false;
        }
        return false;
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        // True when the source is not the player's inventory; OnItemAdded rejects the drop in that
        // case.
        return sourceContainer != GUIManager.Instance.Inventory.ItemContainer;
    }

    public void Speak(string sTextID)
    {
        m_Workshop.Speak(sTextID);
    }

    private bool IsMySlot(GUIItemSlot slot)
    {
        return slot.GetComponentInParent<GUIContainerWindow>() == this;
    }

    private void SetRepairRequirements(bool bSet, Ingredient[] reqs)
    {
        // Disable all
        for (int i = 0; i < m_uiItemRepairPriceIcons.Length; i++)
        {
            // All pairs are hidden first, so entries left over from a longer list are not shown.
            m_uiItemRepairPriceIcons[i].enabled = m_uiItemRepairPriceValues[i].enabled = false;
        }

        // Enable by requirements
        if (bSet)
        {
            for (int i = 0; i < reqs.Length; i++)
            {
                m_uiItemRepairPriceIcons[i].enabled = m_uiItemRepairPriceValues[i].enabled = true;
                // Amounts round up, so 2.1 shows as 3; the rounded count is also checked against
                // the inventory, and a shortfall turns it red.
                int iNeeded = Mathf.CeilToInt(reqs[i]._fAmount);
                m_uiItemRepairPriceValues[i].text = iNeeded.ToString();
                m_uiItemRepairPriceIcons[i].sprite = reqs[i]._itemData.Icon;
                bool bHave = Player.Instance.Inventory.HasItem(reqs[i]._itemData, iNeeded);
                m_uiItemRepairPriceValues[i].color = bHave ? Color.white : Color.red;
            }
        }
    }

    /// <summary>
    /// Called only through Invoke by name.
    /// </summary>
    private void DelayedRefresh()
    {
        m_PlayerInventory.RefreshBy(m_Workshop);
    }

    private void OnGamepadCancel()
    {
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }
    #endregion

    #region CONTROLLER NAVIGATION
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
    /// Gamepad transfers send repairable items to the repair slot; other items get no target.
    /// </summary>
    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        if (sourceSlot.Item.ItemData.CanBeRepaired)
            return m_RepairSlot;
        else
        {
            return null;
        }
    }
    #endregion
}
