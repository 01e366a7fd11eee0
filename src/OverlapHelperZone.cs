/*
 * On request returns every collider, triggers included, on all layers within _radius of this
 * object, and draws that sphere in red when the object is selected in the editor.
 */
using UnityEngine;

public class OverlapHelperZone : MonoBehaviour
{
    [SerializeField] float _radius = 10f;

    public Collider[] GetColliders()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, _radius, -1, QueryTriggerInteraction.Collide);

        return hitColliders;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, _radius);
    }
}
