/*
 * Runs a placeable jug that matures an accepted starter item into bottled products over in-game
 * hours. A starter's position in the accepted-starter array becomes the product index, which then
 * selects the result item, the bottles per unit, the hours needed and the fluid material from the
 * matching arrays. Time callbacks add game seconds into hourly steps until the required hours are
 * reached. The player then swaps empty backpack bottles for products. The fill meshes show starter
 * or remaining product. The whole state is saved and loaded as one colon-separated string.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlcoholMaturingJug : Item, IInteractive, ITimeHasChangedListener
{
    /// <summary>
    /// Upper limit for the starter amount; AddStarter clamps to it, and it is the divisor for the
    /// fill fractions and for the maturing-time reduction.
    /// </summary>
    [SerializeField] private float m_fMaxStarterAmount = 16f;

    [Header("Those are acceptable Starters:")]
    [SerializeField] private ItemData[] m_IncomingItems;

    //results
    [Header("Those are maturing results:")]
    [SerializeField] private ItemData[] m_ResultingItems;
    /// <summary>
    /// Bottles produced per whole unit of starter, per product index.
    /// </summary>
    [SerializeField] private int[] m_iResultingItemCounts;
    /// <summary>
    /// Whole in-game hours a product needs to mature, per product index.
    /// </summary>
    [SerializeField] private int[] m_iProductionTimeHours;
    [SerializeField] private string m_sTwitterMessage = "Beer_Produced";

    [SerializeField] private Material[] m_VisualizeFluidMaterials;

    /// <summary>
    /// Each product moved to the player uses up one of these from the backpack.
    /// </summary>
    [SerializeField] private ItemData m_EmptyBottleItemdata;
    [SerializeField] private AudioClip m_acBottleTransferSound;

    //fill up visualization
    [SerializeField] private GameObject[] m_CapacityVisualizes;

    [SerializeField] private string m_sStarterCategory = "Maturing_Wort";
    [SerializeField] private string m_sProductCategory = "Maturing_Beer";
    [SerializeField] private ItemData m_EmptyJarItemData;


    private Rigidbody m_RB;

    private ItemData m_CurrentStarter;
    private float m_fStarterAmount;
    /// <summary>
    /// Completed maturing hours; it stays at the target after completion until every bottle has
    /// been taken.
    /// </summary>
    private int m_iMaturingHours;
    /// <summary>
    /// Game seconds gathered towards the next maturing hour.
    /// </summary>
    private float m_fHourlyTimer;
    /// <summary>
    /// Bottles still to be handed out; it is set by AddStarter and lowered by
    /// TransferProductsToPlayer.
    /// </summary>
    private int m_iBottlesToProduce;
    /// <summary>
    /// Index into the parallel product arrays; TimeHasChanged does nothing while it is -1.
    /// </summary>
    private int m_iProductID;

    /// <summary>
    /// Seconds left before a dropped jug switches itself to the static state.
    /// </summary>
    private float m_fAutoStaticTime;

    protected override void Awake()
    {
        base.Awake();

        // Used in Tick to check that the dropped jug has come to rest.
        m_RB = GetComponent<Rigidbody>();
    }

    protected override void Start()
    {
        base.Start();
        // Subscribes so that in-game time moves the maturing forward; InitializeStored
        // unsubscribes again.
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        RefreshCapacityVisualizers();
    }

    /// <summary>
    /// After a drop, the one-second countdown only runs while the rigidbody sleeps and the jug
    /// stands upright (its up axis within about 26 degrees of world up). Then the jug becomes
    /// STATIC, which OpenUI needs.
    /// </summary>
    public override void Tick()
    {
        base.Tick();

        //auto-static
        if(m_fAutoStaticTime > 0f &&
            m_RB.IsSleeping() &&
            Vector3.Dot(transform.up, Vector3.up) >= 0.9f )
        {
            //count time
            m_fAutoStaticTime -= Time.deltaTime;
            if(m_fAutoStaticTime <= 0)
            {
                Initialize(ItemState.STATIC);
            }
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        TimeController.Instance.SubscribeTimeHasChangedListener(this);

        // Starts the auto-static countdown that Tick runs down.
        m_fAutoStaticTime = 1f;
    }

    protected override void InitializeStored()
    {
        //empty it
        m_CurrentStarter = null;
        m_iMaturingHours = 0;
        m_fHourlyTimer = 0f;

        base.InitializeStored();
        // A stored jug gets no time callbacks; InitializeDropped subscribes again.
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public override void GetInteractions(List<Interaction> list)
    {
        // When the version data locks the distillery, the station interaction only speaks a locked
        // message.
        if(Version.Instance.GetVersionData.LockDistillery)
        {
            list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
        }
        else
        {
            list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
        }
        // Picking up is offered only for an empty jug (starter amount zero or less); otherwise it
        // can only be carried.
        if(CanBePickedUp())
        {
            list.Add(new Interaction("Pick", typeof(PickingUpActivity), gameObject));
        }
        else
        {
            list.Add(new Interaction("Lift", typeof(CarryingActivity), gameObject));
        }
        list.Add(new Interaction("DestroyAllContents", null, gameObject, DestroyAllContents));
    }

    /// <summary>
    /// Drops the starter, the maturing progress and any bottles still waiting to be handed out.
    /// </summary>
    private void DestroyAllContents()
    {
        ClearStarter();
        m_iMaturingHours = 0;
        m_fHourlyTimer = 0f;
        m_iBottlesToProduce = 0;
    }

    public void OpenUI()
    {
        // The window opens only once the jug has settled into the STATIC state.
        if(IsProperlyPlaced())
        {
            GUIManager.Instance.OpenAlcoholMaturingWindow(this);
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Distillery_BadPlacement");
        }
    }

    public void OnUIClosed()
    {
    }

    private void LockedMessage()
    {
        Player.Instance.SpeakAbility.Speak("Demo_DistilleryLocked");
    }

    //TimeController.ITimeHasChangedListener
    public void TimeHasChanged(System.DateTime date)
    {
        // Progress needs both a product index and a starter reference; OnMaturingComplete clears
        // the starter, so ticking stops after completion.
        if(m_iProductID != -1)
        {
            if(m_CurrentStarter)
            {
                System.TimeSpan deltaTime = TimeController.Instance.DeltaTimeSpan;
                float fNextTimeDeltaSeconds = (float)deltaTime.TotalSeconds;
                // Game seconds accumulate across callbacks, so two 1800-second steps make one
                // hour.
                m_fHourlyTimer += fNextTimeDeltaSeconds;

                if(m_fHourlyTimer >= 60f * 60f)
                {
                    m_iMaturingHours++;
                    // Seconds beyond 3600 are dropped, so a single 5400-second step counts as
                    // exactly one hour.
                    m_fHourlyTimer = 0f;
                    // Completion fires only on the hour that exactly reaches the target.
                    if(m_iMaturingHours == m_iProductionTimeHours[m_iProductID])
                    {
                        OnMaturingComplete();
                    }
                    else
                    {
                        // Holds the count at the target so the remaining-time display never goes
                        // negative.
                        if(m_iMaturingHours > m_iProductionTimeHours[m_iProductID])
                        {
                            m_iMaturingHours = m_iProductionTimeHours[m_iProductID];
                        }
                    }
                }
            }
        }
    }
    //TimeController.ITimeHasChangedListener

    //fire when maturing is complete
    private void OnMaturingComplete()
    {
        //notify quests
        QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, m_ResultingItems[m_iProductID].name);

        //twitter
        GUIManager.Instance.GUITwitter.ShowLocalizedMessage(m_sTwitterMessage, "Distillery");

        // Only the starter is cleared; the bottle count and the hour count remain, so
        // IsFullyMatured stays true until the bottles have been taken.
        ClearStarter();
    }

    /// <summary>
    /// The starter amount is clamped to the maximum. The bottle count is then recomputed from the
    /// whole clamped total, and the added share pushes maturing back.
    /// </summary>
    public void AddStarter(ItemData itemData, float fAmount)
    {
        m_CurrentStarter = itemData;
        m_fStarterAmount += fAmount;
        if (m_fStarterAmount > m_fMaxStarterAmount)
        {
            m_fStarterAmount = m_fMaxStarterAmount;
        }

        SetProductID(itemData);
        // For example, 2 bottles per unit and 7.6 starter units give 2 * 7 = 14 bottles, because
        // the amount is truncated.
        m_iBottlesToProduce = m_iResultingItemCounts[m_iProductID] * (int)m_fStarterAmount;

        // Adding starter takes back a share of the progress. With 4 units, a maximum of 16 and 48
        // hours, ceil(0.25 * 48) = 12 hours are removed, and the count is floored at zero.
        m_iMaturingHours -= Mathf.CeilToInt( (fAmount / m_fMaxStarterAmount) * m_iProductionTimeHours[m_iProductID] );
        if(m_iMaturingHours < 0)
        {
            m_iMaturingHours = 0;
        }
        m_fHourlyTimer = 0f;
        Player.Instance.Inventory.PlayRandomSound();
        RefreshCapacityVisualizers();
    }

    /// <summary>
    /// Activates a number of fill meshes proportional to the fill level and colours them all with
    /// the current product's fluid material.
    /// </summary>
    private void RefreshCapacityVisualizers()
    {
        if(m_CapacityVisualizes.Length > 0)
        {
            int iDisplayUpTo;
            if(IsFullyMatured())
            {
                //refresh by product left, not by starter because it's already half product
                if(m_CapacityVisualizes.Length == 1)
                {
                    iDisplayUpTo = m_iBottlesToProduce > 0 ? 1 : 0;
                }
                else
                {
                    // After maturing, the remaining bottles set the level. With 8 bottles, a
                    // maximum of 16 and 4 meshes, round(2) - 1 = 1, so meshes 0 and 1 show.
                    iDisplayUpTo = Mathf.RoundToInt((m_iBottlesToProduce / m_fMaxStarterAmount) * m_CapacityVisualizes.Length) - 1;
                }
            }
            else
            {
                if (m_CapacityVisualizes.Length == 1)
                {
                    iDisplayUpTo = m_fStarterAmount > 0f ? 1 : 0;
                }
                else
                {
                    // Before maturing, the starter sets the level. With 12 of 16 units and 4
                    // meshes, round(3) - 1 = 2, so meshes 0 to 2 show.
                    iDisplayUpTo = Mathf.RoundToInt((m_fStarterAmount / m_fMaxStarterAmount) * m_CapacityVisualizes.Length) - 1;
                }
            }

            for( int i = 0; i < m_CapacityVisualizes.Length; ++i)
            {
                m_CapacityVisualizes[i].SetActive(i <= iDisplayUpTo);

                Renderer[] renderers = m_CapacityVisualizes[i].GetComponentsInChildren<Renderer>();
                foreach (Renderer rend in renderers)
                {
                    // Every mesh gets the material, hidden ones included, so the fluid colour is
                    // correct when they appear.
                    rend.sharedMaterial = m_VisualizeFluidMaterials[m_iProductID];
                }
            }
        }
    }

    public void ClearStarter()
    {
        m_CurrentStarter = null;
        m_fStarterAmount = 0f;

        RefreshCapacityVisualizers();
    }

    /// <summary>
    /// Tops up the starter already present.
    /// </summary>
    public void AddStarter(float fAmount)
    {
        AddStarter(m_CurrentStarter, fAmount);
    }

    /// <summary>
    /// If no accepted starter matches, the previous product index stays in place.
    /// </summary>
    private void SetProductID(ItemData itemData)
    {
        for(int i = 0; i < m_IncomingItems.Length; ++i)
        {
            if(m_IncomingItems[i] == itemData)
            {
                m_iProductID = i;
                break;
            }
        }
    }

    /// <summary>
    /// Hands out as many products as the backpack has empty bottles. With 10 waiting and 6 empties,
    /// 6 are swapped and 4 stay in the jug.
    /// </summary>
    public void TransferProductsToPlayer()
    {
        int iTransfer = GetBottleCount();
        int iBottlesCountInInventory = Player.Instance.Inventory.GetNumberOfItemsInBackpack(m_EmptyBottleItemdata);
        
        if(iTransfer > iBottlesCountInInventory)
        {
            iTransfer = iBottlesCountInInventory;
        }

        if (iTransfer > 0)
        {
            //display message
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_ResultingItems[m_iProductID].Icon, iTransfer, true);
            //sound
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acBottleTransferSound);

            Player.Instance.Inventory.AddItemsToInventory(m_ResultingItems[m_iProductID], iTransfer);
            Player.Instance.Inventory.RemoveItem(m_EmptyBottleItemdata, iTransfer);

            m_iBottlesToProduce -= iTransfer;
            // Once the last bottle is taken, the hour count is reset so that IsFullyMatured turns
            // false for the next batch.
            if(m_iBottlesToProduce <= 0)
            {
                //ready for next maturing
                m_iMaturingHours = 0;
            }
        }
        else
        {
            // The no-empty-bottles line is spoken only when products are actually waiting.
            if(GetBottleCount() > 0)
            {
                Player.Instance.SpeakAbility.Speak("Distillery_NoEmptyBottles");
            }
        }

        RefreshCapacityVisualizers();
    }

    private bool CanBePickedUp()
    {
        return m_fStarterAmount <= 0f;
    }

    //interface
    public bool IsGoodForStarter(ItemData itemData)
    {
        foreach(ItemData id in m_IncomingItems)
        {
            if(id == itemData)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsProperlyPlaced()
    {
        return CurrentItemState == ItemState.STATIC;
    }

    public string GetProductionStatus()
    {
        if(IsFullyMatured())
        {
            return LocalizedTexts.Get("CookingReady");
        }
        else
        {
            if(m_fStarterAmount <= 0f)
            {
                return "";
            }

            // Remaining seconds are the target hours minus the completed hours minus the partial
            // timer. With 48 hours, 10 done and 1800 seconds gathered: 38 * 3600 - 1800 = 135000.
            float fRemaining = m_iProductionTimeHours[m_iProductID] * 3600f - m_iMaturingHours * 3600f - m_fHourlyTimer;
            return LocalizedTexts.Get("CookingReadyIn") + "\n" + Utils.TimeToStringHM(fRemaining);
        }
    }

    public int GetBottleCount()
    {
        return m_iBottlesToProduce;
    }

    public int GetStarterCount()
    {
        return (int)m_fStarterAmount;
    }

    public bool IsFullyMatured()
    {
        // True from completion until TransferProductsToPlayer resets the hour count.
        return m_iMaturingHours >= m_iProductionTimeHours[m_iProductID];
    }

    public bool HasStarter()
    {
        return m_CurrentStarter != null;
    }

    public Sprite GetCurrentStarterIcon()
    {
        return m_CurrentStarter.Icon;
    }

    public Sprite GetProductIcon()
    {
        return m_ResultingItems[m_iProductID].Icon;
    }

    public ItemData GetStarter()
    {
        // Returns the accepted starter at the product index, not m_CurrentStarter, so it still
        // gives a value after the starter reference has been cleared.
        return m_IncomingItems[m_iProductID];
    }

    public ItemData EmptyJarData
    {
        get
        {
            return m_EmptyJarItemData;
        }
    }

    public float MaxStarterAmount
    {
        get
        {
            return m_fMaxStarterAmount;
        }
    }

    public float GetStarterAmountToAddLeft()
    {
        return m_fMaxStarterAmount - m_fStarterAmount;
    }

    public string GetStarterCategory()
    {
        return m_sStarterCategory;
    }

    public string GetProductCategory()
    {
        return m_sProductCategory;
    }

    #region Save/load
    /// <summary>
    /// Format: "Basic&gt;" starter name or NULL, amount, product index, bottles, hours, timer,
    /// auto-static time, separated by colons, then "&lt;Basic". The amount is written as an
    /// integer, so fractional starter is lost.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string data = "";

        string starterData = "Basic>";
        starterData += (m_CurrentStarter ? m_CurrentStarter.name : "NULL") + ":";
        starterData += (int)m_fStarterAmount + ":";
        starterData += m_iProductID + ":";
        starterData += m_iBottlesToProduce + ":";
        starterData += m_iMaturingHours + ":";
        starterData += m_fHourlyTimer + ":";
        starterData += m_fAutoStaticTime;
        starterData += "<Basic";

        return data + starterData;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        // The fields are read by position and must keep the order used in GiveAdditionalInfoSave.
        string[] s = Utils.ExtractString(info, "Basic>", "<Basic").Split(':');
        // A saved NULL leaves the current starter reference untouched rather than clearing it.
        if (s[0] != "NULL")
        {
            m_CurrentStarter = GetStarterByName(s[0]);
        }
        m_fStarterAmount = Utils.GetFloat(s[1]);
        m_iProductID = Utils.GetInt(s[2]);
        m_iBottlesToProduce = Utils.GetInt(s[3]);
        m_iMaturingHours = Utils.GetInt(s[4]);
        m_fHourlyTimer = Utils.GetFloat(s[5]);
        m_fAutoStaticTime = Utils.GetFloat(s[6]);

        return null;
    }

    public override void PostLoad()
    {
        base.PostLoad();
        // Rebuilds the fill meshes from the loaded amounts and product index.
        RefreshCapacityVisualizers();
    }

    /// <summary>
    /// Matches on the asset name among the accepted starters and returns null when none matches.
    /// </summary>
    private ItemData GetStarterByName(string sName)
    {
        foreach(ItemData id in m_IncomingItems)
        {
            if(id.name == sName)
            {
                return id;
            }
        }
        return null;
    }
    #endregion
}
