/*
 * Moves a Rigidbody from held keys. Update turns each key pair into a value of -1, 0 or 1 per
 * axis. FixedUpdate applies those values as force along the object's own forward and right axes,
 * and as torque about world up.
 */
using UnityEngine;


public class PhysicalControl : MonoBehaviour
{
    [SerializeField] float m_fForceMul = 1f;
    [SerializeField] float m_fTorqueMul = 1f;

    [SerializeField] KeyCode m_KeyForward = KeyCode.Y;
    [SerializeField] KeyCode m_KeyBackward = KeyCode.H;
    [SerializeField] KeyCode m_KeyLeft = KeyCode.G;
    [SerializeField] KeyCode m_KeyRight = KeyCode.J;

    [SerializeField] KeyCode m_KeyRotateLeft = KeyCode.T;
    [SerializeField] KeyCode m_KeyRotateRight = KeyCode.U;

    Rigidbody m_RB;

    Vector3 m_vMovement = Vector3.zero;
    Vector3 m_vTorque = Vector3.zero;


    private void Awake()
    {
        m_RB = (Rigidbody)GetComponent(typeof(Rigidbody));
    }
   
    void Update()
    {
        // Process input
        if (Input.GetKey(m_KeyForward))
            m_vMovement.z = 1f;
        else if (Input.GetKey(m_KeyBackward))
            m_vMovement.z = -1f;
        else
            m_vMovement.z = 0f;

        // When both keys of a pair are held, the first one checked wins; here that is left.
        if (Input.GetKey(m_KeyLeft))
            m_vMovement.x = -1f;
        else if (Input.GetKey(m_KeyRight))
            m_vMovement.x = 1f;
        else
            m_vMovement.x = 0f;

        if (Input.GetKey(m_KeyRotateLeft))
            m_vTorque.y = -1f;
        else if (Input.GetKey(m_KeyRotateRight))
            m_vTorque.y = 1f;
        else
            m_vTorque.y = 0f;
    }

    private void FixedUpdate()
    {
        // Scaling by mass cancels the mass in the resulting acceleration, so m_fForceMul acts as
        // an acceleration and bodies of any mass respond alike.
        m_RB.AddForce(transform.forward * m_vMovement.z * m_fForceMul * m_RB.mass);
        m_RB.AddForce(transform.right * m_vMovement.x * m_fForceMul * m_RB.mass);

        m_RB.AddTorque(Vector3.up * m_vTorque.y * m_fTorqueMul* m_RB.mass);
    }
}
