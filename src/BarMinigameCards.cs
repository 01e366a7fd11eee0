/*
 * Builds a shuffled deck from the sprite pool when the minigame starts and deals cards from its
 * front. Each dealt card is a new instance of the card template, set up under the deck parent. The
 * on-screen counter shows how many cards remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BarMinigameCards : BarMinigame
{
    [Header("Cards")]
    [SerializeField] protected GameObject m_CardTemplate = null;
    [SerializeField] protected Sprite[] m_CardPool = null;
    [SerializeField] protected RectTransform m_DeckParent = null;
    [SerializeField] protected Text m_DeckCounter = null;


    public override void Init(BarManager bm, int iStakes, AINPC opponent)
    {
        base.Init(bm, iStakes, opponent);
        GenerateDeck();
    }

    public override void UpdateNow()
    {
        base.UpdateNow();
    }

    public virtual void OnCardClickedByPlayer(BarCard card)
    {
    }

    /// <summary>
    /// Shuffles by repeatedly picking a random index in a copy of the pool and moving that sprite
    /// into the deck, so each pool entry is added once per call.
    /// </summary>
    protected void GenerateDeck()
    {
        List<Sprite> clonedCardPool = new List<Sprite>();
        clonedCardPool.AddRange(m_CardPool);

        // Choose cards randomly
        while (clonedCardPool.Count > 0)
        {
            int idx = Random.Range(0, clonedCardPool.Count);
            m_Deck.Add(clonedCardPool[idx]);
            clonedCardPool.RemoveAt(idx);
        }
    }

    public int GetDeckCount()
    {
        return m_Deck.Count;
    }

    /// <summary>
    /// Returns null once the deck is empty. Otherwise it takes the sprite at index 0, so the order
    /// GenerateDeck produced is the draw order.
    /// </summary>
    public BarCard GiveToCardFromDeck(bool bFrontSide)
    {
        if (GetDeckCount() == 0)
        {
            return null;
        }

        GameObject objCard = GameObject.Instantiate<GameObject>(m_CardTemplate);
        BarCard card = objCard.GetComponent<BarCard>();
        card.Set(this, m_Deck[0], m_DeckParent, bFrontSide);
        card.SetSelection(false);
        m_Deck.RemoveAt(0);
        m_DeckCounter.text = "(" + m_Deck.Count + ")";
        return card;
    }


    private List<Sprite> m_Deck = new List<Sprite>();    
}
