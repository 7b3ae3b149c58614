/*
 * Init looks up the units by id, optionally centres the camera on the first one found and starts
 * their spawn animations. Update is then polled each frame and returns true while the camera is
 * moving or any unit's spawn animation still runs, giving up after MAX_TIME seconds.
 */
using System.Collections.Generic;

/// <summary>
/// Shows freshly spawned units: centres the camera on them and waits out their spawn animation.
/// </summary>
public class ShowUnitsController
{
	/// <summary>
	/// Seconds after which Update ends the showing even if the camera or an animation is still
	/// busy.
	/// </summary>
	private const float MAX_TIME = 3f;

	private List<Unit> _units = new List<Unit>();
	private bool _playSpawnAnimation;
	private float _timer;

	public void Init(List<int> unitsIds, bool playTrack, bool playSpawnAnimation)
	{
		GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
		foreach (int id in unitsIds)
		{
			Unit unit = gameLogic.FindUnit(id);
			// Ids with no unit are skipped, so the list can end up empty.
			if (unit != null)
				_units.Add(unit);
		}
		_playSpawnAnimation = playSpawnAnimation;
		if (playTrack && _units.Count > 0)
			gameLogic.CenterCameraOnObject(_units[0].gameObject, false, false);
		if (playSpawnAnimation)
			foreach (Unit unit in _units)
				if (unit.GetAnimation() != null)
					unit.GetAnimation().Spawn();
	}

	// True while the showing goes on.
	public bool Update()
	{
		_timer += UnityEngine.Time.deltaTime;
		if (_timer > MAX_TIME)
			return false;
		CameraMovement camera = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
		if (camera != null && camera.IsMove())
			return true;
		if (_playSpawnAnimation)
			foreach (Unit unit in _units)
				if (unit != null && unit.GetAnimation() != null && unit.GetAnimation().IsSpawn())
					return true;
		return false;
	}
}
