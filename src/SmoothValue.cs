/*
 * SetTargetValue starts an ease from the current value, which Update advances each frame and
 * reports to the listener until the target is reached. SetStartValue jumps at once and reports
 * nothing.
 */
using System;
using UnityEngine;

/// <summary>
/// A value that eases from its current to its target over duration, reporting each step to its
/// listener.
/// </summary>
public class SmoothValue : MonoBehaviour
{
	public float duration = 0.5f;

	private Action<float> _onChange;
	private float _start;
	private float _target;
	private float _current;
	private float _time;
	private bool _isEnd = true;

	public void Init(Action<float> onChange)
	{
		_onChange = onChange;
	}

	/// <summary>
	/// Stops the ease where it is, without moving to the target.
	/// </summary>
	public void Reset()
	{
		_time = 0;
		_isEnd = true;
	}

	public void SetStartValue(float value)
	{
		_start = _target = _current = value;
		_time = 0;
		_isEnd = true;
	}

	public void SetTargetValue(float value)
	{
		_start = _current;
		_target = value;
		_time = 0;
		_isEnd = false;
	}

	public float GetTargetValue()
	{
		return _target;
	}

	public float GetCurrentValue()
	{
		return _current;
	}

	public bool IsEnd()
	{
		return _isEnd;
	}

	private void Update()
	{
		if (_isEnd)
			return;
		_time += RealTime.deltaTime;
		float t = duration > 0 ? Mathf.Clamp01(_time / duration) : 1f;
		// Smoothstep: t = 0.25 gives 0.15625.
		t = t * t * (3f - 2f * t);
		_current = _start + (_target - _start) * t;
		if (t >= 1f)
		{
			_current = _target;
			_isEnd = true;
		}
		if (_onChange != null)
			_onChange(_current);
	}
}
