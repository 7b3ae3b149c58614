/*
 * Routes scene loading through one place so that, on devices with enough memory, each requested
 * scene name gets an "_hd" suffix before Unity loads it, and the suffix is stripped again when the
 * loaded scene's name is read. It also offers a screen-size test with a matching UI scale. The
 * length of the Scenes list sets how many level bundles BundlesLoader fetches.
 */
using UnityEngine;

public static class ApplicationWrapper {
	public static string[] Scenes = {
		"Assets/Scenes/LaunchGameScene.unity",
		"Assets/Scenes/ConnectionScene.unity",
		"Assets/Scenes/DailyRewardScene.unity",
		"Assets/Scenes/Lobby.unity",
		"Assets/Scenes/Lobby_0.unity",
		"Assets/Scenes/Lobby_1.unity",
		"Assets/Scenes/LoadingScreen.unity",
		"Assets/Scenes/PvpLoadingScreen.unity",
		"Assets/Scenes/Levels/0_01_jungle.unity",
		"Assets/Scenes/Levels/1_01_jungle.unity",
		"Assets/Scenes/Levels/1_02_jungle.unity",
		"Assets/Scenes/Levels/1_03_jungle.unity",
		"Assets/Scenes/Levels/1_04_jungle.unity",
		"Assets/Scenes/Levels/1_05_temple.unity",
		"Assets/Scenes/Levels/1_06_temple.unity",
		"Assets/Scenes/Levels/2_01_wasteland.unity",
		"Assets/Scenes/Levels/2_02_wasteland.unity",
		"Assets/Scenes/Levels/2_03_temple.unity",
		"Assets/Scenes/Levels/2_04_wasteland.unity",
		"Assets/Scenes/Levels/2_05_wasteland.unity",
		"Assets/Scenes/Levels/2_06_wasteland.unity",
		"Assets/Scenes/Levels/3_01_volcano.unity",
		"Assets/Scenes/Levels/3_02_volcano.unity",
		"Assets/Scenes/Levels/3_03_volcano.unity",
		"Assets/Scenes/Levels/3_04_volcano.unity",
		"Assets/Scenes/Levels/3_05_volcano.unity",
		"Assets/Scenes/Levels/3_06_temple.unity",
		"Assets/Scenes/Levels/3_07_temple.unity",
		"Assets/Scenes/Levels_PvP/Level_pvp_02.unity"
	};

	public static bool HDAssets {
		get {
			// True only when SystemInfo.systemMemorySize reports more than 1536, so a device
			// reporting exactly 1536 gets the standard assets.
			if(SystemInfo.systemMemorySize <= 1536)
				return false;
			return true;
		}
	}

	public static bool IsSmallScreen {
		get {
			// The pixel diagonal divided by dpi gives the diagonal in inches. For example,
			// 1920x1080 at 440 dpi is about 2203 / 440 ≈ 5.0, which counts as small.
			float width = (float)System.Math.Sqrt(Screen.width*Screen.width + Screen.height*Screen.height);
			
			// If dpi reports 0, the float division yields infinity and the screen counts as not
			// small.
			float id = width/Screen.dpi;

			return id <= 6;
		}
	}

	private static Vector3 _smallScreenScale = new Vector3(1.2f, 1.2f, 1.2f);
	public static Vector3 SmallScreenScale {
		get { return _smallScreenScale; }
	}

	public static void LoadLevel(string name) {
		Application.LoadLevel( _getLevelName(name) );
	}

	public static AsyncOperation LoadLevelAsync(string name) {
		return Application.LoadLevelAsync( _getLevelName(name) );
	}

	public static AsyncOperation LoadLevelAdditiveAsync(string name) {
		return Application.LoadLevelAdditiveAsync( _getLevelName(name) );
	}

	public static string loadedLevelName {
		get {
			var result = Application.loadedLevelName;
			// The suffix is removed only while HDAssets is true, which mirrors _getLevelName; for
			// example, "Lobby_hd" becomes "Lobby".
			if ( HDAssets && result.EndsWith("_hd") ) {
				result = result.Substring( 0, result.Length-3 );
			}
			return result;
		}
	}

	private static string _getLevelName(string name) {
		return name + ( HDAssets ? "_hd" : string.Empty );
	}
}
