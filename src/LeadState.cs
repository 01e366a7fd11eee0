/*
 * Makes a tied animal follow the player. Tick leaves for IdleState once the animal is no longer
 * tied and stands still within 4 units of the player. Otherwise it re-plans once per second,
 * running when farther than 9 units and walking when closer. MoveTowardsPlayer sends a new path
 * request only when the current target is more than 1.7 units from the player.
 */
using System;
using UnityEngine;

public class LeadState : BaseState
{
    private AIAnimal2_0 _aiAnimal;
    private const float _timer = 1f;
    private float _timeLeft;
    private int _animerIntAnimator = Animator.StringToHash("Animer");
    public LeadState(GameObject gameObject) : base(gameObject)
    {
        _aiAnimal = gameObject.GetComponent<AIAnimal2_0>();
        _timeLeft = _timer;
    }
    public override Type Tick()
    {
        if (_aiAnimal.Mode != AIAnimal2_0.SystemMode.Tied)
            return typeof(IdleState);
        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(_animerIntAnimator, 0);

        _timeLeft -= Time.deltaTime;

        // The timer keeps counting down even inside 4 units, so once a second has passed the
        // animal re-plans on the first Tick after the player moves away.
        if (Vector3.Distance(transform.position, Player.Instance.transform.position) < 4f)
        {
            _customAIPath.CanMove = false;
            return GetType();
        }

        if (_timeLeft < 0f)
        {
            if (CheckDistance(9f))
                MoveTowardsPlayer(_aIAnimal.RunningSpeed);
            else
                MoveTowardsPlayer(_aIAnimal.WalkingSpeed);
            
            _timeLeft = _timer;
        }

        return GetType();
    }

    public override void EndState()
    {
        base.EndState();
        _aIAnimal.SetPosToMoveAround();
    }

    private bool CheckDistance(float maxDistance)
    {
        bool isTooFar = false;
        if (Vector3.Distance(transform.position, Player.Instance.transform.position) > maxDistance)
            isTooFar = true;
        return isTooFar;
    }

    private void MoveTowardsPlayer(float speed)
    {
        // Example: with the target 1 unit from the player no request is sent and only speed and
        // movement are updated. Once the player has moved 2 units from it, a point near the player
        // is searched and requested.
        if (Vector3.Distance(_aIAnimal.PosToGo, _player.transform.position) > 1.7f)
        {
            SearchingForTheRightRoad(RandomPositionCloseToPoint, _player.transform.position, 0.1f);
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }
        _customAIPath.SetTargetSpeed = speed;
        _customAIPath.CanMove = true;
    }
}
