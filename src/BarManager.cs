/*
 * Runs a player-owned bar as a Unity singleton: it tracks build phase, opening state, reputation
 * and earnings, spawns NPC customers from the NPC buffer, builds the serveable menu, and collects
 * seats from installed furnishing found by a physics overlap box. TimeController ticks drive
 * customer spawning and the daily reset through TimeHasChanged. Area events, build phases and
 * master power all go through TryToRefreshBarSetup to show or hide the bar's parts. Save data is
 * one string of tagged sections: LoadInformation restores values, PostLoad reapplies door and
 * setup state, and a delayed RefreshFurnishingDelayed rebuilds seats, resumes customers and sets
 * SetupDone. Spawning and name lookups need the NPC buffer, which is only fetched after all scene
 * loading has finished.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.AddressableAssets;

/// <summary>
/// Implements ISaveManager through SaveInformation, LoadInformation and PostLoad, and
/// ITimeHasChangedListener through TimeHasChanged. Instance is assigned in Awake, so the most
/// recently awakened bar is the one other code reaches.
/// </summary>
public class BarManager : MonoBehaviour, ISaveManager, ITimeHasChangedListener
{
	public static BarManager Instance = null;

	[Header("Main params")]
	[SerializeField] bool m_bActive;
	/// <summary>
	/// Upper bound of m_iReputationLevel. OnReputationChange stops levelling up here, and
	/// MaxReputation jumps straight to it.
	/// </summary>
	[SerializeField] private int m_iMaxReputationLevel = 5;
	[SerializeField] private Transform m_tFurnishingCenter;
	[SerializeField] private Transform m_tSupplyCenter;
	/// <summary>
	/// Game-clock hour at which OnNextDayReset runs. TimeHasChanged checks it only when the hour
	/// value changes, so the reset fires once when that hour begins.
	/// </summary>
	[SerializeField] private int m_iNextDayResetHour = 6;
	/// <summary>
	/// RefreshFurnishing passes width*2 as the OverlapBox half-extent, so the default 10 scans 40
	/// units along the furnishing center's local X axis.
	/// </summary>
	[SerializeField] private float m_fFurnishingAreaWidth = 10;
	[SerializeField] private float m_fFurnishingAreaLength = 10;
	/// <summary>
	/// RefreshMenuFor uses the same doubling for the supply box, so 10 scans 40 units wide around
	/// m_tSupplyCenter.
	/// </summary>
	[SerializeField] private float m_fSupplyAreaWidth = 10;
	[SerializeField] private float m_fSupplyAreaLength = 10;
	/// <summary>
	/// Game-time minutes between spawn checks. TimeHasChanged compares accumulated game seconds
	/// against this value times 60, so the default 3 allows a check once more than 180 game seconds
	/// have passed.
	/// </summary>
	[SerializeField] private float m_fCustomerCheckIntervalMin = 3;
	/// <summary>
	/// Radius around the supply center, not the furnishing center. The player must be within it for
	/// CheckForNewCustomer to spawn anyone, and it is drawn as the red gizmo sphere.
	/// </summary>
	[SerializeField] private float m_fMaxHostDistanceToSpawnCustomers = 30;
	/// <summary>
	/// Furniture recipes spawned once at m_tSpawnFurniturePoint when the final build phase is
	/// reached. Only entries whose prefab has a FurnishingItem are spawned.
	/// </summary>
	[SerializeField] private Ingredient[] m_SpawnedFurniture;
	[SerializeField] private Transform m_tSpawnFurniturePoint;

	[Header("Structure")]
	[SerializeField] private Transform m_tDoorParent;
	/// <summary>
	/// Unlocked while the bar is open, and closed and locked while it is shut. Their state and
	/// paint mode are written to this class's CDoors and DPaints sections.
	/// </summary>
	[SerializeField] private DoorNoPhysics[] m_CustomerDoors;
	[SerializeField] private DoorNoPhysics[] m_OwnerDoors;
	/// <summary>
	/// Active only while the bar is closed, because SetOpened sets each of them to !Opened.
	/// </summary>
	[SerializeField] private GameObject[] m_DoorNMCs;
	[SerializeField] private LayerMask m_InteriorDesignObjects;
	[SerializeField] private LayerMask m_MenuObjects;
	[SerializeField] private BarSignboard m_Signboard;
	[SerializeField] private BarCallBell m_CallBell;
	/// <summary>
	/// Enabled only when no BarSetup instance exists; TryToRefreshBarSetup toggles it.
	/// </summary>
	[SerializeField] private GameObject m_TemporaryCollider;
	[SerializeField] private KitchenExternal m_Kitchen;
	[SerializeField] private BarMasterSwitch m_MasterSwitch;

	[Header("Nav points")]
	[SerializeField] private Transform m_tCustomerSpawnPoint;
	[SerializeField] private Transform m_tCustomerExitPoint;
	/// <summary>
	/// Counter spots that GetFreeBarSpot hands out, taking the first unused one in array order.
	/// </summary>
	[SerializeField] private Transform[] m_tCustomerByTheBarPoint;
	[SerializeField] private Transform[] m_tCustomerQueueToBar;
	[SerializeField] private Transform m_tFightPoint;
	[SerializeField] private Transform m_tTestPoint;

	[Header("Prefabs")]
	[SerializeField] private GameObject m_OrderTrayPrefab;
	[SerializeField] public RuntimeAnimatorController m_GuestAnimatorController;
	/// <summary>
	/// Indexed directly by the iGameID passed to InitializeMinigame.
	/// </summary>
	[SerializeField] private GameObject[] m_MinigamePrefabs;

	[Header("Audio")]
	[SerializeField] private AudioClip m_acOpenClose;

	// Building params
	[Header("Building phases")]
	[SerializeField] private int m_iBuildPhasesToComplete = 3;
	private int m_iReputationLevel = 1; // Changes via difference m_iReputationFill values between 0 and 100
	private int m_iReputationFill = 0;	// Changes via OnReputationChange
	/// <summary>
	/// Last phase reported by OnPhaseBuilt. It is saved in the Basic section and compared with
	/// m_iBuildPhasesToComplete by IsBuilt.
	/// </summary>
	private int m_iBuildPhase = 0;
	private bool m_bOfficiallyReady = false;
	public string OfficialName { get; set; } = "";
	/// <summary>
	/// Daily counters are zeroed by OnNextDayReset, and the annual counter by OnNewYear. All three
	/// are saved in the Money section.
	/// </summary>
	private int m_iDailyEarnings = 0;
	private int m_iAnnualEarnings = 0;
	private int m_iDailyProvision = 0;

	// Bar elements
	private List<FurnitureSeat> m_FoodSeats = new List<FurnitureSeat>();
	/// <summary>
	/// These seat lists and m_MenuBoards are cleared and rebuilt by RefreshFurnishing. Seats are
	/// split by each installed furnishing item's use mode.
	/// </summary>
	private List<FurnitureSeat> m_GameSeats = new List<FurnitureSeat>();
	private List<FurnitureSeat> m_DanceSeats = new List<FurnitureSeat>();
	private List<BarMenuboard> m_MenuBoards = new List<BarMenuboard>();
	/// <summary>
	/// Customers currently at the bar. Each is a BarCustomer component added to the NPC's own
	/// GameObject. Spot usage, order subtraction and the group commands all iterate this list.
	/// </summary>
	private List<BarCustomer> m_CustomersPresent = new List<BarCustomer>();
	/// <summary>
	/// NPCs already served today. IsValidCustomer excludes them until OnNextDayReset clears the
	/// list, and their names are saved in the Served section.
	/// </summary>
	private List<AINPC> m_CustomersServed = new List<AINPC>();
	private BarMainDoor[] m_MainDoors;
	private BarFoodHeater[] m_Heaters;
	private BarGuestBook m_GuestBook;
	private Gramophone m_TheGramophone;
	/// <summary>
	/// One shared menu rebuilt in place by RefreshMenuFor. Whatever filter ran last, a customer's
	/// or the unfiltered null one, is what Menu returns.
	/// </summary>
	private BarMenu m_Menu = new BarMenu();
	public int AllFoodSeatsCount { get { return m_FoodSeats.Count; } }
	public int AllGameSeatsCount { get { return m_GameSeats.Count; } }

	/// <summary>
	/// LoadInformation sets this false at its start, and RefreshFurnishingDelayed sets it true
	/// again at its end.
	/// </summary>
	public bool SetupDone { get; set; } = true;
	public bool Opened { get; set; }
	public bool OfficiallyReady => m_bOfficiallyReady;
	public int ReputationLevel => m_iReputationLevel;
	public int ReputationFill => m_iReputationFill;
	/// <summary>
	/// Fill as a 0–1 ratio, for example 45 gives 0.45. It can leave that range at the maximum level
	/// or at level 1.
	/// </summary>
	public float ReputationFillRatio => m_iReputationFill / 100.0f;
	public int DailyEarnings => m_iDailyEarnings;
	public int AnnualEarnings => m_iAnnualEarnings;
	public int DailyProvision => m_iDailyProvision;
	public BarMenu Menu => m_Menu;
	public int ActiveCustomersCount { get; set; } = 0;
	public bool MasterPowerOn { get; set; } = true;
	public GameObject[] GetMinigames => m_MinigamePrefabs;
	public Transform FightPoint => m_tFightPoint;
	public ValueTuple<int, int> LoadedSeasonID { get; set; } = new ValueTuple<int, int>(-1, -1);

	/// <summary>
	/// Caches the child doors, heaters and guest book once. Children added later are not picked up
	/// by the loops that use these arrays.
	/// </summary>
	void Awake()
	{
		Instance = this;
		m_MainDoors = GetComponentsInChildren<BarMainDoor>();
		m_Heaters = GetComponentsInChildren<BarFoodHeater>();
		m_GuestBook = GetComponentInChildren<BarGuestBook>();

		// Customer doors - Unload these from save data
		for(int i=0; i<m_CustomerDoors.Length; i++){
			// Customer-door paint is left out of Paintable's own saving; this class writes and
			// restores it through the DPaints section.
			m_CustomerDoors[i].GetComponent<Paintable>().IgnoreSave = true;
		}
	}

	void Start()
	{
		// If no DLC, turn off the bar. 
		if(DLCManager.Instance.IsDLCAvailable(DLCManager.DLCID.DLC_3_Booze_Bites_Bets) == false) {
			m_bActive = false;
		}

		// Time controller always needed
		m_TC = TimeController.Instance;

		// The time listener, the post-load hook and the new-year hook are only registered for an
		// active bar. SetOpened(false) then starts it closed, which also closes and locks the
		// customer doors.
		if(m_bActive){
			m_TC.SubscribeTimeHasChangedListener(this);
			TryToRefreshBarSetup();
			// m_NPCDelayedBuffer is only assigned in DelayedSetup. Until this event fires,
			// CheckForNewCustomer returns early.
			MultiSceneManager.Instance.OnAllLoadingDoneEvent += DelayedSetup;
			m_TC.OnNewYear += OnNewYear;
			SetOpened(false);
		}
		else {
			if(BarSetup.Instance) BarSetup.Instance.Show(false);
			// The area event subscriptions below are still made for a deactivated bar, so
			// OnAreaLoaded and OnAreaUnloaded can still reach TryToRefreshBarSetup.
			gameObject.SetActive(false);
		}

		// Area loading/unloading
		MultiSceneManager.Instance.OnAreaLodingDoneEvent += OnAreaLoaded;
		MultiSceneManager.Instance.OnAreaUnloadedEvent += OnAreaUnloaded;
	}

	/// <summary>
	/// Ticks the running minigame once per frame. m_CurrentMinigame is set by InitializeMinigame
	/// and cleared by ClearMinigame.
	/// </summary>
	void Update()
	{       
        // Update active minigame
        if(m_CurrentMinigame != null) {
            m_CurrentMinigame.UpdateNow();
        }
    }

	void OnDrawGizmosSelected()
	{
		// Furnishing area
		if(m_tFurnishingCenter != null){
			Utils.DrawGizmosRect(m_tFurnishingCenter, m_fFurnishingAreaWidth, m_fFurnishingAreaLength, Color.yellow);
		}

        // Supply area
        if(m_tSupplyCenter){
			Utils.DrawGizmosRect(m_tSupplyCenter, m_fSupplyAreaWidth, m_fSupplyAreaLength, Color.green);
		}

		// Max dist to host player
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(m_tSupplyCenter.position, m_fMaxHostDistanceToSpawnCustomers);
	}


	private NPCDelayedBuffer m_NPCDelayedBuffer;
	/// <summary>
	/// Runs on the all-loading-done event and caches the NPC buffer used by spawning,
	/// BringCustomerByName and GetNPCByName.
	/// </summary>
	private void DelayedSetup()
	{
		m_NPCDelayedBuffer = NPCDelayedBuffer.Instance;
	}
	

	//
	// Customers logic
	//
	
	private TimeController m_TC;
	/// <summary>
	/// Game seconds accumulated since the last spawn check.
	/// </summary>
	private float m_fNewCustomerTimer = 0;
	/// <summary>
	/// Last hour seen by TimeHasChanged. It is saved in the Basic section, so hour-change detection
	/// carries over across a reload.
	/// </summary>
	private int m_iPreviousDateHour = 22; // day resetting starter at following hour


	/// <summary>
	/// Adds the game-time delta (DeltaTimeSpan) to the spawn timer only while IsFullyActive holds.
	/// The day-reset hour check runs on every call, even when the bar is closed or unpowered.
	/// </summary>
	public void TimeHasChanged(DateTime date)
	{
		if(IsFullyActive()){
			// New customers appear
			TimeSpan span = m_TC.DeltaTimeSpan;
			float fSeconds = (float)span.TotalSeconds;
			m_fNewCustomerTimer += fSeconds;
			if(m_fNewCustomerTimer > m_fCustomerCheckIntervalMin * 60)
			{
				// The timer is set to zero rather than reduced by the interval. A single large
				// delta, such as 600 game seconds against a 3-minute interval, therefore still
				// yields only one check.
				m_fNewCustomerTimer = 0;
				CheckForNewCustomer();
			}
		}

		// Day reset
		if(m_TC.CurrentDate.Hour != m_iPreviousDateHour){
			m_iPreviousDateHour = m_TC.CurrentDate.Hour;
			if(m_TC.CurrentDate.Hour == m_iNextDayResetHour){
				OnNextDayReset();
			}
		}
	}

	/// <summary>
	/// Linear scan of present customers by NPC reference; it behaves the same as IsCustomer.
	/// </summary>
	public bool IsNPCPresent(AINPC npc)
	{
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			if(m_CustomersPresent[i].NPC == npc) return true;
		}
		return false;
	}
 
	/// <summary>
	/// Resolves any served names restored from a save, then requires the player nearby and a free
	/// spawn point. It gathers every buffered NPC that passes IsValidCustomer and adds one at
	/// random. At most one customer is added per call.
	/// </summary>
	public void CheckForNewCustomer()
	{
		// Buffer not ready - maybe in Temple
		if(m_NPCDelayedBuffer == null) return;

		// Served customers - queue to reuse (see LoadInformation)
		if(m_sServedNPCNames.Count > 0){
			for(int i = 0; i < m_sServedNPCNames.Count; i++){
				GameObject npcGO = m_NPCDelayedBuffer.GetNPCByGameObjectName(m_sServedNPCNames[i]);
				if(npcGO != null){
					AINPC npc = npcGO.GetComponent<AINPC>();
					if(npc != null){
						m_CustomersServed.Add(npc);
					}
				}
			}
			m_sServedNPCNames.Clear();
		}

		// Player must be near the bar
		if(Vector3.Distance(Player.Instance.transform.position, m_tSupplyCenter.position) > m_fMaxHostDistanceToSpawnCustomers){
			return;
		}
		else Debug.Log("CHECKING FOR NEW GUEST");

		// At least one customer spot must be free
		if(IsTransformUsedByAnyCustomer(m_tCustomerSpawnPoint)){
			return;
		}

		// Find valid new customer - who are not already at the bar
		List<AINPC> validCandidates = new List<AINPC>();
		for(int i=0; i < m_NPCDelayedBuffer.ListOfNPCs.Count; i++){
			AINPC npc = m_NPCDelayedBuffer.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
			if(IsValidCustomer(npc)) validCandidates.Add(npc);
		}
		Debug.Log("Found " + validCandidates.Count + " valid customers");

		// No valid target
		if(validCandidates.Count == 0) return;	

		// Pick NPC
		int id = UnityEngine.Random.Range(0, validCandidates.Count);
		AINPC npcNew = validCandidates[id];
		AddNewCustomer(npcNew);

		Debug.Log("New customer: " + npcNew.name);
	}

	/// <summary>
	/// Rejects wives, NPCs already present, NPCs served today, and NPCs whose
	/// MinBarReputationToCome is above the current level. For example, level 2 rejects an NPC
	/// requiring 3.
	/// </summary>
	private bool IsValidCustomer(AINPC npc)
	{
		// No npc families for now
		if(npc.GetIsWife) return false;

		// Already at the bar
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			if(m_CustomersPresent[i].NPC == npc) return false;
		}

		// Some NPCs must not come back
		if(m_CustomersServed.Contains(npc)) return false;

		// Rep level by NPC type
		if(m_iReputationLevel < npc.MinBarReputationToCome) return false;

		return true;
	}

	/// <summary>
	/// Marks the NPC as served without adding a duplicate, attaches a new BarCustomer, lists it as
	/// present and places it at the spawn point. BringCustomerByName and LoadInformation call this
	/// without IsValidCustomer.
	/// </summary>
	private BarCustomer AddNewCustomer(AINPC npc)
	{
		// This customer can't come back
		if(!m_CustomersServed.Contains(npc)){
			m_CustomersServed.Add(npc);
		}

		// Add component, setup
		BarCustomer bc = npc.gameObject.AddComponent<BarCustomer>();
		bc.Setup(npc);
		m_CustomersPresent.Add(bc);

		bc.PlaceAt(m_tCustomerSpawnPoint);
		return bc;
	}

	/// <summary>
	/// This and the following group commands forward one call to every present customer.
	/// </summary>
	public void HurryCustomers()
	{
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			m_CustomersPresent[i].HurryUp();
		}
	}

	public void GamingCustomers()
	{
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			m_CustomersPresent[i].SetPhase(BarCustomer.Phase.GoingToMyGame);
		}
	}

	public void DancingCustomers()
	{
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			m_CustomersPresent[i].SetPhase(BarCustomer.Phase.GoingToMyDance);
		}
	}

	public void KeepCustomers()
	{
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			m_CustomersPresent[i].StayAsYouAre();
		}
	}

	public void KeepDancing()
	{
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			m_CustomersPresent[i].KeepDancing();
		}
	}

	/// <summary>
	/// Uses a substring match on the GameObject name, so the first buffered NPC whose name contains
	/// sName is added. No validity check is made, and nothing happens when no name matches.
	/// </summary>
	public void BringCustomerByName(string sName)
	{
		// Find (the first) NPC with same name ignoring locationsuffix
		for(int i = 0; i < m_NPCDelayedBuffer.ListOfNPCs.Count; i++){
			if(m_NPCDelayedBuffer.ListOfNPCs[i].NPCGO.name.Contains(sName)){
				AINPC npc = m_NPCDelayedBuffer.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
				AddNewCustomer(npc);
				return;
			}
		}
	}

	// Storing & refreshing customer feedback to player
	public class CustomerEntry
	{
		/// <summary>
		/// One guest-book row per customer name, holding summed reputation and cash and the latest
		/// comment. It is stored as "name:rep:cash:comment".
		/// </summary>
		public string m_sCustomerNameID;
		public int m_iRep;
		public int m_iCash;
		public string m_sCommentID;

		public CustomerEntry(string sNameID, int iRep, int iCash, string sCommentID)
		{
			m_sCustomerNameID = sNameID;
			m_iRep = iRep;
			m_iCash = iCash;
			m_sCommentID = sCommentID;
		}

		/// <summary>
		/// Expects the four colon-separated fields written by GetSaveData, for example
		/// "Guest:10:50:Comment1" gives rep 10 and cash 50.
		/// </summary>
		public CustomerEntry(string sData){
			string[] values = sData.Split(':');
			m_sCustomerNameID = values[0];
			m_iRep = int.Parse(values[1]);
			m_iCash = int.Parse(values[2]);
			m_sCommentID = values[3];
		}

		public string GetSaveData()
		{
			return m_sCustomerNameID + ":" + m_iRep + ":" + m_iCash + ":" + m_sCommentID;
		}
	}

	private List<CustomerEntry> m_CustomerEntries = new List<CustomerEntry>();
	public List<CustomerEntry> CustomerEntries => m_CustomerEntries;

	/// <summary>
	/// Merges by name. An existing row gets rep and cash added and its comment replaced, for
	/// example rep 10 plus -30 gives -20. Otherwise a new row is appended.
	/// </summary>
	public void AddCustomerEntry(string sNameID, int iRep, int iCash, string sCommentID)
	{
		for(int i = 0; i < m_CustomerEntries.Count; i++){
			if(m_CustomerEntries[i].m_sCustomerNameID == sNameID){
				m_CustomerEntries[i].m_iRep += iRep;
				m_CustomerEntries[i].m_iCash += iCash;
				m_CustomerEntries[i].m_sCommentID = sCommentID;
				return;
			}
		}

		m_CustomerEntries.Add(new CustomerEntry(sNameID, iRep, iCash, sCommentID));

		// Refresh gui
		if(GUIManager.Instance.GUIBarGuestBook.IsOpened){
			GUIManager.Instance.GUIBarGuestBook.Refresh();
		}
	}


	//
	// Customer events
	//
	public void OnCustomerLeaving(BarCustomer bc, bool bInstantly)
	{
		// The customer is dropped from the present list before it moves, so the bar and queue
		// spots it held count as free right away. bInstantly teleports it to the exit point
		// instead of walking there.
		m_CustomersPresent.Remove(bc);
		if(bInstantly) bc.SetAt(m_tCustomerExitPoint);
		else
			bc.MoveTo(m_tCustomerExitPoint);
		bc.SetPhase(BarCustomer.Phase.Leaving);

		// Kill
		if(bc.OrderTray) bc.OrderTray.Kill();
	}

	public void OnCustomerExcusedFromSeat(BarCustomer bc, bool bGameTable)
	{
		bc.SetPhase(BarCustomer.Phase.GettingUp);
	}

	/// <summary>
	/// Creates the tray, builds a menu filtered for this customer with other trays' orders already
	/// taken out, and lets the tray generate its order from that menu. Then it refreshes the boards
	/// and rings the bell.
	/// </summary>
	public void OnCustomerAtTheBar(BarCustomer bc)
	{
		// Prepare order & invite customer
		BarOrderTray orderTray = GiveOrderTrayTo(bc);
		RefreshMenuFor(bc);
		orderTray.GenerateOrder(m_Menu);
		// This rebuilds m_Menu without a customer filter. The customer-specific menu only lasts
		// until the order has been generated.
		RefreshAllMenuboards();
		m_CallBell.Ring(0.7f);
	}

	/// <summary>
	/// Instantiates a tray named after the customer, binds it, and places it at a child named
	/// "TrayPoint" under the customer's current transform if one exists. Otherwise it keeps the
	/// prefab's spawn pose.
	/// </summary>
	public BarOrderTray GiveOrderTrayTo(BarCustomer bc){
		GameObject orderTrayObject = Instantiate(m_OrderTrayPrefab);
		orderTrayObject.name = "OrderTray_" + bc.name;
		BarOrderTray orderTray = orderTrayObject.GetComponent<BarOrderTray>();
		orderTray.AssignCustomer(bc);

		// Position in front of customer
		if(bc.CurrentTransform){
			Transform trayPoint = bc.CurrentTransform.Find("TrayPoint");
            if(trayPoint){
                orderTray.transform.position = trayPoint.position;
                orderTray.transform.rotation = trayPoint.rotation;
            }
		}
		
		// Trays for customers standing by the bar are parented to the bar. Seated customers' trays
		// follow the customer's transform.
		if(bc.IsPhase(BarCustomer.Phase.ByTheBar)){
			orderTray.transform.parent = transform;
		}
		else{
			orderTray.transform.parent = bc.transform;
		}
		
		return orderTray;
	}

	/// <summary>
	/// Clears the old order first, so the rebuilt menu is filtered for this customer before the new
	/// order is generated. The boards are then refreshed with the unfiltered menu.
	/// </summary>
	public void OnCustomerReordered(BarCustomer bc)
	{
		// Clear old order from GUI
		bc.OrderTray.Clear();
		
		// Prepare new order
		RefreshMenuFor(bc);
		bc.OrderTray.GenerateOrder(m_Menu);
		RefreshAllMenuboards();
	}

	
	//
	// Customer pay logic
	//
	public void OnMoneyEarned(BarCustomer bc, int iCash)
	{
		// Only the bar's counters change here; the player's money is not touched by this method. A
		// null customer skips the guest-book entry.
		m_iDailyEarnings += iCash;
		m_iAnnualEarnings += iCash;

		// Store new entry
		if(bc){
			AddCustomerEntry(bc.NPC.GetMyActualName(), 0, iCash, "");
		}
	}

	/// <summary>
	/// Fraction of a customer's GambleMoney kept by the bar, for example 0.1 times 250 floors to
	/// 25.
	/// </summary>
	public static float ms_fGamingProvision = 0.1f; // percent of stakes

	public void OnGameProvisionFromCustomer(BarCustomer bc)
	{
		// Floored, so stakes below 10 at 0.1 give 0 and nothing is recorded.
		int provision = Mathf.FloorToInt(bc.GambleMoney * ms_fGamingProvision);
		if(provision > 0) {
			m_iDailyProvision += provision;
			// Passing null keeps provisions out of the guest book.
			OnMoneyEarned(null, provision);
		}		
		Debug.Log("Provision from " + bc.NPC.GetMyActualName() + ": " + provision);
	}

	/// <summary>
	/// Unlike OnGameProvisionFromCustomer, this also pays the amount into the player's money
	/// directly.
	/// </summary>
	public void OnSimulatedProvisions(int iP)
	{
		m_iDailyProvision += iP;
		OnMoneyEarned(null, iP);
		Player.Instance.ChangeMoneyViaGameMechanic(iP);
		Debug.Log("Simulated provision from wife:" + iP);
	}

	/// <summary>
	/// Estimates one payout from game seats. Seats are capped at buffered NPCs minus one, paired
	/// into sessions, and each session earns stakes of 100 plus 200 per level above 1, times the
	/// provision. Example: 7 NPCs cap 8 seats to 6, giving 3 sessions; level 3 gives stakes of 500,
	/// so 3×500×0.1=150, scaled randomly to between 105 and 150.
	/// </summary>
	public int SimulatePassiveIncome(){ // completely passive income
		int maxCustomers = m_NPCDelayedBuffer.ListOfNPCs.Count - 1; // not the player
		int freeSeats = m_GameSeats.Count;
		if(freeSeats > maxCustomers) freeSeats = maxCustomers; // can't be more than possible

		// Max two players per table, rep dependent
		int gameSessions = Mathf.FloorToInt(freeSeats / 2.0f);
		int averageStakes = (100 + ((m_iReputationLevel - 1) * 200));

		// Random: 70% - 100%
		return Mathf.FloorToInt(gameSessions * averageStakes * ms_fGamingProvision * UnityEngine.Random.Range(0.7f, 1f));
    }
    

	//
	// Reputation stuff
	//
	public static int ms_iRepPerOrderSize = 10;
	public static int ms_iRepPerWaitingTooLong = -30;
	public static int ms_iRepPerLightsOut = -30;
	public static int ms_iPerCanceledOrder = -40;
	public static int ms_iOrderProgressRespite = 10;
	public static int ms_iMaxStakes = 1000;

	/// <summary>
	/// Rebuilds m_Menu from three sources: the backpack, the food heaters, and items or stacks in
	/// the supply box. It then subtracts every present customer's tray order. With bc null only the
	/// generic item rules apply, but the tray subtraction still happens.
	/// </summary>
	public void RefreshMenuFor(BarCustomer bc)
	{
		// Rebuild menu
		m_Menu.Clear();

		// Player inventory
		foreach(KeyValuePair<Item, int> kvp in Player.Instance.Inventory.Backpack.ItemContainer.ContainedItems){
			// Backpack items are added with their stack counts.
			if(IsValidMenuItemData(kvp.Key.ItemData, bc)) m_Menu.AddItemData(kvp.Key.ItemData, kvp.Value);
		}

		// Food heaters
		for(int i=0; i < m_Heaters.Length; i++){
			// Heated food bypasses IsValidMenuItemData and is added with its remaining portion
			// count.
			if(m_Heaters[i].GetHeatedFood() != null){
				m_Menu.AddItemData(m_Heaters[i].GetHeatedFood(), m_Heaters[i].GetPortionCount());
			}
		}

		// Overlap box supply
		Collider[] supplyCols = Physics.OverlapBox(m_tSupplyCenter.position, new Vector3(m_fSupplyAreaWidth * 2, 5, m_fSupplyAreaLength * 2), m_tSupplyCenter.rotation, m_MenuObjects);
		for(int i=0; i < supplyCols.Length; i++)
		{
			// Item on table, not in a cup
			Item item = supplyCols[i].GetComponent<Item>();
			// The parent lookup lets a collider on a child mesh still resolve to its Item.
			if(item == null) item = supplyCols[i].GetComponentInParent<Item>();
			if(item != null){
				if(item.ItemData == null) continue;

				// Container
				if(item.ItemData.IsContainer){
					// Containers contribute their contents, each checked separately; the container
					// itself is never added.
					for(int j = 0; j < item.ItemContainer.ContainedItems.Count; j++){
						var kvp = item.ItemContainer.ContainedItems.ElementAt(j);
						if(IsValidMenuItemData(kvp.Key.ItemData, bc)) m_Menu.AddItemData(kvp.Key.ItemData, kvp.Value);
					}
				}
				
				// Item
				else
				if(IsValidMenuItemData(item.ItemData, bc)) m_Menu.AddItemData(item.ItemData, 1);
			}

			// ItemStack
			ItemStack itemStack = supplyCols[i].GetComponent<ItemStack>();
			// A collider is also checked for an ItemStack, so one collider can contribute both an
			// Item and a stack's contents.
			if(itemStack != null){
				for(int j = 0; j < itemStack.ItemContainer.ContainedItems.Count; j++){
					var kvp = itemStack.ItemContainer.ContainedItems.ElementAt(j);
					if(IsValidMenuItemData(kvp.Key.ItemData, bc)) m_Menu.AddItemData(kvp.Key.ItemData, kvp.Value);
				}
			}
		}

		// Remove all customers' orders
		for(int i=0; i < m_CustomersPresent.Count; i++)
		{
			// Items already promised to existing orders are taken out, so two customers cannot
			// order the same portion.
			BarOrderTray myTray = m_CustomersPresent[i].OrderTray;
			if(myTray != null){
				myTray.RemoveMyOrderFromMenu(m_Menu);
			}
		}
	}

	/// <summary>
	/// Overwrites m_Menu with the unfiltered menu and pushes it to every board found by
	/// RefreshFurnishing.
	/// </summary>
	private void RefreshAllMenuboards()
	{
		// While we are at it, refresh global menu (without a specific customer filtering)
		RefreshMenuFor(null);

		// Refresh boards
		for(int i=0; i<m_MenuBoards.Count; i++){
			m_MenuBoards[i].RefreshWithMenu(m_Menu);
		}
	}

	/// <summary>
	/// Changes power, reapplies lights through TryToRefreshBarSetup, and refreshes reflection
	/// probes for the new lighting. When switching off, it tells every present customer.
	/// </summary>
	public void SetMasterPower(bool b)
	{
		MasterPowerOn = b;
		TryToRefreshBarSetup();
		// Refresh reflection probes
		PostProcessingManager.ms_Instance.RefreshReflectionProbes();


		// Warn customers - they will get up and leave asap
		if(!b){
			// Iterates over a snapshot, so customers that remove themselves from
			// m_CustomersPresent during the call do not disturb the loop.
			List<BarCustomer> customers = new List<BarCustomer>();
			customers.AddRange(m_CustomersPresent);
			for(int i = 0; i < customers.Count; i++)
			{
				customers[i].OnBarLightsOff();
			}
		}
	}

	// Misc checks
	private bool IsValidMenuItemData(ItemData data, BarCustomer bc)
	{
		// Bar drink or food
		if(data.CanBeServedAtBars == false){
			// Maybe it itself is an unheated version
			if(data.HeatedVersion == null || (data.HeatedVersion != null && data.HeatedVersion.CanBeServedAtBars == false)){
				// An item that is not servable itself still passes when its heated version is
				// servable. This lets raw versions of heatable dishes appear on the menu.
				return false;
			}
		}
		
		// Must be consumable
		if(data.IsConsumable == false) return false;

		// Customer dependent conditions
		if(bc == null)
			return true;

		// Customer filters apply only when bc is given: non-smokers exclude items whose asset name
		// contains "Cigar", and children exclude anything with alcohol.
		if(!bc.NPC.LikeSmoke && data.name.Contains("Cigar")){
			// Not target of cigars
			return false;
		}

		if(bc.NPC.IsChild){
			if(data.NutritionValues.Alkohol > 0){
				return false;
			}
		}

		return true;
	}


	//
	// Events
	//
	private void OnAreaLoaded()
	{
		// Shows or hides BarSetup according to m_bActive, then reapplies build phase, paint and
		// lights to the loaded area.
		if(BarSetup.Instance) BarSetup.Instance.Show(m_bActive);
		TryToRefreshBarSetup();
	}

	private void OnAreaUnloaded()
	{
		TryToRefreshBarSetup();
	}

	/// <summary>
	/// Adds iC to the fill and moves at most one level per call. Example: level 2 with fill 90 plus
	/// 30 gives 120, so level 3 with fill 20. Level 3 with fill 10 minus 30 gives -20, so level 2
	/// with fill 80. At the maximum level the fill is not reduced and can exceed 100; at level 1 it
	/// can stay at 0 or below.
	/// </summary>
	public void OnReputationChange(BarCustomer bc, int iC, string sCommentID)
	{
		// Change fill
		m_iReputationFill += iC;

		// Check fill level change
		if(m_iReputationFill >= 100)
		{
			if(m_iReputationLevel < m_iMaxReputationLevel){
				m_iReputationLevel++;
				m_iReputationFill -= 100;
				GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("Bar_RepLevelIncreased"));
			}
		}
		else if(m_iReputationFill <= 0)
		{
			// Level can't go below 1
			if(m_iReputationLevel > 1){
				m_iReputationLevel--;
				m_iReputationFill = 100 + m_iReputationFill; // m_iReputationFill is negative
				GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("Bar_RepLevelDecreased"));
			}
		}

		// Fill range
		if(m_iReputationLevel > m_iMaxReputationLevel) m_iReputationLevel = m_iMaxReputationLevel;
		else if(m_iReputationLevel < 1) m_iReputationLevel = 1;

		// Store new entry
		if(bc){
			// Customer-caused changes are logged under the NPC's name; changes without a customer
			// go under the "Cheating" row.
			AddCustomerEntry(bc.NPC.GetMyActualName(), iC, 0, sCommentID);
		}
		else{
			// Wife affecting rep
			AddCustomerEntry("Cheating", iC, 0, sCommentID);
		}
	}
	
	/// <summary>
	/// Sets the fill to 100 at the top level; later gains keep raising the fill without a level
	/// change.
	/// </summary>
	public void MaxReputation()
	{
		m_iReputationFill = 100;
		m_iReputationLevel = m_iMaxReputationLevel;
	}


	// Build phases
	public void OnBuildPhaseDone(string sPhaseName)
	{
		// Only names containing "Bar_" are handled, and what is left after removing it must parse
		// as an int. For example "Bar_2" gives phase 2, while any other remainder makes int.Parse
		// throw.
		if(sPhaseName.Contains("Bar_")){
			sPhaseName = sPhaseName.Replace("Bar_", "");
			int iNewPhase = int.Parse(sPhaseName);
			OnPhaseBuilt(iNewPhase);
		}
	}

	

	/// <summary>
	/// Stores the phase and reapplies the visuals. Furniture spawning happens only when the phase
	/// equals the completion phase exactly, so reaching it again spawns the furniture again.
	/// </summary>
	public void OnPhaseBuilt(int iPhaseID)
	{
		m_iBuildPhase = iPhaseID;
		TryToRefreshBarSetup();

		// Complete
		if(m_iBuildPhase == m_iBuildPhasesToComplete)
		{
			// Furniture
			int spawnItemCounter = 0;
			foreach(Ingredient ingredient in m_SpawnedFurniture)
			{
				ItemData data = ingredient._itemData;
				// _fAmount is truncated, so 2.9 spawns 2 pieces.
				for(int i=0; i<(int)ingredient._fAmount; i++){
					// Spawn furnishing
					if(data.ItemPrefab.GetComponent<FurnishingItem>() != null){
						// Spwan
						Item go_Furniture = Instantiate(data.ItemPrefab);
						go_Furniture.name = data.name;
						go_Furniture.transform.SetParent(DynamicsHolder.Instance.transform, true);
						// Each spawned piece is placed one unit above the previous one at the
						// spawn point, so they do not overlap.
						go_Furniture.transform.position = m_tSpawnFurniturePoint.position + Vector3.up * spawnItemCounter;
						go_Furniture.Initialize(Item.ItemState.DROPPED);
						spawnItemCounter++;
					}
				}
			}  

			SetOpened(false); // close bar root doors being spawned
		}
	}

	public void OnOfficiallyReady(){
		m_bOfficiallyReady = true;
	}

	// New day - reset hour is up
	public void OnNextDayReset()
	{
		// Clears the daily money, the served list, the guest book and unresolved served names, so
		// NPCs served earlier can come back. Annual earnings and reputation are kept.
		Debug.Log("Bar OnNextDayReset()");

		// Reset tracking varaibles
		m_iDailyEarnings = 0;
		m_iDailyProvision = 0;
		m_CustomersServed.Clear();
		m_CustomerEntries.Clear();
		m_sServedNPCNames.Clear();
	}

	public void OnNewYear()
	{
		m_iAnnualEarnings = 0;
	}

	// Appearance of bar root
	private void TryToRefreshBarSetup()
	{
		// Pushes the build phase, built-state lighting and saved paint into BarSetup when it
		// exists. It then shows or hides every bar part on IsBuilt. Lights need both built and
		// master power.
		if(BarSetup.Instance) {
			// Phase setup
			BarSetup.Instance.SetBuildingPhase(m_iBuildPhase);
			BarSetup.Instance.SetLightingActive(IsBuilt());
			BarSetup.Instance.SetupFromData(m_sPaintableData);

			// Lights
			bool bLights = IsBuilt() && MasterPowerOn;
			BarSetup.Instance.SetLightsOn(bLights);
		}

		// Disable scene collider when custom setup exist
		m_TemporaryCollider.SetActive(!BarSetup.Instance);

		// Renderers
		MultiSceneManager.Instance.EnableRenderers("Bar_", IsBuilt());
		m_Signboard.gameObject.SetActive(IsBuilt());
		
		// Doors to owner
		for(int i = 0; i < m_MainDoors.Length; i++){
			m_MainDoors[i].gameObject.SetActive(IsBuilt());
		}

		// Heaters
		for(int i = 0; i < m_Heaters.Length; i++){
			m_Heaters[i].gameObject.SetActive(IsBuilt());
		}

		// Guestbook
		m_GuestBook.gameObject.SetActive(IsBuilt());
		m_tDoorParent.gameObject.SetActive(IsBuilt());
		m_CallBell.gameObject.SetActive(IsBuilt());
		m_Kitchen.gameObject.SetActive(IsBuilt());
		m_MasterSwitch.gameObject.SetActive(IsBuilt());
	}

	/// <summary>
	/// The checks run in this order: officially ready, built, named. The player speaks the key of
	/// the first failed check. Opening an already open bar returns false silently.
	/// </summary>
	public bool TryToOpen()
	{
		if(Opened) return false;

		if(!IsOfficiallyReady())
		{
			Player.Instance.SpeakAbility.Speak("Bar_NotOfficiallyReadyYet");
			return false;
		}

		// Not built
		if(!IsBuilt()) {
			Player.Instance.SpeakAbility.Speak("Bar_NotReadyYet");
			return false;
		}

		// Not named
		if(!IsProperlyNamed()){
			Player.Instance.SpeakAbility.Speak("Bar_NotNamedYet");
			return false;
		}

		SetOpened(true);
		return true;
	}

	public bool TryToClose()
	{
		// Already closed
		if(!Opened) return false;

		// Always closable
		SetOpened(false);
		return true;
	}

	/// <summary>
	/// Used both for player toggles and for restoring loaded state. The quest event fires only when
	/// opening, while the sound plays on every call, including Start and PostLoad.
	/// </summary>
	private void SetOpened(bool b)
	{
		Opened = b;

		// Notify quests
		if(b) QuestManager.Instance.OnQuestEvent(Quest.Event.BarOpenedOrClosed, ""); 

		// Owner doors
		foreach(BarMainDoor door in m_MainDoors){
			// Owner-side main doors are closed while the bar is shut and opened while it is
			// running.
			door.SetClosed(!Opened);
		}

		foreach(GameObject go in m_DoorNMCs){
			go.SetActive(!Opened);
		}

		// Customer doors
		if(Opened){
			foreach(DoorNoPhysics door in m_CustomerDoors){
				door.SetLocked(false);
			}
		}
		else {
			// Close them on both sides and lock from outside
			foreach(DoorNoPhysics door in m_CustomerDoors){
				door.ExternalClose(); // cuz opening can be done from inside too
				door.SetLocked(true);
			}
		}

		// Sound
		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acOpenClose);
	}


	// Conditions
	private bool IsBuilt()
	{
		// Uses >=, so phase numbers above the completion phase still count as built.
		return m_iBuildPhase >= m_iBuildPhasesToComplete; 
	}

	private bool IsOfficiallyReady()
	{
		return m_bOfficiallyReady;
	}

	public bool IsProperlyNamed()
	{
		return OfficialName.Length > 0;
	}
	
	public bool IsFullyActive()
	{
		// BarSetup.Instance uses Unity's object-to-bool conversion, so a destroyed or missing
		// setup makes the bar inactive for spawning.
		return IsBuilt() && Opened && BarSetup.Instance && MasterPowerOn;
	}

	public bool IsCustomer(AINPC npc)
	{
		for(int i=0; i<m_CustomersPresent.Count; i++){
			if(m_CustomersPresent[i].NPC == npc) return true;
		}
		return false;
	}

	/// <summary>
	/// Dancing needs the full active state plus a known gramophone that is currently playing.
	/// </summary>
	public bool IsDancingAvailable()
	{
		if(!IsFullyActive()) return false;
		if(m_TheGramophone == null) return false;
		if(!m_TheGramophone.GetIsPlaying) return false;
		return true;
	}


	//
	// Furnishing
	//
	public void RefreshFurnishing(bool bIgnoreBarSetup)
	{
		// Skips an unbuilt or inactive bar. BarSetup may be missing only when called with
		// bIgnoreBarSetup from the post-load path.
		if(!IsBuilt() || m_bActive == false) return;
		if(!bIgnoreBarSetup && !BarSetup.Instance) return; // BarSetup must be available, unless if we talk about a save data apply
		
		// New furnishing
		m_FoodSeats.Clear();
		m_GameSeats.Clear();
		m_DanceSeats.Clear();
		m_MenuBoards.Clear();
		// Same doubled half-extent as the supply box, filtered by m_InteriorDesignObjects.
		Collider[] overlapCols = Physics.OverlapBox(m_tFurnishingCenter.position, new Vector3(m_fFurnishingAreaWidth * 2, 5, m_fFurnishingAreaLength * 2), m_tFurnishingCenter.rotation, m_InteriorDesignObjects);
		List<FurnishingItem> usedFurnishing = new List<FurnishingItem>();
		foreach(Collider col in overlapCols)
		{
			FurnishingItem furnishing = col.GetComponent<FurnishingItem>();
			if(furnishing == null) furnishing = col.GetComponentInParent<FurnishingItem>();
			if(furnishing != null){
				// One furnishing item can own many colliders, so it is collected once.
				if(!usedFurnishing.Contains(furnishing)) usedFurnishing.Add(furnishing);
			}

			// Gramophone
			if(m_TheGramophone == null){
				Gramophone gramophone = col.GetComponent<Gramophone>();
				if(gramophone != null){
					m_TheGramophone = gramophone;
				}
			}
		}
		// Apply only installed furnishings
		foreach(FurnishingItem item in usedFurnishing){
			// Furnishing that is overlapping but not installed contributes no seats. Any use mode
			// other than game station or dance floor counts as food seating and may provide a
			// menuboard.
			if(item.IsInstalled()){
				if(item.GetUseMode == FurnishingItem.UseMode.GameStation){
					m_GameSeats.AddRange(item.AllSeats);
				}
				else if(item.GetUseMode == FurnishingItem.UseMode.DanceFloor){
					m_DanceSeats.AddRange(item.AllSeats);
				}
				else {
					m_FoodSeats.AddRange(item.AllSeats);
					// Menuboard
					BarMenuboard menuboard = item.GetComponentInChildren<BarMenuboard>();
					if(menuboard != null){
						m_MenuBoards.Add(menuboard);
					}
				}
			}
		}
		// Reports the food-seat count to quests as a string.
		QuestManager.Instance.OnQuestEvent(Quest.Event.BarSeatCountChanged, "" + m_FoodSeats.Count);
	}

	/// <summary>
	/// Any gramophone's state change clears the reference first. The gramophone is then kept only
	/// if it lies within 30 units of the furnishing center, so a change far away leaves none.
	/// </summary>
	public void OnGramophoneStateChanged(Gramophone g)
	{
		m_TheGramophone = null;
		if(Vector3.Distance(g.transform.position, m_tFurnishingCenter.position) < 30){
			m_TheGramophone = g;
		}
	}
	
	/// <summary>
	/// Returns the first counter spot no present customer occupies, or null when all are taken.
	/// </summary>
	public Transform GetFreeBarSpot()
	{
		for(int i = 0; i < m_tCustomerByTheBarPoint.Length; i++)
		{
			if(!IsTransformUsedByAnyCustomer(m_tCustomerByTheBarPoint[i]))
				return m_tCustomerByTheBarPoint[i];
		}
		return null;
	}

	public Transform GetFeeQueueSpot()
	{
		for(int i = 0; i < m_tCustomerQueueToBar.Length; i++)
		{
			if(!IsTransformUsedByAnyCustomer(m_tCustomerQueueToBar[i]))
				return m_tCustomerQueueToBar[i];
		}
		return null;
	}

	/// <summary>
	/// Collects the free seats for the requested mode and returns one at random. Modes other than
	/// game station or dance floor use food seats. Returns null when none is free.
	/// </summary>
	public FurnitureSeat GetFreeSeat(FurnishingItem.UseMode useMode)
	{
		List<FurnitureSeat> candidates = new List<FurnitureSeat>();
		
		// Games
		if(useMode == FurnishingItem.UseMode.GameStation){
			for(int i=0; i < m_GameSeats.Count; i++){
				if(m_GameSeats[i].IsFree() == true){
					candidates.Add(m_GameSeats[i]);
				}
			}
		}
		else
		// Dance
		if(useMode == FurnishingItem.UseMode.DanceFloor){
			for(int i = 0; i < m_DanceSeats.Count; i++){
				if(m_DanceSeats[i].IsFree()){
					candidates.Add(m_DanceSeats[i]);
				}
			}
		}
		else{
			// Chairs and barstools
			for(int i=0; i < m_FoodSeats.Count; i++){
				if(m_FoodSeats[i].IsFree() == true){
					candidates.Add(m_FoodSeats[i]);
				}
			}
		}

		// No free seat
		if(candidates.Count == 0) return null;
		
		// Return a random seat
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	// Find exact seat to be occupied by a customer with a saved name
	public FurnitureSeat FindSeat(string sSeatName, int iFurnitureSaveID)
	{
		// Games
		for(int i=0; i < m_GameSeats.Count; i++){
			// Matching needs both seat name and furniture save ID, so identical furniture pieces
			// are told apart. Game, dance and food seats are searched in that order, and the first
			// match wins.
			if(m_GameSeats[i].name == sSeatName && m_GameSeats[i].GetFurnitureSaveID() == iFurnitureSaveID){
				return m_GameSeats[i];
			}
		}
		
		// Dance
		for(int i = 0; i < m_DanceSeats.Count; i++){
			if(m_DanceSeats[i].name == sSeatName && m_DanceSeats[i].GetFurnitureSaveID() == iFurnitureSaveID){
				return m_DanceSeats[i];
			}
		}
		
		// Food
		for(int i=0; i < m_FoodSeats.Count; i++){
			if(m_FoodSeats[i].name == sSeatName && m_FoodSeats[i].GetFurnitureSaveID() == iFurnitureSaveID){
				return m_FoodSeats[i];
			}
		}

		return null;
	}

	/// <summary>
	/// A spot counts as used when a present customer's CurrentTransform is that exact transform.
	/// </summary>
	private bool IsTransformUsedByAnyCustomer(Transform t)
	{
		for(int i=0; i < m_CustomersPresent.Count; i++){
			if(m_CustomersPresent[i].CurrentTransform == t) return true;
		}
		return false;
	}

	
	//
	// Minigames - start a clean state where everything is badass
	//
	private BarMinigame m_CurrentMinigame;
	/// <summary>
	/// Returns false only when the player cannot cover the stakes. Otherwise it clears other NPCs
	/// from the table, seats the player, takes the stakes, spawns the minigame prefab at the
	/// opponent's table point and locks the opponent in the playing phase.
	/// </summary>
	public bool InitializeMinigame(int iGameID, int iStakes, FurnishingItem gameTable, AINPC npc)
	{
		// Not enough money
		if(Player.Instance.GetMoney < iStakes)
		{
			npc.SpeakAblity.Speak(LocalizedTexts.Get("Bar_NoMoneyToPlay"));
			return false;
		}

		// Setup
		BarCustomer bc = npc.GetComponent<BarCustomer>();

		// Clear table from others
		List<AINPC> others = new List<AINPC>();
		gameTable.FillSeatedNPCs(ref others);
		for(int i=0; i<others.Count; i++){
			if(others[i] != npc){
				// Other seated NPCs are sent to get up through the same path as an excused
				// customer.
				OnCustomerExcusedFromSeat(others[i].GetComponent<BarCustomer>(), true);
			}
		}
		
		// Occupy game table
		if(Player.Instance.InputBasedMovementController.enabled){
			// Sitting the player is skipped when input movement is already disabled.
			FurnitureSeat free = gameTable.GetFreeSeat();
			Player.Instance.InputBasedMovementController.Sit(free.SitPointPlayer);
			Player.Instance.InputBasedMovementController.enabled = false;
		}

		// Pay
		Player.Instance.ChangeMoneyViaGameMechanic(-iStakes);
		// Stakes are taken from both the player's money and the customer's GambleMoney.
		bc.GambleMoney -= iStakes;

		// Instantiate
		Transform parentPoint = bc.MySeat.TablePoint;
		GameObject goMinigame = Instantiate(m_MinigamePrefabs[iGameID]);
		goMinigame.transform.parent = parentPoint;
		// Zeroes the local position and rotation under the table point, then reparents to the bar.
		// Assigning Transform.parent keeps the world pose, so the game stays on the table.
		goMinigame.transform.localPosition = goMinigame.transform.localEulerAngles = Vector3.zero;
		goMinigame.transform.parent = transform; // parent it to bar
		m_CurrentMinigame = goMinigame.GetComponent<BarMinigame>();
		m_CurrentMinigame.Init(this, iStakes, npc);
		
		// Lock NPC in game phase
		bc.SetPhase(BarCustomer.Phase.PlayingWithPlayer);
		return true;
	}

	/// <summary>
	/// Reads the opponent from the current minigame, destroys the minigame, ends the player's
	/// activity, and reopens the minigame setup GUI for the opponent's table with the final state.
	/// </summary>
	public void ClearMinigame(BarMinigame.State state)
	{
		AINPC npc = m_CurrentMinigame.Opponent;
		
		// Clear
		if(m_CurrentMinigame){
			m_CurrentMinigame.Clear();
			Destroy(m_CurrentMinigame.gameObject);
			m_CurrentMinigame = null;
		}
		
		// free player
		if(Player.Instance.CurrentActivity){
			Player.Instance.CurrentActivity.EndActivity(); // sets input based one
		}

		FurnishingItem gameTable = npc.GetComponent<BarCustomer>().MySeat.GetComponentInParent<FurnishingItem>();
		GUIManager.Instance.OpenBarMinigameSetup(gameTable, state);
	}


	//
	// Paintable interface
	//
	private string m_sPaintableData = "";

	/// <summary>
	/// Caches BarSetup's paint string. TryToRefreshBarSetup reapplies it and SaveInformation writes
	/// it in the Paint section.
	/// </summary>
	public void OnPaintApplied()
	{
		// Reference to use later
		m_sPaintableData = BarSetup.Instance.GetPaintableData();
	}


	//
	// ISaveManager implementation
	//
	private List<string> m_sServedNPCNames = new List<string>();
	/// <summary>
	/// Gramophone state read by LoadInformation is held here until RefreshFurnishingDelayed has
	/// found the gramophone again.
	/// </summary>
	private bool m_bTheGramophonePlaying;
	private int m_iTheGramophoneClipID;
	
	/// <summary>
	/// Builds one string of sections, each written as "Tag&gt;…&lt;Tag". Fields inside a section
	/// are split by ':', and customers, guest-book entries and heaters by '|'. An inactive bar
	/// saves "None".
	/// </summary>
	public string SaveInformation()
	{
		if(m_bActive == false){
			return "None";
		}

		string data = "";

		// Main info
		string header_Basic = "Basic>";
		header_Basic += m_iReputationLevel + ":";
		header_Basic += m_iReputationFill + ":";
		header_Basic += m_iBuildPhase + ":";
		header_Basic += (m_bOfficiallyReady ? "1" : "0") + ":";
		header_Basic += (Opened ? "1" : "0") + ":";
		header_Basic += OfficialName + ":";
		header_Basic += (MasterPowerOn ? "1" : "0");
		// The hour is appended last. LoadInformation reads fields 5 to 7 only if present.
		header_Basic += ":" + m_iPreviousDateHour; // all basic data moved here for extra variables
		header_Basic += "<Basic";

		// Signboard
		string header_Sign = "Sign>";
		header_Sign += m_Signboard.GetSaveData();
		header_Sign += "<Sign";

		// Served Customer names
		string header_Served = "Served>";
		for(int i = 0; i < m_CustomersServed.Count; i++){
			header_Served += m_CustomersServed[i].name + ":";
		}
		// Drops the trailing separator; an empty list leaves the section empty.
		if(header_Served.EndsWith(":")) header_Served = header_Served.Substring(0, header_Served.Length - 1);
		header_Served += "<Served";
		
		// Doors
		string header_CDoors = "CDoors>";
		for(int i = 0; i < m_CustomerDoors.Length; i++){
			header_CDoors += m_CustomerDoors[i].GetSaveData() + ":";
		}
		if(header_CDoors.EndsWith(":")) header_CDoors = header_CDoors.Substring(0, header_CDoors.Length - 1);
		header_CDoors += "<CDoors";
		// Doors to owner
		string header_ODoors = "ODoors>";
		for(int i = 0; i < m_OwnerDoors.Length; i++){
			header_ODoors += m_OwnerDoors[i].GetSaveData() + ":";
		}
		if(header_ODoors.EndsWith(":")) header_ODoors = header_ODoors.Substring(0, header_ODoors.Length - 1);
		header_ODoors += "<ODoors";

		// Doors paint
		string header_DPaint = "DPaints>";
		for(int i = 0; i < m_CustomerDoors.Length; i++){
			Paintable p = m_CustomerDoors[i].GetComponent<Paintable>();
			header_DPaint += (int)p.CurrentMode + ":";
		}
		if(header_DPaint.EndsWith(":")) header_DPaint = header_DPaint.Substring(0, header_DPaint.Length - 1);
		header_DPaint += "<DPaints";

		// Money data
		string header_Money = "Money>";
		header_Money += m_iDailyEarnings + ":";
		header_Money += m_iAnnualEarnings + ":";
		header_Money += m_iDailyProvision;
		header_Money += "<Money";
		
		// Paint
		string header_Paint = "Paint>";
		header_Paint += m_sPaintableData;
		header_Paint += "<Paint";
		
		// Customers
		string header_Customers = "Customers>";
		if(m_CustomersPresent.Count > 0){
			for(int i = 0; i < m_CustomersPresent.Count; i++){
				header_Customers += m_CustomersPresent[i].GetSaveData() + "|";
			}
			// Drops the trailing '|'. An empty list is written as "null" so loading can tell it
			// apart.
			header_Customers = header_Customers.Substring(0, header_Customers.Length - 1);
		}
		else header_Customers += "null";
		
		header_Customers += "<Customers";

		// Guestbook
		string header_GuestBook = "GuestBook>";
		if(m_CustomerEntries.Count > 0){
			for(int i = 0; i < m_CustomerEntries.Count; i++){
				header_GuestBook += m_CustomerEntries[i].GetSaveData() + "|";
			}
			header_GuestBook = header_GuestBook.Substring(0, header_GuestBook.Length - 1);
		}
		else header_GuestBook += "null";
		header_GuestBook += "<GuestBook";
		
		// Heaters
		string header_Heaters = "Heaters>";
		for(int i = 0; i < m_Heaters.Length; i++){
			header_Heaters += m_Heaters[i].GetSaveData() + "|";
		}
		// The last character is removed without checking it, which assumes at least one heater
		// wrote data.
		header_Heaters = header_Heaters.Substring(0, header_Heaters.Length - 1);
		header_Heaters += "<Heaters";

		// The gramophone
		string header_Misc = "Misc>";
		if(m_TheGramophone)
			header_Misc += (m_TheGramophone.GetIsPlaying ? "1" : "0") + ":" + m_TheGramophone.GetIndexOfClip;
		else header_Misc += "0:0";
		header_Misc += "<Misc";

		// Kitchen
		string header_Kitchen = "Kitchen>";
		header_Kitchen += m_Kitchen.GetSaveData();
		header_Kitchen += "<Kitchen";

		data += header_Basic;
		data += header_Sign;
		data += header_Served;
		data += header_CDoors;
		data += header_ODoors;
		data += header_DPaint;
		data += header_Money;
		data += header_Paint;
		data += header_Customers;
		data += header_GuestBook;
		data += header_Heaters;
		data += header_Misc;
		data += header_Kitchen;
		
		return data;
	}

	/// <summary>
	/// Sections other than Basic are each read only if their tag appears. Missing sections leave
	/// the current values untouched. Arrays of doors and heaters are filled by position.
	/// </summary>
	public void LoadInformation(string info)
	{
		if(m_bActive == false || info == "None") {
			return;
		}

		// Setup should not be ready now
		SetupDone = false;

		// Main data
		string[] dataBasic = Utils.ExtractString(info, "Basic>", "<Basic").Split(':');
		// Fields 0–4 are required; 5–7 are read only when present.
		m_iReputationLevel = Utils.GetInt(dataBasic[0]);
		m_iReputationFill = Utils.GetInt(dataBasic[1]);
		m_iBuildPhase = Utils.GetInt(dataBasic[2]);
		m_bOfficiallyReady = dataBasic[3] == "1";
		Opened = dataBasic[4] == "1";
		if(dataBasic.Length >= 6) OfficialName = dataBasic[5];
		if(dataBasic.Length >= 7) MasterPowerOn = dataBasic[6] == "1";
		if(dataBasic.Length >= 8) m_iPreviousDateHour = int.Parse(dataBasic[7]);

		// Signboard
		if(info.Contains("Sign>")){
			string dataSign = Utils.ExtractString(info, "Sign>", "<Sign");
			m_Signboard.SetupFromData(dataSign);
			m_Signboard.SetText(OfficialName);
		}

		// Served Customers
		if(info.Contains("Served>")){
			m_sServedNPCNames.Clear();
			string dataServed = Utils.ExtractString(info, "Served>", "<Served");
			// Empty entries are removed, so an empty section yields no names. They are resolved
			// later in CheckForNewCustomer.
			string[] names = dataServed.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
			for(int i = 0; i < names.Length; i++){
				m_sServedNPCNames.Add(names[i]);
			}
			// Served customers handled at CheckForNewCustomer to add to queue (need NPCDelayedBuffer)
		}

		// Doors		
		if(info.Contains("CDoors>")){
			string dataCDoors = Utils.ExtractString(info, "CDoors>", "<CDoors");
			string[] doors = dataCDoors.Split(':');
			// Door data is matched by index, so the saved order must match the inspector array
			// order.
			for(int i = 0; i < doors.Length; i++){
				m_CustomerDoors[i].SetupFromData(doors[i]);
			}
		}

		if(info.Contains("ODoors>")){
			string dataODoors = Utils.ExtractString(info, "ODoors>", "<ODoors");
			string[] doors = dataODoors.Split(':');
			for(int i = 0; i < doors.Length; i++){
				m_OwnerDoors[i].SetupFromData(doors[i]);
			}
		}

		// Doors paint
		if(info.Contains("DPaints>")){
			string dataDPaint = Utils.ExtractString(info, "DPaints>", "<DPaints");
			string[] paints = dataDPaint.Split(':');
			for(int i=0; i < paints.Length; i++){
				var p = m_CustomerDoors[i].GetComponent<Paintable>();
				// The saved int is cast straight to Paintable.PaintMode and forced onto the door.
				Paintable.PaintMode mode = (Paintable.PaintMode)(int.Parse(paints[i]));
				p.ForcePaintMode(mode);
			}
		}

		// Money	
		if(info.Contains("Money>")){
			string dataAll = Utils.ExtractString(info, "Money>", "<Money");
			string[] dataMoney = dataAll.Split(':');
			m_iDailyEarnings = int.Parse(dataMoney[0]);
			m_iAnnualEarnings = int.Parse(dataMoney[1]);
			m_iDailyProvision = int.Parse(dataMoney[2]);
		}

		// Paint
		if(info.Contains("Paint>")){
			m_sPaintableData = Utils.ExtractString(info, "Paint>", "<Paint");
		}
		
		// Customers
		if(info.Contains("Customers>")){
			string dataCustomers = Utils.ExtractString(info, "Customers>", "<Customers");
			if(dataCustomers != "null") {
				string[] npcs = dataCustomers.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
				for(int i=0; i<npcs.Length; i++){
					// Takes the first colon field of the customer's data, removes any "Basic>"
					// text, and appends "_RM_0" to form the buffered GameObject name.
					string npcRealName = npcs[i].Split(':')[0].Replace("Basic>", "");
					AINPC npc = GetNPCByName(npcRealName + "_RM_0");
					if(npc != null){
						// Restored customers also go through AddNewCustomer, so they are marked
						// served and placed at the spawn point before their own data is applied.
						AddNewCustomer(npc).SetupFromData(npcs[i]);
					}
				}
			}	
		}

		// Guestbook
		if(info.Contains("GuestBook>")){
			string dataGuestBook = Utils.ExtractString(info, "GuestBook>", "<GuestBook");
			if(dataGuestBook != "null") {
				string[] entries = dataGuestBook.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
				for(int i=0; i<entries.Length; i++){
					// Entries are appended to the existing guest book without clearing it first.
					m_CustomerEntries.Add(new CustomerEntry(entries[i]));
				}
			}	
		}

		// Heaters
		if(info.Contains("Heaters>")){
			string dataHeaters = Utils.ExtractString(info, "Heaters>", "<Heaters");
			string[] heaters = dataHeaters.Split('|');
			for(int i=0; i<m_Heaters.Length; i++){
				m_Heaters[i].SetupFromData(heaters[i]);
			}
		}

		// Misc - the gramophone
		if(info.Contains("Misc>")){
			string dataMisc = Utils.ExtractString(info, "Misc>", "<Misc");
			string[] dataM = dataMisc.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
			// Only stored here; it is applied after furnishing has been rebuilt.
			m_bTheGramophonePlaying = dataM[0] == "1";
			m_iTheGramophoneClipID = int.Parse(dataM[1]);
		}

		// Kitchen
		if(info.Contains("Kitchen>")){
			string dataKitchen = Utils.ExtractString(info, "Kitchen>", "<Kitchen");
			m_Kitchen.SetupFromData(dataKitchen);
		}
	}

	/// <summary>
	/// Reapplies visuals and the loaded open state to doors, then the kitchen's post-load.
	/// Furnishing is refreshed after a delay, once loaded objects have settled into their places.
	/// </summary>
	public void PostLoad()
	{
		if(!m_bActive) return;

		// Refresh installed furnishings by physics overlap box because all parents were reseted by data loading
		TryToRefreshBarSetup();
		SetOpened(Opened); // bool value is already loaded at this point
		m_Kitchen.PostLoad();
		// Invoke looks the method up by name, so renaming RefreshFurnishingDelayed breaks this
		// call silently.
		Invoke("RefreshFurnishingDelayed", 2.0f);
	}

	/// <summary>
	/// Rebuilds seats without requiring BarSetup before customers resume, since their PostLoad
	/// needs seats. It then restores the gramophone, rebuilds the menu and boards, and marks setup
	/// done.
	/// </summary>
	private void RefreshFurnishingDelayed()
	{
		RefreshFurnishing(true);

		// Customers need furnishing
		for(int i = 0; i < m_CustomersPresent.Count; i++){
			m_CustomersPresent[i].PostLoad();
		}

		// The gramophone
		if(m_TheGramophone && m_TheGramophone.GetIsPlaying != m_bTheGramophonePlaying){
			m_TheGramophone.PlayMusic(m_iTheGramophoneClipID);
			m_TheGramophone.SetIsPlaying = m_bTheGramophonePlaying;
		}

		RefreshMenuFor(null);
		RefreshAllMenuboards();

		SetupDone = true;
	}

	/// <summary>
	/// Exact name match over the NPC buffer, unlike the substring match in BringCustomerByName.
	/// Returns null when nothing matches.
	/// </summary>
	public AINPC GetNPCByName(string sName)
	{
		for(int i=0; i<m_NPCDelayedBuffer.ListOfNPCs.Count; i++){
			if(m_NPCDelayedBuffer.ListOfNPCs[i].NPCGO.name == sName)
				return m_NPCDelayedBuffer.ListOfNPCs[i].NPCGO.GetComponent<AINPC>();
		}
		return null;
	}
	
}
