/*
 * Shows progress on a 0 to 100 scale by clipping the fill sprite's width. When a SmoothValue sits
 * on the same object, changes animate through OnValueChange; otherwise they apply at once.
 * CheckInit finds the SmoothValue lazily, so SetProgress works even before Awake.
 */
using System;
using UnityEngine;

public class ProgressBarUI : MonoBehaviour
{
	private SmoothValue _smoothValue;
	public UITiledSlicedSprite fill;
	private int _barWidth;

	private void Awake()
	{
		CheckInit();
	}

	private void CheckInit()
	{
		if (_smoothValue != null)
		{
			return;
		}
		_smoothValue = GetComponent<SmoothValue>();
		if (_smoothValue != null)
		{
			_smoothValue.Init(OnValueChange);
		}
	}

	public void SetProgress(float progress, bool force = false)
	{
		CheckInit();
		// Forcing jumps the bar and resets the smoother's start, so the next animated change
		// begins from this value.
		if (force || _smoothValue == null)
		{
			if (_smoothValue != null)
			{
				_smoothValue.SetStartValue(progress);
			}
			SetFillPercent(fill, progress);
		}
		else
		{
			// The animation restarts from the value currently shown.
			_smoothValue.SetStartValue(_smoothValue.GetCurrentValue());
			_smoothValue.SetTargetValue(progress);
		}
	}

	public void SetCustomFillDuration(float duration)
	{
		if (_smoothValue != null)
		{
			_smoothValue.duration = duration;
		}
	}

	private void SetFillPercent(UITiledSlicedSprite bar, float percent)
	{
		// Negative values are ignored.
		if (bar == null || percent < 0)
		{
			return;
		}
		// The full width is read on the first use only. Example: width 200 at 37.5 gives a clipped
		// width of 75.
		if (_barWidth == 0)
		{
			_barWidth = fill.width;
		}
		int newClippedWidth = (int) Math.Round(_barWidth*percent/100);
		bar.clippedWidth = newClippedWidth;
	}

	private void OnValueChange(float value)
	{
		SetFillPercent(fill, value);
	}
}
