/*
 * Before base event handling, clamps numeric event data to m_iRequiredTime, so with 10 required,
 * "14" becomes "10". Empty or non-numeric data passes through unchanged.
 */
using UnityEngine;



public class QuestDrunkRideAnimal : Quest

{

    [SerializeField]

    private int m_iRequiredTime = 10;



    public override void OnEvent(Event e, string sData)

    {

        if(sData != "")

        {

            int reportedTime = 0;

            if(int.TryParse(sData, out reportedTime))

            {

                int newVal = reportedTime;

                if(newVal > m_iRequiredTime)

                {

                    newVal = m_iRequiredTime;

                }



                sData = "" + newVal;

            }

        }



        base.OnEvent(e, sData);

    }

    

}
