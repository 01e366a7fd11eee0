/*
 * On start, casts a ray 2 units down from the raycast point against terrain, ignoring triggers,
 * and turns the ramp to face the first hit that is not the ignored collider. With no such hit, it
 * tilts 20 degrees about its local X axis.
 */
using UnityEngine;

public class ShedRamp : MonoBehaviour
{
    [SerializeField]
    private Transform _raycastPoint;

    [SerializeField]
    private Collider _ignoreColl;

    void Start()
    {
        RaycastHit[] visibleTer = Physics.RaycastAll(new Ray(_raycastPoint.position, Vector3.down), 2f,
                Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore);
        bool found = false;

        // RaycastAll returns hits in no guaranteed order, so the first hit is not necessarily the
        // nearest.
        foreach (RaycastHit ray in visibleTer)
        {
            if (ray.collider != _ignoreColl)
            {
                Vector3 dirTar = (ray.point - transform.position).normalized;
                transform.rotation = Quaternion.LookRotation(dirTar, Vector3.up);
                found = true;
                break;
            }            
        }

        if (!found)
        {
            transform.Rotate(new Vector3(20f, 0, 0), Space.Self);
        }
    }
}
