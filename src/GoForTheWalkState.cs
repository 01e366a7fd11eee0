/*
 * Moves an animal to a new destination and returns to IdleState once it arrives or the walking
 * timer runs out. A zero PosToGo means no destination yet. Guard-mode animals stay within
 * GuardRadius of their guard point. Wild animals keep roughly their heading, and tame animals pick
 * a nearby spot, unless the heat map shows the way crosses something. IsKicked widens the next
 * tame choice.
 */
using MalbersAnimations.Controller;
using System;
using UnityEngine;

public class GoForTheWalkState : BaseState
{
    /// <summary>
    /// When set, the next tame destination uses range 10 instead of 7 and skips the heat-map check.
    /// The flag clears after that one choice.
    /// </summary>
    public bool IsKicked = false;

    public GoForTheWalkState(GameObject gameObject) : base(gameObject)
    {

    }

    public override void StartState()
    {
        base.StartState();
        _rigidbody.isKinematic = false;
        // Reaching the path target hands control to ChangeToIdle.
        _customAIPath.OnTargetReach = _aIAnimal.ChangeToIdle;
        if(AnimatorHasParameter("Landing"))
        {
            _animator.ResetTrigger("Landing");
        }
    }

    public override Type Tick()
    {
        // An unhurt animal going back to base runs and ignores predators; otherwise a detected
        // predator ends the walk.
        if(_animalHealth.WasHurt == false && _aIAnimal.GoingBackToBase)
        {
            _customAIPath.SetTargetSpeed = _aIAnimal.RunningSpeed;
        }
        else
        if (_aIAnimal.DetectPredator(out Type t))
        {
            return t;
        }
        else
        {
            _customAIPath.SetTargetSpeed =_aIAnimal.WalkingSpeed;
        }

        _customAIPath.CanMove = true;
        if (_customAIPath.CustomAnimationControl)
        {
            _animator.SetInteger(lx, 0);
        }

        // A guard target is searched for first, so the general search below only runs if the guard
        // search leaves PosToGo at zero.
        if(_aIAnimal.Mode == AIAnimal2_0.SystemMode.Guard && _aIAnimal.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPositionCloseToPoint, _aIAnimal.PlaceToGuard.position, _aIAnimal.GuardRadius); // Set position to go
            _aIAnimal.TimeLeftResetWalking = AIBasic.TimerResetWalking;
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }

        if (_aIAnimal.PosToGo == Vector3.zero)
        {
            if (_aIAnimal.IsWild)
            {
                SearchingForTheRightRoad(GoInSimilarDirection, 30f); // Set position to go
                _aIAnimal.TimeLeftResetWalking = AIBasic.TimerResetWalking;
                _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
            }
            else
            {
                if (IsKicked == false)
                {
                    SearchingForTheRightRoad(RandomPosToGo, 7f); // Set position to go
                    if (CollisionHeatMapManager.Instance.CheckIntersaction(transform.position, _aIAnimal.PosToGo))
                    {
                        return GoToIdleState();
                    }
                    else
                    {
                        _aIAnimal.TimeLeftResetWalking = AIBasic.TimerResetWalking;
                        _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                    }
                }
                else
                {
                    SearchingForTheRightRoad(RandomPosToGo, 10f);
                    _aIAnimal.TimeLeftResetWalking = AIBasic.TimerResetWalking;
                    _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                }

                IsKicked = false;
            }
        }
        else
        {
            // Arrival distance scales with avoidance weight: e.g. RequiredDistance 2 and weight 15
            // give 2 * 1.5 = 3 units.
            float requiredDist = _customAIPath.RequiredDistance * (_customAIPath.GetWeightAvoidance / 10f);
            if (Vector3.Distance(transform.position, _aIAnimal.PosToGo) < requiredDist)
            {
                return GoToIdleState();
            }
        }

        if (ResetTimerToResetWalking())
        {
            _aIAnimal.PosToGo = Vector3.zero;
            return typeof(IdleState);
        }

        return typeof(GoForTheWalkState);
    }

    private Type GoToIdleState()
    {
        _aIAnimal.PosToGo = Vector3.zero;
        return typeof(IdleState);
    }
}
