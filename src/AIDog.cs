using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

using static BaseState;

public class AIDog : AIAnimal2_0, IInteractive
{
    private float m_fIdleAnimTimer = 3.0f;

    protected override void InitializeStateMachine()
    {
        base.InitializeStateMachine();

        _avaibleStates.Add(typeof(GoHomeState), new GoHomeState(gameObject));
        _avaibleStates.Add(typeof(LeadState), new LeadState(gameObject));
        _avaibleStates.Add(typeof(TrickState), new TrickState(gameObject));
        _avaibleStates.Add(typeof(IdleAnimState), new IdleAnimState(gameObject));

        // The first idle animation comes after 2 to 4 s, later ones after 3 to 6 s, which staggers
        // the dogs.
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
                // A dead dog keeps its expired timer and never starts an idle animation.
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

        // Dead dogs offer only the base interactions, with no Trick.
        if (_health.StateHealth == AIHealth.HealthState.Dead)
            return;

        list.Add(new Interaction("Trick", null, gameObject, new Action(Trick)));
    }

    private void Trick()
    {
        SwitchToNewState(typeof(TrickState));
    }

    public void Bark()
    {
        PlayRandomSoundNow(true);
    }
}
