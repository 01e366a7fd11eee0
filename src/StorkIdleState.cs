/*
 * Idle state for a perched stork. It turns kinematic, enables its colliders and waits a random 30
 * to 100 seconds before returning StorkTakeOffState; it leaves earlier if DetectPredator supplies
 * another state.
 */
using System;
using UnityEngine;

public class StorkIdleState : BaseState
{
    private float _timeLeftToFly;
    public StorkIdleState(GameObject gameObject) : base(gameObject)
    {
    }
    public override void StartState()
    {
        base.StartState();
        _animator.SetInteger(lx, 1);
        _rigidbody.isKinematic = true;
        _timeLeftToFly = UnityEngine.Random.Range(30f, 100f);
        _animalHealth.SetAllColl(true);
    }

    public override Type Tick()
    {
        if (_aIAnimal.DetectPredator(out System.Type newState))
            return newState;

        _timeLeftToFly -= Time.deltaTime;

        if (_timeLeftToFly < 0)
        {
            return typeof(StorkTakeOffState);
        }
        return GetType();
    }
}
