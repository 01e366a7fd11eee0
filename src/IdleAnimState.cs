/*
 * Plays one random idle animation for three seconds and then sends the animal walking. StartState
 * sets a value from 1 to 5 and takes animation control away from the path component. Random.Range
 * with int bounds never returns the upper bound 6. Exit zeroes the value and gives animation
 * control back; it runs when the state ends, when the timer runs out, and right away if the
 * animator lacks the IdleAnim parameter.
 */
using System;
using UnityEngine;

public class IdleAnimState : BaseState
{
    protected int _IdleAnimHash = Animator.StringToHash("IdleAnim");
    private float _timeLeft;
    private const float _timer = 3f;
    public IdleAnimState(GameObject gameObject) : base(gameObject)
    {

    }

    public override void StartState()
    {
        base.StartState();
        _timeLeft = _timer;
        _customAIPath.CanMove = false;
        if (AnimatorHasParameter("IdleAnim"))
        {
            _animator.SetInteger(_IdleAnimHash, UnityEngine.Random.Range(1, 6));
            _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.Idle);
            _customAIPath.CustomAnimationControl = false;
        }
        else
        {
            Exit();
            // Exit has just refilled the timer, so it is zeroed after that call; the first Tick
            // then goes negative and leaves at once for GoForTheWalkState.
            _timeLeft = 0;
        }
    }
    public override void EndState()
    {
        base.EndState();
        Exit();
    }

    public override Type Tick()
    {
        _timeLeft -= Time.deltaTime;

        if (_timeLeft < 0)
        {
            Exit();
            return typeof(GoForTheWalkState);
        }

        return GetType();
    }

    private void Exit()
    {
        _timeLeft = _timer;
        _animator.SetInteger(_IsGrazingAnimationParameterAnimator, (int)IsGrazing.NoGrazing);
        _customAIPath.CustomAnimationControl = true;
        _animator.SetInteger(_IdleAnimHash, 0);
    }
}
