/*
 * Keeps the Rigidbody reference for a bicycle and starts with its after-fall colliders disabled.
 * Stop zeroes only the linear velocity and leaves angular velocity as it was.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BicycleController : MonoBehaviour
{
    [SerializeField] private LayerMask roadLayerMask;
    [SerializeField] [Range(0f, 90f)] private float maxSteeringAngle = 45f;
    [SerializeField] [Range(0f, 90f)] private float maxTiltAngle = 45f;
    [SerializeField] private WheelRotator frontWheelRotator;
    [SerializeField] private WheelRotator hingeJointFrontWheelRotator;
    [SerializeField] private bool showSpeed = false;

    [SerializeField] private WheelCollider frontWheel;
    [SerializeField] private WheelCollider rearWheel;
    [SerializeField] private Transform frontWheelModel;
    [SerializeField] private Collider[] afterFallColliders;
    
    public System.Action OnFallOver { get; set; }
    
    private Rigidbody rb;
    private float handlebarSmoothFactor;
    private float tiltSmoothedFactor;
    private float lastTimeRandomSteerSet;
    private float randomSteerCooldown;
    private float randomModifier;
    private float predictedMaxVelocity = 8f;
    private float previousFrameVelocity;

    public void Stop()
    {
        rb.velocity = Vector3.zero;
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // RequireComponent normally adds a Rigidbody in the editor; this branch adds one at
        // runtime if none is present.
        if (rb == null)
            rb = gameObject.AddComponent<Rigidbody>();

        // These colliders stay off while the bike is upright.
        foreach (var c in afterFallColliders)
            c.enabled = false;
    }
}
