/*
 * Shows one card family, meaning an initial card and its level upgrades, as one card image, a row
 * of level pips per level and an in-deck counter. It is filled in one of two ways: from a
 * CardLevelsContainerData, in which case it renders the data and then registers as its listener so
 * later changes arrive in OnDataChanged, or from a bare CardData, after which LinkCards or AddCard
 * attach CardContainer items to _cards. Deck-editor mode is on whenever _initialCardsNum is not
 * -1. PrepareForUseInDeckEditor or OnDataChanged turns it on, and Clear turns it off. In that mode
 * the difference between the initial count and the current count is the number of copies in the
 * deck, and that number is capped by _maxCardsNumInDeck.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SelroVan.GameData;
using static SelroVan.GameData.AccountData;

public class CardLevelsContainer : MonoBehaviour, CardLevelsContainerData.IListener
{
    [SerializeField]
    public CardUI cardPrefab;
    [SerializeField]
    public Transform cardHolder;
    [SerializeField]
    public CardContainer cardContainerPrefab;
    [SerializeField]
    public GameObject dimmer;
    [SerializeField]
    public GameObject upgradableHighlight;
    [SerializeField]
    public Level[]  levels;
    [SerializeField]
    public Level[] cardsInDeck;

    [SerializeField]
    public UIGridCentered armorTypesGrid;
    [SerializeField]
    public GameObject[] armorTypes;

    private CardData _initialCard;

    private Action<CardLevelsContainer> _onContainerClickCallback;
    private Action<CardLevelsContainer, CardContainer> _onCardClickCallback;

    private CardUI _cardInstance;
    private List<CardContainer> _cards = new List<CardContainer>();

    /// <summary>
    /// All three stay -1 outside deck-editor mode. In the editor, _initialCardsNum is the owned
    /// total when editing began and _currentCardsNum is what is left outside the deck.
    /// </summary>
    private int _initialCardsNum = -1;
    private int _currentCardsNum = -1;
    private int _maxCardsNumInDeck = -1;

    //------------------- For Usage In LobbyUI --------------------------
    public void Setup(CardLevelsContainerData data)
    {
        // Clear drops any linked containers and resets the counters before the data is applied.
        Clear();

        if (data == null) {
            return;
        }
        
        // The initial card must be set first, because OnDataChanged ignores data whose initial
        // card is a different object from _initialCard.
        Setup(data.GetInitialCard());
        
        OnDataChanged(data);
        
        // Registering last means only changes made after setup are pushed here.
        data.SetListener(this);
    }

    //--------------- For Usage In DeckEditor(We Don't have collection, just view container)
    public void Setup(CardData card)
    {
        Clear();

        _initialCard = card;
        if (_cardInstance == null)
        {
            // The card view is created only once and is reused by later Setup calls.
            _cardInstance = Utils.InstatiateAndParent<CardUI>(cardPrefab, cardHolder, true);
            _cardInstance.SetDescriptionVisible(false);
        }

        _cardInstance.SetCard(_initialCard);
        _cardInstance.SetLevelVisible(false);

        var initialCardMaxLevel = _initialCard.maxLevel;
        for (int i = 0; i < levels.Length; ++i)
        {
            levels[i].Init();
            // Levels above the card's maxLevel are dimmed and have their pips hidden. For example,
            // with maxLevel 2, levels 0 to 2 stay enabled and level 3 is dimmed.
            levels[i].SetDisabled(i > initialCardMaxLevel);
        }

        for (int i = 0; i < cardsInDeck.Length; ++i)
        {
            cardsInDeck[i].Init();
            // Every in-deck counter starts hidden. UpdateCardsNumInDeck or OnDataChanged later
            // shows the one for the deck limit.
            cardsInDeck[i].SetVisible(false);
        }
    }

    
    /// <summary>
    /// Binds the given containers to the data's cards, lowest level first, one container per card.
    /// Cards beyond cardContainers.Count are skipped. It refuses to run while _cards still holds
    /// links, so RemoveLinkedCards must be called before relinking.
    /// </summary>
    public void LinkCards(List<CardContainer> cardContainers, CardLevelsContainerData data)
    {
        if (_cards.Count > 0)
        {
            Log.Error("You should remove old links, or you trying use container that was set up not from data!");
            return;
        }

        var cards = data.GetCards();

        // sort so highest (deck upgraded) card will appear last
        var sortedCards = new List<CardData>();
        foreach (var cardIdAndNum in cards)
        {
            sortedCards.Add(CardsDB.Get(cardIdAndNum.Key));
        }
        // Ascending by level, so source levels 2, 0, 1 fill containers in the order 0, 1, 2.
        sortedCards.Sort(delegate(CardData firstCard, CardData secondCard)
            {
                return firstCard.level.CompareTo(secondCard.level);
            });

        var cardIndex = 0;
        foreach (CardData cardData in sortedCards)
        {
            if (cardIndex >= cardContainers.Count) // ignore other cards
            {
                break;
            }
            var cardContainer = cardContainers[cardIndex];

            ClearCard(cardContainer); // Reset image, name and so on...

            cardContainer.SetCard(cardData, cards[cardData.id]);
            cardContainer.SetListener(OnCardClick);

            if (IsDeckEditorMode())
            {
                // A container is marked depleted only in editor mode, when it has zero copies left
                // outside the deck.
                cardContainer.SetDepleted(cardContainer.cardsNum == 0);
            }
            
            _cards.Add(cardContainer);

            cardIndex += 1;
        }
    }

    
    /// <summary>
    /// Resets and unhooks each linked container but does not return it to the pool, so the caller
    /// keeps ownership.
    /// </summary>
    public void RemoveLinkedCards()
    {
        foreach (var cardContainer in _cards)
        {
            ClearCard(cardContainer);   // Reset image, name and so on...

            cardContainer.SetListener(null);
        }
        _cards.Clear();
    }

    //------------------------- Usage In Deck Editor ------------
    public void PrepareForUseInDeckEditor()
    {
        // The owned total is summed from the linked containers, so this must follow LinkCards or
        // AddCard. Containers holding 2 and 1 copies give 3.
        _initialCardsNum = 0;
        foreach (var card in _cards)
        {
            _initialCardsNum += card.cardsNum;
        }

        _currentCardsNum = _initialCardsNum;

        // _initialCard must already be set by Setup. An amountRestriction of zero or less falls
        // back to 3.
        _maxCardsNumInDeck = _initialCard.amountRestriction;
        if (_maxCardsNumInDeck <= 0)
        {
            // if not set, assume 3
            _maxCardsNumInDeck = 3;
        }

        UpdateCardsNumInDeck();
    }

    /// <summary>
    /// An armor type of -1 only hides the grid. Otherwise a compatible card hides the grid and is
    /// undimmed, while an incompatible card is dimmed and the grid lists the armor types it does
    /// fit.
    /// </summary>
    public void UpdateArmorTypes(AccountData.ArmorType armorType)
    {
        if (armorTypesGrid == null || _initialCard == null)
        {
            return;
        }
        if (armorType == (AccountData.ArmorType)(-1))
        {
            // don't update
            if (armorTypesGrid.gameObject.activeSelf)
            {
                armorTypesGrid.gameObject.SetActive(false);
            }
            return;
        }
        var active = _initialCard.IsCompatibleArmorType(armorType);

        armorTypesGrid.gameObject.SetActive(!active);
        SetDimmed(!active);

        if (!active)
        {
            for (var i = 0; i < armorTypes.Length; i++)
            {
                // The array index is cast to ArmorType, so armorTypes must be ordered by the
                // enum's values.
                armorTypes[i].gameObject.SetActive(_initialCard.IsCompatibleArmorType((AccountData.ArmorType)i));
            }
            armorTypesGrid.RepositionForce();
        }
    }

    public void SetCallbacks(Action<CardLevelsContainer> onContainerClickCallback, Action<CardLevelsContainer, CardContainer> onCardClickCallback)
    { 
        SetOnContainerClickCallback(onContainerClickCallback);
        SetOnCardClickCallback(onCardClickCallback);
    }

    public void SetOnContainerClickCallback(Action<CardLevelsContainer> onContainerClickCallback)
    {
        _onContainerClickCallback = onContainerClickCallback;
    }

    public void SetOnCardClickCallback(Action<CardLevelsContainer, CardContainer> onCardClickCallback)
    {
        _onCardClickCallback = onCardClickCallback;
    }

    /// <summary>
    /// Leaves deck-editor mode and forgets linked containers without unhooking them. _initialCard
    /// and the card view are kept. Because _cards is empty by then, UpdateUpgradable turns the
    /// highlight off.
    /// </summary>
    public void Clear()
    {
        _initialCardsNum = -1;
        _currentCardsNum = -1;
        _maxCardsNumInDeck = -1;
        _cards.Clear();
        SetDimmed(false);
        UpdateUpgradable();

        if (armorTypesGrid != null)
            armorTypesGrid.gameObject.SetActive(false);
    }

    public CardData GetInitialCard()
    {
        return _initialCard;
    }

    public List<CardContainer> GetCards()
    {
        return _cards;
    }


    public int GetCardsNum()
    {
        int cardsNum = 0;
        _cards.ForEach(o => cardsNum += o.cardsNum);
        return cardsNum;
    }

    public int GetCardsNum(int cardId)
    {
        var card = _cards.Find(o => o.GetCard().id == cardId);
        // Returns -1 when no linked container holds that id, which tells "not linked" apart from
        // zero copies.
        return card != null ? card.cardsNum : -1;
    }

    public void SetDimmed(bool dimmed)
    {
        UIUtils.SetActive(dimmer, dimmed);
    }

    public void UpdateUpgradable()
    {
        UIUtils.SetActive(upgradableHighlight, _cards.Exists(o => o.IsUpgradable()));
    }

    public void SetUpgradable(bool upgradable)
    {
        UIUtils.SetActive(upgradableHighlight, upgradable);
    }

    public void SetParentForCards(Transform parent, bool activate = false)
    {
        foreach (var card in _cards)
        {
            card.gameObject.ParentTo(parent);
            card.gameObject.SetActive(activate);
        }
    }

    public bool Contains(int cardId)
    {
        return _cards.Exists(o => o.GetCard().id == cardId);
    }
    
    /// <summary>
    /// Cards outside the initial card's upgrade line are ignored. If a container already shows the
    /// card, the count is added through IncreaseCardsNum. Otherwise a pooled container is parented
    /// here, hidden, and inserted so _cards stays ordered by level.
    /// </summary>
    public void AddCard(CardData card, int num)
    {
        if(!_initialCard.IsOneOfLevelUpgrade(card))
        {
            return;
        }

        // Matches by CardData object identity, not by id.
        var cardContainer = _cards.Find(o => (object)o.GetCard() == (object)card);
        if (cardContainer != null)
        {
            IncreaseCardsNum(card, num);
            return;
        }

        cardContainer = LobbyUI.GetCardsPool().Get();
        cardContainer.gameObject.ParentTo(transform);   

        cardContainer.SetCard(card, num);
        cardContainer.SetListener(OnCardClick);

        ClearCard(cardContainer); // Reset image, name and so on...

        cardContainer.gameObject.SetActive(false);

        _cards.Add(cardContainer);
        _cards.Sort(delegate(CardContainer firstCard, CardContainer secondCard)
        {
            return firstCard.GetCard().level.CompareTo(secondCard.GetCard().level);
        });

        // Enables the card's level row and refreshes its pips and the deck counter for the new
        // count.
        UpdateCardsNum(cardContainer);
    }

    /// <summary>
    /// Allowed only outside the editor. Each container with zero copies is reset and returned to
    /// the pool. Slots are nulled during the loop and removed afterwards so the indexes stay valid
    /// while iterating.
    /// </summary>
    public void RemoveEmptyCards()
    {
        if (IsDeckEditorMode())
        {
            Log.Error("Don't use RemoveEmptyCards in deck editor mode!");
            return;
        }
        var pool = LobbyUI.GetCardsPool();

        for (var i = 0; i < _cards.Count; i++)
        {
            var cardContainer = _cards[i];
            if (cardContainer.cardsNum == 0)
            {
                ClearCard(cardContainer);
                pool.Return(cardContainer);
                _cards[i] = null;
            }
        }

        _cards.RemoveAll(o => o == null);
    }

    public void IncreaseCardsNum(CardData card, int num)
    {
        IncreaseCardsNum(card.id, num);
    }

    /// <summary>
    /// Unknown ids are ignored. In editor mode the current count also rises, clamped to the initial
    /// total.
    /// </summary>
    public void IncreaseCardsNum(int cardId, int num)
    {
        var cardContainer = _cards.Find(o => o.GetCard().id == cardId);
        if (cardContainer != null)
        {
            cardContainer.SetCardsNum(cardContainer.cardsNum + num);
            AddToCurrentCardsNum(num);

            UpdateCardsNum(cardContainer);
        }
    }

    public bool DecreaseCardsNum(CardData card, int num)
    {
        return DecreaseCardsNum(card.id, num);
    }

    public bool DecreaseCardsNum(int cardId, int num)
    {
        // Example: initial 3, current 1, limit 3 gives 2 in the deck. Decreasing by 2 would make
        // 4, which is over the limit and refused, while decreasing by 1 is allowed.
        var inDeck = _initialCardsNum - _currentCardsNum;
        if (IsDeckEditorMode() && inDeck + num > _maxCardsNumInDeck)
        {
            Log.Debug("Card " + _initialCard + " initialNum " + _initialCardsNum + " current " + _currentCardsNum + " max " + _maxCardsNumInDeck + " try decrease " + num);
            return false;
        }

        var cardContainer = _cards.Find(o => o.GetCard().id == cardId);
        // Success depends on the container's SetCardsNum result. The counters and view change only
        // when it succeeds.
        var res = (cardContainer != null && cardContainer.SetCardsNum(cardContainer.cardsNum - num));
        if (res)
        {
            AddToCurrentCardsNum(-num);

            UpdateCardsNum(cardContainer);
        }
        return res;
    }


    //-------------------Internal---------------------------
    private void OnContainerClick()
    {
        if (_onContainerClickCallback != null)
        {
            _onContainerClickCallback(this);
        }
    }

    private void OnCardClick(CardContainer cardContainer)
    {
        if (_onCardClickCallback != null)
        {
            _onCardClickCallback(this, cardContainer);
        }
    }

    private void UpdateCardsNum(CardContainer cardContainer)
    {
        if (cardContainer == null)
        {
            return;
        }
        // The row is enabled before its pips are set, because a disabled Level ignores
        // UpdateCardsNum.
        var level = cardContainer.GetCard().level;
        if (level < levels.Length)
        {
            levels[level].SetDisabled(false);
            levels[level].UpdateCardsNum(cardContainer.cardsNum);
        }

        UpdateCardsNumInDeck();
        if (IsDeckEditorMode())
        {
            cardContainer.SetDepleted(cardContainer.cardsNum == 0);
        }
    }

    /// <summary>
    /// Id-based variant used by OnDataChanged. It touches only the level row, not the deck counter
    /// or depleted state.
    /// </summary>
    private void UpdateCardsNum(int cardId, int cardsNum)
    {
        var card = CardsDB.Get(cardId);
        var level = card.level;
        if (level < levels.Length)
        {
            levels[level].SetDisabled(false);
            levels[level].UpdateCardsNum(cardsNum);
        }
    }

    private void UpdateCardsNumInDeck()
    {
        if (!IsDeckEditorMode())
        {
            return;
        }
        // For example, initial 3 and current 1 light 2 pips on the counter for the deck limit.
        var inDeck = _initialCardsNum - _currentCardsNum;
        var index = _maxCardsNumInDeck - 1;
        if (index >= 0 && index < cardsInDeck.Length)
        {
            cardsInDeck[index].SetVisible(true);
            cardsInDeck[index].UpdateCardsNum(inDeck);
        }
    }

    private void AddToCurrentCardsNum(int num)
    {
        if (!IsDeckEditorMode())
        {
            return;
        }
        _currentCardsNum += num;
        // Keeps the count between 0 and the initial total. Initial 3, current 2, then +5 gives 3.
        _currentCardsNum = GameUtils.Clamp(_currentCardsNum, 0, _initialCardsNum);
    }

    private void ClearCard(CardContainer card)
    {
        card.SetUpgradable(false);
        card.SetDimmed(false);
        card.SetDepleted(false);
        card.SetLimitCardsVisible(false);
    }

    private bool IsDeckEditorMode()
    {
        return _initialCardsNum != -1;
    }

    #region CardLevelsContainerData.IListener Members

    /// <summary>
    /// Copying the data's counters also switches editor mode on or off to match the data. Outside
    /// the editor, when an account is loaded, the in-deck count is summed from the account's used
    /// copies of each card in the family. Linked containers are then synced, and those whose id the
    /// data no longer holds are dropped from _cards without being reset or pooled.
    /// </summary>
    public void OnDataChanged(CardLevelsContainerData data)
    {
        if (data.GetInitialCard() != _initialCard)
        {
            return;
        }

        _initialCardsNum = data.GetInitialCardsNum();
        _currentCardsNum = data.GetCurrentCardsNum();
        _maxCardsNumInDeck = data.GetMaxCardsNumInDeck();
        UpdateCardsNumInDeck();

        var cards = data.GetCards();
        foreach (var cardIdAndNum in cards)
        {
            UpdateCardsNum(cardIdAndNum.Key, cardIdAndNum.Value);
        }

        if (!IsDeckEditorMode() && ServerRequest.account != null)
        {
            var max = _initialCard.amountRestriction;
            // An unset restriction falls back to 3, the same as in PrepareForUseInDeckEditor.
            if (max <= 0)
            {
                max = 3;
            }
            var inDeck = 0;
            foreach (var cardIdAndNum in cards)
            {
                inDeck += ServerRequest.account.HowManyCardsUsed(cardIdAndNum.Key);
            }
            var index = max - 1;
            if (index >= 0 && index < cardsInDeck.Length)
            {
                cardsInDeck[index].SetVisible(true);
                cardsInDeck[index].UpdateCardsNum(inDeck);
            }
        }
        for (var i = 0; i < _cards.Count; ++i)
        {
            var card = _cards[i];
            if (cards.ContainsKey(card.GetCard().id))
            {
                card.SetCardsNum(cards[card.GetCard().id]);
                if (IsDeckEditorMode())
                {
                    card.SetDepleted(card.cardsNum == 0);
                }
            }
            else
            {
                _cards[i] = null;
            }
        }
        // Removed after the loop so the indexes stay valid while iterating.
        _cards.RemoveAll(o => o == null);
    }

    #endregion

    /// <summary>
    /// One row of pips. Pip i is active when i is less than the count, so a count of 2 with 3 pips
    /// lights the first two.
    /// </summary>
    [Serializable]
    public class Level
    {
        private const float DISABLED_ALPHA = 0.5f;
        private const float NORMAL_ALPHA = 1f;

        [SerializeField]
        public UIWidget root;
        [SerializeField]
        public GameObject[] cardsNum;

        private bool _disabled;

        public void Init()
        {
            Array.ForEach(cardsNum, o => o.SetActive(false));
            SetDisabled(false);
        }

        public void SetVisible(bool visible)
        {
            root.gameObject.SetActive(visible);
        }

        public void SetDisabled(bool disabled)
        {
            if (root != null)
            {
                root.alpha = disabled ? DISABLED_ALPHA : NORMAL_ALPHA;
                if (disabled)
                {
                    Array.ForEach(cardsNum, o => o.SetActive(false));
                }
            }
            // Recorded even when root is null, so UpdateCardsNum stays blocked while the level is
            // disabled.
            _disabled = disabled;
        }

        public void UpdateCardsNum(int num)
        {
            if (_disabled)
            {
                return;
            }
            for (var i = 0; i < cardsNum.Length; i++)
            {
                var res = i < num;
                UIUtils.SetActive(cardsNum[i], res);
            }
        }
    }
}
