/*
 * Tracks one eating spot of an AnimalFoodContainer: whether an animal has claimed it and whether a
 * placement-layer collider overlaps a box in front of it. IsAvaible needs it both unclaimed and
 * unblocked, MakeTaken claims it, and Reset releases and re-tests it. While the container's debug
 * flag is on, a collider-less cube shows the test box, white when free, black when blocked and red
 * when claimed.
 */
using UnityEngine;

public class PositionToEat
{
    public Transform GetTransform { get { return _transform; } }
    private Transform _transform { get; set; }
    public GameObject Animal { get { return _animal; } }
    private GameObject _animal { get; set; }
    private GameObject _box { get; set; }
    private AnimalFoodContainer _container { get; set; }
    private Pathfinding.NavmeshCut _navMesh { get; set; }
    private Vector2 _collisionBoxSize { get; set; }
    private float _collisionBoxOffsetZ { get; set; }
    private bool _taken { get; set; }
    public bool GetDisabled { get { return _disabled; } }
    private Vector3 _collSize { get; set; }
    /// <summary>
    /// Starts blocked until the first CheckCollision, which the constructor runs.
    /// </summary>
    private bool _disabled { get; set; } = true;



    public PositionToEat(Transform transform, AnimalFoodContainer container, Vector2 collisionBoxSize, float collisionBoxOffsetZ)
    {
        _transform = transform;
        _container = container;
        // The spot's transform must carry a NavmeshCut, which is switched off here.
        _navMesh = transform.GetComponent<Pathfinding.NavmeshCut>();
        _navMesh.enabled = false;
        _collisionBoxSize = collisionBoxSize;
        _collisionBoxOffsetZ = collisionBoxOffsetZ;
        CheckCollision();
    }

    /// <summary>
    /// The box is centred _collisionBoxOffsetZ along the spot's forward axis, uses the spot's
    /// rotation and ignores triggers. An overlap blocks only unclaimed spots, while no overlap
    /// unblocks any spot. Example: size (1, 2) gives half-extents (1, 0.5, 2), a box 2 by 1 by 4
    /// units.
    /// </summary>
    public void CheckCollision()
    {
        _collSize = new Vector3(_collisionBoxSize.x, 0.5f, _collisionBoxSize.y);

        Collider[] colliders = Physics.OverlapBox(_transform.position + ( (_transform.forward) * _collisionBoxOffsetZ ), _collSize, _transform.rotation, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        if (colliders.Length > 0)
        {
            if (!_taken)
                _disabled = true;
        }
        else
        {
            _disabled = false;
        }

        if(_container.IsUpdateDebug)
        {
            if(_box == null)
            {
                _box = GameObject.CreatePrimitive(PrimitiveType.Cube);
                GameObject.Destroy(_box.GetComponent<Collider>());
            }

            Transform boxTransform = _box.transform;
            boxTransform.parent = _transform;
            // OverlapBox takes half-extents, so the debug cube is scaled to twice them to match
            // the tested volume.
            boxTransform.localScale = _collSize * 2;
            boxTransform.localPosition = Vector3.zero;
            boxTransform.rotation = _transform.rotation;

            if (!_taken)
            {
                if (_disabled)
                {
                    ChangeColorOfSphere(Color.black);
                    return;
                }
                ChangeColorOfSphere(Color.white);
            }
        }

    }

    public bool IsAvaible()
    {
        return !_taken && !_disabled;
    }

    public Transform MakeTaken(GameObject animal)
    {
        ChangeColorOfSphere(Color.red);
        _taken = true;
        _animal = animal;
        return _transform;
    }

    public void Reset()
    {
        _animal = null;
        _taken = false;
        CheckCollision();
    }

    /// <summary>
    /// Builds a new material for each change so the colour applies to this cube only.
    /// </summary>
    void ChangeColorOfSphere(Color color)
    {
        if(_container.IsUpdateDebug)
        {
            var rend = _box.GetComponent<MeshRenderer>();
            Material m = new Material(rend.material);
            m.color = color;
            rend.material = m;
        }
    }
}
