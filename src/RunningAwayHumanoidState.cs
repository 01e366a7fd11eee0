/*
 * AI state in which an NPC runs away. StartState resets a 10-second timer, turns on running
 * movement, sets the "Animer" animator integer to 1 and disables looking at the player. When no
 * destination is set, Tick calls SearchingForTheRightRoad with RandomPosAwayFromEnemy and a
 * distance of 35, then requests a path. It returns IdleHumanoidState once the target is reached or
 * the timer runs out, clearing the enemy and the destination and stopping movement; otherwise it
 * stays in this state.
 */
using System;
using UnityEngine;

public class RunningAwayHumanoidState : BaseState
{
    public AINPC AINPC { get; set; }

    public NPCLookAtPlayer NPCLookAtPlayer { get; set; }

    private float _runningAwayDistance = 35f;
    /// <summary>
    /// Fleeing gives up after this many seconds, even if the target has not been reached.
    /// </summary>
    private const float _timerRunningAway = 10f;
    private float _timeLeftRunningAway;

    /// <summary>
    /// Hashed once so that SetInteger avoids a string lookup each time.
    /// </summary>
    private int _animerAnimator = Animator.StringToHash("Animer");

    public RunningAwayHumanoidState(GameObject gameObject) : base(gameObject)
    {
        _timeLeftRunningAway = _timerRunningAway;
        AINPC = _aIBasic as AINPC;
        NPCLookAtPlayer = AINPC.LookAtPlayer;
    }

    public override void StartState()
    {
        base.StartState();
        _timeLeftRunningAway = _timerRunningAway;
        // Reaching the path target also calls the AI's ChangeToIdle directly, alongside the idle
        // state returned by Tick.
        _rmCustomAIPath.OnTargetReach = _aIBasic.ChangeToIdle;
        _rmCustomAIPath.CanMove = true;
        _rmCustomAIPath.Running = true;
        _animator.SetInteger(_animerAnimator, 1);
        NPCLookAtPlayer.enabled = false;
    }

    public override Type Tick()
    {
        // Vector3.zero serves as the "no destination" marker, which ResetSeeEnemy writes back on
        // exit.
        if (_aIBasic.PosToGo == Vector3.zero)
        {
            SearchingForTheRightRoad(RandomPosAwayFromEnemy, _runningAwayDistance);
            _rmCustomAIPath.SendPathRequest(_aIBasic.PosToGo);
        }
        
        if(_rmCustomAIPath.IsTargetReached)
            return ResetSeeEnemy();

        return TimeRunningAway();
    }

    /// <summary>
    /// Run away
    /// </summary>
    /// <returns></returns>
    private Type TimeRunningAway()
    {
        // Counts down by frame time; at 60 frames per second each tick takes off about 0.0167, so
        // the timer lasts about 600 ticks.
        _timeLeftRunningAway -= Time.deltaTime;

        if (_timeLeftRunningAway < 0)
        {
            // Reset before leaving so that the count starts full again even before StartState
            // runs.
            _timeLeftRunningAway = _timerRunningAway;
            return ResetSeeEnemy();
        }

        return GetType();
    }

    /// <summary>
    /// Right after that return idle state...
    /// </summary>
    /// <returns></returns>
    private Type ResetSeeEnemy()
    {
        // Clearing the destination makes the next flee pick a new one.
        _aiNPC.Enemy = null;
        _aiNPC.PosToGo = Vector3.zero;
        _rmCustomAIPath.CanMove = false;
        _rmCustomAIPath.Running = false;
        return typeof(IdleHumanoidState);
    }
    
}
