/*
 * Creates a weapon object from WeaponManager's prefab for a card and parents it to a hand bone.
 * Each hand holds at most one weapon, and the replaced one is destroyed. A card's use marks its
 * weapon as used until EndUseWeapon. Each of these changes passes a weapon to the owner's
 * animation: the used one, otherwise the right-hand one, otherwise the left-hand one. SetOwner has
 * to come first, or the animation is not told.
 */
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// The weapons a unit carries: copies of the WeaponManager prefabs on its hand bones, and which one
/// the current attack uses.
/// </summary>
public class WeaponHolder : MonoBehaviour
{
	// Left hand, right hand, back, root.
	public Transform[] bones;

	private Unit _owner;
	private Weapon _leftWeapon;
	private Weapon _rightWeapon;
	private Weapon _usedWeapon;

	public void SetOwner(Unit owner)
	{
		_owner = owner;
	}

	public Transform GetBone(int id)
	{
		if (bones != null && id >= 0 && id < bones.Length && bones[id] != null)
			return bones[id];
		// Only index 3 falls back to this transform. Other missing bones give null, which
		// EquipWeapon replaces with this transform.
		return id == 3 ? transform : null;
	}

	public void EquipWeapon(CardData card, bool rightHand)
	{
		Weapon prefab = SingletonOneScene<WeaponManager>.Instance().GetWeapon(card);
		if (prefab == null)
			return;
		Weapon weapon = (Weapon)Instantiate(prefab);
		Transform bone = GetBone(rightHand ? 1 : 0) ?? transform;
		weapon.transform.parent = bone;
		weapon.transform.localPosition = Vector3.zero;
		weapon.transform.localRotation = Quaternion.identity;
		weapon.AttachedToHand(!rightHand);
		weapon.Setup(card);
		// A two-handed weapon takes the right slot and empties the left, so equipping one in the
		// left hand destroys both held weapons.
		if (rightHand || weapon.handType == Weapon.Hand.TwoHanded)
			Replace(ref _rightWeapon, weapon);
		else
			Replace(ref _leftWeapon, weapon);
		if (weapon.handType == Weapon.Hand.TwoHanded)
			Replace(ref _leftWeapon, null);
		SetAnimationWeapon(GetDefaultWeapon());
	}

	private void Replace(ref Weapon slot, Weapon weapon)
	{
		// Putting the same weapon back skips the destroy, and a null weapon only empties the slot.
		if (slot != null && slot != weapon)
			Destroy(slot.gameObject);
		slot = weapon;
	}

	public void UseWeapon(CardData card)
	{
		_usedWeapon = null;
		foreach (Weapon w in new Weapon[] { _rightWeapon, _leftWeapon })
			if (w != null && card != null && w.id == card.weaponId)
				_usedWeapon = w;
		if (_usedWeapon == null && card != null && card.weapon != null)
			_usedWeapon = GetDefaultWeapon();
		SetAnimationWeapon(_usedWeapon);
	}

	public void EndUseWeapon()
	{
		_usedWeapon = null;
		SetAnimationWeapon(GetDefaultWeapon());
	}

	public Weapon GetUsedWeapon()
	{
		return _usedWeapon;
	}

	public bool HasWeapon()
	{
		return _rightWeapon != null || _leftWeapon != null;
	}

	public void SetWeaponsVisible(bool visible)
	{
		foreach (Weapon w in new Weapon[] { _rightWeapon, _leftWeapon })
			if (w != null)
				w.gameObject.SetActive(visible);
	}

	private Weapon GetDefaultWeapon()
	{
		return _rightWeapon != null ? _rightWeapon : _leftWeapon;
	}

	private void SetAnimationWeapon(Weapon weapon)
	{
		if (_owner != null && _owner.GetAnimation() != null)
			_owner.GetAnimation().SetWeapon(weapon);
	}
}
