/*
 * Offers a Climb interaction while open. Using it moves the player to the target point and plays
 * one sound picked at random. Opened and Closed switch availability, and the inspector flag only
 * sets the starting state.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleEntryPoint : MonoBehaviour , IInteractive
{
    [SerializeField]
    bool m_m_bStartsClosed;
    [SerializeField]
    Transform m_tTargetPoint;
    [SerializeField]
    AudioClip[] m_acRandomSounds;

    //Runtime
    bool m_bClosed;

    void Awake()
    {
        if(m_m_bStartsClosed == true)
        {
            m_bClosed = true;
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        if(m_bClosed == false)
        {
            list.Add(new Interaction("Climb", null, gameObject, TryToClimb));
        }
    }

    public void TryToClimb()
    {
        Player.Instance.transform.position = m_tTargetPoint.position;

        // Random.Range with int arguments excludes the maximum, so every index from 0 to Length-1
        // can be picked.
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acRandomSounds[Random.Range(0, m_acRandomSounds.Length)]);
    }

    public void Opened()
    {
        m_bClosed = false;
    }

    public void Closed()
    {
        m_bClosed = true;
    }

    public bool IsClosed()
    {
        return m_bClosed;
    }
}
