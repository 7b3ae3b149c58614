// Stand-in for Stan's Assets Mobile Native Pop Ups rate-us dialog and its event dispatcher (plain replacement written from the game's callers): no native popup here.
using System.Collections.Generic;

public enum MNDialogResult { RATED, REMIND, DECLINED }

public class CEvent
{
	public readonly string name;
	public readonly object data;

	public CEvent(string name, object data)
	{
		this.name = name;
		this.data = data;
	}
}

public delegate void DataEventHandlerFunction(CEvent e);

public class EventDispatcherBase
{
	readonly Dictionary<string, List<DataEventHandlerFunction>> listeners = new Dictionary<string, List<DataEventHandlerFunction>>();

	public void addEventListener(string eventName, DataEventHandlerFunction handler)
	{
		if (!listeners.TryGetValue(eventName, out var list))
			listeners[eventName] = list = new List<DataEventHandlerFunction>();
		list.Add(handler);
	}

}

public class MobileNativeRateUs : EventDispatcherBase
{
	public readonly string title, message;
	public string appleId, androidAppUrl;

	public MobileNativeRateUs(string title, string message, string rate, string remind, string declined)
	{
		this.title = title;
		this.message = message;
	}

	public void SetAppleId(string id)
	{
		appleId = id;
	}

	public void SetAndroidAppUrl(string url)
	{
		androidAppUrl = url;
	}

	/// <summary>
	/// This only logs. The plugin opens a native rate dialog and reports the pressed button to
	/// listeners, which are never called here.
	/// </summary>
	public void Start()
	{
		UnityEngine.Debug.Log("MobileNativeRateUs: no native popup here: " + title);
	}
}
