/*
 * Holds one small card in the game UI. Taps go to GameUI while the card is enabled, and tweens
 * slide it in and out. A SpringPosition moves it between positions, and callers can poll
 * IsAnimationEnd to know when the move is done.
 */
using UnityEngine;

public class SmallCardContainer : MonoBehaviour
{
    public Transform cardHolder;
    public GameUI gameUI;
    public CardUI card;

    private SpringPosition _animation;
    private bool _isEnabled = true;
    
    void Awake()
    {
        _animation = GetComponent<SpringPosition>();
    }

    void Update()
    {        
    }

    private void OnClick()
    {
        if (_isEnabled)
        {
            gameUI.OnCardClick(this);
        }
    }

    public void OnCancelClick()
    {
        gameUI.OnCancelLogicClick();
    }

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;

        // Turning the collider off as well stops NGUI from delivering clicks at all.
        if (collider != null)
        {
            collider.enabled = _isEnabled;
        }
    }

    public void SetVisible(bool val)
    {
        if (gameObject.activeSelf != val)
        {
            gameObject.SetActive(val);
        }
    }

    public void Hide()
    {
        TweenPosition tween = GetComponent<TweenPosition>();
        if (tween != null)
        {
            // The tween's x is pinned to the current x, so hiding moves the card only along the
            // other axes.
            Vector3 tweenPoint = tween.from;
            tweenPoint.x = transform.localPosition.x;
            tween.from = tweenPoint;

            tweenPoint = tween.to;
            tweenPoint.x = transform.localPosition.x;
            tween.to = tweenPoint;
        }

        UIUtils.PlayTweens(gameObject, true, true);
    }

    public void Show()
    {
        UIUtils.PlayTweens(gameObject, false, true);
    }

    public void ResetAnim()
    {
        UIUtils.ResetTweens(gameObject, true);
    }

    public void StartMoveAnimation(Vector3 from, Vector3 to)
    {
        ResetAnim();

        // Moves are flattened to y = 0; the card snaps to from and springs toward to.
        from.y = 0;
        to.y = 0;
        transform.localPosition = from;
        SpringPosition spring = _animation;
        if (spring == null)
        {
            return;
        }

        spring.target = to;
        spring.enabled = true;
    }

    public bool IsAnimationEnd()
    {
        // NGUI's SpringPosition disables itself on arrival, so a disabled or missing spring means
        // the move is done.
        return _animation == null || !_animation.enabled;
    }
}
