// Stand-in for UnityEngine's Resources, TextAsset, AssetBundle and Caching (plain replacement written from the game's callers).
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; internal set; }
	}

	public class AssetBundle : Object
	{
	}

	public static class Resources
	{
		/// <summary>
		/// Only .bytes and .csv files load, as TextAssets; Unity's Load returns any asset type.
		/// </summary>
		public static Object Load(string path)
		{
			foreach (string extension in new[] { ".bytes", ".csv" })
			{
				string file = Path.Combine(EngineLoop.dataFolder ?? "", path + extension);
				if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
			}
			return null;
		}

		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	public static class Caching
	{
		public static bool CleanCache() => true;
	}
}
