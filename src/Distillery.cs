/*
 * Runs a placed still that turns a mash into bottles of a matching product over game time while
 * its stove burns. The mash's index in m_IncomingItems picks the product at the same index in
 * m_ResultingItems. Each bottle costs one unit of water and takes m_iBottleProductionTimeHours of
 * game time, driven by TimeHasChanged from the TimeController, which the still joins in Start and
 * on drop and leaves when stored. The UI reads status counters and moves bottles to the player,
 * and storing the still returns its contents before clearing state. Production state round-trips
 * through a tagged save string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Distillery : Item, IInteractive, ITimeHasChangedListener
{
    #region FIELDS

    [SerializeField] private ParticleSystem m_psChimneySmoke;
    /// <summary>
    /// Upper bound for m_fWater; AddWater clamps to it and CanAddWater compares against it.
    /// </summary>
    [SerializeField] private float m_fMaxWaterStored = 10f;

    [Header("Those are accepted IN:")]
    [SerializeField] private ItemData[] m_IncomingItems;
    [Header("Those are coming OUT:")]
    [SerializeField] private ItemData[] m_ResultingItems;

    [SerializeField] private ItemData m_EmptyBottleItemdata;
    /// <summary>
    /// Bottles a fresh mash yields; SetMash loads it into m_iBottlesToProduce, and InitializeStored
    /// treats an equal count as a mash no bottle has been started from.
    /// </summary>
    [SerializeField] private int m_iBottlesFromSingleMash = 4;
    [SerializeField] private int m_iBottleProductionTimeHours = 3;

    [SerializeField] private AudioClip m_acBottleTransferSound;

	[SerializeField] private AudioClip[] m_AddWaterClips;
	[SerializeField] private AudioClip[] m_AddFirewoodClips;

    [SerializeField] private ItemData m_EmptyJarItemData;
    [SerializeField] private ItemData m_FirewoodItemData;

    private Rigidbody m_RB;
    private Stove m_Stove;

    private float m_fFirewood;
    private float m_fWater;
    private ItemData m_CurrentMash;
    /// <summary>
    /// Index shared by m_IncomingItems and m_ResultingItems: the product at this index is what the
    /// current or last mash yields.
    /// </summary>
    private int m_iProductID;

    /// <summary>
    /// Set while one bottle's timer m_fTimeToNextBottle, counted in game seconds, is running.
    /// </summary>
    private bool m_bBottleStarted;
    /// <summary>
    /// Finished bottles waiting to be moved into the player's inventory; moving each one needs an
    /// empty bottle in the backpack.
    /// </summary>
    private int m_iBottlesReady;
    private int m_iBottlesToProduce;
    private float m_fTimeToNextBottle;


    /// <summary>
    /// Seconds the still must rest asleep and upright after a drop before it becomes STATIC; Tick
    /// counts it down.
    /// </summary>
    private float m_fAutoStaticTime;

    public ItemData GetCurrentMash => m_CurrentMash;
    public ItemData EmptyJarData => m_EmptyJarItemData;
    /// <summary>
    /// Name of the last mash set, kept after the mash is cleared so a save can still restore the
    /// product index.
    /// </summary>
    private string m_sCurrentMashName = "";

    #endregion

    #region EVENTS

    protected override void Awake()
    {
        base.Awake();
        m_RB = GetComponent<Rigidbody>();
        m_Stove = GetComponent<Stove>();
    }

    protected override void Start()
    {
        base.Start();
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    public override void Tick()
    {
        base.Tick();

        // Smoke emission follows the stove every frame; Play is called only when the system is not
        // already playing.
        var emitter = m_psChimneySmoke.emission;
        emitter.enabled = m_Stove.IsBurning();
        if(emitter.enabled && !m_psChimneySmoke.isPlaying)
        {
            m_psChimneySmoke.Play();
        }

        // After a drop, the still turns STATIC once its body has slept with its up axis within
        // about 26 degrees of vertical (dot ≥ 0.9) for m_fAutoStaticTime seconds in total; OpenUI
        // refuses anything that is not STATIC.
        if(m_fAutoStaticTime > 0f && m_RB.IsSleeping() && Vector3.Dot(transform.up, Vector3.up) >= 0.9f)
        {
            m_fAutoStaticTime -= Time.deltaTime;
            if(m_fAutoStaticTime <= 0f)
            {
                Initialize(ItemState.STATIC);
            }
        }
    }
    
    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        // Rejoins the time listeners that InitializeStored left, so production resumes once the
        // still is back in the world.
        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        m_fAutoStaticTime = 1f;
    }

    protected override void InitializeStored()
    {
        // Contents go back to the player before the fields below are reset; doing it in the other
        // order would lose them.
        if (m_iBottlesReady > 0)
            TransferMoonshineToPlayer();

        // The mash counts as unused only while the full count remains, so no bottle has been
        // started from it; returning it takes one empty jar from the inventory.
        if (m_iBottlesToProduce == m_iBottlesFromSingleMash && m_CurrentMash != null && Player.Instance.Inventory.GetNumberOfItems(m_EmptyJarItemData) > 0)
        { //if it's full and player has empty jars, put them back in inventory
            TransferMashToPlayer();
        }

        // Stored firewood is handed back here, then zeroed below.
        if(m_fFirewood > 0)
            TransferFirewoodToPlayer();

        m_fWater = 0;
        m_fFirewood = 0;
        m_CurrentMash = null;
        m_fTimeToNextBottle = 0f;
        m_iBottlesReady = 0;
        m_bBottleStarted = false;

        m_Stove.ExtinguishNow();

        base.InitializeStored();

        // Unsubscribing last keeps TimeHasChanged from advancing a stored still.
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public override void GetInteractions(List<Interaction> list)
    {
        // A lock flag in the version data swaps the station action for a spoken refusal; picking
        // up is offered either way.
        if (Version.Instance.GetVersionData.LockDistillery)
        {
            list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
        }
        else
        {
            list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
        }

        if (CanBePickedUp())
        {
            list.Add(new Interaction("Pick", typeof(PickingUpActivity), gameObject));
        }
    }

    #endregion

    #region INTERFACT METHODS

    public void OpenUI()
    {
        if (IsProperlyPlaced())
        {
            GUIManager.Instance.OpenDistilleryWindow(this);
            GUIKnowledgeBase.Instance.TryToShowTopic("Distillery");
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Distillery_BadPlacement");
        }

    }

    /// <summary>
    /// Closing the distillery window shuts the stove's main door.
    /// </summary>
    public void OnUIClosed()
    {
        m_Stove.SetMainDoorOpen(false);
    }

    private void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_DistilleryLocked");
    }

    #endregion

    #region TIMECONTROLLER RELATED METHODS

    /// <summary>
    /// Two-phase cycle on each time change: when idle, a bottle starts if the stove burns, a mash
    /// is loaded and water remains; while a bottle is under way its timer runs only while the stove
    /// burns, so a cold stove pauses the timer without resetting it.
    /// </summary>
    public void TimeHasChanged(DateTime date)
    {
        if(m_bBottleStarted)
        {
            if(m_Stove.IsBurning())
            {
                TimeSpan delta = TimeController.Instance.DeltaTimeSpan;
                // Elapsed game time in seconds, matching the seconds set in OnBottleStarted;
                // example: 3 production hours give 10800 seconds, and a 600-second step leaves
                // 10200.
                float fDeltaHours = (float)delta.TotalSeconds;
                m_fTimeToNextBottle -= fDeltaHours;
                if(m_fTimeToNextBottle <= 0f)
                {
                    OnBottleProduced();
                }
            }
        }
        else
        {
            if(CanProduceNow())
            {
                OnBottleStarted();
            }
        }

    }

    /// <summary>
    /// Water and the remaining count are paid when a bottle starts, not when it ends; a default
    /// mash of 4 with 10 water leaves 6 water and 0 to produce after four starts.
    /// </summary>
    private void OnBottleStarted()
    {
        m_bBottleStarted = true;
        m_fTimeToNextBottle = m_iBottleProductionTimeHours * 3600f;
        m_fWater -= 1f;
        m_iBottlesToProduce--;
    }

    private void OnBottleProduced()
    {
        m_bBottleStarted = false;
        m_iBottlesReady++;
        AchievementCounter.Instance.AddAlcoholProducedInOneDay();
        QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, m_ResultingItems[m_iProductID].name);
        GUIManager.Instance.GUITwitter.ShowLocalizedMessage("Bottle_Produced", "Distillery");
        // After the last bottle the mash is cleared, which makes CanProduceNow false until a new
        // mash is set; SetProductID with null keeps the previous index unless m_IncomingItems
        // holds a null entry, so ready bottles keep their product.
        if(m_iBottlesToProduce <= 0)
        { //production ended
            SetMash(null);
        }


    }

    #endregion

    #region PUBLIC BASIC METHODS

    /// <summary>
    /// This ADDs water to whats already there.
    /// </summary>
    /// <param name="fAmount"></param>
    public void AddWater(float fAmount, bool soundOn = true)
    {
        // Excess water above m_fMaxWaterStored is dropped; the sound is a random clip from
        // m_AddWaterClips through the player's speech audio source.
        m_fWater += fAmount;
        if (m_fWater > m_fMaxWaterStored)
            m_fWater = m_fMaxWaterStored;

        if (soundOn)
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddWaterClips[UnityEngine.Random.Range(0, m_AddWaterClips.Length)]);
    }

    public void SetMash(ItemData itemData)
    {
        m_CurrentMash = itemData;
        // A null mash sets the remaining count to zero; any other mash restarts the full count,
        // replacing whatever was left from the previous one.
        m_iBottlesToProduce = itemData != null ? m_iBottlesFromSingleMash : 0;
        SetProductID(itemData);

        Player.Instance.Inventory.PlayRandomSound();
    }

    private void SetProductID(ItemData itemData)
    {
        // The name is recorded only for a real mash, so after clearing, the save still names the
        // last one.
        if(itemData != null)
        {
            m_sCurrentMashName = itemData.name;
        }

        // An item not found in m_IncomingItems leaves m_iProductID unchanged.
        for(int i = 0; i < m_IncomingItems.Length; i++)
        {
            if(m_IncomingItems[i] == itemData)
            {
                m_iProductID = i;
                return;
            }
        }
    }

    /// <summary>
    /// This ADDs firewood to whats already there.
    /// </summary>
    /// <param name="fAmount"></param>
    public void AddFirewood(float fAmount, bool soundOn = true)
    {
        // Unlike water, firewood has no upper bound.
        m_fFirewood += fAmount;
        if(soundOn)
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddFirewoodClips[UnityEngine.Random.Range(0, m_AddFirewoodClips.Length)]);
    }

    public void RemoveFirewood(float fAmount)
    {
        m_fFirewood -= fAmount;
        if (m_fFirewood < 0f)
            m_fFirewood = 0f;
    }

	public void TransferMoonshineToPlayer()
    {
        // Moves only as many ready bottles as the backpack holds empty bottles: 3 ready and 2
        // empty moves 2 and leaves 1 ready. Each moved bottle swaps one empty bottle for one
        // product.
        int tempBottle = GetMoonshineBottleCount();
        int playerBottleCount = Player.Instance.Inventory.GetNumberOfItemsInBackpack(m_EmptyBottleItemdata);
        if (tempBottle > playerBottleCount)
        {
            tempBottle = playerBottleCount;
        }

        if (tempBottle > 0)
        {
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_ResultingItems[m_iProductID].Icon, tempBottle, true);
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acBottleTransferSound);
            Player.Instance.Inventory.AddItemsToInventory(m_ResultingItems[m_iProductID], tempBottle);
            Player.Instance.Inventory.RemoveItem(m_EmptyBottleItemdata, tempBottle);

            m_iBottlesReady -= tempBottle;
        }
        else
        {
            // Speaks only when bottles are waiting but no empty bottles are carried; with nothing
            // ready, it stays silent.
            if(GetMoonshineBottleCount() > 0)
                 Player.Instance.SpeakAbility.Speak("Distillery_NoEmptyBottles");
        }
	}


    /// <summary>
    /// m_CurrentMash must be set, as InitializeStored checks before calling; adds one mash item and
    /// removes one empty jar.
    /// </summary>
    public void TransferMashToPlayer()
    {
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_CurrentMash.Icon, 1, true);
        Player.Instance.Inventory.AddItemsToInventory(m_CurrentMash, 1);
        Player.Instance.Inventory.RemoveItem(m_EmptyJarItemData, 1);
    }

    public void TransferFirewoodToPlayer()
    {
        // Only whole units are returned: 2.7 firewood gives 2.
        int transfer = Mathf.FloorToInt(m_fFirewood);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_FirewoodItemData.Icon, transfer, true);
        Player.Instance.Inventory.AddItemsToInventory(m_FirewoodItemData, transfer);
    }

    #endregion

    #region OTHER METHODS

    public bool CanAddWater() => m_fWater < m_fMaxWaterStored;

    private bool CanBePickedUp() => true;

    private bool CanProduceNow()
    {
        // Decides only whether a new bottle may start; a bottle already under way needs just the
        // burning stove.
        return m_Stove.IsBurning() && HasMash() && m_fWater > 0f;
    }

    public bool IsProducingNow()
    {
        return m_Stove.IsBurning() && m_bBottleStarted;
    }

    public bool IsGoodForMash(ItemData itemData)
    {
        for(int i = 0; i < m_IncomingItems.Length; i++)
        {
            if(m_IncomingItems[i] == itemData)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsProperlyPlaced()
    {
        // The UI opens only after the auto-static countdown in Tick has set the STATIC state.
        return CurrentItemState == ItemState.STATIC;
    }

    #endregion

    #region  UI SUPPORT COUNTERS

    public string GetMoonshineProductionStatus()
    {
        if (CanProduceNow())
        {
            // Shows the time left on the current bottle whenever production could start or
            // continue; otherwise an on-hold text.
            return LocalizedTexts.Get("Distillery_BottleReadyIn") + "\n" + Utils.TimeToStringHM(m_fTimeToNextBottle);
        }
        else
        {
            return LocalizedTexts.Get("Distillery_OnHold");
        }
    }

    public int GetMoonshineBottleCount() => m_iBottlesReady;

    public int GetBottleToProduceCount()
    {
        if(HasMash())
        {
            // Limited by both the remaining count and the water: 4 remaining with 2.5 water gives
            // Min(2.5, 4) = 2.5, cast down to 2.
            return (int)Mathf.Min(m_fWater, m_iBottlesToProduce);
        }
        else
        {
            return 0;
        }
    }

    public Stove GetStove() => m_Stove;

    /// <summary>
    /// Returns wood in liters
    /// </summary>
    /// <returns></returns>
    public float GetFirewoodLeft() => m_fFirewood;

    /// <summary>
    /// Returns water in liters
    /// </summary>
    /// <returns></returns>
    public float GetWaterLeft() => m_fWater;

    #endregion

    #region SUPPORT METHODS
    public bool HasMash()
    {
        return m_CurrentMash != null;
    }

    /// <summary>
    /// Callers need HasMash to be true first, since a cleared mash has no icon to read.
    /// </summary>
    public Sprite GetCurrentMashIcon()
    {
        return m_CurrentMash.Icon;
    }

    public Sprite GetProductIcon()
    {
        return m_ResultingItems[m_iProductID].Icon;
    }
    #endregion

    #region SAVING/LOADING RELATED



    /// <summary>
    /// Writes three tagged sections in order, for example Basic&gt;2.5:4:NULL:NULL&lt;Basic when no
    /// mash was ever set, then the stove's own data, then Prod&gt; with started flag, ready,
    /// to-produce, timer and auto-static time joined by colons; ReadAdditionaInfoFromSave reads
    /// them back by the same positions.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string infoToPass = "";

        string SectionBasic = "Basic>";
        SectionBasic += m_fFirewood + ":";
        SectionBasic += m_fWater + ":";
        SectionBasic += m_CurrentMash ? m_CurrentMash.name+":" : "NULL:";
        SectionBasic += m_sCurrentMashName != "" ? m_sCurrentMashName : "NULL";
        SectionBasic += "<Basic";

        string SectionStove = "Stove>";
        SectionStove += m_Stove.GetSaveData();
        SectionStove += "<Stove";

        string SectionProcess = "Prod>";
        SectionProcess += m_bBottleStarted ? "1:" : "0:";
        SectionProcess += m_iBottlesReady + ":";
        SectionProcess += m_iBottlesToProduce + ":";
        SectionProcess += m_fTimeToNextBottle + ":";
        SectionProcess += m_fAutoStaticTime;
        SectionProcess += "<Prod";

        infoToPass += SectionBasic + SectionStove + SectionProcess;

        return infoToPass;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        string SectionBasic = Utils.ExtractString(info, "Basic>", "<Basic");
        string SectionStove = Utils.ExtractString(info, "Stove>", "<Stove");
        string SectionProcess = Utils.ExtractString(info, "Prod>", "<Prod");


        string[] data = SectionBasic.Split(':');
        m_fFirewood = Utils.GetFloat(data[0]);
        m_fWater = Utils.GetFloat(data[1]);

        string mash = data[2];
        // NULL marks no current mash and leaves m_CurrentMash as it is.
        if(mash != "NULL")
        {
            m_CurrentMash = SaveFileManager.Instance.GetItemDataByString(mash);
            SetProductID(m_CurrentMash);
        }

        // With no current mash, the saved last-mash name still restores the product index, so
        // ready bottles load as the right product.
        if(m_CurrentMash == null && data.Length > 3)
        {
            var lastMash = SaveFileManager.Instance.GetItemDataByString(data[3]);
            if (lastMash)
            {
                m_sCurrentMashName = lastMash.name;
                for(int i = 0; i < m_IncomingItems.Length; i++)
                {
                    if(m_IncomingItems[i] == lastMash)
                    {
                        m_iProductID = i;
                        break;
                    }
                }
            }
        }


		// The stove section is passed whole for the stove to parse.
		m_Stove.SetupFromData(SectionStove);

        data = SectionProcess.Split(':');
        // Fields are read by position in the order GiveAdditionalInfoSave writes them.
        m_bBottleStarted = data[0] == "1";
        m_iBottlesReady = int.Parse(data[1]);
        m_iBottlesToProduce = int.Parse(data[2]);
        m_fTimeToNextBottle = Utils.GetFloat(data[3]);
        m_fAutoStaticTime = Utils.GetFloat(data[4]);

        return null;
    }

    public override void PostLoad()
    {
        base.PostLoad();
    }

    #endregion
}
