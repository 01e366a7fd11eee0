/*
 * The opening tutorial step, "WelcomeScreen". It completes on a left mouse click or any key once 2
 * s of unpaused time have passed.
 */
using UnityEngine;

public class WelcomeScreenCondition : TutorialCondition
{
    float _readTimer = 2f;
    public WelcomeScreenCondition() : base("WelcomeScreen")
    {

    }

    public override bool Condition()
    {
        // Paused frames do not count toward the reading delay.
        if (GameManager.Instance.CurrentGameState == GameState.Paused)
        {
            return false;
        }

        if (_readTimer > 0)
        {
            _readTimer -= Time.deltaTime;
            return false;
        }

        // Input.anyKey is true while any key is held, so a key already held when the delay ends
        // also completes the step.
        return Input.GetMouseButtonDown(0) || Input.anyKey;
    }

    public override void ConditionStart()
    {
        base.ConditionStart();
    }

    protected override void DelayEvent()
    {
        base.DelayEvent();
    }
}
