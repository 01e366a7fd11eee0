/*
 * Serves as the base for an opponent driver. Init locks it and points it at gate 0, OnStarted
 * unlocks it, and OnFinished marks it done. Update fires the empty OnCheatAttempt hook every two
 * seconds, whatever the race state.
 */
using UnityEngine;

public class RaceAI : MonoBehaviour
{
    protected bool m_bFinished;
    protected bool m_bLocked = true;
    protected Race m_Race;
    protected RaceGate m_TargetGate;

    private float m_fCheatTimer = 2f;

    protected virtual void Update ()
    {
        m_fCheatTimer -= Time.deltaTime;
        if (m_fCheatTimer <= 0.0f) {
            m_fCheatTimer = 2f;
            OnCheatAttempt();
        }
    }

    public virtual void Init(Race r)
    {
        m_bLocked = true;

        m_Race = r;
        m_TargetGate = m_Race.GetGate(0);
    }

    public virtual void OnStarted()
    {
        m_bLocked = false;
        m_bFinished = false;
    }

    public virtual void OnFinished()
    {
        m_bFinished = true;
    }

    public virtual void OnRestored()
    {
    }

    protected virtual void OnCheatAttempt()
    {
    }

    public void SetTargetGate(RaceGate gate)
    {
        m_TargetGate = gate;
    }
}
