/*
 * Plays a popup's show tweens and sound, then hands the end of the animation to a callback. The
 * end comes when OnEndAnimation is called or, if animationBreakTimer is positive, once that many
 * seconds have passed in Update. The component is enabled only while such a timer runs.
 */
using System;
using UnityEngine;

public class PopupFxUI : MonoBehaviour 
{
    public                      bool                autoHide                = true;
    public                      float               animationBreakTimer     = -1f;
    
    private                     Action              _onAnimationEnd;
    private                     bool                _initilize;
    private                     float               _timer;
	
	private void Update () 
    {
        if(!HasAnimBreakTimer())
        {
            enabled = false;
            return;
        }

        _timer += Time.deltaTime;
        // With a 2-second timer, the callback runs on the first frame where the accumulated time
        // exceeds 2.
        if(_timer > animationBreakTimer)
        {
            Log.Debug("End Popup Animation by timer!");
            OnEndAnimation();
        }
	}

    public void Show(Action onAnimationEnd)
    {
        // _initilize stays true while Show runs, so an OnEndAnimation triggered during
        // reactivation or tween start is ignored.
        _initilize = true;
        _onAnimationEnd = onAnimationEnd;
        // Deactivating first makes the next SetActive a real activation, so showing an already
        // visible popup restarts it.
        gameObject.SetActive(false);

        UIUtils.SetActive(gameObject, true);
        UIUtils.PlayTweens(gameObject, true, true, true);
        UIPlaySound playSound = GetComponent<UIPlaySound>();
        if(playSound != null)    
            playSound.Play();

        _initilize = false;

        if(HasAnimBreakTimer())
        {
            enabled = true;
            _timer = 0f;
        }
    }

    public void OnEndAnimation()
    {
        if(_initilize)
            return;

        if(_onAnimationEnd != null)    
            _onAnimationEnd();

        // Disabling stops Update, so the timer cannot fire the callback again until the next Show.
        enabled = false;
        _timer = 0f;
        if(autoHide)
            UIUtils.SetActive(gameObject, false);
    }

    private bool HasAnimBreakTimer()
    {
        return animationBreakTimer > 0f;
    }
}
