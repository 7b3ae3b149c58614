using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blood splatters stuck on units' body colliders; a unit's go when it dies.
/// </summary>
public class SkinnedBloodSplatters : SingletonOneScene<SkinnedBloodSplatters>
{
	private readonly Dictionary<UnitColliders, List<GameObject>> _splatters = new Dictionary<UnitColliders, List<GameObject>>();

	public void RemoveBloodSplatters(UnitColliders colliders)
	{
		List<GameObject> list;
		if (colliders == null || !_splatters.TryGetValue(colliders, out list))
			return;
		foreach (GameObject splatter in list)
			if (splatter != null)
				Destroy(splatter);
		_splatters.Remove(colliders);
	}
}
