using UnityEngine;

/// <summary>
/// The battle's pointer input, read once a frame: click, press and drag of one pointer, the two-finger pinch and
/// twist, and the mouse scroll wheel.
/// </summary>
public class InputManager : SingletonOneScene<InputManager>
{
	public float dragThreshold = 10f;
	public float rotateThreshold = 10f;

	private Vector2 _position;
	private Vector2 _pressPosition;
	private Vector2 _delta;
	private bool _pressed;
	private bool _drag;
	private bool _clicked;
	private int _touchCount;
	private float _scrollDelta;
	private float _pinch;
	private float _angle;

	private void Update()
	{
		Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		_delta = position - _position;
		_position = position;
		bool pressed = Input.GetButton("Fire1");
		_clicked = Input.GetButtonDown("Fire1");
		if (pressed && !_pressed)
		{
			_pressPosition = position;
			_drag = false;
		}
		_drag |= pressed && (position - _pressPosition).magnitude > dragThreshold;
		_pressed = pressed;

		// A pinch scrolls by the change of the fingers' distance (in inches) and a twist turns by their angle, both
		// counted from the frame the second finger came down (that frame only resets them); the angle stays until the
		// next two-finger gesture.
		_scrollDelta = Input.GetAxis("Mouse ScrollWheel");
		if (Input.touchCount == 2)
		{
			Touch first = Input.GetTouch(0);
			Touch second = Input.GetTouch(1);
			Vector2 span = second.position - first.position;
			Vector2 lastSpan = span - second.deltaPosition + first.deltaPosition;
			if (_touchCount != 2)
			{
				_scrollDelta = 0f;
				_pinch = 0f;
				_angle = 0f;
			}
			else
			{
				_scrollDelta = (span.magnitude - lastSpan.magnitude) / Screen.dpi;
				_pinch += span.magnitude - lastSpan.magnitude;
				_angle += Vector3.Angle(lastSpan, span) * (Vector3.Cross(lastSpan, span).z < 0f ? -1f : 1f);
			}
		}
		_touchCount = Input.touchCount;
	}

	public bool IsClicked() { return _clicked; }
	public bool IsPressed() { return _pressed; }
	public bool IsDrag() { return _drag; }
	public bool IsScrolled() { return _touchCount == 2 ? Mathf.Abs(_pinch) > dragThreshold : _scrollDelta != 0f; }
	public bool IsRotating() { return _touchCount == 2 && Mathf.Abs(_angle) > rotateThreshold; }
	public int GetTouchCount() { return Mathf.Max(_touchCount, _pressed ? 1 : 0); }
	public float GetRotationAngle() { return _angle; }
	public float GetScrollDelta() { return _scrollDelta; }
	public Vector2 GetDelta() { return _delta; }
	public Vector2 GetPosition() { return _position; }
}
