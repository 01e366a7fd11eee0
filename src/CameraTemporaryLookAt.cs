/*
 * Briefly takes over the camera to face a point. Init disables CameraController and records the
 * start and target directions, so it must run before the first Update. Update then turns the
 * camera over about half a second, re-enables the controller and removes this component.
 */
using UnityEngine;


public class CameraTemporaryLookAt : MonoBehaviour
{
    CameraController        m_CC;
    Vector3                 m_vTargetDir = Vector3.forward;
    Vector3                 m_vStartDir =  Vector3.forward;
    float                   m_fFade;

    public void Init(Vector3 vLookAt)
    {
        m_CC = CameraController.Instance;
        m_CC.enabled = false;
        m_vTargetDir = (vLookAt - m_CC.transform.position).normalized;
        m_vStartDir = m_CC.transform.forward;       
        m_fFade = 0.0f;
        
    }
    void Update()
    {
        // At rate 2 per second the fade passes 1 after roughly 0.5 s, and the clamp keeps the
        // final frame exactly on the target direction.
        m_fFade += Time.smoothDeltaTime * 2.0f;
        m_CC.transform.forward = Vector3.Lerp(m_vStartDir, m_vTargetDir, Mathf.Clamp01(m_fFade));
        if( m_fFade > 1.0f )
        {
            m_CC.enabled = true;
            Destroy(this);
        }
    }
    
}
