/*
 * Countdown label: Show records a start point and a span, and every frame the remaining time is
 * recomputed and printed.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public class UITimer : MonoBehaviour
{
	public	UILabel		label;

	long	_startTime;
	int		_timeLeft;

	public void Show(long startTime, int timeLeft)
	{
		_startTime = startTime;
		_timeLeft = timeLeft;

		gameObject.SetActive(true);
	}

	public void Update()
	{
		// Remaining seconds are clamped at zero and printed as hours:minutes:seconds, with hours
		// not wrapped. For example, 3725 gives 01:02:05.
		var timeLeft = Mathf.Max(0, _timeLeft - (int)((GameUtils.CurrentTime() / 1000 - _startTime)));
		label.text = string.Format("{0:00}:{1:00}:{2:00}", timeLeft / 3600, (timeLeft % 3600) / 60, (timeLeft % 3600) % 60);
	}
}
