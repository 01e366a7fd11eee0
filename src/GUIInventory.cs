/*
 * Runs the player's backpack window. It fills the base container grid from the player's backpack
 * and shows the equipped item, the quick bar, carried weight, money, age, date, time and a
 * morality marker, and its buttons open other windows. Open subscribes to gamepad, controller and
 * context-menu events and Close removes the same handlers, so the two must stay paired. Each frame
 * Update finds the slot under the mouse or the gamepad selection and passes it through
 * m_HoveredSlot to RefreshItemInfo, which fills the shared item info panel. Every Refresh rebuilds
 * the controller links between the grid, the equipped slot, the option buttons and any linked
 * external slots. The quick bar contents are saved and loaded as a colon-separated list of item
 * data names.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using RootMotion.FinalIK;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System;

/// <summary>
/// Acts as the save handler for the quick bar through SaveInformation, LoadInformation and
/// PostLoad, and as a controller navigation window whose OnBackAction, OnActivated, OnDeactivated
/// and OnItemTransferAttempt are stubs.
/// </summary>
public class GUIInventory : GUIContainerWindow, ISaveManager, IControllerNavigationWindow
{
    // --------
    [SerializeField] GameObject m_EquippedSlotParent;
    /// <summary>
    /// Shows Inventory.EquippedItem. Its navigation element becomes the right-hand neighbour of the
    /// grid's right column in SetupControllerNavigation.
    /// </summary>
    [SerializeField] GUIItemSlot m_EquippedSlot;
    /// <summary>
    /// The array order is the save order: entry i of the saved string belongs to slot i.
    /// </summary>
    [SerializeField] GUIQuickItemSlot[] m_QuickBarSlots;
    /// <summary>
    /// Receives focus when quick access setup starts from the item context menu.
    /// </summary>
    [SerializeField] GUIQuickItemSlot m_FirstQuickSlot;
    /// <summary>
    /// Needs a child named "Stats" with a text component, looked up in Initialize and written in
    /// Refresh.
    /// </summary>
    [SerializeField] GameObject m_CarriedWeight;
    [SerializeField] TextMeshProUGUI m_Date;
    [SerializeField] TextMeshProUGUI m_Time;
    [SerializeField] TextMeshProUGUI m_Money;
    [SerializeField] TextMeshProUGUI m_Age;
    [Tooltip("This will be hidden in some modes (shops for example)")]
    [SerializeField] GameObject[] m_MainElements;
    // --------
    [Header("Buttons")]
    [SerializeField] GameObject m_SleepHereAndNow;
    [SerializeField] GameObject m_Map;
    [SerializeField] GameObject m_Journal;
    [SerializeField] GameObject _build;
    [SerializeField] GameObject _market;
    [SerializeField] GameObject m_Clothing;
    /// <summary>
    /// Needs at least two entries, because indices 0 and 1 are used directly. When both are shown,
    /// index 0 is the lower one: it links up to index 1.
    /// </summary>
    [SerializeField] GameObject[] m_OptionButtons;
    /// <summary>
    /// Its selection index is cast straight to ItemFilter, so the selector's option order must
    /// match the enum order.
    /// </summary>
    [SerializeField] GUIMultiSelector m_ItemFilter;
    // --------
    [Header("")]
    [SerializeField] GUIShop _guiShop;
    /// <summary>
    /// Moved horizontally in Refresh. The width of its parent sets the range of travel.
    /// </summary>
    [SerializeField] RectTransform m_rtMoralityMarker;
    [SerializeField] GameObject m_Morality;
    [SerializeField] GameObject m_MoralityBkg;
    /// <summary>
    /// Shown only when m_sHighlightHelpID equals "Morality".
    /// </summary>
    [SerializeField] GameObject m_MoralityHint;
    /// <summary>
    /// Set in Initialize, so it is null until the first Open. Close checks it before use.
    /// </summary>
    Inventory m_Inventory;
    TextMeshProUGUI m_uiCarriedWeightStats;
    [Header("Item info")]
    [SerializeField] Vector2 _posForItemInfo;
    [SerializeField] Vector2 _pivotItemInfo;
    [SerializeField] Vector2 _minAnchorsInfo;
    [SerializeField] Vector2 _maxAnchorsInfo;
    [Header("")]
    [SerializeField] GameObject _stateInfo;
    /// <summary>
    /// Recomputed every frame by CheckForHoveredGuiItemSlot. It may be a slot from another window,
    /// not only this grid.
    /// </summary>
    GUIItemSlot m_HoveredSlot = null;
    // ----------------------
    private float m_fMoralityBarWidth = 100.0f;
    /// <summary>
    /// While true, Open returns at once and does nothing.
    /// </summary>
    public static bool ms_bLocked = false;
    public System.ValueTuple<int, int> LoadedSeasonID { get; set; } = (-1, -1); // guard for multiple load calls
    /// <summary>
    /// True while the shoulder buttons are walking the Journal, Map, Build and Market buttons
    /// instead of the slot grid.
    /// </summary>
    bool m_bNavigatingButtons = false;
    private ControllerNavigationElement m_cneJournal = null;
    private ControllerNavigationElement m_cneMap = null;
    private ControllerNavigationElement m_cneBuild = null;
    private ControllerNavigationElement m_cneMarket = null;
    /// <summary>
    /// Raw right-stick reading for the current frame.
    /// </summary>
    private float m_fTempAxis = 0;
    /// <summary>
    /// The latched stick direction. It holds the last reading beyond ±0.9 until the stick returns
    /// near centre.
    /// </summary>
    private float m_fRightAxisValue = 0;
    /// <summary>
    /// Item data remembered on a gamepad confirm. OnContextMenuClosed uses it to put focus back on
    /// a matching slot, and quick access setup uses it as the item to assign.
    /// </summary>
    private ItemData m_ItemDataToReselect = null;
    /// <summary>
    /// While true, confirm assigns m_ItemDataToReselect to the selected quick slot, and cancel
    /// leaves this mode.
    /// </summary>
    private bool m_bQuickAccessSetupMode = false;
    /// <summary>
    /// Reset to empty every frame in CheckForHoveredGuiItemSlot and compared against "Morality" in
    /// RefreshItemInfo.
    /// </summary>
    private string m_sHighlightHelpID = "";
    /// <summary>
    /// Slots from another window added to this window's navigation. The list is kept so the next
    /// link call can remove them again.
    /// </summary>
    private List<GUIItemSlot> m_ExternalItemSlots = null;
    /// <summary>
    /// Besides blocking sleep here, OnBuild and OnClothing also read this flag through GUIManager's
    /// Inventory.
    /// </summary>
    public bool LockSleepHere { get; set; } = false;

    void Start()
    {
        // The four buttons must each carry a ControllerNavigationElement. The bumper handlers
        // select these cached elements.
        m_cneJournal = m_Journal.GetComponent<ControllerNavigationElement>();
        m_cneMap = m_Map.GetComponent<ControllerNavigationElement>();
        m_cneBuild = _build.GetComponent<ControllerNavigationElement>();
        m_cneMarket = _market.GetComponent<ControllerNavigationElement>();
    }

    /// <summary>
    /// Ignores all three arguments and always binds the window to the player's backpack container
    /// and its name.
    /// </summary>
    public override void Initialize(ItemContainer itemContainer = null, string containerName = "", string lvl = "")
    {
        base.Initialize(Player.Instance.Inventory.Backpack.ItemContainer, Player.Instance.Inventory.Backpack.ItemData.Name);
        m_Inventory = Player.Instance.Inventory;
        m_uiCarriedWeightStats = m_CarriedWeight.transform.Find("Stats").GetComponent<TextMeshProUGUI>();
        m_SleepHereAndNow.SetActive(true);
        m_Map.SetActive(true);
        m_Journal.SetActive(true);
        // Build is made active here and then set again by the version flag, so the later call
        // decides its final state.
        _build.SetActive(true);
        _market.SetActive(true);
        m_Clothing.SetActive(true);
        // With no hovered slot yet, this clears the item info panel.
        RefreshItemInfo();
        // Example: a parent 300 wide gives 150, so a normalized morality of 1 places the marker
        // 150 to the right of its anchor.
        m_fMoralityBarWidth = m_rtMoralityMarker.transform.parent.GetComponent<RectTransform>().rect.width * 0.5f;
        _build.SetActive(Version.Instance.GetVersionData.EnableBuildingSystem);
        // Both option buttons start hidden. Callers show them with SetOptionButton after the
        // window opens.
        SetOptionButton(0, false, "", null);
        SetOptionButton(1, false, "", null);
        SetMainVisibility(true);
    }

    public override void StartInit()
    {
        base.StartInit();
        // The filter handler is added here rather than in Open, so reopening the window does not
        // add it again.
        m_ItemFilter.OnClickedEvent += OnItemFilterClicked;
    }

    void Update()
    {
        // Escape or the EQ action closes the clothing panel first if it is open. Only a press with
        // clothing closed shuts the whole window.
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            if (GUIManager.Instance.GUIClothing.IsOpened)
            {
                CloseClothingOnly();
            }
            else
            {
                Close();
            }
        }
        // Must run before RefreshItemInfo, which reads the m_HoveredSlot chosen here.
        CheckForHoveredGuiItemSlot();
        RefreshItemInfo();
        RefreshTime();

        if (ControllerSupport.Instance.IsActive())
        {
            // The Y transfer needs a second navigation target. Without NavTarget the button is
            // ignored.
            if (NavTarget != null && ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_Y))
                OnGamepadY();
            m_fTempAxis = Input.GetAxis("Gamepad_R_H");
            // Pushing past ±0.9 latches the direction. Readings between 0.2 and 0.9 in size change
            // nothing, so a half-push neither latches nor fires.
            if (m_fTempAxis < -0.9f || m_fTempAxis > 0.9f)
            {
                m_fRightAxisValue = m_fTempAxis;
            }
            else if (m_fTempAxis > -0.2f && m_fTempAxis < 0.2f)
            {
                // Example: the stick goes to 0.95, so 0.95 is latched. When it is released to 0.1,
                // OnGamepadRT fires once and the latch clears, so each flick moves the filter by
                // one step.
                if (m_fRightAxisValue < -0.1f)
                {
                    OnGamepadLT();
                    m_fRightAxisValue = 0.0f;
                }
                else if (m_fRightAxisValue > 0.1f)
                {
                    OnGamepadRT();
                    m_fRightAxisValue = 0.0f;
                }
            }
        }
    }

    public override void Open()
    {
        // A locked inventory skips everything, including the event subscriptions below.
        if (ms_bLocked) return;
        base.Open();
        // Initialize must run before Refresh, because Refresh uses m_Inventory and the
        // carried-weight text it sets up.
        Initialize();
        Refresh();
        RefreshQuickBar(null);
        RefreshBindings();
        nl.OnActivated();
        ControllerSupport.Instance.SetDPadBlockedForFocus(true);

        // Handlers are added on every Open and removed in Close. An Open without a matching Close
        // would leave them registered twice.
        ControllerSupport.Instance.OnConfirmActionEvent += OnGamepadConfirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
        ControllerSupport.Instance.OnRightBumperActionEvent += OnGamepadRightBumper;
        ControllerSupport.Instance.OnLeftBumperActionEvent += OnGamepadLeftBumper;
        ControllerSupport.Instance.OnActivatedEvent += RefreshBindings;
        ControllerSupport.Instance.OnDeactivatedEvent += RefreshBindings;
        ControllerSupport.Instance.OnRightActionEvent += OnGamepadRight;
        GUIItemContextMenu.Instance.OnQuickAccessEvent += OnQuickAccessSetup;
        GUIManager.Instance.GUIItemContextMenu.OnCloseEvent += OnContextMenuClosed;
        // Sneaking is blocked while the window is open. Close clears the block.
        Player.Instance.InputBasedMovementController.SetSneakingBlocked = true;
        SetupControllerNavigation();
    }

    public override void Close()
    {
        // Every singleton and m_Inventory is checked before use, so Close still runs when they are
        // missing.
        base.Close();
        _stateInfo.SetActive(false);
        _guiItemInfo.SetTransferInfo(false);
        _guiItemInfo.Close();
        // Restores the equipped slot and the item holder that OnClothing hides.
        ShowEquippedSlot(true);
        if (m_Inventory)
            m_Inventory.ItemHolder.gameObject.SetActive(true);
        if (GUIItemContextMenu.Instance != null && GUIItemContextMenu.Instance.IsOpened)
            GUIItemContextMenu.Instance.Close();
        if (nl)
            nl.OnDeactivated();
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.SetDPadBlockedForFocus(false);
            ControllerSupport.Instance.OnConfirmActionEvent -= OnGamepadConfirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
            ControllerSupport.Instance.OnRightBumperActionEvent -= OnGamepadRightBumper;
            ControllerSupport.Instance.OnLeftBumperActionEvent -= OnGamepadLeftBumper;
            ControllerSupport.Instance.OnActivatedEvent -= RefreshBindings;
            ControllerSupport.Instance.OnDeactivatedEvent -= RefreshBindings;
            ControllerSupport.Instance.OnRightActionEvent -= OnGamepadRight;
            if (GUIItemContextMenu.Instance)
                GUIItemContextMenu.Instance.OnQuickAccessEvent -= OnQuickAccessSetup;
            if (GUIManager.Instance)
                GUIManager.Instance.GUIItemContextMenu.OnCloseEvent -= OnContextMenuClosed;
            // The option buttons are hidden only inside the ControllerSupport branch.
            SetOptionButton(0, false, "", null);
            SetOptionButton(1, false, "", null);
        }
        if (Player.Instance)
        {
            Player.Instance.InputBasedMovementController.SetSneakingBlocked = false;
        }
        // Leaving the window clears quick access mode, the selection, NavTarget and
        // shoulder-button navigation, so the next Open starts from the grid.
        ClearQuickAccessSetupMode();
        if (nl)
            nl.ClearAllSelections();
        NavTarget = null;
        m_bNavigatingButtons = false;
    }

    public override void Refresh()
    {
        base.Refresh();
        Item equipped = m_Inventory.EquippedItem;
        m_EquippedSlot.Initialize(equipped);
        // The inventory is refreshed before its weight stats are read, so the text matches the
        // current contents.
        m_Inventory.Refresh();
        m_uiCarriedWeightStats.text = m_Inventory.GetWeightStats();
        // The weight text turns red when IsOverBurden reports the player is over the limit.
        m_uiCarriedWeightStats.color = m_Inventory.IsOverBurden() ? Color.red : Color.white;
        RefreshTime();
        m_Money.text = Utils.IntToStringWithSpaces(Player.Instance.GetMoney);
        m_Age.text = LocalizedTexts.Get("Age") + ": " + Player.Instance.Physiology.Age;
        // The marker's x position is the normalized morality level times half the bar width.
        m_rtMoralityMarker.anchoredPosition = Vector3.right * MoralitySystem.Instance.GetMoralityLevelNorm() * m_fMoralityBarWidth;
        RefreshQuickBar(null);
        // Slot contents may have changed, so the navigation links that depend on which slots are
        // empty are rebuilt.
        SetupControllerNavigation();
    }

    /// <summary>
    /// Assumes the grid has 5 columns. Every slot in the right column (indices 4, 9, 14 and so on)
    /// points right to the equipped slot. The equipped slot points left to index 4 if that slot
    /// holds an item; otherwise it points to the nearest filled slot searching back from index 4.
    /// </summary>
    private void SetupControllerNavigation()
    {
        var navEQSlot = m_EquippedSlot.GetComponent<ControllerNavigationElement>();

        // Left-most slot navigation
        int iLeftColNum = 5;
        ControllerNavigationElement nav = null;

        navEQSlot.m_NextLeft = null;

        // Index 4 is the end of the top row. Its emptiness alone decides the first choice for the
        // equipped slot's left link.
        for (int i = iLeftColNum - 1; i < GUIItemSlots.Count; i += iLeftColNum)
        {
            nav = GUIItemSlots[i].GetComponent<ControllerNavigationElement>();
            nav.m_NextRight = navEQSlot;
            if (i == iLeftColNum - 1)
            {
                if (!GUIItemSlots[i].IsEmpty)
                    navEQSlot.m_NextLeft = nav;
            }
        }
        if (navEQSlot.m_NextLeft == null)
        {
            int iStart = iLeftColNum - 1;
            // Example: with 3 slots the search starts at index 2. If slot 2 is empty and slot 1
            // holds an item, the equipped slot links left to slot 1. If all are empty the left
            // link stays null.
            if (iStart >= GUIItemSlots.Count) { iStart = GUIItemSlots.Count - 1; }
            for (int i = iStart; i >= 0; i--)
            {
                if (!GUIItemSlots[i].IsEmpty)
                {
                    navEQSlot.m_NextLeft = GUIItemSlots[i].GetComponent<ControllerNavigationElement>();
                    break;
                }
            }
        }

        // Right-most slot navigation
        for (int i = (GUIItemSlots.Count - 1); i >= 0; i--)
        {
            // The last filled slot in the grid also points right to the equipped slot, even when
            // it is not in the right column.
            if (!GUIItemSlots[i].IsEmpty)
            {
                GUIItemSlots[i].GetComponent<ControllerNavigationElement>().m_NextRight = navEQSlot;
                break;
            }
        }

        // The equipped slot is made interactable on every rebuild so the links above can reach it.
        navEQSlot.GetComponent<Selectable>().interactable = true;
        nl.RefreshElements();

        var first = nl.GetSelectedSelectable();
        // If the selection sits on an object that is now inactive, for example after filtering,
        // focus moves to the first grid slot.
        if (first != null && !first.gameObject.activeSelf)
        {
            nl.ClearAllSelections();
            if (GUIItemSlots.Count > 0)
                nl.Select(GUIItemSlots[0].GetComponent<ControllerNavigationElement>());
        }
        // Links from the grid's top row to the option buttons depend on the slot list, so they are
        // redone after it changes.
        RefreshOptionButtons();
    }

    private void RefreshTime()
    {
        // Called from Update every frame and again in Refresh.
        m_Date.text = TimeController.Instance.GetCurrentDateName();
        m_Time.text = TimeController.Instance.GetCurrentTimeName();
    }

    /// <summary>
    /// When refreshed is given, every other quick slot holding the same item data is cleared, so a
    /// newly assigned item leaves its old quick slot. Each slot is then marked available if its
    /// item is equipped or the backpack holds at least one. Empty slots are marked unavailable.
    /// </summary>
    public void RefreshQuickBar(GUIQuickItemSlot refreshed)
    {
        if (refreshed)
        {
            foreach (var slot in this.m_QuickBarSlots)
            {
                if (slot != refreshed)
                {
                    if (slot.GetData() == refreshed.GetData())
                    {
                        slot.SetItemData(null, true);
                        GUIQuickItems.Instance.Refresh();
                    }
                }
            }
        }
        foreach (var slot in m_QuickBarSlots)
        {
            var data = slot.GetData();
            if (data == null)
            {
                slot.SetItemAvailable(false);
                continue;
            }
            slot.SetItemAvailable(m_Inventory.IsItemEquipped(data) || m_Inventory.GetNumberOfItemsInBackpack(data) > 0);
        }
    }

    public override void RefreshBindings()
    {
        // Rebuilds the Map, Journal and Build labels. Without an active controller, each label is
        // followed by the primary key's name in parentheses. Open calls this, and so do the
        // controller activated and deactivated events.
        var texts = m_Map.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var text in texts)
        {
            text.text = LocalizedTexts.Get("Map");
            if (!ControllerSupport.Instance.IsActive())
                text.text = text.text + " (" + LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Map).m_iPrimary) + ")";
        }
        var textsJ = m_Journal.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var text in textsJ)
        {
            text.text = LocalizedTexts.Get("Journal");
            if (!ControllerSupport.Instance.IsActive())
                text.text = text.text + " (" + LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Journal).m_iPrimary) + ")";
        }
        var textsB = _build.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var text in textsB)
        {
            text.text = LocalizedTexts.Get("BuildEQ");
            if (!ControllerSupport.Instance.IsActive())
                text.text = text.text + " (" + LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Build).m_iPrimary) + ")";
        }
    }

    /// <summary>
    /// Dims to 0.3 alpha the items the shop does not accept as proper wares. Filled slots the shop
    /// takes stay at full alpha.
    /// </summary>
    public void RefreshBy(Shop shop)
    {
        foreach (var slot in GUIItemSlots)
        {
            // empty slots already have white icons
            if (slot.Item != null)
                slot.SetIconAlpha(shop.IsProperWare(slot.Item.ItemData) ? 1.0f : 0.3f);
        }
    }

    /// <summary>
    /// Same dimming as the shop version, based on Workshop.IsProperItem for each filled slot.
    /// </summary>
    public void RefreshBy(Workshop ws)
    {
        foreach (var slot in GUIItemSlots)
        {
            // empty slots already have white icons
            if (slot.Item != null)
                slot.SetIconAlpha(ws.IsProperItem(slot.Item) ? 1.0f : 0.3f);
        }
    }

    /// <summary>
    /// Undoes the dimming of both RefreshBy overloads by setting every filled slot back to full
    /// alpha.
    /// </summary>
    public void ResetoreDefaultIconsAlpha()
    {
        foreach (var slot in GUIItemSlots)
        {
            // empty slots already have white icons
            if (slot.Item != null)
                slot.SetIconAlpha(1.0f);
        }
    }

    /// <summary>
    /// With a controller, the hovered slot is the selected object's GUIItemSlot. With a mouse, it
    /// is the first UI raycast hit under the cursor that carries a GUIItemSlot. Either way the slot
    /// may belong to another window.
    /// </summary>
    private void CheckForHoveredGuiItemSlot()
    {
        m_HoveredSlot = null;
        m_sHighlightHelpID = "";
        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                var slotCurrent = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();
                if (slotCurrent)
                    m_HoveredSlot = slotCurrent;
            }
        }
        else
        {
            // Id -1 is the left mouse button's pointer id in Unity's event system.
            PointerEventData pointerData = new(EventSystem.current)
            {
                pointerId = -1
            };
            pointerData.position = Input.mousePosition;
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raycastResults);

            // I hope first will be the closest
            for (int i = 0; i < raycastResults.Count; ++i)
            {
                var slot = raycastResults[i].gameObject.GetComponent<GUIItemSlot>();
                if (slot)
                {
                    m_HoveredSlot = slot;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Called every frame. Transfer info is cleared first and then set again only by branches that
    /// want it, so it never lingers from an earlier hover.
    /// </summary>
    private void RefreshItemInfo()
    {
        _guiItemInfo.SetTransferInfo(false);
        if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
        {
            // An empty or missing hovered slot clears the panel.
            _guiItemInfo.SetWithItemData(null, null, false, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
        }
        else
        {
            Shop shop = null;
            var itemData = m_HoveredSlot.Item.ItemData;
            // While a shop is open, any hovered item first gets the shop's sell price. For
            // backpack slots this is then replaced below, depending on whether the item is a
            // proper ware.
            if (_guiShop.IsOpened)
            {
                shop = _guiShop.GetShop;
                // set sell info regardless of proper ware to let player know this Shop buys junk with low price
                _guiItemInfo.SetSellInfo(true, shop.GetSellPrice(itemData));
            }
            else
            {
                _guiItemInfo.SetSellInfo(false);
            }

            // Backpack slot: the info uses this window's container.
            if (IsMySlot(m_HoveredSlot))
            {
                _guiItemInfo.SetWithItemData(m_HoveredSlot, ItemContainer, true, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
                _guiItemInfo.SetRelationsHint(false);
                if (shop != null)
                {
                    if (shop.IsProperWare(itemData))
                    {
                        _guiItemInfo.SetSellInfo(true, shop.GetSellPrice(itemData));
                    }
                    else
                    {
                        // Wares the shop does not take keep the sell row with price 0.
                        _guiItemInfo.SetSellInfo(false, 0);
                    }
                }
                else
                {
                    _guiItemInfo.SetSellInfo(false);
                    // Without a shop, the transfer hint shows only when a controller is active and
                    // there is a second window to transfer into.
                    _guiItemInfo.SetTransferInfo(NavTarget != null && ControllerSupport.Instance.IsActive());
                }
            }
            else if (shop == null)
            {
                // for now only GUICracker for OneSlotItems, Campfire for potions mixing container, GUIChest and GUIBag for other containers
                var slotWindow = m_HoveredSlot.GetComponentInParent<GUIContainerWindow>();
                // A slot from another window with no shop open uses that window's own container,
                // so the panel reflects where the item really is.
                if (slotWindow != null)
                {
                    _guiItemInfo.SetWithItemData(m_HoveredSlot, slotWindow.ItemContainer, true, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
                    _guiItemInfo.SetRelationsHint(false);
                    _guiItemInfo.SetTransferInfo(true);
                }
                else
                {
                    // if slot exists but does not belong to any GUIContainerWindow, use its SingleSlotItem's ItemContainer or SingleSlotItem itself
                    var owner = m_HoveredSlot.SingleSlotItem;
                    // With no owning single-slot item, the slot's mode picks the container. For
                    // OneSlotItem slots, the food container's per-slot container is used only when
                    // both it and its animal food container exist; otherwise only the transfer
                    // hint is set.
                    if (owner == null)
                    {
                        if (m_HoveredSlot.m_iMode == GUIItemSlot.Mode.OneSlotItem)
                        {
                            _guiItemInfo.SetTransferInfo(true);
                            // for GUIItemSlots which contain food for three animals we have to set the particular ItemContainer involved
                            var foodContainer = m_HoveredSlot.GetGUIAnimalFoodContainer;
                            if (foodContainer != null && foodContainer.GetAnimalFoodContainer != null)
                            {
                                var itemContainer = foodContainer.GetItemContainerBySlot(m_HoveredSlot);
                                _guiItemInfo.SetWithItemData(m_HoveredSlot, itemContainer, true, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
                                _guiItemInfo.SetRelationsHint(false);
                            }
                        }
                        else if (m_HoveredSlot.m_iMode == GUIItemSlot.Mode.ClothingItem)
                        {
                            // add container here for now
                            _guiItemInfo.SetWithItemData(m_HoveredSlot, ItemContainer, true, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
                            _guiItemInfo.SetRelationsHint(false);
                            _guiItemInfo.SetTransferInfo(true);
                        }
                    }
                    else if (owner.ItemContainer != null)
                    {
                        // An owner with its own ItemContainer supplies it directly. Otherwise the
                        // owner resolves the container for this slot.
                        _guiItemInfo.SetWithItemData(m_HoveredSlot, owner.ItemContainer, true, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
                        _guiItemInfo.SetRelationsHint(false);
                        _guiItemInfo.SetTransferInfo(true);
                    }
                    else
                    {
                        // for GUIItemSlots which contain food for three animals we have to set the particular ItemContainer involved
                        _guiItemInfo.SetWithItemData(m_HoveredSlot, owner.GetItemContainerBySlot(m_HoveredSlot), true, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, false, 0);
                        _guiItemInfo.SetRelationsHint(false);
                        _guiItemInfo.SetTransferInfo(true);
                    }
                }
            }
        }
        // Updated on every call, even when the hovered slot is empty.
        m_MoralityHint.SetActive(m_sHighlightHelpID == "Morality");
    }

    public void OnSleepHereAndNow()
    {
        // The lock is checked before the ground check, so a locked spot always gets the lock line
        // even while airborne.
        if (LockSleepHere)
        {
            Player.Instance.SpeakAbility.Speak("CantSleepHereAndNow");
            return;
        }
        if (!Player.Instance.InputBasedMovementController.IsGrounded)
        {
            Player.Instance.SpeakAbility.Speak("Cant_Sleep_Fire_Day");
            return;
        }
        // Sleep is forced as the player's activity before the window closes.
        Player.Instance.ForceSetActivity(typeof(SleepingActivity), null);
        Close();
    }

    public void OnMarket()
    {
        // Gated by the map's lock. All windows close before the market info opens.
        if (!GUIManager.Instance.Map.IsLocked())
        {
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.GUIMarketInfoEQ.Open();
        }
    }

    public void OnMap()
    {
        // Sets the map to player mode before opening it, after every other window has closed.
        if (!GUIManager.Instance.Map.IsLocked())
        {
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.Map.SetMode(GUIMap.Mode.PlayerMap);
            GUIManager.Instance.Map.Open();
        }
    }

    public void OnJournal()
    {
        // Blocked while QuestManager reports it is locked.
        if (!QuestManager.Instance.IsLocked())
        {
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.GUIQuestLog.Open();
        }
    }

    public void OnBuild()
    {
        // An active building activity is ended before the lock checks, so it ends even when the
        // building window then stays closed.
        var playerBuilding = Player.Instance.GetComponent<BuildingActivity>();
        if (playerBuilding)
            playerBuilding.EndActivity();

        if (!GUIManager.Instance.GUIBuilding.GetLocked && !GUIManager.Instance.Inventory.LockSleepHere)
        {
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.GUIBuilding.Open();
        }
    }

    /// <summary>
    /// Toggles the clothing panel. A second press only closes clothing and leaves the inventory
    /// open.
    /// </summary>
    public void OnClothing()
    {
        if (GUIManager.Instance.GUIClothing.IsOpened)
        {
            CloseClothingOnly();
            return;
        }
        if (GUIManager.Instance.Inventory.LockSleepHere)
        {
            return;
        }
        // Opening needs IsSpaceToActivate to pass. Otherwise the player speaks a no-space line and
        // nothing opens.
        if (Player.Instance.Clothing.IsSpaceToActivate())
        {
            // pressed with key, select first slot
            if (GUIItemSlots.Count > 0)
                nl.Select(GUIItemSlots[0].GetComponent<ControllerNavigationElement>());

            GUIManager.Instance.GUIClothing.Open();
            ShowEquippedSlot(false);
            m_Inventory.ItemHolder.gameObject.SetActive(false);
            // Zeroes the bend constraint weight on FinalIK chains 1 to 4, the arm and leg chains
            // of FullBodyBipedIK.
            var ikFullBody = Player.Instance.GetComponent<FullBodyBipedIK>();
            ikFullBody.solver.chain[1].bendConstraint.weight = 0;
            ikFullBody.solver.chain[2].bendConstraint.weight = 0;
            ikFullBody.solver.chain[3].bendConstraint.weight = 0;
            ikFullBody.solver.chain[4].bendConstraint.weight = 0;

            // The current activity is told another activity was forced, because opening clothing
            // interrupts it.
            if (Player.Instance.CurrentActivity)
                Player.Instance.CurrentActivity.OnOtherActivityForced();
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Clothing_NoSpace");
        }
    }

    /// <summary>
    /// Reverses the visibility changes OnClothing made while keeping the inventory window open.
    /// </summary>
    private void CloseClothingOnly()
    {
        GUIManager.Instance.GUIClothing.Close();
        ShowEquippedSlot(true);
        if (m_Inventory)
            m_Inventory.ItemHolder.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides all six buttons, not only sleep. Initialize turns them back on at the next Open.
    /// </summary>
    public void HideSleepButton()
    {
        m_SleepHereAndNow.SetActive(false);
        m_Map.SetActive(false);
        m_Journal.SetActive(false);
        _build.SetActive(false);
        _market.SetActive(false);
        m_Clothing.SetActive(false);
    }

    public void ShowEquippedSlot(bool bShow)
    {
        m_EquippedSlotParent.SetActive(bShow);
    }

    public void SetMoralityVisible(bool s)
    {
        m_Morality.SetActive(s);
    }

    /// <summary>
    /// Returns null for an empty quick slot. idx indexes m_QuickBarSlots directly.
    /// </summary>
    public ItemData GetQuickBarItemData(int idx)
    {
        return m_QuickBarSlots[idx].GetData();
    }

    public bool IsMoralityVisible()
    {
        return m_Morality.activeSelf;
    }

    public bool IsEquippedSlotVisible()
    {
        return m_EquippedSlotParent.activeSelf;
    }

    bool IsMySlot(GUIItemSlot slot)
    {
        // A slot is this window's own only when its nearest GUIContainerWindow ancestor is this
        // object.
        return slot.GetComponentInParent<GUIContainerWindow>() == this;
    }

    private void OnGamepadConfirm()
    {
        // While the amount slider is open, confirm belongs to it.
        if (GUIManager.Instance.GUIAmountSlider.IsOpened)
            return;

        if (m_bQuickAccessSetupMode)
        {
            // In setup mode the confirm assigns the remembered item to the selected quick slot. If
            // no quick slot is selected, the confirm is swallowed and setup mode stays on.
            for (int i = 0; i < m_QuickBarSlots.Length; i++)
            {
                if (m_QuickBarSlots[i].IsSelected())
                {
                    m_QuickBarSlots[i].SetItemData(m_ItemDataToReselect);
                    GUIQuickItems.Instance.Refresh();
                    ClearQuickAccessSetupMode();
                    OnContextMenuClosed();
                    return;
                }
            }
            return;
        }

        if (m_HoveredSlot)
        {
            m_HoveredSlot.OnGamepadConfirm();
            // Only backpack items are remembered, so the later reselect searches this grid for a
            // matching slot.
            if (m_HoveredSlot.Item && IsMySlot(m_HoveredSlot))
                m_ItemDataToReselect = m_HoveredSlot.Item.ItemData;
        }
    }

    private void OnGamepadCancel()
    {
        // Cancel first leaves quick access setup and restores focus. Only a later cancel can close
        // anything.
        if (m_bQuickAccessSetupMode)
        {
            ClearQuickAccessSetupMode();
            OnContextMenuClosed();
            return;
        }

        // With the context menu or amount slider open, cancel does nothing here. Otherwise it
        // closes clothing if open, else the window.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            if (GUIManager.Instance.GUIClothing.IsOpened)
            {
                CloseClothingOnly();
                return;
            }
            Close();
        }
    }

    /// <summary>
    /// The other window's navigation, such as an open container. Y transfers and the shoulder
    /// buttons move focus between it and nl.
    /// </summary>
    public ControllerNavigation NavTarget { get; set; }

    private void OnGamepadRight()
    {
        // Jumps to the equipped slot only when nothing is selected, setup mode is off, the slot is
        // shown and something is equipped.
        if (nl.enabled && !m_bQuickAccessSetupMode && nl.GetSelectedElement() == null && IsEquippedSlotVisible() && m_Inventory.EquippedItem)
            nl.Select(m_EquippedSlot.GetComponent<ControllerNavigationElement>());
    }

    private void OnGamepadUp()
    {
        // ScrollToSelected is invoked by name, so renaming it breaks this. The 0.2 second delay
        // lets the selection move first.
        Invoke("ScrollToSelected", 0.2f);
    }

    private void OnGamepadDown()
    {
        Invoke("ScrollToSelected", 0.2f);
    }

    /// <summary>
    /// With a NavTarget, the right bumper hands focus to it. Otherwise the first press enters
    /// button mode on Journal, and later presses step Journal, Map, Build, Market, stopping at
    /// Market.
    /// </summary>
    private void OnGamepadRightBumper()
    {
        if (nl.enabled)
        {
            if (NavTarget != null)
            {
                nl.OnDeactivated();
                NavTarget.OnActivated();
                return;
            }

            if (!m_bNavigatingButtons)
            {
                m_bNavigatingButtons = true;
                nl.Select(m_cneJournal);
                return;
            }
            if (m_cneJournal.IsSelected())
            {
                nl.Select(m_cneMap);
            }
            else if (m_cneMap.IsSelected())
            {
                nl.Select(m_cneBuild);
            }
            else if (m_cneBuild.IsSelected())
            {
                nl.Select(m_cneMarket);
            }
            return;
        }
    }

    /// <summary>
    /// Reverses the right bumper. From Journal it leaves button mode and returns to the grid.
    /// Whatever happened, nl is reactivated if it ended up disabled.
    /// </summary>
    private void OnGamepadLeftBumper()
    {
        // move focus back to EQ
        if (NavTarget != null)
        {
            NavTarget.OnDeactivated();
        }
        else if (m_bNavigatingButtons)
        {
            if (m_cneJournal.IsSelected())
            {
                m_bNavigatingButtons = false;
                nl.ClearAllSelections();
                nl.EnableNow();
            }
            else if (m_cneMap.IsSelected())
            {
                nl.Select(m_cneJournal);
            }
            else if (m_cneBuild.IsSelected())
            {
                nl.Select(m_cneMap);
            }
            else if (m_cneMarket.IsSelected())
            {
                nl.Select(m_cneBuild);
            }
        }
        if (!nl.enabled)
        {
            nl.OnActivated();
        }
    }

    private void OnGamepadY()
    {
        // Y is ignored while the seeder and the container window are both open and the seeder's
        // navigation is enabled.
        if (GUIManager.Instance.GUISeeder.IsOpened
            && GUIManager.Instance.GUIContainerWindow.IsOpened
            && GUIManager.Instance.GUISeeder.GetComponent<ControllerNavigation>().enabled)
        {
            return;
        }

        ControllerNavigation cnSource = null;
        ControllerNavigation cnTarget = null;
        // The source is whichever navigation is enabled, nl checked first. The other one becomes
        // the target. Update only calls this with NavTarget set.
        if (nl.enabled)
        {
            cnSource = nl;
            cnTarget = NavTarget;
        }
        else if (NavTarget.enabled)
        {
            cnSource = NavTarget;
            cnTarget = nl;
        }
        if (cnSource == null || cnTarget == null)
            return;

        ForceItemTransfer(cnSource, cnTarget);
    }

    /// <summary>
    /// The target navigation is asked for a slot matching the source slot. If it has none, its
    /// first selectable slot is used instead. A transfer happens only when a target slot is found.
    /// </summary>
    public void ForceItemTransfer(ControllerNavigation cnSource, ControllerNavigation cnTarget)
    {
        Selectable target = cnSource.GetSelectedSelectable();
        if (target != null)
        {
            var eqSlot = target.GetComponent<GUIItemSlot>();
            if (eqSlot != null)
            {
                var targetSlot = cnTarget.OnItemTransferAttempt(eqSlot);
                if (targetSlot == null)
                {
                    // there is no such slot available in another container, select first available then
                    target = cnTarget.GetFirstSelectable();
                    if (target != null)
                        targetSlot = target.GetComponent<GUIItemSlot>();
                }
                if (targetSlot != null)
                {
                    // A clothing target means putting the item on. The item leaves the backpack
                    // only when TryToPutOn succeeds, and the grabber is not used.
                    if (targetSlot.m_iMode == GUIItemSlot.Mode.ClothingItem)
                    {
                        if (eqSlot.Item && Player.Instance.Clothing.TryToPutOn(eqSlot.Item, null, ItemContainer))
                        {
                            ItemContainer.RemoveItem(eqSlot.Item);
                            GUIManager.Instance.GUIClothing.Refresh();
                            Refresh();
                        }
                        return;
                    }
                    GUIItemGrabber.Instance.ForceTransferItemFromEQ(
                      eqSlot, // from equip
                      targetSlot // to selected slot
                      );

                    // setAmount Window opened
                    if (GUIManager.Instance.GUIAmountSlider.IsOpened)
                    {
                        // When the transfer opens the amount slider, the source navigation is
                        // deactivated and the D-pad unblocked so the slider receives input.
                        // Otherwise the source is reactivated.
                        ControllerSupport.Instance.SetDPadBlockedForFocus(false);
                        cnSource.OnDeactivated();
                    }
                    else cnSource.OnReactivated();
                }
            }
        }
    }

    private void OnGamepadLT()
    {
        // Filter values are walked as consecutive enum values from All to Other, and the ends
        // do not wrap.
        if (GetItemFilter > ItemFilter.All)
        {
            GetItemFilter--;
            m_ItemFilter.SetSelection((int)GetItemFilter);
            Refresh();
            nl.OnActivated();
        }
    }

    private void OnGamepadRT()
    {
        // Stops at Other. Example: on Other the right stick does nothing, and on All the left
        // stick does nothing.
        if (GetItemFilter < ItemFilter.Other)
        {
            GetItemFilter++;
            m_ItemFilter.SetSelection((int)GetItemFilter);
            Refresh();
            nl.OnActivated();
        }
    }

    private void OnContextMenuClosed()
    {
        // Reselection only runs with an active controller, no item being dragged, and the main
        // elements visible.
        if (!ControllerSupport.Instance.IsActive())
            return;

        if (GUIItemGrabber.Instance.GetItem) // dragging item
            return;

        if (!IsMainVisible())
            return;

        if (m_ItemDataToReselect != null)
        {
            // In setup mode the remembered data is kept for the confirm that assigns it.
            if (m_bQuickAccessSetupMode)
                return;

            for (int i = 0; i < GUIItemSlots.Count; ++i)
            {
                if (GUIItemSlots[i].Item && GUIItemSlots[i].Item.ItemData == m_ItemDataToReselect)
                {
                    GUIItemSlots[i].GetComponent<ControllerNavigationElement>().Select(true);
                    m_ItemDataToReselect = null;
                    break;
                }
            }
            // in case there are no more items of same type
            if (m_ItemDataToReselect != null)
            {
                // When no slot holds the remembered data any more, focus goes to the first filled
                // slot, so it does not stay on an emptied one.
                for (int i = 0; i < GUIItemSlots.Count; ++i)
                {
                    if (GUIItemSlots[i].Item)
                    {
                        GUIItemSlots[i].GetComponent<ControllerNavigationElement>().Select(true);
                        m_ItemDataToReselect = null;
                        break;
                    }
                }
            }
        }
    }

    private void OnQuickAccessSetup()
    {
        // Raised by the item context menu. It enables nl and selects the first quick slot after
        // 0.2 seconds.
        m_bQuickAccessSetupMode = true;
        nl.enabled = true;
        nl.SelectDelayed(m_FirstQuickSlot.GetComponent<ControllerNavigationElement>(), 0.2f);
    }

    private void ClearQuickAccessSetupMode()
    {
        m_bQuickAccessSetupMode = false;
        // Each quick slot's selection is cleared, so no slot stays highlighted after setup ends.
        for (int i = 0; i < m_QuickBarSlots.Length; i++)
        {
            m_QuickBarSlots[i].ClearSelection();
        }
    }

    /// <summary>
    /// Removes the previous external slots from nl, then adds the new ones. Passing null unlinks
    /// everything. The caller's list object itself is stored.
    /// </summary>
    public void LinkExternalItemSlots(List<GUIItemSlot> slots)
    {
        if (m_ExternalItemSlots != null)
        {
            foreach (var slot in m_ExternalItemSlots)
            {
                nl.RemoveExternalElement(slot.GetComponent<ControllerNavigationElement>());
            }
        }
        if (slots != null)
        {
            foreach (var slot in slots)
            {
                nl.AddExternalElement(slot.GetComponent<ControllerNavigationElement>());
            }
        }
        m_ExternalItemSlots = slots;
    }

    public void SetOptionButton(int iButtonID, bool bEnabled, string sNameID, UnityAction action)
    {
        var oButton = m_OptionButtons[iButtonID];
        var uiButton = oButton.GetComponent<Button>();
        // Listeners are cleared on every call, so a hidden button keeps no old action and a shown
        // one has exactly the given action.
        uiButton.onClick.RemoveAllListeners();
        if (bEnabled)
        {
            oButton.SetActive(true);
            var texts = oButton.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (var text in texts)
            {
                // Every text under the button gets the localized text for sNameID.
                text.text = LocalizedTexts.Get(sNameID);
            }
            uiButton.onClick.AddListener(action);
        }
        else
        {
            oButton.SetActive(false);
        }
        // Links are rebuilt only when a button is shown. Hiding one leaves earlier links in place.
        if (!bEnabled)
            return;
        RefreshOptionButtons();
    }

    /// <summary>
    /// Button 0 is preferred as the entry point. The first 5 slots link up to it and it links down
    /// to slot 0. With no active button, those up links are cleared.
    /// </summary>
    private void RefreshOptionButtons()
    {
        ControllerNavigationElement cneNext = null;
        if (m_OptionButtons[0].activeSelf)
            cneNext = m_OptionButtons[0].GetComponent<ControllerNavigationElement>();
        else if (m_OptionButtons[1].activeSelf)
            cneNext = m_OptionButtons[1].GetComponent<ControllerNavigationElement>();

        int iNumSlots = 5;
        var external = GUIItemSlots;
        // select external instead of buttons
        if (m_ExternalItemSlots != null)
        {
            // When the main elements are hidden and external slots are linked, the external slots
            // take the grid's place under the buttons.
            if (!IsMainVisible())
                external = m_ExternalItemSlots;
        }

        if (cneNext != null)
        {
            // relink top row of main slot buttons
            for (int i = 0; i < iNumSlots; ++i)
            {
                // Example: with 3 external slots, only those 3 get up links. The loop skips
                // indices beyond the list.
                if (i < external.Count)
                    external[i].GetComponent<ControllerNavigationElement>().m_NextUp = cneNext;
            }
            if (external.Count > 0)
                cneNext.m_NextDown = external[0].GetComponent<ControllerNavigationElement>();
            else
                cneNext.m_NextDown = null;
            // With both buttons shown, index 1 sits above index 0.
            if (m_OptionButtons[0].activeSelf && m_OptionButtons[1].activeSelf)
            {
                m_OptionButtons[0].GetComponent<ControllerNavigationElement>().m_NextUp = m_OptionButtons[1].GetComponent<ControllerNavigationElement>();
                m_OptionButtons[1].GetComponent<ControllerNavigationElement>().m_NextDown = m_OptionButtons[0].GetComponent<ControllerNavigationElement>();
            }
        }
        else
        {
            for (int i = 0; i < iNumSlots; ++i)
            {
                if (i < external.Count)
                    external[i].GetComponent<ControllerNavigationElement>().m_NextUp = null;
            }
        }
    }

    public void SelectBottomOptionButton()
    {
        ControllerNavigationElement cneNext = null;
        // Uses the same preference as RefreshOptionButtons. Button 0 if active, else button 1,
        // else nothing is selected.
        if (m_OptionButtons[0].activeSelf)
            cneNext = m_OptionButtons[0].GetComponent<ControllerNavigationElement>();
        else if (m_OptionButtons[1].activeSelf)
            cneNext = m_OptionButtons[1].GetComponent<ControllerNavigationElement>();
        if (cneNext != null)
            nl.Select(cneNext);
    }

    public void SelectFirstExternalSlot()
    {
        // Does nothing without linked external slots.
        if (m_ExternalItemSlots == null) return;
        if (m_ExternalItemSlots.Count == 0) return;
        var cn = m_ExternalItemSlots[0].GetComponent<ControllerNavigationElement>();
        if (cn != null)
            nl.Select(cn);
    }

    public void SetMainVisibility(bool b)
    {
        foreach (var go in m_MainElements)
            go.SetActive(b);
    }

    public bool IsMainVisible()
    {
        return m_MainElements[0].activeSelf;
    }

    public void OnItemFilterClicked(int iSel)
    {
        // Sets the filter from the selector index and refreshes the grid with it.
        GetItemFilter = (ItemFilter)iSel;
        Refresh();
    }

    /// <summary>
    /// Finds the selected slot's row, assuming 5 columns. Rows 0 to 4 scroll to the top. Deeper
    /// rows use an offset of 5 / slotCount × 1.6. Example: 50 slots, row 7 gives offset 0.16 and
    /// vertical 0.08 + 1 × 0.16 = 0.24, so the y position is 0.76.
    /// </summary>
    protected override void ScrollToSelected()
    {
        var selected = nl.GetSelectedElement();
        if (selected == null)
            return;
        int iColNum = 5;
        int iRowNum = 5;
        int iCurRow = 0;
        int iCurCol = 0;
        int i = 0;
        for (; i < GUIItemSlots.Count; ++i)
        {
            if (GUIItemSlots[i].gameObject == selected.gameObject)
                break;
            iCurCol++;
            if (iCurCol >= iColNum)
            {
                iCurCol = 0;
                iCurRow++;
            }
        }
        if (iCurRow <= iRowNum - 1)
        {
            m_ItemListScrollRect.normalizedPosition = Vector2.up;
            return;
        }

        float fElemOffset = (float)(iColNum) / (float)GUIItemSlots.Count * 1.6f;
        float fElemOffsetVertical = 0.5f * fElemOffset + (iCurRow - iRowNum - 1) * fElemOffset;
        m_ItemListScrollRect.normalizedPosition = new Vector2(0, (1 - fElemOffsetVertical));
    }

    public bool OnBackAction()
    {
        // Always returns false.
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
        // Reactivation restores a slot selection in the same way as closing the context menu.
        OnContextMenuClosed();
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // Always returns null, so the fallback in ForceItemTransfer picks the first selectable
        // slot when this window is the target.
        return null;
    }

    public string SaveInformation()
    {
        string data = "";
        for (int i = 0; i < m_QuickBarSlots.Length; i++)
        {
            ItemData itemData = m_QuickBarSlots[i].GetData();

            // Uses the item data's object name, and writes NULL for empty slots. Example: three
            // slots with only the first filled as "A" give "A:NULL:NULL".
            data += (itemData != null) ? itemData.name : "NULL";
            if (i < m_QuickBarSlots.Length - 1)
                data += ":";
        }
        return data;
    }

    public void LoadInformation(string info)
    {
        // Entry i fills quick slot i. NULL entries leave the slot as it is rather than clearing
        // it.
        string[] dataArray = info.Split(':');
        for (int i = 0; i < dataArray.Length; ++i)
        {
            if (dataArray[i] != "NULL")
            {
                ItemData itemDataToAdd = SaveFileManager.Instance.GetItemDataByString(dataArray[i]);
                // Each name is turned back into item data by SaveFileManager.
                m_QuickBarSlots[i].SetItemData(itemDataToAdd, false);
            }
        }
        // The quick items display is refreshed once, after all slots are set.
        GUIQuickItems.Instance.Refresh();
    }

    public void PostLoad()
    {
    }
}
