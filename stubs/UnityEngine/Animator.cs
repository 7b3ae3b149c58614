// Stand-in for UnityEngine's Animator (Mecanim) and its helper types (plain replacement written from the game's callers; parameters kept, no state machine runs).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Parameters are only stored and no state machine runs: Play records just the state hash and
	/// start time, the next state is always empty, IsInTransition is always false and SetFloat
	/// values cannot be read back.
	/// </summary>
	public enum AnimatorCullingMode { AlwaysAnimate, BasedOnRenderers }

	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		public int nameHash { get; internal set; }
		public int tagHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> _params = new Dictionary<int, object>();
		AnimatorStateInfo _state;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public float speed { get; set; } = 1f;
		public int layerCount => runtimeAnimatorController != null ? 1 : 0;

		// FNV-1a: stable across runs, like Unity's name hashes.
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			return (int)h;
		}

		T Get<T>(int id) => _params.TryGetValue(id, out object v) && v is T t ? t : default(T);

		public void SetBool(int id, bool value) => _params[id] = value;
		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public bool GetBool(int id) => Get<bool>(id);
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public void SetInteger(int id, int value) => _params[id] = value;
		public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
		public int GetInteger(int id) => Get<int>(id);
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public void SetFloat(int id, float value) => _params[id] = value;
		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			_state.nameHash = stateNameHash;
			_state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _state;
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
		public bool IsInTransition(int layerIndex) => false;
	}
}
