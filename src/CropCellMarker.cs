/*
 * Snaps a marker to a crop-grid cell and tints it to show whether that cell is acceptable. Both
 * SetAt overloads store the cell indices in X and Z and move the transform to that cell plus
 * CropCell.ms_vWorldOffset. SetOk swaps the shared material on every listed renderer.
 */
using UnityEngine;

public class CropCellMarker : MonoBehaviour
{
    [Tooltip("Those renderers will change colors according to ok/not ok")]
    [SerializeField]
    private Renderer[] m_Renderers;
    [SerializeField]
    private Material m_MaterialOK;
    [SerializeField]
    private Material m_MaterialError;
    private bool m_bOk = true;

    public int X { get; set; }
    public int Z { get; set; }

    public void SetAt(Vector3 vPoint)
    {
        // The point is turned into cell indices and back again, so the marker sits on its cell
        // rather than at the exact point, and only the height is kept as given.
        X = CropCell.ToIntX(vPoint.x);
        Z = CropCell.ToIntZ(vPoint.z);
        
        transform.position = new Vector3(CropCell.ToFloat(X), vPoint.y, CropCell.ToFloat(Z)) 
            + CropCell.ms_vWorldOffset;
    }

    public void SetAt(int x, int z, float fHeight)
    {
        X = x;
        Z = z;

        transform.position = new Vector3(CropCell.ToFloat(X), fHeight, CropCell.ToFloat(Z)) 
            + CropCell.ms_vWorldOffset;
    }

    public void SetOk(bool b)
    {
        // m_bOk starts true, so a first SetOk(true) changes nothing and the renderers keep their
        // current materials.
        if (m_bOk == b)
            return;

        m_bOk = b;

        foreach (Renderer r in m_Renderers)
            r.sharedMaterial = m_bOk ? m_MaterialOK : m_MaterialError;
    }

    public void SetVisible(bool s)
    {
        gameObject.SetActive(s);
    }
    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }
}
