// Stand-in for UnityEngine's GameObject (plain replacement written from the game's callers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad, live;
		bool active = true;
		readonly Transform _transform;

		public int layer;
		/// <summary>
		/// Any string can be set as the tag and any int as the layer here, whereas Unity rejects a
		/// tag that is not defined and a layer outside 0..31.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		GameObject(string name, bool register)
		{
			this.name = name;
			_transform = new Transform();
			Attach(_transform);
			if (register) EngineLoop.Register(this);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			EngineLoop.Refresh(this);
		}

		public bool CompareTag(string t) => tag == t;

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var f in req.GetType().GetFields())
					if (f.GetValue(req) is Type t && GetComponent(t) == null) AddComponent(t);
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) SerializedDefaults(c);
			Attach(c);
			EngineLoop.Refresh(this);
			return c;
		}

		// As Unity's serializer does for a script: its serialized arrays, lists and strings are never null.
		static void SerializedDefaults(Component c)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(c, "");
					else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
				}
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			var all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
			foreach (Transform child in go._transform.children.ToArray()) Collect(child.gameObject, includeInactive, list);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeInHierarchy) return;
			bool found = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
					found |= EngineLoop.Call(mb, methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage: nothing on " + name + " takes " + methodName);
		}

		public static GameObject Find(string name)
		{
			// Only the whole name is matched here, whereas Unity's Find also takes a path of names
			// split by '/'.
			foreach (var go in EngineLoop.objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public Renderer renderer => GetComponent<Renderer>();
		public Animation animation => GetComponent<Animation>();
		public Camera camera => GetComponent<Camera>();
		public Collider collider => GetComponent<Collider>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

		internal static GameObject CloneTree(GameObject src, Vector3? pos, Quaternion? rot)
		{
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Copy(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			if (pos.HasValue) root._transform.position = pos.Value;
			if (rot.HasValue) root._transform.rotation = rot.Value;
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			foreach (var o in map.Values) if (o is GameObject g) EngineLoop.Register(g);
			EngineLoop.Refresh(root);
			return root;
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, active = src.active };
			map[src] = go;
			map[src._transform] = go._transform;
			var st = src._transform;
			go._transform.SetParent(parent, false);
			go._transform.localPosition = st.localPosition;
			go._transform.localRotation = st.localRotation;
			go._transform.localScale = st.localScale;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)nc).SetEnabledQuiet(b.enabled);
				go.Attach(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (var child in st.children) if (!child.gameObject.destroyed) Copy(child.gameObject, go._transform, map, pairs);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			// Every instance field is copied here, private and NonSerialized ones included, except
			// delegates and non-List collections the new instance already holds, whereas Unity's
			// Instantiate copies only serialized fields.
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object v = f.GetValue(src);
					if (v is ICollection && !(v is Array) && !IsList(v) && f.GetValue(dst) != null) continue;
					f.SetValue(dst, CopyValue(v, map));
				}
		}

		// As Unity copies a value into the clone: a reference into the cloned hierarchy goes to its clone, and arrays,
		// lists and serializable classes outside .NET's own (NGUI's EventDelegate among them) are copied, not shared.
		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return Remap(o, map);
			if (v is Array a)
			{
				var na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(na.GetValue(i), map), i);
				return na;
			}
			if (IsList(v))
			{
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in (IList)v) nl.Add(CopyValue(e, map));
				return nl;
			}
			Type t = v?.GetType();
			if (t == null || !t.IsClass || !t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate || (t.Namespace ?? "").StartsWith("System")) return v;
			object copy = RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, map);
			return copy;
		}

		static bool IsList(object v) => v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>);

		static Object Remap(Object o, Dictionary<Object, Object> map) => map.TryGetValue(o, out var n) ? n : o;
	}
}
