/*
 * Abstract base for movement controllers: subclasses implement MoveTo and StopMovement, set
 * IsTargetReached and invoke OnTargetReach, while Awake caches the Animator for them.
 */
using UnityEngine;
using System;

public abstract class AIMovementController : MonoBehaviour
{
    protected Animator Animator { get; private set; }
    public bool IsTargetReached { get; protected set; }
    public Action  OnTargetReach
    {
        get => _onTargetReach;
        set => _onTargetReach = value;
    }
    Action _onTargetReach;

    public abstract void MoveTo(Vector3 position);
    public abstract void StopMovement();

    protected virtual void Awake()
    {
        Animator = GetComponent<Animator>();
    }
}
