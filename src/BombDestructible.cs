/*
 * Hides a destructible building once and drops its linked stork nest onto the terrain below. Later
 * calls on an inactive building do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombDestructible : MonoBehaviour
{
    [SerializeField] private List<GameObject> _objectsToSpawnAfter = new List<GameObject>();
    [SerializeField] private StorkNest _storkNest;
    public List<GameObject> GetObjectsToSpawn { get => _objectsToSpawnAfter; }

    public void DestroyBuilding()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        gameObject.SetActive(false);

        if (_storkNest == null)
        {
            return;
        }

        // Searches up to 200 units down on the terrain layer, ignoring triggers; on a miss the
        // nest stays where it is.
        if (Physics.Raycast(new Ray(_storkNest.transform.position, Vector3.down),
                            out RaycastHit hit,
                            200f,
                            Utils.ms_iLayerMask_Terrain,
                            QueryTriggerInteraction.Ignore))
        {
            _storkNest.transform.position = hit.point;
        }
    }
}
