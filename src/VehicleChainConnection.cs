/*
 * Aims a chain of link transforms at a target whenever Refresh is called. Awake records the first
 * link's distance to the target as the full chain length, and can also store each link's local
 * rotation so Refresh restores it first. Refresh points the first link at the target. When the
 * target is nearer than that length, it bends the links by an amount that grows as the gap
 * shrinks, then re-aims the last link.
 */
using UnityEngine;

public class VehicleChainConnection : MonoBehaviour
{
    [SerializeField]
    float m_fDeviationMul = 15.0f;

    [SerializeField]
    bool m_bResetToLocal;

    [SerializeField]
    Transform m_tTarget;
    [SerializeField]
    Transform[] m_Links;

    float m_fMaxDistance = 1.0f;
    Vector3 m_vToTarget = Vector3.zero;
    float m_fToTarget = 1.0f;
    Vector3 m_vCrossed = Vector3.zero;

    Vector3[] m_vLocalEulers;

    void Awake()
    {
        m_vToTarget = m_tTarget.position - m_Links[0].position;

        m_fMaxDistance = m_fToTarget = m_vToTarget.magnitude;

        if(m_bResetToLocal == true)
        {
            m_vLocalEulers = new Vector3[m_Links.Length];
            for (int i = 0; i < m_Links.Length; i++)
            {
                m_vLocalEulers[i] = m_Links[i].localEulerAngles;
            }
        }
    }

    public void Refresh()
    {
        if (m_bResetToLocal == true)    //For fixing the chain update from the series
        {
            for (int i = 0; i < m_Links.Length; i++)
            {
                m_Links[i].localEulerAngles = m_vLocalEulers[i];
            }
        }

        m_vToTarget = m_tTarget.position - m_Links[0].position;
        m_fToTarget = m_vToTarget.magnitude;
        m_vCrossed = Vector3.Cross(Vector3.up, m_vToTarget.normalized);
        m_Links[0].rotation = Quaternion.LookRotation(m_vCrossed, m_vToTarget.normalized);

        if (m_fToTarget < m_fMaxDistance)
        {
            // With a max distance of 2 and a current distance of 1, f is 0.5, so the default
            // multiplier of 15 rotates each link by 7.5 degrees.
            float f = m_fToTarget / m_fMaxDistance;

            float fDevMul = (1 - f) * m_fDeviationMul;
                            

            for (int i = 1; i < m_Links.Length; i++)
            {
                m_Links[i].Rotate(Vector3.forward * fDevMul);
            }
            m_Links[0].Rotate(Vector3.back * fDevMul);

            m_vToTarget = m_tTarget.position - m_Links[m_Links.Length - 1].position;
            m_Links[m_Links.Length - 1].rotation = Quaternion.LookRotation(m_vCrossed, m_vToTarget.normalized);
        }

        
    }
}
