// The engine stand-in's own frame driver and object registry (not Unity API; stands in for Unity's player loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static string dataFolder;
		public static string prefsFolder = Directory.GetCurrentDirectory();
		public static Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Load> loads = new List<Load>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static bool paused;

		internal class Invocation { public MonoBehaviour owner; public string method; public float time; }
		class Load { public string name; public bool additive; public AsyncOperation op; }

		public static void RunFrame(float deltaTime = 1f / 30f)
		{
			if (paused) return;
			Time.Advance(deltaTime);
			foreach (var mb in behaviours.ToArray())
				if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start"); }
			Send("Update");
			TickCoroutines(false);
			foreach (var inv in invokes.ToArray())
				if (inv.time <= Time.time && invokes.Remove(inv) && !inv.owner.destroyed && !Call(inv.owner, inv.method))
					Debug.LogError("Invoke: no method " + inv.owner.GetType().Name + "." + inv.method);
			Send("LateUpdate");
			TickCoroutines(true);
			// Objects whose Destroy falls due go only after the end-of-frame coroutines, so those
			// coroutines still see them, whereas Unity removes them before rendering, ahead of
			// WaitForEndOfFrame.
			for (int i = 0; i < destroys.Count; i++)
				if (destroys[i].Value <= Time.time) { var o = destroys[i].Key; destroys.RemoveAt(i--); DestroyNow(o); }
			while (loads.Count > 0) { var l = loads[0]; loads.RemoveAt(0); LoadLevel(l); }
		}

		public static void Reset()
		{
			for (int pass = 0; pass < 3 && objects.Count > 0; pass++)
				foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); loads.Clear();
			paused = false;
			PlayerPrefs.Forget();
			Time.Restart();
			Application.loadedLevelName = "";
		}

		// The player's quit: OnApplicationQuit to the behaviours, then the prefs are saved.
		public static void Quit()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		public static void Broadcast(string message, object arg = null)
		{
			foreach (var mb in behaviours.ToArray())
				if (!mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message, arg);
		}

		// The player going to the background (true) and back (false): OnApplicationPause to the behaviours; no frames run
		// meanwhile.
		public static void Pause(bool pause)
		{
			paused = pause;
			Broadcast("OnApplicationPause", pause);
		}

		static void Send(string message)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, message);
		}

		static void TickCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
				if (c.owner.destroyed) c.done = true; else c.Tick(endOfFrame);
			coroutines.RemoveAll(c => c.done);
		}

		internal static void Register(GameObject go)
		{
			go.live = true;
			objects.Add(go);
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArg = false)
		{
			if (methods.TryGetValue((type, name, withArg), out var m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = mi.GetParameters().Length;
					if (mi.Name == name && (n == 0 || n == 1 && withArg) && (m == null || n > m.GetParameters().Length)) m = mi;
				}
			return methods[(type, name, withArg)] = m;
		}

		internal static bool Call(MonoBehaviour mb, string name, object arg = null)
		{
			var m = FindMethod(mb.GetType(), name, arg != null);
			if (m == null) return false;
			try
			{
				if (m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null) is IEnumerator e) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine on inactive object " + mb.name);
				return null;
			}
			var c = new Coroutine(mb, routine, methodName);
			coroutines.Add(c);
			c.Step(false);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
		{
			foreach (var c in coroutines) if (c.owner == (object)mb && (match == null || match(c))) c.done = true;
		}

		internal static void Refresh(GameObject go)
		{
			if (!go.live || go.destroyed) return;
			foreach (var c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed || mb.gameObject != go) continue;
				if (go.activeInHierarchy && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
				if (!go.activeInHierarchy) StopCoroutines(mb, null);
				bool want = mb.isActiveAndEnabled && !mb.destroyed;
				if (want != mb.enabledCalled) { mb.enabledCalled = want; Call(mb, want ? "OnEnable" : "OnDisable"); }
			}
			foreach (var t in go.transform.children.ToArray()) Refresh(t.gameObject);
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (var go in objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (var c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (obj == null) return;
			destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				Dispose(go);
				go.transform.Detach();
			}
			else if (obj is Transform) Debug.LogError("Destroy: a Transform goes only with its GameObject");
			else if (obj is Component c)
			{
				Dispose(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void Dispose(GameObject go)
		{
			foreach (var t in go.transform.children.ToArray()) Dispose(t.gameObject);
			foreach (var c in go.components.ToArray()) Dispose(c);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void Dispose(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
				StopCoroutines(mb, null);
				invokes.RemoveAll(i => i.owner == (object)mb);
				if (mb.awoken) Call(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		internal static AsyncOperation RequestLoad(string name, bool additive)
		{
			if (scenes == null || !scenes.ContainsKey(name))
			{
				Debug.LogError("LoadLevel: no scene named " + name);
				return null;
			}
			var op = new AsyncOperation();
			loads.Add(new Load { name = name, additive = additive, op = op });
			return op;
		}

		static void LoadLevel(Load l)
		{
			if (!scenes.TryGetValue(l.name, out var types)) return;
			// The level index passed to OnLevelWasLoaded is the name's position in scenes.Keys,
			// whereas Unity passes the scene's build index.
			int index = new List<string>(scenes.Keys).IndexOf(l.name);
			if (!l.additive)
			{
				foreach (var go in objects.ToArray())
					if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
				Application.loadedLevelName = l.name;
			}
			// A scene here is only a list of script types, and each type gets a new root
			// GameObject named after it, whereas Unity builds the objects saved in the scene.
			foreach (var type in types) new GameObject(type.Name).AddComponent(type);
			l.op.isDone = true;
			Broadcast("OnLevelWasLoaded", index);
		}
	}
}
