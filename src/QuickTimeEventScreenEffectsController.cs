using UnityEngine;

/// <summary>
/// The camera's screen effect during a quick-time event: fades to grey, to saturated, and back.
/// </summary>
public class QuickTimeEventScreenEffectsController : MonoBehaviour
{
	public enum Effect { None, Grayscale, Saturation, XRay }

	public Effect effect { get; private set; }
	public float fade { get; private set; }

	private float _duration;

	public void GoToGrayscale(float duration)
	{
		Go(Effect.Grayscale, duration);
	}

	public void GoFromGrayScaleToSaturation(float duration)
	{
		Go(Effect.Saturation, duration);
	}

	public void GoFromSaturation(bool xray)
	{
		Go(xray ? Effect.XRay : Effect.None, 0f);
	}

	private void Go(Effect next, float duration)
	{
		effect = next;
		_duration = duration;
		fade = duration > 0f ? 0f : 1f;
	}

	private void Update()
	{
		if (fade < 1f)
			fade = Mathf.Min(1f, fade + RealTime.deltaTime / _duration);
	}
}
