/*
 * While the middle mouse button is held, raycasts from the mouse into the ground layers and adds
 * vegetation instances to the scene's persistent vegetation storage at the hit points. A new plant
 * is only placed once the hit point is more than _minDistance from the previous placement, so
 * dragging lays out a spaced trail. If Start finds no storage, Update does nothing for the rest of
 * this object's life.
 */
using UnityEngine;
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.Vegetation.PersistentStorage;

public class PlantSpawner : MonoBehaviour
{
    [SerializeField] private GameObject _plantPrefab;
    [SerializeField] private string _vegetationItemId = "07b0c024-7927-463d-bafe-3921bb9c8fde";
    [SerializeField] private float _rayMaxDistance = 100f;
    [SerializeField] private LayerMask _groundLayerMask;
    [SerializeField] private bool _useBrush = true;
    [SerializeField] private float _minDistance = 2f;

    private PersistentVegetationStorage _persistentVegetationStorage;
    /// <summary>
    /// Starts at infinity so the first hit is always farther than _minDistance and spawns.
    /// </summary>
    private Vector3 _lastSpawnPosition = Vector3.positiveInfinity;

    private void Start()
    {
        _persistentVegetationStorage = FindObjectOfType<PersistentVegetationStorage>();

        // Only logs; Update then returns early every frame.
        if (!_persistentVegetationStorage)
        {
            Debug.Log("No " + typeof(PersistentVegetationStorage) + " found in scene");
            return;
        }
    }

    private void Update()
    {
        if (!_persistentVegetationStorage)
            return;

        // Checked every frame while held, so a drag keeps placing plants.
        if (Input.GetMouseButton(2)) // Middle mouse button
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // The ray is limited to 1000 units and to _groundLayerMask.
            if (Physics.Raycast(ray, out hit, 1000f, _groundLayerMask))
            {
                // For example, with _minDistance 2, a hit 1.5 units from the last plant is ignored
                // and one 2.5 units away spawns.
                if (Vector3.Distance(hit.point, _lastSpawnPosition) > _minDistance)
                {
                    TrySpawnPlant(hit.point);
                    _lastSpawnPosition = hit.point;
                }
            }
        }
    }

    /// <summary>
    /// Nothing here updates _lastSpawnPosition; Update records it after each call so the
    /// spacing test measures from the latest instance.
    /// </summary>
    private void TrySpawnPlant(Vector3 position)
    {
        // Add vegetation data
        _persistentVegetationStorage.AddVegetationItemInstance(
            _vegetationItemId,
            position,
            Vector3.one,
            Quaternion.identity,
            false, // EditorOnly
            1, // DistributionType
            1f, // Density
            true // BatchUpdate
        );

        Debug.Log("Tried Add Plant");
    }
}
