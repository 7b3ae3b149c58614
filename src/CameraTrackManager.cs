/*
 * Update moves the given camera at speed toward each child of the chosen track in turn, facing the
 * first prepared unit. An invalid track id leaves the track null, and nothing moves.
 */
using UnityEngine;

/// <summary>
/// Plays a recorded camera track (a list of waypoints) around the given units.
/// </summary>
public class CameraTrackManager : MonoBehaviour
{
	public Transform[] tracks;
	public float speed = 5f;

	private Unit[] _units;
	private Camera _camera;
	private Transform _track;
	private int _point;

	public void Prepare(Unit[] units)
	{
		_units = units;
	}

	public void Play(Camera camera, int trackId)
	{
		_camera = camera;
		_track = tracks != null && trackId >= 0 && trackId < tracks.Length ? tracks[trackId] : null;
		_point = 0;
	}

	private void Update()
	{
		if (_camera == null || _track == null || _point >= _track.childCount)
			return;
		Transform target = _track.GetChild(_point);
		Vector3 d = target.position - _camera.transform.position;
		float step = speed * Time.deltaTime;
		// Snapping to the waypoint when it is within one step lets the equality test below pass,
		// so the next point is taken instead of overshooting.
		_camera.transform.position = d.magnitude <= step ? target.position : _camera.transform.position + d.normalized * step;
		if (_units != null && _units.Length > 0 && _units[0] != null)
			_camera.transform.LookAt(_units[0].transform.position);
		if (_camera.transform.position == target.position)
			_point++;
	}
}
