/*
 * Trader window that lists a VehicleShop's vehicles and other saleable objects as inventory-style
 * slots. Init stores the shop and opens the window; Open switches the player inventory to its
 * equipment view, builds the slot list and subscribes to gamepad cancel. FillVehiclesContainer
 * fills each slot with an inactive, save-ignored copy of the sale item and tracks it in
 * m_TempItems, which Close destroys. ShowVehiclesForSale and ShowEQ toggle between the sale list
 * and the player's inventory by changing which external slots the inventory links and which
 * callback option button 0 runs. While the sale list is visible, the hovered slot drives the info
 * panel every frame.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIVehicleTrader : GUIWindow
{
    [SerializeField] GUIContainerWindow m_VehiclesForSaleContainer; //container holding list of vehicles to buy
    [SerializeField] GameObject m_VehicleInfo;                      // a small window where trader shows vehicle information
    [SerializeField] TextMeshProUGUI m_VehicleName;                 // vehicle information window - vehicle name TEXT
    [SerializeField] TextMeshProUGUI m_VehicleDesc;                 // vehicle information window - vehicle description TEXT
    [SerializeField] TextMeshProUGUI m_VehiclePrice;                // vehicle information window - vehicle price TEXT
    private List<Item> m_TempItems = new List<Item>(); // temporary inactive item copies shown in the trader's slots

    private VehicleShop m_VehicleShop;                              // shop logic behind this window

    public List<GUIItemSlot> GUIItemSlots { get; protected set; }   // all GUI SLOTS with vehicles PRESENT

    /// <summary>
    /// Slot under the mouse, or selected by the gamepad, on this frame; null otherwise.
    /// </summary>
    protected GUIItemSlot m_HoveredSlot;

    #region UNITY_BASE
    void Update()
    {
        Refresh();
        // Escape or the EQ input action closes the window.
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }  

        // Hover lookup and the info panel only update while the sale list is visible.
        if (m_VehiclesForSaleContainer.gameObject.activeSelf)
        {
            CheckForHoveredGuiItemSlot();
            RefreshVehicleInfo();
        }
    }
    #endregion

    #region PUBLIC_METHODS
    public override void Open()
    {
        base.Open();
        Refresh();

        GUIManager.Instance.Inventory.HideSleepButton();
        ShowEQ();

        GUIManager.Instance.Shop.ShowEQ();

        FillVehiclesContainer();
        // The info panel stays hidden until a slot is hovered.
        m_VehicleInfo.SetActive(false);

        // Close removes this handler, guarded so it still runs when no ControllerSupport instance
        // exists.
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();

        if (ControllerSupport.Instance)
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;

        // Temporary copies are destroyed only if a shop was set, and the list is cleared so the
        // next fill starts empty.
        if (m_VehicleShop != null)
        {
            foreach (Item i in m_TempItems)
            {
                Destroy(i.gameObject);
            }
            m_TempItems.Clear();
        }
    }

    #endregion

    #region EVENTS
    /// <summary>
    /// The sold copy leaves m_TempItems first, so Close will not destroy it; the shop's return
    /// value is passed through unchanged.
    /// </summary>
    public int OnVehicleBoughtFromPlayer(int iVehicleID, VehicleTradeItem vti) // removes the vehicle from the trader's list
    {
        m_TempItems.Remove(vti);

        int iRet = m_VehicleShop.OnVehicleBoughtFromPlayer(iVehicleID, vti);
        // Old slots are unlinked before FillVehiclesContainer destroys them, and the new ones are
        // linked after the rebuild.
        GUIManager.Instance.Inventory.LinkExternalItemSlots(null);            // unlink the old slots
        FillVehiclesContainer();                                              // rebuild all slots
        GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);    // link the new slots

        // With a gamepad, focus goes to the first remaining slot, or to the bottom option button
        // when the list is now empty.
        if (ControllerSupport.Instance.IsActive())
        {
            // Make sure selection is enabled
            if (GUIItemSlots.Count == 0) // sold all cars
            {
                GUIManager.Instance.Inventory.SelectBottomOptionButton();
                return iRet;
            }

            GUIManager.Instance.Inventory.SelectFirstExternalSlot();
        }
        return iRet;
    }

    /// <summary>
    /// Same flow as OnVehicleBoughtFromPlayer, for objects that are not vehicles.
    /// </summary>
    public int OnObjectBoughtFromPlayer(int iVehicleID, Item item)
    {
        m_TempItems.Remove(item);
        int iRet = m_VehicleShop.OnObjectBoughtFromPlayer(iVehicleID, item);
        GUIManager.Instance.Inventory.LinkExternalItemSlots(null);            // unlink the old slots
        FillVehiclesContainer();                                              // rebuild all slots
        GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);    // link the new slots

        if (ControllerSupport.Instance.IsActive())
        {
            // Make sure selection is enabled
            if (GUIItemSlots.Count == 0) // sold all cars
            {
                GUIManager.Instance.Inventory.SelectBottomOptionButton();
                return iRet;
            }

            GUIManager.Instance.Inventory.SelectFirstExternalSlot();
        }
        return iRet;
    }

    private void OnGamepadCancel()
    {
        // Cancel is ignored while the context menu or the amount slider is open, so cancelling
        // those popups does not also close the trader.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }
    #endregion

    #region ACTIONS
    protected void CheckForHoveredGuiItemSlot()
    {
        m_HoveredSlot = null;

        if (ControllerSupport.Instance.IsActive())
        {
            // With a gamepad, the hovered slot is the currently selected UI object's slot.
            if (EventSystem.current
                && EventSystem.current.currentSelectedGameObject
                && EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>())
            {
                m_HoveredSlot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();
            }
        }
        else
        {
            // pointerId -1 is the left mouse button in Unity's pointer conventions; the first
            // raycast hit that carries a GUIItemSlot wins.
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
    #endregion

    #region METHODS
    private void RefreshVehicleInfo()
    {
        // No slot or an empty one hides the panel; a non-empty slot owned by another window leaves
        // the panel as it was.
        if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
        {
            m_VehicleInfo.SetActive(false);
        }
        else if (IsMySlot(m_HoveredSlot))
        {
            m_VehicleInfo.SetActive(true);
            // The item data name is used as a localization key, and the name plus "_desc" as the
            // description key.
            m_VehicleName.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name);
            m_VehicleDesc.text = LocalizedTexts.Get(m_HoveredSlot.Item.ItemData.name + "_desc");

            m_VehiclePrice.text = GetSellPriceForVehicle(m_HoveredSlot.Item.ItemData).ToString();
        }
    }

    public int GetSellPriceForVehicle(ItemData itemData) //from the vehicle shop / vehicle trader
    {
        return m_VehicleShop.GetSellPrice(itemData);
    }

    private bool IsMySlot(GUIItemSlot slot)
    {
        // A slot belongs to this trader when it sits below it in the hierarchy.
        return slot.GetComponentInParent<GUIVehicleTrader>() == this;
    }

    public void Init(VehicleShop vehicleShop)  // initialize the trader interaction - create visuals etc
    {
        m_VehicleShop = vehicleShop;
        Open();
    }

    public void ShowVehiclesForSale()
    {
        m_VehiclesForSaleContainer.gameObject.SetActive(true);

        // Hides the inventory's main view and links the sale slots; ShowEQ sets the same label
        // key, but the two methods swap the callback, so button 0 toggles between the views.
        GUIManager.Instance.Inventory.SetMainVisibility(false);
        GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlots);
        GUIManager.Instance.Inventory.SetOptionButton(0, true, "VehicleTrader_SellVehicles", ShowEQ);
        GUIManager.Instance.Inventory.HideSleepButton();
    }

    public void ShowEQ()
    {
        GUIManager.Instance.Inventory.SetMainVisibility(true);
        GUIManager.Instance.Inventory.LinkExternalItemSlots(null);
        GUIManager.Instance.Inventory.SetOptionButton(0, true, "VehicleTrader_SellVehicles", ShowVehiclesForSale);
        m_VehiclesForSaleContainer.gameObject.SetActive(false);
        GUIManager.Instance.Inventory.HideSleepButton();
    }

    private void FillVehiclesContainer()
    {
        // Builds a new list each time and destroys the old slot objects under Content.
        GUIItemSlots = new List<GUIItemSlot>();

        Utils.DestroyChildrenOf(m_VehiclesForSaleContainer.Content);

        for (int i = 0; i < m_VehicleShop.GetVehiclesForSaleCount(); i++)
        {
            GameObject vehicleGO = m_VehicleShop.GetVehicleForSale(i);
            VehicleTradeItem vehicleTradeItem = m_VehicleShop.FindVehicleTradeItem(vehicleGO);
            if (vehicleTradeItem != null) //VEHICLE ITEM
            {
                GUIItemSlot slot = Instantiate(m_VehiclesForSaleContainer.GUIItemSlotPrefab, m_VehiclesForSaleContainer.Content);
                // The slot ID is the index in the shop's sale list, so IDs skip entries that match
                // neither lookup.
                slot.ID = i;
                //Temp vehicle game object
                var temp = Instantiate(vehicleTradeItem);   //temporary copy of the vehicle item
                temp.transform.position = Vector3.zero;
                temp.gameObject.SetActive(false);
                temp.IgnoreSave = true;
                temp.name = $"TEMP_{i}";                    //giving it a temporary name
                m_TempItems.Add(temp);                      //adding TEMP in m_TEMP list
                slot.Initialize(temp, 1);

                GUIItemSlots.Add(slot);
            }
            else
            {
                // Fallback for sale entries that are not vehicles; entries matching neither lookup
                // get no slot.
                ItemData itemData = m_VehicleShop.FindNonVehicleTradeItem(vehicleGO);
                if (itemData != null)
                {
                    GUIItemSlot slot = Instantiate(m_VehiclesForSaleContainer.GUIItemSlotPrefab, m_VehiclesForSaleContainer.Content);
                    slot.ID = i;

                    Item temp = Instantiate(itemData.ItemPrefab);
                    temp.transform.position = Vector3.zero;
                    temp.gameObject.SetActive(false);
                    temp.IgnoreSave = true;
                    temp.name = $"TEMP_{i}";
                    m_TempItems.Add(temp);
                    slot.Initialize(temp, 1);

                    GUIItemSlots.Add(slot);
                }
            }
        }
        // Sets up gamepad navigation over the freshly built slots.
        ControllerSupport.MakeListControllerFriendly(GUIItemSlots);
    }
    #endregion
}
