/*
 * Perched state. Outside tutorial mode, each Tick may hand off to a predator-response state or,
 * once the crow's fly timer set at landing runs out, to TakeOffState. Meanwhile the body stays
 * kinematic and the path follower stopped.
 */
using System;
using UnityEngine;

public class SitOnSomethingState : BaseState
{
    private AICrowV2 _aICrowV2;

    public SitOnSomethingState(GameObject gameObject) : base(gameObject)
    {
        _aICrowV2 = gameObject.GetComponent<AICrowV2>();
    }

    public override void StartState()
    {
        base.StartState();
    }

    public override Type Tick()
    {
        if (!_aICrowV2.GetTutorialMode)
        {
            Type toGo;
            if (_aIAnimal.DetectPredator(out toGo))
                return toGo;

            _aICrowV2.TimeLeftFly -= Time.deltaTime;
            if (_aICrowV2.TimeLeftFly < 0)
                return typeof(TakeOffState);
        }
        _rigidbody.isKinematic = true;
        _customAIPath.CanMove = false;

        return this.GetType();
    }
}
