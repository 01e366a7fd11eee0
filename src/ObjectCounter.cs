/*
 * Serializable pair of a prefab and an integer count, buildable empty or from both values.
 */
using UnityEngine;

[System.Serializable]
public class ObjectCounter
{
    public GameObject m_Prefab;
    public int m_iCount = 0;

    public ObjectCounter(GameObject prefab, int iCount)
    {
        m_Prefab = prefab;
        m_iCount = iCount;
    }

    public ObjectCounter()
    {
    }
}
