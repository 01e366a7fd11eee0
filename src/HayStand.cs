/*
 * Dries wet items placed in a DynamicItemStack into dry items, while tracking progress per slot in
 * an hour-counter array that runs parallel to the stack points. Game-time updates add up seconds,
 * and each full game hour advances every occupied slot that is not yet done; a slot swaps to the
 * dry item when its counter reaches the threshold. Any change to the stack contents schedules a
 * single delayed refresh. That refresh re-syncs the counters, gives all wet slots their average
 * progress and updates the collider and cooldown. Drying is skipped while that refresh is pending.
 * A winter time period wipes the stand. The state is saved to, and restored from, tagged text
 * sections.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HayStand : PlaceableItem, ITimeHasChangedListener
{
    /// <summary>
    /// Game hours a slot needs before its wet item becomes the dry item; dry slots also have their
    /// counter pinned to this value.
    /// </summary>
    [SerializeField] int m_iHoursFromGrassToHay = 6;

    [Header("Hay stand params")]
    [SerializeField] DynamicItemStack m_Stack;
    [SerializeField] ItemData m_WetItemData;
    [SerializeField] ItemData m_DryItemData;

    /// <summary>
    /// One drying counter per stack point, indexed like the stack slots, measured in game hours.
    /// </summary>
    int[] m_iStackHourCounts;
    /// <summary>
    /// Game seconds gathered towards the next whole drying hour.
    /// </summary>
    float m_fTimeDrying;
    /// <summary>
    /// True for one second after the stack becomes empty; it hides the build, disassemble and pick
    /// interactions meanwhile.
    /// </summary>
    bool m_bCoolDown;
    /// <summary>
    /// Set while a refresh is scheduled, so several content changes within 0.2 seconds schedule
    /// only one refresh, and drying pauses until it runs.
    /// </summary>
    bool m_bDelayedRefresh;

    string m_sInfo = ""; 

    protected override void Awake()
    {
        base.Awake();

        m_Stack.gameObject.SetActive(false);
        m_Stack.OnContentsChangedEvent += OnStackContentsChanged;
        m_Stack.SetFromHayStand = true;
        // Sized from the stack's maximum point count, so counter i always belongs to stack slot i.
        m_iStackHourCounts = new int[m_Stack.GetMaxPointsCount()];
        for (int i = 0; i < m_iStackHourCounts.Length; i++)
        {
            m_iStackHourCounts[i] = 0;
        }
    }

    protected override void Start()
    {
        base.Start();

        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
        RefreshInfo();
    }

    protected override void InitializeStatic()
    {
        base.InitializeStatic();

        m_Stack.gameObject.SetActive(true);
    }

    protected override void InitializeStored()
    {
        m_Stack.gameObject.SetActive(false);
        SetBuilt(false);
        base.InitializeStored();
    }

    public override void GetInteractions(List<Interaction> list)
    {
        if (ReturnInteraction == false)
        {
            return;
        }

        if (ItemData == false ||
            GetComponentInParent<Player>() != null ||
            enabled == false)
        {
            return;
        }

        // Interactions are offered only when the stack is inactive or empty, so a stand holding
        // items cannot be picked up or taken apart.
        if (m_Stack.gameObject.activeSelf == false || m_Stack.GetItemsCount() <= 0)
        {
            if (m_bCoolDown == false)
            {
                if (IsBuilt())
                {
                    list.Add(new Interaction("Disassemble", null, gameObject, Disassemble));
                }
                else
                {
                    list.Add(new Interaction("Build", null, gameObject, Build));
                }

                list.Add(new Interaction("Pick", typeof(PickingUpActivity), gameObject));
            }
        }
    }

    void OnStackContentsChanged()
    {
        if (m_bDelayedRefresh == false)
        {
            m_bDelayedRefresh = true;
            // Invoke finds the method by its name, so this string must match OnDelayedRefresh.
            Invoke("OnDelayedRefresh", 0.2f);
        }
    }

    void OnDelayedRefresh()
    {
        m_bDelayedRefresh = false;

        // The built collider is enabled only while the stack is empty.
        m_BuiltCollider.enabled = m_Stack.GetItemsCount() <= 0;

        if (m_Stack.GetItemsCount() <= 0)
        {
            m_bCoolDown = true;
            Invoke("CancelCoolDown", 1f);
        }
        else
        {
            m_bCoolDown = false;
        }

        // Empty slots reset to 0, dry slots are pinned to the full count, and wet counters are
        // summed. For example, wet counters 2, 3 and 0 give ceil(5/3) = 2 for all three, so newly
        // added grass shares the progress already made.
        int iWetCount = 0;
        int iTotalTime = 0;
        for (int i = 0; i < m_iStackHourCounts.Length; i++)
        {
            if (m_Stack.HasItemAt(i) == false)
            {
                m_iStackHourCounts[i] = 0;
            }
            else if (m_Stack.GetItemAt(i).ItemData == m_DryItemData)
            {
                m_iStackHourCounts[i] = m_iHoursFromGrassToHay;
            }
            else if (m_Stack.GetItemAt(i).ItemData == m_WetItemData)
            {
                iTotalTime += m_iStackHourCounts[i];
                iWetCount++;
            }
        }
        if (iWetCount > 0)
        {
            int iAppliedTime = Mathf.CeilToInt((float)iTotalTime / (float)iWetCount);
            for (int i = 0; i < m_iStackHourCounts.Length; i++)
            {
                if (m_Stack.HasItemAt(i) && m_Stack.GetItemAt(i).ItemData == m_WetItemData)
                {
                    m_iStackHourCounts[i] = iAppliedTime;
                }
            }
        }

        RefreshInfo();
    }

    void CancelCoolDown()
    {
        m_bCoolDown = false;
    }

    public void TimeHasChanged(DateTime date)
    {
        if (m_bDelayedRefresh)
        {
            return;
        }

        // Game-time seconds are added up. Once an hour (3600 s) is reached the total is reset to
        // zero, not reduced, so any excess is dropped: 3700 s leaves 0, not 100.
        TimeSpan deltaTime = TimeController.Instance.DeltaTimeSpan;
        m_fTimeDrying += (float)(deltaTime.TotalSeconds);
        if (m_fTimeDrying >= 3600f)
        {
            m_fTimeDrying = 0f;
            bool bDidDry = false;
            for (int i = 0; i < m_iStackHourCounts.Length; i++)
            {
                // Only occupied slots below the threshold advance. The swap happens exactly when a
                // counter reaches the threshold, and the combined mesh is rebuilt once after the
                // loop if any slot dried.
                if (m_Stack.HasItemAt(i) && m_iStackHourCounts[i] < m_iHoursFromGrassToHay)
                {
                    m_iStackHourCounts[i]++;
                    if (m_iStackHourCounts[i] == m_iHoursFromGrassToHay)
                    {
                        m_Stack.ReplaceItemAt(i, m_WetItemData, m_DryItemData);
                        bDidDry = true;
                    }
                }
            }
            RefreshInfo();
            if (bDidDry)
            {
                m_Stack.RefreshCombinedMesh();
            }
        }
    }

    public void OnNewTimePeriod()
    {
        // Entering a winter time period destroys whatever the stand holds and resets all progress.
        if (TimeController.Instance.CurrentTimePeriod.PeriodSeason == TimePeriodPreset.Season.WINTER)
        {
            WipeAll();
        }
    }

    void WipeAll()
    {
        m_Stack.DestroyContents();

        for (int i = 0; i < m_iStackHourCounts.Length; i++)
        {
            m_iStackHourCounts[i] = 0;
        }
        m_fTimeDrying = 0f;
        RefreshInfo();
    }

    void RefreshInfo()
    {
        m_sInfo = "";

        // Finds the smallest counter among occupied slots, with 1000 as the "no items" marker. For
        // example, with threshold 6 and counters 2 and 5, the text reads "dry in 4 hours".
        int iMinDryTime = 1000;
        for (int i = 0; i < m_iStackHourCounts.Length; i++)
        {
            if (m_Stack.HasItemAt(i) && m_iStackHourCounts[i] < iMinDryTime)
            {
                iMinDryTime = m_iStackHourCounts[i];
            }
        }

        if (iMinDryTime < 1000)
        {
            if (iMinDryTime < m_iHoursFromGrassToHay)
            {
                m_sInfo = LocalizedTexts.Get("HayStand_DryIn") + " " + (m_iHoursFromGrassToHay - iMinDryTime) + " " + LocalizedTexts.Get("Hours");
            }
            else
            {
                m_sInfo = LocalizedTexts.Get("HayStand_AllDry");
            }
        }
        else
        {
            m_sInfo = LocalizedTexts.Get("HayStand_Empty");
        }
    }

    public string GetInfo()
    {
        return m_sInfo;
    }

    public override bool ShouldBeFrozen()
    {
        // A built stand is never frozen and ignores area unfreezing; only an unbuilt one defers to
        // the base behaviour.
        if (IsBuilt())
        {
            return false;
        }
        else
        {
            return base.ShouldBeFrozen();
        }
    }

    public override void OnUnfrozenByArea()
    {
        if (IsBuilt() == false)
        {
            base.OnUnfrozenByArea();
        }
    }

    /// <summary>
    /// Produces Basic&gt;x:y:z|qx:qy:qz:qw|timeDrying|built&lt;Basic, then the Counts section with
    /// colon-separated counters, then the Stack and StackContainer sections;
    /// ReadAdditionaInfoFromSave reads these fields by the same positions.
    /// </summary>
    public override string GiveAdditionalInfoSave()
    {
        string sReturnStr = "";

        // Basic
        string sBasicSave = "Basic>";

        Vector3 pos = transform.position;
        sBasicSave += pos.x + ":";
        sBasicSave += pos.y + ":";
        sBasicSave += pos.z + "|";

        Quaternion rot = transform.rotation;
        sBasicSave += rot.x + ":";
        sBasicSave += rot.y + ":";
        sBasicSave += rot.z + ":";
        sBasicSave += rot.w + "|";

        sBasicSave += m_fTimeDrying + "|";
        // The built flag is taken from whether the built model is active.
        sBasicSave += m_BuiltModel.activeSelf ? "1" : "0";

        sBasicSave += "<Basic";

        // Counts
        string sCountsSave = "Counts>";

        for (int i = 0; i < m_iStackHourCounts.Length; i++)
        {
            sCountsSave += m_iStackHourCounts[i];
            if (i < m_iStackHourCounts.Length - 1)
            {
                sCountsSave += ":";
            }
        }

        sCountsSave += "<Counts";

        // Stack
        string sStackSave = "Stack>";

        sStackSave += m_Stack.GetStoredItemDatasInfo();

        sStackSave += "<Stack";

        // STack container
        string sStackContainerSave = "StackContainer>";

        sStackContainerSave += m_Stack.GetContainerInfo();

        sStackContainerSave += "<StackContainer";

        sReturnStr += sBasicSave;
        sReturnStr += sCountsSave;
        sReturnStr += sStackSave;
        sReturnStr += sStackContainerSave;

        return sReturnStr;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        // The Basic fields are read by position: 0 is position, 1 is rotation, 2 is the drying
        // seconds and 3 is the built flag.
        base.ReadAdditionaInfoFromSave(info);

        // Basic
        string sBasicSave = Utils.ExtractString(info, "Basic>", "<Basic");
        string[] arBasicSplit = sBasicSave.Split(new[] { '|' });

        // position
        string[] arPosArray = arBasicSplit[0].Split(new[] { ':' });
        Vector3 position = new Vector3(Utils.GetFloat(arPosArray[0]), Utils.GetFloat(arPosArray[1]), Utils.GetFloat(arPosArray[2]));

        // rotation
        string[] arRotArray = arBasicSplit[1].Split(new[] { ':' });
        Quaternion rotation = new Quaternion(Utils.GetFloat(arRotArray[0]), Utils.GetFloat(arRotArray[1]), Utils.GetFloat(arRotArray[2]), Utils.GetFloat(arRotArray[3]));

        // Apply position & rotation
        transform.position = position;
        transform.rotation = rotation;

        m_fTimeDrying = Utils.GetFloat(arBasicSplit[2]);
        bool bBuilt = arBasicSplit[3] == "1";

        // Counts
        string sCountsSave = Utils.ExtractString(info, "Counts>", "<Counts");
        string[] arCountsSplit = sCountsSave.Split(new[] { ':' });

        for (int i = 0; i < arCountsSplit.Length; i++)
        {
            // Extra saved counts beyond the array are ignored; if fewer are saved, the remaining
            // counters keep their current values.
            if (i < m_iStackHourCounts.Length)
            {
                m_iStackHourCounts[i] = Utils.GetInt(arCountsSplit[i]);
            }
        }

        // Stack
        string sStackSave = Utils.ExtractString(info, "Stack>", "<Stack");
        m_Stack.SetupFromData(sStackSave);

        // StackContainer
        if (info.Contains("StackContainer>"))
        {
            string sStackContainerSave = Utils.ExtractString(info, "StackContainer>", "<StackContainer");
            m_Stack.SetupContainerFromData(sStackContainerSave);
        }

        // SetBuilt is called only for true; a saved false leaves the current built state
        // unchanged.
        if (bBuilt)
        {
            SetBuilt(true);
        }

        // Restores the same collider rule as OnDelayedRefresh, since loading the stack may not
        // have run that refresh yet.
        m_BuiltCollider.enabled = m_Stack.GetItemsCount() <= 0;

        RefreshInfo();

        return null;
    }
}
