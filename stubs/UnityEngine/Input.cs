// Stand-in for UnityEngine's Input (plain replacement written from the game's callers): no input device.
namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition => Vector3.zero;
		public static bool GetButtonDown(string buttonName) => false;
	}
}
