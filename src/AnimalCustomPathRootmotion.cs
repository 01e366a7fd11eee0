/*
 * Moves an animal with the MAnimal root-motion controller along either a Pathfinding path or a
 * custom list of points, steering toward the current waypoint plus the manager's avoidance vector.
 * It asks AStarPathManager for a collision raycast at random frame intervals. It also picks a
 * speed index from the straight-line distance to the final point, and stops the animal and its
 * steps manager when it cannot move or has no path.
 */
using Pathfinding;
using UnityEngine;

public class AnimalCustomPathRootmotion : CustomAIPath
{
    [SerializeField] private MalbersAnimations.StepsManager _stepManager;
    private MalbersAnimations.Controller.MAnimal m_MAnimal;

    [TextArea(3, 20)]
    [SerializeField]
    string m_sDebug = "";

    Vector3 m_vMoveDir = Vector3.zero;
    Vector3 m_vToDestination = Vector3.zero;
    float m_fToDestination;

    protected override void Awake()
    {
        base.Awake();
        m_MAnimal = GetComponent<MalbersAnimations.Controller.MAnimal>();
        CustomAnimationControl = false;
    }


    protected override void Update()
    {
        if (_debugMode)
        {
            _debugAnimalState.UpdateCanMove(CanMove);
            _debugAnimalState.UpdateMask(_searchMask);
            _debugAnimalState.UpdateVectorAvoidance(_avoidanceVector);
            _debugAnimalState.UpdateWeightVectorAvoidance(_weightAvoidance);
            _debugAnimalState.UpdateStateOfStuck(_stateOfStuck.ToString());
            _debugAnimalState.UpdateTargetReached(IsTargetReached);
        }

        // Requests a raycast only when none is outstanding. The next check comes after a random 60
        // to 99 frames, so animals spread their requests over time.
        if (CanMove && Time.frameCount % _randomFrameCheckCollision == 0 && _isSentcollisionDetectionRequest == false)
        {
            if (_aStarPathManager != null) _aStarPathManager.AddCollisionDetectionRequest(this);
            _isSentcollisionDetectionRequest = true;
            _randomFrameCheckCollision = Random.Range(60, 100);
        }

        UpdatePath(true);


        // Without movement or a path, the animal is stopped and footsteps are disabled before any
        // waypoint is read.
        if (!CanMove || (Path == null && !_customPathActivated))
        {
            m_MAnimal.StopMoving();
            _stepManager.Active = false;
            return;
        }
        _stepManager.Active = true;

        //Direction to the next waypoint
        Vector3 currentWaypoint;
        // PathIterator indexes whichever source is active: the Pathfinding vectorPath or the
        // custom points.
        if (_customPathActivated == false) currentWaypoint = Path.vectorPath[PathIterator];
        else currentWaypoint = _customTransformVectors[PathIterator];

        if (_debugMode)
        {
            Debug.DrawLine(transform.position, currentWaypoint, Color.red, 2.0f);
        }

        m_vMoveDir = (currentWaypoint - transform.position).normalized;

        _dirOfMovement = m_vMoveDir; // need to save it for use in AStarPathManager.CalculateAvoidanceVectorForCustomAIPath
        m_MAnimal.Move(m_vMoveDir + _avoidanceVector);


        //Check if we have reached the target
        if (_customPathActivated == false) m_vToDestination = Path.vectorPath[Path.vectorPath.Count - 1] - transform.position;
        else m_vToDestination = _customTransformVectors[_customTransformVectors.Count - 1] - transform.position;

        m_fToDestination = m_vToDestination.magnitude;

        // The speed index comes from the straight-line distance to the final point. For example,
        // 10 units gives 3, more than 12 gives 4, and 4 or less gives 1.
        int speedIdx = 1;
        if (m_fToDestination > 12f)
        {
            speedIdx = 4;
        } else if (m_fToDestination > 8f)
        {
            speedIdx = 3;
        }
        else if (m_fToDestination > 4f)
        {
            speedIdx = 2;
        }
        else if (m_fToDestination > 2f)
        {
            speedIdx = 1;
        }

        // Writes only on change, so the controller is not reset to the same speed every frame.
        if(m_MAnimal.CurrentSpeedIndex != speedIdx)
        {
            m_MAnimal.CurrentSpeedIndex = speedIdx;
        }
    }

    /// <summary>
    /// Left empty, so no base FixedUpdate behaviour runs. All movement goes through Update.
    /// </summary>
    protected override void FixedUpdate()
    {}

    public void SetSpeedSetID(int id)
    {
        m_MAnimal.CurrentSpeedIndex = id;
    }
}
