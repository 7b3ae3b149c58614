using UnityEngine;

/// <summary>
/// A unit's x-ray hit view: remembers who hit it with what, and starts the x-ray look on request.
/// </summary>
public class UnitXRayController : MonoBehaviour
{
	public GameObject xRayModel;

	private Weapon _weapon;

	public void SetDamagerAndWeapon(Unit damager, Weapon weapon)
	{
		_weapon = weapon;
	}

	public void StartXRay()
	{
		if (xRayModel != null && _weapon != null && _weapon.IsSupportXRay())
			xRayModel.SetActive(true);
	}
}
