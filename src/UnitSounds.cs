using UnityEngine;

// A unit's sound settings: its armour, which picks the hit sound played on it.
public class UnitSounds : MonoBehaviour
{
	public SoundManager.ArmorType armorType;
}
