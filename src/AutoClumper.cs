/*
 * Merges a loose item into an item stack when it lands on terrain or gets an OnUnfolded call. Each
 * attempt scans colliders within 1.5 units in the order the overlap sphere returns them. The first
 * collider that is an accepting stack or a suitable loose item ends the scan, and the component
 * then removes itself.
 */
using UnityEngine;

public class AutoClumper : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        var ccName = collision.collider.name;
        if (ccName.Contains("Terrain"))
        {
            TryToAutoClump();
        }
    }

    void OnUnfolded()
    {
        TryToAutoClump();
    }

    public void SelfDestruct()
    {
        Destroy(this);
    }

    void TryToAutoClump()
    {
        // Only items that are direct children of the dynamics holder clump; anything parented
        // elsewhere is left alone.
        if (transform.parent == DynamicsHolder.Instance.transform)
        {
            // The sphere also returns this item's own collider, but that is never paired with
            // itself to build a new stack.
            Collider[] hits = Physics.OverlapSphere(transform.position, 1.5f);
            foreach (var collider in hits)
            {
                // The stack component may sit on the hit collider itself or on one of its
                // children, so both are checked.
                DynamicItemStack ClumpTarget = collider.GetComponent<DynamicItemStack>();
                if (ClumpTarget == null)
                {
                    ClumpTarget = collider.GetComponentInChildren<DynamicItemStack>();
                }
                if (ClumpTarget != null && ClumpTarget.CanAcceptItems())
                {
                    // For the same collider, joining an existing stack wins over pairing with a
                    // loose item. Destroy(this) removes only this component, not the item, so the
                    // item never tries to clump again.
                    ClumpTarget.AddItem(GetComponent<Item>(), false);
                    Destroy(this);
                    return;
                }

                Item hitItem = collider.GetComponent<Item>();
                
                bool canStack = hitItem != null &&
                                hitItem.gameObject != gameObject &&
                                hitItem.transform.parent == DynamicsHolder.Instance.transform &&
                                hitItem.tag == "Clumpable";
                
                if (canStack)
                {
                    // Builds a stack from the partner's prefab at this item's position and adds
                    // both items. It then moves the inner stack under the holder, keeping its
                    // world pose, sets IsCopyDone and destroys the instantiated root.
                    var dynamicItemStack = Instantiate(hitItem.ItemData.ItemStackPrefab);
                        dynamicItemStack.transform.position = transform.position;
                        var dynamicItemStackChildren = dynamicItemStack.GetComponentInChildren<DynamicItemStack>(true);
                        dynamicItemStackChildren.AddItem(hitItem, false);
                        dynamicItemStackChildren.AddItem(GetComponent<Item>(), false);
                        dynamicItemStackChildren.transform.SetParent(DynamicsHolder.Instance.transform, true);
                        dynamicItemStack.IsCopyDone = true;
                        Destroy(dynamicItemStack.gameObject);
                        Destroy(this);
                        return;
                }
            }
        }
    }
}
