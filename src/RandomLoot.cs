/*
 * Fills a container with loot and decides which Open interaction the player is offered. In Awake,
 * unless the item came from a save, it draws m_iNumberOfItemsToChoose distinct entries from
 * m_RandomItems and adds them, plus every m_CertainItems entry, to ItemContainer. GetInteractions
 * picks one of five outcomes: a locked message, a plain open, an unlock activity, a watcher
 * warning, or a missing-opener message. The choice depends on the version lock, the opener item,
 * the _unlocked flag and the named watcher NPC. The _unlocked flag is saved by appending it after
 * the base save string, behind a divider.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomLoot : Item
{
    [Header("Those item will appear randomly")]
    [SerializeField]
    private Ingredient[] m_RandomItems;
    [SerializeField]
    private int m_iNumberOfItemsToChoose;

    [Header("Those item will ALWAYS appear")]
    [SerializeField]
    private Ingredient[] m_CertainItems;

    [Header("An item REQUIRED to open this container")]
    [SerializeField]
    private ItemData m_OpenerItem;

    public static bool ms_bGlobalLock;  // Only one container should unlock by opener item at a time

	[SerializeField] bool _chestWithRing = false;
	bool _checkedRingOnce = false;
	
	[SerializeField] AIBear _bearConnected;
	
	[Header("Watcher NPC (cannot open when he/she is present)")]
	[SerializeField]
	private string m_sNPCWatcherName = "";
	
	public bool GetChestWithRing
	{
		// Reading this property also records that it was read, and GetCheckedRingOnce reports
		// that.
		get { _checkedRingOnce = true; return _chestWithRing; }
	}
	public bool GetCheckedRingOnce { get {return _checkedRingOnce;} }
	public AIBear GetBearConnected { get { return _bearConnected; } }

    bool _unlocked = false;

    protected override void Awake()
    {
        base.Awake();

        if(ItemData.IsContainer && LoadedBySave == false)
        {
            // Get Random items list
            List<Ingredient> listRandomItems = new List<Ingredient>();
            listRandomItems.AddRange(m_RandomItems);
            List<Ingredient> listIngredientsOfRandomItems = new List<Ingredient>();
            // Sampling is without replacement: each pick removes its entry, so no entry repeats.
            // m_iNumberOfItemsToChoose must not exceed m_RandomItems.Length, because an empty list
            // gives Random.Range(0, 0) = 0 and the indexing then throws.
            for(int i = 0; i < m_iNumberOfItemsToChoose; i++)
            {
                int iIndex = Random.Range(0, listRandomItems.Count);
                listIngredientsOfRandomItems.Add(listRandomItems[iIndex]);
                listRandomItems.RemoveAt(iIndex);
            }

            // Add Random Items
            foreach(Ingredient ingredient in listIngredientsOfRandomItems)
                ItemContainer.AddItemsFromData(ingredient._itemData, (int)ingredient._fAmount);

            // Add Certain Items
            foreach(Ingredient ingredient in m_CertainItems)
                ItemContainer.AddItemsFromData(ingredient._itemData, (int)ingredient._fAmount);
        }
    }


    public override void GetInteractions(List<Interaction> list)
    {
		if( !ReturnInteraction )
			return;

        // Nothing is offered when ItemData is missing, when the item sits under the player, when
        // the component is disabled, or when ms_bGlobalLock is set.
        if (ItemData && GetComponentInParent<Player>() == null && enabled && !ms_bGlobalLock)
        {
            // The checks run in this order: the version lock overrides everything; next, a
            // container that needs no opener or is already unlocked opens directly; only after
            // that is the equipped opener considered.
            if (Version.Instance.GetVersionData.LockRandomLoot)
                list.Add(new Interaction("Open", null, gameObject, LockedMessage));
            else if (CanPlayerOpen())
                list.Add(new Interaction("Open", typeof(OpeningItemContainerActivity), gameObject));
            else if (CanPlayerUnlock())
            {
                // Check if not allowed to open 
                bool bAllowedToOpen = false;
                // bAllowedToOpen becomes true when the named NPC is active, within 15 units, and
                // not running away, falling or sleeping. A true value offers WatcherNPCMessage
                // instead of the unlock activity.
                if (m_sNPCWatcherName != "")
                {
                    GameObject goNPC = null;

                    for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; i++)
                    {
                        // There is no break, so if several NPCs share the name, the last match
                        // wins.
                        if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == m_sNPCWatcherName)
                        {
                            goNPC = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO;
                        }
                    }

                    if (goNPC == null)
                        Debug.LogError("Unable to find NPC '" + m_sNPCWatcherName + "'");
                    else
                        if (goNPC.activeSelf)
                    {
                        AINPC npc = goNPC.GetComponent<AINPC>();
                        // An NPC that is running away, falling or sleeping does not count as
                        // watching. As in IsWatched, a distant NPC does not count either.
                        if (npc.CurrentStateType != typeof(RunningAwayHumanoidState) &&
                            npc.CurrentStateType != typeof(FallStandUpState) &&
                            npc.CurrentStateType != typeof(SleepingHumanoidState) &&
                            Vector3.Distance(transform.position, npc.transform.position) < 15f)
                        {
                            bAllowedToOpen = true;
                        }
                    }
                }

                // Add interactions
                if (bAllowedToOpen)
                    list.Add(new Interaction("Open", null, gameObject, WatcherNPCMessage));
                else
                    list.Add(new Interaction("Open", typeof(UnlockActivity), gameObject));
            }
            else
            {
                // This uses the Interaction overload without an activity type, so choosing it
                // calls NoOpenerItemMessage.
                list.Add(new Interaction("Open", gameObject, NoOpenerItemMessage));
            }
        }
    }

    void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_RandomLootLocked");
    }
    public void Unlock()
    {
        _unlocked = true;
    }


    public void NoOpenerItemMessage()
    {
        // m_OpenerItem is non-null here because CanPlayerOpen returned false. The line key comes
        // from the asset name, so an opener named X speaks Require_X.
        Player.Instance.SpeakAbility.Speak("Require_" + m_OpenerItem.name);
    }

    public void WatcherNPCMessage()
    {
        Player.Instance.SpeakAbility.Speak("WatcherNPC_" + m_sNPCWatcherName);
    }

    public bool CanPlayerUnlock()
    {
        return Player.Instance.Inventory.IsItemEquipped(m_OpenerItem);
    }

    public bool CanPlayerOpen()
    {
        // A container with no opener item never needs unlocking; otherwise Unlock must have run
        // first.
        return m_OpenerItem == null || _unlocked;
    }

    public ItemData OpenerItem
    {
        get { return m_OpenerItem; }
    }


    /// <summary>
    /// This repeats the watcher test from GetInteractions and returns true for an active, alert NPC
    /// within 15 units. An empty name returns false, and a missing NPC also returns false after
    /// logging an error.
    /// </summary>
    public bool IsWatched()
    {
        // Check if not allowed to open 
        if (m_sNPCWatcherName != "")
        {
            GameObject goNPC = null;

            for (int i = 0; i < NPCDelayedBuffer.Instance.ListOfNPCs.Count; i++)
            {
                if (NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCName == m_sNPCWatcherName)
                {
                    goNPC = NPCDelayedBuffer.Instance.ListOfNPCs[i].NPCGO;
                }
            }

            if (goNPC == null)
            {
                Debug.LogError("Unable to find NPC '" + m_sNPCWatcherName + "'");
            }
            else if (goNPC.activeSelf)
            {
                AINPC npc = goNPC.GetComponent<AINPC>();
                if (npc.CurrentStateType != typeof(RunningAwayHumanoidState) &&
                    npc.CurrentStateType != typeof(FallStandUpState) &&
                    npc.CurrentStateType != typeof(SleepingHumanoidState) &&
                    Vector3.Distance(transform.position, npc.transform.position) < 15f    // In other words, in player's sight
                    )
                {
                    return true;
                }
            }
        }

        return false;
    }

    const string _randomLootDiv = "<RandomLootDiv>";
	
	public override string GiveAdditionalInfoSave()
	{
		// The result is the base string followed by the divider and the flag, for example
		// baseText<RandomLootDiv>True.
		return base.GiveAdditionalInfoSave() + _randomLootDiv
            + _unlocked.ToString();
	}
	
	public override string[] ReadAdditionaInfoFromSave(string info)
	{
		string[] div = new string[] { _randomLootDiv };
        
        // RemoveEmptyEntries drops an empty base part, so _unlocked is read only when both parts
        // are non-empty. A string without the divider goes whole to the base reader.
        string[] _binocularsItems = info.Split(div, System.StringSplitOptions.RemoveEmptyEntries);
        if(_binocularsItems.Length == 2)
            _unlocked = bool.Parse(_binocularsItems[1]);
		
		return base.ReadAdditionaInfoFromSave(_binocularsItems[0]);
	}
}
