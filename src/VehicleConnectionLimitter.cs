/*
 * Holds a pulled vehicle's rigidbody in line behind its puller. Enable stores the puller and its
 * connection point and turns on FixedUpdate, and Disable turns it off; Disable runs in Awake and
 * whenever the puller is gone. Once the horizontal angle between the two forwards reaches the
 * limit, each physics step adds a counter torque. For non-horse connections with distance
 * correction on, it also keeps the turn center a set distance from the puller's connection point,
 * fading that distance in over about one second.
 */
using UnityEngine;

public class VehicleConnectionLimitter : MonoBehaviour
{
    [SerializeField]
    Transform m_tTurnCenter;        //The center of the turning circle
    [SerializeField]
    float m_fMaxConnectionAngle = 90.0f;
    [SerializeField]
    float m_fMaxedAngleCounterTorque = 10000.0f;
    [SerializeField]
    bool m_bDistanceCorrection = true;
    [SerializeField]
    float m_fConnectionDistance = 1.0f;

    //Runtime
    Transform m_MyPuller;
    Transform m_tMyPullerConnectionPoint;
    Rigidbody m_RB;
    Rigidbody m_MyPullerRB;
    bool m_bFading;
    float m_fFade;
    bool m_bHorse;

    public int m_iTest;

    [SerializeField]
    float m_fDistanceTolerance = 0.05f;

    Vector3 m_vDistance = Vector3.one;
    float m_fDistance = 1.0f;

    float m_fInitialDistance = 1.0f;
    Vector3 m_vMyFlatForward = Vector3.forward;
    Vector3 m_vMyPullerFlatForward = Vector3.forward;

    public float ConnectionDistance
    {
        get => m_fConnectionDistance;
        set => m_fConnectionDistance = value;
    }

    private void Awake()
    {
        Disable();
    }

    private void FixedUpdate()
    {
        if (m_MyPuller == null)
        {
            Disable();
            return;
        }

        m_vMyFlatForward = transform.forward;
        m_vMyFlatForward.y = 0;

        m_vMyPullerFlatForward = m_MyPuller.forward;
        m_vMyPullerFlatForward.y = 0;

        if (Vector3.Angle(m_vMyFlatForward, m_vMyPullerFlatForward) >= m_fMaxConnectionAngle)
        {
            // The sign of the puller's forward projected on this body's right picks the turn
            // direction; a puller facing right gives +1.
            float torqueDir = Mathf.Sign(Vector3.Dot(m_vMyPullerFlatForward, transform.right));

            m_RB.AddTorque(torqueDir * m_fMaxedAngleCounterTorque * transform.up);
            m_iTest++;
        }
        
        if(m_bHorse == false && m_bDistanceCorrection == true)
        {
            if (m_bFading == true)
            {
                m_fFade += Time.deltaTime;
                if (m_fFade > 1.0f)
                {
                    m_fFade = 1.0f;
                    m_bFading = false;
                }
            }

            DistanceCorrection();
        }

        

        
    }

    private void OnDrawGizmosSelected()
    {
        if(m_tTurnCenter != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(m_tTurnCenter.position, m_fConnectionDistance);
        }
    }

    public void Enable(Transform myPuller, Transform myPullerConenctionPoint, bool bHorse)
    {
        m_MyPuller = myPuller;
        m_tMyPullerConnectionPoint = myPullerConenctionPoint;
        m_RB = GetComponent<Rigidbody>();

        m_MyPullerRB = m_MyPuller.GetComponent<Rigidbody>();

        enabled = true;
        m_bHorse = bHorse;

        if(m_bHorse == false)
        {
            m_bFading = true;
            m_fFade = 0.0f;

            // This is the starting distance that the corrected distance lerps away from as m_fFade
            // rises from 0 to 1.
            m_fInitialDistance = Vector3.Distance(m_tMyPullerConnectionPoint.position, m_tTurnCenter.position);
        }
    }

    public void OverrideFade(float f)
    {
        m_fFade = f;
        m_bFading = false;

        DistanceCorrection();
    }

    public void Disable()
    {
        enabled = false;
    }

    void DistanceCorrection()
    {
        m_vDistance = m_tMyPullerConnectionPoint.position - m_tTurnCenter.position;
        m_fDistance = m_vDistance.magnitude;

        // The target distance moves from the initial value to the configured one with m_fFade. For
        // example, an initial 1.6, a configured 1.0 and a fade of 0.5 give 1.3, so a measured 1.5
        // yields an offset of 0.2.
        float fOffset = m_fDistance - Mathf.Lerp(m_fInitialDistance, m_fConnectionDistance, m_fFade);

        if (Mathf.Abs(fOffset) > m_fDistanceTolerance)
        {
            // A positive offset, meaning too far, moves the body toward the puller's point along
            // the connection line. The body then keeps only the part of the puller's velocity that
            // lies along that line.
            m_RB.MovePosition(transform.position + (m_vDistance.normalized * fOffset));
            m_RB.velocity = Vector3.Project(m_MyPullerRB.velocity, m_vDistance.normalized);
        }
    }
}
