/*
 * Swaps a vehicle's wheel colliders for alternative colliders when it is slow or auto braking, and
 * swaps them back when it moves with auto brakes off. The check runs on a timer with a random
 * first delay, which spreads the checks of many vehicles across frames. SetFree and
 * SetAutobrakesAndStop force one set at once and update AutoBrakes, which later checks then keep.
 */
using UnityEngine;

public class WheelDriftHelper : MonoBehaviour
{
    [SerializeField]
    [Header("Min vel. to switch on alternative colliders")]
    float m_fMinVelocityToUse = 0.2f;
    [SerializeField]
    float m_fCheckInterval = 0.6f;
    [SerializeField]
    float m_fBrakeTorqueOnDeactivation;

    [SerializeField]
    WheelCollider[] m_WheelColliders;
    [SerializeField]
    Collider[] m_AlternativeColliders;

    public bool AutoBrakes { get; set; } = true;

    //Runtime
    Rigidbody m_RB;
    float m_fTimer = 1.0f;

    bool m_bUsingAlts;

    void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
        // The first check falls between 30% and 100% of the interval, which is 0.18 to 0.6 seconds
        // with the default.
        m_fTimer = Random.Range(0.3f * m_fCheckInterval, m_fCheckInterval);
    }

    private void Update()
    {
        m_fTimer -= Time.deltaTime;
        if (m_fTimer <= 0.0f)
        {
            m_fTimer = m_fCheckInterval;
            Refresh();
        }
    }

    void Refresh()
    {
        Vector3 v = m_RB.velocity;

        // The alternative colliders are used whenever AutoBrakes is on, whatever the speed. The
        // wheels return only above the minimum speed with AutoBrakes off.
        if(v.magnitude <= m_fMinVelocityToUse || AutoBrakes == true)
        {
            if (m_bUsingAlts == false)
            {
                m_bUsingAlts = true;
                foreach (var wc in m_WheelColliders)
                {
                    wc.gameObject.SetActive(false);
                }
                foreach (var c in m_AlternativeColliders)
                {
                    c.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            if (m_bUsingAlts == true)
            {
                m_bUsingAlts = false;
                foreach (var wc in m_WheelColliders)
                {
                    wc.gameObject.SetActive(true);
                    wc.motorTorque = 0.001f;
                    wc.brakeTorque = AutoBrakes ? m_fBrakeTorqueOnDeactivation : 0.0f;
                }
                foreach (var c in m_AlternativeColliders)
                {
                    c.gameObject.SetActive(false);
                }
            }
        }
    }

    public void SetFree()
    {
        AutoBrakes = false;
        m_bUsingAlts = false;

        foreach (var wc in m_WheelColliders)
        {
            wc.gameObject.SetActive(true);
            wc.motorTorque = 0.001f;
            // AutoBrakes was just set to false, so the brake torque set here is zero.
            wc.brakeTorque = AutoBrakes ? m_fBrakeTorqueOnDeactivation : 0.0f;
        }
        foreach (var c in m_AlternativeColliders)
        {
            c.gameObject.SetActive(false);
        }
    }

    public void SetAutobrakesAndStop()
    {
        AutoBrakes = true;
        // Marking the alternatives as in use stops the next Refresh from redoing the swap while
        // AutoBrakes stays on.
        m_bUsingAlts = true;

        foreach (var wc in m_WheelColliders)
        {
            wc.gameObject.SetActive(false);
        }
        foreach (var c in m_AlternativeColliders)
        {
            c.gameObject.SetActive(true);
        }
    }
}
