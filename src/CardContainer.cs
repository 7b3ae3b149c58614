/*
 * Shows one card, or a stack of identical card visuals, together with an owned-count display, and
 * turns presses into click and hold callbacks. Init builds the visuals once. It runs from Awake
 * but can be called earlier and is guarded against repeats. SetCard and SetCardsNum then update
 * every visual and either the count label or how many stacked visuals are visible. Update, OnPress
 * and OnCardClick share a timer and a flag, so a long press fires the hold callback instead of the
 * click callback.
 */
using System;
using UnityEngine;
using SelroVan.GameData;

public class CardContainer : MonoBehaviour
{
    public CardUI cardPrefab;
    public Transform cardHolder;
    public Transform cardPackOffset;

    public float holdDuration = .3f;
    public GameObject cardsNumPanel;
    public UILabel cardsNumLabel;
    public GameObject cardsNumBackNormal;
    public GameObject cardsNumBackNoCards;
    public GameObject cardsNumBackLimit;
    public GameObject upgradableHighlight;

    public bool showAmmountAsPack;
    public int maxCardsInPack;

    /// <summary>
    /// The first visual built; it is the one queried by GetCard and used for rotation.
    /// </summary>
    public CardUI card { get; private set; }
    public int cardsNum { get; private set; }

    private Action<CardContainer> _onClickCallback;
    private Action<CardContainer, bool> _onHoldCallback;
    private CardUI[] _cardsArray;
    private bool _isInited;
    private UIFixedRotate _rotator;
    private bool _isHoldTimerStarted;
    private float _holdTimer;
    /// <summary>
    /// Set when a hold fires, so the click that follows the release is swallowed.
    /// </summary>
    private bool _ignoreClickCallback;

    public void Awake()
    {
        Init();
    }

    public void Init()
    {
        // Without a prefab, Init does nothing and does not mark itself done, so _cardsArray stays
        // null and SetCard returns early.
        if (cardPrefab == null)
        {
            return;
        }
        if (_isInited)
        {
            return;
        }
        _isInited = true;
        
        // Pack mode builds maxCardsInPack visuals; otherwise it builds a single one.
        var num = showAmmountAsPack && maxCardsInPack > 0 ? maxCardsInPack : 1;
        _cardsArray = new CardUI[num];

        var cardSortingShift = cardPrefab.gameObject.GetDepthSize() + 1;
        var cardsOffset = Vector3.zero;
        if (cardPackOffset != null)
        {
            cardsOffset = cardPackOffset.localPosition;
        }

        for (var i = 0; i < num; i++)
        {
            var newCard = (CardUI) Instantiate(cardPrefab);
            newCard.gameObject.ParentTo(cardHolder);
            // Each visual is shifted by one more pack offset and drawn below the previous one. Its
            // depth is lowered by the prefab's depth size plus one, so the stacks don't overlap in
            // depth.
            newCard.transform.localPosition = cardsOffset * i;
            newCard.gameObject.IncreaseWidgetDepth(-i * cardSortingShift);

            _cardsArray[i] = newCard;
            if (card == null)
            {
                card = newCard;
            }
        }

        if (showAmmountAsPack)
        {
            UIUtils.SetActive(cardsNumPanel, false);
        }

        _rotator = GetComponent<UIFixedRotate>();
        if (_rotator != null && card != null)
        {
            // The container's rotator takes over the card's rotation target, and its own
            // rotate-on-click is turned off. If the card has no rotator, rotation support is
            // dropped.
            var cardRotator = card.GetComponent<UIFixedRotate>();
            if (cardRotator != null)
            {
                _rotator.objectToRotate = cardRotator.objectToRotate;
                _rotator.SetRotateOnClick(false);
            }
            else
            {
                _rotator = null;
            }
        }
    }

    public void Update()
    {
        if (_isHoldTimerStarted && _onHoldCallback != null)
        {
            _holdTimer += Time.deltaTime;
            if (_holdTimer >= holdDuration)
            {
                // After holdDuration of pressing, the hold callback fires once with true and the
                // timer stops. The flag makes the coming release skip the click callback.
                _ignoreClickCallback = true;
                _holdTimer = 0f;
                _isHoldTimerStarted = false;
                _onHoldCallback(this, true);
            }
        }
    }

    public void SetCard(CardData card, int cardsNum)
    {
        if (_cardsArray == null)
        {
            return;
        }
        foreach (var cardUI in _cardsArray)
        {
            cardUI.SetCard(card);
        }
        SetCardsNum(cardsNum);
    }

    public CardData GetCard()
    {
        if (card == null)
        {
            return null;
        }
        return card.GetCard();
    }

    public void SetLimitCardsVisible(bool visible)
    {
        if (cardsNumBackLimit == null)
        {
            return;
        }
        UIUtils.SetActive(cardsNumBackLimit, visible);
        if (visible)
        {
            UIUtils.SetActive(cardsNumBackNoCards, false);
            UIUtils.SetActive(cardsNumBackNormal, false);
        }
        else
        {
            UpdateCardsNumBack();
        }
    }

    public void IncreaseCardsNum()
    {
        SetCardsNum(cardsNum + 1);
    }

    public bool DecreaseCardsNum()
    {
        return SetCardsNum(cardsNum - 1);
    }

    public bool SetCardsNum(int newCardsNum)
    {
        // Negative counts are rejected and nothing changes. DecreaseCardsNum at 0 therefore
        // returns false and the count stays 0.
        if (newCardsNum < 0)
        {
            return false;
        }
        cardsNum = newCardsNum;
        if (showAmmountAsPack)
        {
            SetPackCardsCount(cardsNum);
        }
        else
        {
            // The label and its background are used only outside pack mode, since Init hides the
            // count panel in pack mode.
            SetCardsNumLabelValue(cardsNum);
        }
        return true;
    }

    public void SetListener(Action<CardContainer> onClickCallback)
    {
        _onClickCallback = onClickCallback;
    }

    public void SetHoldListener(Action<CardContainer, bool> onHoldCallback)
    {
        _onHoldCallback = onHoldCallback;
    }

    public void OnCardClick()
    {
        // When a hold has fired, this click is swallowed and the flag is cleared. With no click
        // listener, it only clears the flag.
        if (_onClickCallback != null && !_ignoreClickCallback)
        {
            _onClickCallback(this);
        }
        else
        {
            _ignoreClickCallback = false;
        }
    }

    private void OnPress(bool isPressed)
    {
        // Releasing after a hold fired sends the hold callback with false, so the listener can end
        // what it started on hold.
        if (_ignoreClickCallback && !isPressed && _onHoldCallback != null)
        {
            _onHoldCallback(this, false);
        }
        _isHoldTimerStarted = isPressed;
        _holdTimer = 0f;
        if (isPressed)
        {
            _ignoreClickCallback = false;
        }
    }

    /// <summary>
    /// Dragging off the card cancels a hold that has not fired yet.
    /// </summary>
    private void OnDragOut()
    {
        _isHoldTimerStarted = false;
        _holdTimer = 0f;
    }

    private void SetCardsNumLabelValue(int num)
    {
        if (cardsNumLabel != null)
        {
            cardsNumLabel.text = num.ToString();
        }
        UpdateCardsNumBack();
    }

    private void SetPackCardsCount(int cardsNum)
    {
        for (var i = 0; i < _cardsArray.Length; i++)
        {
            // Shows the first cardsNum visuals. With 3 in the pack and a count of 2, the last one
            // is hidden; any count of 3 or more shows all three.
            UIUtils.SetActive(_cardsArray[i].gameObject, i < cardsNum);
        }
    }

    private void UpdateCardsNumBack()
    {
        // The no-cards background is used only when it is assigned; otherwise a zero count keeps
        // the normal background.
        if (cardsNum == 0 && cardsNumBackNoCards != null)
        {
            UIUtils.SetActive(cardsNumBackNoCards, true);
            UIUtils.SetActive(cardsNumBackNormal, false);
        }
        else
        {
            UIUtils.SetActive(cardsNumBackNoCards, false);
            UIUtils.SetActive(cardsNumBackNormal, true);
        }
    }

    public void SetCanRotate(bool canRotate)
    {
        if (card != null && _rotator != null)
        {
            card.SetCanRotate(canRotate);
            _rotator.enabled = canRotate;
        }
    }

    public void ResetRotation()
    {
        if (_rotator != null && _rotator.enabled)
        {
            // Calls the rotator's OnEnable again to restore its starting rotation, and only while
            // rotation is enabled.
            _rotator.OnEnable();
        }
    }

    public void SetUpgradable(bool isUpgradable)
    {
        UIUtils.SetActive(upgradableHighlight, isUpgradable);
    }

    public bool IsUpgradable()
    {
        return upgradableHighlight != null && upgradableHighlight.activeSelf;
    }

    public void SetDimmed(bool isDimmed)
    {
        Array.ForEach(_cardsArray, o => o.SetDimmed(isDimmed));
    }

    public void SetDepleted(bool isDepleted)
    {
        Array.ForEach(_cardsArray, o => o.SetDepleted(isDepleted));
    }
}
