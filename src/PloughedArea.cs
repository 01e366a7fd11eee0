/*
 * Clears vegetation under a ploughed patch and removes the patch after a set time. Start finds the
 * scene's vegetation system and persistent storage, then erases once. Each collider swept by a
 * downward sphere of _radius is masked if it is a vegetation instance, and it may be replaced by a
 * physical copy that is pushed away. Finally, every vegetation item type is removed from storage
 * within _radius of the patch centre. The lifetime clock restarts each time the object is enabled.
 */
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using AwesomeTechnologies.Vegetation;
using UnityEngine;
using AwesomeTechnologies.Vegetation.Masks;

public class PloughedArea : MonoBehaviour
{
    [SerializeField] float _lifeTime = 100;

    [SerializeField] float _radius = 2.5f;
    [SerializeField] float _explosionForce = 1000f;
    [SerializeField] bool _explodeOnAwake = false;
    [SerializeField] bool _spawnRemovedTrees;
    [SerializeField] bool _alignToOtherPloughedAreas = true;

    private AwesomeTechnologies.VegetationSystem.VegetationSystemPro _vegetationSystemPro;
    private AwesomeTechnologies.Vegetation.PersistentStorage.PersistentVegetationStorage _persistentVegetationStorage;

    private float timeOfLifeStart;

    private void OnEnable()
    {
        timeOfLifeStart = Time.time;
    }

    private void Start()
    {
        _vegetationSystemPro = FindObjectOfType<VegetationSystemPro>();
        _persistentVegetationStorage = FindObjectOfType<PersistentVegetationStorage>();
        EraseAllFoliageWithinTrigger();
    }
    private void Update()
    {
        // Time is measured from the last OnEnable, not from Start.
        if (Time.time - timeOfLifeStart > _lifeTime)
        {
            Destroy(gameObject);
        }
    }

    private void EraseAllFoliageWithinTrigger()
    {
        var colliders = Physics.SphereCastAll(transform.position, _radius, Vector3.down);

        foreach (var collider in colliders)
        {
            var colliderGameObject = collider.collider.gameObject;
            var vegetationItem = colliderGameObject.GetComponent<VegetationItemInstanceInfo>();
            Rigidbody rb = null;
            if (vegetationItem)
            {
                // Each vegetation hit gets its own mask object, placed at the item's position and
                // bound to that instance.
                GameObject itemMaskObject = new GameObject();
                itemMaskObject.name = "VegetationItemMask - " + colliderGameObject.name;
                itemMaskObject.transform.position = vegetationItem.Position;

                VegetationItemMask vegetationItemMask = itemMaskObject.AddComponent<VegetationItemMask>();
                vegetationItemMask.SetVegetationItemInstanceInfo(vegetationItem);
            }

            if (_spawnRemovedTrees)
            {
                if (vegetationItem)
                {
                    var go = Instantiate(
                        _vegetationSystemPro.GetVegetationItemInfo(vegetationItem.VegetationItemID).VegetationPrefab,
                        vegetationItem.Position,
                        vegetationItem.Rotation);
                    go.transform.localScale = vegetationItem.Scale;
                    // The stored instance is removed within 0.1 units of its position, so only the
                    // copied item goes; the copy gets a Rigidbody if its prefab lacks one.
                    _persistentVegetationStorage.RemoveVegetationItemInstance(vegetationItem.VegetationItemID, vegetationItem.Position, 0.1f);

                    rb = go.GetComponent<Rigidbody>();
                    if (rb == null)
                        rb = go.AddComponent<Rigidbody>();
                }
                else
                {
                    // Non-vegetation hits use their own Rigidbody, if they have one.
                    rb = collider.collider.GetComponent<Rigidbody>();
                }

                // Both flags must be set for anything to be thrown.
                if (rb && _explodeOnAwake)
                {
                    rb.mass = 200;
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    // Mass 200 and gravity make the bodies fall after the push. The upwards
                    // modifier reuses the force value, which moves the apparent explosion centre
                    // that far below the patch, so the push points mostly upward.
                    rb.AddExplosionForce(_explosionForce, transform.position, _radius, _explosionForce, ForceMode.Impulse);

                }
            }
        }

        // This pass removes every item type of every package within _radius of the patch centre,
        // whatever the sphere sweep found.
        foreach (var vegetationPackagePro in _vegetationSystemPro.VegetationPackageProList)
        {
            foreach (VegetationItemInfoPro item in vegetationPackagePro.VegetationInfoList)
            {
                _persistentVegetationStorage.RemoveVegetationItemInstance(item.VegetationItemID, transform.position, _radius);
            }
        }


    }

    private void AlignTo(PloughedArea other, int directionIndex)
    {
        // Copies the other patch's facing, then places this one a full diameter away (2 * _radius,
        // which is 5 units at the default 2.5) along the other's forward or right axis: 0 behind,
        // 1 ahead, 2 to its left, 3 to its right. Any other index changes only the facing.
        transform.forward = other.transform.forward;
        switch (directionIndex)
        {
            case 0:
                transform.position = other.transform.position - (other.transform.forward * 2 * _radius);
                Debug.Log("Align, other forward");
                return;
            case 1:
                transform.position = other.transform.position + (other.transform.forward * 2 * _radius);
                Debug.Log("Align, other backward");
                return;
            case 2:
                transform.position = other.transform.position - (other.transform.right * 2 * _radius);
                Debug.Log("Align, other on right");
                return;
            case 3:
                transform.position = other.transform.position + (other.transform.right * 2 * _radius);
                Debug.Log("Align, other on left");
                return;
        }
    }
}
