/*
 * Finds a spawn entry by data id and returns the Unit component of a new copy of that entry's
 * object, or null when nothing matches.
 */
using UnityEngine;
using SelroVan.GameData;

public class UnitsManager : SingletonOneScene<UnitsManager>
{
	public Spawner.SpawnUnit[] units;

	public Unit GetUnit(int unitDataId)
	{
		if (units == null)
			return null;

		Spawner.SpawnUnit entry = System.Array.Find(units,
			obj => { return unitDataId == (int)obj.dataId; });
		if (entry == null)
			return null;

		var unitObject = (GameObject) GameObject.Instantiate(entry.unit.gameObject);
		return unitObject.GetComponent<Unit>();
	}
}
