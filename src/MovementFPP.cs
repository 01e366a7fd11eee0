/*
 * Physics-driven first-person walking that the T key toggles on and off. Update samples input and
 * flattens the camera's forward and right onto the ground plane. FixedUpdate turns them into
 * forces, drag and a smoothed body rotation. SetActive hands control between this component with
 * CameraFPP and the InputBasedMovementController plus CameraController pair.
 */
using UnityEngine;

public class MovementFPP : MonoBehaviour
{
    [SerializeField]
    private float m_fMoveForce = 100f;

    [SerializeField]
    private float m_fRunForceMul = 1.5f;

    [SerializeField]
    private float m_fMoveDrag = 20f;

    [SerializeField]
    private CameraFPP m_Cam;

    [SerializeField]
    private PhysicMaterial m_PhysMat_Enabled;

    [SerializeField]
    private PhysicMaterial m_PhysMat_Disabled;

    [SerializeField]
    private float m_fAgility = 3f;

    private Rigidbody m_RB;

    private Collider m_Collider;

    private CameraController m_CC;

    private bool m_bActive = true;

    private Vector3 m_vMovement = Vector3.zero;

    private Vector3 m_vForward = Vector3.forward;

    private Vector3 m_vStrafe = Vector3.right;

    private bool m_bAnyMovement;

    private bool m_bRunning;

    [TextArea(3, 20)]
    public string m_sDebug = "";

    private void Awake()
    {
        this.m_RB = base.GetComponent<Rigidbody>();
        this.m_Collider = base.GetComponent<Collider>();
        this.m_CC = this.m_Cam.GetComponent<CameraController>();
    }

    private void Start()
    {
        // Starts disabled, so CameraFPP stays off and the other controllers keep control until T
        // is pressed.
        this.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            this.SetActive(!this.m_bActive);
        }
        if (!this.m_bActive)
        {
            return;
        }
        this.m_vMovement.x = Input.GetAxis("Horizontal");
        this.m_vMovement.y = 0f;
        this.m_vMovement.z = Input.GetAxis("Vertical");
        this.m_vForward = this.m_Cam.transform.forward;
        // Zeroing y keeps the push horizontal. The vector is not renormalized, but the walking
        // force below is normalized anyway.
        this.m_vForward.y = 0f;
        this.m_vStrafe = this.m_Cam.transform.right;
        this.m_vStrafe.y = 0f;
        this.m_bRunning = Input.GetKey(KeyCode.LeftShift);
        this.m_bAnyMovement = (this.m_vMovement.magnitude > 0.01f);
        // Picks between the two assigned materials depending on whether the axis input exceeds
        // 0.01, and assigns one only when it changes.
        PhysicMaterial physicMaterial = this.m_bAnyMovement ? this.m_PhysMat_Enabled : this.m_PhysMat_Disabled;
        if (this.m_Collider.material != physicMaterial)
        {
            this.m_Collider.material = physicMaterial;
        }
    }

    private void FixedUpdate()
    {
        if (!this.m_bActive)
        {
            return;
        }
        if (this.m_bAnyMovement)
        {
            Vector3 forceVector = this.m_vForward * this.m_vMovement.z + this.m_vStrafe * this.m_vMovement.x;
            this.m_RB.AddForce(forceVector.normalized * this.m_fMoveForce);
            if (this.m_bRunning)
            {
                // Running adds a second push along forward only, scaled by the forward axis. With
                // the defaults and full forward input, this adds 150 times the length of the
                // flattened forward on top of the base 100.
                this.m_RB.AddForce(this.m_vForward * this.m_vMovement.z * this.m_fMoveForce * this.m_fRunForceMul);
            }
        }
        Vector3 horizontalVelocity = this.m_RB.velocity;
        horizontalVelocity.y = 0f;
        // Below 0.1 horizontal speed, x and z velocity are zeroed outright while vertical velocity
        // is kept. Otherwise a drag force opposes horizontal velocity; for example, 2 units/s
        // times 20 gives 40.
        if (horizontalVelocity.magnitude < 0.1f)
        {
            Vector3 velocity = this.m_RB.velocity;
            velocity.z = (velocity.x = 0f);
            this.m_RB.velocity = velocity;
        }
        else
        {
            Vector3 force = -horizontalVelocity * this.m_fMoveDrag;
            this.m_RB.AddForce(force);
        }
        Quaternion targetRotation = Quaternion.LookRotation(this.m_vForward, Vector3.up);
        // Blends toward facing the camera's flat forward by fixedDeltaTime times agility each
        // step; for example, 0.02 * 3 closes 6% of the remaining angle.
        this.m_RB.MoveRotation(Quaternion.Lerp(this.m_RB.rotation, targetRotation, Time.fixedDeltaTime * this.m_fAgility));
    }

    private void SetActive(bool s)
    {
        this.m_bActive = s;
        this.m_Cam.enabled = s;
        base.GetComponent<InputBasedMovementController>().enabled = !s;
        CameraController.Instance.enabled = !s;
    }
}
