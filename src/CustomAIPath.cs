using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using System;
using UnityEngine;
using MalbersAnimations.Controller;
using Pathfinding.RVO;
using Pathfinding.Util;
using TMPro;
using System.Linq;

[RequireComponent(typeof(Rigidbody))]
public class CustomAIPath : MonoBehaviour
{
    #region fields

    /// <value>
    /// Maximum distance from the AI to a waypoint for it to continue to the next waypoint.
    /// If getting too close to a waypoint the AI will move to the next one.
    /// </value>
    public float RequiredDistance = 1;

    /// <summary>
    /// Called when the end of path has been reached.
    /// </summary>
    public Action<bool> OnTargetReach { get; set; }

    /// <summary>
    /// Called if the Seeker couldn't find the path.
    /// Use this to determine why the path wasn't found or to give other types of warnings
    /// </summary>
    public Action OnCantFindPath { get; set; }

    public enum StateOfStuck
    {
        none,
        searchingNewPath,
        skipSomePath,
        teleportToHardResetPoint
    }

    [SerializeField]
    protected bool _debugMode;

    /// <summary>Cached <see cref="Seeker"/> component</summary>
    protected Seeker _seeker;
    /// <summary>Cached <see cref="Rigidbody"/> component</summary>
    protected Rigidbody _rigidBody;
    protected NavmeshCut _navMeshCut;
    protected Animator _animator;
    protected AnimalsManager _animalsManager;
    protected AStarPathManager _aStarPathManager;
    protected AIHealth _animalHealth;
    protected TimeController _timeController;

    [SerializeField]
    protected Transform _pointRaycast;

    protected PhysicMaterial _physicsStay;
    protected PhysicMaterial _physicsGo;

    public Vector3 Drag { get; protected set; } = Vector3.zero;

    protected Vector3 _targetDestinationPoint { get; set; } = Vector3.zero;
    protected Vector3 _nextPositionInPath = Vector3.zero;

    // Leave undefined custom animations control
    public bool CustomAnimationControl { get; set; } = true;

    protected int _searchMask { get; set; } = 1;

    protected Ray _rayCheckGround;

    //Cause of that maximum turning speed on weak devices we need to use this variable(without this there was sometimes rotation
    //which moved animal like teleport. When weak devices calculated somewhere rotation which was like 100f we achieved so small
    //movement that AI think that it is stuck and not fixed this long lasting problem).
    protected const float _rotationSpeedCloseTarget = 80;

    protected bool _isFacingRightDirection = false;

    protected bool _isOnGround = false;

    private float _timeLeftCheckPosWhileMoving = _timerCheckPosWhileMoving;

    protected bool _isSentcollisionDetectionRequest = false;

    [SerializeField]
    private float _avoidanceRangeModificator = 2f;

    [SerializeField]
    protected bool _enableLocalAvoidance = true;

    [SerializeField]
    protected bool _calculateAvoidanceForThisObject = true;

    [SerializeField]
    private bool _movementDrivenByRB = true;
    
    [SerializeField]
    private float _distanceToWalkSpeed = 3f;

    protected bool _isAIAnimal;
    AIAnimal2_0 _aiAnimal;

    //Used to check obstacles which are mid legs and mid head hight to avoid a scenario in which
    //AI wants go to the target which is unreachable because there is wall and terrain was bulged
    //so AI can't prepare correct graph of movement.
    protected LayerMask _checkObstacleLayer;

    protected LayerMask _terrainMask;

    protected Vector3 _destinationPoint;

    protected int _randomFrameCheckCollision = 1;

    protected DebugAnimalState _debugAnimalState;

    public const float _dragMulti = 3.9f;
    public const float _accelerationMulti = 4.5f;
    public const float _additionalAcc = 1.2f;
    private const float _upVectorMulti = 15;

    protected StateOfStuck _stateOfStuck = StateOfStuck.none;
    protected int _numberOfFailedTeleports = 0;

    /// <summary>
    /// Possiton from last time we was far from player.
    /// </summary>
    private Vector3 _posFromLastFarTime;

    private const float _timerCheckPosWhileMoving = 2f;
    
    private int _offsetFrameRot;

    private int _animatorRotFloat;
    
    private bool _hasRotInAnimator;
    
    private AStarGraphMask _aStarGraphMask;
    
    /// <summary>
    /// Cached <see cref="Pathfinding.Path"/> object which is currently being followed.
    /// When a new path is calculated, the AI will move to
    /// the first point in that path instead of continuing to the rest of the previous path.
    ///
    /// <seealso cref="Seeker.StartPath"/>
    /// </summary>
    public Path Path { get; protected set; }

    protected Vector3 _avoidanceVector;
    protected float _weightAvoidance;

    protected Vector3 _dirOfMovement;

    /// <summary>
    /// Set target movement speed. It will be change speed only if is not in blocking mode
    /// </summary>
    public float SetTargetSpeed
    {
        set
        {
            // While the slow-down near the goal is active, outside speed requests are dropped
            // rather than queued.
            if (!_blockChangingSpeed)
                _targetSpeed = value;
        }
    }
    private float _targetSpeed
    {
        get;
        set;
    }
    protected float _desiredRotation
    {
        get;
        set;
    } = 0f;
    /// <summary>
    /// Tells if CustomAiPath can move
    /// </summary>
    public bool CanMove { get; set; }
    public bool IsTargetReached { get; set; } = false;

    /// <summary>
    /// Tells which iterator in Path.vectorPath is currently used.
    /// </summary>
    public int PathIterator { get; protected set; } = 0;

    protected bool _isUpdateRotation
    {
        get;
        set;
    } = false;

    public bool IsPlayerInFrontOfMe { get; protected set; } = false;

    /// <summary>
    /// Our own code to follow path
    /// </summary>
    public bool GetCustomPathActivated { get { return _customPathActivated; } }
    protected bool _customPathActivated
    {
        get;
        set;
    } = false;


    protected List<Vector3> _customTransformVectors
    {
        get;
        set;
    }

    public Vector3 GetAvoidanceVector { get { return _avoidanceVector; } }
    public Vector3 SetAvoidanceVector { set { _avoidanceVector = value; } }
    public float GetWeightAvoidance { get { return _weightAvoidance; } }
    public float SetWeightAvoidance { set { _weightAvoidance = value; } }

    public float AvoidanceRangeModificator { get { return _avoidanceRangeModificator; } }
    public Vector3 GetDirOfMovement { get { return _dirOfMovement; } }
    public bool GetEnableLocalAvoidance { get { return _enableLocalAvoidance; } }
    public bool CalculateAvoidanceForThisObject { get { return _calculateAvoidanceForThisObject; } }
    public bool MovementDrivenByRB { get { return _movementDrivenByRB; } }

    public Vector3 DestinationPoint { get { return _destinationPoint; } }
    public Vector3 GetNextPositionInPath { get { return _nextPositionInPath; } }
    private AIBasic _aiBasic
    {
        get;
        set;
    }

    public StateOfStuck GetStateOfStuck { get { return _stateOfStuck; } }
    private bool _blockChangingSpeed
    {
        get;
        set;
    }
    private CustomTimer _blockChangingSpeedTimer
    {
        get;
        set;
    }

    protected Quaternion _pastRotation
    {
        get;
        set;
    }

    private Vector3 m_vVelocity = Vector3.zero;
    private Vector3 _force;

    #endregion

    #region methods

    /// <summary>
    /// Initialize at Awake or Start.
    /// </summary>
    protected virtual void Awake()
    {
        _terrainMask = LayerMask.GetMask("Terrain"); //Setting terrain mask to the default state of checking for ground
        _rigidBody = GetComponent<Rigidbody>();
        _seeker = GetComponent<Seeker>();
        _navMeshCut = GetComponent<NavmeshCut>();
        _animalHealth = GetComponent<AIHealth>();
        _aiBasic = GetComponent<AIBasic>();

        _animatorRotFloat = Animator.StringToHash("Rot");

        // This horse type gets no rigidbody gravity.
        if (GetComponent<AIHorseV2_0>())
            _rigidBody.useGravity = false;
        else
            _rigidBody.useGravity = true;

        _rigidBody.centerOfMass = Vector3.zero;

        _physicsStay = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalStay");
        _physicsGo = Resources.Load<PhysicMaterial>("Physics/AnimalPhysics/AnimalGo");

        _checkObstacleLayer = SetupCheckObstacleLayer();

        Footsteps footsteps = GetComponent<Footsteps>();

        if (footsteps != null)
        {
            footsteps.SetCustomAIPath = this;
        }

        _blockChangingSpeedTimer = CustomTimer.CreateTimer("ChangeMovementSpeedBlocker", transform);
        _blockChangingSpeedTimer.SetTimer(0.3f, LetChangeSpeed, true);

        // Needs AIBasic on the same object, which is read here in Awake.
        _targetSpeed = _aiBasic.WalkingSpeed;

        _aiAnimal = GetComponent<AIAnimal2_0>();
        if (_aiAnimal)
            _isAIAnimal = true;
    }
    /// <summary>
    /// Initialize at start
    /// </summary>
    protected virtual void Start()
    {
        _animalsManager = AnimalsManager.Instance;

        _aStarGraphMask = AStarGraphMask.Instance;
        _aStarPathManager = AStarPathManager.Instance;
        _timeController = TimeController.Instance;
        _animator = GetComponent<AIBasic>().Animator;
        _aStarPathManager.AddCustomAIPathToBase(this);

        StartCoroutine("RefreshGraphMaskWithDelay");

        _hasRotInAnimator = Utils.AnimatorControllerHasParameter("Rot", _animator);

        _debugAnimalState = _aiBasic.DebugAnimalState;

        _debugMode = _debugAnimalState.isActiveAndEnabled ? true : false;
    }
    protected virtual void OnDestroy()
    {
        _aStarPathManager?.RemoveCustomAIPathFromBase(this);
    }
    private LayerMask SetupCheckObstacleLayer()
    {
        // Walls, plants, animals and the default layer, which is also used only for stuck checks,
        // count as obstacles in front of the head.
        int wallLayer = 1 << 9;
        int plantLayer = 1 << 10;
        int animalLayer = 1 << 13;
        int onlyForCheckStuckLayer = 1 << 0;
        return wallLayer + plantLayer + animalLayer + onlyForCheckStuckLayer;
    }
    protected virtual void Update()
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

        CheckCollisionInFrontOfMeUpdate();

        if (CanMove)
            ChangePhysicsMaterialInLegs(_physicsGo);
        else
            ChangePhysicsMaterialInLegs(_physicsStay);

        UpdatePath(true);
    }

    protected virtual void FixedUpdate()
    {
        if (!CanMove) return;

        if (Path != null && !_customPathActivated)
        {
            //Extract the destination position of the path.
            Vector3 destination = Path.vectorPath[Path.vectorPath.Count - 1];
            //Make the destination y position the same like the current for correct measuring.
            destination.y = transform.position.y;
            //Check distance from player and set speed for walk if the animal go to the target point which is closer than value _distanceToWalkSpeed.
            if (Vector3.Distance(destination, transform.position) < _distanceToWalkSpeed)
            {
                _targetSpeed = _aiBasic.WalkingSpeed;
                _blockChangingSpeed = true;
                _blockChangingSpeedTimer.RestartTimer();
            }
        }

        m_vVelocity = _rigidBody.velocity;

        // Upward velocity is capped at 0.1 so the tilted push or collisions cannot throw the
        // animal into the air.
        if (m_vVelocity.y > 0.1f)
            m_vVelocity.y = 0.1f;

        _rigidBody.velocity = m_vVelocity;

        float currentSpeed = m_vVelocity.magnitude;

        //we calculate force after that so additional force is always the same
        float velocityMultiplier = (_additionalAcc + _targetSpeed) * _accelerationMulti;
        //Calculate direction of movement
        Vector3 positionHelp = _nextPositionInPath;
        //Set y to the same value because we need only imformation about direction
        positionHelp.y = transform.position.y;
        positionHelp -= transform.position;

        positionHelp = positionHelp.normalized;

        _dirOfMovement = positionHelp - new Vector3(0f, positionHelp.y, 0f);

        //Slightly tilt the animal by loosing x rotation of velocity - this is caused by added constant force for movement 
        //- it's because of that you keep seeing animal slide the ground
        Vector3 rotationAxesOfXAcceleration = Quaternion.AngleAxis(-_upVectorMulti, transform.right) * positionHelp;

        _force = rotationAxesOfXAcceleration * velocityMultiplier;

        // Force is only applied while the animal is on the ground and turned toward its path.
        // Airborne or unrotated animals are carried only by drag and gravity.
        if (_isFacingRightDirection && _isOnGround)
        {
            if (_customPathActivated || Path != null)
                _rigidBody.AddForce(_force + _avoidanceVector, ForceMode.Acceleration);
        }

        // Drag opposes the horizontal velocity only, scaled by 3.9, so it never fights gravity.
        Drag = -m_vVelocity;

        Drag = new Vector3(Drag.x, 0, Drag.z) * _dragMulti;

        // Above the target speed, drag is multiplied by 1 plus the excess. Going 1 unit/s too fast
        // doubles the braking.
        float diff = currentSpeed - _targetSpeed;
        if (diff > 0)
        {
            _rigidBody.AddForce(Drag * (1 + diff), ForceMode.Acceleration);
        }
        else
        {
            _rigidBody.AddForce(Drag, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Checks if the animal is stuck fo a long time and tries to fix the problem.
    /// </summary>
    protected void CheckStuckUpdate()
    {
        _timeLeftCheckPosWhileMoving -= Time.deltaTime;

        if(_timeLeftCheckPosWhileMoving < 0f)
        {
            Vector3 currentPosition = transform.position;

            if( Vector3.Distance(currentPosition, _posFromLastFarTime) < 0.3f && _weightAvoidance < 23f)
            {
                //if animal should do something to fix yourself
                if (_stateOfStuck == StateOfStuck.none)
                {
                    _stateOfStuck = StateOfStuck.searchingNewPath;
                    RefreshPath();
                }
                else if (_stateOfStuck == StateOfStuck.searchingNewPath)
                {
                    _stateOfStuck = StateOfStuck.skipSomePath;
                    RefreshPath();
                }
                else if (_stateOfStuck == StateOfStuck.skipSomePath)
                {
                    //check if you can teleport
                    if (_aiBasic.CanTeleport())
                    {
                        if (_numberOfFailedTeleports > 20)
                        {
                            _stateOfStuck = StateOfStuck.teleportToHardResetPoint;
                        }
                        else
                        {
                            _aStarPathManager.AnimalsStuckHandler.SendTeleportRequest(this);
                        }
                        _numberOfFailedTeleports += 1;
                    }
                    else
                    {
                        // If teleporting is not allowed, the ladder starts over from re-pathing at
                        // the next check.
                        _stateOfStuck = StateOfStuck.none;
                    }
                }
                else if (_stateOfStuck == StateOfStuck.teleportToHardResetPoint)
                {
                    // The hard reset state lasts only one check window. It is then cleared so the
                    // ladder can begin again.
                    _stateOfStuck = StateOfStuck.none;
                }
            }
            else
            {
                _stateOfStuck = StateOfStuck.none;
                _numberOfFailedTeleports = 0;
            }

            // The reference position is refreshed every window, so stuck always means little
            // movement within the last 2 seconds, not since the first detection.
            _posFromLastFarTime = currentPosition;
            _timeLeftCheckPosWhileMoving = _timerCheckPosWhileMoving;
        }
    }

    /// <summary>
    /// Search path to destination point
    /// </summary>
    /// <param name="v"></param>
    public void SendPathRequest(Vector3 v)
    {
        // Requests are ignored while a hand-made route is followed, so the pathfinder never
        // overwrites it.
        if (AnimalsManager.Instance == null || AstarPath.active == null || _customPathActivated) return;

        _isUpdateRotation = false;
        if (CanMove)
        {
            // The old path is dropped before queuing, so until the manager calls SearchPath the
            // animal has no path and is pushed only by drag.
            NullPath();
            _targetDestinationPoint = v;
            _aStarPathManager.AddPathRequest(this);
        }
    }

    public void SearchPath()
    {
        // Cancelling first keeps a late result from an older request from replacing the newer one.
        _seeker.CancelCurrentPathRequest();

        // Create a new path request comparing from the current position to the target point destination
        _seeker.StartPath(transform.position, _targetDestinationPoint, OnSearchPathComplete, (GraphMask)_searchMask);
    }

    /// <summary>
    /// Is used to schedule collision detection. Must be after updatePath
    /// </summary>
    public void UseRaycast()
    {
        UpdateCheckObstacle();
        
        _isOnGround = CheckGround();

        _isSentcollisionDetectionRequest = false;
    }
    /// <summary>
    /// Returns true when no further teleport handling is needed: the object is inactive, the animal
    /// is not trying to move, or it was just teleported. It returns false when it stays where it
    /// is. Distance travelled since oldPos is measured flat, so falling or climbing does not count
    /// as progress.
    /// </summary>
    public bool CheckPlaceTeleport(Vector3 oldPos)
    {
        if(gameObject.activeSelf == false)
            return true;

        CameraController cc = CameraController.Instance;

        Vector3 transformAnimalPosition = transform.position;
        Transform transformPlayer = Player.Instance.transform;
        Vector3 cameraForward = CameraController.Instance.transform.forward;
        Vector3 cameraPosition = CameraController.Instance.transform.position;
        Vector3 dirAnimalCamera = (transformAnimalPosition - cameraPosition).normalized;

        oldPos.y = 0f;
        transformAnimalPosition.y = 0f;
        float distanceTraveled = Vector3.Distance(transformAnimalPosition, oldPos);

        if (CanMove && !IsTargetReached && distanceTraveled < 1f)
        {
            if (_customPathActivated)
            {
                // On a hand-made route only the last point is tried, with offset -1 unused.
                Vector3 lastPosInPath = _customTransformVectors[_customTransformVectors.Count - 1];
                if (CheckPosAndTeleportToNextPath(-1, lastPosInPath))
                    return true;
            }
            else if (Path != null)
            {
                //if animal is in animal pen then skip blocking teleport
                if (!(_aiBasic.CurrentStateType != null) || !(_aiBasic.CurrentStateType == typeof(AnimalPenState)))
                {
                    float distanceAnimalPlayer = Vector3.Distance(transform.position, transformPlayer.position);
                    bool isPlayerInFrontOfMe = Vector3.Dot(dirAnimalCamera, cameraForward) > 0.2f;
                    bool isCloseToPlayer = distanceAnimalPlayer < 40;
                    if (isPlayerInFrontOfMe && isCloseToPlayer)
                    {
                        return false;
                    }
                }

                // Tries the current waypoint and the next two, and jumps to the first one that is
                // clear.
                for (int i = 0; i < 3; i++)
                {
                    if (CheckPosAndTeleportToNextPath(i, null))
                        return true;
                }

                // Each terrain is judged by the distance from the animal to its position plus this
                // fixed offset.
                Vector3 terrainPosition = new Vector3(683f, 0f, 683f);
                Vector3 animalPosition = new Vector3(transform.position.x, 0f, transform.position.z);
                TerrainManager terrainManager = TerrainManager.Instance;
                float minDistance = float.PositiveInfinity;
                Terrain closestTerrain = null;
                foreach (Terrain terrain in terrainManager.Getm_Terrains)
                {
                    Vector3 currentTerrainPosition = terrain.transform.position;
                    currentTerrainPosition += terrainPosition;
                    float currentDistance = Vector3.Distance(animalPosition, currentTerrainPosition);
                    if (currentDistance < minDistance)
                    {
                        minDistance = currentDistance;
                        closestTerrain = terrain;
                    }
                }

                // Assumes at least one terrain is registered; with none, closestTerrain stays
                // null. An animal more than 2 units above the ground height at its spot is dropped
                // onto the terrain.
                float groundHeight = closestTerrain.SampleHeight(transform.position);
                float heightDiff = transform.position.y - groundHeight;
                if (heightDiff > 2f)
                {
                    Debug.Log("Ground Animal :" + transform.name + " height: " + transform.position.y + " terrain height: " + groundHeight + " terrain instance id: " + closestTerrain.GetInstanceID() +  " Height diff: " + heightDiff);
                    Teleport(new Vector3(transform.position.x, groundHeight, transform.position.z));
                    return true;
                }
            }

        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Check if it's good place for teleport
    /// 
    /// For optimalization is check only nextPosInPath
    /// </summary>
    /// <returns>True if the animal was teleported, false if the place was blocked</returns>
    private bool CheckPosAndTeleportToNextPath(int iteratorOffset, Vector3? custom)
    {
        float clampRange = 0.5f;
        LayerMask mask = ~(LayerMask.GetMask("Terrain") + LayerMask.GetMask("Building"));
        if (custom != null)
        {
            Collider[] colliders = Physics.OverlapSphere(custom.Value, clampRange, mask, QueryTriggerInteraction.Ignore);
            //Go throught all colliders to check theirs properties
            bool isPositionGood = true;
            foreach (Collider collider in colliders)
            {
                //We don't have to remember that opject is that collider if is NoProblemForTeleport
                if (collider.tag != "NoProblemForTeleport")
                {
                    isPositionGood = false;
                    break;
                }
            }

            //if we falled somewhere then there is no point in teleporting
            if (isPositionGood)
            {
                Teleport(custom.Value);
                return true;
            }
        }
        else
        {
            int nextIterator = PathIterator + iteratorOffset;

            //Let's check if requested iterator exist in path
            if (Path != null && nextIterator <= Path.vectorPath.Count - 1)
            {
                Vector3 nextPosInPath = Path.vectorPath[nextIterator];

                Collider[] colliders = Physics.OverlapSphere(nextPosInPath, clampRange, mask, QueryTriggerInteraction.Ignore);
                //Go throught all colliders to check theirs properties
                bool isPositionGood = true;
                foreach (Collider collider in colliders)
                {
                    //We don't have to remember that opject is that collider if is NoProblemForTeleport
                    if (collider.tag != "NoProblemForTeleport")
                    {
                        isPositionGood = false;
                        break;
                    }
                }

                //if we falled somewhere then there is no point in teleporting
                if (isPositionGood)
                {
                    Teleport(nextPosInPath);
                    return true;
                }
            }
        }
            
        return false;
    }

    /// <summary>
    /// Teleport animal to specific position
    /// </summary>
    private void Teleport(Vector3 nextPosInPath)
    {
        // The animal is lifted 0.3 units so it does not land inside the ground collider.
        // Velocities are cleared so old momentum does not carry over after the jump.
        Vector3 newPosition = nextPosInPath + Vector3.up * 0.3f;
        transform.position = newPosition;
        // The graph mask is recomputed because the new position may belong to a different graph
        // area.
        RefreshMaskGraph();
        MAnimal mAnimal = GetComponent<MAnimal>();
        if (mAnimal)
            mAnimal.Teleport(newPosition);

        if(_rigidBody)
        {
            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;
            m_vVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Set up sending a request to check a collision. Should not be called every frame.
    /// </summary>
    protected virtual void CheckCollisionInFrontOfMeUpdate()
    {
        // Collision checks are spread over random 10 to 39 frame gaps so many animals do not
        // raycast on the same frame. Only one request is in flight until UseRaycast clears the
        // flag.
        if (CanMove || IsPlayerInFrontOfMe)
        {
            if (Time.frameCount % _randomFrameCheckCollision == 0 && _isSentcollisionDetectionRequest == false)
            {
                _aStarPathManager?.AddCollisionDetectionRequest(this);
                _isSentcollisionDetectionRequest = true;
                _randomFrameCheckCollision = UnityEngine.Random.Range(10, 40);
            }
        }
    }

    /// <summary>
    /// Called when a requested <see cref="Pathfinding.Path"/> has been calculated.
    /// Stores the path in #path
    /// </summary>
    /// <param name="p">The path.</param>
    protected virtual void OnSearchPathComplete(Path p)
    {
        if (p.error)
        {
            OnCantFindPath?.Invoke();
            // On failure the next search uses the graph mask of the target area. A zero target
            // point is treated as no target and keeps the current mask.
            if(_targetDestinationPoint != Vector3.zero)
            {
                _searchMask = _aStarGraphMask.GetGraphMaskByPos(_targetDestinationPoint);
            }
            _isUpdateRotation = false;
            NullPath();
        }
        else
        {
            IsTargetReached = false;
            _isUpdateRotation = true;

            _destinationPoint = p.vectorPath[p.vectorPath.Count - 1];

            // The old path is claimed and then released so the pool's reference count stays
            // balanced when it is replaced.
            if (Path != null)
            {
                Path.Claim(this);
                Path.Release(this, false);
            }

            Path = p;
            PathIterator = 0;      // Resets count
        }
    }
    private void OnDrawGizmosSelected()
    {
        Vector3 pos = transform.position;

        Gizmos.color = Color.green;

        Gizmos.DrawLine(pos, pos + _force);

        Gizmos.color = Color.red;

        Gizmos.DrawLine(pos, pos + Drag);

        Gizmos.color = Color.blue;

        if(_rigidBody)
            Gizmos.DrawLine(pos, pos + m_vVelocity);
    }

    public void ActivateCustomPath(CustomPathNoAStar.TypeOfPath typeOfPath)
    {
        if (_aiBasic.GetCustomPath == null) return;

        _isUpdateRotation = true;
        _customPathActivated = true;
        PathIterator = 0;
        _customTransformVectors = _aiBasic.GetCustomPath.GetPath(typeOfPath);

        // A hand-made route starts from its nearest point, not from its first one.
        int index = 0;
        float distance = float.PositiveInfinity;
        for (int i = 0; i < _customTransformVectors.Count; i++)
        {
            Vector3 currentPoint = _customTransformVectors[i];
            float currentDistance = Vector3.Distance(transform.position, currentPoint);
            if (currentDistance < distance)
            {
                index = i;
                distance = currentDistance;
            }
        }

        PathIterator = index;

        NullPath();
    }
    public void DisableCustomPath()
    {
        _customPathActivated = false;
        _customTransformVectors = null;
        RefreshMaskGraph();
    }
    protected void PartOfPathCompleted()
    {
        PathIterator += 1;
    }

    public IEnumerator RefreshGraphMaskWithDelay()
    {
        // Waits five frames so the graph mask singleton and the graphs are ready before reading
        // them.
        for(int i = 0; i < 5; i++)
        {
            yield return 0;
        }

        RefreshMaskGraph();
    }

    public void RefreshMaskGraph()
    {
        if(_aStarGraphMask == null)
            _aStarGraphMask = AStarGraphMask.Instance;
        _searchMask = _aStarGraphMask.GetGraphMaskByPos(transform.position);
    }
    private void OnEnable()
    {
        StartCoroutine(RefreshGraphMaskWithDelay());
    }
    /// <summary>
    /// Notify that this character has reached the end of the path.
    /// </summary>
    public void PathCompleted()
    {
        IsTargetReached = true;
        OnTargetReach?.Invoke(false);

        if (_customPathActivated)
            DisableCustomPath();

        NullPath();
    }
    public void NullPath()
    {
        Path?.Claim(this);
        Path?.Release(this, false);

        Path = null;
    }

    /// <summary>
    /// Update positionRaycast which is used to check obstacles
    /// </summary>
    protected virtual void UpdateCheckObstacle()
    {
        float rangeOfCheck = 0.2f;

        Collider[] obstacleInRange = Physics.OverlapBox(_pointRaycast.position, new Vector3(rangeOfCheck, rangeOfCheck, rangeOfCheck), Quaternion.identity, _checkObstacleLayer, QueryTriggerInteraction.Ignore); ;

        foreach (Collider obstacle in obstacleInRange)
        {
            if (obstacle.gameObject != this.gameObject && obstacle.transform.IsChildOf(this.transform) == false)
            {
                RefreshPath();
                break;
            }
        }
    }

    /// <summary>
    /// Updates.
    /// </summary>
    protected void UpdatePath(bool updateRotation)
    {
        if (!CanMove)
        {
            if (_hasRotInAnimator)
            {
                float rot = _animator.GetFloat(_animatorRotFloat);
                // When there is nothing to follow, the Rot parameter fades to zero at about 4
                // times per second so the turning animation eases out.
                rot = Mathf.Lerp(rot, 0f, Time.deltaTime * 4f);
                _animator.SetFloat(_animatorRotFloat, rot);
            }
            return;
        }
        if (_customPathActivated)
        {
            if(_customTransformVectors.Count == 0)
            {
                if (_hasRotInAnimator)
                {
                    float rot = _animator.GetFloat(_animatorRotFloat);
                    rot = Mathf.Lerp(rot, 0f, Time.deltaTime * 4f);
                    _animator.SetFloat(_animatorRotFloat, rot);
                }
                return;
            }
            // PathIterator must be a valid index in the active list. It is reset with every new
            // path or route.
            _nextPositionInPath = _customTransformVectors[PathIterator];

            if(updateRotation)
                UpdateRotation(_nextPositionInPath);

            UpdatePathBasedOnVectorList(_customTransformVectors, true);
        }
        else
        {
            if(Path == null)
            {
                if (_hasRotInAnimator)
                {
                    float rot = _animator.GetFloat(_animatorRotFloat);
                    rot = Mathf.Lerp(rot, 0f, Time.deltaTime * 4f);
                    _animator.SetFloat(_animatorRotFloat, rot);
                }
                return;
            }

            _nextPositionInPath = Path.vectorPath[PathIterator];

            if (updateRotation)
                UpdateRotation(_nextPositionInPath);

            UpdatePathBasedOnVectorList(Path.vectorPath, false);
        }

    }
    private void UpdatePathBasedOnVectorList(List<Vector3> listOfVectors, bool dynamicUpdate)
    {
        int pathCount = listOfVectors.Count;

        //Check if Path is not empty and if iterator is not in the end of path.
        if (dynamicUpdate && PathIterator < pathCount - 1)
        {
            // In Sleeping time mode the animal jumps one point per frame instead of walking.
            if (_timeController.TimePassMode == TimePassMode.Sleeping)
            {
                transform.position = listOfVectors[PathIterator];
                PathIterator += 1;
            }
            else
            {
                Vector3 currentPointInPath = listOfVectors[PathIterator];
                Vector3 nextPointInPath = listOfVectors[PathIterator + 1];

                currentPointInPath.y = transform.position.y;
                nextPointInPath.y = transform.position.y;

                float distToCurrent = Vector3.Distance(currentPointInPath, transform.position);
                float distToCurrentAfterIncrease = Vector3.Distance(nextPointInPath, transform.position);

                if (distToCurrentAfterIncrease < distToCurrent)
                {
                    PathIterator += 1;
                }
            }
        }

        //Check if next part of path can be requested.
        for (int i = PathIterator; i < listOfVectors.Count; i++)
        {
            //Get distance from point in list but flatly, without height
            Vector3 currentPointInPath = listOfVectors[PathIterator];
            Vector3 finalPointInPath = listOfVectors[pathCount - 1];

            currentPointInPath.y = transform.position.y;
            finalPointInPath.y= transform.position.y;
            float distToPoint = Vector3.Distance(transform.position, currentPointInPath);

            _debugAnimalState.UpdateDistanceToPoint((decimal)distToPoint);

            //End iterations
            if (!_customPathActivated && PathIterator == pathCount - 2)
            {
                float distBetweenEnd = Vector3.Distance(finalPointInPath, _targetDestinationPoint);
                if (Mathf.Abs(distToPoint - distBetweenEnd) > 10f)
                {
                    _searchMask = _aStarGraphMask.GetGraphMaskByPos(_targetDestinationPoint);
                }
            }

            //If we are in time passing mode
            if (_timeController.TimePassMode == TimePassMode.Sleeping)
            {
                if (PathIterator >= pathCount - 1)
                {
                    PathCompleted();
                    break;
                }
                else
                {
                    transform.position = listOfVectors[PathIterator];
                    PartOfPathCompleted();
                    break;
                }
            }

            if (distToPoint < RequiredDistance)
            {
                if (PathIterator >= pathCount - 1)
                {
                    PathCompleted();
                    break;
                }
                else
                {
                    PartOfPathCompleted();
                }
                continue;
            }

            break;
        }
    }
    protected virtual void UpdateRotation(Vector3 nextPosInPath)
    {
        if (!_isUpdateRotation) return;

        _isFacingRightDirection = true;

        nextPosInPath[1] = transform.position.y;

        //turning around while running
        Vector3 newDir = m_vVelocity;

        newDir.y = 0; //we only need rotation
        newDir = newDir.normalized;
        Vector3 afterAvoidance = newDir;

        // With no horizontal velocity there is no direction to look at, and LookRotation would be
        // given a zero vector, so rotation stops here.
        if (afterAvoidance == Vector3.zero) return;

        Quaternion wantedRotation = Quaternion.LookRotation(afterAvoidance, Vector3.up);
        float angle = Quaternion.Angle(transform.rotation, wantedRotation);

        // A wanted rotation more than 100 degrees away is skipped for exactly one frame. The
        // counter only resets once the angle drops to 100 or below, so from the second frame on
        // the turn goes ahead.
        if (angle > 100f)
        {
            _offsetFrameRot += 1;
            // Returning on the first frame of a big turn avoids a sudden snap caused by one wild
            // velocity sample.
            if (_offsetFrameRot == 1)
                return;
        }
        else
        {
            _offsetFrameRot = 0;
        }

        //Bigger the velocity of movement faster the movement will be, but rotation is counted 
        //only in Velocity.mangetude so movement can be faster that rotation. So we need
        //to modify that:
        float rotationSpeed = 0f;
        if(_customPathActivated)
        {
            rotationSpeed = 160 * Time.deltaTime;
        }
        else
        {
            // Outside custom paths, turn speed grows with actual speed. At 2 units/s and 0.02 s
            // per frame the body turns 2 * 80 * 0.02 = 3.2 degrees. A standing animal does not
            // turn at all.
            rotationSpeed = m_vVelocity.magnitude * _rotationSpeedCloseTarget * Time.deltaTime;
        }

        _rigidBody.rotation = Quaternion.RotateTowards(transform.rotation, wantedRotation, rotationSpeed);

        if (_hasRotInAnimator)
        {
            Vector3 dirAI = transform.forward;
            dirAI.y = 0;
            dirAI = dirAI.normalized;
            newDir = newDir.normalized;
            float dotAI = Vector3.Dot(dirAI, newDir);
            dotAI = Mathf.Clamp(dotAI, 0f, 1f);

            float rot = _animator.GetFloat(_animatorRotFloat);

            // Comparing only the y component of the rotation quaternions picks the sign of the
            // turn, so Rot goes positive or negative depending on which way the body turned since
            // the last frame.
            if (transform.rotation.y > _pastRotation.y)
                _desiredRotation = 1f - dotAI;
            else
                _desiredRotation = (1f - dotAI) * -1f;

            float maxDeltaRot = Time.deltaTime * 1f;

            // The Rot parameter only moves toward a turn value when facing and movement differ by
            // more than about 73 degrees. Otherwise it relaxes toward zero, at most 1 per second.
            if (dotAI < 0.3f)
            {
                rot = Mathf.MoveTowards(rot, _desiredRotation, maxDeltaRot);
                _animator.SetFloat(_animatorRotFloat, rot);
            }
            else
            {
                rot = Mathf.MoveTowards(rot, 0f, maxDeltaRot);
                _animator.SetFloat(_animatorRotFloat, rot);
            }

            _pastRotation = transform.rotation;
        }
    }
    protected void RefreshPath()
    {
        SendPathRequest(_destinationPoint);
    }

    /// <summary>
    /// Check if there is something to stand on underneath the object.
    /// </summary>
    protected bool CheckGround()
    {
        bool isFloating = false;
        _rayCheckGround.origin = transform.position + Vector3.up * 0.2f;
        _rayCheckGround.direction = Vector3.down;

        // Ground counts as present when anything lies within 0.8 units below a point 0.2 above the
        // pivot, so about 0.6 below the feet.
        if (Physics.Raycast(_rayCheckGround, out RaycastHit hitCheckGround, 0.8f))
        {
            isFloating = true;
            return isFloating;
        }

        return isFloating;
    }

    public void ChangePhysicsMaterialToMove()
    {
        ChangePhysicsMaterialInLegs(_physicsGo);
    }

    protected virtual void ChangePhysicsMaterialInLegs(PhysicMaterial pm)
    {
        _animalHealth.Legs.ChangeCollider(pm);
    }

    private void LetChangeSpeed()
    {
        _blockChangingSpeed = false;
    }
    protected Vector3 ClampToNavmesh(Vector3 position, out bool positionChanged)
    {
        AIPath.cachedNNConstraint.tags = _seeker.traversableTags;
        AIPath.cachedNNConstraint.graphMask = _seeker.graphMask;
        AIPath.cachedNNConstraint.distanceXZ = true;

        NNInfo nn = AstarPath.active.GetNearest(position, AIPath.cachedNNConstraint);

        if (nn.node != null)
        {
            var clampedPosition = nn.position;

            IMovementPlane plane = GraphTransform.identityTransform;
            Vector2 offset = plane.ToPlane(clampedPosition - position);

            // The agent was outside the navmesh, move it back onto it
            if (offset.magnitude > 0.33f)
            {
                positionChanged = true;
                return position + plane.ToWorld(offset, 0f);
            }
        }

        positionChanged = false;
        return position;
    }

    public virtual void UpdateGraphRestriction()
    {
        // No clamping is done on hand-made routes or while the animal is disabled, asleep, penned,
        // held, tied, transported or kept still. Those states may legally place it off the
        // navmesh.
        if(_customPathActivated || (_isAIAnimal && 
            (!_aiAnimal.enabled || 
            (_aiAnimal.CurrentStateType != null && _aiAnimal.CurrentStateType == typeof(SleepState) ||
            _aiAnimal.GetIsAnimalInAnimalPen ||
            _aiAnimal.GoingToAnimalPen ||
            _aiAnimal.IsForcedToSleep ||
            _aiAnimal.Mode == AIAnimal2_0.SystemMode.StayStill ||
            _aiAnimal.Mode == AIAnimal2_0.SystemMode.Tied ||
            _aiAnimal.Mode == AIAnimal2_0.SystemMode.StayStillCauseOfDistance ||
            _aiAnimal.Mode == AIAnimal2_0.SystemMode.OnTransport ||
            _aiAnimal.GetBeingHeld) == true)))
            return;

        //Clamp position to the navmesh
        Vector3 position = transform.position;
        position = ClampToNavmesh(position, out bool positionChanged);

        if (positionChanged)
        {
            // The clamp is applied only when the way and the spot are free of obstacles, so the
            // animal is never pulled through walls.
            if (Utils.CheckWayForObstacles(transform.position, position, 0) && Utils.CheckDestinationForObstacles(position))
                transform.position = position;
        }
    }
    private void DebugHasPath(string letter)
    {
        if (Path == null)
        {
            Debug.Log("Name: " + transform.name + "No path " + letter);
        }
        else
        {
            Debug.Log("Name: " + transform.name + "Has path " + letter);
        }
    }

    #endregion
}
