/*
 * Default resting state. Each Tick checks predators, hunger and sleepiness in that order, then
 * keeps the animal still while it counts down the walking timer. When that timer drops below zero
 * it is reset and the animal goes walking. Flying animals also count down a flight timer that
 * leads to TakeOffState.
 */
using System;
using UnityEngine;
public class IdleState : BaseState
{
    public IdleState(GameObject gameObject) : base(gameObject)
    {
        // The walking timer is reset at construction, so it holds a value before the first Tick
        // reads it.
        ResetRandomTimerWalking();
    }


    public override void StartState()
    {
        base.StartState();
        _aIAnimal.ResetAnimalFoodContainer();
        // Entering idle ends any forced sleep, so a later GoToSleepState asks AnimalsManager for a
        // spot instead of skipping the request.
        _aIAnimal.IsForcedToSleep = false;
    }
    public override Type Tick()
    {
        if (_aIAnimal.DetectPredator(out Type predatorState))
            return predatorState;
        if (CheckingHunger())
            return typeof(SearchEatPathState);
        if (CheckSleep())
            return typeof(GoToSleepState);

        _rigidbody.isKinematic = false;

        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
        // Zeroing PosToGo makes movement states that test for a zero target, such as OnFireState
        // and RunningAwayState, pick a fresh one.
        _aIAnimal.PosToGo = Vector3.zero;
        _customAIPath.CanMove = false;
        // The walking timer is stored on the animal, not in this state, so its count survives
        // trips through other states.
        _aIAnimal.TimeLeftForWalking -= Time.deltaTime;
        if (_aIAnimal.TimeLeftForWalking < 0)
        {
            ResetRandomTimerWalking();
            return typeof(GoForTheWalkState);
        }
        if (_aIAnimal.IsFlying)
        {
            _aIAnimal.TimeLeftFly -= Time.deltaTime;
            if (_aIAnimal.TimeLeftFly < 0)
            {
                _aIAnimal.ResetTimerFly();
                return typeof(TakeOffState);
            }
        }
        return typeof(IdleState);
    }
}
