/*
 * Serializable event condition. IsMet with only an event compares the event type, while the
 * two-argument form also requires the event data string to match exactly under ordinal string
 * equality.
 */
using UnityEngine;



[System.Serializable]

public class QuestCondition

{

    public Quest.Event m_iEvent = Quest.Event._None;

    public string m_sEventData = "";



    public QuestCondition(Quest.Event iEvent, string sData)

    {

        m_iEvent = iEvent;

        m_sEventData = sData;

    }



    public QuestCondition()

    {



    }



    public bool IsMet(Quest.Event iEvent)

    {

        return m_iEvent == iEvent;

    }



    public bool IsMet(Quest.Event iEvent, string sData)

    {

        return m_iEvent == iEvent && m_sEventData == sData;

    }

}
