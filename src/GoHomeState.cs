/*
 * Walks an animal to a point within 4 units of the animal manager's home position at walking
 * speed, picking that point once while PosToGo is zero. A detected predator, hunger or the end of
 * the walking timer moves it on to another state. Reaching the path target calls ChangeToIdle.
 */
using System;
using UnityEngine;

public class GoHomeState : BaseState
{
    public GoHomeState(GameObject gameObject) : base(gameObject)
    {

    }

    public override void StartState()
    {
        base.StartState();
        _customAIPath.OnTargetReach = _aIAnimal.ChangeToIdle;
    }

    public override Type Tick()
    {
        if (_aIAnimal.DetectPredator(out Type t))
        {
            return t;
        }

        _customAIPath.CanMove = true;
        _customAIPath.SetTargetSpeed = _aIAnimal.WalkingSpeed;

        if (_aIAnimal.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPositionCloseToPoint, _animalsManager.HomePosition.position, 4f); // Set position to go
            _aIAnimal.TimeLeftResetWalking = AIBasic.TimerResetWalking;
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }

        // Hunger is checked after the path request, so the trip home can be cut short by
        // SearchEatPathState.
        if (CheckingHunger())
        {
            return typeof(SearchEatPathState);
        }

        if (ResetTimerToResetWalking())
        {
            _aIAnimal.PosToGo = Vector3.zero;
            return typeof(IdleState);
        }

        return typeof(GoHomeState);
    }
}
