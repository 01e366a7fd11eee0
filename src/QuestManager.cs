/*
 * Routes gameplay notifications (player actions, building events, NPC interactions and named quest
 * events) to the Quest components under this object, usually only to quests that are still active,
 * and applies scene-level side effects for a few specific events. Awake collects the direct child
 * quests into m_AllQuests, Start subscribes to building and time sources, and TimeHasChanged
 * accumulates frame time to run periodic quest checks and flush delayed events. The main story
 * advances one letter at a time through m_MainQuests, driven by a day countdown that shrinks on
 * each new time period. Saving writes a text block of per-quest records plus the main-quest index
 * and countdown; after loading, PostLoad repairs inconsistent quest states and restarts starting
 * quests. Most handlers return early while IsQuestingLocked reports true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using FLProject;

public class QuestManager : MonoBehaviour, ITimeHasChangedListener, ISaveManager
{
	/// <summary>
	/// Assigned in Awake, so it can only be relied on after this object has awoken.
	/// </summary>
	public static QuestManager	Instance;


	public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

	/// <summary>
	/// Set by SetLocked and read by IsLocked only; IsQuestingLocked does not consult it, so it does
	/// not gate any of the event handlers here.
	/// </summary>
	private bool m_bLocked = false;

	/// <summary>
	/// Started in OnNewGameStarted, and again in PostLoad for any of them that is neither started
	/// nor completed.
	/// </summary>
	[Header("Quest that activate on New Game start")]
	[SerializeField] private Quest[]	m_StartingQuests;

	/// <summary>
	/// Ordered story chain indexed by m_iMainQuestID; each entry must have a MainQuestLetter
	/// somewhere among its children, because OnNextMainQuestLetter activates it.
	/// </summary>
	[SerializeField] private Quest[]	m_MainQuests;

	/// <summary>
	/// Only read by IsPartOfObsoleteQuest.
	/// </summary>
	[SerializeField] private Quest[]	m_ObsoleteQuests;		// Quests to receive but must not display (ex: fermentation alone)

	/// <summary>
	/// Seconds of accumulated frame time between two OnTimedCheck runs.
	/// </summary>
	[SerializeField] private float		m_fCheckInterval = 2.0f;

	[Header("External refs (to avoid searching)")]
	[SerializeField] private Harvester	m_Harvester;

	/// <summary>
	/// Filled from direct children only, whereas GetQuestByName and the save code scan all
	/// descendants including inactive ones; a quest found by name therefore does not necessarily
	/// receive the broadcasts that loop over this list.
	/// </summary>
	private List<Quest>					m_AllQuests = new List<Quest>();
	/// <summary>
	/// Starting at 1 with the default interval of 2 means the first timed check runs after one
	/// second instead of two.
	/// </summary>
	private float	m_fCheckTimer = 1.0f;		// We check on start
	/// <summary>
	/// -1 means no letter is scheduled; otherwise the number of time periods left before
	/// OnNextMainQuestLetter fires.
	/// </summary>
	private int		m_iDaysUntilNextMainQuestLetter = -1;
	/// <summary>
	/// Index in m_MainQuests of the last letter sent, -1 before the first one; saved and restored
	/// with the countdown.
	/// </summary>
	private int		m_iMainQuestID = -1;

	//--------------------------------------------------------------------------------

	public Action<Quest>		OnQuestCompleted { get; set; }

	/// <summary>
	/// Each event appears at most once; the list is emptied on the next OnTimedCheck.
	/// </summary>
	private List<Quest.Event>	m_DelayedEvents = new List<Quest.Event>();

	//--------------------------------------------------------------------------------

	private void	Awake()
	{
		Instance = this;
		for (int i=0; i < transform.childCount; ++i)
		{
			// Every direct child is expected to carry a Quest; top-level quests are initialised
			// with no parent.
			Quest	quest = transform.GetChild(i).GetComponent<Quest>();
			quest.Init(null);
			m_AllQuests.Add(quest);
		}
		// The harvester stays hidden until a harvester quest event shows it.
		m_Harvester.gameObject.SetActive(false);
	}

	void	Start()
	{
		// CheckCompletedQuests recounts completions on every change so the ten-quest achievement
		// can unlock.
		OnQuestCompleted += CheckCompletedQuests;
		// These subscriptions use BuildingAdministrator.Instance and TimeController.Instance, so
		// both must exist before this Start runs.
		BuildingAdministrator.Instance.OnBuild += OnBuildingBuilt;
		BuildingAdministrator.Instance.OnScaffolding += OnScaffoldingPlaced;
		BuildingAdministrator.Instance.OnDestroyBuilding += OnBuildingDestroyed;
		BuildingAdministrator.Instance.OnElectricitySetup += OnElectricitySetup;

		// TimeHasChanged then drives the timed checks; OnNewTimePeriod drives the letter
		// countdown.
		TimeController.Instance.SubscribeTimeHasChangedListener(this);
		TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
	}


	//--------------------------------------------------------------------------------
	// Events

	public void	OnNewGameStarted()
	{
		// Nothing is started when the version data locks quests.
		if (Version.Instance.GetVersionData.LockQuests) return;
		Debug.Log("QM.OnNewGameStarted");

		// Activate starting quests
		for (int i=0; i < m_StartingQuests.Length; ++i)
		{
			m_StartingQuests[i].SetStarted();
			GUIQuestNotifier.Instance.OnQuestChanged(m_StartingQuests[i]);
		}

		GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("Hint_HelpAccess"));
		// With m_iMainQuestID at -1 this moves it to 0 and activates the first main quest's
		// letter; the countdown is then cleared so OnNewTimePeriod does not send a second one.
		OnNextMainQuestLetter();
		m_iDaysUntilNextMainQuestLetter = -1;
	}

	public void	OnParentsGraveVisited()
	{
		// A letter was already sent, so the grave visit schedules nothing.
		if (m_iMainQuestID != -1) return;			// Already done

		if (m_MainQuests[0].IsStarted() || m_MainQuests[0].IsCompleted()) return;

		// Traced through OnNewTimePeriod: 1 becomes 0 at the next period, which sends the letter.
		m_iDaysUntilNextMainQuestLetter = 1;			// Letter next day
	}


	/// <summary>
	/// Order matters to listeners: the notifier, then OnQuestCompleted, then the parent's subquest
	/// check, then every open quest, and finally the quest log and quest-related scene objects are
	/// refreshed. It runs for any change of completion, not only for completion becoming true.
	/// </summary>
	public void	OnQuestCompletionChange(Quest quest)
	{
		if (IsQuestingLocked()) return;

		Debug.Log(quest.name + " completed: " + quest.IsCompleted());
		GUIQuestNotifier.Instance.OnQuestChanged(quest);
		OnQuestCompleted?.Invoke(quest);

		if (quest.GetParentQuest() != null)
			quest.GetParentQuest().CheckForSubquestsCompletion();

		foreach (Quest q in m_AllQuests)
		{
			if (q.IsStarted() && !q.IsCompleted())			// Doesn't need to check for completed quests (there isn't other conditions that can happen there)
				q.OnQuestCompletionChange(quest);
		}
		GUIManager.Instance.GUIQuestLog.Refresh();
		RefreshQuestRelatedObjects();
	}


	/// <summary>
	/// Same broadcast pattern as the other player handlers below: only quests whose IsStillActive
	/// is true are told, in m_AllQuests order.
	/// </summary>
	public void	OnPlayerMoneyChanged(int iGain)
	{
		if (IsQuestingLocked()) return;

		// Special cases
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerMoneyChanged(iGain);
		}
	}

	public void	OnPlayerBoughtItem(ItemData data, int iQuantity)
	{
		if (IsQuestingLocked()) return;

		// Special cases
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerBoughtItem(data, iQuantity);
		}
	}

	public void	OnPlayerGotRidOfItem(ItemData data)
	{
		if (IsQuestingLocked()) return;

		// Special cases
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerGotRidOfItem(data);
		}
	}

	public void	OnPlayerRepairedItem(Item item)
	{
		if (IsQuestingLocked()) return;
	}

	public void	OnPlayerHarvestedItems(ItemData data, int iQuantity)
	{
		if (IsQuestingLocked()) return;

		// Special cases
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerHarvestedItems(data, iQuantity);
		}
	}

	public void	OnPlayerCookedItem(ItemData data, int iQuantity)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerCookedItem(data, iQuantity);
		}
	}

	public void	OnPlayerCaughtFish(ItemData data)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerCaughtFish(data);
		}
	}

	public void	OnPlayerWonFight(string sNPCName)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerWonFight(sNPCName);
		}
	}

	public void	OnPlayerRepairedMachine(string sMachineName)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerRepairedMachine(sMachineName);
		}
	}

	public void	OnPlayerGotNewAnimal(GameObject prefab)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Unlike most handlers this uses only IsCompleted, so quests that are not yet started
			// also receive the new animal.
			if (!m_AllQuests[i].IsCompleted())			// This quest doesn't need to detect holding change
				m_AllQuests[i].OnPlayerGotNewAnimal(prefab);
		}
	}

	public void	OnPlayerPlantedPlant(ItemData planterItemData)
	{
		if (IsQuestingLocked()) return;

		// Special cases
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPlayerPlantedPlant(planterItemData);
		}
    }

	public void	OnAnimalDeath(GameObject prefab)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Like OnPlayerGotNewAnimal, quests that are not yet started also receive the death.
			if (!m_AllQuests[i].IsCompleted())			// This quest doesn't need to detect holding change
				m_AllQuests[i].OnAnimalDeath(prefab);
		}
	}

	/// <summary>
	/// Only still-active quests receive the event here; the two-argument overload also forwards to
	/// quests that have starting conditions.
	/// </summary>
	public void	OnQuestEvent(Quest.Event e)
	{
		if (IsQuestingLocked()) return;
		Debug.Log("Quest event " + e);

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnEvent(e);
		}

		// Special cases
		if (e == Quest.Event.WeddingPreparationsDone)
		{
			Quest	questWedding = GetQuestByName("Wedding");
			Quest	questReception = GetQuestByName("WeddingReception");
			// WeddingStart launches only once both preparation quests are completed; the check
			// repeats on every WeddingPreparationsDone event, so their completion order does not
			// matter.
			if (questWedding.IsCompleted() && questReception.IsCompleted())
			{
				// Launch actual wedding
				Quest	questWeddingStart = GetQuestByName("WeddingStart");
				if (!questWeddingStart.IsStarted())
				{
					questWeddingStart.SetStarted();
					GUIQuestNotifier.Instance.OnQuestChanged(questWeddingStart);
				}
			}
		}
		else if (e == Quest.Event.WeddingCeremonyStarted)
		{
			Debug.Log("THE WEDDING HAS STARTED....");
			// Loaded additively, so the current scene stays loaded beneath it.
			SceneManager.LoadSceneAsync("Wedding", LoadSceneMode.Additive);
		}
		else if (e == Quest.Event.BrotherMeetingStarted)
		{
			Debug.Log("HERE IS YOUR BROTHER...");
			AchievementsManager.Instance.UnlockAchievement(AchievementNames.WhereThePastMeetsPresent);
			SceneManager.LoadSceneAsync("BrothersMeeting", LoadSceneMode.Additive);
		}
		else if (e == Quest.Event.NewTractorAvailable)
		{
			// The tractor is located by its scene object name, so that object must exist in a
			// loaded scene.
			Tractor	tractor = GameObject.Find("TractorNew_0").GetComponent<Tractor>();
			tractor.SetAvailable(true);			// Display but not static
			tractor.AddMaxFuel();
		}
		else if (e == Quest.Event.UnlockPlotUpgrades)
		{
			PlotAreaManager.Instance.UnlockIdleFarmsGlobally();
		}
		else if (e == Quest.Event.HarvesterActivated)
		{
			m_Harvester.gameObject.SetActive(true);
			Quest	quest = GetQuestByName("Harvester");
			// The quest is started only the first time; the header and press start disconnected so
			// the player has to connect them.
			if (!quest.IsStarted() && !quest.IsCompleted())
			{
				quest.SetStarted();
				GUIQuestNotifier.Instance.OnQuestChanged(quest);
				m_Harvester.SetHeaderConnected(false);
				m_Harvester.SetPressConnected(false);
			}
		}
		else if (e == Quest.Event.HarvesterUnderContruction)
		{
			Quest	questUnderContruction = GetQuestByName("HarvesterUnderConstruction");
			if (!questUnderContruction.IsStarted())
			{
				questUnderContruction.SetStarted();
				GUIQuestNotifier.Instance.OnQuestChanged(questUnderContruction);
			}
		}
		else if (e == Quest.Event.HarvesterOwned)
		{
			// Ownership shows the harvester fully connected and available without touching the
			// Harvester quest.
			m_Harvester.gameObject.SetActive(true);
			m_Harvester.SetHeaderConnected(true);
			m_Harvester.SetPressConnected(true);
			m_Harvester.SetAvailable(true);
        }
		else if (e == Quest.Event.WindmillRepaired)
		{
			GameObject.Find("Windmill_Shop_0").GetComponent<MillerShop>().RefreshWorkingEffects();
		}
		else if (e == Quest.Event.BarOfficiallyReady)
		{
			BarManager.Instance.OnOfficiallyReady();
		}
	}

	public void	OnQuestEventDelayed(Quest.Event e, float fDelay)
	{
		// A negative timer pushes back the next timed check: with a delay of 3 and an interval of
		// 2 the flush happens 5 seconds later. Each call overwrites the timer, so every pending
		// event fires together on the schedule set by the latest call.
		m_fCheckTimer = -fDelay;

		// Flushing goes through OnQuestEvent, which returns early while questing is locked, and
		// the list is cleared afterwards either way.
		if (!m_DelayedEvents.Contains(e))
			m_DelayedEvents.Add(e);
	}
		
	public void	OnPlayerProposedTo(AINPC npc)
	{
		if (IsQuestingLocked()) return;

		// Disable all other romance quests
		Quest	quest = GetQuestByName("Romance_" + npc.GetMyActualName());
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].name.Contains("Romance_") && m_AllQuests[i] != quest)
			{
				// Last subquest is to comforme the girl, in second quest break
				int	quest_count = m_AllQuests[i].GetSubQuestCount();
				// Each other quest whose name contains "Romance_" must have at least one subquest;
				// its last one is marked completed.
				Quest	lastSubquest = m_AllQuests[i].GetSubQuest(quest_count - 1);

				lastSubquest.SetCompleted(true);
			}
		}
	}

	public void	OnNPCInteraction(AINPC npc)
	{
		if (IsQuestingLocked()) return;
		// Sent through the two-argument overload, so quests with starting conditions that are not
		// yet active can react to the NPC's name too.
		OnQuestEvent(Quest.Event.NPCVisited, npc.GetMyActualName());

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnNPCInteraction(npc);
		}
	}

	public void	OnDeliverGoodsToNPC(AINPC npc)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Can be on sub-quest too
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnDeliverGoodsToNPC(npc);
		}
	}

	
	public void	OnBuildingBuilt(GameObject building)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Can be on sub-quest too
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnBuildingBuilt(building);
		}
	}

	public void	OnScaffoldingPlaced(GameObject building)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Can be on sub-quest too
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnScaffoldingPlaced(building);
		}
	}

	public void	OnBuildingDestroyed(GameObject building)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Can be on sub-quest too
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnBuildingDestroyed(building);
		}
	}

	public void	OnPaintablePainted(Paintable p)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Can be on sub-quest too
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnPaintablePainted(p);
		}
	}

	public void	OnElectricitySetup(GameObject obj)
	{
		if (IsQuestingLocked()) return;

		// Every quest receives this, whatever its state.
		for (int i=0; i < m_AllQuests.Count; ++i)
			m_AllQuests[i].OnElectricitySetup(obj);
	}

	public void	OnQuestEvent(Quest.Event e, string sAdditionalData)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnEvent(e, sAdditionalData);
			else if (m_AllQuests[i].HasStartingConditions())
				m_AllQuests[i].OnEvent(e, sAdditionalData);			// Can start the quest if still available, references, requirements, etc...
		}

		// Special cases
		if (e == Quest.Event.LetterRead)
		{
			// String.Empty + 0 is the string "0", the identifier of the letter handled here.
			if (sAdditionalData == String.Empty + 0)		// Parent's letter
			{
				ParentsGrave.Instance.SetDirty(true);
			}
		}
		else if (e == Quest.Event.LetterOnTheWay)
		{
			// For example "2" schedules the next main letter two time periods later; int.Parse
			// throws on text that is not a number.
			m_iDaysUntilNextMainQuestLetter = int.Parse(sAdditionalData);
		}
		else if (e == Quest.Event.HarvesterActivated)
		{
			// The single-argument overload runs the harvester side effects; still-active quests
			// therefore receive this event twice, once with data and once without.
			OnQuestEvent(e);
		}
		else if (e == Quest.Event.BuildingPhaseDone)
		{
			BarManager.Instance.OnBuildPhaseDone(sAdditionalData);		// sAdditionalData contains the phase number
		}
	}

	public void	OnTimedCheck()
	{
		// Timed checks are not gated by IsQuestingLocked; only the delayed events below are,
		// through OnQuestEvent.
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())			// This quest doesn't need to timed check once completed (except for rewards)
				m_AllQuests[i].OnTimedCheck();
		}

		// Delayed events
		for (int i=0; i < m_DelayedEvents.Count; ++i)
		{
			OnQuestEvent(m_DelayedEvents[i]);
		}
		m_DelayedEvents.Clear();
	}

	public void	OnObjectBlownUp(GameObject go)
	{
		if (IsQuestingLocked()) return;

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsStillActive())
				m_AllQuests[i].OnObjectBlownUp(go);
		}
	}

//--------------------------------------------------------------------------------

	public void	SetLocked(bool b)
	{
		m_bLocked = b;
	}

	public bool	IsLocked()
	{
		return m_bLocked;
	}

	/// <summary>
	/// Appends to the caller's list without clearing it or checking for duplicates. Main quests are
	/// gathered in the first pass and the others in the second, so main quests come first. A
	/// subquest is listed whenever its parent is open or has a reward pending, whatever the
	/// subquest's own state.
	/// </summary>
	public void	GetStartedQuests(ref List<Quest> quests)
	{
		// No filter type: add all
		foreach (Quest q in m_AllQuests)
		{
			if (q.IsMain())
			{
				if (q.IsSubQuest())
				{
					// Only add subquest if parent is also available (started)
					Quest	parentQuest = q.GetParentQuest();
					if (parentQuest.IsStarted() && (!parentQuest.IsCompleted() || parentQuest.IsRewardPending()))
						quests.Add(q);
				}
				else if (q.IsStarted())
				{
					if (!q.IsCompleted() || q.IsRewardPending())
						quests.Add(q);		// Show completed quests in started until reward is given
				}
			}
		}

		foreach (Quest q in m_AllQuests)
		{
			if (!q.IsMain())
			{
				if (q.IsSubQuest())
				{
					// Only add subquest if parent is also available (started)
					Quest	parentQuest = q.GetParentQuest();
					if (parentQuest.IsStarted() && (!parentQuest.IsCompleted() || parentQuest.IsRewardPending()))
						quests.Add(q);
				}
				else if (q.IsStarted())
				{
					if (!q.IsCompleted() || q.IsRewardPending())
						quests.Add(q);		// Show completed quests in started until reward is given
				}
			}
		}
	}
	
	public void	GetCompletedQuests(ref List<Quest> quests)
	{
		foreach (Quest q in m_AllQuests)
		{
			// Also skips quests already in the caller's list, so repeated calls do not duplicate
			// entries.
			if (q.IsSubQuest()) continue;		// We don't show sub quests in the completed window (only the subquest log), so we can't check for completed sub quests themselves

			if (q.IsCompleted() && !quests.Contains(q))
				quests.Add(q);
		}
	}

	/// <summary>
	/// First pass: a quest for this NPC is returned only if its reward is pending or it delivers to
	/// the NPC, and such quests skip the subquest scan; any other quest is returned when one of its
	/// active subquests delivers to the NPC. Second pass: the first available, uncompleted quest
	/// for the NPC. Null when neither pass matches.
	/// </summary>
	public Quest	GetQuestForNPC(string sNPCName)
	{
		// Is finished ?
		foreach (Quest q in m_AllQuests)
		{
			if (q.IsForNPC(sNPCName))
			{
				if (q.IsRewardPending() || q.IsDeliveryTo(sNPCName))		// Quest is not finished or reward pending
					return q;
				continue;
			}
			
			for (int i=0; i < q.GetSubQuestCount(); ++i)
			{
				Quest	subQuest = q.GetSubQuest(i);
				if (subQuest.IsStillActive() && subQuest.IsDeliveryTo(sNPCName))
					return q;
			}
		}

		// No quest not finished, returns the first available
		foreach (Quest q in m_AllQuests)
		{
			if (q.IsAvailable() && q.IsForNPC(sNPCName) && !q.IsCompleted())
				return q;
		}

		return null;
	}

	public void	GetQuestsWithLinesFor(string sNPCName, ref List<Quest> quests)
	{
		// Check all started quests
		foreach (Quest q in m_AllQuests)
		{
			// Checks all quests in case there are more than one line
			// Only checks started quests (otherwise we wouldn't show custom lines of quests not started yet)
			if (q.IsStarted() && !q.IsCompleted())
			{
				// Subquests are considered only while their parent is open, and each matching one
				// is added after the parent.
				if (q.HasDialogueLinesFor(sNPCName))
					quests.Add(q);

				for (int i=0; i < q.GetSubQuestCount(); ++i)
				{
					Quest	subQuest = q.GetSubQuest(i);
					if (!subQuest.IsCompleted() && subQuest.IsStarted() && subQuest.HasDialogueLinesFor(sNPCName))
						quests.Add(subQuest);
				}
			}
		}
	}

	/// <summary>
	/// Grants money, relations only when an NPC is given, items, follow-up quest availability,
	/// recipes, sale-unlock messages and map markers, then clears the reward-pending flag last.
	/// </summary>
	public void		ApplyQuestRewards(Quest quest, AINPC npc)
	{
		Player.Instance.ChangeMoneyViaGameMechanic(quest.GetMoneyChange());
		if (npc != null)
			npc.ChangePlayerRelations(quest.GetNPCRelationsChange());
		foreach (Ingredient ing in quest.GetItemRewards())
		{
			// Item amounts are truncated to whole numbers: 2.7 gives 2 items.
			Player.Instance.Inventory.AddItemsToInventory(ing._itemData, (int)ing._fAmount);
			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, true);
		}
		foreach (Quest q in quest.GetQuestsOnCompletion())
		{
			q.SetAvailable();
		}
		foreach (CraftingRecipe recipe in quest.GetCraftingRecipes())
		{
			// Recipes that are already unlocked are skipped without a message.
			if (Kitchen.Instance.IsRecipeLocked(recipe))
			{
				Kitchen.Instance.UnlockRecipe(recipe);
				GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("NewRecipe") + ": " + LocalizedTexts.Get(recipe.name));
			}
		}
		// Only a message is shown here for items unlocked for sale.
		foreach (ItemData itemData in quest.GetItemsUnlockedForSale())
		{
			GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("ItemUnlocked") + ": " + LocalizedTexts.Get(itemData.name));
		}
		foreach (string sMarkerName in quest.GetMapMarkersToUnlock())
		{
			GUIManager.Instance.Map.OnMarkerDiscovered(sMarkerName);
		}

		quest.SetRewardsPending(false);
	}

	public void		TakeAllQuestsCheat()
	{
		// Starts every quest in the list without notifying the GUI.
		for (int i=0; i < m_AllQuests.Count; ++i)
			m_AllQuests[i].SetStarted();
	}

	/// <summary>
	/// Unlike ApplyQuestRewards, this leaves the reward-pending flag untouched.
	/// </summary>
	public void		ApplyStartRewards(Quest quest)
	{
		Debug.Log("QM.ApplyStartRewards " + quest.name);
		Player.Instance.ChangeMoneyViaGameMechanic(quest.GetStartMoney());
		foreach (Ingredient ing in quest.GetStartItems())
		{
			Player.Instance.Inventory.AddItemsToInventory(ing._itemData, (int)ing._fAmount);
			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, true);
		}
		foreach (CraftingRecipe recipe in quest.GetStartCraftingRecipes())
		{
			if (Kitchen.Instance.IsRecipeLocked(recipe))
			{
				Kitchen.Instance.UnlockRecipe(recipe);
				GUIQuestNotifier.Instance.OnMessage(LocalizedTexts.Get("NewRecipe") + ": " + LocalizedTexts.Get(recipe.name));
			}
		}
	}

	/// <summary>
	/// The first open quest in list order that reports a blueprint at the position wins; null when
	/// none does.
	/// </summary>
	public GameObject	GetBuildingObjectiveAt(Vector3 v)
	{
		GameObject	blueprint;
		foreach (Quest q in m_AllQuests)
		{
			if (q.IsStarted() && !q.IsCompleted())
			{
				if (q.GetBuildingObjectiveAt(v, out blueprint))
					return blueprint;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetBuildingObjectiveAt, for electrification posts.
	/// </summary>
	public GameObject GetElectrificationObjectiveAt(Vector3 v)
	{
		GameObject electrification_post;
		foreach (Quest q in m_AllQuests)
		{
			if (q.IsStarted() && !q.IsCompleted())
			{
				if (q.GetElectrificationObjectiveAt(v, out electrification_post))
					return electrification_post;
			}
		}
		return null;
	}

	public void			ForceQuestStart(string sQuestName)
	{
		// Includes inactive and nested quests, unlike m_AllQuests.
		Quest[]	quests = GetComponentsInChildren<Quest>(true);
		
		Quest	mainQuest = GetQuestByName(sQuestName, ref quests);
		if (mainQuest != null)
		{
			// The GUI is notified only when the quest was not already started.
			if (!mainQuest.IsStarted())
			{
				mainQuest.ForceStarted();
				GUIQuestNotifier.Instance.OnQuestChanged(mainQuest);
			}
        }
		else
		{
			Debug.LogError("Quest not found '" + sQuestName + "'");
		}
	}

	public void			ForceAvailable(string sQuestName)
	{
		Quest[]	quests = GetComponentsInChildren<Quest>(true);
		
		Quest	mainQuest = GetQuestByName(sQuestName, ref quests);
		if (mainQuest != null)
		{
			mainQuest.ForceAvailable();
		}
		else
		{
			Debug.LogError("Quest not found '" + sQuestName + "'");
		}
	}


	// Save information methods

	public string SaveInformation()
	{
		string	sData = "";

		// Format: "Quests>" count "|" records joined by "|" "<Quests", then "Main>" index "|"
		// countdown "<Main"; with two quests: Quests>2|A|B<QuestsMain>3|-1<Main. A record must not
		// contain '|' and must begin with the quest name followed by ':' for LoadInformation to
		// split it.
		string sQuestsData = "Quests>";
		// All descendants are saved, including inactive and nested quests.
		Quest[]	quests = GetComponentsInChildren<Quest>(true);
		sQuestsData += quests.Length + "|";
		for (int i=0; i < quests.Length; ++i)
		{
			sQuestsData += quests[i].GetSaveData();
			if (i < quests.Length - 1)
				sQuestsData += "|";
		}
		sQuestsData += "<Quests";

		string sMainData = "Main>";
		sMainData += m_iMainQuestID + "|" + m_iDaysUntilNextMainQuestLetter;
		sMainData += "<Main";

		sData += sQuestsData;
		sData += sMainData;
		return sData;
	}

	public void LoadInformation(string info)
	{
		// First time we check for quest, initialize (since refs are Unity serialize ref)
		if (m_AllQuests.Count == 0)
		{
			for (int i=0; i < transform.childCount; ++i)
			{
				Quest	quest = transform.GetChild(i).GetComponent<Quest>();
				quest.Init(null);
				m_AllQuests.Add(quest);
			}
		}

		string[] values;
		
		// Data without the tagged sections is read as a bare pipe-separated quest list, and the
		// main story then advances to the next letter instead of restoring its index and
		// countdown.
		if (info.Contains("Quests>"))
		{
			values = Utils.ExtractString(info, "Quests>", "<Quests").Split('|');
			string[]	aMainValues = Utils.ExtractString(info, "Main>", "<Main").Split('|');
			m_iMainQuestID = int.Parse(aMainValues[0]);
			m_iDaysUntilNextMainQuestLetter = int.Parse(aMainValues[1]);
		}
		else
		{
			values = info.Split('|');
			OnNextMainQuestLetter();
			m_iDaysUntilNextMainQuestLetter = -1;
		}

		// values[0] holds the record count and records sit at indices 1 through count.
		int	iCount = int.Parse(values[0]);
		Quest[]	quests = GetComponentsInChildren<Quest>(true);
		for (int i=0; i < iCount; ++i)
		{
			// The quest name is the text before the first ':' of the record; quests not named in
			// the save keep their current state.
			string	sName = values[i + 1].Substring(0, values[i + 1].IndexOf(":"));
			Quest	quest = GetQuestByName(sName, ref quests);
			if (quest != null)
			{
				quest.SetupFromData(values[i + 1]);
			}
			else
			{
				Debug.Log("ERROR: quest '" + sName + "' not found.");
			}
		}
	}

	/// <summary>
	/// Intended to run after LoadInformation, when saved states are in place.
	/// </summary>
	public void	PostLoad()
	{
		// HACK:
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].name == "Helen_1_MyFirstMoonshine" && m_AllQuests[i].IsStarted() && !m_AllQuests[i].IsCompleted())		// Broken saved game, death of Helen
			{
				// Both subquests are looked up by child name under this quest and must exist.
				Quest	questSmell = m_AllQuests[i].transform.Find("PreparePotatoMash").GetComponent<Quest>();
				Quest	questKill = m_AllQuests[i].transform.Find("GetDistillery").GetComponent<Quest>();
				if (questSmell.IsCompleted() && !questKill.IsCompleted() && !questKill.IsStarted())
				{
					questKill.SetStarted();
				}
			}
		}

		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsCompleted())
			{
				// Completed quests re-offer follow-up quests, since availability is not saved.
				m_AllQuests[i].RefreshAvailableQuests();			// Test in case it needs to start a now available quest
			}
		}

		// Ouput quests are not saved (they don't need to spread the starting information, it's a chain you can't undo)
		for (int i=0; i < m_StartingQuests.Length; ++i)
		{
			if (!m_StartingQuests[i].IsCompleted() && !m_StartingQuests[i].IsStarted())
			{
				m_StartingQuests[i].SetStarted();
				GUIQuestNotifier.Instance.OnQuestChanged(m_StartingQuests[i]);
			}
		}

		// Post load checks
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			// Check subquests
			if (m_AllQuests[i].IsStarted() && !m_AllQuests[i].IsCompleted() && !m_AllQuests[i].IsSubQuest() && m_AllQuests[i].HasSubquests())
			{
				Quest	subquest = m_AllQuests[i].GetSubQuest(0);
				// An open top-level quest whose first subquest is untouched gets that subquest
				// force-started.
				if (subquest && (!subquest.IsStarted() && !subquest.IsCompleted()))
				{
					subquest.ForceStarted();
					m_AllQuests[i].SetAvailable();
				}
			}

			// Start if available
			if (m_AllQuests[i].StartsAvailable && !m_AllQuests[i].IsCompleted() && !m_AllQuests[i].IsSubQuest() && !m_AllQuests[i].IsAvailable())
			{
				m_AllQuests[i].SetAvailable();
			}

			// Fixing quests with subquests that were saved as completed but that are not
			if (m_AllQuests[i].HasSubquests() && m_AllQuests[i].IsCompleted())
			{
				for (int j=0; j < m_AllQuests[i].GetSubQuestCount(); ++j)
				{
					Quest	subquest = m_AllQuests[i].GetSubQuest(j);
					if (!subquest.IsCompleted())
					{
						m_AllQuests[i].SetCompleted(false);
						m_AllQuests[i].SetRewardsPending(false);
						break;		// No need to check further
					}
				}
			}

			// Fix quests that have reward pending but which were not started
			if (m_AllQuests[i].IsRewardPending() && !m_AllQuests[i].IsStarted())
			{
				m_AllQuests[i].ForceRewardsPending();
			}
		}

		// The argument is ignored; the count runs over all quests.
		CheckCompletedQuests(null);

		// Blow after rebuilding to refresh QuestRelatedObject right
		if (GetQuestByName("Main_10_MeetBrother").IsCompleted())
		{
			AchievementsManager.Instance.UnlockAchievement(AchievementNames.WhereThePastMeetsPresent);
			OnQuestEvent(Quest.Event.HarvesterActivated);
		}
		if (GetQuestByName("Bar_Phase_0_Clear").IsCompleted())
		{
			BombDestructibleManager.Instance.ForceDestruction("Ruined_House_5");
		}
		Quest	applesQuest = GetQuestByName("Main_6_AppleTrees");
		if (!applesQuest.IsCompleted() && applesQuest.IsStarted())
		{
			applesQuest.ForceCheckForCompletion();
		}

		RefreshQuestRelatedObjects();
	}

	/// <summary>
	/// Linear scan of the given array by GameObject name; the first match wins, null if none.
	/// </summary>
	private Quest	GetQuestByName(string name, ref Quest[]	quests)
	{
		for (int i=0; i < quests.Length; ++i)
		{
			if (quests[i].name == name) return quests[i];
		}
		return null;
	}

	public Quest	GetQuestByName(string name)
	{
		// Rescans the whole hierarchy, including inactive objects, on every call.
		Quest[]	quests = GetComponentsInChildren<Quest>(true);
		for (int i=0; i < quests.Length; ++i)
		{
			if (quests[i].name == name) return quests[i];
		}
		return null;
	}	

	// ITimeHasChangeListener

	public void TimeHasChanged(DateTime currentDateTime)
	{
		// Uses Unity frame time, not the game date passed in: with an interval of 2 and frames of
		// 0.5 seconds, the check runs on the fourth call after a reset. Resetting to 0 discards
		// any overshoot.
		m_fCheckTimer += Time.deltaTime;
		if (m_fCheckTimer >= m_fCheckInterval)
		{
			m_fCheckTimer = 0.0f;
			OnTimedCheck();
		}
	}


	//--------------------------------------------------------------------------------
	// DEBUG

	public void		Cheat_CompleteAllRomanceQuests()
	{
		string[]	quests = { "Romance_Ann", "Romance_Helen", "Romance_PGR_Maria", "Romance_Sophia" };
		foreach (string sRomance in quests)
		{
			Quest	questRomance = GetQuestByName(sRomance);
			// Only romance quests already started are completed; rewards are applied before the
			// completion is broadcast.
			if (questRomance && questRomance.IsStarted())
			{
				questRomance.SetCompleted(true);
				ApplyQuestRewards(questRomance, null);
				OnQuestCompletionChange(questRomance);
			}
		}
	}

	public void Cheat_CompleteAllWeddingQuests()
	{
		string[] quests = { "Wedding", "WeddingReception" };
		foreach (string sQuest in quests)
		{
			Quest questRomance = GetQuestByName(sQuest);
			if (questRomance && questRomance.IsStarted())
			{
				questRomance.SetCompleted(true);
				ApplyQuestRewards(questRomance, null);
				OnQuestCompletionChange(questRomance);
			}
		}
	}

	public void		Cheat_CompleteCurrentMainQuest()
	{
		// Does nothing before the first letter or past the end of the chain.
		if (m_iMainQuestID < 0 || m_iMainQuestID >= m_MainQuests.Length) return;

		Quest	questMain = m_MainQuests[m_iMainQuestID];
		if (questMain && questMain.IsStarted())
		{
			questMain.SetCompleted(true);
			ApplyQuestRewards(questMain, null);
			OnQuestCompletionChange(questMain);
			OnNextMainQuestLetter();
		}
	}

	public void		Cheat_CompletHarvesterQuest()
	{
		Quest	questHarvester = GetQuestByName("Harvester");
		Quest	questHarvesterUC = GetQuestByName("HarvesterUnderConstruction");
		Quest	questHarvesterFR = GetQuestByName("Harvester_FirstRide");

		// Completes only the first open quest of the three, checked in this order.
		if (questHarvester.IsStarted() && !questHarvester.IsCompleted())
		{
			questHarvester.SetCompleted(true);
			OnQuestCompletionChange(questHarvester);
		}
		else if (questHarvesterUC.IsStarted() && !questHarvesterUC.IsCompleted())
		{
			questHarvesterUC.SetCompleted(true);
			OnQuestCompletionChange(questHarvesterUC);
		}
		else if (questHarvesterFR.IsStarted() && !questHarvesterFR.IsCompleted())
		{
			questHarvesterFR.SetCompleted(true);
			OnQuestCompletionChange(questHarvesterFR);
		}
	}

	public void		Cheat_LaunchBrothersMeeting()
	{
		OnQuestEvent(Quest.Event.BrotherMeetingStarted);
	}

	public void		Cheat_LaunchWeddingQuest()
	{
		Quest	questWeddingStart = GetQuestByName("WeddingStart");
		if (!questWeddingStart.IsStarted())
		{
			questWeddingStart.SetStarted();
			GUIQuestNotifier.Instance.OnQuestChanged(questWeddingStart);
		}
	}

	public void		Cheat_ForceMainQuest(int iQuestID)
	{
		// Completes all previous quests too
		for (int i=0; i < iQuestID; ++i)
		{
			m_MainQuests[i].SetCompleted(true);
			ApplyQuestRewards(m_MainQuests[i], null);
			OnQuestCompletionChange(m_MainQuests[i]);
		}

		m_iMainQuestID = iQuestID - 1;
		OnNextMainQuestLetter();
	}

	//--------------------------------------------------------------------------------

	private void OnNewTimePeriod()
	{
		// With a countdown of 1: this period it becomes 0 and the letter is sent; the next period
		// takes it to -1, back to idle.
		if (m_iDaysUntilNextMainQuestLetter != -1)
		{
			--m_iDaysUntilNextMainQuestLetter;
			if (m_iDaysUntilNextMainQuestLetter == 0)
				OnNextMainQuestLetter();
		}
	}

	private void	OnNextMainQuestLetter()
	{
		// No-op once the last letter was sent: with 12 main quests, index 11 stops here.
		if (m_iMainQuestID >= m_MainQuests.Length - 1)
		{
			Debug.Log("That's all folks!");
			return;
		}

		++m_iMainQuestID;
		Debug.Log("QM.OnNextMainQuestLetter, id: "+m_iMainQuestID);
		// The letter is searched among children including inactive ones, so an inactive letter is
		// found and shown.
		m_MainQuests[m_iMainQuestID].GetComponentInChildren<MainQuestLetter>(true).SetActive(true);
	}

	private bool	IsQuestingLocked()
	{
		if (Version.Instance.GetVersionData.LockQuests)
			return true;

		// Without a GameManager instance, the checkpoint does not lock questing.
		if (GameManager.Instance && GameManager.Instance.CurrentCheckpoint != Checkpoint.Cutscene_EndOfTutorial)
			return true;

		return false;
	}

	private void	CheckCompletedQuests(Quest quest)
	{
		int	nb = 0;
		for (int i=0; i < m_AllQuests.Count; ++i)
		{
			if (m_AllQuests[i].IsCompleted())
			{
				++nb;
				// Stops at the tenth completed quest found, so it can unlock the achievement
				// repeatedly on later changes.
				if (nb >= 10)		// 10 quests completed ?
				{
					AchievementsManager.Instance.UnlockAchievement(AchievementNames.ErrandBoy);
					return;
				}
			}
		}
	}

	private void	RefreshQuestRelatedObjects()
	{
		// Called after every completion change and at the end of PostLoad, so scene objects follow
		// the current quest states.
		List<QuestRelatedObject>	objects = Utils.FindAllObjectsOfTypeInScene<QuestRelatedObject>();
		foreach (QuestRelatedObject obj in objects)
		{
			obj.Refresh();
		}
	}

	//--------------------------------------------------------------------------------


	public bool		IsHarvesterAvailable() { return m_Harvester.IsAvailable(); }

	public bool		IsPartOfObsoleteQuest(GameObject go)
	{
		// True as soon as any obsolete quest claims the object; false with none listed.
		foreach (Quest quest in m_ObsoleteQuests)
		{
			if (quest.IsPartOf(go))
				return true;
		}
		return false;
	}
}
