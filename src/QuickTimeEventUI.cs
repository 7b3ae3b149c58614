/*
 * Runs one timed tapping round. Prepare resets the value to its floor and starts a countdown, and
 * each OnClick raises the value by a per-sector step. When time runs out, Update hides the button
 * and reports the reached sector, scaled to 0..100, to QuickTimeEventManager. Sector sprites
 * follow an optional SmoothValue callback, or follow the value directly if there is none. Update
 * then waits in Pause until Unpause, lingers for afterQteDuration and finally deactivates the
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuickTimeEventUI : MonoBehaviour
{
    /// <summary>
    /// None is also the starting state, so before Prepare runs, the first Update hides the object
    /// and turns this component off.
    /// </summary>
    enum State
    {
        None,
        QuickTimeEvent,
        Pause,
        Disappear,
    }

    public UILabel percentLabel;
    public UILabel percentSectorReachedLabel;
    public GameObject clickButton;
    public UISprite[] percentSectors;
    public UISprite[] percentSectorsFull;
    public GameObject onClickEffect;
    public float defaultPercentPerClick = 3;
    public float afterQteDuration = 2;

    private State _state = State.None;
    /// <summary>
    /// Fixed floor of every round; together with _maxPercent it sets the range that ConvertPercent
    /// maps onto 0..100.
    /// </summary>
    private float _minPercent = 100;
    private float _currentPercent = 0;
    private float _maxPercent = 200;
    /// <summary>
    /// Value of the last completely filled sector, in the same min..max scale as _currentPercent;
    /// this, not the raw value, is what gets reported when time runs out.
    /// </summary>
    private float _currentSectorPercent = 0;
    private float _actionDuration = 0;
    private float _timer = 0;

    private SmoothValue _smoothValue;
    private Queue<GameObject> _onClickEffectsPool = new Queue<GameObject>();
    private int[] _clicksPerSector = null;

    void Awake()
    {
        _smoothValue = GetComponent<SmoothValue>();
        if (_smoothValue != null)
        {
            _smoothValue.Init(OnChangeValue);
        }

        if (onClickEffect != null)
        {
            // Ten effect copies are parked under the click button, and OnClick rotates through
            // them, so rapid taps reuse the oldest copy.
            for (int i = 0; i < 10; ++i)
            {
                GameObject effect = (GameObject)GameObject.Instantiate(onClickEffect);
                effect.SetActive(false);
                effect.transform.parent = clickButton.transform;
                effect.transform.localPosition = Vector3.zero;
                _onClickEffectsPool.Enqueue(effect);
            }
        }
    }

    void Update()
    {       
        switch(_state)
        {
        case State.None:
            UIUtils.SetActive(gameObject, false);
            enabled = false;
            break;
        case State.QuickTimeEvent:          
            // NGUI's RealTime delta ignores Time.timeScale, so the countdown keeps running even
            // when game time is slowed or stopped.
            _timer += RealTime.deltaTime;
            if (_timer > _actionDuration)
            {
                UIUtils.SetActive(clickButton, false);
                StartLabelAnimation();

                _timer = 0;
                _state = State.Pause;
                if (SingletonOneScene<QuickTimeEventManager>.Instance() != null)
                {
                    float percentCoef = ConvertPercent(_currentSectorPercent);
                    SingletonOneScene<QuickTimeEventManager>.Instance().OnQuickTimeEventEnd(percentCoef);
                }
            }
            break;
        case State.Pause:
            break;
        case State.Disappear:
            _timer += RealTime.deltaTime;
            if (_timer > afterQteDuration)
            {
                _state = State.None;
            }
            break;
        }
    }
   
    public void SetClicksPerSector(int[] clicksPerSector)
    {
        // A null table is ignored and any earlier table is kept; a table whose length differs from
        // the sector count is rejected with an error.
        if (clicksPerSector == null)
        {
            return;
        }

        if (clicksPerSector.Length != percentSectors.Length)
        {
            Debug.LogError("Clicks per sector length not equal sectors length");
            return;
        }

        _clicksPerSector = clicksPerSector;
    }

    public void Prepare(float maxPercent, float actionDuration)
    {
        // Both values restart at the floor and the SmoothValue is reset to it, so the bar does not
        // animate down from the previous round.
        _currentPercent = _minPercent;
        _currentSectorPercent = _minPercent;
        _maxPercent = maxPercent;
        _actionDuration = actionDuration;
        _timer = 0;

        if (_smoothValue != null)
        {
            _smoothValue.Reset();
            _smoothValue.SetStartValue(_currentPercent);
        }

        ResetLabelAnimation();
        OnPercentChanged();

        _state = State.QuickTimeEvent;
        UIUtils.SetActive(gameObject, true);
        UIUtils.SetActive(clickButton, true);
        enabled = true;

        foreach (GameObject effect in _onClickEffectsPool)
        {
            effect.SetActive(false);
        }
    }

    public void Unpause()
    {
        _state = State.Disappear;
    }

    public void OnClick()
    {
        float percentForClick = GetPercentForClick();

        // The step is added and then clamped to min..max; for example, at 198 with max 200, a step
        // of 5 stops at 200.
        _currentPercent += percentForClick;
        _currentPercent = Mathf.Clamp(_currentPercent, _minPercent, _maxPercent);
        OnPercentChanged();

        if (_onClickEffectsPool.Count > 0)
        {
            // The effect is re-queued at the back and toggled off then on, so its animation
            // restarts even if it is still showing.
            GameObject effect = _onClickEffectsPool.Dequeue();
            _onClickEffectsPool.Enqueue(effect);

            effect.SetActive(false);
            effect.SetActive(true);

            AnimationPlayer player = effect.GetComponent<AnimationPlayer>();
            if (player != null)
            {
                player.PlayAnimation(0);
            }
        }
    }

    private void OnPercentChanged()
    {
        if (percentLabel != null)
        {
            percentLabel.text = ((int)_currentPercent).ToString();
        }
        
        if (_smoothValue != null)
        {
            _smoothValue.SetTargetValue(_currentPercent);
        }
        else
        {
            SetSectorPercent(_currentPercent);
        }

        // With 4 sectors (25 each), min 100, max 200 and a value of 160: scaled 60, coefficient
        // 2.4, two whole sectors, so the reached value is 100 + 2 * 25 * 100 / 100 = 150. The
        // sector width is cast to int, so with 3 sectors each step counts as 33.
        float sectorPercent = 100.0f / percentSectors.Length;
        float percentCoef = ConvertPercent(_currentPercent) / sectorPercent;
        
        int prevPercentReached = (int)_currentSectorPercent;
        _currentSectorPercent = _minPercent + Mathf.FloorToInt(percentCoef) * (int)sectorPercent * (_maxPercent - _minPercent) / 100.0f;
        if (percentSectorReachedLabel != null)
        {
            percentSectorReachedLabel.text = ((int)_currentSectorPercent).ToString();
        }

        // Label tweens restart only when a sector boundary is crossed, not on every click.
        if (prevPercentReached != (int)_currentSectorPercent)
        {
            ResetLabelAnimation();
            StartLabelAnimation();
        }
    }

    private void ResetLabelAnimation()
    {
        if (percentLabel == null || percentSectorReachedLabel == null)
        {
            return;
        }

        UIUtils.ResetTweens(percentLabel.gameObject);
        UIUtils.ResetTweens(percentSectorReachedLabel.gameObject);
    }
    
    private void StartLabelAnimation()
    {
        if (percentLabel == null || percentSectorReachedLabel == null)
        {
            return;
        }

        UIUtils.PlayTweens(percentLabel.gameObject);
        UIUtils.PlayTweens(percentSectorReachedLabel.gameObject);
    }

    private float ConvertPercent(float percent)
    {
        // Maps min..max onto 0..100 and clamps the result: 150 in 100..200 gives 50, and values
        // past either end give 0 or 100.
        percent = (percent - _minPercent) / (_maxPercent - _minPercent) * 100.0f;
        return Mathf.Clamp(percent, 0, 100f);
    }

    private void SetSectorEnabled(GameObject obj, bool enable, bool withAnim)
    {
        if (obj == null || obj.activeSelf == enable)
        {
            return;
        }

        // The grow animation plays only while this component is enabled; changes made after the
        // None state has switched it off happen without animation.
        withAnim &= enabled;
        
        obj.SetActive(enable);
        if (withAnim)
        {
            UIUtils.PlayTweener(obj, true);
        }
    }

    private void SetSectorPercent(float percent)
    {
        // Does nothing unless both sprite arrays exist and have the same non-zero length.
        if (percentSectors == null || percentSectors.Length == 0 || 
            percentSectorsFull == null || percentSectorsFull.Length != percentSectors.Length)
        {
            return;
        }

        float sectorPercent = 100.0f / percentSectors.Length;
        float percentCoef = ConvertPercent(percent) / sectorPercent;

        // Sectors below the coefficient are full and show their overlay, and the sector containing
        // it is partly filled; for example, a coefficient of 2.4 fills sectors 0 and 1 and gives
        // sector 2 a fill of 0.4.
        for (int i = 0; i < percentSectors.Length; ++i)
        {
            float sectorIndex = i;
            if (percentCoef > 0 && percentCoef < sectorIndex + 1)
            {
                percentSectors[i].fillAmount = percentCoef - sectorIndex;
                SetSectorEnabled(percentSectorsFull[i].gameObject, false, false);
            }
            else if (percentCoef >= sectorIndex + 1)
            {
                percentSectors[i].fillAmount = 1.0f;
                SetSectorEnabled(percentSectorsFull[i].gameObject, true, true);
            }
            else
            {
                percentSectors[i].fillAmount = 0.0f;
                SetSectorEnabled(percentSectorsFull[i].gameObject, false, false);
            }
        }
    }

    private void OnChangeValue(float value)
    {
        SetSectorPercent(value);
    }

    private float GetPercentForClick()
    {
        if (_clicksPerSector == null)
        {
            return defaultPercentPerClick;
        }

        // With a table, the current sector's width is split over its click count: 4 sectors with 5
        // clicks give 25 / 5 = 5 per click. The index is clamped, so a full bar still uses the
        // last entry, and a zero or negative count falls back to 10.
        float sectorPercent = 100.0f / percentSectors.Length;
        int sectorIndex = (int)(ConvertPercent(_currentPercent) / sectorPercent);
        sectorIndex = Mathf.Clamp(sectorIndex, 0, _clicksPerSector.Length - 1);

        float clicksCount = _clicksPerSector[sectorIndex];
        clicksCount = clicksCount <= 0 ? 10 : clicksCount;

        return sectorPercent / clicksCount;
    }
}
