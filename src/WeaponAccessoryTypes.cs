/// <summary>
/// The accessory kinds a weapon model may show; the value is the bit in
/// WeaponsVisualData.accessories.
/// </summary>
public enum WeaponAccessoryTypes { Accessory0, Accessory1, Accessory2, Accessory3, Accessory4, Accessory5, Accessory6, Accessory7 }
