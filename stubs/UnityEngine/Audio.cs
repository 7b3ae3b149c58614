// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (values kept, no sound; a clip "plays" for its length in game time).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool _playing;
		float _start;

		public AudioClip clip;
		public float volume = 1f, pitch = 1f, minDistance = 1f;
		public bool loop;

		public bool isPlaying => _playing && clip != null && (loop || Time.time - _start < clip.length);

		public void Play() { _playing = true; _start = Time.time; }
		public void Stop() { _playing = false; }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}
