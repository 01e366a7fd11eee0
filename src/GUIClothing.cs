/*
 * Drives the clothing window: four slots show the hat, jacket, pants and boots worn by the
 * player's Clothing component. While the window is open, that component can be rotated with the
 * mouse wheel or D-pad. Open and Close pair up enabling Clothing, hooking the gamepad cancel event
 * and handing navigation to the inventory. Each frame the hovered or selected slot is found, and a
 * marker is slid along an insulation bar according to body temperature. As an ISaveManager it
 * writes the worn items as a colon-separated list of item data names and puts them back on when
 * loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class GUIClothing : GUIWindow, ISaveManager
{
    [SerializeField] private GUIItemSlot m_HatSlot;
    [SerializeField] private GUIItemSlot m_JacketSlot;
    [SerializeField] private GUIItemSlot m_PantsSlot;
    [SerializeField] private GUIItemSlot m_BootsSlot;
    [SerializeField] private RectTransform m_rtInsulationMarker;
    /// <summary>
    /// Holds half the bar's width once StartInit has run; the marker is moved up to this many units
    /// left of the bar's centre.
    /// </summary>
    private float m_fInsulationBarWidth = 100;

    private GUIInventory m_Inv;
    private Physiology m_Physiology;
    private Clothing m_Clothing;
    private GUIItemSlot m_HoveredSlot;
    private GUIItemSlot[] m_Slots;

    public ControllerNavigation NavTarget { get; set; }

    public (int,int) LoadedSeasonID { get; set; } = (-1,-1);

    private void Update()
    {

        // Escape or the EQ action closes the window from inside it.
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }

        if (ControllerSupport.Instance.IsActive())
        {
            // A gamepad rotates with the horizontal D-pad; the mouse wheel only rotates when the
            // pointer is not over a slot.
            m_Clothing.Rotate(ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_DPad_H));
        }
        else if (m_HoveredSlot == null)
        {
            m_Clothing.Rotate(Input.GetAxis("Mouse ScrollWheel"));
        }

        CheckForHoveredGuiItemSlot();
        RefreshItemInfo();
        if (ControllerSupport.Instance.IsActive() && ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_Y))
        {
            OnGamepadY();
        }

        // Marker x = -BodyTemperature × 0.01 × half width: with a 200-unit bar (half width 100)
        // and BodyTemperature 50, the marker sits 50 units left of centre, and it reaches the left
        // end at 100.
        m_rtInsulationMarker.anchoredPosition = Vector3.left * m_Physiology.BodyTemperature * 0.01f * m_fInsulationBarWidth;
    }

    public override void StartInit()
    {
        base.StartInit();
        RectTransform rt = m_rtInsulationMarker.transform.parent.GetComponent<RectTransform>();
        m_fInsulationBarWidth = rt.rect.width * 0.5f;
        m_Inv = GUIManager.Instance.Inventory;
        m_Physiology = Player.Instance.Physiology;
        // Inactive children are included, so hidden slots are found too.
        m_Slots = GetComponentsInChildren<GUIItemSlot>(true);
    }

    public override void Open()
    {
        base.Open();

        // Clothing is fetched on every Open and must be set before RefreshSlots, which reads from
        // it.
        m_Clothing = Player.Instance.GetComponent<Clothing>();
        m_Clothing.SetActive(true);

        RefreshItemInfo();
        Refresh();

        GUIManager.Instance.Inventory.NavTarget = nl;

        // Subscribed on each Open and removed in Close, so every Open needs a matching Close or
        // cancel is handled twice.
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();

        // Each reference is checked before use, so Close still runs when the player, controller
        // support, context menu or navigation is absent.
        if (m_Clothing)
        {
            m_Clothing.SetActive(false);
        }

        if (GUIItemContextMenu.Instance != null && GUIItemContextMenu.Instance.IsOpened)
        {
            GUIItemContextMenu.Instance.Close();
        }

        if (nl)
        {
            nl.OnDeactivated();
        }

        if(Player.Instance)
        {
            Player.Instance.InputBasedMovementController.SetSneakingBlocked = false;
        }

        if(ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }

        if (nl)
        {
            nl.ClearAllSelections();
        }
        NavTarget = null;
    }

    public override void Refresh()
    {
        base.Refresh();
        RefreshSlots();

        m_rtInsulationMarker.anchoredPosition = Vector3.left * m_Physiology.BodyTemperature * 0.01f * m_fInsulationBarWidth;

        if (ControllerSupport.Instance.IsActive())
        {
            // With a controller, slots are made interactable again, and the one its navigation
            // element marks as selected gets the EventSystem selection back.
            for (int i = 0; i < m_Slots.Length; i++)
            {
                var sel = m_Slots[i].GetComponent<Selectable>();
                var ns = m_Slots[i].GetComponent<ControllerNavigationElement>();
                sel.interactable = true;
                if (nl.enabled && ns.IsSelected())
                {
                    sel.Select();
                }
            }
        }
    }
    
    private void RefreshSlots()
    {
        Item itemHat = m_Clothing.Get(ClothingItem.Mode.Hat);
        m_HatSlot.Initialize(itemHat, 1);

        Item itemJacket = m_Clothing.Get(ClothingItem.Mode.Jacket);
        m_JacketSlot.Initialize(itemJacket, 1);

        Item itemPants = m_Clothing.Get(ClothingItem.Mode.Pants);
        m_PantsSlot.Initialize(itemPants, 1);

        Item itemBoots = m_Clothing.Get(ClothingItem.Mode.Boots);
        m_BootsSlot.Initialize(itemBoots, 1);
    }

    private void CheckForHoveredGuiItemSlot()
    {
        m_HoveredSlot = null;

        // With a controller, the "hovered" slot is whatever the EventSystem has selected, and the
        // mouse raycast is skipped.
        if (ControllerSupport.Instance.IsActive())
        {
            if(EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                var tmpSlot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();
                if (tmpSlot)
                {
                    m_HoveredSlot = tmpSlot;
                }
            }
            return;
        }

        PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
        {
            pointerId = -1
        };

        pointerEventData.position = Input.mousePosition;

        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, results);

        // The first result carrying a GUIItemSlot wins and the scan stops.
        for (int i = 0; i < results.Count; i++)
        {
            var tmpSlot = results[i].gameObject.GetComponent<GUIItemSlot>();
            if (tmpSlot)
            {
                m_HoveredSlot = tmpSlot;
                return;
            }
        }
    }



    private void RefreshItemInfo()
    {

    }

    private void OnGamepadY()
    {
        var btn = nl.GetSelectedSelectable();
        if (btn != null)
        {
            var slot = btn.GetComponent<GUIItemSlot>();
            if (slot != null && slot.Item)
            {
                // The item is added to the inventory container before it is taken off, then both
                // windows redraw.
                m_Inv.ItemContainer.AddItem(slot.Item, 1, false);
                m_Clothing.TakeOffItem(slot.Item);
                Refresh();
                m_Inv.Refresh();
            }
        }
    }

    private void OnGamepadCancel()
    {
        // Cancel is ignored while the item context menu or the amount slider is open.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    public string SaveInformation()
    {
        if (!m_Clothing)
        {
            m_Clothing = Player.Instance.GetComponent<Clothing>();
        }

        // Slots are refilled from Clothing first, so the saved names reflect what is worn now
        // rather than what was last drawn.
        RefreshSlots();

        string data = "";
        // Entries follow m_Slots order and are joined by ':'. NULL marks an empty slot or one
        // whose item has no data, e.g. "A:NULL:NULL:B" for four slots.
        for (int i = 0; i < m_Slots.Length; i++)
        {
            Item item = m_Slots[i].Item;

            if (item == null)
            {
                data += "NULL";
            }
            else
            {
                var itemData = item.ItemData;
                data += (itemData != null) ? itemData.name : "NULL";
            }
            if(i < m_Slots.Length - 1)
            {
                data += ":";
            }
        }

        return data;
    }

    public void LoadInformation(string info)
    {
        string[] dataArray = info.Split(':');
        m_Clothing = Player.Instance.Clothing;


        for (int i = 0; i < dataArray.Length; i++)
        {
            if (dataArray[i] != "NULL")
            {
                ItemData itemData = SaveFileManager.Instance.GetItemDataByString(dataArray[i]);
                // Entry i is applied to the clothing mode whose numeric value is i, so the
                // string's order must match the Mode enum; a NULL entry destroys whatever is worn
                // in that mode.
                m_Clothing.PutOn((ClothingItem.Mode)i, itemData);
            }
            else
            {
                m_Clothing.DestroyItemAt((ClothingItem.Mode)i);
            }
        }
    }

    public void PostLoad() { }
}
