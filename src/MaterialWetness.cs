/*
 * Sets one float property on a material by blending between a dry and a wet value according to a
 * wetness amount.
 */
using UnityEngine;


public class MaterialWetness : MonoBehaviour
{
    [SerializeField] Material m_Material;
    [SerializeField] string m_sPropertyName = "";
    [SerializeField] float m_fDrySmoothness = .2f;
    [SerializeField] float m_fWetSmoothness = .8f;
    float m_fOriginalValue = .2f;



    public void SetWetness(float fWetness)
    {
        // Mathf.Lerp clamps fWetness to 0..1, so with the defaults a wetness of 0.5 writes 0.5 and
        // a wetness of 2 writes 0.8.
        m_Material.SetFloat(m_sPropertyName, Mathf.Lerp(m_fDrySmoothness, m_fWetSmoothness, fWetness));
    }
}
