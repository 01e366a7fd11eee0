/*
 * Reports this object's ground footprint to CollisionHeatMapManager as an axis-aligned rectangle
 * carrying a heat value. AddField writes heat 1 through a coroutine, RemoveField writes 0 at once,
 * and OnDestroy calls RemoveField unless SetSkipOnDestroy has set the skip flag. SetDataForHeatmap
 * builds the world-space bounds from position, yaw, scale and the serialized size and offset.
 */
using System.Collections;
using UnityEngine;

public class HeatmapInfoSender : MonoBehaviour
{
    /// <summary>
    /// Taken from the singleton in Start and read by SetDataForHeatmap.
    /// </summary>
    private CollisionHeatMapManager _collHeatMapManager;
    [SerializeField] private Vector2 _size;
    [SerializeField] private Vector2 _offset;
    [TextArea(10, 10)]
    [SerializeField]
    private string _debugString;
    private bool _skipOnDestroy;
    private const bool _debug = false;

    /// <summary>
    /// Needed for editor itembuilder
    /// </summary>
    public bool SetSkipOnDestroy { set => _skipOnDestroy = value; }

    private void Start()
    {
        _collHeatMapManager = CollisionHeatMapManager.Instance;
    }

    /// <summary>
    /// If the manager is still unset, waits one frame before writing the heat data.
    /// </summary>
    private IEnumerator DelayedSetDataForHeatmap(float heatValue)
    {
        if (!_collHeatMapManager)
        {
            yield return 0;
        }

        SetDataForHeatmap(heatValue);
    }

    private void SetDataForHeatmap(float heatValue)
    {
        //Rectangle center
        Vector2 rectCenter = new Vector2(transform.position.x, transform.position.z);

        //Apply rotation to offset
        Vector2 finalOffset = (Vector2)(Quaternion.Euler(0f, 0f, -transform.rotation.eulerAngles.y) * _offset * transform.localScale.x);
        rectCenter += finalOffset;

        //Apply scale to size
        Vector2 size = new Vector2(_size.x * transform.localScale.x, _size.y * transform.localScale.z);

        //calculate rect based on size, center
        Vector2 rectMin = -(size / 2f);
        Vector2 rectMax = size / 2f;

        //Apply rotation to size
        Vector2 rectCorner = (Vector2)(Quaternion.Euler(0f, 0f, -transform.rotation.eulerAngles.y) * new Vector2(rectMax.x, rectMin.y));
        rectMax = (Vector2)(Quaternion.Euler(0f, 0f, -transform.rotation.eulerAngles.y) * rectMax);
        rectMax = new Vector2(Mathf.Max(Mathf.Abs(rectMax.x), Mathf.Abs(rectCorner.x)), Mathf.Max(Mathf.Abs(rectMax.y), Mathf.Abs(rectCorner.y)));
        rectMin = -rectMax;

        //Add rectangle center
        rectMin += rectCenter;
        rectMax += rectCenter;

        //swap if rectMin is greater than rectMax on any axis
        if (rectMin.x > rectMax.x)
        {
            float t = rectMax.x;
            rectMax.x = rectMin.x;
            rectMin.x = t;
        }

        if (rectMin.y > rectMax.y)
        {
            float t = rectMax.y;
            rectMax.y = rectMin.y;
            rectMin.y = t;
        }

        // The manager receives the world-space min and max corners together with the heat value.
        _collHeatMapManager.SetDataFromRectancle(rectMin, rectMax, heatValue);
    }

    public void AddField()
    {
        StartCoroutine(DelayedSetDataForHeatmap(1f));
    }

    public void RemoveField()
    {
        // Writes heat 0 over the rectangle computed from the transform at the time of the call.
        SetDataForHeatmap(0f);
    }

    private void OnDestroy()
    {
        if (!_skipOnDestroy)
        {
            RemoveField();
        }
    }

    /// <summary>
    /// Creates a sphere with no collider as a child of this object, at the given position and
    /// tinted with the given color.
    /// </summary>
    private void SpawnSphereWithColor(Vector3 pos, Color c)
    {
        GameObject o = GameObject.CreatePrimitive(PrimitiveType.Sphere);

        Destroy(o.GetComponent<Collider>());

        o.transform.parent = transform;
        o.transform.position = pos;
        o.GetComponent<MeshRenderer>().material.color = c;
    }
}
