// Stand-in for UnityEngine's Object (plain replacement written from the game's callers).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = Interlocked.Increment(ref lastId);
		string _name = "";
		internal bool destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }
		public int GetInstanceID() => id;

		static bool IsNull(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

		static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (IsNull(original)) throw new ArgumentException("Instantiate: the original is null");
			if (original is GameObject go) return GameObject.CloneTree(go, pos, rot);
			if (original is Component c)
			{
				int i = c.gameObject.components.IndexOf(c);
				return GameObject.CloneTree(c.gameObject, pos, rot).components[i];
			}
			// Any other Object, such as a ScriptableObject, is copied field by field with
			// MemberwiseClone, so its arrays, lists and other references stay shared with the
			// original, whereas Unity's Instantiate copies its serialized data.
			Object copy = (Object)original.MemberwiseClone();
			copy.id = Interlocked.Increment(ref lastId);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static void Destroy(Object obj, float t = 0f) => EngineLoop.DestroyLater(obj, t);
		public static void DestroyObject(Object obj, float t = 0f) => EngineLoop.DestroyLater(obj, t);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => EngineLoop.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineLoop.FindAll(type)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>(EngineLoop.FindAll(type));
			var arr = (Object[])Array.CreateInstance(type, list.Count);
			list.CopyTo(arr);
			return arr;
		}
	}

	public class ScriptableObject : Object
	{
	}
}
