// Stand-in for NGUI's tweens and springs (UITweener, Tween*, SpringPosition, SpringPanel; plain replacement written from the game's callers).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens here play once, linearly, on RealTime.deltaTime after their delay, then switch themselves
/// off and run onFinished; unlike NGUI's UITweener there is no loop or ping-pong style, no easing
/// method or animation curve, and no ignoreTimeScale switch.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public float delay, duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor, mDir = 1f, mWait;
	bool mStarted;

	public float tweenFactor { get => mFactor; set => mFactor = Mathf.Clamp01(value); }

	protected virtual void Update()
	{
		float dt = RealTime.deltaTime;
		if (!mStarted) { mStarted = true; mWait = delay; }
		if (mWait > 0f) { mWait -= dt; return; }
		mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDir * dt / duration) : (mDir > 0f ? 1f : 0f);
		bool end = mDir > 0f ? mFactor >= 1f : mFactor <= 0f;
		Sample(mFactor, end);
		if (!end) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	public void Play(bool forward = true) { mDir = forward ? 1f : -1f; enabled = true; }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDir > 0f ? 0f : 1f;
		Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished) => OnUpdate(Mathf.Clamp01(factor), isFinished);
	public void AddOnFinished(EventDelegate del) => EventDelegate.Add(onFinished, del);
	public virtual void SetEndToCurrentValue() { }
	protected abstract void OnUpdate(float factor, bool isFinished);

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tw = go.GetComponent<T>() ?? go.AddComponent<T>();
		tw.duration = duration;
		tw.mDir = 1f;
		tw.mFactor = 0f;
		tw.mStarted = false;
		tw.enabled = true;
		if (duration <= 0f) { tw.Sample(1f, true); tw.enabled = false; }
		return tw;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	public Vector3 value { get => transform.localPosition; set => transform.localPosition = value; }
	protected override void OnUpdate(float f, bool fin) => value = from + (to - from) * f;
	public override void SetEndToCurrentValue() => to = value;

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tw = go.GetComponent<TweenPosition>() ?? go.AddComponent<TweenPosition>();
		tw.from = tw.value;
		tw.to = pos;
		return Begin<TweenPosition>(go, duration);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	public Vector3 value { get => transform.localScale; set => transform.localScale = value; }
	protected override void OnUpdate(float f, bool fin) => value = from + (to - from) * f;
	public override void SetEndToCurrentValue() => to = value;

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tw = go.GetComponent<TweenScale>() ?? go.AddComponent<TweenScale>();
		tw.from = tw.value;
		tw.to = scale;
		return Begin<TweenScale>(go, duration);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from, to;
	public Quaternion value { get => transform.localRotation; set => transform.localRotation = value; }
	protected override void OnUpdate(float f, bool fin) => value = Quaternion.Euler(from + (to - from) * f);
	public override void SetEndToCurrentValue() => to = value.eulerAngles;
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	UIRect Rect => GetComponent<UIRect>();
	public float value { get { UIRect r = Rect; return r != null ? r.alpha : 1f; } set { UIRect r = Rect; if (r != null) r.alpha = value; } }
	protected override void OnUpdate(float f, bool fin) => value = from + (to - from) * f;
	public override void SetEndToCurrentValue() => to = value;
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;

	public Color value
	{
		get { UIWidget w = GetComponent<UIWidget>(); if (w != null) return w.color; Light l = GetComponent<Light>(); return l != null ? l.color : Color.white; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) { w.color = value; return; } Light l = GetComponent<Light>(); if (l != null) l.color = value; }
	}

	protected override void OnUpdate(float f, bool fin) => value = Color.Lerp(from, to, f);
	public override void SetEndToCurrentValue() => to = value;
}

public class SpringPosition : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;
	/// <summary>
	/// updateScrollView is only stored in this stub, and there is no onFinished callback; NGUI's
	/// SpringPosition uses the flag to refresh the parent scroll view's bars while it moves, and
	/// calls onFinished on arrival.
	/// </summary>
	public bool updateScrollView;

	void Update()
	{
		Vector3 p = transform.localPosition;
		p += (target - p) * Mathf.Clamp01(strength * RealTime.deltaTime);
		if ((target - p).sqrMagnitude < 1e-4f) { p = target; enabled = false; }
		transform.localPosition = p;
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>() ?? go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

// Moves a panel toward a target position while keeping its clip area where it was (the way a scroll view scrolls).
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update()
	{
		Vector3 p = transform.localPosition;
		Vector3 next = p + (target - p) * Mathf.Clamp01(strength * RealTime.deltaTime);
		bool done = (target - next).sqrMagnitude < 1e-4f;
		if (done) next = target;
		transform.localPosition = next;
		UIPanel pn = GetComponent<UIPanel>();
		if (pn != null) pn.clipOffset = new Vector2(pn.clipOffset.x - next.x + p.x, pn.clipOffset.y - next.y + p.y);
		if (!done) return;
		enabled = false;
		onFinished?.Invoke();
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, float delay)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
