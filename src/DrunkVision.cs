/*
 * Drives an overlay placed in front of the parent camera that drifts and pulses in opacity with an
 * intensity from 0 to 1. Update eases toward a random target that is re-rolled every interval, and
 * SetIntensity sets the strength and hides the object at zero.
 */
using UnityEngine;

public class DrunkVision : MonoBehaviour
{
    [SerializeField]
    private float m_fMaxFloat = 2f;
    [SerializeField]
    private float m_fFloatSpeed = .15f;
    [SerializeField]
    private float m_fMaxOpacity = .8f;
    [SerializeField]
    private float m_fIntensity = 0f;

    private float m_fDistanceFromCam = 5.9f;  // from testing
    private float m_fSizeMul = 1f;

    private Camera m_Cam;
    private Renderer m_Renderer;

    private Vector4 m_vFloat = Vector4.zero;
    private Vector4 m_vFloatTarget = Vector4.zero;

    private float m_fTimer = 0; 
    private float m_fInterval = 1f;

    private Vector3 m_vScale = Vector3.one;

    private void Awake()
    {
        m_Renderer = GetComponent<Renderer>();
        // The per-object material copy keeps the "_Fade" changes off the shared asset.
        m_Renderer.material = new Material(m_Renderer.sharedMaterial);
        Init();
        SetIntensity(m_fIntensity);
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame closes a fraction of the remaining gap, scaled by intensity, so the motion
        // eases out instead of snapping to the target.
        m_vFloat = Vector4.Lerp(m_vFloat, m_vFloatTarget, Time.smoothDeltaTime * m_fFloatSpeed * m_fIntensity);

        m_fTimer += Time.deltaTime;
        if (m_fTimer >= m_fInterval)
        {
            m_fTimer = 0;
            m_vFloatTarget.x = Random.Range(-1f, 1f) * m_fIntensity * m_fMaxFloat;
            m_vFloatTarget.y = Random.Range(-1f, 1f) * m_fIntensity * m_fMaxFloat;
            // w is an opacity multiplier from 0.4 to 1, applied to "_Fade" below.
            m_vFloatTarget.w = Random.Range(.4f, 1f);
        }
        
        // position
        transform.localPosition = new Vector3(m_vFloat.x, m_vFloat.y, m_fDistanceFromCam);

        //opacity
        m_Renderer.material.SetFloat("_Fade", m_fIntensity * m_fMaxOpacity * m_vFloat.w);
    }

    private void OnEnable()
    {
        Init();
    }

    private void Init()
    {
        m_Cam = this.GetComponentInParent<Camera>();

        float ratio = m_Cam.aspect;

        transform.localPosition = Vector3.forward * m_fDistanceFromCam;

        // Scaling x by the camera aspect keeps the quad's width in proportion to the view, for
        // example 1.78 for a 16:9 camera.
        m_vScale = new Vector3(ratio, 1f,1f) * m_fSizeMul;
        transform.localScale = m_vScale;

        m_vFloatTarget.w = m_vFloat.w = 1f;
        m_vFloatTarget.z = m_vFloat.z = 1f;
    }

    public void SetIntensity(float fI)
    {
        m_fIntensity = Mathf.Clamp01(fI);

        if(m_fIntensity > 0)
        {
            m_Renderer.material.SetFloat("_Fade", m_fIntensity * m_fMaxOpacity);
            // Higher intensity re-rolls targets more often: 0.5 gives a 3 second interval and 1
            // gives 2 seconds.
            m_fInterval = Mathf.Lerp(4f, 2f, m_fIntensity);
        }

        // Deactivating at zero stops Update. Reactivation runs OnEnable, which runs Init again.
        gameObject.SetActive(m_fIntensity > 0f);
    }

   
}
