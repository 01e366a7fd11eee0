/*
 * Physics-based mover. Callers set a wanted direction and a walk flag. FixedUpdate pushes the
 * Rigidbody that way and adds drag proportional to velocity. Update turns the transform toward the
 * last non-zero direction and caches the speed for animation. The character registers with
 * BeingManager in Start, and EmitSound forwards sounds to it.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
    public bool m_bLookForInteractions;
    public float m_fMovePower = 100;
    public float m_fMoveDrag = 20;
    public float m_fAgility = 1;
    private Rigidbody m_RB;
    private float m_fSpeed;
    private bool m_bWalk;
    private Vector3 m_vWantedDir = Vector3.zero;
    private Quaternion m_qWantedRot = Quaternion.identity;

    // Start is called before the first frame update
    void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
    }

    void Start()
    {
        BeingManager.GetInstance().Add(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // Agility is the easing rate, so higher values turn faster.
        transform.rotation = Quaternion.Lerp(transform.rotation, m_qWantedRot, Time.smoothDeltaTime* m_fAgility);
        // Magnitude includes vertical velocity, such as falling.
        m_fSpeed = m_RB.velocity.magnitude;
    }

    void FixedUpdate()
    {
        float fWalkScale = 1.0f;
        if (IsWalk())
        {
             // Walking pushes with 40% of the force.
             fWalkScale = 0.4f;
        }

        m_RB.AddForce(m_vWantedDir*m_fMovePower*fWalkScale);
        // Push and drag balance at speed power times scale over drag, whatever the mass: with a
        // unit direction that is 100 over 20, giving 5, or 2 when walking.
        m_RB.AddForce(-m_RB.velocity*m_fMoveDrag);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (gameObject.tag == "Player")
        {
            if (other.name == "InteriorZone")
            {
                Vector3 vSurfaceNormal = (transform.position - other.transform.position).normalized;
                float fDot = Vector3.Dot(vSurfaceNormal, other.transform.forward);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (gameObject.tag == "Player")
        {
            if (other.name == "InteriorZone")
            {
                Vector3 vSurfaceNormal = (transform.position - other.transform.position).normalized;
                float fDot = Vector3.Dot(vSurfaceNormal,other.transform.forward);
            }
        }
    }

    public void EmitSound(string sSoundID, float fPower)
    {
        BeingManager.GetInstance().OnSound(sSoundID, gameObject, fPower);
    }

    /// <summary>
    /// Direction length is not normalized, so a longer vector pushes harder; a zero vector stops
    /// pushing but keeps the previous facing.
    /// </summary>
    public void SetWantedDir(Vector3 v)
    {
        m_vWantedDir = v;
        if (v != Vector3.zero)
        {
            m_qWantedRot = Quaternion.LookRotation(m_vWantedDir, Vector3.up);
        }
    }

    public void SetWalk(bool s)
    {
        m_bWalk = s;
    }

    public float GetSpeed()
    {
        return m_fSpeed;
    }

    public bool IsWalk()
    {
        return m_bWalk;
    }
}
