/*
 * Plays a random trick animation and returns IdleState after 3 seconds. StartState stops movement
 * and, if the animator has the chosen trigger, fires it and takes animation control away from the
 * path component; the timeout gives that control back.
 */
using System;
using UnityEngine;

public class TrickState : BaseState
{
    float _timeLeft;
    private const float _timer = 3;
    public override void StartState()
    {
        base.StartState();
        _timeLeft = _timer;
        _customAIPath.CanMove = false;

        // Int Range excludes its upper bound, so the name is one of Trick_1 to Trick_4.
        string trickName = "Trick_" + UnityEngine.Random.Range(1, 5);
        if (AnimatorHasParameter(trickName))
        {
            _animator.SetTrigger(trickName);
            _animator.SetInteger(lx, 100);
            _customAIPath.CustomAnimationControl = false;
        }
    }

    public override void EndState()
    {
        base.EndState();
    }

    public TrickState(GameObject gameObject) : base(gameObject)
    {
        _animator.SetInteger(lx, 0);
        _customAIPath.CustomAnimationControl = true;
    }

    public override Type Tick()
    {
        _timeLeft -= Time.deltaTime;
        if (_timeLeft < 0)
        {
            _timeLeft = _timer;
            _animator.SetInteger(lx, 0);
            _customAIPath.CustomAnimationControl = true;
            return typeof(IdleState);
        }

        // The value 100 is written again on every tick until the timeout.
        _animator.SetInteger(lx, 100);

        return GetType();
    }
}
