/*
 * Moves an AI agent in a straight line to a target at constant speed by interpolating from the
 * start point to the target. It turns the agent to face the way it moves and feeds the animator's
 * "Speed" value. MoveTo records the start, target and distance and resets progress. Update, or
 * FixedUpdate when usePhysics is set, advances _fracJurney until it reaches 1, then sets
 * IsTargetReached and raises OnTargetReach.
 */
using UnityEngine;

public class SimpleMovementController : AIMovementController
{
    #region Variables
    [SerializeField] private float _movementSpeed = 10f;
    [SerializeField] private bool _canMove = true;
    [SerializeField] private bool usePhysics;
    private Vector3 _initPosition = Vector3.zero;
    private Vector3 _movementTarget = Vector3.zero;

    /// <summary>
    /// Marks "no previous position yet"; while it is set, facing stays as it is. It is only
    /// replaced after the first step and is never reset by MoveTo.
    /// </summary>
    private Vector3 _lastFramePosition = new Vector3(-99999f, -99999f, -99999f);

    private float _distance;
    private float _timeCounter = 0f;
    private float _fracJurney = 0f;
    #endregion


    #region Unity calls
    protected override void Awake()
    {
        base.Awake();
        _movementTarget = transform.position;
    }
    #endregion


    #region Movement
    public override void MoveTo(Vector3 position)
    {
        IsTargetReached = false;
        _movementTarget = position;
        _initPosition = transform.position;
        // A zero distance makes the first advance divide by zero, which gives +Infinity.
        // Vector3.Lerp clamps its t value, so the next frame places the agent on the target and it
        // counts as reached.
        _distance = Vector3.Distance(transform.position, position);
        _timeCounter = 0f;
        _fracJurney = 0f;
    }

    public override void StopMovement()
    {
        // With the target set to the current position and progress at 1, the next frame keeps the
        // agent in place, marks the target reached and raises OnTargetReach.
        _movementTarget = transform.position;
        _fracJurney = 1f;
    }
    #endregion

    void Update()
    {
        if (usePhysics)
        {
            return;
        }
        // This is the step about to be applied this frame, divided by frame time. Progress grows
        // by deltaTime * speed / distance per frame, so its size is close to _movementSpeed, for
        // example 10.
        Vector3 vel = (Vector3.Lerp(_initPosition, _movementTarget, _fracJurney) - transform.position) / Time.deltaTime;

        if (IsTargetReached || !_canMove)
        {
            vel = Vector3.zero;
        }

        if (Animator)
        {
            Animator.SetFloat("Speed", Mathf.Abs(vel.magnitude));
        }

        if(IsTargetReached || !_canMove)
        {
            return;
        }

        // The position is set outright on every frame, so any outside change to it is overwritten
        // while the agent is moving.
        transform.position = Vector3.Lerp(_initPosition, _movementTarget, _fracJurney);

        if (_lastFramePosition == new Vector3(-99999f, -99999f, -99999f))
            transform.forward = transform.forward;
        else
            transform.forward = (transform.position - _lastFramePosition).normalized;

        if (_fracJurney >= 1f)
        {
            IsTargetReached = true;
            OnTargetReach?.Invoke();
            return;
        }

        // For example, speed 10 and distance 5 reach progress 1 after 0.5 s of frames. The next
        // frame puts the agent exactly on the target and fires the event.
        _timeCounter += (Time.deltaTime * _movementSpeed);
        _fracJurney = _timeCounter / _distance;

        _lastFramePosition = transform.position;
    }

    void FixedUpdate()
    {
        if (!usePhysics)
        {
            return;
        }
        // Inside FixedUpdate, Time.deltaTime returns the fixed time step.
        Vector3 vel = (Vector3.Lerp(_initPosition, _movementTarget, _fracJurney) - transform.position) / Time.deltaTime;

        if (IsTargetReached || !_canMove)
        {
            vel = Vector3.zero;
        }

        if (Animator)
        {
            Animator.SetFloat("Speed", Mathf.Abs(vel.magnitude));
        }
        if (IsTargetReached || !_canMove)
        {
            return;
        }

        // Even in physics mode, the transform is moved directly and not through a Rigidbody.
        transform.position = Vector3.Lerp(_initPosition, _movementTarget, _fracJurney);

        if (_lastFramePosition == new Vector3(-99999f, -99999f, -99999f))
            transform.forward = transform.forward;
        else
            transform.forward = (transform.position - _lastFramePosition).normalized;

        if (_fracJurney >= 1f)
        {
            IsTargetReached = true;
            OnTargetReach?.Invoke();
            return;
        }

        _timeCounter += (Time.deltaTime * _movementSpeed);
        _fracJurney = _timeCounter / _distance;

        _lastFramePosition = transform.position;
    }
}
