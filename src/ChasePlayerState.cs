/*
 * Runs a bear's chase behaviour as one state of an animal state machine. Tick runs each frame and
 * returns the type of the state to be in next. Inside this state a sub-mode held in StateMode
 * moves between walking up, roaring a warning, running in, and attacking either the player or the
 * nearest NPC. Movement goes through _customAIPath: a mode sets a target in _aIAnimal.PosToGo and
 * requests a path only while PosToGo is Vector3.zero, so resetting it to zero is how every mode
 * forces a fresh path. All timers count down by Time.deltaTime.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChasePlayerState : BaseState
{
    public enum State
    {
        WalkTowardsPlayer,
        WarnPlayer,
        RunAgressiveToPlayer,
        AttackPlayer,
        AttackNPC,
        GoToSafePlace,
    }

    /// <summary>
    /// Public so other code can set the sub-mode, for example to GoToSafePlace. Tick never switches
    /// into or out of that mode by itself; only the early returns at the top of Tick leave it.
    /// </summary>
    public State StateMode { get; set; }

    private AIBear _aiBear;
    private PlayerHealth _playerHealth;

    private List<AINPC> _npcList;
    private AINPC _targetNPC;

    private float _timeLeftWarn;
    /// <summary>
    /// Seconds the bear stands still facing the player before it decides to charge or keep walking.
    /// </summary>
    private const float _timerWarn = 4;
    private float _timeLeftTriggerRoar { get; set; } = 0;
    /// <summary>
    /// Minimum seconds between two roars. StartState sets the countdown to 0 and Tick subtracts
    /// before checking, so the first warning can roar straight away.
    /// </summary>
    private const float _timerTriggerRoar = 6;

    private float _timeLeftAttack;
    /// <summary>
    /// Seconds the bear holds still after triggering an attack animation before it resumes running.
    /// </summary>
    private const float _timerAttack = 1.75f;

    private float _timeLeftAngry;
    /// <summary>
    /// Seconds of chasing after which CheckAngry marks the bear angry.
    /// </summary>
    private const float _timerAngry = 18;

    /// <summary>
    /// Both thresholds are compared with the distance from the bear to PosToGo, its current path
    /// target, not to the player's live position.
    /// </summary>
    private const float _reqDistanceWarn = 5;
    private const float _reqDistanceAttack = 2.5f;

    /// <summary>
    /// Position the current path was requested toward. CheckDistacneToPosToGo compares the player
    /// with it to decide when to re-path. NPC targeting also stores the NPC's position here.
    /// </summary>
    private Vector3 _lastPlayerPos = Vector3.zero;
    
    public ChasePlayerState(GameObject gameObject) : base(gameObject)
    {
        _aiBear = _aIAnimal as AIBear;
        _playerHealth = _player.GetComponent<PlayerHealth>();
    }

    public override void StartState()
    {
        base.StartState();

        // Each entry resets the sub-mode, the 18-second anger countdown and the roar cooldown. It
        // also takes the list reference from NPCManager for the NPC searches.
        StateMode = State.WalkTowardsPlayer;
        _timeLeftAngry = _timerAngry;
        _timeLeftTriggerRoar = 0;
        
        _npcList = NPCManager.Instance.NPCS;
    }

    public override Type Tick()
    {
        // An unhurt bear more than 50 units from its guard place returns to base and switches to
        // GoForTheWalkState. A hurt bear keeps chasing whatever the distance.
        if (!_animalHealth.WasHurt && CheckDistanceToGuardPlace())
        {
            _aIAnimal.BackToBase();
            return typeof(GoForTheWalkState);
        }

        if (_playerHealth.IsDead())
            return typeof(IdleState);

        _timeLeftTriggerRoar -= Time.deltaTime;

        CheckAngry();
        
        // Computed before any mode resets PosToGo this frame, so it measures to the target the
        // bear had at the start of the tick.
        float distance = Vector3.Distance(_aIAnimal.PosToGo, transform.position);

        switch (StateMode)
        {
            case State.GoToSafePlace:
                {
                    // Height is ignored for the arrival test. Within 3 units the bear stops;
                    // otherwise it runs there, requesting the path only while no target is set.
                    Vector3 safePlace = _aiBear.SafePlace.position;
                    safePlace.y = transform.position.y;
                    if (Vector3.Distance(transform.position, safePlace) < 3)
                    {
                        _customAIPath.CanMove = false;
                    }
                    else
                    {
                        _customAIPath.CanMove = true;
                        _customAIPath.SetTargetSpeed = _aiBear.RunningSpeed;

                        if (_aIAnimal.PosToGo == Vector3.zero)
                        {
                            _aIAnimal.PosToGo = _aiBear.SafePlace.position;
                            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                        }
                    }
                    break;
                }
            case State.WalkTowardsPlayer:
                {
                    // Re-paths if the player has moved more than 1 unit. Anger or injury switches
                    // to running, but the warn check below comes after it and wins when the bear
                    // is within 5 units, so even an angry bear stops to warn first.
                    CheckDistacneToPosToGo();

                    if (_aiBear.IsAngry || _animalHealth.WasHurt)
                    {
                        StateMode = State.RunAgressiveToPlayer;
                    }

                    if (distance < _reqDistanceWarn)
                    {
                        StateMode = State.WarnPlayer;
                        _timeLeftWarn = _timerWarn;

                        // Roars only after the 6-second cooldown has run out. Entering the warning
                        // again sooner restarts the 4-second wait without replaying the animation.
                        if(_timeLeftTriggerRoar < 0)
                        {
                            _animator.SetTrigger("Roar");
                            _timeLeftTriggerRoar = _timerTriggerRoar;
                        }
                    }
                    else
                    {
                        _customAIPath.CanMove = true;

                        _customAIPath.SetTargetSpeed = _aiBear.WalkingSpeed;

                        if (_aIAnimal.PosToGo == Vector3.zero)
                        {
                            _aIAnimal.PosToGo = _player.transform.position;
                            _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                            _lastPlayerPos = _player.transform.position;
                        }
                    }
                    break;
                }
            case State.WarnPlayer:
                {
                    _timeLeftWarn -= Time.deltaTime;

                    _customAIPath.CanMove = false;

                    LookAtPlayer();

                    if (_timeLeftWarn < 0)
                    {
                        if (_aiBear.IsAngry || _animalHealth.WasHurt)
                        {
                            StateMode = State.RunAgressiveToPlayer;
                        }
                        else
                        {
                            StateMode = State.WalkTowardsPlayer;
                        }
                        // Cleared so the next mode requests a new path from the bear's current
                        // spot.
                        _aIAnimal.PosToGo = Vector3.zero;
                    }
                    break;
                }
            case State.RunAgressiveToPlayer:
                {
                    // While running, any qualifying NPC within 30 units takes priority over the
                    // player.
                    if (CheckDistanceToNPC(out AINPC closestNPC))
                    {
                        if (Vector3.Distance(closestNPC.transform.position, transform.position) < _reqDistanceAttack)
                        {
                            StateMode = State.AttackNPC;
                            _timeLeftAttack = _timerAttack;

                            _animator.SetTrigger("Attack");
                        }
                        else
                        {
                            _customAIPath.CanMove = true;
                            _customAIPath.SetTargetSpeed = _aiBear.RunningSpeed;

                            // Re-paths when the NPC has drifted more than 1 unit from the path
                            // target. For example, a target of (10,0,0) and an NPC at (11.5,0,0)
                            // are 1.5 apart, so PosToGo is cleared and a new path is sent in the
                            // same tick.
                            if(Vector3.Distance(_aIAnimal.PosToGo, closestNPC.transform.position) > 1)
                            {
                                _aIAnimal.PosToGo = Vector3.zero;
                            }

                            if (_aIAnimal.PosToGo == Vector3.zero)
                            {
                                _aIAnimal.PosToGo = closestNPC.transform.position;
                                _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                                _lastPlayerPos = closestNPC.transform.position;
                            }
                        }
                    }
                    else
                    {
                        CheckDistacneToPosToGo();

                        if (distance < _reqDistanceAttack)
                        {
                            StateMode = State.AttackPlayer;
                            _timeLeftAttack = _timerAttack;

                            _animator.SetTrigger("Attack");
                        }
                        else
                        {
                            _customAIPath.CanMove = true;
                            _customAIPath.SetTargetSpeed = _aiBear.RunningSpeed;

                            if (_aIAnimal.PosToGo == Vector3.zero)
                            {
                                _aIAnimal.PosToGo = _player.transform.position;
                                _customAIPath.SendPathRequest(_aIAnimal.PosToGo);
                                _lastPlayerPos = _player.transform.position;
                            }
                        }
                    }
                    break;
                }
            case State.AttackPlayer:
                {
                    _customAIPath.CanMove = false;
                    _timeLeftAttack -= Time.deltaTime;

                    LookAtPlayer();

                    // When the recovery time ends, the bear goes back to running with a cleared
                    // target, so the next tick picks its target afresh.
                    if (_timeLeftAttack < 0)
                    {
                        StateMode = State.RunAgressiveToPlayer;
                        _aIAnimal.PosToGo = Vector3.zero;
                    }
                    break;
                }
            case State.AttackNPC:
                {
                    _customAIPath.CanMove = false;
                    _timeLeftAttack -= Time.deltaTime;

                    LookAtNPC();

                    // Same recovery as for the player. The closest NPC is searched again on the
                    // next run tick.
                    if (_timeLeftAttack < 0)
                    {
                        StateMode = State.RunAgressiveToPlayer;
                        _aIAnimal.PosToGo = Vector3.zero;
                    }
                    break;
                }
        }

        // Returning this state's own type keeps the machine here for the next frame.
        return GetType();
    }

    public bool CheckDistanceToGuardPlace()
    {
        float requiredDistance = 50;

        // True means the bear has strayed more than 50 units from PlaceToGuard.
        if (Vector3.Distance(transform.position, _aiBear.PlaceToGuard.position) > requiredDistance)
            return true;

        return false;
    }

    private void CheckDistacneToPosToGo()
    {
        // A player more than 1 unit away from where the path was aimed invalidates the path.
        if(Vector3.Distance(_player.transform.position, _lastPlayerPos) > 1)
        {
            _aIAnimal.PosToGo = Vector3.zero;
        }
    }

    private bool CheckDistanceToNPC(out AINPC closestNPC)
    {
        // Picks the nearest NPC that is active, within 30 units and not stunned; every NPC checked
        // needs an AIHealth component. The winner is stored in _targetNPC for LookAtNPC. An empty
        // list or no qualifying NPC returns false and leaves _targetNPC as it was.
        closestNPC = null;
        if (_npcList.Count == 0)
            return false;

        float closest = 9999999.0f;
        float maxRange = 30;
        
        for (int i = 0; i < _npcList.Count; i++)
        {
            AINPC npc = _npcList[i];

            float distance = Vector3.Distance(npc.transform.position, transform.position);

            if (!npc.gameObject.activeSelf)
                continue;

            if(distance > maxRange)
                continue;

            if (npc.GetComponent<AIHealth>().StateHealth == AIHealth.HealthState.Stunned)
                continue;

            if (distance < closest)
            {
                closest = distance;
                closestNPC = npc;
            }
        }

        if (closestNPC != null)
        {
            _targetNPC = closestNPC;
            return true;
        }

        return false;
    }

    private void CheckAngry()
    {
        // The countdown runs only once per entry. IsAngry is set on the frame the timer first
        // drops below zero, and later calls return at once.
        if (_timeLeftAngry < 0)
            return;

        _timeLeftAngry -= Time.deltaTime;

        if(_timeLeftAngry < 0)
        {
            _aiBear.IsAngry = true;
        }
    }

    private void LookAtPlayer()
    {
        // Turns by at most 3 radians per second toward the player's direction flattened to the
        // bear's height; 0 for the magnitude delta keeps the vector's length. At 60 fps that is
        // about 0.05 radians per frame.
        float rotationSpeed = 3.0f;

        Vector3 playerPos = Player.Instance.transform.position;
        playerPos.y = transform.position.y;
        Vector3 relativePos = (playerPos - transform.position).normalized;
        float step = Time.deltaTime * rotationSpeed;

        Vector3 newDirection = Vector3.RotateTowards(transform.forward, relativePos, step, 0.0f);
        transform.rotation = Quaternion.LookRotation(newDirection);
    }

    private void LookAtNPC()
    {
        // Same turning rule as LookAtPlayer, aimed at the NPC chosen by the last
        // CheckDistanceToNPC.
        float rotationSpeed = 3.0f;

        Vector3 npcPos = _targetNPC.transform.position;
        npcPos.y = transform.position.y;
        Vector3 relativePos = (npcPos - transform.position).normalized;
        float step = Time.deltaTime * rotationSpeed;

        Vector3 newDirection = Vector3.RotateTowards(transform.forward, relativePos, step, 0.0f);
        transform.rotation = Quaternion.LookRotation(newDirection);
    }
}
