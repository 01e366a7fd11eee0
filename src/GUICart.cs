/*
 * Shows the items carried by a vehicle in a container window and, when opened alongside a shop,
 * lets the player sell all of them at once. FillItems rebuilds the slot list and, in the same
 * pass, totals the money the shop would pay. SellAllFromVehicle pays out that stored total and
 * moves the goods into the shop's container. Each frame the window finds the slot under the mouse,
 * or the controller-selected slot, and shows its item info with the sell price. Init must be
 * called before Open so the carrier and shop are set.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class GUICart : GUIContainerWindow
{
    [SerializeField] private GameObject m_SellAllButton;
    [SerializeField] private TextMeshProUGUI m_CartName;
    [Header("Item info")]
    [SerializeField] private Vector2 _posForItemInfo;
    [SerializeField] private Vector2 _pivotItemInfo;
    [SerializeField] private Vector2 _minAnchorsInfo;
    [SerializeField] private Vector2 _maxAnchorsInfo;

    /// <summary>
    /// Cached by FillItems and reset by SellAllFromVehicle, so it reflects the contents as of the
    /// last rebuild.
    /// </summary>
    private int m_iTotalSellFromVehicleMoney;

    private IItemCarryingVehicle m_ItemCarrier;
    private Shop m_Shop;
    
    private List<GUIItemSlot> GUIItemSlotsVehicle = new List<GUIItemSlot>();

    protected GUIItemSlot m_HoveredSlot = null;
    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }
        
        CheckForHoveredGuiItemSlot();
        RefreshItemInfo();


        if (ControllerSupport.Instance.IsActive())
        {
            // Selling on gamepad X triggers on release, not on press.
            if (ControllerSupport.Instance.IsButtonUp(ControllerSupport.Button.Gamepad_X))
            {
                SellAllFromVehicle();
            }
        }
    }
    
    public void Init(IItemCarryingVehicle icv, Shop shop)
    {
        m_Shop = shop;
        m_ItemCarrier = icv;
        m_CartName.text = LocalizedTexts.Get(m_ItemCarrier.GetName());
    }

    public override void Open()
    {
        base.Open();
        FillItems();
        RefreshSellAllButton();
    }

    public int GetTotalSellMoney()
    {
        return m_iTotalSellFromVehicleMoney;
    }

    private void FillItems()
    {
        GUIItemSlotsVehicle = new List<GUIItemSlot>();
        // Children are destroyed from last to first, so removing them does not shift the indices
        // still to be visited.
        for (int i = Content.childCount - 1; i >= 0; i--)
        {
            Destroy(Content.GetChild(i).gameObject);
        }

        GUIItemSlot nSlot;
        Dictionary<Item, int> items = m_ItemCarrier.GetAllCarriedItems();
        m_iTotalSellFromVehicleMoney = 0;
        foreach (KeyValuePair<Item, int> kv in items)
        {
            // Items the shop blocks for sale from vehicles are left out of the list and the total.
            if (m_Shop != null && m_Shop.IsItemBlockedForSaleFromVehicle(kv.Key.ItemData)) continue;
            
            nSlot = Instantiate<GUIItemSlot>(GUIItemSlotPrefab, Content);
            nSlot.Initialize(kv.Key, kv.Value, GUIItemSlot.Mode.ContentChecklist);
            GUIItemSlotsVehicle.Add(nSlot);
            
            if (m_Shop != null)
            {
                if (m_Shop.IsProperWare(kv.Key.ItemData))
                {
                    int amount = kv.Value;
                    // The shop may lower the amount it will buy, and negative results count as
                    // zero. For example, 5 carried items limited to 2 at a price of 10 add 20.
                    m_Shop.LimitBoughtAmount(kv.Key.ItemData, ref amount);
                    if (amount < 0) amount = 0;
                    m_iTotalSellFromVehicleMoney += m_Shop.GetSellPrice(kv.Key.ItemData) * amount;
                }

                // Items the shop does not trade in are shown at 30% icon opacity.
                nSlot.SetIconAlpha(m_Shop.IsProperWare(nSlot.Item.ItemData) ? 1f : 0.3f);
            }
        }

        ControllerSupport.MakeListControllerFriendly(GUIItemSlotsVehicle);
        GUIManager.Instance.Inventory.LinkExternalItemSlots(GUIItemSlotsVehicle);
        
        RefreshSellAllButton();
    }

    public void OnSoldFromVehicle()
    {
        Invoke(nameof(FillItems), 0.1f);
    }

    public void SellAllFromVehicle()
    {
        if (m_iTotalSellFromVehicleMoney > 0)
        {
            // The player is paid the total from the last FillItems before any goods move, and the
            // loop below repeats that pass's filtering and limits.
            Player.Instance.ChangeMoneyViaGameMechanic(m_iTotalSellFromVehicleMoney);
            foreach (KeyValuePair<ItemData, int> kv in m_ItemCarrier.GetAllCarriedItemDatas())
            {
                if (m_Shop.IsProperWare(kv.Key) && !m_Shop.IsItemBlockedForSaleFromVehicle(kv.Key))
                {
                    int amount = kv.Value;
                    m_Shop.LimitBoughtAmount(kv.Key, ref amount);
                    if (amount < 0) amount = 0;
                    if (m_Shop != null)
                    {
                        GUIManager.Instance.Shop.ItemContainer.AddItemsFromData(kv.Key, amount);
                    }

                    m_ItemCarrier.RemoveAndDestoyItems(kv.Key, amount);
                }
            }

            // Zeroing the total stops a second press before the delayed rebuild from paying again.
            m_iTotalSellFromVehicleMoney = 0;
            Invoke(nameof(FillItems), 0.1f);

            Refresh();
        }

        RefreshSellAllButton();
    }
    
    protected void CheckForHoveredGuiItemSlot()
    {
        m_HoveredSlot = null;
        
        if (ControllerSupport.Instance.IsActive())
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                GUIItemSlot iSlot = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot>();
                if (iSlot)
                {
                    m_HoveredSlot = iSlot;
                    return;
                }
            }
        }
        else
        {
            // Pointer id -1 stands for the left mouse button. The first raycast hit that carries a
            // GUIItemSlot, nearest first, is taken as hovered.
            PointerEventData pEvent = new PointerEventData(EventSystem.current) { pointerId = -1 };
            pEvent.position = Input.mousePosition;
            List<RaycastResult> raycast = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pEvent, raycast);
            foreach (RaycastResult r in raycast)
            {
                GUIItemSlot iSlot = r.gameObject.GetComponent<GUIItemSlot>();
                if (iSlot)
                {
                    m_HoveredSlot = iSlot;
                    return;
                }
            }
        }
    }
    
    private void RefreshItemInfo()
    {
        // With nothing hovered, the buy line is hidden and the rest of the info panel is left
        // unchanged.
        if (m_HoveredSlot == null || m_HoveredSlot.IsEmpty)
        {
            _guiItemInfo.SetBuyInfo(false, 0);
            return;
        }

        ItemData iD = m_HoveredSlot.Item.ItemData;
        // Only slots inside this window get the info panel here; slots in other windows such as
        // the inventory are ignored.
        if (IsMySlot(m_HoveredSlot))
        {
            _guiItemInfo.SetWithItemData(m_HoveredSlot, ItemContainer, false, _posForItemInfo,
                _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, true, m_HoveredSlot.Duplicates);
            
            if (m_Shop)
            {
                _guiItemInfo.SetSellInfo(true, m_Shop.GetSellPrice(iD));
                
            }
            else
            {
                _guiItemInfo.SetSellInfo(false, 0);
            }
        }
    }
    
    private bool IsMySlot(GUIItemSlot slot)
    {
        return slot.GetComponentInParent<GUIContainerWindow>() == this;
    }

    public void RefreshSellAllButton()
    {
        // The button appears only while the shop window is open. Its label text (the text
        // components without a sprite asset) gets the total appended, as in "Sell all (120)".
        if (GUIManager.Instance.Shop.IsOpened)
        {
            m_SellAllButton.SetActive(true);
            int totalMoney = GetTotalSellMoney();
            foreach (TextMeshProUGUI sellAmount in m_SellAllButton.GetComponentsInChildren<TextMeshProUGUI>())
            {
                if (sellAmount.spriteAsset == null)
                {
                    sellAmount.text = LocalizedTexts.Get("Shop_SellAll") + " (" + totalMoney + ")";
                }
            }
        }
        else
        {
            m_SellAllButton.SetActive(false);
        }
    }

    public IItemCarryingVehicle GetICV() {  return m_ItemCarrier; } 
}
