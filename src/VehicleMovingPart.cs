/*
 * Runs an animated part through the Closed, InProgress and Opened states. The Open and Close
 * interactions set the Animator's Up flag and mark the part InProgress. OnMessage passes the
 * message on to the target objects and settles the state on "Opened" or "Closed". The state is
 * saved as its integer value, and PostLoad snaps the animator to the end of the matching pose.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleMovingPart : MonoBehaviour, IInteractive
{
    public enum State
    {
        Closed = 0,
        InProgress,
        Opened,

        _MAX
    }

    [SerializeField]
    State m_iState;

    [SerializeField]
    GameObject[] m_MessageTargets;
    [SerializeField]
    AudioClip[] m_acClips;
    [SerializeField]
    Animator m_Animator;
    [SerializeField]
    string m_sOpenedStateName;
    [SerializeField]
    string m_sClosedStateName;
    [SerializeField]
    BoxCollider m_CheckZone;
    [SerializeField]
    LayerMask m_CheckLayerMask;

    public void GetInteractions(List<Interaction> list)
    {
        // No interaction is offered while InProgress, so a motion cannot be reversed halfway.
        if (m_iState == State.Closed)
        {
            list.Add(new Interaction("Open", null, gameObject, TryToOpen));
        }
        else if (m_iState == State.Opened)
        {
            list.Add(new Interaction("Close", null, gameObject, TryToClose));
        }
    }

    public void OnSound(string type)
    {
        foreach (var c in m_acClips)
        {
            // The first clip whose name contains the text is played, so array order decides
            // between several matches.
            if (c.name.Contains(type))
            {
                Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(c);
                break;
            }
        }
    }

    public void OnMessage(string sMsg)
    {
        foreach (var go in m_MessageTargets)
        {
            go.SendMessage(sMsg, SendMessageOptions.DontRequireReceiver);
        }

        if (sMsg == "Opened")
        {
            m_iState = State.Opened;
        }
        else if (sMsg == "Closed")
        {
            m_iState = State.Closed;
        }
    }

    void TryToOpen()
    {
        if (m_iState != State.InProgress)
        {
            m_iState = State.InProgress;
            // Up false means opening; PostLoad also uses false for the opened pose.
            m_Animator.SetBool("Up", false);
        }
    }

    void TryToClose()
    {
        if (m_iState != State.InProgress)
        {
            //Check that there is no container somewhere close which might get crashed
            if(m_CheckZone != null && Physics.OverlapBox(m_CheckZone.transform.position + (m_CheckZone.transform.rotation * m_CheckZone.center),
                m_CheckZone.size * 0.5f, m_CheckZone.transform.rotation, m_CheckLayerMask, QueryTriggerInteraction.Ignore).Length > 0)
            {
                Player.Instance.SpeakAbility.Speak("CannotClose_Obstacle");
                return;
            }

            m_iState = State.InProgress;
            m_Animator.SetBool("Up", true);

        }
    }

    public string GetSaveData()
    {
        return ((int)m_iState).ToString();
    }

    public void SetupFromData(string sData)
    {
        if (int.TryParse(sData, out int iResult))
        {
            m_iState = (State)iResult;
        }
    }

    public void PostLoad()
    {
        // A saved InProgress state loads as Opened, so the part always comes back at rest.
        if (m_iState == State.Opened || m_iState == State.InProgress)
        {
            m_Animator.SetBool("Up", false);
            m_Animator.Play(m_sOpenedStateName, -1, 1.0f);
            OnMessage("Opened");
        }
        else
        {
            m_Animator.SetBool("Up", true);
            m_Animator.Play(m_sClosedStateName, -1, 1.0f);
            OnMessage("Closed");
        }
    }
}
