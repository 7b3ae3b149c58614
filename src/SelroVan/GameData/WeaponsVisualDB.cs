namespace SelroVan.GameData
{
    /// <summary>
    /// A weapon with the look of its model: its colours and the accessories it shows.
    /// </summary>
    public class WeaponVisualData : WeaponData
    {
        [Data(code = 6, name = "base_color_id")] public int baseColorId;
        [Data(code = 7, name = "contour_color_id")] public int contourColorId;
        [Data(code = 8, name = "metal_color_id")] public int metalColorId;
        // Bit n set: the accessory of type n is shown.
        [Data(code = 9, name = "accessories")] public int accessories;

        public bool HasAccessory(int type)
        {
            return (accessories & (1 << type)) != 0;
        }
    }

    public class WeaponsVisualDB : AbstractDB<WeaponsVisualDB, WeaponVisualData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "weapons"; }

        // Null for an unknown id, e.g. 0 on a card without a weapon.
        public static WeaponData GetWeaponData(int id)
        {
            return Contains(id) ? Get(id) : null;
        }
    }
}
