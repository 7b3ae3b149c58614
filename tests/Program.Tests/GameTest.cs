using System;
using System.IO;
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
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.RunFrame();
	}
}
