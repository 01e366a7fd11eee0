/*
 * Serializable pairing of a dialogue line action with an NPC name; by default the action is
 * MaxRelationsCheck and the name is empty.
 */
using UnityEngine;



[System.Serializable]

public class QuestDialogueLine

{

    public NPCDialogueLine.Action m_iAction = NPCDialogueLine.Action.MaxRelationsCheck;

    public string m_sNPCName = "";



    public QuestDialogueLine(NPCDialogueLine.Action iAction, string sNPCName)

    {

        m_iAction = iAction;

        m_sNPCName = sNPCName;

    }



    public QuestDialogueLine()

    {



    }

}
