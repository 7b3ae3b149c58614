/*
 * Shows a rage meter built from two clipped NGUI panels. firstFill jumps straight to each new
 * value, while fill either jumps too or follows a SmoothValue. That SmoothValue's callback also
 * switches the full-bar effects and calls the max callback. Show and Hide control visibility, with
 * an optional auto-hide once the delay has passed and the smoothing has finished.
 */
using System;
using UnityEngine;

public class RageBarUI : MonoBehaviour
{
    public UILabel ragePercent;
    public UIPanel firstFill;
    public UIPanel fill;
    public GameObject[] onFillTurnOn;
    public float autoHideDelay;
	public GameObject rageFire;

    private bool _autoHide = false;
    private float _timer = 0;
    private float _startClippingCenterY;
    private SmoothValue _smoothValue;
    private float _defaultDuration;
    private Action _onMaxPercentReachCallback;
    
    void Awake()
    {
        if (fill != null)
        {
            // The fill panel's starting clip offset is the reference for both panels; with no fill
            // panel it stays 0 and firstFill is left untouched here.
            _startClippingCenterY = fill.clipOffset.y;

            SetFillPercent(firstFill, 0);
            SetFillPercent(fill, 0);
        }

        // _smoothValue has not been fetched yet at this point, so this call sets the fill
        // directly.
        SetRageProgress(0, false);
        gameObject.SetActive(false);

        _smoothValue = GetComponent<SmoothValue>();
        if (_smoothValue != null)
        {
            _defaultDuration = _smoothValue.duration;
            _smoothValue.Init(OnValueChange);
        }
    }

    void Update()
    {
        if (_autoHide)
        {
            _timer += RealTime.deltaTime;
            if (_timer > autoHideDelay)
            {
                // Waits for the smoothing to finish so the bar is not hidden in the middle of an
                // animation.
                if (_smoothValue == null || _smoothValue.IsEnd())
                {
                    Hide(true);
                }
            }
        }
    }
    
    public void SetRageProgress(float rage, bool force = false)
    {
        if (ragePercent != null)
        {
            ragePercent.text = rage + " %";
        }

        SetFillPercent(firstFill, rage);

        // force snaps the smoothed panel at once and restarts the SmoothValue from the new value.
        if (force || _smoothValue == null)
        {
            if (_smoothValue != null)
            {
                _smoothValue.SetStartValue(rage);
            }
            SetFillPercent(fill, rage);
        }
        else
        {
            _smoothValue.SetTargetValue(rage);
        }
    }

    public void SetCustomFillDuration(float duration)
    {
        if (_smoothValue != null)
        {
            _smoothValue.duration = duration;
        }
    }

    public void RestoreFillDuration()
    {
        if (_smoothValue != null)
        {
            _smoothValue.duration = _defaultDuration;
        }
    }

    public void Show(bool autoHide)
    {
        UIUtils.SetActive(gameObject, true);
        _autoHide = autoHide;
        _timer = 0;

        UIUtils.ResetTween(gameObject, false);
    }

    public void Hide(bool withAnim = false)
    {
        if (withAnim)
        {
            // PlayTweener's result decides the path: if no tween plays, the object is turned off
            // at once; otherwise it stays active here and OnHideFinish deactivates it.
            withAnim = UIUtils.PlayTweener(gameObject, false);
        }

        if (!withAnim)
        {
            UIUtils.SetActive(gameObject, false);
        }

        _autoHide = false;
    }

    public bool IsVisible()
    {
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        return (panel != null) ? (panel.alpha > 0.01f && gameObject.activeSelf) : gameObject.activeSelf;
    }

    public void OnHideFinish()
    {
        UIUtils.SetActive(gameObject, false);
    }

	public void SetRageFireVisible(bool visible)
	{
		if (rageFire != null)
		{
            UIUtils.SetActive(rageFire, visible);
		}
	}

    public void SetOnMaxPercentReachCallback(Action onMaxPercentReach)
    {
        _onMaxPercentReachCallback = onMaxPercentReach;
    }

    private void SetFillPercent(UIPanel panel, float percent)
    {
        if (panel == null || percent < 0)
        {
            return;
        }

        Vector4 clipRegion = panel.baseClipRegion;
        // Slides the clip window by its height: with a start offset of 0 and a height of 200, 0%
        // gives -200, 50% gives -100 and 100% gives 0. Negative percents are ignored.
        float shift = _startClippingCenterY - clipRegion.w;
        shift += clipRegion.w * (percent / 100f);
        
        Vector2 clipOffset = panel.clipOffset;
        clipOffset.y = shift;
        panel.clipOffset = clipOffset;
    }

    private void OnValueChange(float value)
    {
        SetFillPercent(fill, value);

        // This runs on every smoothed step, so while the value stays at or above 100 the effects
        // are re-enabled and the callback fires again on each change.
        bool isFull = value >= 100.0f;
        foreach (GameObject effect in onFillTurnOn)
        {
			UIUtils.SetActive(effect, isFull);
        }
        
		SetRageFireVisible(isFull);

        if (isFull && _onMaxPercentReachCallback != null)
        {
            _onMaxPercentReachCallback();
        }
    }
}
