/*
 * Spins a wheel mesh each frame from its WheelCollider's rpm, but only once the bike reports that
 * it is initialized.
 */
using UnityEngine;

public class WheelRotator : MonoBehaviour
{
    [HideInInspector] public Vector3 rotateAxis = new Vector3(1f, 0, 0f);

    [SerializeField] private Rigidbody bikeRigidbody; 
    [SerializeField] private float maxRotatingSpeed = 2f;

    [SerializeField] private WheelCollider m_WheelCollider;

    [SerializeField] private Bike _bike;

    private float t;             
    private float currentRotatingSpeed;



    void Update()       
    {
        if (_bike.IsInitialized())
        {
            // The angle step grows with rpm and smoothed frame time and shrinks as the wheel
            // radius grows.
            transform.Rotate(rotateAxis * m_WheelCollider.rpm * Time.smoothDeltaTime / (m_WheelCollider.radius));
        }
    }
}
