/*
 * Walking state for an NPC. It disables the NPC's NPCLookAtPlayer component, lets physics move the
 * body, and gives the path component a callback that switches to idle on arrival. Each tick it
 * defers to a predator reaction, holds still while the player stands in front of it, and requests
 * a path to a random point whenever no destination is set.
 */
using Pathfinding;
using System;
using UnityEngine;

public class WalkingStateHumanoid : BaseState
{
    public AINPC AINPC { get; set; }
    public NPCLookAtPlayer NPCLookAtPlayer { get; set; }
    
    public WalkingStateHumanoid(GameObject gameObject) : base(gameObject)
    {
        AINPC = _aIBasic as AINPC;
        NPCLookAtPlayer = AINPC.LookAtPlayer;
    }

    public override void StartState()
    {
        base.StartState();
        _rigidbody.isKinematic = false;
        _customAIPath.OnTargetReach = _aIBasic.ChangeToIdle;
        NPCLookAtPlayer.enabled = false;
        _rmCustomAIPath.Running = false;
    }

    public override Type Tick()
    {
        if (_aiNPC.DetectPredator(out System.Type newState))
        {
            return newState;
        }

        // While the player blocks the way, the NPC stands still but stays in this state; it moves
        // again on the first tick the way is clear.
        if(_rmCustomAIPath.IsPlayerInFrontOfMe)
        {
            _customAIPath.CanMove = false;
            return GetType();
        }
        else
        {
            _customAIPath.CanMove = true;
        }

        _animator.SetInteger(lx, 1);
        // Vector3.zero means there is no destination. A new one is chosen through
        // SearchingForTheRightRoad and a path to it is requested at once.
        if (_aIBasic.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPosToGo, 20f);
            _customAIPath.SendPathRequest(_aIBasic.PosToGo);
        }
        return typeof(WalkingStateHumanoid);
    }

    public override void EndState()
    {
        base.EndState();
        NPCLookAtPlayer.enabled = true;
        _customAIPath.CanMove = false;
    }
}
