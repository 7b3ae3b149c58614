// Stand-in for UnityEngine's PlayerPrefs (plain replacement written from the game's callers): kept in memory, Save() writes PlayerPrefs.txt in EngineLoop.prefsFolder (apart from persistentDataPath, as Unity keeps them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Only int and string values are kept; Unity's PlayerPrefs also stores floats through SetFloat
	/// and GetFloat and has DeleteKey and DeleteAll, which this stub lacks.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath => Path.Combine(EngineLoop.prefsFolder, "PlayerPrefs.txt");

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
						prefs[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				return prefs;
			}
		}

		internal static void Forget() => prefs = null;

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void SetInt(string key, int value) => Prefs[key] = value;
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static void SetString(string key, string value) => Prefs[key] = value ?? "";
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Prefs)
				sb.Append(kv.Value is int ? "i" : "s").Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).Append('\n');
			Directory.CreateDirectory(EngineLoop.prefsFolder);
			File.WriteAllText(FilePath, sb.ToString());
		}
	}
}
