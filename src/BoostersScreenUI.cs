/*
 * Drives a lobby screen that shows the player's booster packs as 3D objects in a scrolling row and
 * opens one when it is clicked. Booster objects come from a pool and are placed in a wrap
 * container. Only enough of them are created to cover the screen, while the container's index
 * range covers the full count. While the row is dragged, Update tilts and spreads the boosters
 * from a momentum value. A click plays an opening effect and sends a server request. The cards
 * panel is shown only after both the effect has ended (BoosterOpened) and the response has
 * arrived, whichever comes last. Closing the panel's tween leads to CardsPanelTweenFinished, which
 * restores the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;


public class BoostersScreenUI : SwitchableScreen
{
    public GameObject externalObject;
    
    public UIScrollView scrollView;
    public GameObject boosterPrefab;
    public UIWrapContent boostersContainer;
    public GameObject openBoosterEffect;
    public GameObject[] openBoosterEffects;

    public GameObject noBoostersPanel;

    public GameObject boostersInterface;
    public GameObject cardsPanel;
    public BoosterCardUI[] cards;
    public GameObject continueButton;
    public float cardOpenDelay = 1f;
    public float cardOpenInterval = 0.8f;

    [Range(0, 90)]
    public int maxBoostersRotation;
    [Range(0, 1)]
    public float momentumRotation;
    [Range(0.6f, 0.99f)]
    public float momentumBreak;
    [Range(0, 1)]
    public float momentumSpacing = 0;
    [Range(0, 200f)]
    public float maxBoostersSpacing;
    public bool animateSpacing;
    
    /// <summary>
    /// Minimum number of pooled booster objects kept in the row; Prepare may raise the real value
    /// in _boostersToShow.
    /// </summary>
    private const int BOOSTERS_TO_SHOW = 5;
    private int _boostersToShow = BOOSTERS_TO_SHOW;
    
    private ObjectsPool<GameObject> _boostersPool;
    private Camera _camera3D;
    private bool _isDragInProcess;
    private Momentum _momentum;
    private Vector3 _lastPos;
    private float _scrollStartPos;
    /// <summary>
    /// These two flags sync the server response with the end of the opening effect: the response
    /// sets _isCardsReceived, and if the effect already ended (_waitingForCards) it shows the cards
    /// itself.
    /// </summary>
    private bool _isCardsReceived;
    private bool _waitingForCards;
    private GameObject _clickedBooster;
    /// <summary>
    /// Set when the cards panel is shown, so hiding it plays the close tweens only once.
    /// </summary>
    private bool _needRunCloseAnimation;
    
    protected override void Prepare()
    {
        _boostersPool = new ObjectsPool<GameObject>(externalObject.transform.parent, 1, boosterPrefab);
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);

        // Walks up from externalObject to the first ancestor that has a Camera.
        // GetBoosterUnderCursor raycasts through that camera.
        for (var parent = externalObject.transform; parent != null; parent = parent.parent)
        {
            _camera3D = parent.GetComponent<Camera>();
            if (_camera3D != null)
            {
                break;
            }
        }
        foreach (var card in cards)
        {
            card.Init();
        }
        
        _momentum = new Momentum(momentumBreak);
        scrollView.onDragStarted += OnDragStarted;

        var boosterSize = boostersContainer.itemSize;
        // Enough boosters to span the screen plus three spare for wrapping. For example, a width
        // of 1280 with itemSize 300 gives ceil(4.27)+3 = 8, which replaces the default of 5.
        var boostersToShow = Mathf.CeilToInt(UIUtils.GetScreenSize().x / boosterSize) + 3;
        if (boostersToShow > _boostersToShow)
        {
            _boostersToShow = boostersToShow;
        }
    }

    private void OnDragStarted()
    {
        _lastPos = scrollView.transform.localPosition;
        _scrollStartPos = scrollView.transform.localPosition.x;
        _isDragInProcess = true;
    }    
    
    
    public void Update()
    {
        // While cards are shown, the continue button appears only once the opening effect and
        // every card reveal have finished.
        if (cardsPanel.activeSelf)
        {
            if (IsAnimationPlaying()) return;
            
            if (!continueButton.activeSelf)
            {
                UIUtils.SetActive(continueButton, true);
            }
            
            return;
        }
        
        if (!_isDragInProcess)
        {
            return;
        }

        // Re-read each frame so changes to momentumBreak in the inspector take effect during a
        // drag.
        _momentum.momentumBreak = momentumBreak;
        var pos = scrollView.transform.localPosition;
        // Feeds the scroll offset since the last frame, so a leftward drag gives a positive val.x.
        _momentum.AddMove(_lastPos - pos);
        _lastPos = pos;
                
        _momentum.Update(Time.deltaTime);
        var rotation = Quaternion.identity;
        float spacing = 0;
        if (_momentum.IsMomentumLeft())
        {

            // Tilt is proportional to momentum and clamped to ±maxBoostersRotation. For example,
            // val.x 200 with momentumRotation 0.5 gives 100, which clamps to 30 when the maximum
            // is 30.
            var rot = _momentum.val.x * momentumRotation;
            if (rot > maxBoostersRotation)
            {
                rot = maxBoostersRotation;
            }
            else if (rot < -maxBoostersRotation)
            {
                rot = -maxBoostersRotation;
            }
            
            rotation.eulerAngles = new Vector3(0, rot, 0);
            
            if (animateSpacing)
            {
                // Spacing uses the magnitude of momentum, so both drag directions spread the
                // boosters the same way.
                spacing = momentumSpacing * (_momentum.val.x < 0 ? -_momentum.val.x : _momentum.val.x);
                if (spacing > maxBoostersSpacing)
                {
                    spacing = maxBoostersSpacing;
                }
            }
        }
        else
        {
            // On the frame momentum runs out, the loops below still run with identity rotation and
            // zero spacing, which puts every booster back in its resting pose.
            _isDragInProcess = false;
        }
        


        _scrollStartPos = scrollView.transform.localPosition.x;
        var boostersOverStart = new List<Transform>();
        var currentSpacing = 0f;
        // Only the inner child of each booster is rotated and offset. The container keeps the
        // outer transform for wrapping. Boosters at or right of the scroll view's x are pushed by
        // one more spacing step each, in child order.
        foreach (Transform booster in boostersContainer.transform)
        {
            booster.GetChild(0).localRotation = rotation;

            var pos1 = booster.localPosition;
            if (pos1.x < _scrollStartPos)
            {
                // Inserting at the front reverses the order of the boosters left of the scroll x,
                // and the loop below gives them growing negative offsets.
                boostersOverStart.Insert(0, booster);
            }
            else
            {
                currentSpacing += spacing;
                booster.GetChild(0).localPosition = new Vector3(currentSpacing, 0);
            }
        }

        currentSpacing = 0f;
        foreach (var t in boostersOverStart)
        {
            currentSpacing -= spacing;
            t.GetChild(0).localPosition = new Vector3(currentSpacing, 0);
        }
    }


    protected override void OnActivated()
    {
        // Resets the cards panel and picks between the booster row and the no-boosters panel
        // before the row is filled.
        CardsPanelTweenFinished();
        
        UIUtils.SetActive(externalObject, true);

        var boostersNum = OperationsCalculator.GetBoosters(ServerRequest.account.cash);
        // The wrap range covers every owned booster, not just the pooled objects. With 0 or 1
        // booster, maxIndex stays 1.
        boostersContainer.maxIndex = boostersNum > 1 ? boostersNum - 1 : 1;
        var boostersToCreate = boostersNum > _boostersToShow ? _boostersToShow : boostersNum;
        if (boostersToCreate == 0) return;
        
        for (var i = 0; i < boostersToCreate; i++)
        {
            var booster = _boostersPool.Get();
            booster.ParentTo(boostersContainer.transform);
            // Boosters must be on the container's layer for the raycast mask in
            // GetBoosterUnderCursor to hit them.
            booster.SetLayerRecursively(boostersContainer.gameObject.layer);
        }
        boostersContainer.SortAlphabetically();
        
        scrollView.ResetPosition();
        // Centres the row: with 5 boosters of itemSize 200, the scroll view ends at x = -400. The
        // current position is subtracted because MoveRelative moves by an offset.
        var pos = new Vector3(-(boostersNum - 1) * boostersContainer.itemSize / 2f, 0);
        pos -= scrollView.transform.localPosition;
        scrollView.MoveRelative(pos);
        
        boostersContainer.WrapContent();
    }

    protected override void OnDeactivated()
    {
        // The loop ends only because ReturnBooster moves each booster out of the container, which
        // lowers childCount.
        while (boostersContainer.transform.childCount > 0)
        {
            var booster = boostersContainer.transform.GetChild(0);
            ReturnBooster(booster.gameObject);
        }
        UIUtils.SetActive(externalObject, false);
    }

    private void ReturnBooster(GameObject booster)
    {
        booster.SetLayerRecursively(gameObject.layer);
        booster.transform.localRotation = Quaternion.identity;
        _boostersPool.Return(booster);
    }
    
    
    public void OnScrollViewClick()
    {
        if (IsAnimationPlaying()) return;
        
        _clickedBooster = GetBoosterUnderCursor();
        if (_clickedBooster == null)
        {
            return;
        }

        _isCardsReceived = false;
        _waitingForCards = false;

        var effectPosition = openBoosterEffect.GetComponent<TweenPosition>();
        // Starts the effect at the booster's position on screen. Its tilt grows with distance from
        // centre: a booster at half the panel width tilts 50 degrees.
        effectPosition.from = _clickedBooster.transform.localPosition + scrollView.transform.localPosition;
        var effectRotation = openBoosterEffect.GetComponent<TweenRotation>();
        effectRotation.to = new Vector3(0, 50f * effectPosition.from.x / (scrollView.panel.width / 2), -3);

        openBoosterEffect.SetActive(true);
        UIUtils.PlayTweens(openBoosterEffect, forward:true, allTweens:true);

        foreach (var effect in openBoosterEffects)
        {
            UIUtils.SetActive(effect, true);
        }

        // The clicked booster stays hidden until CardsPanelTweenFinished either returns it to the
        // pool or shows it again.
        _clickedBooster.SetActive(false);
        
        // The listener is set before the request is sent, so the response cannot arrive unhandled.
        ServerRequest.SetOneTimeResponseListener(OnOpenBoosterResponse);
        ServerRequest.OpenBooster();
        
        UIUtils.SetActive(boostersInterface, false);
    }

    private bool IsAnimationPlaying()
    {
         if (openBoosterEffect.activeSelf)
         {
             return true;
         }

        foreach (var card in cards)
        {
            if (card.IsRevealPlaying())
            {
                return true;
            }
        }

        return false;
    }

    private GameObject GetBoosterUnderCursor()
    {
        var ray = _camera3D.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        int mask = 1 << boostersContainer.gameObject.layer;
        if (!Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            return null;
        }
        return hit.collider.gameObject;
    }
    
    private void OnOpenBoosterResponse(AbstractResponse response)
    {
        var index = 0;
        // Fills the card slots in the order the server sends the ids.
        foreach (var cardId in ((OpenBoosterResponse)response).cardIds)
        {
            cards[index++].SetCard(cardId);
        }

        var cardsToAdd = DecksDB.ConvertToAccountDeck(((OpenBoosterResponse) response).cardIds);
        AccountUtils.AddAccountCards(ServerRequest.account, cardsToAdd);
        // The booster price is charged locally after the cards are added, and then the account is
        // saved.
        ServerRequest.account.ChargeCash(OperationsCalculator.GetOpenBoosterPrice());
        
        Utils.SaveAccount();

        _isCardsReceived = true;
        if (_waitingForCards)
        {
            ProgressDialogUI.Hide();
            ShowCards();
        }
    }

    /// <summary>
    /// Runs when the opening effect ends. If the server has not answered yet, it shows a progress
    /// dialog and leaves showing the cards to OnOpenBoosterResponse.
    /// </summary>
    public void BoosterOpened()
    {
        if (!_isCardsReceived)
        {
            _waitingForCards = true;
            ProgressDialogUI.ShowProgress("label_status_connecting", true);
        }
        else
        {
            ShowCards();
        }
    }

    private void ShowCards()
    {
        SetCardsPanelVisible(true);
        var showTime = cardOpenDelay;

        var cardsList = new List<BoosterCardUI>(cards);
        // Sorts cards by ascending rarity so the rarest are revealed last. With delay 1 and
        // interval 0.8, the reveals start at 1, 1.8, 2.6 and so on.
        cardsList.Sort(delegate (BoosterCardUI card1, BoosterCardUI card2)
        {
                return card1.GetCard().rarity - card2.GetCard().rarity;
        });
        foreach (var card in cardsList)
        {
            card.Show(showTime);
            showTime += cardOpenInterval;
        }
    }

    public void SetCardsPanelVisible(bool isVisible)
    {
        if (isVisible)
        {
            _needRunCloseAnimation = true;
            
            UIUtils.SetActive(continueButton, false);
            UIUtils.SetActive(noBoostersPanel, false);
            UIUtils.SetActive(scrollView.gameObject, false);
            UIUtils.SetActive(cardsPanel, true);
            UIUtils.ResetTweens(cardsPanel);
            
            foreach (var card in cards)
            {
                card.DisableRotation();
            }
        }
        else if (_needRunCloseAnimation)
        {
            UIUtils.SetActive(continueButton, false);
            UIUtils.PlayTweens(cardsPanel, forward: true, allTweens: true);
            _needRunCloseAnimation = false;
        }
    }

    /// <summary>
    /// Called both from OnActivated and after the close tweens. It disables the panel's tweeners so
    /// they stay at their start until played again.
    /// </summary>
    public void CardsPanelTweenFinished()
    {
        var animators = cardsPanel.GetComponentsInChildren<UITweener>();
        foreach (var animator in animators)
        {
            animator.ResetToBeginning();
            animator.enabled = false;
        }
        
        // Uses cash after any booster charge, so opening the last affordable booster switches to
        // the no-boosters panel.
        var needShowBoosters = OperationsCalculator.GetBoosters(ServerRequest.account.cash) > 0;
        UIUtils.SetActive(noBoostersPanel, !needShowBoosters);
        UIUtils.SetActive(scrollView.gameObject, needShowBoosters);
        UIUtils.SetActive(boostersInterface, needShowBoosters);
        UIUtils.SetActive(cardsPanel, false);
        
        
        if (_clickedBooster == null)
        {
            return;
        }
        
        // Compares with maxIndex before decrementing it. With 8 pooled objects and maxIndex 9, the
        // booster is still needed and is shown again. Once maxIndex is below the pool size, the
        // booster goes back to the pool.
        if (_boostersToShow > boostersContainer.maxIndex--)
        {
            ReturnBooster(_clickedBooster);
        }
        else
        {
            _clickedBooster.SetActive(true);
        }
        _clickedBooster = null;
        
        boostersContainer.SortAlphabetically();
        boostersContainer.WrapContent();
        scrollView.RestrictWithinBounds(false);
    }

    public override void OnBackClick()
    {
        if (IsAnimationPlaying())
        {
            return;
        }
        
        // Back first closes an open cards panel and leaves the screen only when no cards are
        // shown.
        if (cardsPanel.activeSelf)
        {
            SetCardsPanelVisible(false);
        }
        else
        {
            base.OnBackClick();
        }
    }

    public void OnMoreBoostersClick()
    {
        SingletonOneScene<LobbyUI>.Instance().OpenStore(ShopScreenUI.Folders.Boosters);
    }
}
