using UnityEngine;

/// <summary>
/// The battle's pointer input, read once a frame: click, press and drag of one pointer.
/// </summary>
public class InputManager : SingletonOneScene<InputManager>
{
	public float dragThreshold = 10f;

	private Vector2 _position;
	private Vector2 _pressPosition;
	private Vector2 _delta;
	private bool _pressed;
	private bool _drag;
	private bool _clicked;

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
	}

	public bool IsClicked() { return _clicked; }
	public bool IsPressed() { return _pressed; }
	public bool IsDrag() { return _drag; }
	public bool IsScrolled() { return false; }
	public bool IsRotating() { return false; }
	public int GetTouchCount() { return _pressed ? 1 : 0; }
	public float GetRotationAngle() { return 0f; }
	public float GetScrollDelta() { return 0f; }
	public Vector2 GetDelta() { return _delta; }
	public Vector2 GetPosition() { return _position; }
}
