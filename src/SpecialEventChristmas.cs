/*
 * Runs a seasonal event. On start it spawns a quest-related decoration box at a random child of a
 * spot root, shows both trees, starts or unlocks two quests, and fills a chest with random gifts.
 * On expiry it hides all of these and fails or clears the quests. A handler subscribed once to the
 * quest manager reacts to completed quests only while the event is started. State is appended to
 * the base save string as colon-separated fields, and LoadInformation reads them back by fixed
 * index.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialEventChristmas : SpecialEvent
{
    [SerializeField]
    private Item m_DecoBox;
    [SerializeField]
    private ChristmasTreeDecoratable m_DecoratableTree = null;
    [SerializeField]
    private GameObject m_IlluminatedTree = null;
    [SerializeField]
    private ChristmasChest m_ChristmasChest = null;
    [SerializeField]
    private Transform m_tDecorationBoxRoot = null;
    [SerializeField]
    private Ingredient[] m_GiftPool = null;
    [SerializeField]
    private Ingredient[] m_AdditionalPool = null;
    [SerializeField]
    private int m_iGiftCount = 3;

    /// <summary>
    /// Index of the child of m_tDecorationBoxRoot where the box was spawned; -1 until placed. It is
    /// saved so a reload puts the box back on the same spot.
    /// </summary>
    private int m_iDecoBoxPointID = -1;
    /// <summary>
    /// Guards the quest-completed subscription, since both OnStarted and LoadInformation may
    /// subscribe and a second subscription would run the handler twice per quest.
    /// </summary>
    private bool m_bConnectedToQM = false;
    /// <summary>
    /// Spawned box instance; while it is still parented under this event it counts as not yet
    /// picked up.
    /// </summary>
    private Item m_DecoBoxClone = null;

    protected override void Awake()
    {
        base.Awake();

        // The template object stays out of save data and is only ever shown or hidden; the copies
        // players meet are clones.
        m_DecoBox.IgnoreSave = true;

        ActivateDecoBox(false, null);
        SetupTrees(false);
        ShowChest(false);
    }
    protected override void OnStarted()
    {
        base.OnStarted();

        PlaceAndActivateDecoBox();
        SetupTrees(true);
        ActivateQuests();
        SetupGifts();
        ShowChest(false);

        if (!m_bConnectedToQM)
        {
            QuestManager.Instance.OnQuestCompleted += OnQuestCompleted;
            m_bConnectedToQM = true;
        }
    }
    protected override void OnExpired()
    {
        base.OnExpired();

        ActivateDecoBox(false, null);
        SetupTrees(false);
        ShowChest(false);

        // Only a quest that is running and not yet completed is marked failed; finished quests
        // keep their result.
        Quest q = QuestManager.Instance.GetQuestByName("ChristmasLights");
        if (q != null)
        {
            if (q.IsStarted() && !q.IsCompleted())
            {
                q.SetFailed();
            }
        }

        q = QuestManager.Instance.GetQuestByName("VisitPriest");
        if (q != null)
        {
            if (q.IsStarted() && !q.IsCompleted())
            {
                q.SetFailed();
            }
        }
    }
    protected override void ForceExpired()
    {
        base.ForceExpired();

        ActivateDecoBox(false, null);
        SetupTrees(false);
        ShowChest(false);

        // Unlike OnExpired, both quests are cleared and made unavailable whatever state they are
        // in.
        Quest q = QuestManager.Instance.GetQuestByName("ChristmasLights");
        if (q != null)
        {
            q.Clear();
            q.SetUnavailable();
        }

        q = QuestManager.Instance.GetQuestByName("VisitPriest");
        if (q != null)
        {
            q.Clear();
            q.SetUnavailable();
        }
    }
    protected override void OnQuestCompleted(Quest q)
    {
        if (!m_bStarted) // we are not "online"
        {
            return;
        }

        // Finishing the electrify step reveals the gift chest; finishing the find step removes the
        // unclaimed box clone.
        if (q.name == "ChristmasLights_Electify")
        {
            ShowChest(true);
        }
        else if (q.name == "ChristmasLights_Find")
        {
            ActivateDecoBox(false, null);
        }
    }

    //-------------------------------------------------------------------------
    private void PlaceAndActivateDecoBox()
    {
        // The integer Random.Range excludes its upper bound, so with 4 children the index is 0 to
        // 3; the root needs at least one child or GetChild fails.
        m_iDecoBoxPointID = UnityEngine.Random.Range(0, m_tDecorationBoxRoot.childCount);
        Transform spot = m_tDecorationBoxRoot.GetChild(m_iDecoBoxPointID);
        ActivateDecoBox(true, spot);
    }
    private void SetupTrees(bool bSet)
    {
        if (bSet)
        {
            m_DecoratableTree.Reset();
            m_DecoratableTree.SetVisible(true);
            m_IlluminatedTree.SetActive(true);

            // On each start the decoratable tree is reset, and every lamp under the illuminated
            // tree, inactive ones included, gets its Destroy call.
            ElectricityLamp[] lamps = m_IlluminatedTree.GetComponentsInChildren<ElectricityLamp>(true);
            foreach (ElectricityLamp lamp in lamps)
            {
                lamp.Destroy();
            }
        }
        else
        {
            m_DecoratableTree.SetVisible(false);
            m_IlluminatedTree.SetActive(false);
        }
    }
    private void ActivateDecoBox(bool b, Transform spot)
    {
        // The template is only toggled and the last clone removed unless it was picked up. A fresh
        // clone is spawned at the spot, so spot must be non-null when b is true.
        m_DecoBox.gameObject.SetActive(b);
        if (m_DecoBoxClone != null && m_DecoBoxClone.transform.parent == transform)
        {
            Destroy(m_DecoBoxClone.gameObject);
            m_DecoBoxClone = null;
        }
        if (b)
        {
            // The clone comes from the item data's prefab, not from the template object.
            Item deco = Instantiate(m_DecoBox.ItemData.ItemPrefab);
            m_DecoBoxClone = deco;
            deco.Initialize(Item.ItemState.STATIC);
            deco.transform.position = spot.position;
            deco.transform.rotation = spot.rotation;
            deco.IsQuestRelated = true;
            deco.IgnoreSave = true;

            // Parenting under this event is what the check above uses to tell an unclaimed clone
            // from one that was picked up.
            deco.transform.parent = gameObject.transform;
            deco.gameObject.SetActive(true);
        }
    }
    private void ActivateQuests()
    {
        QuestManager.Instance.ForceQuestStart("VisitPriest");
        QuestManager.Instance.ForceAvailable("ChristmasLights");
    }
    private void SetupGifts()
    {
        m_ChristmasChest.Clear();

        List<Ingredient> giftTempPool = new List<Ingredient>();
        giftTempPool.AddRange(m_GiftPool);
        List<Ingredient> actualGiftPool = new List<Ingredient>();
        // Each pick is removed from the temporary pool, so gifts are distinct; m_iGiftCount must
        // not exceed m_GiftPool.Length, because an empty list has no index 0. Example: pool of 5,
        // count 3 gives 3 different gifts.
        for (int i=0; i<m_iGiftCount; i++)
        {
            int j = Random.Range(0, giftTempPool.Count);
            actualGiftPool.Add(giftTempPool[j]);
            giftTempPool.RemoveAt(j); // avoid double entries :)
        }
        foreach (Ingredient ingredient in actualGiftPool)
        {
            m_ChristmasChest.AddItem(ingredient);
        }

        // Drawn independently of the gifts above, so it may repeat one of them; m_AdditionalPool
        // must not be empty.
        int iAdd = Random.Range(0, m_AdditionalPool.Length);
        m_ChristmasChest.AddItem(m_AdditionalPool[iAdd]); // we get one additional item
    }
    private void ShowChest(bool bShow)
    {
        m_ChristmasChest.SetActive(bShow);
    }

    //-------------------------------------------------------------------------
    public override string SaveInformation()
    {
        // Layout is base fields, then deco spot, chest data, box shown, chest shown and tree
        // decorated. Load reads these as indices 3 to 7, so the base string must split into
        // exactly three colon-separated fields and the chest data must contain no colon.
        string sInfo = base.SaveInformation();
        sInfo += ":";

        if (gameObject.activeSelf)
        {
            sInfo += m_iDecoBoxPointID + ":"; // which spot is deco box in

            sInfo += m_ChristmasChest.GetSaveData() + ":";

            sInfo += m_DecoBox.gameObject.activeSelf ? "1" : "0";
            sInfo += ":";

            sInfo += m_ChristmasChest.gameObject.activeSelf ? "1" : "0";
            sInfo += ":";

            sInfo += m_DecoratableTree.IsDecorated() ? "1" : "0";
        }
        else
        {
            // An inactive event writes only this marker, and LoadInformation then skips all
            // fields.
            sInfo += "INACTIVE";
        }

        return sInfo;
    }
    public override void LoadInformation(string info)
    {
        base.LoadInformation(info);
        // Logs the raw save string in yellow.
        Utils.DebugColor(info, "#ffff00ff");
        if (info.Contains(":") && !info.Contains("INACTIVE"))
        {
            string[] infos = info.Split(':');

            m_iDecoBoxPointID = int.Parse(infos[3]);

            string chestData = infos[4];

            m_ChristmasChest.SetupFromData(chestData);

            // setup elements
            if (infos[5] == "1")
            {
                Transform spot = m_tDecorationBoxRoot.GetChild(m_iDecoBoxPointID);
                ActivateDecoBox(true, spot);
            }
            bool bShowChest = infos[6] == "1";
            ShowChest(bShowChest);

            bool bIsDecorated = infos[7] == "1";
            m_DecoratableTree.SetDecorated(bIsDecorated);

            // Tree visibility follows the started flag, not a saved field.
            m_DecoratableTree.SetVisible(m_bStarted);
            m_IlluminatedTree.SetActive(m_bStarted);

            if (m_bStarted && !m_bConnectedToQM)
            {
                QuestManager.Instance.OnQuestCompleted += OnQuestCompleted;
                m_bConnectedToQM = true;
            }
        }
    }
}
