/*
 * Shakes this object's camera for a given time. Shake records the start pose and enables the
 * component. Update offsets the position randomly by an amount that shrinks linearly with the
 * remaining time, then restores the pose and disables itself. IsEnd is true whenever the component
 * is disabled.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	public float intensity = 0.3f;

	private float _duration;
	private float _timer;
	private Vector3 _originPosition;
	private Quaternion _originRotation;

	private void Awake()
	{
		enabled = false;
		_duration = 0f;
		_timer = 0f;
	}

	private void Update()
	{
		if (_timer <= 0)
		{
			enabled = false;
			return;
		}
		
		_timer -= Time.deltaTime;
		Transform trans = camera.transform;
		if (_timer > 0)
		{
			float curIntensity = intensity * (_timer / _duration);
			trans.position = _originPosition + Random.insideUnitSphere * curIntensity;
		}
		else
		{
			trans.position = _originPosition;
			trans.rotation = _originRotation;
            enabled = false;
			_timer = 0;
			_duration = 0;
		}
	}

	public void Shake(float duration)
	{
		if (_timer <= 0)
		{
			_originPosition = camera.transform.position;
			_originRotation = camera.transform.rotation;
		}
		_timer = duration;
		_duration = duration;
        
		enabled = true;
	}

	public bool IsEnd()
	{
		return !enabled;
	}
}
