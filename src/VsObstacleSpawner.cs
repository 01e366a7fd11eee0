/*
 * Holds spawn settings: a prefab, a cycle value from 0.1 to 1 and a bounds box. It also has public
 * progress fields for other code, and draws the bounds when selected.
 */
using UnityEngine;

public class VsObstacleSpawner : MonoBehaviour
{
    public GameObject ObjectToSpawn => _objectToSpawn;
    public Bounds Bounds => _bounds;
    public float _SpawnCycle => _spawnCycle;

    [Range(0.1f, 1)]
    [SerializeField] float _spawnCycle = 1;
    [SerializeField] GameObject _objectToSpawn;
    [SerializeField] Bounds _bounds;
    [SerializeField] BoundVisualizationType _boundVisualization = BoundVisualizationType.Wired;

    [HideInInspector]
    public bool currentlyProcessing;
    [HideInInspector]
    public int lastCellIndex;
    [HideInInspector]
    public int currentCell;
    [HideInInspector]
    public double lastTimeCellProcessed;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        if (_boundVisualization == BoundVisualizationType.Wired)
        {
            // The center is offset by the position only, so the transform's rotation and scale do
            // not affect the drawn box.
            Gizmos.DrawWireCube(transform.position + _bounds.center, _bounds.size);
        }
        else if (_boundVisualization == BoundVisualizationType.Solid)
        {
            Gizmos.DrawCube(transform.position + _bounds.center, _bounds.size);
        }
    }

    private enum BoundVisualizationType
    {
        None,
        Solid,
        Wired
    }
}
