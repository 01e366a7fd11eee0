/*
 * Completes once every quest in m_ToCheck reports completed. It rechecks when this quest starts
 * and whenever a quest's completion changes; an empty list completes on start.
 */
using UnityEngine;

using UnityEngine.UI;



public class QuestCompletionCheck : Quest

{

    [Header("Complete those to complete this")]

    [SerializeField]

    private Quest[] m_ToCheck;



    public override void SetStarted()

    {

        base.SetStarted();



        CheckForCompletion();

    }



    public override void OnQuestCompletionChange(Quest q)

    {

        base.OnQuestCompletionChange(q);



        CheckForCompletion();

    }



    private void CheckForCompletion()

    {

        bool bComplete = true;

        for(int i = 0;i < m_ToCheck.Length; ++i)

        {

            if(!m_ToCheck[i].IsCompleted())

            {

                bComplete = false;

                // Logs each unfinished quest by name on every check.
                Debug.Log(">>>> " + m_ToCheck[i].name + " is not done yet.");

            }

        }



        if(bComplete)

        {

            SetCompleted(true);

        }

    }

    

}
