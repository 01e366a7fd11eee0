/*
 * Gives every animal and NPC state its shared plumbing: cached components, walking timers, random
 * destination pickers and the shared body of the walk-to-food states. The constructor caches
 * components once through SetUpComponents, and subclasses override StartState, Tick and EndState.
 * Tick returns the Type of the state to run next, and returning the state's own type keeps it
 * running. A destination is chosen by passing one of the position pickers to
 * SearchingForTheRightRoad, which tries candidates until one lands on a walkable pathfinding node
 * and stores it in PosToGo.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public abstract class BaseState
{
    /// <summary>
    /// Invoked first in StartState, before any reset; GoEatState and GoEatCropState also invoke it
    /// even though they skip the base StartState.
    /// </summary>
    public Action OnStartState;

    protected Pathfinding.Seeker _seeker;
    protected Animator _animator;
    protected CustomAIPath _customAIPath;
    protected RMCustomAIPath _rmCustomAIPath;
    protected AIHealth _animalHealth;
    protected AudioSource _audioSource;
    protected Rigidbody _rigidbody;
    /// <summary>
    /// Cached from the constructor's GameObject, because this class is not a MonoBehaviour and has
    /// no transform or gameObject of its own.
    /// </summary>
    protected Transform transform;
    protected ForestPlantsLife _forestPlantsLife;
    protected AnimalsManager _animalsManager;
    protected AIAnimal2_0 _aIAnimal;
    protected AINPC _aiNPC;
    protected AIBasic _aIBasic;
    protected GameObject gameObject;
    protected GameObject _textDebug;
    protected GameObject _player;

    /// <summary>
    /// Scratch ray reused by the position pickers; GoInSimilarDirection builds its own ray instead.
    /// </summary>
    private Ray _findRayHandler;
    private LayerMask _terrainLayer = LayerMask.GetMask("Terrain");
    /// <summary>
    /// Rays start at y = 500 and reach 550 down, so terrain as low as y = -50 is found; on a miss
    /// the picked point keeps y = 500.
    /// </summary>
    private const float _heightOfRaycast = 500f;
    private const float _lengthOfRaycast = 550f;

    /// <summary>
    /// Matches RandomPosToGo, GoInSimilarDirection, RandomPosAwayFromPlayer and
    /// RandomPosAwayFromEnemy; FunctionForSearchingPosCloseToPoint matches
    /// RandomPositionCloseToPoint.
    /// </summary>
    protected delegate Vector3 functionForSearchingPos(float range, float accuracy);
    protected delegate Vector3 FunctionForSearchingPosCloseToPoint(float f, Vector3 v);

    protected int lx = Animator.StringToHash("Animer");

    /// <summary>
    /// Values of the Animer parameter: 0 hands the animal's animation to the path controller's
    /// locomotion, 1 is an idle pose for animals and walking for humanoids.
    /// </summary>
    public enum AnimationLoco
    {
        Walking = 0
    }

    public enum IsGrazing
    {
        NoGrazing = 0,
        Idle = 1
    }

    public enum Animer
    {
        Walk = 1
    }

    /// <summary>
    /// LocationHash and _IsGrazingAnimationParameterAnimator hash the same "Animer" name as lx, so
    /// they address the same animator parameter.
    /// </summary>
    protected static readonly int LocationHash = Animator.StringToHash("Animer");
    protected static readonly int _IsGrazingAnimationParameterAnimator = Animator.StringToHash("Animer");
    protected static readonly int _s3IDRandomIdle = Animator.StringToHash("RandomIdle");

    /// <summary>
    /// Components are looked up once here, so a component added to the object later is not seen by
    /// this state.
    /// </summary>
    protected BaseState(GameObject gameObject)
    {
        this.gameObject = gameObject;
        transform = gameObject.transform;
        SetUpComponents();
    }

    public abstract Type Tick();

    /// <summary>
    /// Sets PosToGo to Vector3.zero, which subclasses read as "no destination yet", and drops any
    /// current path so the next Tick plans afresh.
    /// </summary>
    public virtual void StartState()
    {
        OnStartState?.Invoke();
        _aIBasic.PosToGo = Vector3.zero;
        if (_customAIPath)
        {
            _customAIPath.IsTargetReached = false;
            _customAIPath.NullPath();
        }
        _rigidbody.isKinematic = false;
    }

    /// <summary>
    /// Components missing from the object stay null, so states that use a field must only run on
    /// objects that have it.
    /// </summary>
    protected void SetUpComponents()
    {
        _aiNPC = gameObject.GetComponent<AINPC>();
        _aIAnimal = gameObject.GetComponent<AIAnimal2_0>();
        _aIBasic = gameObject.GetComponent<AIBasic>();
        // An animator supplied through AIBasic takes priority over one on the same GameObject.
        if (_aIBasic != null && _aIBasic.Animator != null)
        {
            _animator = _aIBasic.Animator;
        }
        else
        {
            _animator = gameObject.GetComponent<Animator>();
        }
        _seeker = gameObject.GetComponent<Pathfinding.Seeker>();
        _customAIPath = gameObject.GetComponent<CustomAIPath>();
        _rmCustomAIPath = gameObject.GetComponent<RMCustomAIPath>();
        _animalHealth = gameObject.GetComponent<AIHealth>();
        _audioSource = gameObject.GetComponent<AudioSource>();
        _rigidbody = gameObject.GetComponent<Rigidbody>();
        // Player.Instance must already exist when any state is built, or this line throws.
        _player = Player.Instance.gameObject;
        _forestPlantsLife = ForestPlantsLife.Instance;
        _animalsManager = AnimalsManager.Instance;
    }

    public virtual void EndState()
    {

    }

    public virtual void PhysicsTick()
    {

    }

    public virtual void CheckingCollisionFlying(Collider coll)
    {

    }

    /// <summary>
    /// The new walking time is drawn uniformly from a range chosen by animal kind: 3 to 20 seconds
    /// without AIAnimal2_0, 12 to 25 for wild animals, and 30 to 60 for tame ones.
    /// </summary>
    protected void ResetRandomTimerWalking()
    {
        float left = 3f;
        float right = 20f;

        if (_aIAnimal != null)
        {
            if (_aIAnimal.IsWild)
            {
                left = 12f;
                right = 25f;
            }
            else
            {
                left = 30f;
                right = 60f;
            }
        }

        _aIBasic.TimeLeftForWalking = Random.Range(left, right);
    }

    /// <summary>
    /// Counts down by frame time and returns true once per expiry, reloading the timer with
    /// AIBasic.TimerResetWalking so the next true comes a full period later.
    /// </summary>
    protected bool ResetTimerToResetWalking()
    {
        _aIBasic.TimeLeftResetWalking -= Time.deltaTime;
        if (_aIBasic.TimeLeftResetWalking < 0)
        {
            _aIBasic.TimeLeftResetWalking = AIBasic.TimerResetWalking;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Makes up to 20 attempts and stops at the first walkable candidate. Accuracy grows from 0 to
    /// 0.95 in steps of 0.05, so pickers that rotate by accuracy can widen their spread on later
    /// tries.
    /// </summary>
    protected void SearchingForTheRightRoad(functionForSearchingPos p, float f)
    {
        for (int i = 0; i < 20; i++)
        {
            // For example, attempt i = 5 gives accuracy 0.25, which the away-from pickers turn
            // into a turn of 0.25 * 200 = 50 degrees.
            float accuracy = i / 20f;
            if (SearchingForTheRightRoadBody(p(f, accuracy)))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Same retry loop, but every attempt samples the same square around pos with no growing
    /// accuracy.
    /// </summary>
    protected void SearchingForTheRightRoad(FunctionForSearchingPosCloseToPoint function, Vector3 pos, float f)
    {
        for (int i = 0; i < 20; i++)
        {
            if (SearchingForTheRightRoadBody(function(f, pos)))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns true only when posToGo may be used. On success PosToGo is snapped to the nearest
    /// graph node; on rejection PosToGo is set to the current position. If no pathfinding instance
    /// exists, it returns false and PosToGo is left as it was.
    /// </summary>
    private bool SearchingForTheRightRoadBody(Vector3 posToGo)
    {
        if (AstarPath.active == null) // Sometimes it is null after destroying Astar Pathfinding when although some entities were walking next to each other
        {
            return false;
        }

        _aIBasic.PosToGo = posToGo;
        bool CheckingReturnToHomeAreaPos;
        // Entities that may not enter home areas reject a point that the animals manager reports
        // for its x and z.
        if (_aIBasic.CanEnterHomeAreas() == false && _animalsManager != null)
        {
            CheckingReturnToHomeAreaPos = _animalsManager.CheckPositionIsOnlyForPig(new Vector2(_aIBasic.PosToGo.x, _aIBasic.PosToGo.z));
        }
        else
        {
            CheckingReturnToHomeAreaPos = false;
        }

        if (CheckingReturnToHomeAreaPos)
        {
            _aIBasic.PosToGo = transform.position;
            return false;
        }

        // The nearest graph node decides walkability; a missing node counts as not walkable.
        Pathfinding.GraphNode n = AstarPath.active.GetNearest(_aIBasic.PosToGo).node;
        bool nodeIsRight;

        if (n != null)
        {
            nodeIsRight = n.Walkable;
        }
        else
        {
            nodeIsRight = false;
        }

        if (CheckingReturnToHomeAreaPos || nodeIsRight == false)
        {
            _aIBasic.PosToGo = transform.position;
            return false;
        }

        _aIBasic.PosToGo = n.position;
        return true;
    }

    /// <summary>
    /// Offsets pos by a uniform amount in [-f, f] on x and z, so the sample covers a square and not
    /// a circle, then drops it onto the terrain.
    /// </summary>
    public Vector3 RandomPositionCloseToPoint(float f, Vector3 pos)
    {
        Vector3 returnV = pos;
        returnV[0] += Random.Range(-f, f);
        returnV[2] += Random.Range(-f, f);

        returnV[1] = _heightOfRaycast;
        _findRayHandler.origin = returnV;
        _findRayHandler.direction = Vector3.down;
        if (Physics.Raycast(_findRayHandler, out var hit, _lengthOfRaycast, _terrainLayer))
        {
            returnV = hit.point;
        }

        return returnV;
    }

    /// <summary>
    /// Samples a point spread evenly over a disc of radius rangeWalk around the entity. At least 2
    /// units from it, and a rangeWalk below 2 becomes 4.
    /// </summary>
    public Vector3 RandomPosToGo(float rangeWalk, float accuracy = 0f)
    {
        float radius = 2f;
        Vector3 returnV = Vector3.zero;
        if (rangeWalk < radius)
        {
            rangeWalk = radius + 2f;
        }

        // Adding two uniform values and folding sums above 1 back gives r a density rising
        // linearly toward 1, which spreads points evenly by area. For example, with rand = 1.4 and
        // rangeWalk = 7: r = 0.6, so the point is 4.2 units away.
        float a = 2 * Mathf.PI * Random.Range(0f, 1f);
        float rand = Random.Range(0f, 1f) + Random.Range(0f, 1f);
        float r = (rand > 1f) ? 2f - rand : rand;
        returnV.x = r * Mathf.Cos(a);
        returnV.z = r * Mathf.Sin(a);
        returnV = returnV * rangeWalk;

        // Candidates inside the 2-unit inner radius are pushed out to exactly 2 units in the same
        // direction.
        if (returnV.magnitude < radius)
        {
            returnV = returnV.normalized;
            returnV *= radius;
        }

        returnV += transform.position;
        returnV.y = _heightOfRaycast;
        _findRayHandler.origin = returnV;
        _findRayHandler.direction = Vector3.down;
        if (Physics.Raycast(_findRayHandler, out var hit, _lengthOfRaycast, _terrainLayer))
        {
            returnV = hit.point;
        }

        return returnV;
    }

    /// <summary>
    /// Goes forward along the flattened facing by a random length from 6 to rangeWalk, turned by up
    /// to 45 degrees either way. With rangeWalk 30 the target lies 6 to 30 units ahead within a
    /// 90-degree cone.
    /// </summary>
    public Vector3 GoInSimilarDirection(float rangeWalk, float accuracy = 0f)
    {
        float minAccuracy = 6f;
        Vector3 returnV = transform.forward;
        returnV.y = 0f;
        returnV *= UnityEngine.Random.Range(minAccuracy, rangeWalk);
        returnV = Quaternion.AngleAxis(UnityEngine.Random.Range(-45f, 45f), Vector3.up) * returnV;

        returnV += transform.position;
        returnV.y = _heightOfRaycast;
        Ray ray = new Ray(returnV, Vector3.down);
        if (Physics.Raycast(ray, out var hit, _lengthOfRaycast, _terrainLayer))
        {
            returnV = hit.point;
        }

        return returnV;
    }

    /// <summary>
    /// Points straight away from the player at a random length from 4 to rangeWalk, turned by
    /// accuracy * 200 degrees to a random side.
    /// </summary>
    public Vector3 RandomPosAwayFromPlayer(float rangeWalk, float accuracy = 0f)
    {
        Vector3 player = Player.Instance.transform.position;
        Vector3 dir = (transform.position - player).normalized;

        float len = UnityEngine.Random.Range(4f, rangeWalk);
        Vector3 returnV = dir;
        returnV *= len;

        // The integer Random.Range excludes its upper bound, so mode is 0 or 1, mapped here to -1
        // or +1 for the turn direction.
        int mode = Random.Range(0, 2);
        if (mode == 0)
        {
            mode = -1;
        }
        float angleAccuracy = accuracy * 200 * mode;
        returnV = Quaternion.Euler(0, angleAccuracy, 0) * returnV;

        returnV += transform.position;
        returnV.y = _heightOfRaycast;
        _findRayHandler.origin = returnV;
        _findRayHandler.direction = Vector3.down;
        if (Physics.Raycast(_findRayHandler, out var hit, _lengthOfRaycast, _terrainLayer))
        {
            returnV = hit.point;
        }

        return returnV;
    }

    /// <summary>
    /// Flips the x and z of the direction to the enemy, so it points away from it. It then turns
    /// that direction like RandomPosAwayFromPlayer and renormalises it, because the kept y
    /// component can change its length. The distance is drawn from 5 to maxDistance.
    /// </summary>
    protected Vector3 RandomPosAwayFromEnemy(float maxDistance, float accuracy)
    {
        Vector3 dir = (_aIBasic.PosOfEnemy - transform.position).normalized;
        dir[0] *= -1f;
        dir[2] *= -1f;
        int mode = Random.Range(0, 2);
        if (mode == 0)
        {
            mode = -1;
        }
        float angleAccuracy = accuracy * 200 * mode;
        dir = Quaternion.Euler(0, angleAccuracy, 0) * dir;

        dir = dir.normalized;
        float len = UnityEngine.Random.Range(5f, maxDistance);
        dir *= len;

        dir += transform.position;
        dir[1] = _heightOfRaycast;
        _findRayHandler.origin = dir;
        _findRayHandler.direction = Vector3.down;
        if (Physics.Raycast(_findRayHandler, out var hit, _lengthOfRaycast, _terrainLayer))
        {
            dir = hit.point;
        }

        return dir;
    }

    /// <summary>
    /// Shared Tick for walking to food. It bails out to IdleState when the path is being skipped,
    /// and to the predator's reaction when one is seen. It returns the current type while the
    /// destination is still unset, and null while the animal is still on its way. Once the target
    /// is reached it returns EatState within 3 units of PosToGo and IdleState otherwise. If
    /// changePos is set, it first drops the animal onto the terrain under PosToGo.
    /// </summary>
    protected Type GoEatStateBaseTick(Func<bool> checkFunction, bool changePos)
    {
        if (_customAIPath.GetStateOfStuck == CustomAIPath.StateOfStuck.skipSomePath)
        {
            return typeof(IdleState);
        }

        if (_aIAnimal.DetectPredator(out Type t))
        {
            _aIAnimal.ResetAnimalFoodContainer();
            return t;
        }

        _customAIPath.CanMove = true;
        _customAIPath.SetTargetSpeed = _aIAnimal.WalkingSpeed;
        if (_customAIPath.CustomAnimationControl)
        {
            _animator.SetInteger(lx, 0);
        }

        if (checkFunction() == false)
        {
            return typeof(IdleState);
        }

        if (_customAIPath.DestinationPoint == Vector3.zero)
        {
            // Returning its own type while DestinationPoint is zero keeps the state until the path
            // controller has a destination.
            return GetType(); // Reset contidition
        }

        if (_customAIPath.IsTargetReached)
        {
            if (Vector3.Distance(_aIAnimal.PosToGo, transform.position) < 3f)
            {
                if (changePos)
                {
                    // The ray starts 2 units above PosToGo and reaches 10, so the eating spot must
                    // have terrain within 12 units below that start.
                    if (Physics.Raycast(new Ray(_aIAnimal.PosToGo + Vector3.up * 2f, Vector3.down), out var hit, 10, Utils.ms_iLayerMask_Terrain))
                    {
                        transform.position = hit.point;
                        return typeof(EatState);
                    }
                    Debug.LogError("Animal,Go eat state error: wrong eat pos");
                    return typeof(IdleState);
                }

                return typeof(EatState);
            }
            return typeof(IdleState);
        }
        else
        {
            return null;
        }
    }

    protected bool CheckFoodContainers()
    {
        if (_aIAnimal.NearestAnimalFoodContainer == null || _aIAnimal.NearestAnimalFoodContainer.IsEmpty())
        {
            return false;
        }

        return true;
    }

    protected bool CheckCropCells()
    {
        if(_aIAnimal.GetCropCellToEat == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only when the animal is hungry, its food-check timer has run out and the path
    /// controller is neither searching for a new path nor skipping path. Resetting the timer means
    /// a hungry animal triggers this once per timer period.
    /// </summary>
    protected bool CheckingHunger()
    {
        bool handler = _aIAnimal.TimeLeftCheckSourceFood < 0f;
        if (_animalHealth.IsHungry() && handler && _customAIPath.GetStateOfStuck != CustomAIPath.StateOfStuck.searchingNewPath &&
            _customAIPath.GetStateOfStuck != CustomAIPath.StateOfStuck.skipSomePath)
        {
            _aIAnimal.ResetTimerCheckSourceFood();
            return true;
        }
        return false;
    }

    protected bool CheckSleep()
    {
        if (AnimalsManager.Instance.IsNight && AnimalsManager.Instance.GetBlockSleeping == false)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Linear scan of the controller's parameters, used before touching a parameter that only some
    /// animators have.
    /// </summary>
    protected bool AnimatorHasParameter(string paramName)
    {
        foreach (AnimatorControllerParameter param in _animator.parameters)
        {
            if (param.name == paramName)
            {
                return true;
            }
        }
        return false;
    }
}
