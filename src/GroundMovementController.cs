using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
[RequireComponent(typeof(AIPath))]
public class GroundMovementController : AIMovementController      
{
    /// <summary>
    /// Arrival radius in world units; for example, being 1.5 from the destination counts as reached
    /// and 1.8 does not.
    /// </summary>
    public float RequiredDistance = 1.7f;
    private CustomAIPath _animalCustomAIPath;
    private float distBetweenPoints;
    private Vector3 destinationPoint;
    public Vector3 DestinationPoint { get => destinationPoint; }

    protected override void Awake()
    {
        base.Awake();                                                             //базовый вызов
        _animalCustomAIPath = GetComponent<CustomAIPath>();
    }

    public override void MoveTo(Vector3 position)                                 //переопределение функции движения
    {
        // Cleared before the request so that the next Update can report arrival at the new point.
        IsTargetReached = false;
        _animalCustomAIPath.SendPathRequest(position);
        destinationPoint = position;
    }
    /// <summary>
    /// Empty, so this controller has no stop behaviour of its own.
    /// </summary>
    public override void StopMovement(){}

    void Update()
    {
        //calculating distance between animal and destination point
        if (destinationPoint != Vector3.zero)                               //если точка о назначениии не существует, то пропуск вычислений
        {
            // While the destination is Vector3.zero, the distance keeps its last value.
            distBetweenPoints = Vector3.Distance(transform.position, destinationPoint);
        }

        //if distance between animal and destination point less than required distance 
        if (distBetweenPoints <= RequiredDistance)                         //если расстояние меньше заданного, то переход к следюущей точке
        {
            // Raised once per arrival; leaving the radius resets the flag so that a later arrival
            // fires again.
            if (IsTargetReached == false)
            {
                IsTargetReached = true;
                
                OnTargetReach?.Invoke();
            }
        }
        else
        {
            IsTargetReached = false;
        }
    }

    private void OnEnable() { }

    private void OnDisable() { }
}
