/*
 * A UI card that flies from its current parent to a target slot, eases into a fanned spot in a
 * hand and flips to show its face. Set must come first, since it stores the minigame that GoTo and
 * Update use for sounds and clicks. GoTo starts the flight, SetTargetOffsetInHand picks the
 * resting offset and Uncover starts the flip, while Update runs them as a chain: delay, then
 * flight, then easing and flip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BarCard : MonoBehaviour
{
    public enum State
    {
        Idle,
        PreReveal,
        PostReveal,
        _MAX
    }

    [SerializeField]
    Image m_BackSide;
    [SerializeField]
    GameObject m_Selection;

    RectTransform m_RT;
    Image m_FrontSide;
    Button m_Button;

    float m_fDelay;
    float m_fFade;
    float m_fStateFade;

    RectTransform m_rtTarget;
    Quaternion m_qTargetRotation;
    Vector3 m_vTargetPos = Vector3.zero;
    State m_iState;

    BarMinigameCards m_MGC;
    public string Prefix { get; set; }
    public string Suffix { get; set; }


    void Awake()
    {
        m_RT = GetComponent<RectTransform>();
        m_FrontSide = GetComponent<Image>();
        m_Button = GetComponent<Button>();        
    }

    public void Update()
    {
        // The card waits out GoTo's delay and plays one "Stab" on the frame the countdown crosses
        // zero; a zero or negative delay plays it in GoTo instead.
        if (m_fDelay > 0f)
        {
            m_fDelay -= Time.deltaTime;
            if (m_fDelay <= 0f)
            {
                m_MGC.PlayRandomSound("Stab");
            }
        }
        else if (m_fFade < 1f)
        {
            // The flight takes about a third of a second; on its last step the card is reparented
            // under the target with world position kept, so the lerp then runs from target to
            // target and lands exactly on it.
            m_fFade += Time.deltaTime * 3f;
            if (m_fFade > 1f)
            {
                m_fFade = 1f;

                m_RT.SetParent(m_rtTarget, true);
            }
            m_RT.position = Vector3.Lerp(transform.parent.position, m_rtTarget.position, m_fFade);
            SetSelection(false);
        }
        else
        {
            m_RT.anchoredPosition = Vector3.Lerp(m_RT.anchoredPosition, m_vTargetPos, Time.deltaTime * 10f);
            m_RT.rotation = Quaternion.Lerp(m_RT.rotation, m_qTargetRotation, Time.deltaTime * 10f);

            // The flip squashes x scale from 1 to 0 in an eighth of a second, hides the back at
            // the midpoint, then grows back to 1 showing the front.
            if (m_iState == State.PreReveal)
            {
                m_fStateFade += Time.deltaTime * 8f;
                if (m_fStateFade >= 1f)
                {
                    m_fStateFade = 1f;
                    m_BackSide.enabled = false;

                    m_iState = State.PostReveal;
                }
                m_RT.localScale = new Vector3(1f - m_fStateFade, 1f, 1f);
            }
            else if (m_iState == State.PostReveal)
            {
                m_fStateFade -= Time.deltaTime * 8f;
                if (m_fStateFade <= 0f)
                {
                    m_fStateFade = 0f;

                    m_iState = State.Idle;
                }
                m_RT.localScale = new Vector3(1f - m_fStateFade, 1f, 1f);
            }
        }
    }

    void OnClicked()
    {
        m_MGC.OnCardClickedByPlayer(this);
    }

    public void Set(BarMinigameCards mgc, Sprite s, RectTransform rtParent, bool bFrontside)
    {
        m_MGC = mgc;
        m_RT.SetParent(rtParent, false);
        m_RT.anchoredPosition = Vector3.zero;
        m_FrontSide.sprite = s;

        // The sprite name needs at least one underscore; for "a_b_c" Prefix is "a", Suffix is "b"
        // and the rest is dropped.
        string[] ss = s.name.Split(new char[] { '_' });
        Prefix = ss[0];
        Suffix = ss[1];

        m_BackSide.enabled = !bFrontside;

        // Each call adds another listener, so a card set twice reports every click twice.
        m_Button.onClick.AddListener(OnClicked);
    }

    public void GoTo(RectTransform rtTarget, float fDelay)
    {
        m_fFade = 0f;
        m_fDelay = fDelay;
        m_rtTarget = rtTarget;

        if (fDelay <= 0f)
        {
            m_MGC.PlayRandomSound("Stab");
        }
    }

    public void SetTargetOffsetInHand(int iOffset, bool bUpsideDown)
    {
        // Example: offset 2 tilts the card -44 degrees and puts it 40 units left, or 40 right when
        // upside down.
        m_qTargetRotation = Quaternion.AngleAxis(-iOffset * 22f, Vector3.forward);
        if (!bUpsideDown)
        {
            iOffset = -iOffset;
        }
        m_vTargetPos = Vector3.right * (iOffset * 20f);
    }

    public void Uncover()
    {
        m_iState = State.PreReveal;
        m_fStateFade = 0f;
    }

    public void SetSelection(bool b)
    {
        m_Selection.SetActive(b);
    }

    public bool IsRevealed()
    {
        return !m_BackSide.enabled;
    }
}
