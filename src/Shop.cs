/*
 * Runs a trading point that keeps an ItemContainer of wares, filled from three tiered ingredient
 * lists, and prices buying, selling, repairing and stealing from the owner's relations with the
 * player and, for listed shops, from the market. Start finds the stock container among child
 * items, generates stock and subscribes to new time periods, which reset theft counters and can
 * regenerate stock. The scene-side ShopSetup (lights, doors, traders, speaking NPC) is attached
 * only once the multi-scene area has loaded and is dropped again on unload, so m_Setup can be
 * null. Update throttles Refresh, which drives the setup visuals and ejects the player at closing.
 * Save data packs stock rows, counters and a list of configured ware names, which PostLoad
 * compares against the current lists to add newly configured wares.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shop : MonoBehaviour, IInteractive, ISaveObject, IZoneTarget
{
    #region EDITABLE VARS
    /// <summary>
    /// If true, each new time period wipes the stock and regenerates it from the three lists; if
    /// false, sold-out wares stay sold out.
    /// </summary>
    [SerializeField] private bool m_bClearAndRegenerateStockEveryDay = true;

	/// <summary>
	/// IsOpen compares whole hours inclusively, so with 8 and 16 the shop is open from 8:00 until
	/// 16:59.
	/// </summary>
	[SerializeField] private int m_iOpeningHour = 8;
	[SerializeField] private int m_iClosingHour = 16;

    /// <summary>
    /// Seconds between Refresh runs. Refresh only resets the timer when it gets past its trading
    /// check, so while that check blocks it, Refresh is retried every frame.
    /// </summary>
    [SerializeField] private float m_fRefreshInterval = 5.0f;
    [SerializeField] private float m_fMinDistanceForInternalLights = 50.0f;
    [SerializeField] private float m_fMinDistanceForExternalLights = 100.0f;
    /// <summary>
    /// Base fraction of the price paid to the player. GetSellFactor adds a relation bonus and
    /// clamps the total to 0.5–0.7, so a value outside that range is overridden.
    /// </summary>
    [SerializeField] private float m_fSellFactor = 0.5f;
    [SerializeField] private float m_fRepairFactor = 0.5f;

    /// <summary>
    /// When true, the zone callbacks track whether the player is inside and Refresh teleports them
    /// out at closing. When false, m_bPlayerInside is never set, so Refresh always treats the
    /// player as outside.
    /// </summary>
    [SerializeField] private bool m_bMovePlayerOutsideWhenClosed = false;

    [SerializeField] private bool m_bRepairAvailable = false;

    /// <summary>
    /// Destination used by MovePlayerOutside; if null, the player stays put but still hears the
    /// closing line.
    /// </summary>
    [SerializeField] private Transform m_tPlayerTeleportPoint;
    /// <summary>
    /// Origin of the grid that GetObjectSpawnPos searches for carried furniture.
    /// </summary>
    [SerializeField] private Transform m_tItemSpawnPoint;
    [SerializeField] private Transform m_tPetSpawnPoint;

    /// <summary>
    /// Maps an item's buy price to a base steal chance in percent; GetStealChance subtracts 30 per
    /// quiet steal this period.
    /// </summary>
    [SerializeField] private AnimationCurve m_acStealValueOverChance;
    [Tooltip("Items priced higher than this won't stealable.")]
    [SerializeField] private int m_iStealPriceThreshold = 150;

    [Header("Those items are always for sale")]
    [SerializeField] protected Ingredient[] m_DefaultStock;
    [Header("Those items require NEUTRAL relations")]
    [SerializeField] protected Ingredient[] m_ImprovedStock;
    [Header("Those items require FRIENDLY relations")]
    [SerializeField] protected Ingredient[] m_BestStock;

    [Header("Will not buy more items than set here")]
    [SerializeField] private Ingredient[] m_BuyLimits;

    [Header("Will not display to sell directly from carts")]
    [SerializeField] private ItemData[] m_ItemDatasBlockedForSaleFromVehicle;

    [Header("DLC")]
    [SerializeField] private DLCManager.DLCID m_iRequiredDLC;

    [Header("Pets")]
    [SerializeField] private GameObject m_DogForSale;
    [SerializeField] private int m_iDogPrice = 1000;
    [SerializeField] private GameObject m_CatForSale;
    [SerializeField] private int m_iCatPrice = 600;
    #endregion

    #region COMPUTABLE VARS
    /// <summary>
    /// Guards OnSceneLoadedByArea and OnSceneDestroyedByArea so each runs once per load cycle.
    /// Setup sets it even when no matching ShopSetup is found.
    /// </summary>
    protected bool			m_bAssetsLoaded = false;
	/// <summary>
	/// Null until Setup finds the matching ShopSetup. GetOwner reads it unchecked, so pricing and
	/// relation checks expect a loaded setup.
	/// </summary>
	protected ShopSetup		m_Setup;

	private Transform		m_tCamera;

	/// <summary>
	/// While true, Refresh skips setup, light, door and trader updates.
	/// </summary>
	private bool			m_bPlayerInside = false;
	/// <summary>
	/// Set through LockTemporarily and makes IsOpen false. OnNewTimePeriod clears it unless a save
	/// is loading.
	/// </summary>
	private bool			m_bLockedTemporarily = false;
	private bool			m_bStealingLocked = false;
    public bool				m_bFightingLocked = false;

	/// <summary>
	/// Days left during which OpenUI refuses trade. Catching the player sets it to
	/// ms_iDaysLockedAfterStealing, each time period lowers it by one, and it is saved.
	/// </summary>
	private int				m_iStealingLockedDays = 0;
	/// <summary>
	/// Quiet steals since the last time period. Each one lowers the next steal chance by 30 points.
	/// </summary>
	private int				m_iPlayerSuccessfulSteals = 0;
    private static int		ms_iDaysLockedAfterStealing = 3;

	private NPCSpeakingAbility	m_NPCSA;

	/// <summary>
	/// Starts at 2, so the first Refresh runs two seconds after spawn; it is saved so a loaded shop
	/// keeps its phase.
	/// </summary>
	private float			m_fRefreshTimer = 2.0f;
	private float			m_fDistanceToCamera = 100.0f;

	/// <summary>
	/// Item names restored from a save; PostLoad falls back to these when the save had no
	/// comparison list.
	/// </summary>
	private List<string>	m_sLoadedStockItemIDs = new List<string>();
	/// <summary>
	/// Configured ware names read from a save's StockComp section; PostLoad adds only wares missing
	/// from it.
	/// </summary>
	private List<string>	m_sPostStockCompNames = new List<string>();
	#endregion

	#region PROPERTIES
	public Transform m_TPlayerTeleportPointGet
    {
        get { return m_tPlayerTeleportPoint; }
    }

    public Ingredient[] GetDefaultStock
    {
        get { return m_DefaultStock; }
    }
    public Ingredient[] GetImprovedStock
    {
        get { return m_ImprovedStock; }
    }
    public Ingredient[] GetBestStock
    {
        get { return m_BestStock; }
    }

    /// <summary>
    /// Load and unload
    /// </summary>
    public MultiSceneArea MultiSceneArea { get; set; }

	/// <summary>
	/// When true, GetInteractions offers nothing even while open.
	/// </summary>
	public bool LockInteracions = false;

    /// <summary>
	/// Price depend on market
    /// </summary>
    protected bool _priceDependOnMarket;

	public bool GetPriceDependOnMarket
    { 
	    get { return _priceDependOnMarket; }
    }

    /// <summary>
    /// Items stock.
    /// </summary>
    protected ItemContainer m_Stock;

    /// <summary>
    /// Pets
    /// </summary>
    public GameObject DogForSale { get { return m_DogForSale; } }
    public int DogPrice { get { return m_iDogPrice; } }

    public GameObject CatForSale { get { return m_CatForSale; } }
    public int CatPrice { get { return m_iCatPrice; } }

    public Transform PetSpawnPoint { get { return m_tPetSpawnPoint; } }
    #endregion

    #region PROTECTED
    protected virtual void Start()
	{
		m_tCamera = CameraController.Instance.transform;

		// search for container name. If it is not in prefab - it was spawned in code at runtime
		Item[] Items = GetComponentsInChildren<Item>();
		// The first child Item whose name contains "Stock" becomes the container. It gets
		// season-wipe immunity and unlimited capacity, and it is excluded from its own save
		// because the shop saves its contents.
		foreach(Item i in Items)
		{
			if(i.name.Contains("Stock"))
			{
				m_Stock = i.ItemContainer;
				m_Stock.SetImmuneToSeasoneWipe = true;
				m_Stock.SetMaxCapacity = float.MaxValue;
				i.IgnoreSave = true;
				break;
			}
		}

		// Stock exists before the time subscription, so wares are on the shelves at once; a later
		// save load clears and refills them.
		GenerateStock(); // fill shelves with starting stock
        TimeController.Instance.OnNewTimePeriod += this.OnNewTimePeriod;

        _priceDependOnMarket = MarketManager.Instance.IsShopOnTheList(this);
    }

	protected virtual void Update()
	{
		m_fRefreshTimer -= Time.deltaTime;
		if(m_fRefreshTimer <= 0.0f)
			Refresh();
	}

    public virtual void GetInteractions(List<Interaction> list)
    {
        // Without a loaded setup there is no owner to ask, so nothing is offered.
        if (m_Setup == null)
            return;

        AINPC npc = m_Setup.GetOwner();

		if (IsOpen() && !LockInteracions)
		{
			// An ownerless shop offers its own "Shop" interaction that calls OpenUI; with an
			// owner, the NPC supplies the interactions instead.
			if (!npc)
				list.Add(new Interaction("Shop", null, gameObject, OpenUI));
			else
				npc.GetInteractions(list);
		}
	}

	public virtual void OpenUI()
	{
		// Three refusals are checked in order: the version lock, the theft lock and a beaten
		// trader. Each speaks through the trader and aborts.
		if (Version.Instance.GetVersionData.LockShops)
		{
            Speak("Demo_ShopsLocked");
			return;
		}

		// shops are locked if player steals or is beaten (no witness)
		if (m_iStealingLockedDays > 0)
		{
			// The int overload of Random.Range excludes its maximum, so the text ID ends in 1, 2
			// or 3.
			Speak("Shop_NoTradeWithThief_" + UnityEngine.Random.Range(1, 4));
			return;
		}

		if (IsAnyTraderBeaten())
		{
			Speak("Shop_NoTradeWithBully_" + UnityEngine.Random.Range(1, 4));
			return;
		}

		Debug.Log("name of open shop: " + transform.name);

		GUIManager.Instance.OpenShopWindow(this);
		GUIKnowledgeBase.Instance.TryToShowTopic("Trade");
	}

	/// <summary>
	/// Needs m_NPCSA, which exists only after PrepareFromSetup, on an object that also has an
	/// AINPC.
	/// </summary>
	protected virtual void Fight()
    {
		// Fight
        m_NPCSA.GetComponent<AINPC>().ForceFight();
    }

	// called in Update
	private void Refresh()
	{
		// Returning here skips the timer reset, so Refresh keeps retrying until the mouse button
		// is released or the window closes.
		if(IsTradingNow()) // do not refresh in the middle of shopping
			return;

		m_fRefreshTimer = m_fRefreshInterval;

		m_fDistanceToCamera = Vector3.Distance(transform.position, m_tCamera.position);
		
		// if player is indoors
		if(!IsOpen())
		{
			if (m_bPlayerInside)
				if(m_bMovePlayerOutsideWhenClosed)
					MovePlayerOutside();

			// CLOSE TRADE
			if (IsTradingWithMe())
				GUIManager.Instance.CloseAllWindows();
		}
			
		// Setup is retried here while m_Setup is null and the area is loaded with the manager
		// done, which covers shops whose area loaded before the manager finished.
		if (!m_bPlayerInside)
		{ 
			// perf - only deactivate lights and setup when player is OUTSIDE
			if (m_Setup == null && this.MultiSceneArea != null && MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done)
				Setup();

			if (m_Setup != null)
			{
				// External lights need darkness and the camera within 100 units by default;
				// internal lights need the shop open and the camera within 50.
				m_Setup.SetExternalLights(IsDarkEnough() && m_fDistanceToCamera <= m_fMinDistanceForExternalLights);
				m_Setup.SetInternalLights(IsOpen() && m_fDistanceToCamera <= m_fMinDistanceForInternalLights);

				m_Setup.SetDoorsAndBars(IsOpen());
				m_Setup.SetVisibleAssortment(IsOpen());
				m_Setup.SetTraders(IsOpen());
			}	
		}
	}
	#endregion

	#region STOCK MANAGEMENT
	// removes all stock
	public void ClearStock()
	{
        m_Stock.RemoveAllItems();
	}

	/// <summary>
	/// Adds every tier regardless of relations, since relation gating happens at purchase. Amounts
	/// are truncated (2.7 becomes 2), and entries with no amount or with BlockSelling are skipped.
	/// Wares are added on top of current stock, so callers clear first for a fresh set.
	/// </summary>
	private void GenerateStock()
	{
		foreach (Ingredient i in m_DefaultStock)
		{
			if (i._fAmount > 0f && !i._itemData.BlockSelling)
            {
				m_Stock.AddItemsFromData(i._itemData, (int)i._fAmount);
			}
		}

        foreach (Ingredient i in m_ImprovedStock)
        {
            if (i._fAmount > 0f && !i._itemData.BlockSelling)
            {
                m_Stock.AddItemsFromData(i._itemData, (int)i._fAmount);
            }
        }

        foreach (Ingredient i in m_BestStock)
        {
            if (i._fAmount > 0f && !i._itemData.BlockSelling)
            {
                m_Stock.AddItemsFromData(i._itemData, (int)i._fAmount);
            }
        }
	}

	/// <summary>
	/// Matches by asset name across all three lists. A name present in two lists is added once per
	/// match, and a name in none adds nothing, so saved wares no longer configured vanish on load.
	/// </summary>
	private void AddToStock(string sItemID, int iAmount)
	{
		foreach (Ingredient i in m_DefaultStock)
        {
			if(sItemID == i._itemData.name)
            {
				m_Stock.AddItemsFromData(i._itemData, iAmount);
			}
		}

        foreach (Ingredient i in m_ImprovedStock)
        {
            if (sItemID == i._itemData.name)
            {
                m_Stock.AddItemsFromData(i._itemData, iAmount);
            }
        }

        foreach (Ingredient i in m_BestStock)
        {
            if (sItemID == i._itemData.name)
            {
                m_Stock.AddItemsFromData(i._itemData, iAmount);
            }
        }
    }

    private void RemoveItem(ItemData data)
    {
        m_Stock.RemoveItemByData(data);
    }
    #endregion

    #region PLAYER/INTERACTION
    private void MovePlayerOutside()
    {
        // Cleared first because the Refresh at the end would otherwise call this method again.
        // That Refresh also updates lights and doors immediately instead of waiting for the timer.
        m_bPlayerInside = false; // to prevent repetition
		if (m_tPlayerTeleportPoint != null)
        {
            Player.Instance.transform.position = m_tPlayerTeleportPoint.position;
            Player.Instance.transform.rotation = m_tPlayerTeleportPoint.rotation;
            CameraController.Instance.CurrentCameraTarget.ForceFullTransition();
        }
		Speak("Shop_WeAreClosing");
		DatePrinter.Instance.AutoFadeOut();
		Refresh();
    }

	// triggered by collider outside of the shop.
	// if shop in SceneArea - it is triggered when entering SceneArea.
    public virtual void OnZoneEntered(GameObject zone, GameObject who)
    {
		// The player is marked inside only when entering during opening hours, so someone who
		// walks in while closed is not ejected. The Player component may sit on the collider or on
		// a parent.
		if (m_bMovePlayerOutsideWhenClosed)
		if(IsOpen())
        {
			// is inside
            Player p = who.GetComponent<Player>();
			if(p == null)
				p = who.GetComponentInParent<Player>();
            if (p != null)
            {
                m_bPlayerInside = true;
            }
        }
    }

    public virtual void OnZoneLeft(GameObject zone, GameObject who)
    {
		// Leaving clears the flag whatever the hour.
		if (m_bMovePlayerOutsideWhenClosed)
        {
            Player p = who.GetComponent<Player>();
            if (p == null)
                p = who.GetComponentInParent<Player>();
            if (p != null)
            {
                m_bPlayerInside = false;
            }
        }
	}
    #endregion

    #region MONEY TRANSACTIONS
    /// <summary>
    /// Pays quantity times GetSellPrice: 3 items at 8 pay 24. Market shops then report the sale to
    /// the market.
    /// </summary>
    public void OnItemsBoughtFromPlayer(ItemData data, int iQuantity)
    {
        // give money
        Player.Instance.ChangeMoneyViaGameMechanic(iQuantity * GetSellPrice(data));

        if (_priceDependOnMarket)
        {
			MarketManager.Instance.UpdateImpactPlayer(data, iQuantity);
        }
    }

    /// <summary>
    /// Charges quantity times GetBuyPrice, then tells quests. For world-object wares, one inventory
    /// copy is swapped for a spawned object, whatever the quantity.
    /// </summary>
    public virtual void OnItemsSoldToPlayer(ItemData data, int iQuantity)
	{
		// take money
		Player.Instance.ChangeMoneyViaGameMechanic(-iQuantity * GetBuyPrice(data));
        QuestManager.Instance.OnPlayerBoughtItem(data, iQuantity);

        GeneralTradeItem generalTradeItem = data.ItemPrefab.GetComponent<GeneralTradeItem>();
        if (generalTradeItem != null)
        {
            GameObject targetObject = Object.Instantiate(generalTradeItem.SpawnPrefab);
            targetObject.name = generalTradeItem.SpawnPrefab.name;
            Player.Instance.Inventory.RemoveItem(data, 1);
            targetObject.transform.SetParent(DynamicsHolder.Instance.transform, true);

            // special case for ladders
            Ladder ladder = targetObject.GetComponent<Ladder>();
            // Ladders are put straight into the player's hands and the windows close; other
            // spawned objects are highlighted instead.
            if (ladder != null)
            {
                Player.Instance.ForceSetActivity(typeof(TakeLadderActivity), ladder.gameObject);
                GUIManager.Instance.CloseAllWindows();
            }
            else
            {
                CameraController.LookAtAndHighlight(targetObject, Color.green);
            }
        }

        // Furniture that must be carried is spawned as a dropped item at a free spot found near
        // m_tItemSpawnPoint.
        FurnishingItem furnishingItem = data.ItemPrefab.GetComponent<FurnishingItem>();
        if (furnishingItem != null && furnishingItem.ItemData.MustBeCarried)
        {
            Item newObject = Object.Instantiate(data.ItemPrefab);
            newObject.name = data.name;
            Player.Instance.Inventory.RemoveItem(data, 1);
            newObject.transform.SetParent(DynamicsHolder.Instance.transform, true);
            newObject.transform.position = GetObjectSpawnPos();
            newObject.Initialize(Item.ItemState.DROPPED);
			CameraController.LookAtAndHighlight(newObject.gameObject, Color.green);
        }
    }

    /// <summary>
    /// The price is passed in, not recomputed here.
    /// </summary>
    public virtual void OnItemRepairedByPlayer(Item item, int iPrice)
    {
        // take money
        Player.Instance.ChangeMoneyViaGameMechanic(-iPrice);
		QuestManager.Instance.OnPlayerRepairedItem(item);
	}


    #endregion

    /// <summary>
    /// Scans 20 layers of a 4×4 grid in 1-unit steps along world right and forward, with layers 2
    /// units apart, each point lifted 1.02 above its layer base. Example: x=1, z=2, i=0 gives spawn
    /// + (1, 1.02, 2). OverlapBox takes half extents, so each test box is 2×4×2 and ignores
    /// triggers. The first empty cell wins; if all 320 are blocked, the spawn point itself is
    /// returned.
    /// </summary>
    private Vector3 GetObjectSpawnPos()
    {
        Vector3 size = new Vector3(1, 2, 1);

        for (int i = 0; i < 20; i++)
        {
            for (int x = 0; x < 4; x++)
            {
                for (int z = 0; z < 4; z++)
                {
                    Vector3 pos = m_tItemSpawnPoint.position + Vector3.right * x * size.x + Vector3.forward * z * size.z + Vector3.up * (i * size.y + size.y * 0.51f);


                    if (Physics.OverlapBox(pos, size,Quaternion.identity,Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore).Length == 0)
                    {
                        return pos;
                    }
                        
                }
            }
        }

        return m_tItemSpawnPoint.position;
    }

    #region GAMEPLAY EVENTS
    public virtual void OnNewTimePeriod()
	{
		// During a save load, loaded counters and stock must survive, so nothing is reset.
		if(SaveFileManager.IsLoading)
			return;
		else
			m_bLockedTemporarily = false;

		if(m_iStealingLockedDays > 0)
			m_iStealingLockedDays--;

		m_iPlayerSuccessfulSteals = 0;
		
		if (m_bClearAndRegenerateStockEveryDay)
		{
			ClearStock();
			GenerateStock();
		}
	}

    // called by item
    public void OnPlayerCaughtStealing()
    {
        // The lock length comes from the static default of 3 time periods; the chosen line ends in
        // 1, 2 or 3.
        Speak("Shop_CaughtStealing_" + UnityEngine.Random.Range(1, 4));

		// lock shop
		m_iStealingLockedDays = ms_iDaysLockedAfterStealing;  
    }

    /// <summary>
    /// Each quiet steal lowers the next chance by 30 points and takes the ware off the shelf.
    /// </summary>
    public void OnPlayerStoleItemQuietly(ItemData data)
    {
		m_iPlayerSuccessfulSteals++;
        RemoveItem(data);
    }

    public void Speak(string sTextID)
	{
        // Silent when no setup is loaded, because m_NPCSA is then null.
        if ( m_NPCSA != null )
            m_NPCSA.Speak( LocalizedTexts.Get(sTextID));
	}
    #endregion

    #region MISC
    public void LockTemporarily(bool l)
	{
		m_bLockedTemporarily = l;
		// The timer is shortened so doors and lights follow the new state within a second.
		m_fRefreshTimer = 1.0f;
	}

	// locks trading and/or stealing
	public void LockStealing(bool l)
	{ 
		// Only read back through IsStealingLocked.
		m_bStealingLocked = l;
	}

    public void LockFighting(bool l)
	{
		m_bFightingLocked = l;
	}

	/// <summary>
	/// Uses the same filter as GenerateStock but leaves the tier lists alone, so the next
	/// regenerating time period restores the configured stock.
	/// </summary>
	public void ForceStock(Ingredient[] ings)
    {
        ClearStock();
        foreach (Ingredient i in ings)
        { 
			if (i._fAmount > 0f && !i._itemData.BlockSelling)
			{
				m_Stock.AddItemsFromData(i._itemData, (int)i._fAmount);
			}
		}
    }

    public ItemContainer GetStock()
    {
        return m_Stock;
    }

    /// <summary>
    /// Sell price is priuce that PC receive to pocket
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public int GetSellPrice(ItemData data)
	{
        // Market shops pay market price × (factor + 0.5): at a factor of 0.6, a market price of 20
        // pays 22. Otherwise the result is price × factor rounded up: 15 × 0.5 = 7.5, paid as 8.
        if (_priceDependOnMarket)
        {
            return Mathf.CeilToInt(MarketManager.Instance.GetCurrentPriceForItemData(data) * (GetSellFactor() + 0.5f));
        }

        return Mathf.CeilToInt(data.Price * GetSellFactor());
	}

    /// <summary>
    /// Buy price is the amount of money/income that equal to requested item.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public int GetBuyPrice(ItemData data)
	{
		// The discount is 0.9 at Neutral and 0.8 at Friendly. If the owner is the current wife, it
		// drops by a further 0.1 or 0.15 (Friendly gives 0.65), and two name-based pairings
		// subtract another 0.1.
		float fDiscount = 1.0f;
		AINPC owner = GetOwner();
		if(owner)
		{
			AINPC.PlayerRelationsLevel prl = owner.GetPlayerRelationsLevel();
			if(prl >= AINPC.PlayerRelationsLevel.Friendly)
				fDiscount = 0.8f;
			else if(prl >= AINPC.PlayerRelationsLevel.Neutral)
				fDiscount = 0.9f;

			// discounts for wife DLC
			AINPC wife = WifeManager.Instance.GetCurrentWife;
			if (wife != null)
			{
				if (owner == wife)
				{
					if(prl >= AINPC.PlayerRelationsLevel.Friendly)
						fDiscount -= 0.15f;
					else if(prl >= AINPC.PlayerRelationsLevel.Neutral)
						fDiscount -= 0.1f;
				}

				// Tekla and Ann's husband
				if (wife.name.Contains("Ann") && this.name.Contains("Tekla"))
					fDiscount -= 0.1f;

				// Tadeus and Helen's husband
				if (wife.name.Contains("Helen") && this.name.Contains("Tadeus"))
					fDiscount -= 0.1f;
			}
		}

		// Market shops charge market price plus base price (12 + 10 = 22). Others charge price ×
		// 1.4 rounded up, so 10 becomes 14. The discount is rounded up again: 14 × 0.9 = 12.6
		// becomes 13.
		int buyPrice = 0;
        if (_priceDependOnMarket)
        {
            float basePrice = data.Price;
			buyPrice = Mathf.CeilToInt(MarketManager.Instance.GetCurrentPriceForItemData(data) + basePrice);
        }
        else
        {
            buyPrice = Mathf.CeilToInt(data.Price * 1.4f); // price increased by 40%
        }
		return Mathf.CeilToInt(buyPrice * fDiscount); // apply reputation discounts
    }

	public int GetRepairPrice (Item item)
	{
		// GetDamageNormalized gives the condition left, so this is the damaged fraction. With a
		// buy price of 40, a value of 0.25 and a factor of 0.5, the repair costs 5.
		float time = (1 - item.GetDamageNormalized());
		int b = GetBuyPrice(item.ItemData);
		return Mathf.FloorToInt(b * time * m_fRepairFactor);
	}

    public float GetSellFactor()
    {
		float fSellFactor = 0.0f;
        if (GetOwner())
        {
			AINPC.PlayerRelationsLevel prl = GetOwner().GetPlayerRelationsLevel();
            if (prl >= AINPC.PlayerRelationsLevel.Friendly)
                fSellFactor = 0.2f;
            else if (prl >= AINPC.PlayerRelationsLevel.Neutral)
                fSellFactor = 0.1f;
        }

        // With the default 0.5: Friendly gives 0.7 and Neutral 0.6, while lower relations or no
        // owner give 0.5. A base of 0.6 at Friendly reaches 0.8 and is clamped to 0.7.
        return Mathf.Clamp(m_fSellFactor + fSellFactor, 0.5f, 0.7f);
    }

    public int GetStealChance(ItemData data)
    {
        // A curve value of 60 after two quiet steals gives 0. The cast truncates, so 42.9 becomes
        // 42.
        return (int)Mathf.Clamp(m_acStealValueOverChance.Evaluate(GetBuyPrice(data)) - (m_iPlayerSuccessfulSteals * 30),0,100);
    }

    /// <summary>
    /// True if the item appears in any tier, whatever its amount or the relations.
    /// </summary>
    public virtual bool IsProperWare(ItemData data)
    {
        for (int i = 0; i < m_DefaultStock.Length; i++)
        {
            if (m_DefaultStock[i]._itemData == data)
                return true;
        }

        for (int i = 0; i < m_ImprovedStock.Length; i++)
        {
            if (m_ImprovedStock[i]._itemData == data)
                return true;
        }

        for (int i = 0; i < m_BestStock.Length; i++)
        {
            if (m_BestStock[i]._itemData == data)
                return true;
        }

        return false;
    }

	public virtual bool IsItemBlockedForSaleFromVehicle(ItemData data)
    {
        for (int i = 0; i < m_ItemDatasBlockedForSaleFromVehicle.Length; i++)
        {
            if (m_ItemDatasBlockedForSaleFromVehicle[i] == data)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the first matching limit entry. With a limit of 10, 7 held and 5 offered, iAmount
    /// becomes 3 and the method returns true. If stock already exceeds the limit, iAmount can
    /// become zero or negative. Items with no entry are unlimited and return false.
    /// </summary>
    public bool LimitBoughtAmount(ItemData itemData, ref int iAmount)
    {
        for (int i = 0; i < m_BuyLimits.Length; i++)
        {
            if (m_BuyLimits[i]._itemData == itemData)
            {
                int shopMaxAmount = (int)m_BuyLimits[i]._fAmount;
                int currentStockAmount = m_Stock.GetNumberOfItems(itemData);
                int availableAmountToBuy = shopMaxAmount - currentStockAmount;

                if(iAmount > availableAmountToBuy)
                {
                    iAmount = availableAmountToBuy;
                    return true;
                }
                break;
            }
        }
        return false;
    }

    public bool CanPlayerAfford(ItemData data, int iItemCount)
    {
        // Compares against the total buy price for all items at the current discount.
        return Player.Instance.GetMoney >= GetBuyPrice(data) * iItemCount;
    }

	public bool ShouldPlayerBeSold(ItemData data)
	{
		// An ownerless shop counts as Neutral. Relations below Neutral block every purchase,
		// best-tier wares need Friendly, and wares in no tier are allowed.
		AINPC.PlayerRelationsLevel prl = AINPC.PlayerRelationsLevel.Neutral;
		if (GetOwner())
			prl = GetOwner().GetPlayerRelationsLevel();

		if(prl < AINPC.PlayerRelationsLevel.Neutral)	// player is not liked
			return false;								// cannot buy

		// items that are in 'improved' section of stock
		for (int i = 0; i < m_ImprovedStock.Length; i++)
			if (m_ImprovedStock[i]._itemData == data
				&& prl < AINPC.PlayerRelationsLevel.Neutral)
			{
				return false;
			}

		// items that are in 'best' section of stock
		for (int i = 0; i < m_BestStock.Length; i++)
			if (m_BestStock[i]._itemData == data
				&& prl < AINPC.PlayerRelationsLevel.Friendly)
			{
				return false;
			}

		return true;
	}

	public int LimitPlayerBuyAmount(ItemData data, int iPlayerWants)
	{
		// Floors money divided by price, so 50 money at a price of 13 allows 3. It only ever
		// lowers the request.
		int iPlayerWouldAfford = Mathf.FloorToInt((float)Player.Instance.GetMoney / (float)GetBuyPrice(data));
		if(iPlayerWants > iPlayerWouldAfford)
			iPlayerWants = iPlayerWouldAfford;

		return iPlayerWants;
	}

	/// <summary>
	/// Only relations are checked here; money and amounts are handled by the methods above.
	/// </summary>
	public virtual bool CanMakeTransaction(ItemData data, int iItemCount, out string sReasonWhyNot)
	{
		// check relations with owner
		if (!ShouldPlayerBeSold(data))
		{
			sReasonWhyNot = "Shop_BadRelations_" + UnityEngine.Random.Range(1, 4);
			return false;
		}

		sReasonWhyNot = "";
		return true;
	}
    #endregion

    #region CHECK FUNCTIONS
    public bool IsDarkEnough()
	{
		return PostProcessingManager.ms_Instance.IsLightUsingTime();
	}

	public bool IsTradingNow()
	{
		// True only while a shop window is open and the left mouse button is held, so Refresh
		// waits just during a click or drag.
		if(!GUIManager.Instance.Shop.IsOpened)
			return false;

		// unfortunately mouse button check is required to prevent
		// proper shop loading while trading
		return Input.GetMouseButton(0);
	}

	public bool IsTradingWithMe()
	{
		return GUIManager.Instance.Shop.IsOpened && GUIManager.Instance.Shop.IsUsedBy(this);
	}

    // called by GUIStealingMiniGame
    public bool IsStealingLocked()
    {
        return m_bStealingLocked;
    }

	public bool IsRepairAvailable()
	{
		return m_bRepairAvailable;
	}

    public bool IsOpen()
    {
        // With hours 8 and 16: hour 7 is closed, 16 is open and 17 is closed.
        if(m_bLockedTemporarily)
            return false;

        int iCurrentHour = TimeController.Instance.CurrentDate.Hour;
        if (iCurrentHour < m_iOpeningHour)
            return false;
        else if (iCurrentHour > m_iClosingHour)
            return false;

		return true;
    }
	#endregion

	#region LOADING
	/// <summary>
	/// Called by scene area when scene is loaded. 
	/// </summary>
	/// <param name="area"></param>
	public virtual void OnSceneLoadedByArea(GameObject area)
	{
		// If the multi-scene manager is not done yet, DelaySetup polls once a second before
		// attaching.
		if (m_bAssetsLoaded)
			return;

        this.MultiSceneArea = area.GetComponent<MultiSceneArea>();

		// need to wait for all to be setup and for Addressables to be ready
		if (MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done)
			Setup();
		else
			StartCoroutine(DelaySetup());
	}

	private System.Collections.IEnumerator DelaySetup()
	{
		bool complete = MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done;
		while (!complete)
		{
			yield return new WaitForSeconds(1);
			complete = MultiSceneManager.Instance.m_iMode == MultiSceneManager.Mode.Done;
		}

		Setup();
	}

	/// <summary>
	/// Takes the first ShopSetup under the area root that accepts this shop. m_bAssetsLoaded is set
	/// even when none matches, while Refresh keeps retrying Setup as long as m_Setup stays null.
	/// </summary>
	private void Setup()
    {
		GameObject objRoot = this.MultiSceneArea.GetRoot();
		if (objRoot != null)
		{
			ShopSetup[] setups = objRoot.GetComponentsInChildren<ShopSetup>();
			foreach (ShopSetup setup in setups)
            {
				if (setup.IsMyOwner(this))
				{
					PrepareFromSetup(setup);
					m_Setup = setup;
					break;
				}
            }
		}

		m_bAssetsLoaded = true;
	}

    public void OnSceneDestroyedByArea(GameObject area)
    {
        if (!m_bAssetsLoaded)
            return;

        this.MultiSceneArea = null;
        // Stops a pending DelaySetup so it cannot attach a setup after the area is gone.
        StopAllCoroutines();
        ClearSetup();

        m_Setup = null;
        m_bAssetsLoaded = false;
    }
	#endregion

	/// <summary>
	/// Links shop and setup both ways and takes the trader's speaking ability used by Speak and
	/// Fight.
	/// </summary>
	protected virtual void PrepareFromSetup(ShopSetup ss)
	{
		m_Setup = ss;
		m_Setup.SetShop(this);
        m_NPCSA = ss.GetTraderNPCSpeakingAbility();
	}

	protected virtual void ClearSetup()
	{
        m_NPCSA = null;
		m_Setup = null;
	}

    /// <summary>
    /// If any of traders is beaten - returns true.
    /// </summary>
    /// <returns></returns>
	private bool IsAnyTraderBeaten()
	{
        if (m_Setup && m_Setup.IsAnyNPCBeaten())
		    return true;

        return false;
	}

	public string GetOwnerName()
	{
		if(m_Setup)
			return m_Setup.GetOwnerName();

		// Without a setup, the generic localized "Shop" label is used.
		return LocalizedTexts.Get("Shop");
	}

	public AINPC GetOwner()
	{
		return m_Setup.GetOwner();
	}

	public bool IsSetup()
	{
		return m_Setup != null;
	}

	public ShopSetup GetSetup()
    {
        return m_Setup;
    }

    public bool IsDLCLocked()
    {
        if (m_iRequiredDLC == DLCManager.DLCID.None)
            return false;
  
        return !DLCManager.Instance.IsDLCAvailable(m_iRequiredDLC);
    }

    #region SAVING
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }
	
	/// <summary>
	/// Format: CurrentStock&gt;rows&lt;CurrentStock, then
	/// AddData&gt;steals:lockDays:timer&lt;AddData, then StockComp&gt;name:name…&lt;StockComp. The
	/// Substring drops the trailing colon after the last name.
	/// </summary>
	public string GiveAdditionalInfoSave()
    {
		string save = "CurrentStock>";
		save += m_Stock.GetSaveData();
		save += "<CurrentStock";

		string s = "AddData>";
		s += m_iPlayerSuccessfulSteals + ":";
		s += m_iStealingLockedDays + ":";
		s += m_fRefreshTimer;
		s += "<AddData";

        // comparison string
        string s2 = "StockComp>";
        for (int i = 0; i < m_DefaultStock.Length; i++)
        {
            s2 += m_DefaultStock[i]._itemData.name + ":";
        }
        for (int i = 0; i < m_ImprovedStock.Length; i++)
        {
            s2 += m_ImprovedStock[i]._itemData.name + ":";
        }
        for (int i = 0; i < m_BestStock.Length; i++)
        {
            s2 += m_BestStock[i]._itemData.name + ":";
        }
        s2 = s2.Substring(0, s2.Length - 1);
        s2 += "<StockComp";

        return save + s + s2;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        if(!m_bClearAndRegenerateStockEveryDay)
		{ 
			Debug.Log("HERE");
		}

		// restore shelves
		if(info.Contains("CurrentStock>"))
		{
			int iFrom = info.IndexOf("CurrentStock>");
			int iTo = info.IndexOf("<CurrentStock");
			string currentStockInfo = info.Substring(iFrom, iTo - iFrom).Replace("CurrentStock>","");
			if(currentStockInfo.Length > 0)
			{
                string[] sRows;
                if (currentStockInfo.Contains(":"))
                    sRows = currentStockInfo.Split(':');
                else //it means that shop have only one stock row
                {
                    sRows = new string[1];
                    sRows[0] = currentStockInfo;
                }

                ClearStock();
				for(int i=0;i<sRows.Length;i++)
				{ 
					if(sRows[0].Contains(","))
					{
						string[] sData = sRows[i].Split(',');
						string itemName = sData[0];
						int currentAmount = int.Parse(sData[1]);

						// this stock was handled by save, not by initial generation
						if(!m_sLoadedStockItemIDs.Contains(itemName))
							m_sLoadedStockItemIDs.Add(itemName);

						AddToStock(itemName, currentAmount);
					}
				}
			}
		}

		// restore additional data
		if(info.Contains("AddData>"))
        {
			int iFrom = info.IndexOf("AddData>");
			int iTo = info.IndexOf("<AddData");
			string currentStockAdditionalData = info.Substring(iFrom, iTo - iFrom).Replace("AddData>","");
			if(currentStockAdditionalData.Length > 0)
            {
                // Older saves have only two fields, so the refresh timer is optional.
                string[] sData = currentStockAdditionalData.Split(':');

                m_iPlayerSuccessfulSteals = int.Parse(sData[0]);
				m_iStealingLockedDays = int.Parse(sData[1]);

				// this if statement is added to be back compatible with older version of the game
				if (sData.Length > 2)
				{
				    m_fRefreshTimer = Utils.GetFloat(sData[2]);
				}
			}
		}

		// Cleared first, so a save without StockComp leaves it empty and PostLoad falls back to
		// the loaded names.
		m_sPostStockCompNames.Clear();
		// restore stock comp string
        if (info.Contains("StockComp>"))
        {
            string shopStockCompString = Utils.ExtractString(info, "StockComp>", "<StockComp");

            string[] stockCompList = shopStockCompString.Split(':');

            foreach (var i in stockCompList)
            {
                m_sPostStockCompNames.Add(i);
            }
            
        }

		return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void PostLoad()
	{
		// Every configured ware missing from the saved list gets its full amount. If the save
		// listed Salt and Flour and the config now also has Oil, only Oil is generated. The lists
		// are cleared afterwards.
		if(m_sPostStockCompNames.Count == 0)
            m_sPostStockCompNames.AddRange(m_sLoadedStockItemIDs);

        // merge all items needed to order comparison
		List<Ingredient> mergedStockLists = new List<Ingredient>();
        mergedStockLists.AddRange(m_DefaultStock);
        mergedStockLists.AddRange(m_ImprovedStock);
        mergedStockLists.AddRange(m_BestStock);

        // we iterate all items that should be "generated"
        foreach (Ingredient i in mergedStockLists)
        {
            if (i._fAmount > 0f && !i._itemData.BlockSelling && !m_sPostStockCompNames.Contains(i._itemData.name))
            {
                m_Stock.AddItemsFromData(i._itemData, (int)i._fAmount);
            }
        }

		mergedStockLists.Clear();
		m_sLoadedStockItemIDs.Clear();
		m_sPostStockCompNames.Clear();
    }

    #endregion

    #region Tempering with Default Stock

    /// <summary>
    /// Replaces a tier array without touching current stock; it takes effect at the next
    /// GenerateStock, price gating or save.
    /// </summary>
    public void ForceDefaultStock(Ingredient[] newIngs)
    {
        m_DefaultStock = newIngs;
    }

    public void ForceImprovedStock(Ingredient[] newIngs)
    {
        m_ImprovedStock = newIngs;
    }

    public void ForceBestStock(Ingredient[] newIngs)
    {
        m_BestStock = newIngs;
    }

    #endregion
}
