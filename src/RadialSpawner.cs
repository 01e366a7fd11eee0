/*
 * Scatters a set number of randomly chosen prefabs around the spawner, dropping each onto the
 * terrain and tilting it to the slope with a random spin. It then destroys its own game object, so
 * it acts once, at Start. The setters let other code configure it before Start runs.
 */
using UnityEngine;

public class RadialSpawner : MonoBehaviour
{
    [SerializeField] private GameObject[] _objectsToSpawn;
    [SerializeField] private int _amountOfItems = 2;
    [SerializeField] private float _radius = 2.0f;

    public GameObject[] SetObjectsToSpawn { set { _objectsToSpawn = value; } }
    public int SetAmountOfItems { set { _amountOfItems = value; } }
    public float SetRadius { set { _radius = value; } }

    void Start()
    {
        SpanwObjectsInRadius();
        Destroy(this.gameObject);
    }

    private void SpanwObjectsInRadius()
    {
        // A temporary helper transform combines the slope tilt with a random turn about its own up
        // axis; it is destroyed after the loop.
        GameObject auxGO = new GameObject("Pos creator Handler");

        for (int i = 0; i < _amountOfItems; ++i)
        {
            int rand = Random.Range(0, _objectsToSpawn.Length);
            GameObject item = Instantiate(_objectsToSpawn[rand],DynamicsHolder.Instance.transform);

            // If the ray hits no terrain, the item keeps the placement Instantiate gave it under
            // DynamicsHolder.
            if (Physics.Raycast(new Ray(RandomizePositionInRadius(), Vector3.down), out RaycastHit hit, Mathf.Infinity, Utils.ms_iLayerMask_Terrain))
            {
                Vector3 rot = Quaternion.FromToRotation(Vector3.up, hit.normal).eulerAngles;

                item.transform.position = hit.point;
                auxGO.transform.rotation = Quaternion.Euler(rot);
                auxGO.transform.Rotate(0.0f, Random.Range(0.0f, 360.0f), 0.0f, Space.Self);
                item.transform.rotation = auxGO.transform.rotation;
            }
        }

        Destroy(auxGO);
    }

    /// <summary>
    /// X and Z offsets are drawn independently, so points fill a square of half-width _radius:
    /// radius 2 gives offsets in [-2, 2]. The ray starts at height 1000 and points straight down.
    /// </summary>
    private Vector3 RandomizePositionInRadius()
    {
        float randX = Random.Range(-_radius, _radius);
        float randZ = Random.Range(-_radius, _radius);

        Vector3 resultPos = this.transform.position + new Vector3(randX, 0, randZ);
        resultPos.y = 1000;
        return resultPos;
    }
}
