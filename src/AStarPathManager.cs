/*
 * Spreads pathfinding and collision raycasts for all registered animals across frames: each frame
 * serves at most one path search and one raycast in request order. A rotating batch of ten animals
 * gets an avoidance vector. Requests only reorder a shared list with one entry per CustomAIPath.
 * Registration also forwards each path to the stuck handler.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Pathfinding;

public class AStarPathManager : BufferManager
{
    /// <summary>
    /// Per-animal queue slots. -1 means no pending request, and a non-negative value is the
    /// position in that queue, where lower is served first.
    /// </summary>
    private struct AnimalQueueInfo
    {
        public CustomAIPath AnimalCustomAIPath;
        public int PathQueue;
        public int CollisionDetectorQueue;
    }

    /// <summary>
    /// Start of the next batch of ten entries for avoidance computation. It wraps to 0 after the
    /// end of the list.
    /// </summary>
    private int _currentAvoidanceVectorIndex;

    public static AStarPathManager Instance { get; set; }

    public AnimalsStuckHandler AnimalsStuckHandler => _animalStuckHandler;

    [SerializeField] private AnimalsStuckHandler _animalStuckHandler;

    /// <summary>
    /// Holds structs, so every update copies an entry out, changes it, and writes it back by index.
    /// </summary>
    private List<AnimalQueueInfo> _pathCollisionQueue = new List<AnimalQueueInfo>();

    /// <summary>
    /// Only stops path searches. Collision raycasts and avoidance keep running.
    /// </summary>
    public bool TurnOff = false;

    private void Awake()
    {
        Instance = this;
    }

    protected override void Update()
    {
        base.Update();

        QueuePathFindingUpdate();

        QueueCollisionDetectionUpdate();

        CalculateAvoidanceVectorUpdate();

        if (_debugMode) DebugQueue();
    }

    public void AddPathRequest(CustomAIPath animalCustomAIPath)
    {
        // Only animals added with AddCustomAIPathToBase can queue. Unknown paths are logged and
        // ignored.
        int indexElementWithAnimal = _pathCollisionQueue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath);

        if (indexElementWithAnimal == -1)
        {
            Debug.Log("OperateIndex wrong for: " + animalCustomAIPath.name);
            return;
        }

        // Places the animal behind every queued one. When nothing is queued, the max is -1 and the
        // new value is 0. A repeat request moves an already queued animal to the back.
        int maxQueueForPath = _pathCollisionQueue.Max(x => x.PathQueue);
        var queueInfo = _pathCollisionQueue[indexElementWithAnimal];
        queueInfo.PathQueue = maxQueueForPath + 1;
        _pathCollisionQueue[indexElementWithAnimal] = queueInfo;
    }

    private void QueuePathFindingUpdate()
    {
        if (TurnOff) return;

        int min = int.MaxValue;
        int indexOfcheckedAnimal = -1;

        for (int i = 0; i < _pathCollisionQueue.Count; i++)
        {
            // Picks the lowest non-negative slot. Ties keep the earliest list entry.
            if (_pathCollisionQueue[i].PathQueue >= 0)
            {
                if (min > _pathCollisionQueue[i].PathQueue)
                {
                    min = _pathCollisionQueue[i].PathQueue;
                    indexOfcheckedAnimal = i;
                }
            }
        }
        if (indexOfcheckedAnimal != -1)
        {
            _pathCollisionQueue[indexOfcheckedAnimal].AnimalCustomAIPath.SearchPath();

            var animalQueueTmp = _pathCollisionQueue[indexOfcheckedAnimal];
            animalQueueTmp.PathQueue = -1;
            _pathCollisionQueue[indexOfcheckedAnimal] = animalQueueTmp;

            // Moves every other queued animal forward one place. For example, slots 0, 1, 2 become
            // -1, 0, 1 after serving the first.
            for (int i = 0; i < _pathCollisionQueue.Count; i++)
            {
                if (_pathCollisionQueue[i].PathQueue != -1)
                {
                    var tmpQueueWithAnimal = _pathCollisionQueue[i];
                    tmpQueueWithAnimal.PathQueue--;
                    _pathCollisionQueue[i] = tmpQueueWithAnimal;
                }
            }

        }
    }

    public void AddCollisionDetectionRequest(CustomAIPath animalCustomAIPath)
    {
        int indexElementWithAnimal = _pathCollisionQueue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath);

        if(indexElementWithAnimal == -1)
        {
            Debug.Log("OperateIndex wrong for: " + animalCustomAIPath.name);
            return;
        }

        // Starting at 0 rather than the list max means the first request gets slot 1, not 0.
        int maxQueueForColl = 0;
        foreach (var animehalInfo in _pathCollisionQueue)
        {
            if(animehalInfo.CollisionDetectorQueue > maxQueueForColl)
            {
                maxQueueForColl = animehalInfo.CollisionDetectorQueue;
            }
        }

        var queueInfo = _pathCollisionQueue[indexElementWithAnimal];
        queueInfo.CollisionDetectorQueue = maxQueueForColl + 1;
        _pathCollisionQueue[indexElementWithAnimal] = queueInfo;

    }

    private void QueueCollisionDetectionUpdate()
    {
        int min = int.MaxValue;
        int indexOfcheckedAnimal = -1;

        for (int i = 0; i < _pathCollisionQueue.Count;i++)
        {
            if (_pathCollisionQueue[i].CollisionDetectorQueue >= 0)
            {
                if (min > _pathCollisionQueue[i].CollisionDetectorQueue)
                {
                    min = _pathCollisionQueue[i].CollisionDetectorQueue;
                    indexOfcheckedAnimal = i;
                }
            }
        }

        if (indexOfcheckedAnimal != -1)
        {
            // One raycast per frame at most, served the same way as path searches.
            _pathCollisionQueue[indexOfcheckedAnimal].AnimalCustomAIPath.UseRaycast();

            var animalQueueTmp = _pathCollisionQueue[indexOfcheckedAnimal];
            animalQueueTmp.CollisionDetectorQueue = -1;
            _pathCollisionQueue[indexOfcheckedAnimal] = animalQueueTmp;

            for (int i =0;i < _pathCollisionQueue.Count; i++)
            {
                if (_pathCollisionQueue[i].CollisionDetectorQueue != -1)
                {
                    var tmpQueueWithAnimal = _pathCollisionQueue[i];
                    tmpQueueWithAnimal.CollisionDetectorQueue--;
                    _pathCollisionQueue[i] = tmpQueueWithAnimal;
                }
            }

        }
    }

    /// <summary>
    /// for each call for this function calculate vectorAvoidance for next 10 animals in queue
    /// </summary>
    private void CalculateAvoidanceVectorUpdate()
    {
        int countAnimalInBuffor = _pathCollisionQueue.Count;

        // Ten per frame bounds cost. For example, 25 animals are covered in three frames: 0-9,
        // 10-19, 20-24. The index then reaches 30 and wraps to 0.
        int amoutCalculateAvoidanceVectorInFrame = 10;

        int index = _currentAvoidanceVectorIndex + amoutCalculateAvoidanceVectorInFrame;

        for (int i = _currentAvoidanceVectorIndex; i < index; i++)
        {
            // Guards against the batch running past the end, including when the list shrank since
            // the last frame.
            if (countAnimalInBuffor <= i) break;

            CustomAIPath customAIPath = _pathCollisionQueue[i].AnimalCustomAIPath;

            if (customAIPath.GetEnableLocalAvoidance)
            {
                CalculateAvoidanceVectorForCustomAIPath(customAIPath);
            }
        }

        _currentAvoidanceVectorIndex = index;
        if (_currentAvoidanceVectorIndex >= countAnimalInBuffor)
        {
            _currentAvoidanceVectorIndex = 0;
        }
    }

    private void CalculateAvoidanceVectorForCustomAIPath(CustomAIPath aIPath)
    {
        Vector3 avoidanceVector = Vector3.zero;
        float maxWeight = 0f;

        Vector3 aiPosition = aIPath.transform.position;
        aiPosition.y = 0f; // set y to ground level to calculate proper offset 

        // Pushes away from every other animal that has local avoidance enabled and is marked for
        // avoidance calculation. Closer animals weigh more.
        foreach (AnimalQueueInfo animalQueueInfo in _pathCollisionQueue)
        {
            CustomAIPath customAIPathChecked = animalQueueInfo.AnimalCustomAIPath;

            //Skip checking for destinationAnimal and when localobstacle is disable
            if (customAIPathChecked == aIPath) continue;
            if (!animalQueueInfo.AnimalCustomAIPath.GetEnableLocalAvoidance) continue;
            if (!animalQueueInfo.AnimalCustomAIPath.CalculateAvoidanceForThisObject) continue;

            Vector3 checkedAniPosition = customAIPathChecked.transform.position;
            checkedAniPosition.y = 0f;

            Vector3 fromObstacleToSource = aiPosition - checkedAniPosition;
            Vector3 fromObstacleToSourceNormalized = fromObstacleToSource.normalized;
            float fromObstacleToSourceMagnitude = fromObstacleToSource.magnitude;
            // The weight falls off with squared flat distance. With a modifier of 1, a neighbour 3
            // units away gives 45 - 9 = 36, and beyond about 6.7 units the weight becomes zero or
            // negative.
            float dotProduct = 45f - (fromObstacleToSourceMagnitude * fromObstacleToSourceMagnitude / customAIPathChecked.AvoidanceRangeModificator); ;

            // maxWeight starts at 0, so negative weights never raise it. It is the strongest
            // single push and later scales the result.
            if (dotProduct > maxWeight) maxWeight = dotProduct;
            dotProduct = Mathf.Clamp(dotProduct, 0f, Mathf.Infinity);

            // Clamping drops far neighbours instead of letting them pull the animal closer.
            avoidanceVector += fromObstacleToSourceNormalized * dotProduct;
        }

        // Only the direction of the combined push is kept.
        avoidanceVector = avoidanceVector.normalized;

        Vector3 directionOfMovement = aIPath.GetDirOfMovement.normalized; // using only the value of the vector, not its length, for calculate dot product

        // Avoidance is applied only when the push points mostly against the movement, at more than
        // about 107 degrees from it. Otherwise the vector and the weight are zeroed.
        if (Vector3.Dot(avoidanceVector, directionOfMovement) < -0.3f)
        {
            // The vector is scaled by the strongest push and then turned 70 degrees about the up
            // axis, steering around the obstacle instead of reversing.
            aIPath.SetWeightAvoidance = maxWeight;
            avoidanceVector *= maxWeight;

            // rotate vector when the avoidance opposes the movement
            avoidanceVector = Quaternion.AngleAxis(70, Vector3.up) * avoidanceVector; 
        }
        else
        {
            aIPath.SetWeightAvoidance = 0f;
            avoidanceVector *= 0f;
        }

        aIPath.SetAvoidanceVector = avoidanceVector;
    }

    private void DebugQueue()
    {
        int pathLen = 0;
        int collLen = 0;
        foreach (var animal in _pathCollisionQueue)
        {
            if (animal.CollisionDetectorQueue != -1) collLen++;
            if (animal.PathQueue != -1) pathLen++;
        }
        Debug.Log($"Bufor: path: {pathLen} coll: {collLen}");
    }

    protected override void DebugUpdate()
    {
        // The debug string is rebuilt from scratch with one line per registered animal.
        _debug = null;
        foreach (AnimalQueueInfo animalQueueInfo in _pathCollisionQueue)
        {
            Transform animalTransform = animalQueueInfo.AnimalCustomAIPath.GetComponent<Transform>();
            string newText = $"name of Animal : {animalTransform.name}, transform inst ID: {animalTransform.GetInstanceID()}, pathQ: {animalQueueInfo.PathQueue}, CollisQ: {animalQueueInfo.CollisionDetectorQueue} \n";
            _debug += newText;
        }
    }

    public override void AddCustomAIPathToBase(CustomAIPath animalCustomAIPath)
    {
        // Unity's null check and the FindIndex test keep a single entry per path. New entries
        // start with no pending requests.
        if (animalCustomAIPath && _pathCollisionQueue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath) == -1)
        {
            AnimalQueueInfo animalQueueInfo;
            animalQueueInfo.AnimalCustomAIPath = animalCustomAIPath;
            animalQueueInfo.CollisionDetectorQueue = -1;
            animalQueueInfo.PathQueue = -1;
            _pathCollisionQueue.Add(animalQueueInfo);

            // The stuck handler is registered and removed together with the queue entry, so both
            // stay in step.
            _animalStuckHandler.AddCustomAIPathToBase(animalCustomAIPath);
        }
    }

    public override void RemoveCustomAIPathFromBase(CustomAIPath animalCustomAIPath)
    {
        int indexElementWithAnimal = _pathCollisionQueue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath);
        if (indexElementWithAnimal != -1)
        {
            _pathCollisionQueue.RemoveAt(indexElementWithAnimal);

            _animalStuckHandler.RemoveCustomAIPathFromBase(animalCustomAIPath);
        }
    }
}
