using UnityEngine;

/// <summary>
/// The battle's speed switch; DecreaseSpeed brings the game back to normal speed.
/// </summary>
public class GameSpeed : MonoBehaviour
{
	public float normalSpeed = 1f;

	public void DecreaseSpeed()
	{
		Time.timeScale = normalSpeed;
	}
}
