/*
 * While enabled, points a WeaponFxHolder's effectPoint at this component's own point and restores
 * the holder's previous point when disabled; with either reference missing, it warns and turns
 * itself off.
 */
using UnityEngine;

public class WeaponEffectPointSwitcher : MonoBehaviour {
	public WeaponFxHolder	holder;
	public Transform		effectPoint;

	private Transform		oldEffectPoint;

	// Use this for initialization
	void Awake () {
		if (holder == null || effectPoint == null) {
			Debug.LogWarning("Missing holder of effect point: " + name);
			enabled = false;
		} else {
			oldEffectPoint = holder.effectPoint;
		}
	}

	void OnEnable() {
		holder.effectPoint = effectPoint;
	}

	void OnDisable() {
		holder.effectPoint = oldEffectPoint;
	}
}
