/*
 * When this object is destroyed, it also destroys its parent GameObject, so it needs a parent.
 */
using UnityEngine;

public class ParticleParentDestroy : MonoBehaviour
{
    private void OnDestroy()
    {
        Destroy(transform.parent.gameObject);
    }
}
