using UnityEngine;

/// <summary>
/// Box overlap probe for the chopping area; starts hidden and is shown only when a check is wanted.
/// </summary>
public class CheckCollision : MonoBehaviour
{
    private void Awake()
    {
        Disable();
    }

    public Collider[] DetectColl()
    {
        // Get the box collider attached to this game object
        BoxCollider boxCollider = GetComponent<BoxCollider>();

        // Get the size and center of the box collider
        Vector3 boxSize = boxCollider.size / 2f;
        // The collider center is local, so it is rotated by the object's rotation and offset by
        // its position to get the world center; scale is not applied.
        Vector3 boxCenter = transform.rotation * boxCollider.center + transform.position;

        // Set up a layer mask that ignores terrain and buildings
        int layerMask = ~LayerMask.GetMask("Terrain", "Building");

        // Perform an overlap box check with the box collider and layer mask
        Collider[] hitColliders = Physics.OverlapBox(boxCenter, boxSize, transform.rotation, layerMask, QueryTriggerInteraction.Ignore);


        return hitColliders; // Return the array of Collider components
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
