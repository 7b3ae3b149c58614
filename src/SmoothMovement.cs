/*
 * Prepare records the start pose from the transform along with the target, and Update, called each
 * frame, advances time and applies the step. A move prepared while another is still running starts
 * with that move's velocity unless dropVelocity is set, so chained moves continue without a jolt.
 */
using UnityEngine;

/// <summary>
/// Moves and turns a transform to a target over a duration, eased from its start velocity or
/// linearly; each frame it adds only its own step, so other movers of the transform are kept.
/// </summary>
public class SmoothMovement
{
	public enum RotateDirection
	{
		SHORTEST,
		CLOCKWISE
	}

	private Transform _transform;
	private Vector3 _fromPos;
	private Vector3 _toPos;
	private Vector3 _startVelocity;
	private Vector3 _velocity;
	private Vector3 _lastPos;
	private Quaternion _fromRot;
	private Quaternion _toRot;
	private float _clockwiseAngle;
	private float _duration;
	private float _time;
	private bool _isLocal;
	private bool _isMove;
	private bool _rotate;
	private bool _useSmooth = true;
	private RotateDirection _rotateDirection = RotateDirection.SHORTEST;

	public void Prepare(Transform trans, Vector3 position, Quaternion rotation, float duration, bool isLocal, bool dropVelocity)
	{
		// Velocity is inherited only from a move still in progress.
		_startVelocity = dropVelocity || !_isMove ? Vector3.zero : _velocity;
		_velocity = _startVelocity;
		_transform = trans;
		_isLocal = isLocal;
		_fromPos = isLocal ? trans.localPosition : trans.position;
		_fromRot = isLocal ? trans.localRotation : trans.rotation;
		_lastPos = _fromPos;
		_toPos = position;
		_toRot = rotation;
		// Rotation is written only when start and target differ, so an unchanged rotation is left
		// free for others.
		_rotate = Quaternion.Angle(_fromRot, rotation) > 0.001f;
		// The clockwise yaw to turn, in [0, 360): from 350 to 10 gives 20, and from 10 to 350
		// gives 340.
		_clockwiseAngle = (rotation.eulerAngles.y - _fromRot.eulerAngles.y + 360f) % 360f;
		_duration = duration;
		_time = 0;
		_isMove = true;
	}

	public bool Update()
	{
		if (!_isMove)
			return false;
		if (_transform == null)
		{
			Stop();
			return false;
		}
		float dt = Time.deltaTime;
		_time += dt;
		// A zero duration reaches the end on the first Update.
		float s = _duration > 0 ? Mathf.Clamp01(_time / _duration) : 1f;
		Vector3 pos;
		float k = s;
		if (_useSmooth)
		{
			float s2 = s * s, s3 = s2 * s;
			// k is smoothstep. The start-velocity term uses the Hermite tangent weight scaled by
			// duration, which is zero at both ends, so the move leaves along the inherited
			// velocity and still lands on the target.
			k = 3f * s2 - 2f * s3;
			pos = _fromPos + (_toPos - _fromPos) * k + _startVelocity * ((s3 - 2f * s2 + s) * _duration);
		}
		else
		{
			pos = _fromPos + (_toPos - _fromPos) * s;
		}
		Quaternion rot = _rotateDirection == RotateDirection.CLOCKWISE
			? Quaternion.AngleAxis(_clockwiseAngle * k, Vector3.up) * _fromRot
			: Quaternion.Slerp(_fromRot, _toRot, k);
		// The last frame snaps exactly to the target.
		if (s >= 1f)
		{
			pos = _toPos;
			rot = _toRot;
			_isMove = false;
		}
		// Measured from this frame's step, and inherited by the next Prepare.
		_velocity = dt > 0 ? (pos - _lastPos) / dt : Vector3.zero;
		// Only the step is added, so other movers of the same transform are not undone.
		if (_isLocal)
			_transform.localPosition += pos - _lastPos;
		else
			_transform.position += pos - _lastPos;
		_lastPos = pos;
		if (_rotate && _isLocal)
			_transform.localRotation = rot;
		else if (_rotate)
			_transform.rotation = rot;
		return _isMove;
	}

	public bool IsMove()
	{
		return _isMove;
	}

	public void Stop()
	{
		_isMove = false;
		_velocity = Vector3.zero;
	}

	public void SetUseSmooth(bool useSmooth)
	{
		_useSmooth = useSmooth;
	}

	public void SetRotateDirection(RotateDirection direction)
	{
		_rotateDirection = direction;
	}
}
