/*
 * Implements a placeable ladder. Near the player, it offers a climb interaction and a take
 * interaction. Each frame it updates its navmesh cut and climb flag from how steep and how still
 * it is. Area logic can freeze it by making its rigidbody kinematic. AlignToground lowers two
 * ground helper colliders toward the terrain beneath each of them. The save interface carries no
 * extra data: only a save ID is requested from SaveFileManager.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class Ladder : MonoBehaviour, IInteractive, ISaveObject, IAreaSustainObject
{
    private Rigidbody _rigidBody;

    [SerializeField] private GameObject _ladderDetectorPrefab;
    [SerializeField] private Transform _startPoint;
    [SerializeField] private Transform _endPoint;
    [SerializeField] private Transform _posLadder;
    private NavmeshCut _navMeshCut;
    /// <summary>
    /// Player distance, in world units, within which interactions are offered.
    /// </summary>
    private float _requiredDistance { get; set; } = 3;

    [SerializeField] private Transform _lowestPlayerTransform;
    [SerializeField] private Transform _highestPlayerTransform;

    [SerializeField] private Collider _groundLeftColl;
    [SerializeField] private Collider _groundRightColl;

    public bool LadderActive = true;

    /// <summary>
    /// Writable through SetClimbing, but CheckIfClimbAble overwrites it every Update.
    /// </summary>
    private bool _climbing;
    private bool _isColliding;
    private bool _goCollision;
    /// <summary>
    /// Local height each ground helper collider is reset to before being lowered.
    /// </summary>
    private float _startYCollGroundHelper = 0.5f;

    public GameObject LadderDetectorPrefab { get { return _ladderDetectorPrefab; } }
    public Transform Bottom { get { return _startPoint; } }
    public Transform Top { get { return _endPoint; } }
    public Transform PosLadder { get { return _posLadder; } }
    public Transform LowestPlayerTransform { get { return _lowestPlayerTransform; } }
    public Transform HighestPlayerTransform { get { return _highestPlayerTransform; } }

    private const float TimerCollision = 1.0f;
    /// <summary>
    /// Reset to TimerCollision (1) at Start and by ResetTimerCollision.
    /// </summary>
    public float TimeLeftCollsion;

    #region SaveObject
    public int SaveID { get; set; }
    #endregion

    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public bool SetClimbing
    {
        set { _climbing = value; }
    }

    public bool SetIsColliding
    {
        set { _isColliding = value; }
    }

    public bool SetGoCollision
    {
        set { _goCollision = value; }
    }

    private void Awake()
    {
        _navMeshCut = GetComponent<NavmeshCut>();
        _rigidBody = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        TimeLeftCollsion = TimerCollision;
    }
    public void GetInteractions(List<Interaction> list)
    {
        if (LadderActive)
        {
            // Any of the three ladder points within 3 units is enough; taking is always offered
            // while active, climbing only when the ladder currently counts as climbable.
            if (Vector3.Distance(Player.Instance.transform.position, _posLadder.position) < _requiredDistance ||
                Vector3.Distance(Player.Instance.transform.position, _endPoint.position) < _requiredDistance ||
                Vector3.Distance(Player.Instance.transform.position, _startPoint.position) < _requiredDistance)
            {
                if (_climbing)
                {
                    list.Add(new Interaction("Climb", typeof(ClimbLadderActivity), gameObject));
                }
                list.Add(new Interaction("Take ladder", typeof(TakeLadderActivity), gameObject));
            }
        }
    }

    private void Update()
    {
        CheckIfClimbAble();
    }

    public void EnableColliders(bool v)
    {
        foreach (Collider coll in GetComponents<Collider>())
        {
            coll.enabled = v;
        }
    }

    public void AlignToground()
    {
        // vars
        Transform leftGroundColl = _groundLeftColl.transform;
        Transform rightGroundColl = _groundRightColl.transform;

        // reset colliders pos
        leftGroundColl.localPosition = new Vector3(leftGroundColl.localPosition.x, _startYCollGroundHelper, leftGroundColl.localPosition.z);
        rightGroundColl.localPosition = new Vector3(rightGroundColl.localPosition.x, _startYCollGroundHelper, rightGroundColl.localPosition.z);

        // get distance to ground for both coll
        float distLeft = DistToGroundColl(leftGroundColl);
        float distRight = DistToGroundColl(rightGroundColl);

        // convert to negative values if coll is under
        float yTransformLeft = distLeft - _startYCollGroundHelper;
        float yTransformRight = distRight - _startYCollGroundHelper;

        // clamp the offsets
        yTransformLeft = Mathf.Clamp01(yTransformLeft);
        yTransformRight = Mathf.Clamp01(yTransformRight);

        // change the coll pos in Y
        leftGroundColl.localPosition = leftGroundColl.localPosition - new Vector3(0, yTransformLeft, 0);
        rightGroundColl.localPosition = rightGroundColl.localPosition - new Vector3(0, yTransformRight, 0);
    }

    private float DistToGroundColl(Transform t)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(t.position, -t.up), out hit, 0.7f, Utils.ms_iLayerMask_Terrain))
        {
            return hit.distance;
        }
        else
        {
            return float.PositiveInfinity;
        }
    }

    public void ResetTimerCollision()
    {
        TimeLeftCollsion = TimerCollision;
    }

    private void CheckIfClimbAble()
    {
        // Climbable when the vertical span exceeds half the Top-to-Bottom length, i.e. steeper
        // than 30 degrees; a span of 2 over a length of 3 passes because 2 > 1.5.
        if (Mathf.Abs(Top.position.y - Bottom.position.y) > Vector3.Distance(Top.position, Bottom.position) / 2)
        {
            _navMeshCut.enabled = true;
            _climbing = true;
        }
        else
        {
            _navMeshCut.enabled = false;
            _climbing = false;
        }

        // Any rigidbody speed above 0.05 disables climbing even on a steep ladder.
        if (_rigidBody.velocity.magnitude > 0.05f)
        {
            _climbing = false;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Player-tagged objects and layers 11 and 20 do not set the colliding flag.
        if (collision.transform.tag != "Player" && collision.gameObject.layer != 11 && collision.gameObject.layer != 20)
        {
            _isColliding = true;
        }
    }

    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public string GiveAdditionalInfoSave()
    {
        return null;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void PostLoad()
    {

    }

    public bool ShouldBeFrozen()
    {
        // Only a ladder still under physics needs freezing; freezing and unfreezing just toggle
        // isKinematic.
        return !_rigidBody.isKinematic;
    }

    public void OnFrozenByArea()
    {
        _rigidBody.isKinematic = true;
    }

    public void OnUnfrozenByArea()
    {
        _rigidBody.isKinematic = false;
    }
}
