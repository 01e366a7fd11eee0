/*
 * Context menu for an item slot. RefreshFromItem shows only the action buttons that fit the item
 * and the container window holding the slot, closes at once if none are visible, and links the
 * visible buttons for controller navigation. Open places the menu at the selected UI object or at
 * the mouse. A click fires the matching public Action, which callers assign, and most actions then
 * close the menu. Close clears the target slot and the cancel handler. The first instance to run
 * Awake becomes Instance and is the only one that registers button listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIItemContextMenu : GUIWindow, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
{

    [SerializeField]
    private Button _equip;
    [SerializeField]
    private Button _consume;
    [SerializeField]
    private Button _drop;
    [SerializeField]
    private Button _discard;
    [SerializeField]
    private Button _read;
    [SerializeField]
    private Button _holster;
    [SerializeField]
    private Button _putOn;
    [SerializeField]
    private Button _takeOff;
    [SerializeField]
    private Button _quickAccess;
    [SerializeField]
    private Button _repair;
    [SerializeField]
    private Button _steal;
    [SerializeField]
    private Button _sawmillCutToPlanks;
    [SerializeField]
    private Button _sawmillCutToLogs;

    /// <summary>
    /// Holds all thirteen action buttons. It is read only to check whether any button is still
    /// visible after a refresh.
    /// </summary>
    private List<Button> _buttons = new List<Button>();
    /// <summary>
    /// Rebuilt on each refresh from the navigation elements that are currently active.
    /// </summary>
    private List<ControllerNavigationElement> m_ActiveNavElements = new List<ControllerNavigationElement>();

    public static GUIItemContextMenu Instance;

    public Action OnEquipEvent { get; set; }

    public Action OnConsumeEvent { get; set; }

    public Action OnPutOnEvent { get; set; }

    public Action OnTakeOffEvent { get; set; }

    public Action OnDropEvent { get; set; }

    public Action OnDiscardEvent { get; set; }

    public Action OnReadEvent { get; set; }

    public Action OnHolsterEvent { get; set; }

    public Action OnQuickAccessEvent { get; set; }

    public Action<GUIItemSlot> OnRepairEvent { get; set; }

    public Action<GUIItemSlot> OnStealEvent { get; set; }

    public Action<GUIItemSlot> OnSawmillCutToPlanksEvent { get; set; }

    public Action<GUIItemSlot> OnSawmillCutToLogsEvent { get; set; }

    /// <summary>
    /// This handler is reset to null on every Close, so a caller must set it for each opening. It
    /// fires on controller cancel and also after quick access, repair and steal.
    /// </summary>
    public Action OnCancelledEvent { get; set; }

    /// <summary>
    /// True while the pointer is over the menu. Update uses it to tell clicks inside the menu from
    /// clicks outside.
    /// </summary>
    private bool _hasFocus;
    /// <summary>
    /// Set by RefreshFromItem, passed to the actions that take a slot, and cleared on Close.
    /// </summary>
    private GUIItemSlot m_TargetSlot;



    /// <summary>
    /// Runs as Unity's Awake, and again from Close whenever Instance is null. Each run appends the
    /// thirteen buttons to _buttons once more.
    /// </summary>
    private void Awake()
    {
        _buttons.Add(_equip);
        _buttons.Add(_holster);
        _buttons.Add(_consume);
        _buttons.Add(_putOn);
        _buttons.Add(_takeOff);
        _buttons.Add(_drop);
        _buttons.Add(_discard);
        _buttons.Add(_read);
        _buttons.Add(_quickAccess);
        _buttons.Add(_repair);
        _buttons.Add(_steal);
        _buttons.Add(_sawmillCutToPlanks);
        _buttons.Add(_sawmillCutToLogs);

        nl = GetComponent<ControllerNavigation>();






        // Listeners are added only when this object claims Instance, so a later menu object would
        // keep buttons with no click handlers.
        if (Instance == null)
        {
            Debug.Log("GUIItemContextMenu.Awake");
            Instance = this;

            _equip.onClick.AddListener(OnEquip);
            _consume.onClick.AddListener(OnConsume);
            _putOn.onClick.AddListener(OnPutOn);
            _takeOff.onClick.AddListener(OnTakeOff);
            _drop.onClick.AddListener(OnDrop);
            _discard.onClick.AddListener(OnDiscard);
            _read.onClick.AddListener(OnRead);
            _holster.onClick.AddListener(OnHolster);
            _quickAccess.onClick.AddListener(OnQuickAccess);
            _repair.onClick.AddListener(OnRepair);
            _steal.onClick.AddListener(OnSteal);
            _sawmillCutToPlanks.onClick.AddListener(OnSawmillCutToPlanks);
            _sawmillCutToLogs.onClick.AddListener(OnSawmillCutToLogs);
        }
    }

    private void Update()
    {
        // A left or right click while the pointer is outside the menu closes it, and so does
        // Escape. Clicks inside keep it open because _hasFocus is true.
        if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !_hasFocus)
        {
            Close();
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    public override void Open()
    {
        base.Open();



        // With a controller, the menu appears at the selected UI object, or at the first navigable
        // element when nothing is selected.
        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
            }
            else
            {
                Selectable nav = nl.GetFirstSelectable();
                transform.position = nav.transform.position;

            }

        }
        else
        {
            Vector2 movePos;

            Canvas canvas = GetComponentInParent<Canvas>();
            // The mouse position is mapped into the canvas's local space through the canvas
            // camera, then back to world space for positioning.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out movePos);

            Vector3 globalMousePos = canvas.transform.TransformPoint(movePos);
            transform.position = globalMousePos;
        }


        RectTransform rect = GetComponent<RectTransform>();
        // If the right edge would reach the screen width, the menu moves left by its own width.
        // For example, x 1800 with width 200 on a 1920 screen moves to x 1600.
        if ((transform.position.x + rect.rect.width) >= Screen.width)
        {
            transform.position += Vector3.left * rect.rect.width; 
        }

        nl.OnActivated();
        // This is subscribed on each Open and removed on Close, so two Opens without a Close
        // between them subscribe twice.
        ControllerSupport.Instance.OnCancelActionEvent += OnCancelled;
    }

    private void OnCancelled()
    {
        OnCancelledEvent?.Invoke();

        Close();

    }

    public override void Close()
    {
        base.Close();

        // When no instance is registered yet, Awake runs here so that nl is assigned before it is
        // used below.
        if (Instance == null)
        {
            Awake();
        }

        nl.OnDeactivated();

        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnCancelled;
        }

        m_TargetSlot = null;
        OnCancelledEvent = null;
    }

    /// <summary>
    /// Player inventory and shop are told apart by comparing the slot's parent container window
    /// with GUIManager's two windows. A slot in neither window counts as neither.
    /// </summary>
    public void RefreshFromItem(Item item, GUIItemSlot guiItemSlot)
    {
        m_TargetSlot = guiItemSlot;

        bool isPlayerInventory = guiItemSlot.GetComponentInParent<GUIContainerWindow>() == GUIManager.Instance.Inventory;
        bool isShopInventory = guiItemSlot.GetComponentInParent<GUIContainerWindow>() == GUIManager.Instance.Shop;

        _consume.gameObject.SetActive(item.ItemData.IsConsumable && !isShopInventory);
        _equip.gameObject.SetActive(item.ItemData.IsEquipable && !Player.Instance.Inventory.IsItemEquipped(item) && !item.IsQuestRelated && !item.IsBroken() && GUIManager.Instance.Inventory.IsEquippedSlotVisible() && isPlayerInventory);
        _holster.gameObject.SetActive(Player.Instance.Inventory.IsItemEquipped(item) && isPlayerInventory);
        // Put on is offered for clothing in the player inventory, and take off for clothing in any
        // other container.
        _putOn.gameObject.SetActive(item.ItemData.ItemType == ItemType.Clothing && isPlayerInventory);
        _takeOff.gameObject.SetActive(item.ItemData.ItemType == ItemType.Clothing && !isPlayerInventory);

        // A slot that holds a single-slot item never offers drop.
        if (guiItemSlot.SingleSlotItem != null)
        {
            _drop.gameObject.SetActive(false);
        }
        else
        {
            _drop.gameObject.SetActive(!item.IsQuestRelated && !item.IsProtected && GUIManager.Instance.Inventory.IsEquippedSlotVisible() && isPlayerInventory);
        }

        bool isInTutorial = TutorialManager.Instance != null && TutorialManager.Instance.gameObject.activeSelf;
        bool isIn6thDayTutorial = SixthDayDirector.Instance != null && SixthDayDirector.Instance.gameObject.activeSelf;

        // Discard is hidden while either tutorial director's object is active.
        if (isInTutorial || isIn6thDayTutorial)
        {
            _discard.gameObject.SetActive(false);
        }
        else
        {
            _discard.gameObject.SetActive(!item.IsQuestRelated && !item.IsProtected && isPlayerInventory);
        }
        _read.gameObject.SetActive(item.ItemData.CanBeExamined && Player.Instance.CurrentActivity == null && !isShopInventory);

        _quickAccess.gameObject.SetActive(ControllerSupport.Instance.IsActive() && GUIQuickItemSlot.IsProperItem(item.ItemData) && !item.IsQuestRelated && isPlayerInventory);

        _repair.gameObject.SetActive(item.ItemData.CanBeRepaired && GUIManager.Instance.Shop.IsOpened && GUIManager.Instance.Shop.IsRepairSlotActive() && isPlayerInventory);

        _steal.gameObject.SetActive(GUIManager.Instance.Shop.IsOpened && !isPlayerInventory && isShopInventory);

        // Both sawmill cuts appear for any woodwork item outside the player inventory, not only in
        // a shop.
        bool sawmill = !isPlayerInventory && item.GetComponent<WoodworkItem>() != null;
        _sawmillCutToPlanks.gameObject.SetActive(sawmill);
        _sawmillCutToLogs.gameObject.SetActive(sawmill);

        bool allDisabled = true;
        foreach (var s in _buttons)
        {
            if (s.gameObject.activeSelf)
            {
                allDisabled = false;
                break;
            }
        }
        // With no visible button the menu closes at once. That also clears the slot just set and
        // skips the navigation rebuild.
        if (allDisabled)
        {
            Close(); 

            return;
        }


  


        m_ActiveNavElements.Clear();

        // One navigation element is taken from under each direct child. GetComponentInChildren
        // skips inactive objects, so hidden buttons are not collected.
        for (int i = 0; i < transform.childCount; i++)
        {
            ControllerNavigationElement nav = transform.GetChild(i).GetComponentInChildren<ControllerNavigationElement>();
            if (nav != null)
            {
                nav.Reset();
                if (nav.gameObject.activeSelf)
                {
                    m_ActiveNavElements.Add(nav);
                }
            }
        }

        // Active elements are linked in a ring. With A, B and C, down goes A→B→C→A and up goes
        // A→C→B→A, and only A is marked first. A single element links to itself.
        for (int i = 0; i < m_ActiveNavElements.Count; i++)
        {
            m_ActiveNavElements[i].m_bFirst = i == 0;
            int next = i + 1;
            if (next >= m_ActiveNavElements.Count)
            {
                next = 0;
            }
            int prev = i - 1;
            if (prev < 0)
            {
                prev = m_ActiveNavElements.Count - 1;
            }

            m_ActiveNavElements[i].m_NextDown = m_ActiveNavElements[next];
            m_ActiveNavElements[i].m_NextUp = m_ActiveNavElements[prev];
        }


    }

    private void OnEquip()
    {
        OnEquipEvent?.Invoke();
        Close();

    }

    private void OnConsume()
    {
        OnConsumeEvent?.Invoke();
        Close();

    }

    private void OnPutOn()
    {
        OnPutOnEvent?.Invoke();
        Close();

    }
    private void OnTakeOff()
    {
        OnTakeOffEvent?.Invoke();
        Close();

    }

    private void OnDrop()
    {
        OnDropEvent?.Invoke();
        Close();

    }

    private void OnDiscard()
    {
        OnDiscardEvent?.Invoke();
        Close();

    }
    /// <summary>
    /// Read fires only when the player has no current activity, and it leaves the menu open.
    /// </summary>
    private void OnRead()
    {
        if (Player.Instance.CurrentActivity == null)
        {
            OnReadEvent?.Invoke();
        }
    }

    private void OnHolster()
    {
        OnHolsterEvent?.Invoke();
        Close();

    }

    /// <summary>
    /// Quick access, repair and steal also fire OnCancelledEvent before closing, so that handler
    /// runs for these as well as for controller cancel.
    /// </summary>
    private void OnQuickAccess()
    {
        OnQuickAccessEvent?.Invoke();
        OnCancelledEvent?.Invoke();
        Close();
    }

    private void OnRepair()
    {
        // The slot comes from the latest RefreshFromItem. Close nulls it only after the handler
        // returns.
        OnRepairEvent?.Invoke(m_TargetSlot);
        OnCancelledEvent?.Invoke();
        Close();
    }

    private void OnSteal()
    {
        OnStealEvent?.Invoke(m_TargetSlot);
        OnCancelledEvent?.Invoke();
        Close();
    }

    private void OnSawmillCutToPlanks()
    {
        OnSawmillCutToPlanksEvent?.Invoke(m_TargetSlot);
        Close();
    }

    private void OnSawmillCutToLogs()
    {
        OnSawmillCutToLogsEvent?.Invoke(m_TargetSlot);
        Close();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hasFocus = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _hasFocus = true;
    }
}
