/*
 * StartMove builds a spline from a child list of waypoints, offset by a transform's position.
 * Update then moves this object along it at constant speed over duration seconds.
 */
using UnityEngine;

/// <summary>
/// Moves the camera along one of its recorded splines (waypoint lists), relative to a transform.
/// </summary>
public class CameraSplineMovement : MonoBehaviour
{
	public Transform[] splines;
	public float duration = 2f;

	private SimpleSpline _spline = new SimpleSpline { autoCalc = false };
	private float _time;
	private bool _isMove;

	public void StartMove(int splineId, Transform trans)
	{
		_isMove = false;
		if (splines == null || splineId < 0 || splineId >= splines.Length || splines[splineId] == null)
			return;
		_spline.Clear();
		Vector3 origin = trans != null ? trans.position : Vector3.zero;
		foreach (Transform point in splines[splineId])
			_spline.AddPoint(origin + point.localPosition);
		_spline.RecalcTangents();
		_time = 0f;
		_isMove = true;
	}

	public bool IsMove()
	{
		return _isMove;
	}

	private void Update()
	{
		if (!_isMove)
			return;
		_time += Time.deltaTime;
		transform.position = _spline.InterpolateConstantSpeed(Mathf.Clamp01(_time / duration));
		_isMove = _time < duration;
	}
}
