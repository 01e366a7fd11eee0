/*
 * Logs the name of this object's transform when it is destroyed.
 */
using UnityEngine;

public class DestroyDebug : MonoBehaviour
{
    private void OnDestroy()
    {
        Debug.Log("Object destroyded: " + transform.name);
    }
}
