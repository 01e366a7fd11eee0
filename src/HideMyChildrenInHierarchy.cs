/*
 * Hides the direct children present at Awake from the Hierarchy window; grandchildren and children
 * added later are left visible.
 */
using UnityEngine;

public class HideMyChildrenInHierarchy : MonoBehaviour
{
    private void Awake()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).hideFlags = HideFlags.HideInHierarchy;
        }
    }
}
