/*
 * Two one-shot delay timers: one switches on a set of existing objects, the other creates a hidden
 * prefab copy in Awake and reveals it later; both disable themselves once done.
 */
using UnityEngine;

public class ActivateWithDelay : MonoBehaviour
{
	public GameObject[] objects;
	public float delay;

	private float _timer;

	private void OnEnable()
	{
		_timer = 0;
	}

	void Update()
	{
		_timer += Time.deltaTime;
		if (_timer > delay)
		{
			foreach (GameObject go in objects)
			{
				go.SetActive(true);
			}
			enabled = false;
		}
	}
	
}

public class CreateObjectWithDelay : MonoBehaviour
{
	public GameObject prefab;
	public float delay;

	private GameObject _instance;
	private float _timer;

	void Awake()
	{
		// The copy is created hidden at startup; Update later reveals it at this object's position
		// at that moment, not the spawn spot.
		_instance = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
		_instance.SetActive(false);
	}

	void Update()
	{
		if (_instance == null)
		{
			enabled = false;
			return;
		}
		_timer += Time.deltaTime;
		if (_timer > delay)
		{
			_instance.transform.position = transform.position;
			_instance.SetActive(true);
			_instance = null;
			_timer = 0;
			enabled = false;
		}
	}
}
