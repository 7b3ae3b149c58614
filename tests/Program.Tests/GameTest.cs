using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine, the shipped data and an empty persistent folder and prefs.
public abstract class GameTest
{
	protected GameTest()
	{
		EngineLoop.Reset();
		EngineLoop.dataFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		Application.persistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
		EngineLoop.prefsFolder = Directory.CreateTempSubdirectory("prefs").FullName;
		// A new process has no listener yet; the last test's scene is gone with its GameLogic.
		ServerRequest.SetPhotonListener(null);
	}

	// ServerRequest's queue of offline requests, waiting for LocalUpdate.
	protected static IList DelayedRequests()
	{
		return (IList)typeof(ServerRequest).GetField("_delayedRequests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.RunFrame();
	}
}
