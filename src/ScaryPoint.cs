/*
 * Marks a temporary point that frightens animals. Each instance registers itself with the animals
 * manager while enabled and unregisters when disabled or destroyed, and it carries a range and a
 * source type.
 */
using UnityEngine;

public class ScaryPoint : MonoBehaviour
{
    public enum SourceType
    {
        PLAYER,
        TRACTOR,
        NONE
    }

    private AnimalsManager _animalsManager;
    public float Range { get; private set; } = 20f;

    public SourceType Source = SourceType.NONE;

    public static void SpawnScaryPoint(Vector3 pos, float timeLimit, float range, SourceType source = SourceType.NONE)
    {
        GameObject scaryObject = new GameObject("scaryPoint");
        scaryObject.transform.position = pos;

        ScaryPoint scaryPoint = scaryObject.AddComponent<ScaryPoint>();

        scaryPoint.Range = range;
        scaryPoint.Source = source;

        // A negative time limit keeps the point alive until something else destroys it; zero or
        // more schedules DestroyScaryPoint, called by its name.
        if (timeLimit >= 0)
            scaryPoint.Invoke("DestroyScaryPoint", timeLimit);
    }

    private void Start()
    {
        _animalsManager = AnimalsManager.Instance;
    }

    private void DestroyScaryPoint()
    {
        GameObject.Destroy(gameObject);
    }

    private void OnEnable()
    {
        // The manager is fetched here as well as in Start because AddComponent runs OnEnable
        // before Start, so registration needs it right away.
        _animalsManager = AnimalsManager.Instance;

        _animalsManager?.AddScaryPointToList(this);
    }

    private void OnDisable()
    {
        _animalsManager?.RemoveScaryPointFromList(this);
    }

    private void OnDestroy()
    {
        _animalsManager?.RemoveScaryPointFromList(this);
    }
}
