/*
 * A sleep state for NPCs in which the body is kinematic, head tracking is off, the NPC sits on
 * layer 2 and the animator's Animer value is held at 2. Leaving the state restores layer 20 and
 * Animer 0 and stops path movement.
 */
using UnityEngine;

public class SleepingHumanoidState : BaseState
{
    public AINPC AINPC;
    public NPCLookAtPlayer NPCLookAtPlayer;

    int _animerAnimator = Animator.StringToHash("Animer");
    public SleepingHumanoidState(GameObject gameObject) : base(gameObject)
    {
        AINPC = _aIBasic as AINPC;
        NPCLookAtPlayer = AINPC.LookAtPlayer;
    }

    public override void StartState()
    {
        base.StartState();
        _rigidbody.isKinematic = true;
        NPCLookAtPlayer.enabled = false;
        AINPC.gameObject.SetLayer(2, false);
    }
    public override System.Type Tick()
    {
        _animator.SetInteger(_animerAnimator, 2);
        // Returning its own type keeps the state machine in this state.
        return GetType();
    }

    public override void EndState()
    {
        base.EndState();
        _animator.SetInteger(_animerAnimator, 0);
        NPCLookAtPlayer.enabled = true;
        _rigidbody.isKinematic = false;
        _customAIPath.CanMove = false;
        AINPC.gameObject.SetLayer(20, false);
    }
}
