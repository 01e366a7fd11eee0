/*
 * Switches a set of lights, material slots and objects together, starting in the state chosen in
 * the inspector. Toggle flips the state and plays the optional clip through the player's audio
 * source.
 */
using UnityEngine;

public class VehicleLight : MonoBehaviour
{
    [SerializeField]
    Light[] m_Lights;
    [SerializeField]
    Renderer[] m_Renderers;

    [SerializeField]
    int[] m_ActiveMaterialIDs;

    [SerializeField]
    Material[] m_MaterialsOff;
    [SerializeField]
    Material[] m_MaterialsOn;

    [SerializeField]
    GameObject[] m_ObjectsOn;

    [SerializeField]
    bool m_bStartsOn;

    [SerializeField]
    AudioClip m_acToggleClip;

    bool m_bOn;

    void Awake()
    {
        SetOn(m_bStartsOn);
    }

    public void SetOn(bool b)
    {
        m_bOn = b;

        foreach (var l in m_Lights)
        {
            l.enabled = b;
        }

        for (int i = 0; i < m_Renderers.Length; i++)
        {
            // The arrays are index-parallel: renderer i gets m_MaterialsOn[i] or m_MaterialsOff[i]
            // in slot m_ActiveMaterialIDs[i]. The sharedMaterials copy is edited and then assigned
            // back, because changing the returned array alone does not update the renderer.
            var mats = m_Renderers[i].sharedMaterials;
            mats[m_ActiveMaterialIDs[i]] = b ? m_MaterialsOn[i] : m_MaterialsOff[i];
            m_Renderers[i].sharedMaterials = mats;
        }

        for (int i = 0; i < m_ObjectsOn.Length; i++)
        {
            m_ObjectsOn[i].SetActive(b);
        }
    }

    public void Toggle()
    {
        SetOn(!IsOn());

        if (m_acToggleClip != null)
        {
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acToggleClip);
        }
    }

    public bool IsOn()
    {
        return m_bOn;
    }
}
