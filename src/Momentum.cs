using UnityEngine;

/// <summary>
/// A movement's momentum: the moves of the last frame that had any, decaying by momentumBreak once
/// the moves stop.
/// </summary>
public class Momentum
{
	public Vector3 val;
	public float momentumBreak;

	private Vector3 _move;
	private bool _moved;

	public Momentum(float momentumBreak)
	{
		this.momentumBreak = momentumBreak;
	}

	public void AddMove(Vector3 move)
	{
		_move += move;
		_moved |= move.sqrMagnitude > 0;
	}

	// A frame with moves takes them as the new momentum; a frame without decays it by momentumBreak
	// (per call when deltaTime is 0, else per 1/60 s).
	public void Update(float deltaTime)
	{
		if (_moved)
			val = _move;
		else
			val *= deltaTime > 0 ? Mathf.Pow(momentumBreak, deltaTime * 60f) : momentumBreak;
		_move = Vector3.zero;
		_moved = false;
	}

	public bool IsMomentumLeft()
	{
		return val.sqrMagnitude > 1e-6f;
	}

	public void Reset()
	{
		val = _move = Vector3.zero;
		_moved = false;
	}
}
