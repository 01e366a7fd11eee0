/*
 * Runs a cat that adds home, lead, trick and idle-animation states and runs the basic behaviour
 * and the base update each frame. While it is idle and alive, it plays an idle animation after a
 * random wait. Scratching it, offered through the interaction list, switches it into the trick
 * state and plays a purr.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using static BaseState;

public class AICat : AIAnimal2_0, IInteractive
{
    private float m_fIdleAnimTimer = 3.0f;

    [SerializeField]
    private AudioClip m_acPurr = null;

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(LeadState), new LeadState(gameObject));
        _avaibleStates.Add(typeof(TrickState), new TrickState(gameObject));
        _avaibleStates.Add(typeof(IdleAnimState), new IdleAnimState(gameObject));

        // The first wait is drawn from 2–4 seconds; later waits are drawn from 3–6 seconds.
        m_fIdleAnimTimer = UnityEngine.Random.Range(2.0f, 4.0f);
    }

    protected override void Update()
    {
        UpdateBasicBehaviour();


        base.Update();

        if (CurrentStateType == typeof(IdleState))
        {
            m_fIdleAnimTimer -= Time.deltaTime;

            if (m_fIdleAnimTimer < 0.0f)
            {
                // A dead cat is never sent to the idle animation; the timer stays below zero, so
                // this check repeats on every idle frame.
                if (_health.StateHealth == AIHealth.HealthState.Dead)
                    return;

                m_fIdleAnimTimer = UnityEngine.Random.Range(3.0f, 6.0f);
                SwitchToNewState(typeof(IdleAnimState));
            }
        }
    }

    public override void GetInteractions(List<Interaction> list)
    {
        base.GetInteractions(list);

        if (_health.StateHealth == AIHealth.HealthState.Dead)
            return;

        // The interaction is only offered while the cat is not dead.
        list.Add(new Interaction("Scratch", null, gameObject, new Action(Scratch)));
    }

    private void Scratch()
    {
        SwitchToNewState(typeof(TrickState));
        Purr();
    }

    public void Purr()
    {
        _audioSource.PlayOneShot(m_acPurr);
    }
}
