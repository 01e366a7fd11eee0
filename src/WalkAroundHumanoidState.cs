/*
 * NPC state that walks within a radius around the NPC's assigned place. On entry, the body becomes
 * non-kinematic and looking at the player is turned off, and reaching the target switches the NPC
 * to idle. On exit, looking is turned back on and movement stops. Each tick checks for a predator
 * first, and falls back to WalkingStateHumanoid when no place is set.
 */
using UnityEngine;

public class WalkAroundHumanoidState : BaseState
{
    public AINPC AINPC;
    public NPCLookAtPlayer NPCLookAtPlayer;
    private int _animerAnimator = Animator.StringToHash("Animer");

    public WalkAroundHumanoidState(GameObject gameObject) : base(gameObject)
    {
        AINPC = _aIBasic as AINPC;
        NPCLookAtPlayer = AINPC.LookAtPlayer;
    }

    public override void StartState()
    {
        base.StartState();
        base.StartState();
        _rigidbody.isKinematic = false;
        _customAIPath.OnTargetReach = _aIBasic.ChangeToIdle;
        NPCLookAtPlayer.enabled = false;
    }

    public override System.Type Tick()
    {
        if (_aiNPC.DetectPredator(out System.Type type))
        {
            return type;
        }

        if (AINPC.PlaceToWalkAround == null)
        {
            return typeof(WalkingStateHumanoid);
        }

        if (_rmCustomAIPath.IsPlayerInFrontOfMe)
        {
            _customAIPath.CanMove = false;
            // The NPC pauses while the player blocks the way; returning its own type keeps this
            // state active.
            return GetType();
        }
        else
        {
            _customAIPath.CanMove = true;
        }

        _customAIPath.SetTargetSpeed = _aIBasic.WalkingSpeed;
        _animator.SetInteger(_animerAnimator, 1);
        // A zero PosToGo means no destination, so a random point within WalkAroundRadius of the
        // place is chosen and a path is requested.
        if (_aIBasic.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPositionCloseToPoint, AINPC.PlaceToWalkAround.position, AINPC.WalkAroundRadius);
            _customAIPath.SendPathRequest(_aIBasic.PosToGo);
        }
        return GetType();
    }

    public override void EndState()
    {
        base.EndState();
        NPCLookAtPlayer.enabled = true;
        _customAIPath.CanMove = false;
    }
}
