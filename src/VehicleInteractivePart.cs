/*
 * Always offers one interaction under a configurable name. Using it passes the configured option
 * to the first IVehicle found on this object or its parents, and does nothing if there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleInteractivePart : MonoBehaviour, IInteractive
{
    public enum InteractionOption
    {
        None = 0,
        AddString = 1,
        AccessContainer = 2,
        _MAX = 3
    }

    [SerializeField]
    string m_sInteractionNameID = "Use";
    [SerializeField]
    InteractionOption m_InteractionOption;

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction(m_sInteractionNameID, null, gameObject, TryToUse));
    }

    void TryToUse()
    {
        IVehicle vehicle = GetComponentInParent<IVehicle>();
        if (vehicle != null)
        {
            vehicle.OnInteractionOption(m_InteractionOption);
        }
    }
}
