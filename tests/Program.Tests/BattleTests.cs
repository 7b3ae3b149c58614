using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroVan;
using SelroVan.GameData;
using UnityEngine;
using Xunit;

// Issue 4: the battle jobs played offline on the shipped missions, through GameLogic, GameUI and ServerRequest's local game.
public class BattleTests : GameTest
{
	// The level scene's objects that the editor would hold: the map's cells, the player spawner with its unit
	// prefabs, the level's own units, the camera and the battle UI, each public reference given a plain object.
	public class LevelScene : MonoBehaviour
	{
		static readonly int[] Squad = { 1, 2, 3, 11, 12, 13, 14, 15 };
		static GameUI ui;

		void Awake()
		{
			var root = new GameObject("Scene");
			root.SetActive(false);
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			var map = Add<CellMap>(root, "CellMap");
			map.cellNumX = map.cellNumZ = 8;
			var cells = new Cell[8, 8];
			for (int i = 0; i < 8; i++)
				for (int j = 0; j < 8; j++)
				{
					cells[i, j] = Add<Cell>(map.gameObject, "Cell");
					cells[i, j].i = i;
					cells[i, j].j = j;
					cells[i, j].transform.position = new Vector3(i * 2f, 0f, j * 2f);
				}
			var spawner = Add<Spawner>(root, "PlayerSpawner");
			spawner.spawnPlayer = true;
			spawner.questObjectId = 1;
			spawner.spawnCells = Enumerable.Range(0, 6).Select(k => new Spawner.SpawnCell { cell = cells[2 + k % 3, k / 3] }).ToArray();
			spawner.spawnUnits = Squad.Select(id => new Spawner.SpawnUnit((UnitsTypes.DataType)id, MakeUnit(prefabs, "Unit" + id))).ToArray();
			var level = new LevelData(ServerRequest.account, ServerRequest.missionData);
			level.SetTeamsHumanity(new Dictionary<int, bool> { { 0, true }, { 1, false } });
			level.Init(Utils.LoadBinary("/Export/" + Application.loadedLevelName));
			foreach (ServerUnit unit in level.units)
				MakeUnit(root, "LevelUnit" + unit.id);
			Add<UICamera>(root, "UICamera");
			var camera = Add<CameraMovement>(root, "Camera");
			Wire(camera, camera.gameObject, prefabs, 0);
			ui = Add<GameUI>(root, "GameUI");
			Wire(ui, ui.gameObject, prefabs, 0);
			ui.missinObjectives.gameObject.SetActive(false);
			root.SetActive(true);
		}

		static Unit MakeUnit(GameObject parent, string name)
		{
			var unit = Add<Unit>(parent, name);
			unit.gameObject.AddComponent<Health>();
			return unit;
		}

		static T Add<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go.AddComponent<T>();
		}

		// Children that the UI code looks up by name.
		static readonly Dictionary<string, string[]> Named = new Dictionary<string, string[]> {
			{ "bigHeader", new[] { "LabelType", "LabelEffort" } }, { "normalHeader", new[] { "LabelType", "LabelEffort" } },
			{ "victoryDialog", new[] { "OkButton", "RestartButton" } }, { "menuDialog", new[] { "ButtonLobby", "ButtonRestart" } } };

		static void Wire(object target, GameObject owner, GameObject prefabs, int depth)
		{
			foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				object v = f.GetValue(target);
				if (v is UnityEngine.Object o ? o != null : v != null && !(v is Array a && a.Length == 0))
					continue;
				Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				if (t == typeof(GameUI) || t == target.GetType())
				{
					f.SetValue(target, t == typeof(GameUI) ? ui : null);
					continue;
				}
				var parent = f.Name.EndsWith("Prefab") ? prefabs : owner;
				object made = null;
				if (t == typeof(GameObject) || t == typeof(Transform))
				{
					var go = new GameObject(f.Name);
					go.transform.parent = parent.transform;
					foreach (string name in Named.TryGetValue(f.Name, out var names) ? names : new string[0])
						Add<UILabel>(go, name);
					made = t == typeof(GameObject) ? (object)go : go.transform;
				}
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth < 5)
				{
					var child = Add<Component>(parent, f.Name, t);
					Wire(child, child.gameObject, prefabs, depth + 1);
					made = child;
				}
				else if (t.IsClass && t.IsSerializable && t.Namespace == null && t.GetConstructor(Type.EmptyTypes) != null && depth < 5)
				{
					made = Activator.CreateInstance(t);
					Wire(made, owner, prefabs, depth + 1);
				}
				if (made != null && f.FieldType.IsArray)
				{
					var array = Array.CreateInstance(t, 1);
					array.SetValue(made, 0);
					made = array;
				}
				if (made != null)
					f.SetValue(target, made);
			}
		}

		static T Add<T>(GameObject parent, string name, Type type) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return (T)go.AddComponent(type);
		}
	}

	public BattleTests()
	{
		Constants.IS_OFFLINE_BUILD = true;
		ServerRequest.isOfflinePlay = true;
		ServerRequest.isTutorial = ServerRequest.isPvp = ServerRequest.isPlayingFromLobby = false;
		ServerRequest.SetOneTimeResponseListener(null);
		((IList)typeof(ServerRequest).GetField("_delayedRequests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		GameLogic.savedGame = null;
		GameDataManager.CheckDataIsLoaded();
	}

	static GameLogic Play(string scene, int missionId)
	{
		ServerRequest.account = Utils.LoadAccount();
		ServerRequest.missionData = MissionsDB.Get(missionId);
		EngineLoop.scenes = new Dictionary<string, Type[]> {
			{ scene, new[] { typeof(LevelScene), typeof(GameLogic) } }, { "LoadingScreen", new[] { typeof(SceneLoaderLogic) } } };
		Application.LoadLevel(scene);
		Frames(1);
		return GameLogic.Instance();
	}

	[Fact]
	public void Probe()
	{
		var log = new StringWriter();
		AppDomain.CurrentDomain.FirstChanceException += (o, e) => { if (!(e.Exception is TargetInvocationException)) log.WriteLine("FIRST: " + e.Exception.GetType().Name + " " + e.Exception.Message + "\n" + new System.Diagnostics.StackTrace(1, true).ToString().Split('\n').Take(8).Aggregate((x, y) => x + "\n" + y)); };
		var old = Console.Out;
		Console.SetOut(log);
		try
		{
			var game = Play("0_01_jungle", 1);
			Frames(100);
			File.WriteAllText("/tmp/t-battle-jobs/log.txt", log.ToString());
			Assert.NotNull(game.GetCurrentUnit());
		}
		finally { Console.SetOut(old); File.WriteAllText("/tmp/t-battle-jobs/log.txt", log.ToString()); }
	}
}
