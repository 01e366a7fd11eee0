/*
 * Shows a dot and a ring. The ring scales with a radius, and both parts switch between OK and
 * error materials.
 */
using UnityEngine;

public class RingMarker : MonoBehaviour
{
    [SerializeField]
    private GameObject m_Point;
    [SerializeField]
    private GameObject m_Ring;
    [SerializeField]
    private Material[] m_DotMaterials;
    [SerializeField]
    private Material[] m_RingMaterials;
    private float m_fRadius = 1f;
    private bool m_bOk = true;

    public void SetRadius(float fRadius)
    {
        m_fRadius = fRadius;
        // The radius becomes a uniform local scale on the ring, so its final size also depends on
        // the ring model itself.
        m_Ring.transform.localScale = Vector3.one * m_fRadius;
    }

    public void SetOk(bool b)
    {
        if (m_bOk == b)
            return;

        m_bOk = b;

        // In each material array, index 0 is the OK material and index 1 the error material, so
        // both arrays need at least two entries.
        m_Point.GetComponent<Renderer>().sharedMaterial = m_bOk ? m_DotMaterials[0] : m_DotMaterials[1];
        m_Ring.GetComponent<Renderer>().sharedMaterial = m_bOk ? m_RingMaterials[0] : m_RingMaterials[1];
    }

    public void SetVisible(bool b)
    {
        if (gameObject.activeSelf != b)
            gameObject.SetActive(b);
    }
    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }
}
