/*
 * Test agent for 2D local avoidance. Each physics step it heads toward an objective, blends in a
 * push away from every other agent within 4 units, and applies a unit force to its Rigidbody2D
 * toward that direction. Update draws debug lines, times a distance loop and turns the object to
 * face its velocity. The other agents are gathered once in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalAvoidanceTestAgent : MonoBehaviour
{
    public float MaxSpeed = 1;
    public Vector2 VectorMovement;
    public float VectorMovementLength;

    public Vector2 VectorAvoidance;

    public float Speed;

    public float WeightAvoidance;

    [SerializeField] Rigidbody2D _rb;

    [SerializeField] private Transform _movObjective;

    private List<Transform> _otherAgents = new List<Transform>();

    private void Awake()
    {
        VectorMovement = VectorMovement.normalized;

        // The list includes this agent itself; CalculateSumOfAvoidanceVectors skips it, and
        // CalculateDistanceTest relies on the list never being empty.
        LocalAvoidanceTestAgent[] otherAgentsFromScene = FindObjectsOfType<LocalAvoidanceTestAgent>();
        foreach (LocalAvoidanceTestAgent item in otherAgentsFromScene)
        {
            _otherAgents.Add(item.transform);
        }
    }

    private void Update()
    {
        CalculateDistanceTest();

        Debug.DrawLine(transform.position, transform.position + (Vector3)VectorMovement, Color.yellow);
        Debug.DrawLine(transform.position, transform.position + (Vector3)_rb.velocity, Color.green);
        Debug.DrawLine(transform.position, transform.position + (Vector3)VectorAvoidance, Color.blue);

        Vector2 vectorToDraw = _rb.velocity.normalized;
        // Atan2 gives the heading from +X, and subtracting 90 points the object's up axis along
        // it: velocity (0,1) gives 90, so Z rotation 0. The turn is limited to 100 degrees per
        // second.
        float angleFromXAxis = Mathf.Atan2(vectorToDraw.y, vectorToDraw.x) * Mathf.Rad2Deg;

        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, 0, angleFromXAxis - 90f), Time.deltaTime * 100f);
    }

    private void FixedUpdate()
    {
        VectorAvoidance = CalculateSumOfAvoidanceVectors();

        Vector2 mainVector = (_movObjective.position - transform.position).normalized;

        VectorMovement = mainVector;
        VectorMovement += VectorAvoidance;
        // After normalizing, the length is 1, or 0 when goal and avoidance cancel exactly.
        VectorMovement = VectorMovement.normalized;

        VectorMovementLength = VectorMovement.magnitude;

        float scale = Mathf.Clamp01(Speed / MaxSpeed);

        // The force has length one and points from the current velocity toward the unit desired
        // velocity, steering the body toward that velocity.
        Vector2 vectorDirSpeed = (VectorMovement - _rb.velocity).normalized;

        _rb.AddForce(vectorDirSpeed);

        Speed = _rb.velocity.magnitude;
    }

    private void CalculateDistanceTest()
    {
        // Measures the wall-clock time of 1000 distance calls against the first listed agent and
        // reports it in milliseconds.
        float deltaTime = Time.realtimeSinceStartup;

        for (int i = 0; i < 1000; i++)
        {
            Vector3.Distance(transform.position, _otherAgents[0].position);
        }

        deltaTime = Time.realtimeSinceStartup - deltaTime;

        Utils.ShowTimeInMs(deltaTime, "");
    }

    private Vector2 CalculateSumOfAvoidanceVectors()
    {
        Vector2 baseAvoidVector = Vector2.zero;

        float strongestAvoidVectorLength = 0.0f;
        
        foreach (Transform otherTransform in _otherAgents)
        {
            if (otherTransform == transform) { continue; }

            // Each agent closer than 4 units pushes away from itself with weight 4 minus the
            // distance: at distance 1 the weight is 3, and at distance 5 the weight of -1 is
            // clamped to 0.
            Vector2 dirToRaise = transform.position - otherTransform.position;
            Vector2 normalized = dirToRaise.normalized;
            float desity = dirToRaise.magnitude;

            float distanceToRaise = 4;

            float lengthAvoidedVector = distanceToRaise - desity;

            // The strongest weight is taken before clamping, so if no agent is within 4 units it
            // stays 0 and the returned vector is zero.
            if (lengthAvoidedVector > strongestAvoidVectorLength)
            {
                strongestAvoidVectorLength = lengthAvoidedVector;
            }

            lengthAvoidedVector = Mathf.Clamp(lengthAvoidedVector, 0, float.PositiveInfinity);

            baseAvoidVector += normalized * lengthAvoidedVector;
        }

        baseAvoidVector = baseAvoidVector.normalized;

        WeightAvoidance = strongestAvoidVectorLength;

        baseAvoidVector *= WeightAvoidance;

        // The summed direction is normalized, scaled by the nearest agent's weight, then turned 60
        // degrees counterclockwise about Z, so the push points partly sideways instead of straight
        // away.
        baseAvoidVector = Quaternion.AngleAxis(60, Vector3.forward) * baseAvoidVector;

        return baseAvoidVector;
    }
}
