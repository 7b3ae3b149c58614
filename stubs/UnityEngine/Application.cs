// Stand-in for UnityEngine's Application (plain replacement written from the game's callers).
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// systemLanguage always reports English, and OpenURL only logs the address instead of opening
	/// it.
	/// </summary>
	public enum SystemLanguage { Chinese, English, French, German, Italian, Japanese, Korean, Russian, Spanish, Unknown }

	public static class Application
	{
		public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();
		public static string streamingAssetsPath => Path.Combine(EngineLoop.dataFolder ?? "", "StreamingAssets");
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static string loadedLevelName { get; internal set; } = "";

		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void LoadLevel(string name) => EngineLoop.RequestLoad(name, false);
		public static AsyncOperation LoadLevelAsync(string levelName) => EngineLoop.RequestLoad(levelName, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => EngineLoop.RequestLoad(levelName, true);
	}
}
