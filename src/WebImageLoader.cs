using UnityEngine;
using System;
using System.Collections;

public class WebImageLoader : MonoBehaviour
{
    /// <summary>
    /// Must be started as a coroutine. The callback, which may be null, runs once the request
    /// completes, with null when it failed.
    /// </summary>
    public IEnumerator LoadImage(string url, Action<Texture> callback) 
    {    
		WWW www = new WWW(url);    
		yield return www;    
		if(callback != null)
			callback(string.IsNullOrEmpty(www.error) ? www.texture : null);
    }
}
