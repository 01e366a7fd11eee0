/*
 * Eases the Light on this object toward a darker intensity while the post-processing manager
 * reports darkness, and back toward its starting intensity otherwise.
 */
using UnityEngine;

public class AutoAddLight : MonoBehaviour
{
    [SerializeField]private float m_fDarkIntensity = 0.4f;
    Light m_Light = null;
    float m_fDefaultIntensity = 0.2f;

    private void Awake()
    {
        m_Light = GetComponent<Light>();
        m_fDefaultIntensity = m_Light.intensity;
    }

    private void Update()
    {
        if (IsDark())
        {
            // The lerp factor is a small fraction of the frame time, so intensity drifts toward
            // the target over many seconds.
            m_Light.intensity = Mathf.Lerp(m_Light.intensity, m_fDarkIntensity, Time.smoothDeltaTime * 0.2f);
        }
        else
        {
            m_Light.intensity = Mathf.Lerp(m_Light.intensity, m_fDefaultIntensity, Time.smoothDeltaTime * 0.2f);
        }
    }

    bool IsDark()
    {
        return PostProcessingManager.ms_Instance.IsDark();
    }
}
