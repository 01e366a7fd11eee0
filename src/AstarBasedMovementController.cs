/*
 * Drives movement through an A* AIPath component: MoveTo sets its destination and clears
 * IsTargetReached, and FixedUpdate watches reachedEndOfPath to raise OnTargetReach and feeds a
 * clamped speed to the Animator.
 */
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
[RequireComponent(typeof(AIPath))]
public class AstarBasedMovementController : AIMovementController
{
    private AIPath _aIPath;
    private Rigidbody _rigidBody;

    protected override void Awake()
    {
        base.Awake();
        _aIPath = GetComponent<AIPath>();
        _rigidBody = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        _aIPath.enabled = true;
    }

    private void OnDisable()
    {
        _aIPath.enabled = false;
        Animator.SetFloat("Speed", 0f);
    }

    protected void FixedUpdate()
    {
        // The callback fires only on the false-to-true change, so it runs once per arrival rather
        // than on every physics step.
        if (!IsTargetReached && _aIPath.reachedEndOfPath)
        {
            IsTargetReached = _aIPath.reachedEndOfPath;

            OnTargetReach?.Invoke();
        }

        IsTargetReached = _aIPath.reachedEndOfPath;

        // Speed is capped at 0.2, so a velocity of 3 still sends 0.2 to the Animator.
        float speed = Mathf.Clamp(_rigidBody.velocity.magnitude, 0f, 0.2f);
        Animator.SetFloat("Speed", speed);
    }

    public override void MoveTo(Vector3 position)
    {
        IsTargetReached = false;
        _aIPath.destination = position;
    }

    public override void StopMovement()
    {
        _aIPath.destination = transform.position;
    }
}
