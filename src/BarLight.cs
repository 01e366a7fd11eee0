/*
 * Switches a bar fixture on or off by enabling or disabling each listed Light and swapping each
 * renderer's materials between its On and Off sets.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarLight : MonoBehaviour
{
    [SerializeField]
    private Light[] m_Lights;
    public List<ElectricityLamp.MaterialOnOff> m_MaterialsOnOff = new List<ElectricityLamp.MaterialOnOff>();

    public void Set(bool b)
    {
        foreach (Light t in m_Lights)
        {
            t.enabled = b;
        }

        foreach (ElectricityLamp.MaterialOnOff t in m_MaterialsOnOff)
        {
            if (b) t.Rend.materials = t.On;
            else t.Rend.materials = t.Off;
        }
    }
}
