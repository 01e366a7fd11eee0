/*
 * Controls one fighter in a hand-to-hand fight, paired with its opponent's handler through
 * Oponent. Each frame Update eases the block axes toward targets set by the TryBlock methods,
 * feeds them to the animator blend, derives CharacterState from them, drains or regenerates
 * stamina and drifts the fighter back to the pose stored by SetStartPosRot. Attacks go through a
 * coroutine gated by a cooldown and 30 stamina; animator events then call OnLeftFistHit or
 * OnRightFistHit, which read the opponent's CharacterState to decide between a blocked punch and a
 * hit. A hit triggers the opponent's reaction through ReceiveDamage and applies damage through
 * DealDamageDependOnHealth.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FightAnimatorEventHandler : MonoBehaviour
{
    /// <summary>
    /// Derived each frame in UpdateBlockStatus from the smoothed axes, not set directly by input.
    /// </summary>
    public enum State { bothDefence, leftDefence, rightDefence, noDefence }
    public State CharacterState { get; set; }
    public FightAnimatorEventHandler Oponent { get; set; }

    [Header("Parameters")]
    [SerializeField] private float _staminaRegen = 5f;
    [SerializeField] private float _hitDmgNPC = 10f;
    /// <summary>
    /// Wait before an attack fires on the path taken when no _vodkaModel is assigned.
    /// </summary>
    [SerializeField] private float _attackDelayNPC = 0.5f;

    [Space(15)]
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup _audioMixerGroup;
    [SerializeField] private GameObject _vodkaModel;
    [SerializeField] private Transform _explosionPlace;

    /// <summary>
    /// Kept within 0 to 100 by the clamp in Update.
    /// </summary>
    public float Stamina { get; private set; } = 100f;

    private Animator _animator { get; set; }
    private FightActivity _fightActivity;
    public FightActivity SetFightActivity { set { _fightActivity = value; } }

    public AIHealth AiHealth { get; set; }
    public AINPC AINPC { get; set; }
    public Health Health { get; set; }
    public AudioClip BreakGlassAudioClip { get; set; }
    public float HitDamageNPC { get { return _hitDmgNPC; } }

    private bool _exhausted { get; set; }
    public bool EndActivity { get; set; }
    public bool DontReact { get; set; }
    public bool DontReactAttack{ get; set; }

    private AudioSource _audioSource { get; set; }
    private GameObject _goWithAudioSource { get; set; }
    private AutoDestruct _autoDestruct { get; set; }
    public List<AudioClip> ClipsPunchSuccess { get; set; }
    public List<AudioClip> ClipsPunchFail { get; set; }
    public AudioClip[] FailStamina { get; set; }

    private string _leftAttack = "LeftAttack";
    private string _rightAttack = "RightAttack";

    private string _leftHitReceiveWeak = "HitReceiveLeftWeak";
    private string _rightHitReceiveWeak = "HitReceiveRightWeak";

    private string _leftHitReceiveStrong = "HitReceiveLeftStrong";
    private string _rightHitReceiveStrong = "HitReceiveRightStrong";

    private string _bottleAttackHit = "StrikeBottle";

    /// <summary>
    /// Target blend axes written by the block methods; Update moves the current values toward them
    /// at _speedUpdateAxis per second.
    /// </summary>
    private float _targetX = 0;
    private float _targetY = 0;

    private float _currentX = 0;
    private float _currentY = 0;

    private string _blendX = "X";
    private string _blendY = "Y";

    private float _speedUpdateAxis = 10f;

    private float _timeLeftAttack = 0f;
    private float _timerAttack = 1f;
    /// <summary>
    /// Counts calls to ResetAttackTriggers so a delayed attack coroutine can tell whether it was
    /// cancelled while waiting.
    /// </summary>
    private int _attackTriggerResets = 0;

    private float _timeLeftExhaust = 0f;
    private float _timerExhaust = 1f;

    /// <summary>
    /// Number of landed hits in a row; it returns to zero once _timerCombo seconds pass without a
    /// landed hit.
    /// </summary>
    private int _combo = 0;
    private float _timeLeftCombo = 0f;
    private float _timerCombo = 2f;

    private Vector3 _startPos = default;
    private Quaternion _startRot = default;

    private float _timeLeftStamina = 0f;
    private float _timerStamina = 0.5f;

    /// <summary>
    /// Incremented on the opponent each time this fighter lands a hit on a Health target.
    /// </summary>
    private int _flawlessCounter;
    public int GetFlawlessCounter { get { return _flawlessCounter; } }
    public int SetFlawlessCounter { set { _flawlessCounter = value; } }

    public const float RequiredStaminaForAction = 30f;

    /// <summary>
    /// A zero cooldown lets the fighter act immediately. Each enable builds a new standalone
    /// FightAS object whose AudioSource, routed to the serialized mixer group, plays every sound of
    /// this handler.
    /// </summary>
    private void OnEnable()
    {
        ResetAttackTimer(0f);

        _animator = GetComponent<Animator>();

        _goWithAudioSource = new GameObject("FightAS");
        _audioSource = _goWithAudioSource.AddComponent<AudioSource>();
        _audioSource.outputAudioMixerGroup = _audioMixerGroup;
        _autoDestruct = _goWithAudioSource.AddComponent<AutoDestruct>();
        _autoDestruct.SetLifetime(1f);
        _autoDestruct.Stop = true;
    }

    private void OnDisable()
    {
        _autoDestruct.Stop = false;
    }

    /// <summary>
    /// Plays the glass clip and gives the opponent a strong left hit reaction without applying
    /// damage. Every child of the bottle model gets a Rigidbody and a 5 s AutoDestruct.
    /// </summary>
    public void PlaySoundBreakBottle()
    {
        _audioSource.PlayOneShot(BreakGlassAudioClip);

        Oponent.ReceiveDamage("L", true);

        List<Transform> parts = new List<Transform>();

        foreach (Transform child in _vodkaModel.transform)
        {
            parts.Add(child);

            Rigidbody rb = child.gameObject.AddComponent<Rigidbody>();
            rb.drag = 0.5f;
            rb.angularDrag = 0.5f;
            child.gameObject.AddComponent<AutoDestruct>().SetLifetime(5f);

        }

        // Unparenting happens in a second loop over the collected list, because detaching children
        // while enumerating the transform would change the collection being iterated.
        foreach (Transform child in parts)
        {
            child.parent = null;
            // Each shard gets an explosion force of 150 within radius 2 around _explosionPlace.
            child.GetComponent<Rigidbody>().AddExplosionForce(150f, _explosionPlace.position, 2f);
        }
    }

    public void MakeEndActivity()
    {
        EndActivity = true;
    }

    public void SetStartPosRot()
    {
        _startPos = transform.position;
        _startRot = transform.rotation;
    }

    private void Update()
    {
        // At 10 units per second an axis crosses from 0 to 1 in 0.1 s, so block states change a
        // few frames after input.
        _currentX = Mathf.MoveTowards(_currentX, _targetX, Time.deltaTime * _speedUpdateAxis);
        _currentY = Mathf.MoveTowards(_currentY, _targetY, Time.deltaTime * _speedUpdateAxis);

        _timeLeftAttack -= Time.deltaTime;
        _timeLeftExhaust -= Time.deltaTime;
        _timeLeftCombo -= Time.deltaTime;
        _timeLeftStamina -= Time.deltaTime;

        // The combo drops back to zero once two seconds pass without a landed hit, since each
        // landed hit resets the timer to 2.
        if(_timeLeftCombo < 0)
        {
            _combo = 0;
        }

        if (_timeLeftExhaust < 0)
        {
            _exhausted = false;
        }

        _animator.SetFloat(_blendX, _currentX);
        _animator.SetFloat(_blendY, _currentY);

        // Runs before the stamina step, so this frame's drain uses the block state from the
        // freshly smoothed axes.
        UpdateBlockStatus();

        // While exhausted, stamina neither drains nor regenerates. With the default rate of 5, a
        // double block drains 7.5 per second, a side block 3.5 and an open stance regains 10.
        if (!_exhausted)
        {
            if(CharacterState == State.bothDefence)
            {
                Stamina -= (Time.deltaTime * _staminaRegen) * 1.5f;
            }
            else if (CharacterState == State.leftDefence || CharacterState == State.rightDefence)
            {
                Stamina -= (Time.deltaTime * _staminaRegen) * 0.7f;
            }
            else
            {
                Stamina += (Time.deltaTime * _staminaRegen) * 2;
            }
        }

        Stamina = Mathf.Clamp(Stamina, 0, 100f);

        // Exhaustion starts only when stamina is exactly 0 after the clamp, and it ends once the 1
        // s exhaust timer runs out.
        if (!_exhausted && Stamina == 0)
        {
            _exhausted = true;
            ResetExhaustTimer();
        }

        KeepAnEyeOnStartPosRotUpdate();
    }

    /// <summary>
    /// Pulls the fighter back toward the stored start pose at 0.5 units and 0.5 degrees per second;
    /// SetStartPosRot must run first for the target pose to be meaningful.
    /// </summary>
    private void KeepAnEyeOnStartPosRotUpdate()
    {
        float step = 0.5f;

        transform.SetPositionAndRotation
            (
             Vector3.MoveTowards(transform.position, _startPos, Time.deltaTime * step), 
             Quaternion.RotateTowards(transform.rotation, _startRot, Time.deltaTime * step)
            );
    }

    /// <summary>
    /// Thresholds on the smoothed axes: a double block needs X below 0.5 and Y above 0.6; a side
    /// block needs X beyond 0.4 in either direction with Y below 0.2. The double-block test comes
    /// first, so it wins wherever both would match.
    /// </summary>
    private void UpdateBlockStatus()
    {
        float deltaforSideBlock = 0.4f;
        float deltaxXForUpBlock = 0.2f;

        if (_currentX < 0.5f && _currentY > 0.6f)
        {
            CharacterState = State.bothDefence;
        }
        else if (_currentX < -deltaforSideBlock && _currentY < deltaxXForUpBlock)
        {
            CharacterState = State.leftDefence;
        }
        else if (_currentX > deltaforSideBlock && _currentY < deltaxXForUpBlock)
        {
            CharacterState = State.rightDefence;
        }
        else
        {
            CharacterState = State.noDefence;
        }
    }

    public void TryRightAttack()
    {
        StartCoroutine(TryAttackBase(_rightAttack));
    }

    public void TryLeftAttack()
    {
        StartCoroutine(TryAttackBase(_leftAttack));
    }

    /// <summary>
    /// The cooldown check runs first, so stamina is spent only when the cooldown has expired; once
    /// both pass, 30 stamina and a 1 s cooldown are spent even if the attack is later dropped.
    /// </summary>
    IEnumerator TryAttackBase(string side)
    {
        if(CheckAttackTimer() && CheckStamina(RequiredStaminaForAction))
        {
            ResetAttackTimer(-1f);

            // Clears triggers still queued from earlier attacks and records the reset count so
            // that any later reset during the wait can be detected.
            ResetAttackTriggers();
            int resetsAtStart = _attackTriggerResets;
            if (_vodkaModel == null)
            {
                PlaySnarl();

                // Random.Range with integers excludes the upper bound, so values 0 to 3 give a one
                // in four chance of skipping the attack after the snarl.
                if(Random.Range(0, 4) == 0)
                {
                    yield break;
                }
                yield return new WaitForSeconds(_attackDelayNPC); 
                // A reset during the wait, from this fighter being hit or from the opponent's
                // FinisherMove, abandons the pending attack.
                if (_attackTriggerResets != resetsAtStart)
                {
                    yield break;
                }
            }

            if (side == _leftAttack)
            {
                _animator.SetTrigger(_leftAttack);
            }
            else if (side == _rightAttack)
            {
                _animator.SetTrigger(_rightAttack);
            }
        }
    }

    public void ResetAttackTriggers()
    {
        _attackTriggerResets++;
        _animator.ResetTrigger(_leftAttack);
        _animator.ResetTrigger(_rightAttack);
    }

    public void ResetReceiveTriggers()
    {
        _animator.ResetTrigger(_leftHitReceiveStrong);
        _animator.ResetTrigger(_rightHitReceiveStrong);
        _animator.ResetTrigger(_leftHitReceiveWeak);
        _animator.ResetTrigger(_rightHitReceiveWeak);
    }

    /// <summary>
    /// Blocking needs an expired attack cooldown and stamina above zero; otherwise the guard drops
    /// and the exhaust timer restarts, which keeps an exhausted fighter exhausted for another
    /// second while it keeps trying to block.
    /// </summary>
    public void TryBlockBothHands()
    {
        if(CheckAttackTimer() && Stamina != 0)
        {
            _targetX = 0;
            _targetY = 1;
        }
        else
        {
            ResetExhaustTimer();
            StopBlock();
        }
    }

    public void StopBlock()
    {
        _targetX = 0;
        _targetY = 0;
    }

    public void TryBlockLeft()
    {
        if (CheckAttackTimer() && Stamina != 0)
        {
            _targetX = -1;
            _targetY = 0;
        }
        else
        {
            ResetExhaustTimer();
            StopBlock();
        }
    }

    public void TryBlockRight()
    {
        if (CheckAttackTimer() && Stamina != 0)
        {
            _targetX = 1;
            _targetY = 0;
        }
        else
        {
            ResetExhaustTimer();
            StopBlock();
        }
    }

    /// <summary>
    /// Cancels any attack the opponent has queued or is waiting on, then shows the bottle and plays
    /// the bottle strike; this needs _vodkaModel to be assigned.
    /// </summary>
    public void FinisherMove()
    {
        Oponent.ResetAttackTriggers();

        _vodkaModel.SetActive(true);
        _animator.SetTrigger(_bottleAttackHit);
    }

    public void ResetAnimator()
    {
        _animator.Rebind();
    }

    /// <summary>
    /// A negative value sets the cooldown to the full _timerAttack (1 s); any other value is used
    /// as given, so OnEnable's 0 leaves attacks available at once.
    /// </summary>
    private void ResetAttackTimer(float time = -1f)
    {
        if(time < 0)
        {
            _timeLeftAttack = _timerAttack;
        }
        else
        {
            _timeLeftAttack = time;
        }
    }

    private void ResetExhaustTimer()
    {
        _timeLeftExhaust = _timerExhaust;
    }

    private void ResetComboTimer()
    {
        _timeLeftCombo = _timerCombo;
    }

    private bool CheckAttackTimer()
    {
        if(_timeLeftAttack <= 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// With justCheck true, only the test is made and nothing is deducted. On failure, a fighter
    /// with a _vodkaModel plays a random FailStamina clip, rate-limited to one every 0.5 s.
    /// </summary>
    private bool CheckStamina(float required, bool justCheck = false)
    {
        if (Stamina >= required)
        {
            if (!justCheck)
            {
                Stamina -= required;
            }
            return true;
        }
        else
        {
            if (_vodkaModel != null && _timeLeftStamina < 0)
            {
                int indx = Random.Range(0, FailStamina.Length);

                _audioSource.PlayOneShot(FailStamina[indx]);

                ResetTimerStamina();
            }

            return false;
        }
    }

    /// <summary>
    /// Called after a landed punch: it extends the combo, then damages Health when one is set,
    /// otherwise AiHealth.
    /// </summary>
    public void DealDamageDependOnHealth()
    {
        _combo++;
        ResetComboTimer();

        if (Health != null)
        {
            Oponent.SetFlawlessCounter = Oponent.GetFlawlessCounter + 1;

            // At 20 HP or less, the hit ends the opponent's activity instead of dealing damage;
            // above that it deals twice _hitDmgNPC, 20 by default. For example, 25 HP takes 20
            // damage and the next hit ends the fight.
            if(Health.HP <= 20)
            {
                Oponent.MakeEndActivity();
            }
            else
            {
                if(_fightActivity != null)
                {
                    _fightActivity.HitByNPCShakeCamera();
                }
                Health.DealDamage(global::Health.DamageMode.Hit, _hitDmgNPC * 2);
            }
        }
        else
        {
            if (_fightActivity != null)
            {
                _fightActivity.HitByPlayerShakeCamera();
            }
            // The cheat multiplier is applied before the cast to int, which truncates; a
            // multiplier of 1.7 gives 3.4, which becomes 3.
            AiHealth.DealDamage((int)(2 * CheatManager.ms_fDamageMul), AIHealth.Mode.HandToHandCombat, true);
        }
    }

    /// <summary>
    /// Ignored while DontReact is set or while this fighter is mid-swing between its OnStartAttack
    /// and OnEndAttack events. Otherwise it restarts the 1 s cooldown and clears pending attack and
    /// reaction triggers, so only the new reaction plays. A side other than "L" or "R" still does
    /// the resets but sets no trigger.
    /// </summary>
    public void ReceiveDamage(string side,bool strong)
    {
        if (DontReact)
        {
            return;
        }

        if (DontReactAttack)
        {
            return;
        }

        ResetAttackTimer(-1f);

        ResetAttackTriggers();
        ResetReceiveTriggers();

        if (side == "L")
        {
            if (strong)
            {
                _animator.SetTrigger(_leftHitReceiveStrong);
            }
            else
            {
                _animator.SetTrigger(_leftHitReceiveWeak);
            }
        }
        else if (side == "R")
        {
            if (strong)
            {
                _animator.SetTrigger(_rightHitReceiveStrong);
            }
            else
            {
                _animator.SetTrigger(_rightHitReceiveWeak);
            }
        }
    }

    private void PlayRandomSoundPunch(bool success)
    {
        int indx = 0;

        // The random pitch stays on the shared source, so later one-shots such as the bottle break
        // or stamina-fail clips also play at it.
        _audioSource.pitch = Random.Range(0.9f, 1.1f);

        if(success)
        {
            indx = Random.Range(0, ClipsPunchSuccess.Count);
            _audioSource.PlayOneShot(ClipsPunchSuccess[indx]);
        }
        else
        {
            indx = Random.Range(0, ClipsPunchFail.Count);
            _audioSource.PlayOneShot(ClipsPunchFail[indx]);
        }
    }

    private void PlaySnarl()
    {
        AINPC.SpeakAblity.SnarlRandomly();
    }

    private void ResetTimerStamina()
    {
        _timeLeftStamina = _timerStamina;
    }

    public void ResetFlawlessCounter()
    {
        _flawlessCounter = 0;
    }

    //animEvents
    #region
    public void OnLeftFistHit()
    {
        Debug.Log("OnLeftFistHit");
        // A left punch is stopped by a double block or by the opponent's right-side block, and
        // lands against a left-side block or no guard.
        switch (Oponent.CharacterState)
        {
            case State.bothDefence:
                {
                    PlayRandomSoundPunch(false);
                    break;
                }
            case State.leftDefence:
                {
                    // The combo is incremented only after this check, inside
                    // DealDamageDependOnHealth, so the first three hits in a row are weak and the
                    // fourth onward is strong.
                    if (_combo > 2)
                    {
                        Oponent.ReceiveDamage("L", true);
                    }
                    else
                    {
                        Oponent.ReceiveDamage("L", false);
                    }

                    DealDamageDependOnHealth();
                    PlayRandomSoundPunch(true);
                    break;
                }
            case State.rightDefence:
                {
                    PlayRandomSoundPunch(false);
                    break;
                }
            case State.noDefence:
                {
                    if (_combo > 2)
                    {
                        Oponent.ReceiveDamage("L", true);
                    }
                    else
                    {
                        Oponent.ReceiveDamage("L", false);
                    }
                    DealDamageDependOnHealth();
                    PlayRandomSoundPunch(true);
                    break;
                }
        }
    }

    public void OnRightFistHit()
    {
        Debug.Log("OnRightFistHit");
        // Mirror of the left case: a right punch is stopped by a double block or a left-side
        // block, and lands against a right-side block or no guard.
        switch (Oponent.CharacterState)
        {
            case State.bothDefence:
                {
                    PlayRandomSoundPunch(false);
                    break;
                }
            case State.leftDefence:
                {
                    PlayRandomSoundPunch(false);
                    break;
                }
            case State.rightDefence:
                {
                    if (_combo > 2)
                    {
                        Oponent.ReceiveDamage("R", true);
                    }
                    else
                    {
                        Oponent.ReceiveDamage("R", false);
                    }
                    DealDamageDependOnHealth();
                    PlayRandomSoundPunch(true);
                    break;
                }
            case State.noDefence:
                {
                    if (_combo > 2)
                    {
                        Oponent.ReceiveDamage("R", true);
                    }
                    else
                    {
                        Oponent.ReceiveDamage("R", false);
                    }
                    DealDamageDependOnHealth();
                    PlayRandomSoundPunch(true);
                    break;
                }
        }
    }

    /// <summary>
    /// Animation events that bracket a swing; while they are active, ReceiveDamage ignores incoming
    /// hits.
    /// </summary>
    public void OnStartAttack()
    {
        DontReactAttack = true;
    }

    public void OnEndAttack()
    {
        DontReactAttack = false;
    }
    #endregion
}
