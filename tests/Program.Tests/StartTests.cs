using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	// The launch scene's version wipe keeps the prefs, and the quit saves them, for the next start.
	[Fact]
	public void BundlesLoaderLoadsTheLaunchSceneWhosePrefsOutliveTheWipeAndTheQuit()
	{
		SystemInfo.systemMemorySize = 1024;
		EngineLoop.scenes = new Dictionary<string, Type[]> { { "LaunchGameScene", new[] { typeof(ShowLogoLogic) } } };
		new GameObject("BundlesLoader").AddComponent<BundlesLoader>();
		Frames(3);
		Assert.Equal("LaunchGameScene", ApplicationWrapper.loadedLevelName);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(ShowLogoLogic)));
		// Stopped without a quit, then started again and quit.
		EngineLoop.Reset();
		Assert.Equal("1.1.2", PlayerPrefs.GetString("build_version"));
		new GameObject("BundlesLoader").AddComponent<BundlesLoader>();
		Frames(3);
		EngineLoop.Quit();
		EngineLoop.Reset();
		Assert.Equal(1, PlayerPrefs.GetInt("first_app_launch"));
	}
}
