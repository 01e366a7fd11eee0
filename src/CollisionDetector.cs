/*
 * Passes this object's trigger enter and exit events, with the other collider, to optional
 * callbacks; an event with no callback set is ignored.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour {
    public System.Action<Collider> OnCollisionEnter;
    public System.Action<Collider> OnCollisionExit; 

    private void OnTriggerEnter(Collider collider)
    {
        if (OnCollisionEnter != null)
            OnCollisionEnter(collider);

    }

    private void OnTriggerExit(Collider collider)
    {
        if (OnCollisionExit != null)
            OnCollisionExit(collider);
    }

}
