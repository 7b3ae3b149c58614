/*
 * Prepare sets the text and start point. Each frame the text rises by riseSpeed per second and its
 * alpha falls linearly from 1. It destroys itself after lifeTime seconds.
 */
using UnityEngine;

/// <summary>
/// A popup text that rises from a point above its target, fades out and destroys itself.
/// </summary>
public class FloatingText : MonoBehaviour
{
	public float lifeTime = 1f;
	public float riseSpeed = 1f;

	private Transform _target;
	private Vector3 _offset;
	private Vector3 _lastTargetPosition;
	private UILabel _label;
	private float _time;

	public void Prepare(string text, Transform target, Vector3 offset)
	{
		_target = target;
		_offset = offset;
		_time = 0;
		_label = GetComponentInChildren<UILabel>();
		if (_label != null)
			_label.text = text;
		UpdatePosition();
	}

	private void Update()
	{
		_time += Time.deltaTime;
		if (_time >= lifeTime)
		{
			Destroy(gameObject);
			return;
		}
		if (_label != null)
			_label.alpha = 1f - _time / lifeTime;
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		// The last known target position is kept, so the text stays in place if the target is
		// destroyed.
		if (_target != null)
			_lastTargetPosition = _target.position;
		transform.position = _lastTargetPosition + _offset + Vector3.up * (riseSpeed * _time);
	}
}
