/*
 * Copies the rectangle size, center and height of the NavmeshCut on a stored source object onto a
 * new NavmeshCut added to another object.
 */
using UnityEngine;
using Pathfinding;


public class NavmeshCutApplier : MonoBehaviour
{
    GameObject m_Source;
    public void SetNavmeshCutSource(GameObject source)
    {
        m_Source = source;
    }

    public void ApplyNavmeshCut(GameObject go)
    {
        // Without a source, or a source that has no NavmeshCut, nothing is added.
        if (m_Source == null) return;
        NavmeshCut nmcs = m_Source.GetComponent<NavmeshCut>();
        if (nmcs == null) return;

        NavmeshCut nmc = go.AddComponent<NavmeshCut>();

        nmc.rectangleSize = nmcs.rectangleSize;
        nmc.center = nmcs.center;
        nmc.height = nmcs.height;
    }
}
