/*
 * Base for bar gambling minigames against an NPC opponent. Init stores the stakes and opponent,
 * derives a 0 to 1 difficulty and switches the player into the minigame activity, while subclasses
 * drive play through UpdateNow. The outcome methods move money, make the opponent say a random
 * line and hand the result back to BarManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarMinigame : MonoBehaviour
{
    public enum State
    {
        Idle,
        Won,
        Lost,
        Tie,
        _MAX
    }

    [Header("Common")]
    [SerializeField]
    AudioClip[] m_acClips;

    BarManager m_BM;
    protected int m_iStakes;
    public AINPC Opponent { get; set; }
    protected float m_fDifficultyNormalized;


    public virtual void Init(BarManager bm, int iStakes, AINPC opponent)
    {
        m_BM = bm;
        m_iStakes = iStakes;
        Opponent = opponent;

        // Half the difficulty comes from the opponent's minimum bar reputation (1 maps to 0, 5 to
        // 0.5) and half from the stakes' share of the maximum; reputation 3 at half the maximum
        // stakes gives 0.25 + 0.25 = 0.5.
        m_fDifficultyNormalized = 0.5f * (opponent.MinBarReputationToCome - 1) / 4f + 0.5f * iStakes / BarManager.ms_iMaxStakes; // 1...5 min bar rep
        m_fDifficultyNormalized = Mathf.Clamp01(m_fDifficultyNormalized);

        Player.Instance.ForceSetActivity(typeof(BarMinigameActivity), gameObject);
    }

    public virtual void Clear()
    {
        Opponent = null;
    }

    public virtual void UpdateNow()
    {
    }

    public virtual void UpdateInteractions()
    {
    }

    public virtual void OnWin()
    {
        // A win pays the player twice the stakes, a loss adds twice the stakes to the opponent's
        // GambleMoney, and a tie gives each side the stakes once.
        Player.Instance.ChangeMoneyViaGameMechanic(m_iStakes * 2);
        // Random.Range with ints excludes the upper bound, so the line suffix is 1 to 5.
        Opponent.SpeakAblity.Speak(LocalizedTexts.Get("Bar_PlayerWon_" + Random.Range(1, 6)));
        m_BM.ClearMinigame(State.Won);
    }

    public virtual void OnLoose()
    {
        Opponent.GetComponent<BarCustomer>().GambleMoney += m_iStakes * 2;
        Opponent.SpeakAblity.Speak(LocalizedTexts.Get("Bar_PlayerLost_" + Random.Range(1, 6)));
        m_BM.ClearMinigame(State.Lost);
    }

    public virtual void OnTie()
    {
        Player.Instance.ChangeMoneyViaGameMechanic(m_iStakes);
        Opponent.GetComponent<BarCustomer>().GambleMoney += m_iStakes;
        Opponent.SpeakAblity.Speak(LocalizedTexts.Get("Bar_Tie_" + Random.Range(1, 6)));
        m_BM.ClearMinigame(State.Tie);
    }

    public virtual void OnElementPickedByPlayer(GameObject element)
    {
        // empty
    }


    public virtual void PlayRandomSound(string s)
    {
        List<AudioClip> matchingClips = new List<AudioClip>();

        // Clips match by substring of their name, so "Stab" also matches any clip whose name
        // merely contains it; with no match nothing plays.
        for (int a = 0; a < m_acClips.Length; a++)
        {
            if (m_acClips[a].name.Contains(s))
            {
                matchingClips.Add(m_acClips[a]);
            }
        }

        if (matchingClips.Count == 0)
        {
            return;
        }

        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(matchingClips[UnityEngine.Random.Range(0, matchingClips.Count)]);
    }
}
