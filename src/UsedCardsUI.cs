/*
 * A row of played cards that animates one card at a time. AddUsedCard stores each card in a
 * history, used for the big-card view by index, and queues it with its triggered flag.
 * StartAnimation spawns the first queued card, and Update spawns each next one once the current
 * tween and any chain popup have ended. Each card is instantiated from the prefab, given more
 * depth and placed at _lastPosition, which advances by the gap between the two anchor transforms.
 * When the queue runs out, the cards wait afterAnimEndShowDuration and are then destroyed, unless
 * that is switched off. Clear resets everything.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class UsedCardsUI : MonoBehaviour, CardUI.IListener
{
    /// <summary>
    /// Depth added per spawned card so later cards draw above earlier ones; the third card in a
    /// sequence gets +40.
    /// </summary>
    const int DEPTH_STEP = 20;

    public CardUI cardPrefab;
    public Transform usedCard1;
    public Transform usedCard2;
    public GameObject bigCardContainer;
    public GameObject bigCardMask;
    public PopupFxUI chainFx;
    public float afterAnimEndShowDuration = 0.5f;

    /// <summary>
    /// Cards spawned in the current sequence. Update moves them to _objectsToDelete when the queue
    /// is empty.
    /// </summary>
    List<GameObject> _animatedCards = new List<GameObject>();
    /// <summary>
    /// History of every added card for ShowBigCard; only Clear empties it.
    /// </summary>
    List<CardData> _usedCards = new List<CardData>();
    /// <summary>
    /// Cards waiting to be spawned, each paired with its triggered flag.
    /// </summary>
    Queue<KeyValuePair<CardData, bool>> _usedCardsQueue = new Queue<KeyValuePair<CardData, bool>>();
    List<GameObject> _objectsToDelete = new List<GameObject>();
    CardUI _bigCard;
    Vector3 _usedCardOffset;
    Vector3 _lastPosition;
    TriggerCardTween _currentTweener;
    float _deleteTimer;
    int _currentDepth;
    float _defaultAfterAnimEndShowDuration;
    bool _canDestroyCardsAfterAnimationFinish = true;
    bool _isRageAttack;

    void Awake()
    {
		// If any required reference is missing, Awake stops here and the rest of the setup does
		// not happen.
		if (cardPrefab == null || usedCard1 == null || usedCard2 == null || chainFx == null) {
			Log.Error("Missing fields!");
			return;
		}
        // Card n of a sequence lands at usedCard1 plus n times this offset.
        _usedCardOffset = usedCard2.localPosition - usedCard1.localPosition;
        _lastPosition = usedCard1.localPosition;
        _defaultAfterAnimEndShowDuration = afterAnimEndShowDuration;

        if (bigCardContainer != null) {
            _bigCard = (CardUI)Instantiate(cardPrefab);
            _bigCard.SetCanRotate(true);
            Utils.ParentTo(_bigCard.gameObject, bigCardContainer.transform);
            bigCardContainer.SetActive(false);
        }
        
        
        // From here chainFx refers to the instance parented next to this object, not the prefab.
        chainFx = Utils.InstatiateAndParent<PopupFxUI>(chainFx, transform.parent, false);
    }

    void Update()
    {
        // Nothing is animating and nothing waits for deletion; StartAnimation turns Update back
        // on.
        if (_currentTweener == null && _objectsToDelete.Count == 0) {
            enabled = false;
            return;
        }

        // When the current card and chain popup are done, the next queued card spawns. If the
        // queue is empty, the finished cards move to the deletion list and the layout resets for
        // the next sequence.
        if (!HasAnimatedCard()) {
            bool spawnedNewCard = SpawnCard();
            if (!spawnedNewCard) {
                //spawned all cards
                _currentTweener = null;
                foreach (var card in _animatedCards) {
                    _objectsToDelete.Add(card);
                }
                _animatedCards.Clear();
                _usedCardsQueue.Clear();
                _lastPosition = usedCard1.localPosition;
                _currentDepth = 0;
            }
        }

        // The timer runs only after the sequence ends and while destruction is allowed;
        // SetCanDestroyAfterAnimationFinish(false) keeps the cards on screen.
        if (_currentTweener == null && _canDestroyCardsAfterAnimationFinish) {
            _deleteTimer += Time.deltaTime;
            if (_deleteTimer > afterAnimEndShowDuration) {
                //remove cards
                DestroyCards();
            }
        }
    }

    public void AddUsedCard(CardData card, bool isTriggered)
    {
        if (card == null) {
            return;
        }
        _usedCards.Add(card);
        _usedCardsQueue.Enqueue(new KeyValuePair<CardData, bool>(card, isTriggered));
        // Adding a new card first removes finished cards still shown from the previous sequence
        // and resets the timer.
        DestroyCards();
    }

    /// <summary>
    /// Returns whether Update is now on. If a card is still animating, Update only needs to be on
    /// to pick up the queue. Otherwise one card is spawned, and the OR keeps Update on if it
    /// already was.
    /// </summary>
    public bool StartAnimation(bool isRageAttack = false)
    {
        _isRageAttack = isRageAttack;
        if (HasAnimatedCard()) {
            // Update spawns the next queued card once the current one finishes.
            enabled = true;
            return enabled;
        }
        enabled |= SpawnCard();
        return enabled;
    }

    /// <summary>
    /// True only when nothing is animating and no card is queued.
    /// </summary>
    public bool IsAnimEnd()
    {
        return !HasAnimatedCard() && (_usedCardsQueue.Count == 0);
    }
    
    /// <summary>
    /// The tweener is nulled only when Update finds the queue empty or Clear runs, so this stays
    /// false through a whole sequence.
    /// </summary>
    public bool IsAppearAnimationEnd()
    {
        return _currentTweener == null;
    }
    
    /// <summary>
    /// Unlike the delayed path, this destroys animated and pending cards at once and hides the
    /// chain popup.
    /// </summary>
    public void Clear()
    {
        _currentTweener = null;
        _usedCards.Clear();
        _usedCardsQueue.Clear();
        foreach (var card in _animatedCards) {
            DestroyImmediate(card);
        }
        _animatedCards.Clear();
        DestroyCards();
        _lastPosition = usedCard1.localPosition;
        _currentDepth = 0;
        _canDestroyCardsAfterAnimationFinish = true;
        chainFx.gameObject.SetActive(false);
        enabled = false;
    }

    /// <summary>
    /// Puts back the value afterAnimEndShowDuration had at Awake, since the public field can be
    /// changed from outside.
    /// </summary>
    public void RestoreAfterAnimEndShowDuration()
    {
        afterAnimEndShowDuration = _defaultAfterAnimEndShowDuration;
    }
    
    public void SetCanDestroyAfterAnimationFinish(bool can)
    {
        _canDestroyCardsAfterAnimationFinish = can;
    }

    /// <summary>
    /// The index refers to the history in _usedCards, not to the cards currently on screen.
    /// </summary>
    public void ShowBigCard(int cardIndex)
    {
        if (bigCardContainer == null || cardIndex < 0 || cardIndex >= _usedCards.Count) {
            return;
        }
        _bigCard.SetCard(_usedCards[cardIndex]);
        SetBigCardVisible(true);
    }

    public void SetBigCardVisible(bool visible)
    {
        if (bigCardContainer == null) {
            return;
        }
        UIUtils.SetActive(bigCardContainer, visible, true);
        UIUtils.SetActive(bigCardMask, visible, false);
    }

    public void OnCardClick(CardUI cardUI)
    {
        if (bigCardContainer == null) {
            return;
        }
        _bigCard.SetCard(cardUI.GetCard());
        SetBigCardVisible(true);
    }

    bool SpawnCard()
    {
        if (_usedCardsQueue.Count == 0) {
            return false;
        }
        var item = _usedCardsQueue.Dequeue();
        StartAnimateCard(item.Key, item.Value);
        return true;
    }

    void StartAnimateCard(CardData card, bool isTriggered)
    {
        if (card == null) {
            return;
        }
        
        // The card starts active while it is set up, then is hidden until StartCurrentTweener
        // shows it.
        var newCard = (CardUI)Instantiate(cardPrefab);
        newCard.listener = this;
        newCard.gameObject.SetActive(true);
        
        var collider = newCard.GetComponent<BoxCollider>();
        if (collider != null) {
            var centerPosition = collider.center;
            // The card's box collider centre is moved to z -10.
            centerPosition.z = -10.0f;
            collider.center = centerPosition;
        }
        
        _animatedCards.Add(newCard.gameObject);
        Utils.ParentTo(newCard.gameObject, usedCard1.transform.parent);
        newCard.SetCard(card);
        // The card gets the current depth, then the counter moves up one step for the next card.
        UIUtils.IncreaseWidgetDepth(newCard.gameObject, _currentDepth);
        _currentDepth += DEPTH_STEP;
        newCard.gameObject.SetActive(false);
        //set animated card
        TriggerCardTween t = newCard.GetComponent<TriggerCardTween>();
        _currentTweener = t;
        // A triggered card, outside a rage attack, waits for the chain popup, which receives
        // StartCurrentTweener as its callback. HasAnimatedCard treats an active popup as
        // animating, so the next card cannot spawn meanwhile.
        if (isTriggered && !_isRageAttack) {
            chainFx.Show(StartCurrentTweener);
        }
        else {
            StartCurrentTweener();
        }
    }

    void HideBigCard()
    {
        SetBigCardVisible(false);
    }

    /// <summary>
    /// Besides destroying the pending objects, this resets the timer and allows destruction again.
    /// </summary>
    void DestroyCards()
    {
        foreach (var obj in _objectsToDelete) {
            DestroyImmediate(obj);
        }
        _objectsToDelete.Clear();
        _deleteTimer = 0.0f;
        _canDestroyCardsAfterAnimationFinish = true;
    }

    bool HasAnimatedCard()
    {
        // A card counts as animating until its tween reports the end, and also while the chain
        // popup is active.
        return ((_currentTweener != null && !_currentTweener.IsEnd()) || chainFx.gameObject.activeSelf);
    }

    void StartCurrentTweener()
    {
        if (_currentTweener == null) {
            return;
        }
        // Shows the most recently spawned card, the one that owns _currentTweener.
        _animatedCards[_animatedCards.Count - 1].gameObject.SetActive(true);
        _currentTweener.startPosition.x = _lastPosition.x;
        // The card tweens to the current slot at usedCard1's scale, then the slot advances for the
        // next card.
        _currentTweener.Begin(_lastPosition, usedCard1.transform.localScale);
        _lastPosition += _usedCardOffset;
    }
}
