/*
 * Tracks a collection quest. For each ingredient in the QuestCollectionData it keeps a done flag
 * and a count that is clamped to the required amount once reached. Buying, cooking and harvesting
 * all add to counts through OnPlayerBoughtItem, discarding resyncs a count from the inventory, and
 * SetStarted seeds counts from the inventory and, optionally, from items on the ground. Init must
 * run before the other members because it sizes both arrays. The quest completes once every flag
 * is set, and progress is saved as extra colon-separated fields after the base save data.
 */
using UnityEngine;

using UnityEngine.UI;



public class QuestCollection : Quest

{

    [Tooltip("Should check items lying on the ground like distileries, etc.?")]

    [SerializeField]

    private bool m_bCheckAlsoDynamicItems;



    /// <summary>
    /// Init requires m_Data to be a QuestCollectionData; otherwise the as-cast yields null and the
    /// array sizing that follows throws.
    /// </summary>
    private QuestCollectionData m_MyData;



    /// <summary>
    /// Parallel arrays indexed like the data's ingredient list: a done flag per ingredient and its
    /// current count.
    /// </summary>
    private bool[] m_bItemChecks;

    private int[] m_iItemCounts;



    public override void Init(Quest parentQuest)

    {

        base.Init(parentQuest);



        m_MyData = m_Data as QuestCollectionData;

        m_bItemChecks = new bool[m_MyData.ItemsToCollectCount];

        m_iItemCounts = new int[m_MyData.ItemsToCollectCount];



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            m_bItemChecks[i] = false;

            m_iItemCounts[i] = 0;

        }

    }



    public override string GetStats()

    {

        string stats = "";



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            // One line per ingredient: the localized item name, two spaces, then a count such as
            // "3 / 5" and a "<br>" break. The required amount is truncated to an int.
            stats += LocalizedTexts.Get(m_MyData.GetItemToCollect(i)._itemData.name) + "  " + m_iItemCounts[i] + " / " + (int)m_MyData.GetItemToCollect(i)._fAmount + "<br>";

        }



        return stats;

    }



    public override void Clear()

    {

        base.Clear();



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            m_bItemChecks[i] = false;

            m_iItemCounts[i] = 0;

        }

    }



    #region SAVE/LOAD

    public override string GetSaveData()

    {

        // Saved format is the base data followed by one "flag&count" field per ingredient. For
        // example, with the first ingredient done at 5 and the second at 2, the method appends
        // ":1&5:0&2".
        string saveData = base.GetSaveData() + ":";



        for(int i = 0;i < m_bItemChecks.Length; ++i)

        {

            saveData += (m_bItemChecks[i] ? "1" : "0") + "&" + m_iItemCounts[i];



            if(i < m_bItemChecks.Length - 1)

            {

                saveData += ":";

            }

        }



        return saveData;

    }



    public override void SetupFromData(string data)

    {

        base.SetupFromData(data);



        string[] vals = data.Split(':');

        for(int i = 0; i < m_bItemChecks.Length; ++i)

        {

            // Ingredient fields start at index 7, after the seven colon-separated fields written
            // by the base save data. A missing or malformed field throws.
            string[] sub_vals = vals[i + 7].Split('&');

            m_bItemChecks[i] = sub_vals[0] == "1";

            m_iItemCounts[i] = int.Parse(sub_vals[1]);

        }

    }

    #endregion



    #region EVENTS



    public override void OnPlayerBoughtItem(ItemData data, int iQuantity)

    {

        base.OnPlayerBoughtItem(data, iQuantity);



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            // Finished ingredients are skipped, so their clamped counts no longer grow.
            if (!m_bItemChecks[i])

            {

                Ingredient ing = m_MyData.GetItemToCollect(i);

                if (ing._itemData == data)

                {

                    m_iItemCounts[i] += iQuantity;



                    // Example: need 5, have 3, buy 4 gives 7, which is clamped to 5, and the
                    // ingredient is marked done.
                    if (m_iItemCounts[i] >= (int)ing._fAmount)

                    {

                        m_bItemChecks[i] = true;
                        m_iItemCounts[i] = (int)ing._fAmount;

                    }

                }

            }

        }



        //Check if completed

        bool bCompleted = true;



        // A single unfinished ingredient keeps the quest open. With no ingredients at all, the
        // quest completes on the first event.
        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            if (!m_bItemChecks[i])

                bCompleted = false;

        }



        if (bCompleted)

        {

            SetCompleted(true);

        }

    }



    public override void OnPlayerGotRidOfItem(ItemData data)

    {

        base.OnPlayerGotRidOfItem(data);



        // Unlike the additive path, the count is replaced by the inventory's current total for
        // that item, so it can drop and clear the done flag.
        Inventory inv = Player.Instance.Inventory;



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            Ingredient ing = m_MyData.GetItemToCollect(i);

            if (ing._itemData == data)

            {

                int numItems = inv.GetNumberOfItems(data);



                m_iItemCounts[i] = numItems;



                if (m_iItemCounts[i] >= (int)ing._fAmount)

                {

                    m_bItemChecks[i] = true;
                    m_iItemCounts[i] = (int)ing._fAmount;

                }

                else

                {

                    m_bItemChecks[i] = false;

                }

            }

        }

    }



    public override void OnPlayerCookedItem(ItemData data, int iQuantity)

    {

        // Cooked items count exactly as bought ones, and harvested items below do the same.
        OnPlayerBoughtItem(data, iQuantity);

    }



    public override void OnPlayerHarvestedItems(ItemData data, int iQuantity)

    {

        OnPlayerBoughtItem(data, iQuantity);

    }

    #endregion

    #region OVERRIDES



    public override void SetStarted()

    {

        base.SetStarted();



        // items stays null unless ground items are checked, and it is read only under that same
        // flag.
        Item[] items = null;

        if (m_bCheckAlsoDynamicItems)

            items = DynamicsHolder.Instance.GetComponentsInChildren<Item>(false);



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {            

            if (!m_bItemChecks[i])

            {

                Ingredient ing = m_MyData.GetItemToCollect(i);



                // The inventory counts only when it already holds the full amount; a partial
                // amount adds nothing here. Example: need 5 with 7 in the inventory sets the count
                // to 7, which is then clamped to 5.
                if (Player.Instance.Inventory.HasItem(ing._itemData, (int)ing._fAmount))

                {

                    m_iItemCounts[i] += Player.Instance.Inventory.GetNumberOfItems(ing._itemData);

                    if (m_iItemCounts[i] >= (int)ing._fAmount)

                    {

                        m_bItemChecks[i] = true;

                        m_iItemCounts[i] = (int)ing._fAmount;

                    }

                }



                //Check the item amount also on the ground

                if (m_bCheckAlsoDynamicItems)

                {

                    // Each matching active Item under DynamicsHolder adds one to the count,
                    // clamped at the required amount. With 2 needed and 3 on the ground, the count
                    // stops at 2.
                    foreach(Item item in items)

                    {

                        if(ing._itemData == item.ItemData)

                        {

                            m_iItemCounts[i]++;

                            if (m_iItemCounts[i] >= (int)ing._fAmount)

                            {

                                m_bItemChecks[i] = true;

                                m_iItemCounts[i] = (int)ing._fAmount;

                            }

                        }

                    }

                }

            }

        }



        //Check if completed

        bool bCompleted = true;



        for (int i = 0; i < m_bItemChecks.Length; ++i)

        {

            if (!m_bItemChecks[i])

                bCompleted = false;

        }



        if (bCompleted)

        {

            SetCompleted(true);

        }

    }



    #endregion

}
