using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tree branch that either scatters branch pickups on terrain or gives branches straight to the
/// player.
/// </summary>
public class BranchOnTree : MonoBehaviour, IInteractive
{
    /// <summary>
    /// Layer 11 only, so rays pass through anything that is not terrain.
    /// </summary>
    private int _terrainLayer = (1 << 11);

    [SerializeField] private GameObject _branchPrefab;
    [SerializeField] private GameObject _particlePrefab;

    private void Awake()
    {
        // Forces layer 20 regardless of the prefab setting.
        gameObject.layer = 20;
    }

    public void GetInteractions(List<Interaction> list)
    {
    }

    /// <summary>
    /// Spawns branches on the ground or on high things like balcony or tables.
    /// If there is water pr something that is not terrain, it won;t be spawned here.
    /// </summary>
    public void SpawnBranchOnGround()
    {
        int branchCount = 3;

        Instantiate(_particlePrefab).transform.position = transform.position;

        float range = 2f;

        Ray ray = new Ray() { direction = Vector3.down };

        for (int i = 0; i < branchCount; i++)
        {
            Vector3 origin = transform.position;
            // Casts from y 500 down 550 units, so terrain between 500 and -50 is found.
            origin.y = 500f;

            var x = Random.Range(-range, range);
            var z = Random.Range(-range, range);

            ray.origin = origin + new Vector3(x, 0f, z);

            // A missed ray spawns nothing, so fewer than 3 branches can appear.
            if (Physics.Raycast(ray, out RaycastHit hit, 550f, _terrainLayer))
            {
                float rotation = Random.Range(-180f, 180f);
                GameObject branches = GameObject.Instantiate(_branchPrefab, DynamicsHolder.Instance.transform);
                branches.transform.position = hit.point;
                branches.transform.Rotate(new Vector3(0f, rotation, 0f), Space.World);

                // Spawned branches need TimePeriodTimeout, otherwise this throws.
                branches.GetComponent<TimePeriodTimeout>().Activate();
            }
        }
    }

    /// <summary>
    /// Removes 3 branches and puts them into the players inventory.
    /// </summary>
    public void PutBranchesIntoInventory()
    {
        int branchCount = 3;

        Instantiate(_particlePrefab).transform.position = transform.position;

        // Uses the prefab's item data, so the prefab must carry an Item.
        ItemData branchItemData = _branchPrefab.GetComponent<Item>().ItemData;

        Player.Instance.Inventory.AddItemsToInventory(branchItemData, branchCount);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(branchItemData.Icon, branchCount, true);
    }
}
