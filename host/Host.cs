// The start: does the part of the Unity player that the game's scripts expect, then runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

static class Host
{
	// Scene name -> the game's logic classes at the scene's root (scenes themselves are not shipped).
	static readonly Dictionary<string, string[]> SceneRoots = new Dictionary<string, string[]>
	{
		{ "LaunchGameScene", new[] { "ShowLogoLogic" } },
		{ "ConnectionScene", new[] { "ConnectionLogic" } },
		{ "DailyRewardScene", new[] { "DailyRewardLogic" } },
		{ "Lobby", new[] { "LobbyLogic", "LobbyUI" } },
		{ "LoadingScreen", new[] { "SceneLoaderLogic" } },
		{ "PvpLoadingScreen", new[] { "SceneLoaderLogic" } },
	};

	static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
		var game = typeof(ApplicationWrapper).Assembly;
		EngineLoop.dataFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
		Directory.CreateDirectory(Application.persistentDataPath);
		// Unity keeps the prefs apart from the persistent data folder.
		EngineLoop.prefsFolder = Path.Combine(AppContext.BaseDirectory, "prefs");
		// No HD asset bundles ship with the scripts, so the player presents a standard-assets device.
		SystemInfo.systemMemorySize = 1024;
		Constants.IS_OFFLINE_BUILD = true;

		foreach (var path in ApplicationWrapper.Scenes.Where(p => p.Contains("/Levels")))
			SceneRoots[Path.GetFileNameWithoutExtension(path)] = new[] { "GameLogic" };
		EngineLoop.scenes = new Dictionary<string, Type[]>();
		foreach (var scene in SceneRoots)
			EngineLoop.scenes[scene.Key] = scene.Value.Select(n => game.GetType(n)).Where(t => t != null).ToArray();

		// Ctrl+C stops the run as the player's quit does.
		bool quit = false;
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit = true; };
		new GameObject("BundlesLoader").AddComponent<BundlesLoader>();
		int ran = 0;
		for (; ran < frames && !quit; ran++)
			EngineLoop.RunFrame();
		EngineLoop.Quit();
		Debug.Log("Ran " + ran + " frames; scene: " + Application.loadedLevelName);
		return 0;
	}
}
