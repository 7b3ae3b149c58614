// Stand-in for UnityEngine's legacy Animation and its helper types (plain replacement written from the game's callers; a clip "plays" for its length in game time).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, nothing is sampled onto transforms and normalizedTime never advances; a state
	/// counts as playing while enabled and either looping, ping-ponging or still inside its clip
	/// length in Time.time.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend, Additive }

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class AnimationState
	{
		internal float start;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float normalizedTime { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public float length => clip != null ? clip.length : 0f;
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> _states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public AnimationState this[string name] => _states.Find(s => s.name == name);

		public bool isPlaying => _states.Exists(s => s.enabled && (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || Time.time - s.start < s.length));

		public AnimationClip GetClip(string name) => this[name]?.clip;
		public int GetClipCount() => _states.Count;

		public bool Play() => clip != null && Play(_states.Find(s => s.clip == clip)?.name);

		public bool Play(string animation)
		{
			AnimationState state = animation == null ? null : this[animation];
			if (state == null) return false;
			Stop();
			state.enabled = true;
			state.weight = 1f;
			state.normalizedTime = 0f;
			state.start = Time.time;
			return true;
		}

		public void Stop() { foreach (AnimationState s in _states) s.enabled = false; }

		public IEnumerator GetEnumerator() => _states.GetEnumerator();
	}
}
