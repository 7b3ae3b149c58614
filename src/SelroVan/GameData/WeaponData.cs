using System;

namespace SelroVan.GameData
{
    /// <summary>
    /// The ammo kinds of weapons: the same names and values as the prefab's Weapon.AmmoType; the
    /// names also build the ammo sprite names.
    /// </summary>
    public enum Ammo { None, Bolts, HeavyBolts, Flame, Fuel, PowerFist, PowerSwordAndSpear, PowerAxeAndHammer, SniperBullet, Missiles, Laser, Plasma, Melta, AutoCannon, AssaultCannon }

    /// <summary>
    /// A weapon: its range, damage type, tags, ammo and number of attacks.
    /// </summary>
    public class WeaponData : AbstractData
    {
        public enum AttackRange { None, Melee, Ranged }

        public enum DamageType { None, Physical, Fire, Energy }

        [Flags]
        public enum Tags { None = 0, SniperRifle = 1 }

        [Data(code = 1, name = "attack_range")] public AttackRange attackRange;
        [Data(code = 2, name = "damage_type")] public DamageType damageType;
        [Data(code = 3, name = "tags")] public Tags tags;
        [Data(code = 4, name = "ammo_type")] public Ammo ammoType;
        [Data(code = 5, name = "attacks")] public int attacks;

        public bool HasTag(Tags tag)
        {
            return (tags & tag) != 0;
        }
    }
}
