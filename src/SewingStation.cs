/*
 * Offers a UseStation interaction that opens the sewing station window and tries to show the
 * sewing help topic, and plays a random use clip through the player's speech audio source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SewingStation : MonoBehaviour, IInteractive
{
    [SerializeField] private AudioClip[] m_UseClips;
    
    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
    }

    private void OpenUI()
    {
        GUIManager.Instance.OpenSewingStationWindow(this);
        GUIKnowledgeBase.Instance.TryToShowTopic("Sewing");
    }

    public void PlayRandomAudio()
    {
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_UseClips[UnityEngine.Random.Range(0, m_UseClips.Length)]);
    }
}
