/*
 * Makes an animal flee from its enemy at running speed. A flee point is searched with the animal's
 * RunningAwayDistance whenever PosToGo is zero. The state ends in IdleState when the path target
 * is reached or after ten seconds. Both exits go through ResetSeeEnemy, which forgets the enemy
 * and zeroes PosToGo so the next escape starts fresh.
 */
using System;
using UnityEngine;

public class RunningAwayState : BaseState
{
    private const float _timerRunningAway = 10f;
    private float _timeLeftRunningAway;
    private int _debugIterator;
    private float _runningAwayDistance = 70f;
    public RunningAwayState(GameObject gameObject) : base(gameObject)
    {
        _timeLeftRunningAway = _timerRunningAway;
        // The field's initial 70 is replaced at construction by the animal's own flee distance.
        _runningAwayDistance = _aIAnimal.RunningAwayDistance;
    }

    public override void StartState()
    {
        base.StartState();
        _timeLeftRunningAway = _timerRunningAway;
        // The path component also gets ChangeToIdle as its arrival callback; GoToSleepState and
        // SearchEatPathState clear it when they start.
        _customAIPath.OnTargetReach = _aIAnimal.ChangeToIdle;
    }

    public override Type Tick()
    {
        _customAIPath.CanMove = true;
        _customAIPath.SetTargetSpeed = _aIAnimal.RunningSpeed;
        if (_aIAnimal.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPosAwayFromEnemy, _runningAwayDistance);
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }

        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
        
        if (_customAIPath.IsTargetReached)
            return ResetSeeEnemy();

        return TimeRunningAway();
    }

    private Type TimeRunningAway()
    {
        _timeLeftRunningAway -= Time.deltaTime;
        if (_timeLeftRunningAway < 0f)
        {
            // The countdown is refilled here because StartState is the only other place that sets
            // it.
            _timeLeftRunningAway = _timerRunningAway;
            return ResetSeeEnemy();
        }
        return GetType();
    }

    private Type ResetSeeEnemy()
    {
        _aIAnimal.Enemy = null;
        _aIAnimal.PosToGo = Vector3.zero;
        return typeof(IdleState);
    }
}
