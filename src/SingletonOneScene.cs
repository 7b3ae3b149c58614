using UnityEngine;

/// <summary>
/// The one T of the current scene: Instance() finds it, or makes it on a new GameObject.
/// </summary>
public class SingletonOneScene<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance()
	{
		if (_instance == null)
		{
			_instance = (T)FindObjectOfType(typeof(T));
			if (_instance == null)
			{
				var go = new GameObject();
				go.name = typeof(T).Name;
				_instance = go.AddComponent<T>();
			}
			var singleton = _instance as SingletonOneScene<T>;
			if (singleton != null)
			{
				singleton.OnSingletonInit();
			}
		}
		return _instance;
	}

	public static bool IsExists()
	{
		return _instance != null || FindObjectOfType(typeof(T)) != null;
	}

	protected virtual void OnSingletonInit()
	{
	}

	protected virtual void OnDestroy()
	{
		if (ReferenceEquals(_instance, this))
		{
			_instance = null;
		}
	}
}
