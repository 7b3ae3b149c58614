// Stand-in for UnityEngine's Screen (plain replacement written from the game's callers): a fixed 1280x720 window.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
		public static float dpi => 96f;
	}
}
