/*
 * Idle behaviour for humanoid NPCs. StartState randomizes the animation timers and, for NPCs in
 * the forced-idle special state, picks a spot to stay at and a spot to return to from their shop
 * place or NPC place. Tick first hands off to any state returned by DetectPredator. Forced-idle
 * NPCs then walk, follow a custom path or teleport to their spot and idle there. Other NPCs idle
 * until their walking timer runs out and then switch to a walking state. EndState relocks the shop
 * and sends shop NPCs out along the OUT path.
 */
using UnityEngine;

public class IdleHumanoidState : BaseState
{
    /// <summary>
    /// The base AI cast to AINPC; it is null for other AI types, and most methods dereference it.
    /// </summary>
    public AINPC AINPC { get; set; }

    /// <summary>
    /// Seconds until the next idle pose change, re-randomized to 5–8.
    /// </summary>
    private float _idleTimer = 5f;
    /// <summary>
    /// Seconds until the next random animation, re-randomized to 12–15.
    /// </summary>
    private float _randomTimer = 10f;

    private const int _idleAnimsCount = 2;
    private const int _randomAnimsCount = 4;
    private int _idleAnimID = 0;
    private int _randomAnimID = 0;

    /// <summary>
    /// _idleTimeout (4 s after a random animation) freezes the idle countdown; _randomTimeout (5 s
    /// after an idle change) freezes the random countdown.
    /// </summary>
    private float _idleTimeout;
    private float _randomTimeout;
    /// <summary>
    /// Within this distance of _posToStay the NPC counts as arrived.
    /// </summary>
    private float _reqDistanceToStay = 0.6f;
    /// <summary>
    /// Limits path requests to one per second; the countdown runs in Tick.
    /// </summary>
    private float _timeLeftRefresh { get; set; }
    private const float _timerRefresh = 1f;

    private Vector3 _posToReturn { get; set; }
    private Vector3 _posToStay { get; set; }
    /// <summary>
    /// Animator integer set to 1 while walking and to 0 while standing.
    /// </summary>
    private int _animerAnimator = Animator.StringToHash("Animer");

    public IdleHumanoidState(GameObject gameObject) : base(gameObject)
    {
        AINPC = _aIBasic as AINPC;
    }

    public override void StartState()
    {
        base.StartState();

        _idleTimer = UnityEngine.Random.Range(5f, 8f);
        _randomTimer = UnityEngine.Random.Range(12f, 15f);

        _customAIPath.CanMove = false;
        _rmCustomAIPath.Running = false;

        if (CheckForcedIdleState())
        {
            if (AINPC.ShopPlace)
            {
                //this tells npc if he should move towad shop or towards fight place
                if (Vector3.Distance(transform.position, AINPC.ShopPlace.position) < 60f)
                {
                    _posToReturn = AINPC.GetFightPlace().position;
                    _posToStay = AINPC.ShopPlace.position;
                    _rigidbody.isKinematic = true;
                }
                else
                {
                    _posToReturn = transform.position;
                    _posToStay = transform.position;
                }
            }
            else if (AINPC.NPCPlaceGet)
            {
                // The NPC place supplies the same point for staying and returning.
                _posToStay = AINPC.NPCPlaceGet.GetPos();
                _posToReturn = AINPC.NPCPlaceGet.GetPos();
            }
            else
            {
                _posToReturn = transform.position;
                _posToStay = transform.position;
            }
        }
    }

    public override System.Type Tick()
    {
        //if see enemy, start fight with him
        if (_aiNPC.DetectPredator(out System.Type t))
        {
            return t;
        }

        if (CheckForcedIdleState())
        {
            _timeLeftRefresh -= Time.deltaTime;
            float distBetwToReturn = Vector3.Distance(transform.position, _posToReturn);
            float distBetwToStay = Vector3.Distance(transform.position, _posToStay);

            // Return tolerance is 2 units for shop NPCs and 0.3 otherwise.
            float reqDist = AINPC.ShopPlace ? 2f : 0.3f;

            if (AINPC.ShopPlace)
            {
                // Checks run in order: arrived (under 0.6) stops the path, unlocks the shop and
                // idles; 0.6–1.2 snaps into place; an active custom path is followed; beyond
                // reqDist from the return point the NPC walks there; otherwise it starts the IN
                // path, or teleports if it has none. Example: at distance 0.9 it teleports.
                if (distBetwToStay < _reqDistanceToStay)
                {
                    _customAIPath.DisableCustomPath();

                    if (AINPC.Shop != null)
                        AINPC.Shop.LockInteracions = false;

                    return SimpleTick();
                }
                else if (distBetwToStay > _reqDistanceToStay && distBetwToStay < 1.2f)
                {
                    TeleportToPositionToStay();
                }
                //if AINPC have customPath component use it
                else if (_aiNPC.GetCustomPath != null && _customAIPath.GetCustomPathActivated)
                {
                    _customAIPath.CanMove = true;
                    _rigidbody.isKinematic = false;
                    _animator.SetInteger(_animerAnimator, 1);

                    if (distBetwToStay < _reqDistanceToStay)
                    {
                        if (AINPC.Shop != null)
                            AINPC.Shop.LockInteracions = false;

                        return SimpleTick();
                    }
                    else if (distBetwToStay > _reqDistanceToStay && distBetwToStay < 1.5f)
                    {
                        TeleportToPositionToStay();
                    }
                }
                //if AINPC is further from fight zone, move towards fight zone, if is closer move towards shop
                else if (distBetwToReturn > reqDist)
                {
                    _animator.SetInteger(_animerAnimator, 1);
                    _rigidbody.isKinematic = false;

                    MoveTowardsDefautlPos();

                    if (AINPC.Shop != null)
                        AINPC.Shop.LockInteracions = true;
                }
                //if this NPC have customPath compoennt, activate path
                else if (_aiNPC.GetCustomPath)
                {
                    _customAIPath.ActivateCustomPath(CustomPathNoAStar.TypeOfPath.IN);
                }
                else
                {
                    TeleportToPositionToStay();
                }
            }
            else if (_aiNPC.NPCPlaceGet)
            {
                // Within 0.7 of the NPC place, it snaps to the place's position and facing, turns
                // kinematic and idles; otherwise it walks toward it.
                if (distBetwToStay < 0.7)
                {
                    transform.forward = _aiNPC.NPCPlaceGet.GetForward();
                    transform.position = _aiNPC.NPCPlaceGet.GetPos();
                    _rigidbody.isKinematic = true;
                    return SimpleTick();
                }

                _animator.SetInteger(_animerAnimator, 1);
                _rigidbody.isKinematic = false;
                MoveTowardsDefautlPos();
            }
        }
        else
        {
            // Other NPCs count down the shared walking timer, which SimpleTick checks.
            _aIBasic.TimeLeftForWalking -= Time.deltaTime;
            return SimpleTick();
        }

        // A forced-idle NPC that is still moving stays in this state.
        return GetType();
    }

    /// <summary>
    /// Alternates between base idle 0 and a random pose from 1..2 (the int upper bound is
    /// exclusive), then holds random animations for 5 s.
    /// </summary>
    private void ChangeIdle()
    {
        _idleTimer = UnityEngine.Random.Range(5f, 8f);

        if (_idleAnimID != 0)
        {
            _idleAnimID = 0;
        }
        else
        {
            _idleAnimID = UnityEngine.Random.Range(1, _idleAnimsCount + 1);
        }

        _animator.SetInteger("RandomIdle", _idleAnimID);
        _randomTimeout = 5f;
    }

    /// <summary>
    /// Clears the idle pose and resets all four Random_ triggers so a stale one can't fire,
    /// triggers one of 1..4, then holds idle changes for 4 s.
    /// </summary>
    private void PlayRandom()
    {
        _randomTimer = UnityEngine.Random.Range(12f, 15f);

        if (_idleAnimID != 0)
        {
            _idleAnimID = 0;
            _animator.SetInteger("RandomIdle", _idleAnimID);
        }

        for (int i = 1; i <= _randomAnimsCount; i++)
        {
            _animator.ResetTrigger("Random_" + i);
        }
        _randomAnimID = UnityEngine.Random.Range(1, _randomAnimsCount + 1);

        _animator.SetTrigger("Random_" + _randomAnimID);
        _idleTimeout = 4f;
    }

    private System.Type SimpleTick()
    {
        //setup looking at
        AINPC.LookAtPlayer.enabled = true;

        _customAIPath.CanMove = false;
        _animator.SetInteger(_animerAnimator, 0);

        // Once the walking timer goes negative, it is reset and a guard walk-around or a normal
        // walk is chosen.
        if (_aIBasic.TimeLeftForWalking < 0f)
        {
            ResetRandomTimerWalking();

            //walk around as guard
            if (AINPC.SpecialState == AINPC.SpecialStates.WalkAround)
            {
                return typeof(WalkAroundHumanoidState);
            }
            //walk as normal one
            else
            {
                return typeof(WalkingStateHumanoid);
            }
        }

        // Each countdown only runs while the other animation's timeout has expired; for example,
        // after PlayRandom the idle timer stays frozen for 4 s.
        if (_idleTimeout <= 0f)
        {
            _idleTimer -= Time.deltaTime;

            if (_idleTimer <= 0f)
            {
                ChangeIdle();
            }
        }
        else
        {
            _idleTimeout -= Time.deltaTime;
        }

        if (_randomTimeout <= 0f)
        {
            _randomTimer -= Time.deltaTime;

            if (_randomTimer <= 0f)
            {
                PlayRandom();
            }
        }
        else
        {
            _randomTimeout -= Time.deltaTime;
        }

        return GetType();
    }

    public override void EndState()
    {
        base.EndState();

        // On leaving, the shop is locked; if the NPC is at its spot or already on a custom path,
        // the path restarts as OUT.
        if (AINPC.Shop != null)
        {
            AINPC.Shop.LockInteracions = true;

            if (Vector3.Distance(transform.position, _posToStay) < _reqDistanceToStay || _customAIPath.GetCustomPathActivated)
            {
                _customAIPath.DisableCustomPath();
                _customAIPath.ActivateCustomPath(CustomPathNoAStar.TypeOfPath.OUT);
            }
        }

        _rigidbody.isKinematic = false;

        float d = Vector3.Distance(transform.position, _posToStay);
        // A forced-idle NPC leaving within 0.5 of its spot is moved to the fall place when stunned
        // (if one is set); otherwise GetFightPlace is called.
        if (CheckForcedIdleState() && d < 0.5f)
        {
            if (_animalHealth.StateHealth == AIHealth.HealthState.Stunned)
            {
                if (AINPC.FallPlace)
                {
                    transform.position = AINPC.FallPlace.position;
                    transform.forward = AINPC.FallPlace.forward;
                }
            }
            else
            {
                AINPC.GetFightPlace();
            }
        }
    }

    /// <summary>
    /// Only reached from the shop branches, so ShopPlace is set; faces the default look rotation
    /// along the shop's forward.
    /// </summary>
    private void TeleportToPositionToStay()
    {
        transform.position = _posToStay;
        _rigidbody.isKinematic = true;
        AINPC.LookAtPlayer.ChangeDefaultRotation(AINPC.ShopPlace.transform.forward);
    }

    private bool CheckForcedIdleState()
    {
        AINPC npc = _aIBasic as AINPC;
        return npc.SpecialState == AINPC.SpecialStates.ForceIdleState;
    }

    /// <summary>
    /// Sends at most one path request per _timerRefresh seconds toward _posToReturn and stops
    /// looking at the player while walking.
    /// </summary>
    private void MoveTowardsDefautlPos()
    {
        if (_timeLeftRefresh < 0f)
        {
            _aIBasic.PosToGo = _posToReturn;
            _customAIPath.SendPathRequest(_aIBasic.PosToGo);
            _timeLeftRefresh = _timerRefresh;
            _customAIPath.CanMove = true;
            AINPC.LookAtPlayer.enabled = false;
        }
    }
}
