/*
 * Lets the player toggle the bar's master power by interacting: each use flips the state, plays a
 * random clip from m_SwitchClips, which must not be empty, and turns the handle to -60 degrees for
 * on or 60 for off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class BarMasterSwitch : MonoBehaviour, IInteractive
{
    [SerializeField]
    Transform m_tHandle;

    [SerializeField]
    AudioClip[] m_SwitchClips;


    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Use", this.gameObject, OnUse));
    }

    void OnUse()
    {
        BarManager.Instance.SetMasterPower(!BarManager.Instance.MasterPowerOn);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_SwitchClips[UnityEngine.Random.Range(0, m_SwitchClips.Length)]);
        Refresh();
    }

    public void Refresh()
    {
        m_tHandle.localEulerAngles = Vector3.right * (BarManager.Instance.MasterPowerOn ? -60f : 60f);
    }
}
