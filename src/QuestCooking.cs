/*
 * Tracks a cooking quest over a QuestCollectionData list. Cooking any listed item marks that entry
 * done, and the quest completes as soon as any one entry is done, checked after each cook and on
 * start. The listed amounts appear only in the stats. Progress is saved as one "1" or "0" field
 * per entry after the base save data.
 */
using UnityEngine;



public class QuestCooking : Quest

{

    private QuestCollectionData m_MyData;



    private bool[] m_bMealChecks;



    public override void Init(Quest parentQuest)

    {

        base.Init(parentQuest);

        

        m_MyData = m_Data as QuestCollectionData;

        m_bMealChecks = new bool[m_MyData.ItemsToCollectCount];



        for (int i = 0; i < m_bMealChecks.Length; ++i)

        {

            m_bMealChecks[i] = false;

        }

    }



    public override string GetStats()

    {

        string stats = "";



        for (int i = 0; i < m_bMealChecks.Length; ++i)

        {

            // Shows text such as "name  1 / 3": the done flag as 0 or 1 against the listed amount.
            stats += LocalizedTexts.Get(m_MyData.GetItemToCollect(i)._itemData.name) + "  " + 

                    (m_bMealChecks[i] ? "1" : "0")  + " / " + 

                    (int)m_MyData.GetItemToCollect(i)._fAmount + "<br>";

        }



        return stats;

    }



    #region SAVE/LOAD

    public override string GetSaveData()

    {

        string saveString = base.GetSaveData() + ":";



        for (int i = 0; i < m_bMealChecks.Length; ++i)

        {

            saveString += m_bMealChecks[i] ? "1" : "0";



            if (i < m_bMealChecks.Length - 1)

            {

                saveString += ":";

            }

        }



        return saveString;

    }



    public override void SetupFromData(string data)

    {

        base.SetupFromData(data);



        string[] vals = data.Split(':');

        for (int i = 0; i < m_bMealChecks.Length; ++i)

        {

            // The length guard lets saves with fewer entries load; missing entries keep their
            // current value.
            if (vals.Length > i + 7)

            {

                m_bMealChecks[i] = vals[i + 7] == "1";

            }

        }

    }

    #endregion



    public override void OnPlayerCookedItem(ItemData data, int iQuantity)

    {

        base.OnPlayerCookedItem(data, iQuantity);



        for(int i = 0;i < m_bMealChecks.Length; ++i)

        {

            if (!m_bMealChecks[i])

            {

                // Amounts are ignored here, so a single cook of the item marks the entry done.
                if (m_MyData.GetItemToCollect(i)._itemData == data )

                {

                    m_bMealChecks[i] = true;

                }

            }

        }



        CheckForCompletion();

    }



    #region OVERRIDES



    public override void SetStarted()

    {

        base.SetStarted();



        CheckForCompletion();

    }



    void CheckForCompletion()

    {

        // Starts false, so one done entry is enough, unlike QuestCollection's rule that all
        // entries must be done. An empty list never completes.
        bool complete = false;



        for (int i = 0; i < m_bMealChecks.Length; ++i)

        {

            if (m_bMealChecks[i])

            {

                complete = true;

            }

        }



        if(complete)

        {

            SetCompleted(true);

        }

    }



    #endregion

}
