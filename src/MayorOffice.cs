/*
 * Gives this NPC place the position and facing of an assigned mayor point transform.
 */
using UnityEngine;

public class MayorOffice : NPCPlace
{
    [SerializeField] private Transform m_tMayorPoint;

    public override Vector3 GetPos()
    {
        return m_tMayorPoint.position;
    }

    public override Vector3 GetForward()
    {
        return m_tMayorPoint.forward;
    }
}
