using UnityEngine;

/// <summary>
/// A SingletonOneScene that survives scene loads.
/// </summary>
public class SingletonCrossScene<T> : SingletonOneScene<T> where T : MonoBehaviour
{
	protected override void OnSingletonInit()
	{
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
	}

	public virtual void OnApplicationPause(bool paused)
	{
	}

	public virtual void OnApplicationQuit()
	{
	}
}
