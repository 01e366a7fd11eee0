/*
 * An AI state in which an NPC guards a point. Each Tick it first yields to predator handling, and
 * it switches to IdleHumanoidState once the NPC's special state is no longer Guard. Otherwise it
 * either chases the player or returns to its post, returning its own type to stay active. Path
 * requests share one 1-second throttle, and the spoken warning is limited by a 10-second timer
 * plus a once-per-chase flag.
 */
using UnityEngine;

using System;

public class GuardState : BaseState
{
    public AINPC AINPC;

    private int _animerIntAnimator = Animator.StringToHash("Animer");

    Transform _placeGuard = null;

    Physiology _physiology = null;

    float _timeLeftPathRefresh = 0;
    const float _timerPathRefresh = 1f;

    /// <summary>
    /// Set once the warning has been spoken in the current chase, and cleared whenever the NPC is
    /// not chasing.
    /// </summary>
    bool _onceTowardPlayer = false;

    float _timeLeftSpeakReaction = 0;
    const float _timerSpeakReaction = 10f;

    /// <summary>
    /// Relations at this value or above stop the guard from attacking: 79 still leads to a fight,
    /// 80 does not.
    /// </summary>
    const int _reqPointsOfRepToNoFight = 80;

    public GuardState(GameObject gameObject) : base(gameObject)
    {
        AINPC = _aIBasic as AINPC;
    }

    public override void StartState()
    {
        base.StartState();

        // The player's Physiology is cached here, so StartState must run before Tick.
        _physiology = _player.GetComponent<Physiology>();
    }

    public override Type Tick()
    {
        //ważniejsze niż stróżenie jest załatwienie predatorów
        Type type;
        if(_aiNPC.DetectPredator(out type))
            return type;

        _customAIPath.SetTargetSpeed = _aIBasic.WalkingSpeed;

        // This timer starts at 0 and is decremented before any check, so the first chase warns at
        // once.
        _timeLeftSpeakReaction -= Time.deltaTime;

        //jeżeli przestał go stróżować, to przerwij
        if (AINPC.SpecialState != AINPC.SpecialStates.Guard)
            return typeof(IdleHumanoidState);

        _placeGuard = AINPC.PlaceToGuard;

        _timeLeftPathRefresh -= Time.deltaTime;

        // The range test uses the player's distance from the guarded point, not from the NPC.
        bool canGuard = Vector3.Distance(_player.transform.position, _placeGuard.position) < AINPC.GuardRadius;
        bool isPlayerDoingActivity = Player.Instance.GetComponent<Activity>() != null;
        if (canGuard && !AINPC.IsBeaten && !_physiology.IsBeaten && AINPC.PlayerRelations < _reqPointsOfRepToNoFight
            && !isPlayerDoingActivity)
        {
            _animator.SetInteger(_animerIntAnimator, 1);

            MoveTowardsPlayer();

            
            // Within 2 units of the player, a fight is forced.
            if (Vector3.Distance(transform.position, _player.transform.position) < 2)
            {
                Activity.ForceActivityFromOtherObject(new Interaction("Fight", typeof(FightActivity), gameObject));
            }
        }
        else
        {
            _onceTowardPlayer = false;

            // Within 1 unit of its post the NPC stops and faces the player. Farther away, it
            // requests a path back to the post at most once per second.
            if (Vector3.Distance(transform.position, AINPC.PlaceToGuard.position) < 1)
            {
                _animator.SetInteger(_animerIntAnimator, 0);
                //STOP
                _customAIPath.CanMove = false;

                AINPC.LookAtPlayer.enabled = true;
            }
            else if (_timeLeftPathRefresh < 0)
            {
                //iteruj
                _animator.SetInteger(_animerIntAnimator, 1);

                _aIBasic.PosToGo = AINPC.PlaceToGuard.position;

                _customAIPath.SendPathRequest(_aIBasic.PosToGo);
                _timeLeftPathRefresh = _timerPathRefresh;
                _customAIPath.CanMove = true;

                AINPC.LookAtPlayer.enabled = false;
            }
        }

        return this.GetType();
    }

    private void MoveTowardsPlayer()
    {
        if(_onceTowardPlayer == false && _timeLeftSpeakReaction < 0)
        {
            _timeLeftSpeakReaction = _timerSpeakReaction;

            AINPC.SpeakAblity.SnarlRandomly();
            Player.Instance.SpeakAbility.Speak("Henryk_Warning");

            _onceTowardPlayer = true;
        }

        //iteruj
        if (_timeLeftPathRefresh < 0)
        {
            // Aims at the player's position at the time of the request, renewed at most once per
            // second.
            _aIBasic.PosToGo = _player.transform.position;

            _customAIPath.SendPathRequest(_aIBasic.PosToGo);
            _timeLeftPathRefresh = _timerPathRefresh;
            _customAIPath.CanMove = true;

            AINPC.LookAtPlayer.enabled = false;
        }
    }
}
