using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The device facts the game asks for: the internet status (checked by loading a page through WWW),
/// a high-DPI screen and a small screen that needs a bigger UI.
/// </summary>
public static class DeviceInfo
{
	public enum InternetStatus
	{
		NoInternet,
		InternetByWiFi,
		InternetByCellular
	}

	const string CHECK_URL = "http://connectivity-check.example";

	public static bool deviceWakeupFromSleep;
	public static InternetStatus currentInternetStatus;

	public static bool IsConnectedToInternet()
	{
		return currentInternetStatus != InternetStatus.NoInternet;
	}

	public static IEnumerator CheckInternetConnection(Action<InternetStatus, string> callback)
	{
		WWW www = new WWW(CHECK_URL);
		yield return www;
		currentInternetStatus = string.IsNullOrEmpty(www.error) ? InternetStatus.InternetByWiFi : InternetStatus.NoInternet;
		if (callback != null)
		{
			callback(currentInternetStatus, www.error);
		}
	}

	public static bool IsHighDPI()
	{
		return Screen.dpi >= 300;
	}

	public static bool NeedIncreaseUiSize()
	{
		return Screen.dpi > 0 && Math.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi < 6f;
	}
}
