/*
 * Runs the shop trading window: the player sells to and buys from a Shop, steals by dropping a
 * shop item on a stealing slot, pays to repair their own items on a repair slot, and can sell
 * straight out of a nearby vehicle. Init must come first: it stores the Shop, fills the window's
 * container with the shop's stock and calls Open, which reads that Shop. Open freezes player
 * walking and subscribes to the context menu's steal and repair events, and Close undoes both.
 * Every frame, Update finds the slot under the pointer or controller selection and redraws the
 * price, steal chance and repair panels for it. Each transaction callback changes money or stock,
 * refreshes both inventories at once, and again 0.2 seconds later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GUIShop : GUIContainerWindow, IItemReceiver
{
    [SerializeField] private TextMeshProUGUI m_OwnerName;

    /// <summary>
    /// Panel and drop slot for stealing; the panel is hidden when the shop reports stealing as
    /// locked.
    /// </summary>
    [SerializeField] private GameObject m_Stealing;
    [SerializeField] private GUIItemSlot m_StealingSlot;

    /// <summary>
    /// Panel and drop slot for repairs; shown only when stealing is not locked and the shop offers
    /// repairs.
    /// </summary>
    [SerializeField] private GameObject m_Repairing;
    [SerializeField] private GUIItemSlot m_RepairSlot;
    [SerializeField] private TextMeshProUGUI m_uiItemStealChance;
    [SerializeField] private TextMeshProUGUI m_uiItemRepairPrice;
    [SerializeField] private Image m_uiItemRepairMoneyIcon;
    /// <summary>
    /// Sampled with the steal chance scaled from 0..100 to 0..1 to colour the chance label.
    /// </summary>
    [SerializeField] private Gradient m_gradStealingChance;

    [Header("Item info")]
    [SerializeField] private Vector2 _posForItemInfo;
    [SerializeField] private Vector2 _pivotItemInfo;
    [SerializeField] private Vector2 _minAnchorsInfo;
    [SerializeField] private Vector2 _maxAnchorsInfo;

    [Header("Hints")]
    [SerializeField] private GameObject m_WindmillHint;

	/// <summary>
	/// Enabled state of the player's movement controller saved in Open and put back in Close.
	/// </summary>
	private bool m_bWasPlayerWalkingEnabled = true;

	Shop m_Shop;

	GUIInventory m_PlayerInventory;

    /// <summary>
    /// Recomputed every frame; null when neither the pointer nor the controller selection is on an
    /// item slot.
    /// </summary>
    protected GUIItemSlot m_HoveredSlot;

    /// <summary>
    /// The first vehicle found within 25 units of the shop that allows direct selling; while null,
    /// the sell-from-vehicles option button stays hidden.
    /// </summary>
    private IItemCarryingVehicle m_ItemCarrier = null;

    public Shop GetShop { get { return m_Shop; } }

    void Start ()
    {}

    void Update ()
    {
        // Both Escape and the equipment input action close the shop.
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
            Close();

        // The hovered slot is found first so the info panel below uses this frame's slot.
        CheckForHoveredGuiItemSlot();
        RefreshItemInfo();
    }

    public override void Open()
    {
        base.Open();
		// Walking is turned off while the shop is open; the earlier state is kept so Close
		// restores it rather than forcing it on.
		InputBasedMovementController pmc = Player.Instance.GetComponent<InputBasedMovementController>();
		m_bWasPlayerWalkingEnabled = pmc.enabled;        
	    pmc.enabled = false;
		m_OwnerName.text = m_Shop.GetOwnerName();


        m_Stealing.SetActive(!m_Shop.IsStealingLocked());
        // Both slots send their drops to this window's GameObject; OnItemAdded tells them apart by
        // comparing slotDroppedOn.
        m_StealingSlot.Receiver = gameObject;
        m_Repairing.SetActive(!m_Shop.IsStealingLocked() && m_Shop.IsRepairAvailable());
        m_RepairSlot.Receiver = gameObject;

        Refresh();
        RefreshSellFromVehicles();

        // Invoke calls the method by its name string, so renaming DelayedRefresh silently stops
        // this second refresh.
        Invoke("DelayedRefresh", 0.2f);

        // Close removes these handlers; each Open must be matched by a Close, or the handlers are
        // attached twice and every steal or repair request runs twice.
        GUIItemContextMenu.Instance.OnRepairEvent += OnControllerRepairAttempt;
        GUIItemContextMenu.Instance.OnStealEvent += OnControllerStealAttempt;
    }

    public override void Close()
    {
        base.Close();
		_guiItemInfo.Close ();
		if (m_PlayerInventory != null)
		{
			// Undoes the icon dimming from RefreshBy and the equipped slot hidden in Init.
			m_PlayerInventory.ResetoreDefaultIconsAlpha();
			m_PlayerInventory.ShowEquippedSlot(true);
		}
		if (Player.Instance != null)
		Player.Instance.GetComponent<InputBasedMovementController>().enabled = m_bWasPlayerWalkingEnabled;

        if (GUIItemContextMenu.Instance && GUIItemContextMenu.Instance.IsOpened)
        {
            GUIItemContextMenu.Instance.Close();
        }

        GUIItemContextMenu.Instance.OnRepairEvent -= OnControllerRepairAttempt;
        GUIItemContextMenu.Instance.OnStealEvent -= OnControllerStealAttempt;
    }

// IITEMRECEIVER INTERFACE IMPLEMENTATION
    public void Init(Shop shop)
    {
        // The shop must be stored before Open runs, because Open reads its owner name and its
        // stealing and repair flags.
        m_Shop = shop;

        m_PlayerInventory = GUIManager.Instance.Inventory;

        m_PlayerInventory.HideSleepButton();
        m_PlayerInventory.ShowEquippedSlot(false);

        Initialize(shop.GetStock(), "Shop", "");

        Open();

        // Controller navigation passes from the inventory to this window: the inventory's own
        // navigation is deactivated and this window's is activated directly.
        ControllerNavigation nav = GetComponent<ControllerNavigation>();
        m_PlayerInventory.NavTarget = nav;		
		m_PlayerInventory.GetComponent<ControllerNavigation>().OnDeactivateDelayed(); //disable normal nav so that EQ doesn't become active on its own
		nav.OnActivated();//..but enable it when calling from here

		ShowWindmillHint (false);
    }

    /// <summary>
    /// Switches to selling from the stored vehicle: closes the equipment view of the sawmill or
    /// animal trader windows if open, opens the cart window for the vehicle, hides the main
    /// inventory and turns option button 1 into a way back through ShowEQ.
    /// </summary>
    public void ShowSellFromVehicles()
    {
        if (GUIManager.Instance.Sawmill.IsOpened)
        {
            GUIManager.Instance.Sawmill.ShowEQ();
        }

        if (GUIManager.Instance.AnimalTrader.IsOpened)
        {
            GUIManager.Instance.AnimalTrader.ShowEQ();
        }

        if (m_ItemCarrier != null)
        {
                GUIManager.Instance.OpenCartWindow(m_ItemCarrier, m_Shop);
        }

        GUIManager.Instance.Inventory.SetMainVisibility(false);
        m_PlayerInventory.SetOptionButton(1, true, "Sawmill_ShowEQ", new UnityEngine.Events.UnityAction(ShowEQ));
        GUIManager.Instance.Inventory.HideSleepButton();
        GUIManager.Instance.GUICart.RefreshSellAllButton();
    }

    /// <summary>
    /// Reverses ShowSellFromVehicles: shows the inventory again, closes the cart if open, and
    /// offers the vehicle button again only while a vehicle is stored.
    /// </summary>
    public void ShowEQ()
    {
        GUIManager.Instance.Inventory.SetMainVisibility(true);
        if (GUIManager.Instance.GUICart.IsOpened)
        {
            GUIManager.Instance.GUICart.Close();
        }

        m_PlayerInventory.SetOptionButton(1, m_ItemCarrier != null, "Shop_SellFromVehicles", new UnityEngine.Events.UnityAction(ShowSellFromVehicles));
        GUIManager.Instance.Inventory.LinkExternalItemSlots(null);
        GUIManager.Instance.Inventory.HideSleepButton();
        m_PlayerInventory.NavTarget = GetComponent<ControllerNavigation>();
    }

    /// <summary>
    /// Only the currently stored vehicle matters; if it is destroyed, the 25-unit scan is rerun 0.2
    /// seconds later to find another.
    /// </summary>
    public void OnItemCarriedDestroyed(IItemCarryingVehicle icv)
    {
        if (m_ItemCarrier == icv)
        {
            m_ItemCarrier = null;
            Invoke("RefreshSellFromVehicles", 0.2f);
        }
    }

    /// <summary>
    /// Redraws the stock slots, dims those the player cannot buy, then updates the player inventory
    /// for this shop.
    /// </summary>
    public override void Refresh() {
        base.Refresh();
        RefreshStockAvailability();
        m_PlayerInventory.RefreshBy(m_Shop);
    }

    /// <summary>
    /// With a controller active, the selected UI object counts if it has an item slot. Otherwise,
    /// every UI element under the mouse is raycast and the first hit with an item slot wins;
    /// EventSystem sorts these results front to back, so that is the topmost slot.
    /// </summary>
    protected void CheckForHoveredGuiItemSlot() {
		m_HoveredSlot = null;

		if (ControllerSupport.Instance.IsActive ()) {//controller
			if (EventSystem.current && EventSystem.current.currentSelectedGameObject) {
				GUIItemSlot sl = EventSystem.current.currentSelectedGameObject.GetComponent<GUIItemSlot> ();
				if (sl) {
					m_HoveredSlot = sl;
					return;
				}
			}
		} else {
			PointerEventData pe = new PointerEventData( EventSystem.current );
	        pe.pointerId = -1;
	        pe.position = Input.mousePosition;
	        List<RaycastResult> rl = new List<RaycastResult>();
	        EventSystem.current.RaycastAll( pe, rl );

	        for( int i = 0; i < rl.Count; i++ ) {
	        	GUIItemSlot sl = rl[i].gameObject.GetComponent<GUIItemSlot>();
	        	if( sl ) {
	                m_HoveredSlot = sl;
	                return;
	            }
	        }
		}
    }

    // hides/shows item's stock icon depending of player's availability to buy the item
    void RefreshStockAvailability() {

        // Full opacity only if the player can afford one unit and the shop is willing to sell this
        // item to them; otherwise 0.3.
        foreach (GUIItemSlot guiItemSlot in GUIItemSlots) {

            if (guiItemSlot.Item != null) {

                bool bCanBuy = m_Shop.CanPlayerAfford(guiItemSlot.Item.ItemData, 1) && m_Shop.ShouldPlayerBeSold(guiItemSlot.Item.ItemData);
                guiItemSlot.SetIconAlpha(bCanBuy ? 1f : 0.3f);
            }
        }
    }

    /// <summary>
    /// Clears the stored vehicle and hides the option button, then scans every item-carrying
    /// vehicle under the dynamics holder. The first that allows direct selling and is within 25
    /// units of the shop is stored, and the button is shown. For example, one at 20 units is taken,
    /// while one at 30 is skipped.
    /// </summary>
    void RefreshSellFromVehicles()
    {
        m_PlayerInventory.SetOptionButton(1, false,"", null);
        m_ItemCarrier = null;
        foreach (IItemCarryingVehicle icv in DynamicsHolder.Instance.GetComponentsInChildren<IItemCarryingVehicle>())
        {
            if (icv.EnableSellingDirectly())
            {
                if(Vector3.Distance(icv.GetGO().transform.position, m_Shop.transform.position) <= 25f)
                {
                    m_ItemCarrier = icv;
                    m_PlayerInventory.SetOptionButton(1, true, "Shop_SellFromVehicles", new UnityEngine.Events.UnityAction(ShowSellFromVehicles));
                    return;
                }
            }
        }
    }

    private void RefreshItemInfo()
    {
        // Get items on hovered slot (if present) and show item info
        if ((m_HoveredSlot == null) || m_HoveredSlot.IsEmpty)
        {
            _guiItemInfo.SetBuyInfo(false, 0);
            SetStealChance(false, 0);
            SetRepairPrice(false, 0);
        }
        else
        {
            Item item = m_HoveredSlot.Item;
            ItemData data = item.ItemData;

            // A slot inside this window is shop stock: it shows the buy price, the steal chance
            // and the relations hint. Any other slot is the player's and can only show a repair
            // price.
            if (IsMySlot(m_HoveredSlot))
            {
                _guiItemInfo.SetWithItemData(m_HoveredSlot, ItemContainer, false, _posForItemInfo, _pivotItemInfo, _minAnchorsInfo, _maxAnchorsInfo, true, 0);
                _guiItemInfo.SetBuyInfo(true, m_Shop.GetBuyPrice(data));
                SetStealChance(true, m_Shop.GetStealChance(data));
                SetRepairPrice(false, 0);
                // The hint appears when the shop refuses to sell this item to the player.
                _guiItemInfo.SetRelationsHint(!m_Shop.ShouldPlayerBeSold(data));
            }
            else
            {
                SetStealChance(false, 0);
                // The price is computed every time, but the label is shown only if the shop
                // repairs and the item can be repaired.
                SetRepairPrice(m_Shop.IsRepairAvailable() && data.CanBeRepaired, m_Shop.GetRepairPrice(m_HoveredSlot.Item));
                _guiItemInfo.SetRelationsHint(false);
            }
        }
    }

// Player is buying from shop
    public void OnItemsBoughtFromPlayer(Item item, int iQuantity, int guiSlotID) {
        WoodworkItem WWItem = item.GetComponent<WoodworkItem >();
        LivestockTradeItem ListItem = item.GetComponent<LivestockTradeItem>();
        VehicleTradeItem vehicle = item.GetComponent<VehicleTradeItem >();
        AnimalCage cage = item.GetComponent<AnimalCage>();

        if (WWItem != null)
        {
            // The payment is the woodwork item's own value scaled by the shop's sell factor;
            // afterwards every item sharing its data is removed from the shop container.
            int iAmount = WWItem.GetSellValue(m_Shop.GetSellFactor());

            Player.Instance.ChangeMoneyViaGameMechanic(iAmount);
            GUIManager.Instance.Sawmill.OnWoodworkItemDestroyed(WWItem);
			ItemContainer.RemoveAndDestroyAllItemsByData( item.ItemData );
        }
        else if (ListItem != null)
        {
            // The animal trader works out the payment from the slot ID; market demand is updated
            // only for shops whose prices follow the market.
            int iAmount = GUIManager.Instance.AnimalTrader.OnAnimalBoughtFromPlayer(guiSlotID, ListItem);

            Player.Instance.ChangeMoneyViaGameMechanic(iAmount);
            if (m_Shop.GetPriceDependOnMarket)
            {
                MarketManager.Instance.UpdateImpactPlayer(ListItem.ItemData, iQuantity);
            }
        }
        else if (cage != null)
        {
        }
        else
        {
            if (vehicle != null)
            {
                int iAmount = GUIManager.Instance.VehicleTrader.OnVehicleBoughtFromPlayer(guiSlotID, vehicle);
                Player.Instance.ChangeMoneyViaGameMechanic(iAmount);
            }
            else if (item.name.Contains("TEMP_"))
            {
                int iAmount = GUIManager.Instance.VehicleTrader.OnObjectBoughtFromPlayer(guiSlotID, item);
                Player.Instance.ChangeMoneyViaGameMechanic(iAmount);
            }
            else
            {
                ItemData data = item.ItemData;

                // The item may sit in a vehicle: either one of its parents, or the vehicle of the
                // open cart window. If so, the sold quantity is removed from that vehicle.
                IItemCarryingVehicle icv = item.GetComponentInParent<IItemCarryingVehicle>();

                if (icv == null && GUIManager.Instance.GUICart.IsOpened)
                {
                    icv = GUIManager.Instance.GUICart.GetICV();
                }

                if (icv != null)
                {
                    icv.RemoveAndDestoyItems(item.ItemData, iQuantity);
                    GUIManager.Instance.GUICart.OnSoldFromVehicle();
                    Invoke("RefreshSellAllButton", 0.15f);
                }

                m_Shop.OnItemsBoughtFromPlayer(data, iQuantity);

                // Items marked BlockSelling are not kept in the shop's stock after being bought.
                if (!IsSellableToPlayer(data))
                    ItemContainer.RemoveAndDestroyAllItemsByData(data);

                QuestManager.Instance.OnPlayerGotRidOfItem(data);
            }
        }

        Refresh();
        m_PlayerInventory.Refresh();
        m_PlayerInventory.RefreshBy(m_Shop);
        RefreshStockAvailability();
        Invoke("DelayedRefresh", 0.2f);
    }

// Player is selling
    public void OnItemsSoldToPlayer(ItemData data, int iQuantity) {
        //AchievementsCheck
        string name = data.name;
        if (name.Contains("Plow") || name.Contains("Mower") || name.Contains("Seeder")
            || name.Contains("Thresher") || name.Contains("Digger") || 
            name.Contains("Cutter") || name.Contains("Spreader"))
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.FieldsSizeMatter);
        }

        m_Shop.OnItemsSoldToPlayer(data, iQuantity);

        Refresh();
        m_PlayerInventory.Refresh();
        m_PlayerInventory.RefreshBy(m_Shop);
        Invoke("DelayedRefresh", 0.2f);
    }

    public void OnCanceledTransaction() {
        m_PlayerInventory.RefreshBy(m_Shop);
    }

// STEALING MECHANISM

    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn) {
        // Stealing takes one unit, whatever fAmount says. Items coming from the player's own
        // inventory, or with no source container, are rejected.
        if (slotDroppedOn == m_StealingSlot) {
            if (!CanAddItem(sourceContainer)) {
                Debug.Log("THIS!");
                return false;
            }

			ItemData data = item.ItemData;
            // A percentage, shown as such by SetStealChance. A chance of 0 makes the player say
            // one of four refusal lines, since Random.Range with ints excludes its upper bound.
            int iChance = m_Shop.GetStealChance(data);
            if (iChance > 0) {
                if (Utils.Chance(iChance)) {

                    // Success returns true after giving one unit to the player and telling the
                    // shop the theft went unnoticed.
                    AchievementCounter.Instance.AddStolenObject();

                    Debug.Log(data.name + " STOLEN QUIETLY");
					Player.Instance.Inventory.AddItemsToInventory(data, 1);
                    Player.Instance.Inventory.PlayRandomSound();
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(data.Icon, 1, true);
                    m_Shop.OnPlayerStoleItemQuietly(data);


                    Refresh();
                    m_PlayerInventory.Refresh();
                    m_PlayerInventory.RefreshBy(m_Shop);
                    Invoke("DelayedRefresh", 0.2f);

                    MoralitySystem.Instance.OnAction(MoralityActionType.Stealing);
                    
                    return true;
                }
                else
                { 
                    // Being caught closes every window, hurts relations with the owner and returns
                    // false; success and failure both count as a stealing action for morality.
                    Debug.Log("PLAYER CAUGHT STEALING");
                    m_Shop.OnPlayerCaughtStealing();
                    GUIManager.Instance.CloseAllWindows();
                    m_Shop.GetOwner().OnRelationsEvent(AINPC.RelationsEvent.PlayerStoleMyStuff);
                    MoralitySystem.Instance.OnAction(MoralityActionType.Stealing);
                }
            }
            else {
				Player.Instance.SpeakAbility.Speak ("Shop_StealingImpossible_" + UnityEngine.Random.Range (1, 5));
            }

            return false;
        }

        // Every path of this branch returns false, including a completed repair.
        if (slotDroppedOn == m_RepairSlot) {
            if (CanAddItem(sourceContainer)) {
                Debug.Log("THIS!");
                return false;
            }

            if (!item.ItemData.CanBeRepaired) {
                if (m_Shop != null) m_Shop.Speak("NothingToRepair");
                return false;
            }

            // A normalized value of 1 or more counts as fully intact, so there is nothing to
            // repair.
            if (item.GetDamageNormalized() >= 1f) {
                if (m_Shop != null) m_Shop.Speak("ItemAlreadyRepaired");
                return false;
            }

			int price = m_Shop.GetRepairPrice (item);
            if (Player.Instance.GetMoney < price) {
                if (m_Shop != null) m_Shop.Speak("Shop_CannotAfford_" + UnityEngine.Random.Range(1, 3));
                return false;
            }



            // Receievd item to be repaired
            item.OnRepaired();
            m_Shop.OnItemRepairedByPlayer(item, price);
            if (m_Shop != null) m_Shop.Speak("RepairComplete_" + UnityEngine.Random.Range(1, 4));
            Refresh();
            m_PlayerInventory.Refresh();
            m_PlayerInventory.RefreshBy(m_Shop);
            Invoke("DelayedRefresh", 0.2f);
            QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerRepairedItem);

            return false;
        }


        // Drops on any other slot are rejected.
        return false;
    }

    /// <summary>
    /// False for the player's inventory container and for null; true for any other container.
    /// </summary>
    public bool CanAddItem(ItemContainer sourceContainer) {
        return sourceContainer == GUIManager.Instance.Inventory.ItemContainer ? false : sourceContainer != null;
    }

    public bool IsProperWare(ItemData data) {
        return m_Shop.IsProperWare(data);
    }
    public bool LimitBoughtAmount(ItemData itemData, ref int iAmount) {
        return m_Shop.LimitBoughtAmount(itemData, ref iAmount);
    }
    /// <summary>
    /// Depends only on the item data's BlockSelling flag and not on the shop.
    /// </summary>
    public bool IsSellableToPlayer(ItemData data) {
        return !data.BlockSelling;
    }
    public bool CanPlayerAfford(ItemData data, int iItemCount) {
        return m_Shop.CanPlayerAfford(data, iItemCount);
    }
    public bool CanMakeTransaction(ItemData data, int iItemCount, out string sReasonWhyNot) {
        return m_Shop.CanMakeTransaction(data, iItemCount, out sReasonWhyNot);
    }
    public int LimitPlayerBuyAmount(ItemData data, int iPlayerWants) {
        return m_Shop.LimitPlayerBuyAmount(data, iPlayerWants);
    }
    public void Speak(string sTextID) {
        m_Shop.Speak(sTextID);
    }

// end IRECEIVER IMPLEMENTATION

    bool IsMySlot(GUIItemSlot slot) {
        // True when the nearest GUIContainerWindow above the slot is this window, meaning the slot
        // holds shop stock.
        return slot.GetComponentInParent<GUIContainerWindow>() == this;
    }

    /// <summary>
    /// The text and colour are set even when the label is hidden; for example, 75 shows "75%" in
    /// the gradient's colour at 0.75.
    /// </summary>
    void SetStealChance(bool bSet, int iValue) {
        m_uiItemStealChance.enabled = bSet;
        m_uiItemStealChance.text = iValue + "%";
        m_uiItemStealChance.color = m_gradStealingChance.Evaluate(iValue / 100f);
    }

    /// <summary>
    /// Drawn red when the player has less money than the price, for example 40 against 50, and
    /// white otherwise.
    /// </summary>
    void SetRepairPrice(bool bSet, int iValue) {
        m_uiItemRepairPrice.enabled = m_uiItemRepairMoneyIcon.enabled = bSet;
        m_uiItemRepairPrice.text = "" + iValue;
        m_uiItemRepairPrice.color = m_uiItemRepairMoneyIcon.color = Player.Instance.GetMoney >= iValue ? Color.white : Color.red;
    }

    void DelayedRefresh() {
        m_PlayerInventory.RefreshBy(m_Shop);
    }

	public bool IsUsedBy(Shop shop) {
		return m_Shop == shop;
	}

	/// <summary>
	/// Controller stealing only applies to the shop's own slots, and controller repair only to
	/// slots outside this window. Both reuse OnItemAdded with the slot's container as the source,
	/// as if the item had been dropped.
	/// </summary>
	private void OnControllerStealAttempt( GUIItemSlot slot ) {
		
		if( slot != null && IsMySlot( slot ) ) {
			OnItemAdded( slot.Item, 1f, slot.GetComponentInParent<GUIContainerWindow>().ItemContainer, m_StealingSlot );
		}
	}

	private void OnControllerRepairAttempt( GUIItemSlot slot ) {
		
		if( slot != null && !IsMySlot( slot ) ) {
			OnItemAdded( slot.Item, 1f, slot.GetComponentInParent<GUIContainerWindow>().ItemContainer, m_RepairSlot );
		}
	}

    public bool IsRepairSlotActive()
    {
        return m_Repairing.activeSelf;
    }

    public void ShowWindmillHint(bool b) {

        m_WindmillHint.SetActive(b);

    }
}
