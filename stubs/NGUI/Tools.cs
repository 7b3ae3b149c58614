// Stand-in for NGUI's statics and small components (UICamera, NGUITools, NGUIMath, NGUIText, RealTime, Localization, UIButtonMessage, UIPlaySound; plain replacement written from the game's callers).
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public delegate void OnScreenResize();

	public static GameObject genericEventHandler, fixedInputHandler, lastObjectThatReceivedMessage;
	public static OnScreenResize onScreenResize;

	// Delivers an input event by code (there is no pointer here): the object gets the message, and so does genericEventHandler.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null) return;
		lastObjectThatReceivedMessage = go;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}

public static class NGUITools
{
	public static bool GetActive(Behaviour mb) => mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;
	public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
	public static AudioSource PlaySound(AudioClip clip, float volume = 1f, float pitch = 1f) => null;

	public static T FindInParents<T>(GameObject go) where T : Component => go == null ? null : FindInParents<T>(go.transform);

	public static T FindInParents<T>(Transform t) where T : Component
	{
		for (; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}
}

public static class NGUIMath
{
	// Bounds of every widget under content, in relativeTo's local space (content's own point when it holds none).
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
			foreach (Vector3 wc in w.worldCorners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(wc);
				min = any ? Vector3.Min(min, p) : p;
				max = any ? Vector3.Max(max, p) : p;
				any = true;
			}
		if (!any) min = max = relativeTo.InverseTransformPoint(content.position);
		return new Bounds((min + max) * 0.5f, max - min);
	}
}

public static class NGUIText
{
	public static string EncodeColor(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);
	static string Hex(float f) => Mathf.RoundToInt(Mathf.Clamp01(f) * 255f).ToString("X2");
}

// NGUI's unscaled clock: the change of Time.realtimeSinceStartup over the last frame.
public static class RealTime
{
	static int mFrame = -1;
	static float mLast, mDelta;

	public static float deltaTime
	{
		get
		{
			int f = Time.frameCount;
			if (f != mFrame)
			{
				float now = Time.realtimeSinceStartup;
				mDelta = f == mFrame + 1 && now >= mLast ? now - mLast : Time.deltaTime;
				mFrame = f;
				mLast = now;
			}
			return mDelta;
		}
	}
}

public static class Localization
{
	static Dictionary<string, string> mTable = new Dictionary<string, string>();
	static string mLanguage = "";

	public static string language
	{
		get => mLanguage;
		set
		{
			mLanguage = value ?? "";
			mTable = Load(mLanguage);
			foreach (Object o in Object.FindObjectsOfType(typeof(UILocalize))) ((UILocalize)o).OnLocalize();
		}
	}

	// The language's column of Resources' "Localization" table: a CSV whose first row is KEY and one column per language.
	static Dictionary<string, string> Load(string languageName)
	{
		var table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Localization") as TextAsset;
		if (asset == null) return table;
		var reader = new StringReader(Encoding.UTF8.GetString(asset.bytes));
		int column = ReadCSV(reader).IndexOf(languageName);
		for (List<string> row; column > 0 && (row = ReadCSV(reader)) != null;)
			if (column < row.Count) table[row[0]] = row[column];
		return table;
	}

	// One CSV row: fields split by commas; a quoted field may hold commas and "" for a quote.
	static List<string> ReadCSV(TextReader reader)
	{
		if (reader.Peek() < 0) return null;
		var fields = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int c; (c = reader.Read()) >= 0 && (quoted || c != '\n');)
		{
			if (c == '"' && quoted && reader.Peek() == '"') field.Append((char)reader.Read());
			else if (c == '"') quoted = !quoted;
			else if (c == ',' && !quoted) { fields.Add(field.ToString()); field.Clear(); }
			else if (c != '\r') field.Append((char)c);
		}
		fields.Add(field.ToString());
		return fields;
	}

	public static bool Exists(string key) => key != null && mTable.ContainsKey(key);
	public static string Get(string key) => key != null && mTable.TryGetValue(key, out string v) ? v : key;
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick() { if (enabled) Send(); }

	public void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public bool switchSounds;

	public void Play() { if (enabled) NGUITools.PlaySound(audioClip); }
}
