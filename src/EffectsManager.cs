/*
 * Instantiates effect prefabs at a target and parents them to it so they follow it. Only one QTE
 * preparation effect exists at a time, since playing a new one destroys the previous one first.
 */
using UnityEngine;

/// <summary>
/// The battle's shared visual effects: the main-target marker and the QTE preparation effect.
/// </summary>
public class EffectsManager : SingletonOneScene<EffectsManager>
{
	public enum UnitType { Default }

	public GameObject mainTargetEffect;
	public GameObject prepareQteEffect;

	private GameObject _prepareQteInstance;

	public GameObject CreateAndParentMainTargetEffect(GameObject target)
	{
		// Returns null when the prefab or target is missing, so callers get no effect to track.
		if (mainTargetEffect == null || target == null)
			return null;
		GameObject effect = (GameObject)Instantiate(mainTargetEffect, target.transform.position, Quaternion.identity);
		effect.transform.parent = target.transform;
		return effect;
	}

	public void PlayPrepareQteEffectOnObject(GameObject target)
	{
		StopPrepareQteEffectOnObject();
		if (prepareQteEffect == null || target == null)
			return;
		_prepareQteInstance = (GameObject)Instantiate(prepareQteEffect, target.transform.position, Quaternion.identity);
		_prepareQteInstance.transform.parent = target.transform;
	}

	public void StopPrepareQteEffectOnObject()
	{
		if (_prepareQteInstance != null)
			Destroy(_prepareQteInstance);
		_prepareQteInstance = null;
	}
}
