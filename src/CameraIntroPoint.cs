/*
 * One stop in a camera intro. Set snaps the camera to this point's pose and restarts the timer.
 * UpdateNow is then called each frame; it can drift the camera along this point's own axes and
 * ease the field of view toward a target. It reports true once the duration has passed, and it
 * depends on Set having supplied the camera.
 */
using UnityEngine;

public class CameraIntroPoint : MonoBehaviour
{
    [SerializeField] private bool   m_bApplyFOV;
    [SerializeField] private float  m_fDuration = 4.0f;
    [SerializeField] private float  m_fTargetFOV = 50.0f;
    [SerializeField] private float  m_fFOVRate = 10.0f;

    [SerializeField] private bool   m_bApplyMovement;
    [SerializeField] private Vector3 m_vLocalMovement = Vector3.zero;

    private Camera  m_Camera;
    private float m_fTimer;
    public bool UpdateNow()
    {
        if (m_bApplyMovement)
        {
            // m_vLocalMovement is a speed in units per second along this point's right, up and
            // forward axes, not the camera's.
            m_Camera.transform.position += transform.right * m_vLocalMovement.x * Time.smoothDeltaTime;
            m_Camera.transform.position += transform.up * m_vLocalMovement.y * Time.smoothDeltaTime;
            m_Camera.transform.position += transform.forward * m_vLocalMovement.z * Time.smoothDeltaTime;
        }
        if (m_bApplyFOV)
        {
            // Changes by at most rate times delta per frame, so going from 60 to 50 at 10 per
            // second takes about one second.
            m_Camera.fieldOfView = Mathf.MoveTowards(m_Camera.fieldOfView, m_fTargetFOV, Time.smoothDeltaTime * m_fFOVRate);
        }   
        // Set resets the timer, so each use of this point runs for the full duration.
        m_fTimer += Time.deltaTime;
        return m_fTimer >= m_fDuration;
    }

    public void Set(Camera cam)
    {
        m_Camera = cam;
        m_fTimer = 0.0f;
        m_Camera.transform.position = transform.position;
        m_Camera.transform.rotation = transform.rotation;    
    }

}
