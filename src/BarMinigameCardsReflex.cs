/*
 * Runs a timed card-matching game against an NPC. Each round a face-down card is dealt to the
 * centre and revealed, and the player or the NPC must play a hand card that shares its prefix or
 * suffix before the time bar runs out. UpdateNow drives a four-phase state machine through
 * SetPhase, which also decides win, loss or tie when the deck runs out or a hand empties. Player
 * input arrives as mouse clicks through OnCardClickedByPlayer or as gamepad events that move a
 * wrapping selection index, and both paths end in the same checks. Init subscribes the gamepad
 * handlers and Clear unsubscribes them.
 */
using UnityEngine;
using UnityEngine.UI;

public class BarMinigameCardsReflex : BarMinigameCards
{
    [Header("Reflex")]
    [SerializeField] int m_iCardsInHand = 5;
    /// <summary>
    /// The NPC reaction delay in seconds is drawn uniformly between min and max each time a centre
    /// card is dealt and after each NPC attempt.
    /// </summary>
    [SerializeField] private float m_fMaxNPCResponseTime = 1.0f;
    [SerializeField] private float m_fMinNPCResponseTime = 0.5f;
    [SerializeField] private float m_fMaxCardChoiceTime = 5.0f;

    [SerializeField] protected RectTransform m_PlayerHandParent = null;
    [SerializeField] protected RectTransform m_OpponentHandParent = null;
    [SerializeField] protected RectTransform m_Center = null;
    [SerializeField] protected Image m_TimeBar = null;
    [SerializeField] protected GameObject m_ControllerHint = null;

    /// <summary>
    /// Scales the choice timer while the controller hint is shown: at 0.8 with a 5 s limit, the bar
    /// empties after 6.25 s instead of 5 s.
    /// </summary>
    [SerializeField] private float m_fControllerTimeMul = 0.8f;

    public enum Phase
    {
        DealingHands,
        ChoosingNewCard,
        WaitingForPlayers,
        ProcessingChoice,
        _MAX,
    }
    /// <summary>
    /// Current phase. Only SetPhase assigns it, after resetting the phase timer.
    /// </summary>
    private Phase m_iPhase;
    private float m_fPhaseTimer;
    private float m_fNPCTimer;
    private BarCard m_CenterCard;
    private BarCard m_LastPlacedCard;
    /// <summary>
    /// Index, among the player's hand children, of the card highlighted for gamepad play.
    /// </summary>
    private int m_iSelectedCardID;

    public override void Init(BarManager bm, int iStakes, AINPC opponent)
    {
        base.Init(bm, iStakes, opponent);

        // Deals alternately to player and opponent, with each card's move delayed by 0.3 s per
        // position, so the fifth pair starts at 1.2 s. The deck needs at least twice
        // m_iCardsInHand cards here, since GiveToCardFromDeck returns null when empty.
        for (int i = 0; i < m_iCardsInHand; i++)
        {
            BarCard barCard = GiveToCardFromDeck(true);
            barCard.GoTo(m_PlayerHandParent, (i * 0.3f));

            barCard = GiveToCardFromDeck(true);
            barCard.SetSelection(false);
            barCard.GoTo(m_OpponentHandParent, (i * 0.3f));
        }

        // Cursor unlocking and camera disabling run 0.2 s later through Invoke rather than
        // immediately.
        Invoke(nameof(DelayedInit), 0.2f);

        SetPhase(Phase.DealingHands);

        ControllerSupport cs = ControllerSupport.Instance;
        cs.OnActivatedEvent += OnGamepadActivated;
        cs.OnDeactivatedEvent += OnGamepadDeactivated;
        cs.OnLeftActionEvent += OnGamepadLeft;
        cs.OnRightActionEvent += OnGamepadRight;
        cs.OnConfirmActionEvent += OnGamepadConfirm;

        m_ControllerHint.SetActive(ControllerSupport.Instance.IsActive());
    }

    private void DelayedInit()
    {
        GUIManager.Instance.LockCursor(false);
        CameraController.Instance.enabled = false;
    }

    public override void UpdateNow()
    {
        base.UpdateNow();

        switch (m_iPhase)
        {
            case Phase.DealingHands: UpdateNow_DealingHands(); break;
            case Phase.ChoosingNewCard: UpdateNow_ChoosingNewCard(); break;
            case Phase.WaitingForPlayers: UpdateNow_WaitingForPlayers(); break;
            case Phase.ProcessingChoice: UpdateNow_ProcessingChoice(); break;
        }

        // Place cards in hand
        int cardOffsetCenter = m_PlayerHandParent.childCount / 2;
        for (int i = 0; i < m_PlayerHandParent.childCount; i++)
        {
            BarCard bc = m_PlayerHandParent.GetChild(i).GetComponent<BarCard>();
            // Offsets are relative to the middle child: with 5 cards they run -2..2, with 4 cards
            // -2..1.
            int iOffsetFromCenter = i - cardOffsetCenter;
            bc.SetTargetOffsetInHand(iOffsetFromCenter, true);
        }
        cardOffsetCenter = m_OpponentHandParent.childCount / 2;
        for (int i = 0; i < m_OpponentHandParent.childCount; i++)
        {
            BarCard bc = m_OpponentHandParent.GetChild(i).GetComponent<BarCard>();
            int iOffsetFromCenter = i - cardOffsetCenter;
            bc.SetTargetOffsetInHand(iOffsetFromCenter, false);
        }
    }

    public override void Clear()
    {
        base.Clear();
        
        GUIManager.Instance.LockCursor(true);
        CameraController.Instance.enabled = true;

        if (ControllerSupport.Instance) // App is closing
        {
            ControllerSupport cs = ControllerSupport.Instance;
            cs.OnActivatedEvent -= OnGamepadActivated;
            cs.OnDeactivatedEvent -= OnGamepadDeactivated;
            cs.OnLeftActionEvent -= OnGamepadLeft;
            cs.OnRightActionEvent -= OnGamepadRight;        
            cs.OnConfirmActionEvent -= OnGamepadConfirm;
        }
    }

    public override void OnCardClickedByPlayer(BarCard card)
    {
        base.OnCardClickedByPlayer(card);

        // Accepts a play only while waiting for players with a revealed centre card, and only for
        // a card currently parented under the player's hand, so opponent cards and cards already
        // played are ignored.
        if (m_iPhase != Phase.WaitingForPlayers)
        {
            return;
        }

        if (!m_CenterCard)
        {
            return;
        }

        if (!m_CenterCard.IsRevealed())
        {
            return;
        }

        if (card.transform.parent != m_PlayerHandParent)
        {
            return;
        }

        // A match sends the card to the centre and switches to ProcessingChoice. A mismatch only
        // triggers a spoken line and a sigh, and the round timer keeps running.
        if (CheckCards(card, m_CenterCard))
        {
            card.GoTo(m_Center, 0.0f);
            card.SetTargetOffsetInHand(0, false);
            card.SetSelection(false);
            m_LastPlacedCard = card;
            SetPhase(Phase.ProcessingChoice);
        }
        else
        {
            Opponent.SpeakAblity.Speak(LocalizedTexts.Get("Bar_WrongCard"));
            PlayRandomSound("Sigh");
        }
    }

    private bool CheckCards(BarCard bc1, BarCard bc2)
    {
        // Two cards match when their prefixes are equal or their suffixes are equal.
        return (bc1.Prefix == bc2.Prefix || bc1.Suffix == bc2.Suffix);
    }

    private void SetPhase(Phase p)
    {
        m_fPhaseTimer = 0.0f;
        // Entering ChoosingNewCard first checks for game end. With an empty deck, hand sizes are
        // compared: fewer cards wins and equal counts tie. Otherwise an empty player hand wins and
        // an empty opponent hand loses. Only if none of these apply is a new face-down centre card
        // dealt and the NPC delay rolled.
        if (p == Phase.ChoosingNewCard)
        {
            if (GetDeckCount() == 0)
            {
                if (m_PlayerHandParent.childCount < m_OpponentHandParent.childCount)
                {
                    OnWin();
                }
                else if (m_PlayerHandParent.childCount > m_OpponentHandParent.childCount)
                {
                    OnLoose();
                }
                else
                {
                    OnTie();
                }
            }
            else if (m_PlayerHandParent.childCount == 0) 
            {
                OnWin();
            }
            else if (m_OpponentHandParent.childCount == 0)
            {
                OnLoose();
            }
            else
            {
                m_CenterCard = GiveToCardFromDeck(false);
                m_CenterCard.GoTo(m_Center, 0.0f);

                m_fNPCTimer = Random.Range(m_fMinNPCResponseTime, m_fMaxNPCResponseTime);
            }
        }
        else if (p == Phase.WaitingForPlayers)
        {
            // The centre card turns face up only when waiting starts, and both the NPC countdown
            // and player clicks require it to be revealed.
            m_CenterCard.Uncover();
        }

        // The time bar is visible only during WaitingForPlayers.
        m_TimeBar.enabled = (p == Phase.WaitingForPlayers);
        m_iPhase = p;
    }

    private void UpdateNow_DealingHands()
    {
        m_fPhaseTimer += Time.deltaTime;
        // Allows the dealing moves 2 s before the first centre card is drawn.
        if (m_fPhaseTimer >= 2.0f)
        {
            SetPhase(Phase.ChoosingNewCard);
        }
    }

    private void UpdateNow_ChoosingNewCard()
    {
        m_fPhaseTimer += Time.deltaTime;
        if (m_fPhaseTimer >= 1.0f)
        {
            SetPhase(Phase.WaitingForPlayers);
        }
    }

    private void UpdateNow_WaitingForPlayers()
    {
        // Reaching m_fMaxCardChoiceTime simply deals the next centre card, with no penalty to
        // either side. The NPC countdown uses unscaled delta time, so the controller multiplier
        // gives the player extra time relative to the NPC.
        m_fPhaseTimer += Time.deltaTime * (m_ControllerHint.activeSelf ? m_fControllerTimeMul : 1.0f);
        if (m_fPhaseTimer >= m_fMaxCardChoiceTime)
        {
            SetPhase(Phase.ChoosingNewCard);
        }
        else if (m_CenterCard.IsRevealed())
        {
            m_fNPCTimer -= Time.deltaTime;
            if (m_fNPCTimer <= 0.0f)
            {
                OnNPCChoice();
            }
        }       
        // The bar drains from full to empty: halfway to the limit, fillAmount is 0.5.
        m_TimeBar.fillAmount = 1.0f - (m_fPhaseTimer / m_fMaxCardChoiceTime);
    }

    private void UpdateNow_ProcessingChoice()
    {
        // Advances to the next round once the placed card's parent is the centre transform.
        if (m_LastPlacedCard.transform.parent == m_Center)
        {
            SetPhase(Phase.ChoosingNewCard);
        }
    }

    private void OnNPCChoice()
    {
        // Re-rolls the delay first, so if no card matches, the NPC tries again after a fresh
        // delay. Otherwise the first matching card in hand order is played.
        m_fNPCTimer = Random.Range(m_fMinNPCResponseTime, m_fMaxNPCResponseTime);

        // Check if opponent has card to play
        for (int i = 0; i < m_OpponentHandParent.childCount; i++)
        {
            BarCard bc = m_OpponentHandParent.GetChild(i).GetComponent<BarCard>();
            if (CheckCards(bc, m_CenterCard))
            {
                bc.GoTo(m_Center, 0.0f);
                bc.SetTargetOffsetInHand(0, true);
                m_LastPlacedCard = bc;
                SetPhase(Phase.ProcessingChoice);
                return;
            } 
        }
    }


    // GAMEPAD METHODS

    private void OnGamepadActivated()
    {
        // Activating the gamepad resets the highlight to the first card. Deactivating clears it,
        // because RefreshCardSelection highlights nothing while the controller is inactive.
        m_iSelectedCardID = 0;
        RefreshCardSelection();  
        m_ControllerHint.SetActive(true);
    }

    private void OnGamepadDeactivated()
    {
        RefreshCardSelection();        
        m_ControllerHint.SetActive(false);
    }

    private void OnGamepadLeft()
    {
        ChangeCardSelection(-1);
    }

    private void OnGamepadRight()
    {
        ChangeCardSelection(1);
    }

    private void OnGamepadConfirm()
    {
        OnCardSelected();
    }

    private void ChangeCardSelection(int iChange)
    {
        if (m_iPhase != Phase.WaitingForPlayers)
        {
            return; // Don't let u change selection if outside that timeframe        
        }

        // Selection wraps: with 5 cards, moving left from 0 goes to 4, and moving right from 4
        // goes to 0.
        m_iSelectedCardID += iChange;
        if (m_iSelectedCardID < 0)
            m_iSelectedCardID = m_PlayerHandParent.childCount - 1;
        else if (m_iSelectedCardID >= m_PlayerHandParent.childCount)
            m_iSelectedCardID = 0;

        RefreshCardSelection();
    }

    private void OnCardSelected()
    {
        // Confirm routes the highlighted card through the same click path, then resets the
        // highlight to the first card whether or not the card was played.
        BarCard bc = m_PlayerHandParent.GetChild(m_iSelectedCardID).GetComponent<BarCard>();
        OnCardClickedByPlayer(bc);
        m_iSelectedCardID = 0;
        RefreshCardSelection();
    }

    void RefreshCardSelection()
    {
        bool bIsActive = ControllerSupport.Instance.IsActive();
        // At most one card is marked selected, and none while the controller is inactive.
        for (int i = 0; i < m_PlayerHandParent.childCount; i++)
            m_PlayerHandParent.GetChild(i).GetComponent<BarCard>().SetSelection(i == m_iSelectedCardID && bIsActive);
    }
    
}
