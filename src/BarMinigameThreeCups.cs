/*
 * Runs the three-cups bar minigame as a small phase machine. Init scales the number of swaps and
 * the swap speed by difficulty, then enters the reveal phase. In the reveal, a random mug hides
 * the ball and the mug group is lifted along a curve. UpdateNow runs one phase handler per frame.
 * Each shuffle swaps two mugs by spinning them half a turn about their midpoint on a shared
 * rotator, and after the last swap the opponent asks for a pick. The aimed mug becomes selectable,
 * and the round is won if it is the mug the ball is parented to.
 */
using UnityEngine;

public class BarMinigameThreeCups : BarMinigame
{
    public enum Phase : int { TheBallIsHere,  Shuffling, WaitingForThePick, _MAX }

    [SerializeField]
    AnimationCurve m_acShowingCurve;
    [Header("Three cups")]
    [SerializeField]
    float m_fShowingDuration = 1.5f;
    [SerializeField]
    float m_fShowingUpY = 0.2f;
    [SerializeField]
    Transform m_tBall;
    [SerializeField]
    Transform m_tMugsParent;
    [SerializeField]
    Transform[] m_tMugs;
    [SerializeField]
    Transform m_tRotator;
    [SerializeField]
    int            m_iMaxShuffles    = 10;
    [SerializeField]
    float          m_fRotateRate     = 230;

    /// <summary>
    /// Current phase. SetPhase writes it only at its very end, so its branches still see the
    /// previous phase.
    /// </summary>
    Phase          m_iPhase          = Phase.WaitingForThePick;
    
    /// <summary>
    /// Counts seconds during the reveal but degrees turned during a swap.
    /// </summary>
    float          m_fPhaseProgress;
    /// <summary>
    /// +1 or -1, the spin direction of the current swap.
    /// </summary>
    float          m_fDir            = 1;
    /// <summary>
    /// Swaps still to play, recomputed in Init.
    /// </summary>
    int            m_iCycles         = 10;
    float          m_fSpeedMul       = 1;
    /// <summary>
    /// Index into m_tMugs of the mug hiding the ball.
    /// </summary>
    int            m_iTheMugID;

    #region BarMinigame

    public override void Init(BarManager bm, int iStakes, AINPC opponent)
    {
        base.Init(bm, iStakes, opponent);

        // Difficulty 0 gives m_iMaxShuffles swaps and difficulty 1 twice that. With the default 10
        // and difficulty 0.5, this is 10 + ceil(5) = 15 swaps, and the next line gives 1.75 times
        // speed.
        m_iCycles   = m_iMaxShuffles + Mathf.CeilToInt(Mathf.Lerp(0, m_iMaxShuffles, m_fDifficultyNormalized));
        m_fSpeedMul = Mathf.Lerp(1, 2.5f, m_fDifficultyNormalized);

        SetPhase(Phase.TheBallIsHere);
    }

    public override void UpdateNow()
    {
        base.UpdateNow();

        switch (m_iPhase)
        {
            case Phase.TheBallIsHere:
                UpdateNow_BallIsHere();
                break;

            case Phase.Shuffling:
                UpdateNow_Shuffling();
                break;

            case Phase.WaitingForThePick:
                UpdateNow_WaitingForThePick();
                break;
        }
    }

    public override void UpdateInteractions()
    {
        base.UpdateInteractions();

        // Cleared on every call, so a mug stops being selectable as soon as it is no longer aimed
        // at or the phase changes.
        GUIInteractions.Instance.ClearInteractions( "ThreeCups" );

        if(m_iPhase == Phase.WaitingForThePick)
        {
            for (int i = 0; i < m_tMugs.Length; i++)
            {
                if(CameraController.Instance.AimedAt == m_tMugs[i].gameObject)
                    GUIInteractions.Instance.SetInteraction(new Interaction("Select", m_tMugs[i].gameObject, OnElementPickedByPlayer));
            }
        }    
    }

    void OnElementPickedByPlayer()
    {
        if (CameraController.Instance.AimedAt)
        {
            // This callback has no argument, so it rereads the aimed object and accepts it only if
            // it carries a BarMinigameElement.
            var elem = CameraController.Instance.AimedAt.GetComponent<BarMinigameElement>();
            if (elem)
                OnElementPickedByPlayer(elem.gameObject);
        }
    }

    public override void OnElementPickedByPlayer(GameObject element)
    {
        base.OnElementPickedByPlayer(element);

        if(m_iPhase == Phase.WaitingForThePick)
        {
            // The ball stays parented to its mug throughout the shuffle, so its current parent
            // tells which mug hides it wherever the mugs ended up.
            if (m_tBall.parent == element.transform)
                OnWin();
            else
                OnLoose();
        }
    }

    #endregion

    #region Three Cups

    void SetPhase( Phase p )
    {
        m_fPhaseProgress = 0;

        if (p == Phase.TheBallIsHere)
        {
            // The ball sits at the chosen mug's position but under the minigame itself, so lifting
            // m_tMugsParent during the reveal leaves it in place.
            m_iTheMugID = Random.Range(0, m_tMugs.Length);

            m_tBall.position        = m_tMugs[m_iTheMugID].position;
            m_tBall.transform.parent= transform;
        }
        else if (p == Phase.Shuffling)
        {
            // Only on the first swap is the ball attached to its mug at the mug's origin. Later
            // swaps keep that link, so the ball travels with the mug.
            if (m_iPhase == Phase.TheBallIsHere)
            {
                m_tBall.parent = m_tMugs[m_iTheMugID];
                m_tBall.localPosition = Vector3.zero;
            }

            // Picks the pair: 0-33 swaps mugs 0 and 2, 34-66 swaps mugs 1 and 2, and 67-99 keeps
            // mugs 0 and 1. Only the first three mugs are ever chosen.
            int i = Random.Range(0, 100);
            int m0 = 0, m1 = 1;
            if (i <= 33)
            {   m0 = 0; m1 = 2;     }
            else if (i <= 66)
            {   m0 = 1; m1 = 2;     }

            // Parent 
            for (int m = 0; m < m_tMugs.Length; m++)
                m_tMugs[m].parent = m_tMugsParent;
            // All mugs first return to the common parent, which undoes the previous swap's
            // grouping. The rotator's rotation is reset so the new half turn starts from zero.
            m_tRotator.parent = m_tMugsParent;
            m_tRotator.localEulerAngles = Vector3.zero;

            // Position
            m_tRotator.transform.position = 0.5f * (m_tMugs[m0].position + m_tMugs[m1].position);
            
            // The mugs are parented only after the rotator is centred between them, so turning it
            // 180 degrees carries each mug into the other's place.
            m_tMugs[m0].parent = m_tMugs[m1].parent = m_tRotator;
                        
            m_fDir = Utils.Chance(50) ? 1 : -1;

            PlayRandomSound("Whoosh");
        }
        else if (p == Phase.WaitingForThePick)
        {
            Opponent.SpeakAblity.Speak(LocalizedTexts.Get("Bar_ThreeCups_Pick"));
        }

        m_iPhase = p;
    }

    void UpdateNow_BallIsHere()
    {
        m_fPhaseProgress += Time.deltaTime;

        float f = Mathf.Clamp01(m_fPhaseProgress / m_fShowingDuration);

        // The vertical offset is the curve's value at normalised time f, scaled by m_fShowingUpY.
        m_tMugsParent.localPosition = Vector3.up * m_acShowingCurve.Evaluate(f) * m_fShowingUpY;

        if (m_fPhaseProgress >= m_fShowingDuration)
        {
            SetPhase(Phase.Shuffling);
        }
    }

    void UpdateNow_Shuffling()
    {
        // At the default rate of 230 and a multiplier of 1.75, this is about 402 degrees per
        // second, so one swap takes roughly 0.45 seconds.
        m_fPhaseProgress += Time.deltaTime * m_fRotateRate * m_fSpeedMul;

        // m_fSpeedMul speeds up the turn, and the angle is held at 180 so each swap ends exactly
        // with the two mugs in each other's places.
        m_tRotator.localEulerAngles = Vector3.up * Mathf.Min(m_fPhaseProgress, 180) * m_fDir;

        if (m_fPhaseProgress >= 180)
        {
            m_iCycles--;

            // Re-entering Shuffling picks a new pair and direction and resets progress for the
            // next swap.
            if (m_iCycles > 0)
                SetPhase(Phase.Shuffling);
            else
                SetPhase(Phase.WaitingForThePick);
        }
    }

    void UpdateNow_WaitingForThePick()
    {
        
    }

    #endregion
}
