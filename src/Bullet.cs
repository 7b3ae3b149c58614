using UnityEngine;

/// <summary>
/// A shot's projectile: flies to its target and disappears; Init tells how long the flight takes.
/// </summary>
public class Bullet : MonoBehaviour
{
	public float speed = 40f;

	private Vector3 _target;

	public float Init(Vector3 target)
	{
		_target = target;
		transform.LookAt(target);
		return speed > 0f ? Vector3.Distance(transform.position, target) / speed : 0f;
	}

	private void Update()
	{
		Vector3 d = _target - transform.position;
		float step = speed * Time.deltaTime;
		transform.position = d.magnitude <= step ? _target : transform.position + d.normalized * step;
		if (transform.position == _target)
			gameObject.SetActive(false);
	}
}
