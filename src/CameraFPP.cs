/*
 * Mouse-look camera for a first-person mode. Update turns the transform from the mouse axes, and
 * LateUpdate then places it at an anchor plus an offset, so the camera follows the anchor after
 * that frame's movement.
 */
using UnityEngine;

public class CameraFPP : MonoBehaviour
{
    [SerializeField]
    private float m_fLookSens = 1f;

    [SerializeField]
    private Transform m_tAnchor;

    [SerializeField]
    private bool m_bInvertY;

    [SerializeField]
    private Vector3 m_vOffset = Vector3.zero;

    private void Start()
    {
    }

    private void Update()
    {
        base.transform.Rotate(Vector3.up * Input.GetAxis("Mouse X") * this.m_fLookSens, Space.World);
        base.transform.Rotate(Vector3.right * Input.GetAxis("Mouse Y") * this.m_fLookSens * (this.m_bInvertY ? 1f : -1f), Space.Self);
        // Re-aiming along the current forward with world up removes any roll that the two
        // rotations build up.
        base.transform.LookAt(base.transform.position + base.transform.forward * 100f, Vector3.up);
    }

    private void LateUpdate()
    {
        // Only the y and z parts of the offset are applied, along the anchor's own up and forward.
        base.transform.position = this.m_tAnchor.position + this.m_tAnchor.up * this.m_vOffset.y + this.m_tAnchor.forward * this.m_vOffset.z;
    }
}
