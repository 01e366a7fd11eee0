/*
 * Offers either a turn-off or a turn-on interaction depending on its flag, and Set activates or
 * deactivates all listed objects together. The flag starts true without touching the objects, so
 * they keep their scene state until the first Set.
 */
using UnityEngine;

public class VehicleToggleablePart : MonoBehaviour, IInteractive
{
    [SerializeField]
    GameObject[] m_ObjectsToToggle;

    [SerializeField]
    string m_sTurnOnInteractionName = "";
    [SerializeField]
    string m_sTurnOffInteractionName = "";

    bool m_bOn = true;

    public virtual void GetInteractions(System.Collections.Generic.List<Interaction> list)
    {
        if (m_bOn == true)
        {
            list.Add(new Interaction(m_sTurnOffInteractionName, null, gameObject, TurnOff));
        }
        else
        {
            list.Add(new Interaction(m_sTurnOnInteractionName, null, gameObject, TurnOn));
        }
    }

    void TurnOn()
    {
        Set(true);
    }

    void TurnOff()
    {
        Set(false);
    }

    public void Set(bool b)
    {
        m_bOn = b;
        foreach (var go in m_ObjectsToToggle)
        {
            go.SetActive(b);
        }
    }

    public bool IsOn()
    {
        return m_bOn;
    }
}
