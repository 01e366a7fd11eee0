/*
 * Runs a bear that, on frames where UpdateHealth returns true, refreshes its sound check, drops a
 * scary point every 1.5 seconds and forces the idle state in StayStill mode, then runs the base
 * update. It adds chase and sound-seeking states to the shared state table. It keeps a handle on
 * the chase state so the church trigger callbacks can switch it between heading for a safe place
 * and walking toward the player.
 */
using UnityEngine;
using static BaseState;
using Steamworks;

public class AIBear : AIAnimal2_0
{
    [SerializeField]
    private TriggerAttack _triggerAttack = null;

    private ChasePlayerState _chasePlayerState { get; set; }

    public bool IsAngry { get; set; } = false;

    public override bool IgnoreSave { get; set; } = true;

    /// <summary>
    /// Counts down to the next scary point; starting at zero means the first point spawns on the
    /// first healthy frame.
    /// </summary>
    private float _timeLeftScaryPoint = 0.0f;
    private const float _timerScaryPoint = 1.5f;

    protected override void Start()
    {
        base.Start();
        _triggerAttack.gameObject.SetActive(false);
    }
    protected override void Update()
    {
        if (UpdateHealth()) 
        {
            CheckUpdateSound();
            ScarypointsUpdate();

            switch (Mode)
            {
                case SystemMode.StayStill:
                    SwitchToNewState(typeof(IdleState));
                    break;
            }
        }

        base.Update();
    }

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(ChasePlayerState), new ChasePlayerState(gameObject));
        _avaibleStates.Add(typeof(MoveTowardsSoundState), new MoveTowardsSoundState(gameObject));


        // Kept so the church reactions can reach the chase state directly.
        _chasePlayerState = (ChasePlayerState)_avaibleStates[typeof(ChasePlayerState)];
    }

    public void Roar()
    {
        PlayRandomSoundNow(true);
    }
    public void Attack()
    {
        _triggerAttack.Attack();

        PlayRandomSoundNow(true);
    }
    private void ScarypointsUpdate()
    {
        _timeLeftScaryPoint -= Time.deltaTime;
        if (_timeLeftScaryPoint < 0.0f) 
        {
            // The timer is reset, so any overshoot is dropped. At a deltaTime of 0.02 it falls
            // below zero after about 76 frames and restarts at 1.5, giving roughly one point per
            // 1.5 seconds.
            _timeLeftScaryPoint = _timerScaryPoint;
            ScaryPoint.SpawnScaryPoint(transform.position, _timerScaryPoint, 20f);
        }
    }

    public override void PlayerInsideChurchReaction(Collider collider)
    {
        if (collider.gameObject.GetComponent<Player>()) 
        {
            _chasePlayerState.StateMode = ChasePlayerState.State.GoToSafePlace;
            // Both the path and PosToGo are cleared so the old destination is not kept after the
            // mode change.
            _customAIPath.NullPath();
            PosToGo = Vector3.zero;
        }
    }
    public override void PlayerOutsideChurchReaction(Collider collider)
    {
        if (collider.gameObject.GetComponent<Player>())
        {
            _chasePlayerState.StateMode = ChasePlayerState.State.WalkTowardsPlayer;
            _customAIPath.NullPath();
            PosToGo = Vector3.zero;
        }
    }
}
