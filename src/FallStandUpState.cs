/*
 * Keeps a knocked-down NPC on the ground as a lootable body, then stands it back up. StartState
 * plays the fall, freezes physics, generates loot only the first time the NPC is beaten and locks
 * its shop. Tick waits 30 seconds, triggers the stand-up once and closes the player's container
 * window if it is open on this NPC; after 8 more seconds it switches to IdleHumanoidState.
 * EndState restores physics, unlocks the shop and restores health unless Interupt already did.
 */
using System;
using UnityEngine;

public class FallStandUpState : BaseState 
{
    private int _animerIntAnimator = Animator.StringToHash("Animer");
    private int _fallTriggerAnimator = Animator.StringToHash("Fall");
    private int _standTriggerAnimator = Animator.StringToHash("StandUp");

    private float _timeLeftStandUp;
    /// <summary>
    /// Seconds on the ground before standing; the stand-up animation then has _timeLeftOffset
    /// seconds before the state ends.
    /// </summary>
    private const float _timerStandUp = 30;

    private float _timeLeftOffset;

    private AINPC AINPC { get; set; }

    private RandomLootNPC _randomLootNPC { get; set; }

    private bool _once { get; set; }

    private bool _wasInterupted { get; set; }

    public FallStandUpState(GameObject gameObject) : base(gameObject) {

        _randomLootNPC = gameObject.GetComponent<RandomLootNPC>();

     }

    public override void StartState()
    {
        base.StartState();

        _randomLootNPC.enabled = true;

        _animator.SetTrigger(_fallTriggerAnimator);
        _animator.SetInteger(_animerIntAnimator, 0);
        _animator.applyRootMotion = true;
        _timeLeftStandUp = _timerStandUp;
        _timeLeftOffset = 8f;

        _animalHealth.StopMakeFall = true;
        _rigidbody.isKinematic = true;
        _once = false;
        AINPC = _aIBasic as AINPC;
        _wasInterupted = false;

        // Checked before SetBeaten, so repeated knockdowns do not regenerate loot.
        if (!AINPC.IsBeaten)
        {
            _randomLootNPC.GenerateRandomLoot();
        }
        AINPC.SetBeaten(true);

        if (AINPC.Shop != null)
        {
            AINPC.Shop.LockInteracions = true;
        }
    }

    public override Type Tick()
    {
        _customAIPath.CanMove = false;

        _timeLeftStandUp -= Time.deltaTime;
        if (_timeLeftStandUp < 0)
        {
            // Runs the stand-up work once, while the offset timer keeps counting down on later
            // ticks.
            if (!_once)
            {
                _once = true;
                _animator.SetTrigger(_standTriggerAnimator);
                var activity = _player.GetComponent<OpeningItemContainerActivity>();
                if (activity && activity.ActivityTarget == gameObject)
                {
                    GUIManager.Instance.CloseAllWindows();
                }
                _randomLootNPC.enabled = false;
            }
            _timeLeftOffset -= Time.deltaTime;
            if (_timeLeftOffset < 0)
            {
                return typeof(IdleHumanoidState);
            }
        }
        // Returning its own type keeps this state active.
        return GetType();
    }

    public void Interupt() {
        // Marks that health was already restored, so EndState does not call MakeBarelyHealthy a
        // second time.
        _wasInterupted = true;
        _animalHealth.MakeBarelyHealthy();
        _randomLootNPC.enabled = false;
    }

    public override void EndState()
    {
        base.EndState();

        _rigidbody.isKinematic = false;
        _animalHealth.StopMakeFall = false;

        if (!_wasInterupted)
        {
            _animalHealth.MakeBarelyHealthy();
        }

        if (AINPC.Shop != null)
        {
            AINPC.Shop.LockInteracions = false;
        }
    }
}
