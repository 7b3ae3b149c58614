/*
 * Holds the model for one card family: its initial card and a map from card id to owned count,
 * plus the same deck-editor counters the view mirrors. Each successful change calls
 * NotifyListener, so a CardLevelsContainer registered through SetListener redraws. Setup fixes the
 * initial card and the deck limit. PrepareForUseInDeckEditor sums the counts into the initial and
 * current totals, which turns editor mode on, and Clear turns it off and drops the listener.
 */
using System.Collections.Generic;
using SelroVan.GameData;

public class CardLevelsContainerData
{
    public interface IListener
    {
        void OnDataChanged(CardLevelsContainerData data);
    }

    private CardData _initialCard;
    /// <summary>
    /// Keyed by card id, with the owned count of that card as the value.
    /// </summary>
    private Dictionary<int, int> _cards = new Dictionary<int, int>();

    private IListener _listener;

    private int _initialCardsNum = -1;
    private int _currentCardsNum = -1;
    private int _maxCardsNumInDeck = -1;

    public void Setup(CardData card)
    {
        Clear();

        _initialCard = card;
        // A restriction of zero or less means unset and becomes 3.
        _maxCardsNumInDeck = _initialCard.amountRestriction;
        if (_maxCardsNumInDeck <= 0)
        {
            // if not set, assume 3
            _maxCardsNumInDeck = 3;
        }
    }

    public void PrepareForUseInDeckEditor()
    {
        // Call this after the cards are added. A map of {a: 2, b: 1} gives initial and current
        // totals of 3.
        _initialCardsNum = 0;
        foreach (var cardIdAndNum in _cards)
        {
            _initialCardsNum += cardIdAndNum.Value;
        }

        _currentCardsNum = _initialCardsNum;
    }

    public void SetListener(IListener listener)
    {
        _listener = listener;
    }

    public void Clear()
    {
        _initialCardsNum = -1;
        _currentCardsNum = -1;
        _maxCardsNumInDeck = -1;
        _cards.Clear();
        _listener = null;
    }

    public CardData GetInitialCard()
    {
        return _initialCard;
    }

    public Dictionary<int, int> GetCards()
    {
        return _cards;
    }

    public int GetInitialCardsNum()
    {
        return _initialCardsNum;
    }

    public int GetCurrentCardsNum()
    {
        return _currentCardsNum;
    }

    public int GetMaxCardsNumInDeck()
    {
        return _maxCardsNumInDeck;
    }
    public int GetCardsInDeck()
    {
        // Copies placed in the deck. Initial 3 and current 1 give 2, and outside the editor it is
        // always 0.
        return IsDeckEditorMode() ? _initialCardsNum - _currentCardsNum : 0;
    }


    public int GetCardsNum()
    {
        int cardsNum = 0;
        foreach (var cardData in _cards)
        {
            cardsNum += cardData.Value;
        }
        return cardsNum;
    }

    public int GetCardsNum(int cardId)
    {
        int value = -1;
        // -1 means the id is absent, which differs from a stored count of 0.
        return _cards.TryGetValue(cardId, out value) ? value : -1;
    }


    public bool IsDeckEditorMode()
    {
        return _initialCardsNum != -1;
    }

    public bool Contains(int cardId)
    {
        return _cards.ContainsKey(cardId);
    }

    /// <summary>
    /// Ignores cards outside the initial card's upgrade line. A known id is routed to
    /// IncreaseCardsNum. A new id is stored as given without changing the editor counters.
    /// </summary>
    public void AddCard(CardData card, int num)
    {
        if(!_initialCard.IsOneOfLevelUpgrade(card)) 
        {
            return;
        }

        if (_cards.ContainsKey(card.id))
        {
            IncreaseCardsNum(card, num);
            return;
        }

        _cards[card.id] = num;

        NotifyListener();
    }

    public void RemoveEmptyCards()
    {
        if (IsDeckEditorMode())
        {
            Log.Error("Don't use RemoveEmptyCards in deck editor mode!");
            return;
        }
        // The ids are collected first because a Dictionary cannot be modified while it is being
        // enumerated.
        var emptyIds = new List<int>();
        foreach (var cardData in _cards)
        {
            if (cardData.Value == 0)
            {
                emptyIds.Add(cardData.Key);
            }
        }

        foreach (var emptyId in emptyIds)
        {
            _cards.Remove(emptyId);
        }

        NotifyListener();
    }

    public void IncreaseCardsNum(CardData card, int num)
    {
        IncreaseCardsNum(card.id, num);
    }

    public void IncreaseCardsNum(int cardId, int num)
    {
        if (_cards.ContainsKey(cardId))
        {
            _cards[cardId] += num;
            AddToCurrentCardsNum(num);

            NotifyListener();
        }
    }

    public bool DecreaseCardsNum(CardData card, int num)
    {
        return DecreaseCardsNum(card.id, num);
    }

    public bool DecreaseCardsNum(int cardId, int num)
    {
        var inDeck = _initialCardsNum - _currentCardsNum;
        // Same deck-limit check as the view, so both sides agree on refusals.
        if (IsDeckEditorMode() && inDeck + num > _maxCardsNumInDeck)
        {
            Log.Debug("Card " + _initialCard + " initialNum " + _initialCardsNum + " current " + _currentCardsNum + " max " + _maxCardsNumInDeck + " try decrease " + num);
            return false;
        }

        var res = false;
        if (_cards.ContainsKey(cardId))
        {
            // Never lets a count go negative. A count of 1 decreased by 2 fails, and an unknown id
            // returns false.
            res = _cards[cardId] - num >= 0;
            if (res)
            {
                _cards[cardId] -= num;
                AddToCurrentCardsNum(-num);

                NotifyListener();
            }
        }

        return res;
    }

    private void AddToCurrentCardsNum(int num)
    {
        if (!IsDeckEditorMode())
        {
            return;
        }
        _currentCardsNum += num;
        // Clamped between 0 and the initial total.
        _currentCardsNum = GameUtils.Clamp(_currentCardsNum, 0, _initialCardsNum);
    }

    private void NotifyListener()
    {
        if (_listener != null)
        {
            _listener.OnDataChanged(this);
        }
    }
}
