/*
 * Walks a fluffy animal to its point of interest and holds it there, using Animer value 8 for the
 * resting pose. Each Tick sets running speed, then handles one of three cases. With no
 * InterestingPoint transform the animal stands still in the pose. Within 1 unit of PointOfInterest
 * its body is locked and turned to the point's rotation. Otherwise, in SleepInPlace mode, it paths
 * to the point. Outside SleepInPlace mode a two-second timer shows value 9 and then returns the
 * animal to IdleState.
 */
using System;
using UnityEngine;

public class PigGoToSleepStateForced : BaseState
{
    private AIFluffy _aIPigV2_0;
    int _animerIntAnimator = Animator.StringToHash("Animer");
    private float _timeLeftShowPlace;
    private const float _timerShowPlace = 2f;

    public PigGoToSleepStateForced(GameObject gameObject) : base(gameObject)
    {
        _aIPigV2_0 = gameObject.GetComponent<AIFluffy>();
        _timeLeftShowPlace = _timerShowPlace;
    }
    public override Type Tick()
    {
        _customAIPath.SetTargetSpeed = _aIAnimal.RunningSpeed;

        if (_aIPigV2_0.InterestingPoint == null)
        {
            _customAIPath.CanMove = false;
            if (_customAIPath.CustomAnimationControl)
                _animator.SetInteger(_animerIntAnimator, 8);
        }
        else if (Vector3.Distance(transform.position, _aIPigV2_0.PointOfInterest) < 1f)
        {
            _customAIPath.CanMove = false;
            // A kinematic body stops physics from pushing the animal off the point while it rests;
            // walking or leaving for IdleState makes it non-kinematic again.
            _rigidbody.isKinematic = true;
            transform.rotation = _aIPigV2_0.InterestingPoint.rotation;
            if (_customAIPath.CustomAnimationControl)
                _animator.SetInteger(_animerIntAnimator, 8);
        }
        else if (_aIPigV2_0.Mode == AIAnimal2_0.SystemMode.SleepInPlace)
        {
            _rigidbody.isKinematic = false;
            _customAIPath.CanMove = true;
            if (_customAIPath.CustomAnimationControl)
                _animator.SetInteger(_animerIntAnimator, 0);
            // A path is requested only when the target changes, so a fixed point is requested once
            // rather than every frame.
            if (_aIAnimal.PosToGo != _aIPigV2_0.PointOfInterest)
            {
                _aIAnimal.PosToGo = _aIPigV2_0.PointOfInterest;
                _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
            }
        }
        // This check runs after the branches above, so value 9 set here replaces the 8 or 0 chosen
        // earlier in the same Tick; in SleepInPlace mode the timer is kept full instead.
        if (_aIPigV2_0.Mode != AIAnimal2_0.SystemMode.SleepInPlace)
        {
            _timeLeftShowPlace -= Time.deltaTime;
            if (_customAIPath.CustomAnimationControl)
                _animator.SetInteger(_animerIntAnimator, 9);
            if (_timeLeftShowPlace < 0f)
            {
                _timeLeftShowPlace = _timerShowPlace;
                if (_customAIPath.CustomAnimationControl)
                    _animator.SetInteger(_animerIntAnimator, 0);
                _rigidbody.isKinematic = false;
                return typeof(IdleState);
            }
        }
        else
            _timeLeftShowPlace = _timerShowPlace;

        return this.GetType();
    }
}
