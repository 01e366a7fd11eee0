/*
 * State that walks an NPC to its registered home and hands it back to NPCDelayedBuffer when it
 * arrives or has no home. The home is looked up by the NPC's HomeName and kept for later entries;
 * Tick then checks for predators, re-requests a path each second and hands the NPC over once
 * within 0.4 units horizontally.
 */
using UnityEngine;

public class NPCGoHomeState : BaseState
{
    private float _timeLeftRefresh { get; set; }
    private const float _timerRefresh = 1.0f;

    private int _animerIntAnimator = Animator.StringToHash("Animer");

    private NPCHome _npcHomePlace;

    public NPCGoHomeState(GameObject gameObject) : base(gameObject)
    {
    }

    public override void StartState()
    {
        base.StartState();

        // The lookup repeats only while no home is cached, so a home registered later can still be
        // found on a later entry.
        if (_npcHomePlace == null)
        {
            _npcHomePlace = NPCDelayedBuffer.Instance.FindNPCHomeByName(_aiNPC.HomeName);
        }

        if (_npcHomePlace == null)
        {
            // Without a home the NPC is given back at once and no path is set up.
            NPCDelayedBuffer.Instance.ReturnNPC(gameObject);
            return;
        }

        _aIBasic.PosToGo = _npcHomePlace.transform.position;
        _customAIPath.SendPathRequest(_aIBasic.PosToGo);
        _timeLeftRefresh = _timerRefresh;
        _customAIPath.CanMove = true;
        _aiNPC.LookAtPlayer.enabled = false;
    }

    public override System.Type Tick()
    {
        if (_aiNPC.DetectPredator(out System.Type detectedState))
        {
            return detectedState;
        }

        if (_npcHomePlace == null)
        {
            NPCDelayedBuffer.Instance.ReturnNPC(gameObject);
            // Idle is returned so the state machine leaves this state after the hand-off.
            return typeof(IdleHumanoidState);
        }

        Vector3 itemPos = _npcHomePlace.transform.position;
        itemPos.y = transform.position.y;
        if (Vector3.Distance(itemPos, transform.position) < 0.4f)
        {
            // After this hand-off the Tick still returns its own type.
            NPCDelayedBuffer.Instance.ReturnNPC(gameObject);
        }
        else
        {
            _timeLeftRefresh -= Time.deltaTime;
            if (_timeLeftRefresh < 0f)
            {
                _timeLeftRefresh = _timerRefresh;
                _aIBasic.PosToGo = _npcHomePlace.transform.position;
                _customAIPath.SendPathRequest(_aIBasic.PosToGo);
                _customAIPath.CanMove = true;
                _aiNPC.LookAtPlayer.enabled = false;
                _rigidbody.isKinematic = false;
                _animator.SetInteger(_animerIntAnimator, (int)Animer.Walk);
            }
        }

        return GetType();
    }
}
