// Stand-in for UnityEngine's Random (plain replacement written from the game's callers).
namespace UnityEngine
{
	public static class Random
	{
		/// <summary>
		/// No seed can be set, unlike Unity's Random.InitState.
		/// </summary>
		static System.Random _rnd = new System.Random();

		public static float value => (float)(_rnd.Next() / (double)(int.MaxValue - 1));

		public static int Range(int min, int max) => max > min ? _rnd.Next(min, max) : min;
		public static float Range(float min, float max) => min + value * (max - min);

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
