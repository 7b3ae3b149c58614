// Stand-in for UnityEngine's Input (plain replacement written from the game's callers): no device; a test moves the pointer, holds buttons, turns axes and puts fingers on the screen.
using System.Collections.Generic;

namespace UnityEngine
{
	// A finger on the screen: where it is and how far it moved since the last frame.
	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
	}

	public static class Input
	{
		static readonly Dictionary<string, int> _held = new Dictionary<string, int>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		static Vector2[] _touches = new Vector2[0], _lastTouches = new Vector2[0];
		static int _touchesFrame;

		public static Vector3 mousePosition { get; set; }

		// Held from the next frame on; GetButtonDown is true on that first frame only.
		public static void SetButton(string buttonName, bool held)
		{
			if (!held) _held.Remove(buttonName);
			else if (!_held.ContainsKey(buttonName)) _held[buttonName] = Time.frameCount + 1;
		}

		public static bool GetButtonDown(string buttonName) => _held.TryGetValue(buttonName, out int frame) && frame == Time.frameCount;

		public static bool GetButton(string buttonName) => _held.TryGetValue(buttonName, out int frame) && frame <= Time.frameCount;

		// The axis keeps the value until it is set again (the scroll wheel: "Mouse ScrollWheel").
		public static void SetAxis(string axisName, float value) => _axes[axisName] = value;

		public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0f;

		// The fingers on the screen by index (none: all lifted); on the next frame each finger that was already down
		// reports its move.
		public static void SetTouches(params Vector2[] positions)
		{
			_lastTouches = _touches;
			_touches = positions;
			_touchesFrame = Time.frameCount + 1;
		}

		public static int touchCount => _touches.Length;

		public static Touch GetTouch(int index) => new Touch { position = _touches[index],
			deltaPosition = Time.frameCount == _touchesFrame && index < _lastTouches.Length ? _touches[index] - _lastTouches[index] : Vector2.zero };
	}
}
