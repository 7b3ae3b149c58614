/*
 * Finds a weapon from the Inspector list by object name, by the id of a card's weapon, or by id,
 * returning the first match or null.
 */
using UnityEngine;
using SelroVan.GameData;

public class WeaponManager : SingletonOneScene<WeaponManager>
{
    public Weapon[] weapons;

    public Weapon GetWeapon(string weaponName)
    {
        if (weapons == null)
        {
            return null;
        }

        return System.Array.Find(weapons,
            delegate(Weapon weapon) { return weapon.gameObject.name == weaponName; });
    }

    public Weapon GetWeapon(CardData card)
    {
        if (card == null)
            return null;
        // A card without a weapon searches for int.MinValue, which matches no weapon unless one
        // has that id.
        int dataId = card.weapon != null ? card.weapon.id : int.MinValue;

        return System.Array.Find(weapons,
            weapon => { return weapon.id == dataId; });
    }

    public Weapon GetWeapon(int id)
    {
        return System.Array.Find(weapons,
            obj => { return obj.id == id; });
    }
}
