/*
 * Dragging sets the angle directly, while release, click and RotateToStart only set a target that
 * Update approaches at snapSpeed degrees per second. The angle is never wrapped.
 */
using UnityEngine;

/// <summary>
/// Turns objectToRotate about Y by dragging, snapping to the front (0) or back (180) on release; a
/// click flips it when rotate-on-click is on.
/// </summary>
public class UIFixedRotate : MonoBehaviour
{
	public Transform objectToRotate;
	public float degreesPerPixel = 0.5f;
	public float snapSpeed = 540f;

	private bool _rotateOnClick = true;
	private bool _dragged;
	private float _angle;
	private float _targetAngle;

	public void OnEnable()
	{
		_angle = _targetAngle = 0;
		Apply();
	}

	public void SetRotateOnClick(bool rotateOnClick)
	{
		_rotateOnClick = rotateOnClick;
	}

	public void RotateToStart()
	{
		// Goes to the nearest whole turn: 530 rounds to 360.
		_targetAngle = Mathf.Round(_angle / 360f) * 360f;
	}

	private void OnPress(bool isPressed)
	{
		if (isPressed)
			_dragged = false;
		else
			_targetAngle = Mathf.Round(_angle / 180f) * 180f;
	}

	private void OnDrag(Vector2 delta)
	{
		if (!enabled)
			return;
		_dragged = true;
		_angle -= delta.x * degreesPerPixel;
		_targetAngle = _angle;
		Apply();
	}

	private void OnClick()
	{
		if (enabled && _rotateOnClick && !_dragged)
			_targetAngle = Mathf.Round(_angle / 180f) * 180f + 180f;
	}

	private void Update()
	{
		if (_angle == _targetAngle)
			return;
		_angle = Mathf.MoveTowards(_angle, _targetAngle, snapSpeed * RealTime.deltaTime);
		Apply();
	}

	private void Apply()
	{
		if (objectToRotate != null)
			objectToRotate.localRotation = Quaternion.Euler(0, _angle, 0);
	}
}
