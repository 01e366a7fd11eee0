using UnityEngine;

/// <summary>
/// Tilts the object toward the slope of the ground below it while keeping its heading.
/// </summary>
public class FixedRotationForAnimals : MonoBehaviour
{
    Quaternion smoothTilt;
    private Rigidbody _Rigibody;
    void Start()
    {
        smoothTilt = new Quaternion();
        _Rigibody = GetComponent<Rigidbody>();
    }

    void Update()
    {
        // Cast a ray from current position straight down.
        Ray ray = new Ray(transform.position, Vector3.down);
        // This value is reset on every frame and never read afterwards.
        smoothTilt = Quaternion.identity;
        RaycastHit hit;
        // With nothing hit below, the rotation is left as it is.
        if (Physics.Raycast(ray, out hit))
        {
            Debug.DrawRay(transform.position, Vector3.down);
            var groundNormal = hit.normal;
            // Keep the current facing direction while aligning up with the ground normal.
            var tilt = Quaternion.LookRotation(Vector3.Cross(transform.right, groundNormal), groundNormal);
            // Use Lerp to rotate gameobject from current to target value.
            transform.rotation = Quaternion.Lerp(transform.rotation, tilt, Time.deltaTime * 2);
        }
    }
}
