// Stand-in for UnityEngine's Input (plain replacement written from the game's callers): no device; a test moves the pointer and holds buttons.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Dictionary<string, int> _held = new Dictionary<string, int>();

		public static Vector3 mousePosition { get; set; }

		// Held from the next frame on; GetButtonDown is true on that first frame only.
		public static void SetButton(string buttonName, bool held)
		{
			if (!held) _held.Remove(buttonName);
			else if (!_held.ContainsKey(buttonName)) _held[buttonName] = Time.frameCount + 1;
		}

		public static bool GetButtonDown(string buttonName) => _held.TryGetValue(buttonName, out int frame) && frame == Time.frameCount;

		public static bool GetButton(string buttonName) => _held.TryGetValue(buttonName, out int frame) && frame <= Time.frameCount;
	}
}
