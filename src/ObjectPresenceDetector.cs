/*
 * Passes every collider that enters or leaves this object's trigger to the OnPlayerEnter and
 * OnPlayerExit delegates when they are set, without filtering by what the collider is.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ObjectPresenceDetector : MonoBehaviour
{
    public CollisionDetector OnPlayerEnter { get; set; }

    public CollisionDetector OnPlayerExit { get; set; }

    private void OnTriggerEnter(Collider other)
    {
        OnPlayerEnter?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        OnPlayerExit?.Invoke(other);
    }

    public delegate void CollisionDetector(Collider coll);
}
