using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A quest node in a tree: subquests are the child objects that carry a Quest component, and
/// gameplay events are relayed down only to subquests that are still active.
/// </summary>
public class Quest : MonoBehaviour
{
	public enum Mode { CompleteOnce, ConstantlyMonitored, _MAX };
	public enum StartMode { StartFirstSubquest, StartAllSubquests };
	public enum Event { TractorFueled, TractorDriven, 
		FarmCleaningOccured, AlcoholismHealed, FirewoodAddedToKitchen, AnimalShotDead,
		PlayerProducedItem,
		StoryInfoPointUsed, NPCVisited, _None, PlayerGotDrunk, ExplosiveFishing,
		MineRemoteDetonation,
		ChristmasTreeDecorated,
		ChristmasChestOpened,
		DrunkRodeoFinished,
		AnimalSold,
		NPC_MaxRelationsCheck_OK,
		RaceWon,
		WeddingPreparationsDone, WeddingCeremonyStarted,
		VehicleSold, MotorcycleFueled, MotorcycleDriven,
		LetterOnTheWay, LetterRead,
		GraveCleanedUp,
		NewTractorDriven,
		ContractCompleted,
		PlotUpgraded,
		BrotherMeetingStarted,
		NewTractorAvailable,
		UnlockPlotUpgrades,
		HarvesterFueled, HarvesterDriven, HarvesterActivated, HarvesterCutting,
		HarvesterThresing, HarvesterStackBoxing, HarvesterOwned, HarvesterUnderContruction,
		HiddenObjectUnearthed, ChoppingBerserkerActivated, PlayerRepairedItem,
		FlourCreatedAtWindmill, WindmillRepaired,
		CigaretteSmokedWithNPC,
		TreeCut,
		BuildingPhaseDone,
		BarSeatCountChanged, BarRenamed, BarOpenedOrClosed, BarCustomerServed, BarOfficiallyReady,
	};

	// Data
	[SerializeField] private Mode m_iMode = Mode.CompleteOnce;
	/// <summary>
	/// StartFirstSubquest starts only index 0, so subquest order follows child order in the
	/// hierarchy.
	/// </summary>
	[SerializeField] private StartMode m_iStartMode = StartMode.StartFirstSubquest;
	[SerializeField] protected QuestData m_Data = null;

	// Starting conditions
	[Header("Optional starting conditions")]
	[SerializeField] private QuestCondition[] m_StartingConditions = null;

	// Starting items
	[Header("Optional starting items and recipes")]
	[SerializeField] private int m_iStartingMoney = 0;
	[SerializeField] private Ingredient[] m_StartingItems = null;
	[SerializeField] private CraftingRecipe[] m_StartingCraftingRecipes = null;

	// Events to call on start of the quest
	[Header("Events to call on QuestManager when started")]
	[SerializeField] private Event[] m_EventsOnStart = null;

	// Associated NPC and dialogue lines (optional)
	[Header("NPC giver name (optional)")]
	[SerializeField] private string m_sNPCGiverName = "";
	[Header("NPC dialogue lines (optional)")]
	[SerializeField] private QuestDialogueLine[] m_DialogueLines = null;

	// Map marker (optional)
	[Header("Will enable a button to show this marker on map")]
	[SerializeField] private string m_sMapMarkerName = "";

	// Knowledge base topic (optional)
	[Header("Will enable a button to show this help topic")]
	[SerializeField] private KnowledgeBaseData m_HelpTopic = null;

	// Completion conditions
	[Header("Optional completion conditions")]
	[SerializeField] private QuestCondition[] m_CompletionConditions = null;

	// Subquests
	private List<Quest> m_SubQuests = new List<Quest>();

	// Any new quest unlocked?
	[Header("New quests to unlock on completion")]
	[SerializeField] private Quest[] m_NewQuestsOnCompletion = null;
	
	// Any new quests started?
	[Header("Quests to start on completion (subquests)")]
	[SerializeField] private Quest[] m_QuestsToStartOnCompletion = null;

	// Starts as available
	[Header("Starts available")]
	[SerializeField] private bool m_bStartsAvailable = false;

	// Triggers more events (can be used to trigger measurable feedback, like upgraded or removed tractor)
	[Header("Events to call on QuestManager after completion")]
	[SerializeField] private Event[] m_EventsOnCompletion = null;
	[SerializeField] private QuestCondition[] m_EventsOnCompletionEx = null;

	// Rewards
	[Header("Rewards")]
	[SerializeField] private int m_iMoney = 0;
	[SerializeField] private int m_iNPCRelations = 0;
	[SerializeField] private Ingredient[] m_ItemRewards = null;
	[SerializeField] private CraftingRecipe[] m_CraftingRecipes = null;
	[SerializeField] private ItemData[] m_ItemsUnlockedForSale = null;
	[SerializeField] private string[] m_sMapMarkersToUnlock = null;

	// DLC required optional
	[SerializeField] private DLCManager.DLCID m_iRequiredDLC = DLCManager.DLCID.None;

	// State
	private bool m_bExpanded = false;
	/// <summary>
	/// Change this through SetCompleted so that follow-up quests, completion events and the manager
	/// notification all fire.
	/// </summary>
	private bool m_bCompleted = false; // <- triggers cascade
	private bool m_bNew = false;
	private bool m_bAvailable = false; 
	private bool m_bStarted = false;	
	private bool m_bRewardPending = false;

	// Refs
	private Quest m_ParentQuest = null;
	protected QuestManager m_Manager = null;

	// Load, assign subquests
	public virtual void Init(Quest parentQuest)
	{
		m_ParentQuest = parentQuest;

		if (m_bStartsAvailable) m_bAvailable = true;

		// Gather list of subquests from child objects
		for (int i=0; i<transform.childCount; i++)
		{
			Quest q = transform.GetChild(i).GetComponent<Quest>();
			if (q != null)
			{
				// Children are initialised before being added, so a whole subtree is built
				// depth-first from the root call.
				q.Init(this);
				m_SubQuests.Add(q);
			}
		}
		// The manager reference is set after the children are initialised, so nothing may reach
		// m_Manager during Init.
		m_Manager = QuestManager.Instance;
	}

	// Get quest stats to be displayed in quest window
	public virtual string GetStats()
	{
		// No stats by default
		return "";
	}
	public virtual string GetSubQuestStats()
	{
		// No subquests to display
		if (m_SubQuests.Count <= 1) return "";

		// Display "completed/total"
		return "  (" + GetCompletedSubQuestCount() + "/" + GetSubQuestCount() + ")";
	}

	//
	// Save / Load
	//

	// Save state
	public virtual string GetSaveData()
	{
		// Format is "name:expanded:completed:new:available:started:rewardPending" with 1/0 flags,
		// and derived classes append after field 6. Example: "Q1:0:1:0:1:0:0".
		return (name+":" + (m_bExpanded?"1":"0") +":" + (m_bCompleted?"1":"0") +":" 
		        + (m_bNew?"1":"0") +":" + (m_bAvailable?"1":"0") +":"
		        + (m_bStarted?"1":"0") +":" + (m_bRewardPending?"1":"0"));
	}

	// Load state
	public virtual void SetupFromData(string data)
	{
		// Split is on ':', so a quest name containing ':' would shift every field.
		string[] split = data.Split(':');
		m_bExpanded = (split[1] == "1");
		m_bCompleted = (split[2] == "1");
		m_bNew = (split[3] == "1");

		// Not all quests might save availability or started state
		if (split.Length>4)
		{
			m_bAvailable = (split[4] == "1");
			m_bStarted = (split[5] == "1");
			m_bRewardPending = (split[6] == "1");
		}
	}

	//
	// Event handling
	//
	public virtual void OnPlayerMoneyChanged(int iGain)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerMoneyChanged(iGain);
	}

	public virtual void OnPlayerBoughtItem(ItemData data, int iQuantity)
	{
		// Let subquests also handle this
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerBoughtItem(data, iQuantity);
	}

	public virtual void OnPlayerGotRidOfItem(ItemData data)
	{
		// Let subquests also handle this
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerGotRidOfItem(data);
	}

	public virtual void OnPlayerHarvestedItems(ItemData data, int iQuantity)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerHarvestedItems(data, iQuantity);
	}

	public virtual void OnPlayerCookedItem(ItemData data, int iQuantity)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerCookedItem(data, iQuantity);
	}

	public virtual void OnPlayerCaughtFish(ItemData data)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerCaughtFish(data);
	}

	public virtual void OnPlayerWonFight(string sNPCName)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerWonFight(sNPCName);
	}

	public virtual void OnPlayerRepairedMachine(string sMachineName)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerRepairedMachine(sMachineName);
	}

	public virtual void OnPlayerGotNewAnimal(GameObject prefab)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerGotNewAnimal(prefab);
	}

	public virtual void OnPlayerPlantedPlant(ItemData planterItemData)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPlayerPlantedPlant(planterItemData);
	}

	public virtual void OnAnimalDeath(GameObject dead)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnAnimalDeath(dead);
	}

	public virtual void OnNPCInteraction(AINPC npc)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnNPCInteraction(npc);
	}

	public virtual void OnDeliverGoodsToNPC(AINPC npc)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnDeliverGoodsToNPC(npc);
	}

	public virtual void OnBuildingBuilt(GameObject building)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnBuildingBuilt(building);
	}

	public virtual void OnScaffoldingPlaced(GameObject building)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnScaffoldingPlaced(building);
	}

	public virtual void OnBuildingDestroyed(GameObject building)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnBuildingDestroyed(building);
	}

	public virtual void OnPaintablePainted(Paintable p)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnPaintablePainted(p);
	}

	/// <summary>
	/// Unlike the other relays, this reaches every subquest, whether or not it is active.
	/// </summary>
	public virtual void OnElectricitySetup(GameObject obj)
	{
		foreach (Quest q in m_SubQuests)
			q.OnElectricitySetup(obj);
	}

	public virtual void OnQuestCompletionChange(Quest quest)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnQuestCompletionChange(quest);
	}

	public virtual void OnEvent(Event e)
	{
		// Event meets completion condition?
		if (IsStillActive() && IsAnyCompletionConditionMet(e))
		{
			SetCompleted(true);
			GUIQuestNotifier.Instance.OnQuestChanged(this);
		}

		// Send event to subquests too (in case they are listening)
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnEvent(e);
	}

	public virtual void OnEvent(Event e, string sAdditionalData)
	{
		// Some quests start on specific event
		if (!IsStarted())
		{
			// m_StartingConditions must not be null here, or the foreach throws.
			foreach (QuestCondition c in m_StartingConditions)
			{
				if (c.IsMet(e, sAdditionalData))
				{
					SetStarted();
					GUIQuestNotifier.Instance.OnQuestChanged(this);
					break;
				}
			}
		}

		// Event meets completion condition?
		if (IsStillActive() && IsAnyCompletionConditionMet(e, sAdditionalData))
		{
			SetCompleted(true);
			GUIQuestNotifier.Instance.OnQuestChanged(this);
		}

		// Send event to subquests too (in case they are listening)
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnEvent(e, sAdditionalData);
	}

	// Periodic check
	public virtual void OnTimedCheck()
	{
		// Relay check to subquests
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnTimedCheck();
	}

	public virtual void OnObjectBlownUp(GameObject go)
	{
		foreach (Quest q in m_SubQuests)
			if (q.IsStillActive()) q.OnObjectBlownUp(go);
	}

	//
	// CHECK FOR DONE-NESS STATE
	//

	// Check to see if all subquests are done
	public void CheckForSubquestsCompletion()
	{
		// Hm, already completed?
		if (IsCompleted() && !IsStillActive())
		{
			Debug.Log(name + " is already completed (shouldn't happen, but harmless)");
		}
		else
		{
			// See if any subquests still not done
			bool bAllDone = true;
			// With no subquests bAllDone stays true, so the check completes a leaf quest outright.
			foreach (Quest q in m_SubQuests)
			{
				if (!q.IsCompleted())
				{
					bAllDone = false;
					break;
				}
			}

			// All done, auto completion
			if (bAllDone)
			{
				SetCompleted (true);
			}
		}

		// Recursively check parent quest to see if it should be auto completed too
		if (GetParentQuest() != null) GetParentQuest().CheckForSubquestsCompletion();
	}

	// Some quests monitor checking stuff instead of the normal OnEvent cycle
	// Those quests will overload this method
	public virtual void ForceCheckForCompletion() {}

	// Explicitly set completion
	// Use this instead of direct assignment to make sure all triggers are activated
	public virtual void SetCompleted(bool bCompleted)
	{
		if (m_bCompleted != bCompleted)
		{
			// Set completion outright
			m_bCompleted = bCompleted;

			if (bCompleted)
			{
				// Prep rewards pending flag
				m_bRewardPending = m_sNPCGiverName != "";

				// Start any new quests?
				foreach (Quest q in m_QuestsToStartOnCompletion)
					q.SetStarted();

				// Forward this info to 'triggers'
				foreach (Event e in m_EventsOnCompletion)
					m_Manager.OnQuestEvent(e);
				// Extended completion events carry extra data through to the manager.
				foreach (QuestCondition c in m_EventsOnCompletionEx)
					m_Manager.OnQuestEvent(c.m_iEvent, c.m_sEventData);
			}

			// If there's a reward pending, quest stays 'open' until it's fulfilled
			bool bActuallyComplete = false;
			// m_sNPCGiverName defaults to "", so this test holds unless the field is null; a leaf
			// quest then counts as done right away.
			if (m_sNPCGiverName != null)
			{
				// EXCEPTION:  subquests are considered done right away and have to be collected by parent quest instead
				if (!HasSubquests()) bActuallyComplete = true;
			}

			// The manager is told of the change unless a reward is pending on a quest that has
			// subquests.
			if (!m_bRewardPending || bActuallyComplete)
			{
				// [No other way around this - all triggers must happen to check if all is completed and new quests should show up]
				m_Manager.OnQuestCompletionChange(this);

				// One time quests are done
				if (bCompleted && !bActuallyComplete)
				{
					m_bStarted = false;
				}
			}
		}
	}

	/// <summary>
	/// Failing also withdraws the availability of every quest this one would unlock.
	/// </summary>
	public void SetFailed()
	{
		// Fail outright
		m_bNew = false;
		m_bCompleted = false;
		m_bAvailable = false;
		m_bStarted = false;
		m_Manager.OnQuestCompletionChange(this);

		foreach (Quest q in m_NewQuestsOnCompletion)
			q.SetUnavailable();
	}

	public virtual void SetStarted()
	{
		// Not done yet?
		if (!IsStarted())
		{
			Debug.Log(name + " is started");

			m_bStarted = true;
			SetNew (true);

			// Apply start rewards
			QuestManager.Instance.ApplyStartRewards(this);
			foreach (Event e in m_EventsOnStart)
				m_Manager.OnQuestEvent(e);

			// Auto start subquests if there are any
			if (m_SubQuests.Count > 0)
			{
				switch (m_iStartMode)
				{
					// First one
				case StartMode.StartFirstSubquest:
					m_SubQuests[0].SetStarted();
					break;

					// All of them
				case StartMode.StartAllSubquests:
					for (int i=0; i<m_SubQuests.Count; i++)
						m_SubQuests[i].SetStarted();
					break;

				}
			}
		}
	}

	public virtual void ForceStarted()
	{
		// Clear resets the started flag first, so SetStarted runs its full start sequence again.
		Clear();
		SetStarted();
	}

	public virtual void ForceRewardsPending()
	{
		// Sets the flags directly, so no completion cascade or manager notification happens.
		m_bStarted = true;
		m_bCompleted = true;
		m_bRewardPending = true;
	}

	public virtual void ForceAvailable()
	{
		Clear ();

		for (int i=0; i<m_SubQuests.Count; i++)
			m_SubQuests[i].ForceAvailable();
	}

	// CLEAR! <- this clears the quest's progress
	public virtual void Clear()
	{
		m_bExpanded = false;
		m_bCompleted = false;
		m_bNew = false;

		// Clearing leaves the quest available, not hidden.
		m_bAvailable = true;
		m_bStarted = false;
		m_bRewardPending = false;
	}

	public void RefreshAvailableQuests()
	{
		foreach (Quest q in m_NewQuestsOnCompletion)
			if (!q.IsCompleted() && !q.IsStarted())
			{
				Debug.Log("Forced availability of quest: '" + q.name + "'");
				q.SetAvailable();
			}
	}

	// Search for building objective at location, outputs prefab to build
	public virtual bool GetBuildingObjectiveAt(Vector3 v, out GameObject result)
	{
		// See subquests
		foreach (Quest q in m_SubQuests)
		{
			if (q.IsStillActive() && q.GetBuildingObjectiveAt(v, out result))
				return true;
		}

		result = null;
		return false;
	}

	// Search for electrification objective at location, outputs prefab to build
	public virtual bool GetElectrificationObjectiveAt(Vector3 v, out GameObject result)
	{
		// See subquests
		foreach (Quest q in m_SubQuests)
		{
			if (q.IsStillActive() && q.GetElectrificationObjectiveAt(v, out result))
				return true;
		}

		result = null;
		return false;
	}

	// Is the quest object part of a multi-stage building or machine object?
	public virtual bool IsPartOf(GameObject part)
	{
		return false;
	}

	// Set availability state manually (i.e. you come across a quest item in the world)
	public void SetAvailable() { m_bAvailable = true; }
	public void SetUnavailable() { m_bAvailable = false; }

	// Set 'new at all' state
	public void SetNew(bool bNew)
	{
		m_bNew = bNew;
	}

	// Set 'has reward pending' 
	public void SetRewardsPending(bool b)
	{
		m_bRewardPending = b;
	}

	// Toggle expansion of quest in list
	public void ToggleExpansion()
	{
		m_bExpanded = !m_bExpanded;
	}

	// Map marker
	public string MapMarkerName { get { return m_sMapMarkerName; } }

	// Knowledge base topic
	public KnowledgeBaseData HelpTopic { get { return m_HelpTopic; } }

	// Parent quest
	public Quest GetParentQuest() { return m_ParentQuest; }

	// Subquests
	public int GetSubQuestCount() { return m_SubQuests.Count; }
	public Quest GetSubQuest(int idx) { return m_SubQuests[idx]; }

	// Quest giver NPC name (empty string if no quest giver NPC)
	public string GetNPCGiverName()
	{
		return m_sNPCGiverName;
	}

	// Get completed subquest amount
	public int GetCompletedSubQuestCount()
	{
		int i=0;

		foreach (Quest q in m_SubQuests)
		{
			if (q.IsCompleted())
				i++;
		}

		return i;
	}

	// Have the completion conditions been met?
	public bool IsAnyCompletionConditionMet(Event ev)
	{
		// See if any of the event conditions specified are met
		foreach (QuestCondition c in m_CompletionConditions)
			if (c.IsMet(ev)) return true;

		return false;
	}

	// Same, with additional event data
	public bool IsAnyCompletionConditionMet(Event ev, string sAdditionalData)
	{
		// See if any of the event conditions specified are met
		foreach (QuestCondition c in m_CompletionConditions)
			if (c.IsMet(ev, sAdditionalData)) return true;

		return false;
	}


	// Is this a valid turn-in for the player? (ex: this is a delivery quest to specific recipient, player has boxes on hand)
	public bool IsDeliveryTo(string sNPCName)
	{
		// Only look for incompleted quests
		if (IsCompleted()) return false;

		// Quest ourself?
		// EVEN IF ALREADY STARTED, THERE MIGHT BE OTHER QUESTS TO FOLLOW-UP
		if (this.GetType() == typeof(QuestDelivery))
		{
			QuestDelivery q = this as QuestDelivery;
			if (q.IsRecipient(sNPCName) && IsStarted() && q.CheckIfPlayerPrepared()) return true;
		}

		if (this.GetType() == typeof(QuestPay))
		{
			QuestPay q = this as QuestPay;
			if (q.IsRecipient(sNPCName) && IsStarted()) return true;
		}

		// Quest needing explicit completion check from npc
		foreach (Quest q in m_SubQuests)
		{
			if (q.IsDeliveryTo(sNPCName)) return true;
		}
		return false;
	}

	// Does this quest have dialogue lines for the speciified NPC?
	public bool HasDialogueLinesFor(string sNPCName)
	{
		foreach (QuestDialogueLine l in m_DialogueLines)
			if (l.m_sNPCName == sNPCName) return true;

		// Not found
		return false;
	}

	// Is this a subquest?
	public bool IsSubQuest()
	{
		return (m_ParentQuest != null);
	}

	// Get state
	public bool IsAvailable() { return m_bAvailable; }
	public bool IsStarted() { return m_bStarted; }
	public bool IsCompleted() { return m_bCompleted; }
	/// <summary>
	/// Throws on a top-level quest, since there is no parent.
	/// </summary>
	public bool IsParentQuestCompleted() { return m_ParentQuest.IsCompleted(); }
	/// <summary>
	/// The pending flag counts only while the quest is completed.
	/// </summary>
	public bool IsRewardPending() { return IsCompleted() && m_bRewardPending; }
	public bool IsNew() { return m_bNew; }
	/// <summary>
	/// A ConstantlyMonitored quest keeps receiving events after completion, as long as it is
	/// started.
	/// </summary>
	public bool IsStillActive() { return (IsMode(Mode.ConstantlyMonitored) || !IsCompleted()) && IsStarted(); }
	public bool IsMode(Mode m) { return (m == m_iMode); }
	public bool IsExpanded() { return m_bExpanded; }
	public virtual bool IsForNPC(string sNPCName) { return (sNPCName == m_sNPCGiverName); }
	/// <summary>
	/// Whether a quest is main comes from its object name containing "Main".
	/// </summary>
	public bool IsMain() { return name.Contains ("Main"); }

	// Rewards (has to be manually give by Inventory/player)
	public int GetMoneyChange() { return m_iMoney; }
	public int GetNPCRelationsChange() { return m_iNPCRelations; }
	public Ingredient[] GetItemRewards() { return m_ItemRewards; }
	public Quest[] GetQuestsOnCompletion() { return m_NewQuestsOnCompletion; }
	public CraftingRecipe[] GetCraftingRecipes() { return m_CraftingRecipes; }
	public ItemData[] GetItemsUnlockedForSale() { return m_ItemsUnlockedForSale; }
	public string[] GetMapMarkersToUnlock() { return m_sMapMarkersToUnlock; }

	// Starting stuff (has to be manually given by Inventory/player)
	public int GetStartMoney() { return m_iStartingMoney; }
	public Ingredient[] GetStartItems() { return m_StartingItems; }
	public CraftingRecipe[] GetStartCraftingRecipes() { return m_StartingCraftingRecipes; }

	// Stat display stuff
	public bool HasSubquests() { return (m_SubQuests.Count > 0); }
	/// <summary>
	/// These throw if the serialized arrays are null.
	/// </summary>
	public bool HasStartingConditions() { return m_StartingConditions.Length != 0; }
	public bool HasCompletionConditions() { return m_CompletionConditions.Length != 0; }
	public bool HasParentQuest() { return m_ParentQuest != null; }

	// Auto-showing?
	public bool StartsAvailable { get { return m_bStartsAvailable; } }

	// NPC dialogue
	public QuestDialogueLine[] DialogueLines { get { return m_DialogueLines; } }

	// Is DLC required that's currently locked?
	public bool IsDLCLocked()
	{
		if (m_iRequiredDLC == DLCManager.DLCID.None) return false;

		// A quest with no required DLC is never locked.
		return !DLCManager.Instance.IsDLCAvailable(m_iRequiredDLC);
	}
}
