using UnityEngine;

/// <summary>
/// A unit's sound settings: its armour, which picks the hit sound played on it.
/// </summary>
public class UnitSounds : MonoBehaviour
{
	public SoundManager.ArmorType armorType;
}
