/*
 * Runs a quick time event as a timed state machine driven by Update. StartQte fades the time scale
 * down into slow motion, then the QTE screen runs for the event duration. After a short delay time
 * freezes until Unpause, and finally the time scale fades back to normal. The fades, the QTE and
 * the delay share one timer and measure real time, because they change Time.timeScale themselves.
 * Screen colour effects, slow-motion sound and the rage bar fill duration are switched at each
 * stage, and results are forwarded through OnQuickTimeEventEnd to the single registered listener.
 */
using UnityEngine;

public class QuickTimeEventManager : SingletonOneScene<QuickTimeEventManager>
{
    public float slowMotionFadeInDuration = 0.5f;
    public float slowMotionFadeOutDuration = 0.5f;
    public float quickTimeEventDuration = 3f;
    public float afterQuickTimeEventDelay = 1f;
    /// <summary>
    /// The default keys make a straight line from 0 to 1, so the time scale blends linearly between
    /// normal speed and slow motion.
    /// </summary>
    public AnimationCurve fadeCurve = new AnimationCurve(
        new Keyframe(0, 0, 0, 1),
        new Keyframe(1, 1, 1, 0)
    );
    public float slowMotionTimeScale = 0.03f;
    public int[] rangedQteClicksPerSector;
    public QuickTimeEventUI qteScreenPrefab;
    public AudioClip fadeInSound;
    public AudioClip fadeOutSound;

    /// <summary>
    /// Inspector switches polled by Update: testFadeIn starts an event and testFadeOut requests the
    /// unpause.
    /// </summary>
    public bool testFadeIn;
    public bool testFadeOut;

    public interface IListener
    {
        void OnQuickTimeEventEnd(float finalPercent);
    }

    void Awake()
    {
        GameUI gameUI = (GameUI)FindObjectOfType(typeof(GameUI));
        if (gameUI != null && qteScreenPrefab != null)
        {
            // The field is overwritten with the spawned instance, so all later calls reach this
            // copy, which is parented under the game UI and hidden here.
            qteScreenPrefab = (QuickTimeEventUI)GameObject.Instantiate(qteScreenPrefab);
            Utils.ParentTo(qteScreenPrefab.gameObject, gameUI.transform);
            if (ApplicationWrapper.IsSmallScreen)
                qteScreenPrefab.transform.localScale = ApplicationWrapper.SmallScreenScale;
            qteScreenPrefab.gameObject.SetActive(false);
        }

        if (Camera.main != null)
        {
            _screenEffectsController = Camera.main.GetComponent<QuickTimeEventScreenEffectsController>();
        }
    }

    void Update()
    {
        if (testFadeIn)
        {
            testFadeIn = false;
            _unpause = true;
            StartQte();
        }
        if (testFadeOut)
        {
            testFadeOut = false;
            _unpause = true;
        }

        if (!IsStarted())
        {
            enabled = false;
            return;
        }

        // Real time is used because this class slows Time.timeScale or sets it to 0, which would
        // stall scaled delta time in the Pause state.
        float realTime = UnityEngine.Time.realtimeSinceStartup;
        float timePassed = realTime - _realTime;
        switch (_state)
        {
            case State.SlowMotionFadeIn:
                // UpdateSlowMotion returns false once the fade duration has elapsed, which moves
                // the state on to the QTE itself.
                if (!UpdateSlowMotion(timePassed))
                {
                    _timer = 0f;
                    _state = State.Qte;
                    if (qteScreenPrefab != null)
                    {
                        qteScreenPrefab.SetClicksPerSector(rangedQteClicksPerSector);
                        qteScreenPrefab.Prepare(200, _qteDuration);
                    }
                    if(GetRageBar() != null)
                    {
                        GetRageBar().SetCustomFillDuration(_qteDuration);
                    }
                }
                break;
            case State.Qte:
                _timer += timePassed;
                if (_timer > _qteDuration)
                {
                    _timer = 0f;
                    _state = State.AfterQteDelay;
                    if (GetRageBar() != null)
                    {
                        GetRageBar().RestoreFillDuration();
                    }
                }
                break;
            case State.AfterQteDelay:
                _timer += timePassed;
                if (_timer > afterQuickTimeEventDelay)
                {
                    // Freezes the game completely until Unpause sets the flag.
                    UnityEngine.Time.timeScale = 0f;
                    _state = State.Pause;
                }
                break;
            case State.Pause:
                if (_unpause)
                {
                    if (qteScreenPrefab != null)
                    {
                        qteScreenPrefab.Unpause();
                    }
                    // The fade-out starts with factor 1 and a negative rate, so the time scale
                    // rises back toward 1.
                    PrepareSlowMotion(slowMotionFadeOutDuration, false);
                    NGUITools.PlaySound(fadeOutSound);
                    _state = State.SlowMotionFadeOut;
                }
                break;
            case State.SlowMotionFadeOut:
                if (!UpdateSlowMotion(timePassed))
                {
                    _state = State.None;
                    // Forced to exactly 1 when the fade ends.
                    UnityEngine.Time.timeScale = 1f;
                    SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
                }
                break;
        }

        _realTime = UnityEngine.Time.realtimeSinceStartup;
    }

    public bool StartQte(float durationIncreasePercent = 0f, bool isPrepairedFromServerEvent = false)
    {
        if (IsStarted())
            return false;

        // The increase is a percentage of the base duration: 3 s with 50 gives 3 + 3 * 0.5 = 4.5
        // s. The int cast means values between -1 and 1 leave the duration unchanged.
        _qteDuration = quickTimeEventDuration;
        if ((int)durationIncreasePercent != 0)
            _qteDuration += _qteDuration * (durationIncreasePercent / 100f);

        // A server-prepared event only hides unit controls and leaves the state at None, so the
        // component is enabled but Update switches it off again on its next frame.
        if (isPrepairedFromServerEvent)
        {
            SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
        }
        else
        {
            PrepareSlowMotion(slowMotionFadeInDuration, true);
            NGUITools.PlaySound(fadeInSound);
            _state = State.SlowMotionFadeIn;
            _unpause = false;
        }

        enabled = true;
        return true;
    }
    public void RestoreScreenEffects(bool xray)
    {
        ScreenEffect(2, xray);
    }
    public void SetListener(IListener listener)
    {
        // Only one listener is held, and a later call replaces the earlier one.
        _listener = listener;
    }
    public bool IsStarted()
    {
        return _state != State.None;
    }
    public void Unpause()
    {
        _unpause = true;
	}
	
	public void OnQuickTimeEventEnd(float finalPercent)
	{
		if(_listener != null)
			_listener.OnQuickTimeEventEnd(finalPercent);
	}

    private void PrepareSlowMotion(float duration, bool fadeIn)
    {
        // The factor moves from 0 to 1 when fading in and from 1 to 0 when fading out, at
        // 1/duration per second; a 0.5 s fade changes it by 2 per second.
        _factor = fadeIn ? 0f : 1f;
        _duration = duration;
        _amountPerDelta = 1f / _duration;
        if (!fadeIn)
        {
            _amountPerDelta = -_amountPerDelta;
        }
        _timer = 0f;
        // Resets the real-time reference so the first frame of the fade does not count time spent
        // before the fade started.
        _realTime = UnityEngine.Time.realtimeSinceStartup;
        ScreenEffect(fadeIn ? 0 : 1);

        SingletonOneScene<SoundManager>.Instance().SlowMotion(duration, fadeIn);
    }

    private void ScreenEffect(int stage, bool xray = false)
    {
        if (_screenEffectsController == null)
            return;
        switch (stage)
        {
            case 0:
                _screenEffectsController.GoToGrayscale(slowMotionFadeInDuration);
                break;
            case 1:
                _screenEffectsController.GoFromGrayScaleToSaturation(slowMotionFadeOutDuration);
                break;
            case 2:
                _screenEffectsController.GoFromSaturation(xray);
                break;
        }
    }

    bool UpdateSlowMotion(float deltaTime)
    {
        _timer += deltaTime;
        // With the default linear curve, halfway through a fade-in the factor is 0.5, so the time
        // scale becomes 1 * 0.5 + 0.03 * 0.5 = 0.515.
        _factor += deltaTime * _amountPerDelta;
        _factor = Mathf.Clamp01(_factor);
        float factor = fadeCurve.Evaluate(_factor);
        float originalTimeScale = 1.0f;
        float curValue = originalTimeScale * (1f - factor) + slowMotionTimeScale * factor;
        UnityEngine.Time.timeScale = curValue;
        // Stays true while the fade is still running, and the caller advances the state once it
        // turns false.
        return _timer < _duration;
    }
    private RageBarUI GetRageBar()
    {
        if (SingletonOneScene<GameLogic>.Instance() == null)
            return null;
        return SingletonOneScene<GameLogic>.Instance().GetRageBar();
    }

    enum State
    {
        None,
        SlowMotionFadeIn,
        Qte,
        AfterQteDelay,
        Pause,
        SlowMotionFadeOut
    }

    private State _state;
    private float _timer;
    private float _duration;
    private float _factor;
    private float _amountPerDelta;
    private float _realTime;
    private bool _unpause;
    private IListener _listener;
    private float _qteDuration;
    private QuickTimeEventScreenEffectsController _screenEffectsController;
}
