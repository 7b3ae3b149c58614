using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void BundlesLoaderLoadsTheLaunchScene()
	{
		SystemInfo.systemMemorySize = 1024;
		EngineLoop.scenes = new Dictionary<string, Type[]> { { "LaunchGameScene", new[] { typeof(ShowLogoLogic) } } };
		new GameObject("BundlesLoader").AddComponent<BundlesLoader>();
		Frames(3);
		Assert.Equal("LaunchGameScene", ApplicationWrapper.loadedLevelName);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(ShowLogoLogic)));
	}
}
