/*
 * Lets the player pay to have wood items cut into planks or logs by dropping them on one of two
 * service slots, and lists the sawmill's stored treelogs in a container that replaces the main
 * inventory view. Init stores the SawmillShop, points both service slots at this window and then
 * opens it, so Init must come before any use that needs the shop. Open subscribes context-menu and
 * gamepad handlers that Close removes again. After each service or destroyed item, the treelog
 * slots are rebuilt and relinked to the inventory, and controller focus is restored. Every frame
 * the window refreshes and, while the treelogs are shown, updates price info for the hovered slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Acceptance of dropped items is decided entirely in OnItemAdded, since CanAddItem accepts every
/// source container.
/// </summary>
public class GUISawmill : GUIWindow, IItemReceiver
{
    #region EDITOR EXPOSED VARIABLES

    [Header("Sawmill")]
    [SerializeField]
    private GUIItemSlot m_CutToPlanksSlot;
    [SerializeField]
    private GUIItemSlot m_CutToLogsSlot;

    /// <summary>
    /// Besides listing the treelogs, this window is what IsMySlot compares against to tell sawmill
    /// slots from player slots.
    /// </summary>
    [SerializeField]
    private GUIContainerWindow m_TreelogContainer;

    [SerializeField]
    private GameObject m_Services;
    /// <summary>
    /// Names and prices are indexed by the int value of each SawmillShop.Services from CutToPlanks
    /// up to but not including 2, so both arrays need that many entries.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI[] m_ServiceNames;
    [SerializeField]
    private TextMeshProUGUI[] m_ServicePrices;

    [SerializeField] protected GUIItemInfo _guiItemInfo;
    /// <summary>
    /// Position, pivot and anchors handed to the item info tooltip for player items.
    /// </summary>
    [Header("Item info")]
    [SerializeField] private Vector2 _posForItemInfo;
    [SerializeField] private Vector2 _pivotItemInfo;
    [SerializeField] private Vector2 _minAnchorsInfo;
    [SerializeField] private Vector2 _maxAnchorsInfo;

    #endregion

    #region MEMBER VARIABLES

    private SawmillShop m_Sawmill;
    /// <summary>
    /// Recomputed every frame by CheckForHoveredGuiItemSlot; null when no slot is under the pointer
    /// or selected.
    /// </summary>
    protected GUIItemSlot m_HoveredSlot;
    /// <summary>
    /// Replaced with a new list on every FillTreeLogContainer and linked into the inventory as its
    /// external slots.
    /// </summary>
    public List<GUIItemSlot> GUIItemSlots { get; protected set; }

    #endregion

    private void Update()
    {
        Refresh();

        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }

        // Hover tracking and price info run only in the treelog view; while the inventory view is
        // shown the last info is left as it was.
        if (m_TreelogContainer.gameObject.activeSelf)
        {
            CheckForHoveredGuiItemSlot();
            RefreshItemInfo();
        }
    }

    #region GUI FUNCTIONS

    /// <summary>
    /// Starts in the inventory view through ShowEQ, and fills the treelogs from m_Sawmill, which
    /// Init sets first. Each Open should be matched by a Close so these handlers are not added
    /// twice.
    /// </summary>
    public override void Open()
    {
        base.Open();
        Refresh();

        GUIManager.Instance.Inventory.HideSleepButton();
        ShowEQ();
        GUIManager.Instance.Shop.ShowEQ();
        FillTreeLogContainer();
        SetServices();

        GUIItemContextMenu.Instance.OnSawmillCutToPlanksEvent += OnCutToPlanksAttempt;
        GUIItemContextMenu.Instance.OnSawmillCutToLogsEvent += OnCutToLogsAttempt;
        GUIManager.Instance.GUIItemContextMenu.OnCloseEvent += OnContextMenuClosed;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();

        GUIItemContextMenu.Instance.OnSawmillCutToPlanksEvent -= OnCutToPlanksAttempt;
        GUIItemContextMenu.Instance.OnSawmillCutToLogsEvent -= OnCutToLogsAttempt;
        GUIManager.Instance.GUIItemContextMenu.OnCloseEvent -= OnContextMenuClosed;

        // The Unity null check skips unsubscribing when the controller support object no longer
        // exists.
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;

    }

    public void Init(SawmillShop sawmill)
    {
        m_Sawmill = sawmill;
        // Both service slots report drops to this window's object, which implements IItemReceiver.
        m_CutToPlanksSlot.Receiver = gameObject;
        m_CutToLogsSlot.Receiver = gameObject;

        Open();
    }

    /// <summary>
    /// Hides the main inventory, closes the cart, exposes the treelog slots to the inventory and
    /// turns option button 0 into a switch back to ShowEQ.
    /// </summary>
    public void ShowTreelogs()
    {
        m_TreelogContainer.gameObject.SetActive(true);

        GUIManager.Instance.Inventory.SetMainVisibility(false);

        //cart window should show up only on shop
        if (GUIManager.Instance.GUICart.IsOpened)
        {
            GUIManager.Instance.GUICart.Close();
        }

        GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);
        GUIManager.Instance.Inventory.SetOptionButton(0, true, "Sawmill_ShowEQ", ShowEQ);
        GUIManager.Instance.Inventory.HideSleepButton();

        ShowServices(true);
    }

    public void ShowEQ()
    {
        m_TreelogContainer.gameObject.SetActive(false);

        GUIManager.Instance.Inventory.SetMainVisibility(true);

        //cart window should show up only on shop
        if (GUIManager.Instance.GUICart.IsOpened)
        {
            GUIManager.Instance.GUICart.Close();
        }

        // Passing null unlinks the treelog slots so the inventory no longer refers to them.
        GUIManager.Instance.Inventory.LinkExternalItemSlots(null);   // unlink
        GUIManager.Instance.Inventory.SetOptionButton(0, true, "Sawmill_ShowTreelogs", ShowTreelogs);

        m_TreelogContainer.gameObject.SetActive(false);
        GUIManager.Instance.Inventory.HideSleepButton();

        ShowServices(false);
    }

    #endregion

    #region CONTAINER

    private void FillTreeLogContainer()
    {
        // Old slot objects are destroyed and one slot per treelog is created with an amount of 1,
        // then wired for gamepad navigation.
        GUIItemSlots = new List<GUIItemSlot>();
        Utils.DestroyChildrenOf(m_TreelogContainer.Content, null);

        for (int n = 0; n < m_Sawmill.GetTreelogsCount(); n++)
        {
            GUIItemSlot slot = Instantiate(m_TreelogContainer.GUIItemSlotPrefab, m_TreelogContainer.Content);

            WoodworkItem wwi = m_Sawmill.GetWoodworkItem(n);

            slot.Initialize(wwi, 1);
            GUIItemSlots.Add(slot);
        }
        
        ControllerSupport.MakeListControllerFriendly(GUIItemSlots);
    }

    #endregion

    #region SERVICES

    private void SetServices()
    {
        for (SawmillShop.Services service = SawmillShop.Services.CutToPlanks; (int)service < 2; ++service)
        {
            // The key is "Sawmill_" plus the enum name, e.g. "Sawmill_CutToPlanks".
            m_ServiceNames[(int)service].text = LocalizedTexts.Get("Sawmill_" + service);   // there's 1 per lang + 1 per service
            m_ServicePrices[(int)service].text = "" + m_Sawmill.GetServicePrice(service);
        }
    }

    private void ShowServices(bool show)
    {
        m_Services.SetActive(show);
    }

    #endregion


    #region ITEM GO TO SAWMILL

    /// <summary>
    /// Only items with a WoodworkItem component are handled, and only after CanPlayerAffordService
    /// passes. The slots are unlinked before FillTreeLogContainer destroys them, then relinked and
    /// option button 0 is reset. The price is charged after ApplyService as a negative change, e.g.
    /// a price of 5 calls ChangeMoneyViaGameMechanic(-5). Returns true only when a service was
    /// applied; a non-wood item, another slot, or too little money (which makes the player speak a
    /// line) returns false.
    /// </summary>
    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
    {
        int cost = 0;

        if (slotDroppedOn == m_CutToPlanksSlot)
        {
            WoodworkItem wwItem = item.GetComponent<WoodworkItem>();

            if (wwItem != null)
            {
                if (m_Sawmill.CanPlayerAffordService(SawmillShop.Services.CutToPlanks))
                {
                    GUIManager.Instance.Inventory.LinkExternalItemSlots(null);
                    SendInfoAnalytics.Instance.AddToLogsProcessedInSawmill(1);

                    m_Sawmill.ApplyService(wwItem, SawmillShop.Services.CutToPlanks);
                    cost = m_Sawmill.GetServicePrice(SawmillShop.Services.CutToPlanks);

                    Player.Instance.ChangeMoneyViaGameMechanic(-cost);
                    FillTreeLogContainer();
                    GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);
                    GUIManager.Instance.Inventory.SetOptionButton(0, true, "Sawmill_ShowEQ", ShowEQ);
                    TryTooKeepAnySelection();

                    return true;
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Sawmill_CannotAfford");
                }
            }
        }
        else if (slotDroppedOn == m_CutToLogsSlot)
        {
            WoodworkItem wwItem = item.GetComponent<WoodworkItem>();

            if (wwItem != null)
            {
                if (m_Sawmill.CanPlayerAffordService(SawmillShop.Services.CutToLogs))
                {
                    GUIManager.Instance.Inventory.LinkExternalItemSlots(null);
                    SendInfoAnalytics.Instance.AddToLogsProcessedInSawmill(1);

                    m_Sawmill.ApplyService(wwItem, SawmillShop.Services.CutToLogs);
                    cost = m_Sawmill.GetServicePrice(SawmillShop.Services.CutToLogs);

                    Player.Instance.ChangeMoneyViaGameMechanic(-cost);
                    FillTreeLogContainer();
                    GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);
                    GUIManager.Instance.Inventory.SetOptionButton(0, true, "Sawmill_ShowEQ", ShowEQ);
                    TryTooKeepAnySelection();

                    return true;
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Sawmill_CannotAfford");
                }
            }
        }

        return false;
    }

    public bool CanAddItem(ItemContainer sourceContainer)
    {
        return true;
    }

    #endregion

    /// <summary>
    /// Forwards to the shop, then repeats the unlink, rebuild and relink sequence so the inventory
    /// never keeps slots that were just destroyed.
    /// </summary>
    public void OnWoodworkItemDestroyed(WoodworkItem wwi)
    {
        m_Sawmill.OnWoodworkItemDestroyed(wwi);

        GUIManager.Instance.Inventory.LinkExternalItemSlots(null);   // unlink
        FillTreeLogContainer();
        GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);
        GUIManager.Instance.Inventory.SetOptionButton(0, true, "Sawmill_ShowEQ", ShowEQ);

        TryTooKeepAnySelection();
    }

    /// <summary>
    /// Only for controllers: with no treelogs left focus goes to the bottom option button,
    /// otherwise to the first external slot, so focus does not stay on a destroyed slot.
    /// </summary>
    private void TryTooKeepAnySelection()
    {
        if (ControllerSupport.Instance.IsActive())
        {
            if (GUIItemSlots.Count == 0)
            {
                GUIManager.Instance.Inventory.SelectBottomOptionButton();
            }
            else
            {
                GUIManager.Instance.Inventory.SelectFirstExternalSlot();
            }
        }
    }


    #region ITEM INFO

    /// <summary>
    /// With a controller the selected UI object is used; with a mouse every UI element under the
    /// cursor is raycast and the first result carrying a GUIItemSlot wins.
    /// </summary>
    protected void CheckForHoveredGuiItemSlot()
    {
        m_HoveredSlot = null;

        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                GUIItemSlot slot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();

                if (slot)
                {
                    m_HoveredSlot = slot;
                }
            }
        }
        else
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.pointerId = -1; //we must define pointerId to get the right result from the EventSystem
            eventData.position = Input.mousePosition; //set pointer position
            List<RaycastResult> results = new List<RaycastResult>(); //create a list to reveive all results
            EventSystem.current.RaycastAll(eventData, results); //raycast using the graphic raycaster and mouse click position

            for (int n = 0; n < results.Count; n++)
            {
                GUIItemSlot slot = results[n].gameObject.GetComponent<GUIItemSlot>();
                if (slot)
                {
                    m_HoveredSlot = slot;
                    break;
                }
            }
        }
    }

    #endregion

    #region CONTEXT MENU CALLBACKS

    /// <summary>
    /// Routes a context-menu choice through the same path as a drop on the planks slot, using
    /// amount 1 and the container of the window the slot sits in.
    /// </summary>
    private void OnCutToPlanksAttempt(GUIItemSlot slot)
    {
        if (slot != null)
        {
            OnItemAdded(slot.Item, 1, slot.GetComponentInParent<GUIContainerWindow>().ItemContainer, m_CutToPlanksSlot);
        }
    }

    private void OnCutToLogsAttempt(GUIItemSlot slot)
    {
        if (slot != null)
        {
            OnItemAdded(slot.Item, 1, slot.GetComponentInParent<GUIContainerWindow>().ItemContainer, m_CutToLogsSlot);
        }
    }

    #endregion

    /// <summary>
    /// Only player slots get info: woodwork items show their sell value scaled by the shop's sell
    /// factor, other items the shop's buy price. A hovered sawmill slot leaves the info untouched.
    /// </summary>
    private void RefreshItemInfo()
    {
        if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
        {
            _guiItemInfo.SetBuyInfo(false, 0);
            return;
        }

        ItemData data = m_HoveredSlot.Item.ItemData;

        if (!IsMySlot(m_HoveredSlot))   // it's player stuff
        {
            _guiItemInfo.SetWithItemData(m_HoveredSlot, null, false, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, true, 1);

            WoodworkItem wwItem = m_HoveredSlot.Item.GetComponent<WoodworkItem>();
            if (wwItem != null)
            {
                _guiItemInfo.SetBuyInfo(true, wwItem.GetSellValue(m_Sawmill.GetSellFactor()));
                return;
            }

            _guiItemInfo.SetBuyInfo(true, m_Sawmill.GetBuyPrice(data));
        }
    }

    private bool IsMySlot(GUIItemSlot slot)
    {
        return slot.GetComponentInParent<GUIContainerWindow>() == m_TreelogContainer;
    }

    private void OnContextMenuClosed()
    {
        // In the inventory view no focus is restored; only the treelog view reselects after the
        // menu closes.
        if (GUIManager.Instance.Inventory.IsMainVisible())
        {
            return;
        }

        TryTooKeepAnySelection();
    }

    private void OnGamepadCancel()
    {
        // Cancel closes the window only when neither the context menu nor the amount slider is
        // open.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }
}
