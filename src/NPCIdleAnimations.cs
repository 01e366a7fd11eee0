/*
 * Drives background idle variety on an animator with two timers: one alternates the RandomIdle
 * integer between the base idle 0 and a random variant, the other fires one of the Random_N
 * triggers. Each action pauses the other timer for a few seconds so the two do not overlap.
 */
using UnityEngine;

public class NPCIdleAnimations : MonoBehaviour
{
    [SerializeField]
    private Animator m_Animator;
    [SerializeField]
    private int m_iIdleAnimsCount = 3;
    [SerializeField]
    private int m_iRandomAnimsCount = 3;

    private int _randomIntAnimator = Animator.StringToHash("RandomIdle");

    private int m_iIdleAnimID = 0;
    private int m_iRandomAnimID = 0;
    private float m_fIdleTimeout = 0f;
    private float m_fRandomTimeout = 0f;

    private float m_fIdleTimer = 5f;
    private float m_fRandomTimer = 10f;

    private void Start()
    {
        // Random starting delays keep NPCs carrying this component out of step with each other.
        m_fIdleTimer = Random.Range(5f, 8f);
        m_fRandomTimer = Random.Range(12f, 15f);
    }

    private void Update()
    {
        // While a timeout runs, the matching timer is frozen rather than counting down.
        if (m_fIdleTimeout <= 0f)
        {
            m_fIdleTimer -= Time.deltaTime;
            if (m_fIdleTimer <= 0f)
            {
                ChangeIdle();
            }
        }
        else
        {
            m_fIdleTimeout -= Time.deltaTime;
        }

        if (m_fRandomTimeout <= 0f)
        {
            m_fRandomTimer -= Time.deltaTime;
            if (m_fRandomTimer <= 0f)
            {
                PlayRandom();
            }
        }
        else
        {
            m_fRandomTimeout -= Time.deltaTime;
        }
    }

    private void ChangeIdle()
    {
        m_fIdleTimer = Random.Range(5f, 8f);

        if (m_iIdleAnimID != 0)
        {
            m_iIdleAnimID = 0;
        }
        else
        {
            // Int Random.Range excludes its maximum, so with a count of 3 the variant is 1, 2 or
            // 3.
            m_iIdleAnimID = Random.Range(1, m_iIdleAnimsCount + 1);
        }

        m_Animator.SetInteger(_randomIntAnimator, m_iIdleAnimID);

        // Holds off the one-shot animation for 5 seconds after an idle change.
        m_fRandomTimeout = 5f;
    }

    private void PlayRandom()
    {
        m_fRandomTimer = Random.Range(12f, 15f);
        if (m_iIdleAnimID != 0)
        {
            m_iIdleAnimID = 0;
            m_Animator.SetInteger(_randomIntAnimator, m_iIdleAnimID);
        }

        // Clearing every Random_N trigger keeps an unconsumed one from firing later.
        for (int i = 1; i <= m_iRandomAnimsCount; i++)
        {
            m_Animator.ResetTrigger("Random_" + i);
        }

        m_iRandomAnimID = Random.Range(1, m_iRandomAnimsCount + 1);
        m_Animator.SetTrigger("Random_" + m_iRandomAnimID);

        // Holds off idle changes for 4 seconds while the one-shot plays.
        m_fIdleTimeout = 4f;
    }
}
