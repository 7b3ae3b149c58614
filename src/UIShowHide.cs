using UnityEngine;

/// <summary>
/// Shows or hides its object through the object's tweens (forward to show, reverse to hide); a hide
/// deactivates the object once the tweens have finished. Without tweens the object is switched at
/// once.
/// </summary>
public class UIShowHide : MonoBehaviour
{
	public bool isActivated = true;
	// Off for a panel whose own scripts go on after a hide: it stays active, hidden by its tweens.
	public bool deactivateOnHide = true;

	private bool _hiding;

	public void SetShow(bool show)
	{
		isActivated = show;
		_hiding = false;
		if (show)
			NGUITools.SetActive(gameObject, true);
		if (!UIUtils.PlayTweens(gameObject, show, false))
			NGUITools.SetActive(gameObject, show);
		else
			_hiding = !show && deactivateOnHide;
	}

	private void Update()
	{
		if (_hiding && !UIUtils.IsTweensPlay(gameObject))
		{
			_hiding = false;
			NGUITools.SetActive(gameObject, false);
		}
	}
}
