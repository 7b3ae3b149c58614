/*
 * Shows one copy of a weapon on a unit: SetWeaponAsCurrent hides the holder's weapons, parents a
 * copy to a bone chosen by attach type and gives it to the unit's animation. Attack plays the
 * attack only after that has succeeded.
 */
using UnityEngine;

public class WeaponAnimationPlayer : MonoBehaviour
{		
	public Unit unit;
	
	private Weapon _weaponInstance;
	
	public void SetWeaponAsCurrent(Weapon weapon)
	{
		if (unit == null)
		{
			return;
		}
		
		UnitAnimation animation = unit.GetAnimation();
		
		WeaponHolder weaponHolder = unit.GetWeaponHolder();
		
		if (animation == null || weaponHolder == null)
		{
			return;
		}
		
		// Destroying the previous copy and clearing it from the animation keeps only one copy
		// alive.
		if (_weaponInstance != null)
		{
			DestroyImmediate(_weaponInstance.gameObject);
			animation.SetWeapon(null);
		}
		
		weaponHolder.SetWeaponsVisible(false);
		
		int attachId = 1;// right hand by default
		
		switch(weapon.attachType)
		{
			case Weapon.AttachType.Left:
				attachId = 0;
				break;
			case Weapon.AttachType.Back:
				attachId = 2;
				break;
			case Weapon.AttachType.Root:
				attachId = 3;
				break;
		}
		
		Transform weaponAttach = weaponHolder.GetBone(attachId);
		
		if (weaponAttach == null)
		{
			return;
		}
		
		_weaponInstance = (Weapon)Transform.Instantiate(weapon, Vector3.zero, Quaternion.identity);		 
		Utils.ParentTo(_weaponInstance.gameObject, weaponAttach);
		
		// Only bones 0 and 1 are hands, and true marks the left hand.
		if (attachId == 0 || attachId == 1)
		{
			_weaponInstance.AttachedToHand(attachId == 0);
		}
		
		animation.SetWeapon(_weaponInstance);
	}
	
	public void Attack()
	{
		if (unit == null || _weaponInstance == null)
		{
			return;
		}
		
		UnitAnimation animation = unit.GetAnimation();
		animation.Attack();
	}
}
