/*
 * Shows and hides accessory objects, using the enum value as an index into accessories.
 */
using UnityEngine;

/// <summary>
/// The optional parts of a unit's model (upgrades' visual bonuses), shown by type.
/// </summary>
public class UnitAccessories : MonoBehaviour
{
	public enum Type { Accessory0, Accessory1, Accessory2, Accessory3, Accessory4, Accessory5, Accessory6, Accessory7 }

	public GameObject[] accessories;

	public void EquipAccessory(Type type)
	{
		SetVisible(type, true);
	}

	public void RemoveAccessory(Type type)
	{
		SetVisible(type, false);
	}

	public void RemoveAllAccessories()
	{
		if (accessories != null)
			foreach (GameObject accessory in accessories)
				if (accessory != null)
					accessory.SetActive(false);
	}

	private void SetVisible(Type type, bool visible)
	{
		int index = (int)type;
		// Accessory3 shows accessories[3], but if the editor set only three slots, nothing
		// happens; a null slot is skipped the same way.
		if (accessories != null && index >= 0 && index < accessories.Length && accessories[index] != null)
			accessories[index].SetActive(visible);
	}
}
