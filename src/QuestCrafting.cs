/*
 * Counts crafted items for each entry of a QuestCraftingData, capped at each required amount, and
 * sets completion from whether every counter has reached its amount. Produced-item events add one
 * to every entry whose item name matches the event data. Windmill flour events overwrite the first
 * counter with a parsed value. Counters are saved as colon-separated integers after the base save
 * data.
 */
using UnityEngine;



public class QuestCrafting : Quest

{

    private QuestCraftingData m_MyData;



    private int[] m_iCounters;



    public override void Init(Quest parentQuest)

    {

        base.Init(parentQuest);



        m_MyData = m_Data as QuestCraftingData;

        m_iCounters = new int[m_MyData.ObjectsToCraftCount];



        for(int i = 0;i < m_iCounters.Length; ++i)

        {

            m_iCounters[i] = 0;

        }

    }



    public override string GetStats()

    {

        string statsText = "";



        for (int i = 0; i < m_iCounters.Length; ++i)

        {

            statsText += LocalizedTexts.Get(m_MyData.GetObjectToCraft(i)._itemData.name) + "  " +

                    m_iCounters[i] + " / " +

                    (int)m_MyData.GetObjectToCraft(i)._fAmount + "<br>";

        }



        return statsText;

    }



    #region SAVE/LOAD

    public override string GetSaveData()

    {

        string saveString = base.GetSaveData() + ":";



        for (int i = 0; i < m_iCounters.Length; ++i)

        {

            saveString += m_iCounters[i];



            if (i < m_iCounters.Length - 1)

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

        for (int i = 0; i < m_iCounters.Length; ++i)

        {

            // Counters start at index 7, after the base data's fields; a missing or non-numeric
            // field throws.
            m_iCounters[i] = int.Parse(vals[i + 7]);

        }

    }

    #endregion



    public override void OnEvent(Quest.Event e, string sAdditionalData)

    {

        base.OnEvent(e, sAdditionalData);



        if (e == Quest.Event.PlayerProducedItem)

        {

            for (int i = 0; i < m_iCounters.Length; ++i)

            {

                Ingredient ing = m_MyData.GetObjectToCraft(i);



                // Matches by item asset name rather than by reference, because the event carries
                // only a string.
                if (ing._itemData.name == sAdditionalData)

                {

                    m_iCounters[i] = m_iCounters[i] + 1;

                    if (m_iCounters[i] > (int)ing._fAmount)

                    {

                        m_iCounters[i] = (int)ing._fAmount;

                    }

                }

            }

        }

        else if (e == Quest.Event.FlourCreatedAtWindmill)

        {

            // Flour events report a total rather than an increment, and the value always goes to
            // entry 0 without clamping. For example, data "12" sets the first counter to 12.
            m_iCounters[0] =  int.Parse(sAdditionalData);

        }



        CheckForCompletion();

    }



    void CheckForCompletion()

    {

        bool bComplete = true;



        for(int i = 0;i < m_iCounters.Length; ++i)

        {

            Ingredient ing = m_MyData.GetObjectToCraft(i);

            if(m_iCounters[i] < (int)ing._fAmount)

            {

                bComplete = false;

            }

        }



        // Passing false as well means completion can be withdrawn, for example when a flour report
        // lowers counter 0.
        SetCompleted(bComplete);

    }



    #region OVERRIDES



    public override void SetStarted()

    {

        base.SetStarted();



        CheckForCompletion();

    }

    #endregion

}
