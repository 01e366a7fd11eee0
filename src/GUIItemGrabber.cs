/*
 * Drives drag-and-drop of inventory items. Pressing the left button over a filled slot loads that
 * slot's item and count into the grabber, whose icon and count label follow the cursor each frame,
 * and releasing the button decides where they go. The release is sent, by what lies under the
 * cursor and by the source and target slot modes, to one of five GrabberMode objects that read
 * this component's item, count, owners and override flags. A mode that opens the shared ItemSlider
 * keeps that state until the slider is confirmed; otherwise the grabber is cleared. The Force
 * methods run the same routing for controller input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One scene-wide instance is exposed through Instance, set in Awake, so the modes and other GUI
/// code all reach the same grabber.
/// </summary>
public class GUIItemGrabber : MonoBehaviour
{
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private TextMeshProUGUI _text;

    /// <summary>
    /// m_uiDebug receives status text from the input handlers whether or not debug is shown, while
    /// m_uiDebugConstant is rewritten in Update only when m_bShowDebug is set.
    /// </summary>
    [SerializeField]
    private Text m_uiDebug;
    [SerializeField]
    private Text m_uiDebugConstant;

    /// <summary>
    /// Mode chosen by the latest routed release. It is never reset here, so it still names that
    /// mode while the amount slider is open.
    /// </summary>
    private GrabberMode _currentMode;
    /// <summary>
    /// Holds one instance per mode type, filled in Awake and looked up by typeof. Looking up a type
    /// that was not added there throws KeyNotFoundException.
    /// </summary>
    private Dictionary<Type, GrabberMode> _modes = new Dictionary<Type, GrabberMode>();

    private ItemSlider _slider;
    /// <summary>
    /// _previousOwner is the container window the grab came from. _previousSingleOwner is looked up
    /// when the source slot has no container window above it. _newSingleOwner is the SingleSlotItem
    /// above the release target, if any. Clear nulls all three.
    /// </summary>
    private GUIContainerWindow _previousOwner;
    private SingleSlotItem _previousSingleOwner;
    private SingleSlotItem _newSingleOwner;
    private PutDownHelper _putDownHelper;

    private Item _item;
    /// <summary>
    /// Number of copies being moved. Initialize sets it from the slot or the caller, and a release
    /// can lower it through the dynamic stack cap or a mode's ref parameter. Clear leaves it as it
    /// was.
    /// </summary>
    private int _duplicates;

    /// <summary>
    /// Mode of the slot the item was grabbed from. It decides how a release on a
    /// ContainerOrVirtualItem target slot is handled.
    /// </summary>
    private GUIItemSlot.Mode m_iSlotMode = GUIItemSlot.Mode.ContainerOrVirtualItem;

    /// <summary>
    /// True while the item context menu is open. Only new grabs are refused; releases still go
    /// through.
    /// </summary>
    private bool m_bBlocked = false;

    /// <summary>
    /// Amount overrides read by the modes. In the dropping, receiver and from-single modes, max
    /// moves the whole count without the slider and one forces a single copy. They are set from
    /// Shift/Ctrl on each mouse press or from the gamepad triggers in the Force methods, and Clear
    /// does not reset them.
    /// </summary>
    private bool m_bOverrideAmountToMax = false;
    private bool m_bOverrideAmountToOne = false;

    private bool m_bShowDebug = false;

    public GrabberMode GetCurrentMode
    {
        get { return _currentMode; }
    }

    public ItemSlider GetSlider
    {
        get { return _slider; }
    }

    public GUIContainerWindow GetPreviousOwner
    {
        get { return _previousOwner; }
    }

    public SingleSlotItem GetPrevSingleOwner
    {
        get { return _previousSingleOwner; }
    }

    public SingleSlotItem GetNewSinleOwner
    {
        get { return _newSingleOwner; }
    }

    public PutDownHelper GetPutDownHelper
    {
        get { return _putDownHelper; }
    }

    public Item GetItem
    {
        get { return _item; }
    }

    /// <summary>
    /// Write access for the count. The modes' OnConfirmSlider methods read it back through
    /// GetDuplicates.
    /// </summary>
    public int SetDuplicates
    {
        set { _duplicates = value; }
    }

    public int GetDuplicates
    {
        get { return _duplicates; }
    }

    public GUIItemSlot.Mode GetSlotMode
    {
        get { return m_iSlotMode; }
    }

    public GUIItemSlot.Mode SetSlotMode
    {
        set { m_iSlotMode = value; }
    }

    public bool GetOverrideAmountToMax
    {
        get { return m_bOverrideAmountToMax; }
    }

    public bool GetOverrideAmountToOne
    {
        get { return m_bOverrideAmountToOne; }
    }

    /// <summary>
    /// ID of the slot the current grab came from. Initialize copies it, and Clear leaves it
    /// unchanged.
    /// </summary>
    public int SlotID
    {
        get;
        set;
    }

    /// <summary>
    /// GUI Item Grabber singleton instance
    /// </summary>
    public static GUIItemGrabber Instance;

    /// <summary>
    /// in the first frame of GUI
    /// </summary>
    private void Awake()
    {
        // Assigned in Awake so other components can reach the grabber from their own Start
        // methods.
        Instance = this;

        // Starts empty. With a null slot, Initialize only runs Clear, which hides the icon and
        // blanks the count.
        Initialize(null, 0);

        _putDownHelper = new PutDownHelper(this);

        // Each mode receives this grabber so it can read the grabbed state and reach Clear, the
        // slider and the put-down helper.
        _modes.Add(typeof(GrabberDroppingItems), new GrabberDroppingItems(this));
        _modes.Add(typeof(GrabberAddingToItemReceiver), new GrabberAddingToItemReceiver(this));
        _modes.Add(typeof(GrabberTransferring), new GrabberTransferring(this));
        _modes.Add(typeof(GrabberTransferToSingle), new GrabberTransferToSingle(this));
        _modes.Add(typeof(GrabberTransferFromSingle), new GrabberTransferFromSingle(this));
    }

    /// <summary>
    /// before the first frame
    /// </summary>
    private void Start()
    {
        // The context menu's open and close events toggle m_bBlocked. Subscribing in Start relies
        // on GUIItemContextMenu.Instance being set by then.
        GUIItemContextMenu.Instance.OnOpenEvent += new Action(OnBlocked);
        GUIItemContextMenu.Instance.OnCloseEvent += new Action(OnUnblocked);

        // The slider is built here, and Update reads it every frame from the first frame on.
        _slider = new ItemSlider(this, _icon, _text);
    }

    /// <summary>
    /// Takes the item of the given slot into the grabber
    /// </summary>
    public void Initialize(GUIItemSlot guiItemSlot, int duplicates)
    {
        // A missing slot or a content-checklist slot never produces a grab; the grabber is just
        // emptied.
        if (guiItemSlot == null || guiItemSlot.m_iMode == GUIItemSlot.Mode.ContentChecklist)
        {
            Clear();

            m_uiDebug.text = "INIT CLEAR 1" + "\n";
            return;
        }

        this.SlotID = guiItemSlot.ID;
        // The source is classified by its parents. A GUIContainerWindow above the slot makes this
        // a container grab; otherwise a SingleSlotItem above it is looked for.
        this._previousOwner = guiItemSlot.GetComponentInParent<GUIContainerWindow>();

        if (!_previousOwner)
        {
            // Single-slot sources keep the requested count unchanged, because the
            // LimitDiscardedItems step below applies only to container grabs.
            _previousSingleOwner = guiItemSlot.GetComponentInParent<SingleSlotItem>();

            this._item = guiItemSlot.Item;
            this._duplicates = duplicates;

            _icon.enabled = true;
            _icon.sprite = _item.ItemData.Icon == null ? null : _item.ItemData.Icon;
            _text.text = _duplicates.ToString();

            m_iSlotMode = guiItemSlot.m_iMode;

            return;
        }

        if (_previousOwner.ItemContainer != null)
        {
            // For container slots in any mode other than ContainerOrVirtualItem, the container
            // reports through the out parameter how many of the requested copies may be taken, and
            // that number replaces the count.
            if(guiItemSlot.m_iMode != GUIItemSlot.Mode.ContainerOrVirtualItem)
            {
                int iGrabbedAmount;
                _previousOwner.ItemContainer.LimitDiscardedItems(guiItemSlot.Item, duplicates, out iGrabbedAmount);

            duplicates = iGrabbedAmount;
            }            
        }

        this._item = guiItemSlot.Item;
        this._duplicates = duplicates;

        _icon.enabled = true;
        _icon.sprite = _item.ItemData.Icon == null ? null : _item.ItemData.Icon;
        _text.text = _duplicates.ToString();

        // Stored for the release, which treats ContainerOrVirtualItem and ClothingItem sources
        // differently.
        m_iSlotMode = guiItemSlot.m_iMode;
    }

    /// <summary>
    /// each graphics frame
    /// </summary>
    private void Update()
    {
        // While the amount slider is open, mouse buttons are ignored here, but the grabber still
        // follows the cursor.
        bool bAmountSliderOpened = _slider.IsAmountSliderOpened();

        if(m_bShowDebug == true)
        {
            m_uiDebugConstant.text = "AmSlider? " + bAmountSliderOpened + "\n";
            m_uiDebugConstant.text += "Blocked? " + this.m_bBlocked + "\n";
        }

        if (bAmountSliderOpened == false)
        {
            // Release is tested first, so in a frame with both a release and a new press, only the
            // release is handled.
            if (Input.GetMouseButtonUp(0))
            {
                OnLeftMouseUp();
            }
            else if (Input.GetMouseButtonDown(0))
            {
                OnLeftMouseDown();
            }
        }

        this.UpdatePosition();
    }

    /// <summary>
    /// CASE1: left mouse button DOWN now
    /// </summary>
    private void OnLeftMouseDown()
    {
        // Any earlier grab is discarded first, so even a refused press leaves the grabber empty.
        Clear();

        if (m_bBlocked == true)
        {
            m_uiDebug.text = "BLOCKED" + "\n";
            return;
        }

        GUIItemSlot hoveredItemSlot = this.TryGetHoveredGuiItemSlot();

        if (!hoveredItemSlot)
        {
            m_uiDebug.text = "no HOVERED slot";
            return;
        }

        if (hoveredItemSlot.IsEmpty)
        {
            m_uiDebug.text = "HOVERED slot empty";
            return;
        }
        
        // Tells a single-slot owner which of its slots is being grabbed, before Initialize reads
        // the slot.
        SingleSlotItem prevSingleOwner = hoveredItemSlot.GetComponentInParent<SingleSlotItem>();
        if (prevSingleOwner != null)
        {
            prevSingleOwner.SetHovered = hoveredItemSlot;
        }
        
        // With both keys held, one copy is grabbed and both flags stay set for the modes.
        this.m_bOverrideAmountToMax = Input.GetKey(KeyCode.LeftShift);
        this.m_bOverrideAmountToOne = Input.GetKey(KeyCode.LeftControl);

        if(this.m_bOverrideAmountToOne == true)
        {
            // For example, Ctrl over a slot of 12 grabs 1. Without Ctrl, all 12 are requested, and
            // the container may lower that number in Initialize.
            this.Initialize(hoveredItemSlot, 1);
        }
        else
        {
            this.Initialize(hoveredItemSlot, hoveredItemSlot.Duplicates);
        }       
    }
    
    /// <summary>
    /// CASE2: left mouse button UP now
    /// </summary>
    private void OnLeftMouseUp()
    {
        // A release with nothing grabbed does nothing, for example after a refused or empty press.
        if (!this._item)
        {
            m_uiDebug.text = "_item NULL";
            return;
        }
        
        //  LMB up off UI -> drop grabbed items to the ground
        if (this.IsCursorHoveringAnyGuiGraphic() == false)
        {
            //  Item is from opened equip window (such as backpack items when it's open)
            //  Can't drop items from this window
            //  Need to close it first
            if (    GUIManager.Instance.GUIContainerWindow.IsOpened == true || 
                    GUIManager.Instance.Shop.IsOpened == true || 
                    GUIManager.Instance.GUIClothing.IsOpened == true ||
                    _item.IsQuestRelated == true ||
                    _item.IsProtected == true ||
                    this._previousSingleOwner != null)
            {
                // Items from these sources, or released while these windows are open, are never
                // put on the ground; the grab is simply cancelled.
                this.Clear();

                m_uiDebug.text = "LMB up Clear 1" + "\n";
                return;
            }

            // Dynamic ground stacks have a limited number of placement points, so the count is
            // capped: with 30 grabbed and 20 points, the count becomes 20.
            if (_item.ItemData.ItemStackPrefab != null && _item.ItemData.ItemStackPrefab.IsDynamic == true)
            {
                DynamicItemStack dynamicItemStack = _item.ItemData.ItemStackPrefab.GetComponentInChildren<DynamicItemStack>(true);
                int iMaxPoints = dynamicItemStack.GetMaxPointsCount();

                if(this._duplicates > iMaxPoints)
                {
                    this._duplicates = iMaxPoints;
                }
            }

            // Ground drops are routed only for container grabs while the player has no current
            // activity, and GrabberDroppingItems always returns true. Otherwise control falls
            // through to the UI routing below, where, with no slot found and no single-slot owner
            // recorded, the receiver mode clears the grabber.
            if (this._previousOwner && Player.Instance.CurrentActivity == null)
            {
                _currentMode = _modes[typeof(GrabberDroppingItems)];

                if (this._currentMode.OnMouseUp(null, null, ref this._duplicates) == true)
                {
                    return;
                }
            }
        }

        //  MOUSE up over UI graphics -> transferring items to other owners or equip items or sth
        GUIItemSlot hoveredItemSlot = this.TryGetHoveredGuiItemSlot();
        GUIContainerWindow newOwner = null;

        //  Get hovered slot
        if (hoveredItemSlot)
        {
            //  Get owner through the slot (if there is any)
            newOwner = hoveredItemSlot.GetComponentInParent<GUIContainerWindow>();
            
           _newSingleOwner = hoveredItemSlot.GetComponentInParent<SingleSlotItem>();
        }
        else // default behaviour
        {
            //  Quick items
            GUIQuickItemSlot guiQuickItemSlot = this.TryGetQuickItemSlot();
            // The quick-item slot is only given the item's data, and the grab moves nothing here.
            // Routing then continues with no target, so the receiver mode clears the grabber.
            if (guiQuickItemSlot && this._item.IsQuestRelated == false)
            {
                guiQuickItemSlot.SetItemData(_item.ItemData, true);

                GUIQuickItems.Instance.Refresh();
            }
        }

        //  Transfer item to 'SingleSlotItem' EQ
        if(this._newSingleOwner != null)
        {
            // Targets are tried in a fixed order. A single-slot owner above the target wins. Then
            // a target with no container window goes to the receiver mode. Only container targets
            // are split by the target slot's mode.
            this._currentMode = _modes[typeof(GrabberTransferToSingle)];

            if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
            {
                return;
            }
        }
        else if (!newOwner)
        {
            // This also covers UI with no item slot under the cursor, and slots outside any
            // container window. With no GeneralStorageReceiver or ClothingItem slot, the mode just
            // clears.
            this._currentMode = _modes[typeof(GrabberAddingToItemReceiver)];

            if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
            {
                return;
            }
        }
        else
        {
            switch (hoveredItemSlot.m_iMode)
            {                
                case GUIItemSlot.Mode.GeneralStorageReceiver:
                {
                    this._currentMode = _modes[typeof(GrabberAddingToItemReceiver)];

                    if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
                    {
                        return;
                    }
                }

                break;

                case GUIItemSlot.Mode.EquippedOrExistingItem:
                {
                    // A true result means TryEquipItem has finished the release itself, so the
                    // shared Clear and inventory refresh below are skipped.
                    if (TryEquipItem() == true)
                        return;
                }
                break;

                case GUIItemSlot.Mode.ContainerOrVirtualItem:
                {
                    //Case where items are moved inside of EQ
                    if (this.m_iSlotMode == GUIItemSlot.Mode.ContainerOrVirtualItem)
                    {
                        // The full grabbed count is added to the target container, and the
                        // inventory's equipped-item record is dropped.
                        newOwner.ItemContainer.AddItem(this._item, this._duplicates, false);

                        Player.Instance.Inventory.ForgetEquippedItem();
                        newOwner.Refresh();
                    //Case where items are transfered to/from clothing EQ
                    }
                    else if (this.m_iSlotMode == GUIItemSlot.Mode.ClothingItem)
                    {                   
                        // The clothing item is added to the container first, then taken off, and
                        // both windows are redrawn.
                        newOwner.ItemContainer.AddItem(this._item, this._duplicates, false);

                        Player.Instance.Clothing.TakeOffItem(this._item);
                        GUIManager.Instance.GUIClothing.Refresh();
                        newOwner.Refresh();
                    }
                    else if (newOwner != this._previousOwner)
                    {
                        // Reached only when the source slot mode is neither of the two above and
                        // the target window differs from the source. A missing or take-only target
                        // container cancels the grab.
                        if (newOwner.ItemContainer == null || newOwner.ItemContainer.IsTakeOnly() == true)
                        {
                            Debug.Log("Cannot place items in this container");
                            Clear();
                            Player.Instance.Inventory.Refresh();
                            return;
                        }

                        //  Transfer item between container and other container
                        if (this._previousOwner)
                        {
                            // A mode returning false leaves the switch and reaches the Clear
                            // below.
                            _currentMode = _modes[typeof(GrabberTransferring)];

                            if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
                            {
                                return;
                            }
                        }
                        //  Transfer from SingleItemOwner to next container
                        else if(this._previousSingleOwner != null)
                        {
                            _currentMode = _modes[typeof(GrabberTransferFromSingle)];

                            if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
                            {
                                return;
                            }
                        }
                    }
                }
                break;

                default:
                    break;
            }

            //  Item placed into original container - cancel any action
            Clear();
        }

        // Every release not finished inside a mode ends by redrawing the player inventory.
        Player.Instance.Inventory.Refresh();
    }
    
    /// <summary>
    /// Returns all grabbed items to the container they were taken from
    /// </summary>
    private void ReturnItemsToPreviousOwner()
    {
        // Only container grabs can be returned; single-slot grabs leave the grabber untouched.
        if (!this._previousOwner)
            return;

        //  Just return all removed items
        this._previousOwner.ItemContainer.AddItem(this._item, this._duplicates, false);

        // The whole grabbed count goes back in one AddItem call, and the window is redrawn before
        // Clear runs.
        _previousOwner.Refresh();
        Clear();
    }

    /// <summary>
    /// Clears this handler and empties the grabbed item slot
    /// </summary>
    public void Clear()
    {
        // The source window is redrawn before the reference is dropped, so it shows its
        // container's current contents.
        if (this._previousOwner)
        {
            _previousOwner.Refresh();
        }

        this._previousOwner = null;
        this._previousSingleOwner = null;
        this._newSingleOwner = null;

        // Only references and visuals are reset. Count, slot mode, SlotID and override flags keep
        // their values until the next grab or Initialize.
        this._item = null;

        _icon.enabled = false;
        _text.text = "";
    }
    
    /// <summary>
    /// Returns the Item Slot GUI game object the mouse currently hovers off, or null (doesn't search each GameObject in chain)
    /// </summary>
    /// <returns></returns>
    private GUIItemSlot TryGetHoveredGuiItemSlot()
    {
        // -1 is the pointer id Unity's input modules use for the left mouse button; the raycast
        // only needs the cursor position.
        PointerEventData pe = new PointerEventData(EventSystem.current);
        pe.pointerId = -1;
        pe.position = Input.mousePosition;

        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pe, hits);

        GUIItemSlot guiItemSlot = null;

        // RaycastAll sorts hits front to back, so the topmost hit object that carries a
        // GUIItemSlot wins. With no match, the variable ends as null.
        for (int i = 0; i < hits.Count; i++)
        {
            guiItemSlot = hits[i].gameObject.GetComponent<GUIItemSlot>();
            if (guiItemSlot)
            {
                break;
            }
        }

        return guiItemSlot;
    }

    /// <summary>
    /// Uses the same raycast as TryGetHoveredGuiItemSlot, but looks for a GUIQuickItemSlot on the
    /// hit objects themselves.
    /// </summary>
    private GUIQuickItemSlot TryGetQuickItemSlot()
    {
        PointerEventData pe = new PointerEventData(EventSystem.current);
        pe.pointerId = -1;
        pe.position = Input.mousePosition;

        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pe, hits);

        GUIQuickItemSlot guiItemSlot = null;

        for (int i = 0; i < hits.Count; i++)
        {
            guiItemSlot = hits[i].gameObject.GetComponent<GUIQuickItemSlot>();
            if (guiItemSlot)
            {
                break;
            }
        }

        return guiItemSlot;
    }

    /// <summary>
    /// Equips the grabbed item from its source container. It returns true when the caller must stop
    /// at once: the item is broken, quest-related, a stackable already held, from a shop window, or
    /// from a source with no container window. A false return, after equipping or for a
    /// non-equipable item, lets the caller run its Clear and inventory refresh.
    /// </summary>
    private bool TryEquipItem()
    {
        if (this._item.ItemData.IsEquipable)
        {
            if (this._item.IsBroken() == true)
            {
                Player.Instance.SpeakAbility.Speak("Item_CannotEquipBroken");

                Clear();
                return true;
            }
            else if (_item.IsQuestRelated == true)
            {
                Clear();

                return true;
            }
            else if(this._item.ItemData.IsStackable == true && Player.Instance.Inventory.EquippedItem != null)
            {
                if(Player.Instance.Inventory.EquippedItem.ItemData == this._item.ItemData)
                {
                    Debug.Log("You already have THE SAME THING in your hand!");

                    Clear();
                    return true;
                }
            }

            // A shop source returns true without calling Clear, so the grab stays loaded.
            if(this._previousOwner && this._previousOwner.GetComponent<GUIShop>() != null)
            {
                Debug.Log("EXC 1");

                //  exception
                return true;
            }

            if (!this._previousOwner)
            {
                Clear();
                return true;
            }

            if (this._item.ItemData.IsStackable)
            {
                int iAmountOfItemsInBackpack = 0;

                iAmountOfItemsInBackpack = Player.Instance.Inventory.GetNumberOfItemsInBackpack(this._item.ItemData);

                // With exactly one copy in the backpack, the grabbed instance itself is equipped.
                // With more, a fresh instance from the item prefab is equipped. Either way, one
                // copy is removed from the source container.
                if (iAmountOfItemsInBackpack == 1)
                {
                    Player.Instance.Inventory.Equip(this._item);

                    //  Remove item from container within normal container (e.g. backpack)
                    this._previousOwner.ItemContainer.RemoveItem(this._item, 1, true);

                    this._previousOwner.Refresh();
                }
                else if (iAmountOfItemsInBackpack > 1)
                {
                    //Remove just 1 copy of item but equip original item
                    Item item = UnityEngine.Object.Instantiate<Item>(this._item.ItemData.ItemPrefab);

                    Player.Instance.Inventory.Equip(item);

                    this._previousOwner.ItemContainer.RemoveItem(this._item, 1, true);
                                        
                    this._previousOwner.Refresh();
                }
                else
                {
                    // A count of zero equips nothing, and the method still returns false.
                    Debug.Log("Exception: grabber equipping zero items");
                }
            }
            else
            {
                //  No duplicates
                Player.Instance.Inventory.Equip(this._item);

                // Non-stackable items are equipped as the grabbed instance, and one copy is
                // removed from the source container.
                this._previousOwner.ItemContainer.RemoveItem(this._item, 1, true);
                

                this._previousOwner.Refresh();
            }
        }
        else
        {
            Clear();
        }
        return false;
    }
    
    /// <summary>
    /// A hit from any registered raycaster counts, not only item slots, so any graphic that
    /// receives raycasts stops a ground drop.
    /// </summary>
    private bool IsCursorHoveringAnyGuiGraphic()
    {
        PointerEventData pe = new PointerEventData(EventSystem.current);
        pe.pointerId = -1;
        pe.position = Input.mousePosition;

        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pe, hits);

        return hits.Count > 0;   
    }
    
    /// <summary>
    /// each graphics frame
    /// </summary>
    private void UpdatePosition()
    {
        Vector2 localPoint;
        // The canvas is looked up every frame. The mouse position is turned into a point local to
        // the canvas rect using the canvas camera, which is null on overlay canvases, and then
        // back into world space for this transform.
        Canvas canvas = this.transform.GetComponentInParent<Canvas>();

        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out localPoint);

        Vector3 worldPosition = canvas.transform.TransformPoint(localPoint);

        transform.position = worldPosition;
    }

    /// <summary>
    /// When any GUIContextMenu in the container is opened
    /// </summary>
    private void OnBlocked()
    {
        // Blocking affects only OnLeftMouseDown; releases are still handled.
        m_bBlocked = true;
    }

    /// <summary>
    /// When any GUIContextMenu in the container is closed
    /// </summary>
    private void OnUnblocked()
    {
        m_bBlocked = false;
    }

    /// <summary>
    /// Shows or hides both debug labels, and switches the per-frame refresh of m_uiDebugConstant in
    /// Update.
    /// </summary>
    public void ShowDebug(bool b)
    {
        m_uiDebug.gameObject.SetActive(b);
        m_uiDebugConstant.gameObject.SetActive(b);

        this.m_bShowDebug = b;
    }
    
    /// <summary>
    /// Forces drop of item given slot
    /// </summary>
    public void ForceDropItemFromEQ(GUIItemSlot slot)
    {
        // Empty slots are ignored. No Clear runs first, so state that Initialize does not set
        // carries over from the previous grab.
        if (slot.IsEmpty)
            return;

        // Gamepad LT maps to the max override and RT to one copy. Without an active controller,
        // both flags keep their previous values.
        if(ControllerSupport.Instance.IsActive() == true)
        {
            this.m_bOverrideAmountToMax = ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_LT);
            this.m_bOverrideAmountToOne = ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_RT);
        }

        // The whole slot count is loaded, and the dropping mode applies the one-copy override
        // afterwards.
        this.Initialize(slot, slot.Duplicates);

        if (!this._item)
        {
            m_uiDebug.text = "_item NULL";
            return;
        }

        //  Opened UI means our target is outside not in
        if (GUIManager.Instance.GUIContainerWindow.IsOpened == true || 
            GUIManager.Instance.Shop.IsOpened == true ||
            _item.IsQuestRelated == true ||
            _item.IsProtected == true ||
            this._previousSingleOwner != null)
        {
            // Uses the same refusal rules as a mouse release off the UI, except that an open
            // clothing window does not block this drop.
            this.Clear();

            m_uiDebug.text = "LMB up Clear 1" + "\n";
            return;
        }

        // Applies the same dynamic-stack cap as the mouse path, for example 30 grabbed and 20
        // points gives 20.
        if (_item.ItemData.ItemStackPrefab != null && _item.ItemData.ItemStackPrefab.IsDynamic == true)
        {
            DynamicItemStack dynamicItemStack = _item.ItemData.ItemStackPrefab.GetComponentInChildren<DynamicItemStack>(true);
            int iMaxPoints = dynamicItemStack.GetMaxPointsCount();

            if (this._duplicates > iMaxPoints)
            {
                this._duplicates = iMaxPoints;
            }
        }

        if (this._previousOwner && Player.Instance.CurrentActivity == null)
        {
            _currentMode = _modes[typeof(GrabberDroppingItems)];

            if (this._currentMode.OnMouseUp(null, null, ref this._duplicates) == true)
            {
                return;
            }
        }

        Player.Instance.Inventory.Refresh();
    }

    /// <summary>
    /// Forces transfer of item given Equipment slot
    /// </summary>
    public void ForceTransferItemFromEQ(GUIItemSlot sourceSlot, GUIItemSlot targetSlot)
    {
        // Runs the mouse-release routing with targetSlot in place of the raycast. There is no
        // quick-item fallback and no separate clothing-source branch.
        if (sourceSlot.IsEmpty)
            return;

        //  Get single owner item first
        SingleSlotItem prevSingleOwner = sourceSlot.GetComponentInParent<SingleSlotItem>();
        if (prevSingleOwner != null)
        {
            prevSingleOwner.SetHovered = sourceSlot;
        }

        if (ControllerSupport.Instance.IsActive() == true)
        {
            this.m_bOverrideAmountToMax = ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_LT);
            this.m_bOverrideAmountToOne = ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_RT);
        }

        // Unlike the mouse press, the one-copy override does not lower the loaded count here; the
        // modes apply it later.
        this.Initialize(sourceSlot, sourceSlot.Duplicates);

        if (!this._item)
        {
            m_uiDebug.text = "_item NULL";
            return;
        }

        //  MOUSE up over UI graphics -> transferring items to other owners or equip items or sth
        //  Get hovered slot
        GUIItemSlot hoveredItemSlot = targetSlot;
        GUIContainerWindow newOwner = null;

        // A null targetSlot leaves newOwner null, so, with no single-slot owner recorded, the
        // receiver mode takes the grab and clears it.
        if (hoveredItemSlot)
        {
            //  Get owner through the slot (if there is any)
            newOwner = hoveredItemSlot.GetComponentInParent<GUIContainerWindow>();

            _newSingleOwner = hoveredItemSlot.GetComponentInParent<SingleSlotItem>();
        }

        //  Transfer item to 'SingleSlotItem' EQ
        if (this._newSingleOwner != null)
        {
            this._currentMode = _modes[typeof(GrabberTransferToSingle)];

            if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
            {
                return;
            }
        }
        else if (!newOwner)
        {
            this._currentMode = _modes[typeof(GrabberAddingToItemReceiver)];

            if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
            {
                return;
            }
        }
        else
        {
            switch (hoveredItemSlot.m_iMode)
            {
                case GUIItemSlot.Mode.GeneralStorageReceiver:
                    {
                        this._currentMode = _modes[typeof(GrabberAddingToItemReceiver)];

                        if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
                        {
                            return;
                        }
                    }

                    break;

                case GUIItemSlot.Mode.EquippedOrExistingItem:
                    {
                        if (TryEquipItem() == true)
                            return;
                    }
                    break;

                case GUIItemSlot.Mode.ContainerOrVirtualItem:
                    {
                        //Case where items are moved inside of EQ
                        if (this.m_iSlotMode == GUIItemSlot.Mode.ContainerOrVirtualItem)
                        {
                            // With no clothing branch here, a ClothingItem source reaches the
                            // different-window check below.
                            newOwner.ItemContainer.AddItem(this._item, this._duplicates, false);

                            Player.Instance.Inventory.ForgetEquippedItem();
                            newOwner.Refresh();
                        }
                        else if (newOwner != this._previousOwner)
                        {                      
                            if (newOwner.ItemContainer == null || newOwner.ItemContainer.IsTakeOnly() == true)
                            {
                                Debug.Log("Cannot place items in this container");
                                Clear();
                                Player.Instance.Inventory.Refresh();
                                return;
                            }

                            //  Transfer item between container and other container
                            if (this._previousOwner)
                            {
                                _currentMode = _modes[typeof(GrabberTransferring)];

                                if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
                                {
                                    return;
                                }
                            }
                            //  Transfer from SingleItemOwner to next container
                            else if (this._previousSingleOwner != null)
                            {
                                _currentMode = _modes[typeof(GrabberTransferFromSingle)];

                                if (this._currentMode.OnMouseUp(hoveredItemSlot, newOwner, ref this._duplicates) == true)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
            
            //  Item placed into original container - cancel any action
            Clear();
        }

        Player.Instance.Inventory.Refresh();
    }
}
