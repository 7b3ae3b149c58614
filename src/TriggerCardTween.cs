/*
 * Plays a two-leg animation: from the start pose to the center pose, a pause, then from the center
 * pose to the end pose given to Begin. Begin starts the first leg and enables Update, which
 * advances a three-state machine by polling whether the NGUI position and scale tweens have
 * disabled themselves. IsEnd reports completion, after which Update switches the component off.
 */
using UnityEngine;

public class TriggerCardTween : MonoBehaviour
{
	public Vector3 startPosition;
	public Vector3 startScale;
	public Vector3 centerPosition;
	public Vector3 centerScale;
	public float animTime;
	public float inCenterDelay;

	private Vector3 _endPosition;
	private Vector3 _endScale;
	private float _timer;
	private TweenPosition _tweenPosition;
	private TweenScale _tweenScale;
	private State _state;
	/// <summary>
	/// Starts true so that IsEnd reports an idle tween before Begin is first called.
	/// </summary>
	private bool _isEnd = true;

	private enum State
	{
		FirstTween,
		CenterDelay,
		LastTween
	}


	void Awake()
	{
		_tweenPosition = gameObject.GetComponent<TweenPosition>();
		_tweenScale = gameObject.GetComponent<TweenScale>();
		// Stays disabled until Begin so that Update does not run.
		enabled = false;
	}

	void Update()
	{
		if (_isEnd)
		{
			enabled = false;
			return;
		}

		switch (_state)
		{
			case State.FirstTween:
				if (TweenEnded())
				{
					_state = State.CenterDelay;
				}
				break;

			case State.CenterDelay:
				// Uses NGUI's RealTime delta, so the center pause does not depend on
				// Time.timeScale.
				_timer += RealTime.deltaTime;
				if (_timer > inCenterDelay)
				{
					StartTween(centerPosition, centerScale, _endPosition, _endScale);
					_state = State.LastTween;
				}
				break;

			case State.LastTween:
				if (TweenEnded())
				{
					_isEnd = true;
				}
				break;
		}
	}

	public bool IsEnd()
	{
		return _isEnd;
	}

	public void Begin(Vector3 endPosition, Vector3 endScale)
	{
		_endPosition = endPosition;
		_endScale = endScale;

		StartTween(startPosition, startScale, centerPosition, centerScale);

		_state = State.FirstTween;
		_timer = 0;
		_isEnd = false;
		enabled = true;
	}

	private bool TweenEnded()
	{
		// A leg counts as finished once either tween is missing or disabled; both are not
		// required.
		bool isEnded = _tweenPosition == null || !_tweenPosition.enabled;
		isEnded |= _tweenScale == null || !_tweenScale.enabled;
		return isEnded;
	}

	private void StartTween(Vector3 fromPosition, Vector3 fromScale, Vector3 toPosition, Vector3 toScale)
	{
		// Snaps the transform to the leg's starting pose first, because each tween's Begin
		// animates from the current values.
		transform.localPosition = fromPosition;
		transform.localScale = fromScale;

		_tweenPosition = TweenPosition.Begin(gameObject, animTime, toPosition);
		_tweenScale = TweenScale.Begin(gameObject, animTime, toScale);
	}
}
