/*
 * Makes a burning chicken run between random points until its fire goes out. The burn lasts a
 * random 1 to 4 seconds, set at construction; after that the fire is put out and the animal goes
 * idle. Meanwhile a new point is searched, with a distance of 70, whenever PosToGo is zero.
 * Getting within 3 units of the point zeroes PosToGo, so the next Tick picks another.
 */
using System;
using UnityEngine;

public class OnFireState : BaseState
{
    private AIChickenV2 _chickenV2;
    private float _startRangeOfLight;
    private float _rangeOfLight;
    private int _animerIntAnimator = Animator.StringToHash("Animer");
    private float _timeLeft;
    private float _timer;
    public OnFireState(GameObject gameObject) : base(gameObject)
    {
        _chickenV2 = gameObject.GetComponent<AIChickenV2>();
        _startRangeOfLight = _rangeOfLight;
        _timer = UnityEngine.Random.Range(1f, 4f);
        _timeLeft = _timer;
    }
    public override Type Tick()
    {
        if (_aIAnimal.DetectPredator(out Type predatorState))
            return predatorState;

        _customAIPath.CanMove = true;
        _timeLeft -= Time.deltaTime;
        if (_timeLeft < 0f)
        {
            this.gameObject.GetComponent<AIChickenV2>().ExtinguishFireChicken();
            return typeof(IdleState);
        }
        if (_aIAnimal.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPosToGo, 70f);
            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
        }
        if (_customAIPath.CustomAnimationControl)
            _animator.SetInteger(_animerIntAnimator, 0);
        if (UnityEngine.Vector3.Distance(transform.position, _aIAnimal.PosToGo) < 3f)
            _aIAnimal.PosToGo = Vector3.zero;



        return this.GetType();
    }
}
