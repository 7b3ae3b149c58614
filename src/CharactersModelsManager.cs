/*
 * Keeps one hidden copy of each player unit prefab per unit id and purpose. The copy is made from
 * the spawner prefab's unit list on first request and reused afterwards. GetModel builds, disables
 * and caches the copy, and DestroyModel removes it from the cache and destroys it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using SelroVan.GameData;
using SelroVan;

public class CharactersModelsManager : SingletonOneScene<CharactersModelsManager> {
	public Spawner playerSpawnerPrefab;

	private Dictionary<int, GameObject> _models = new Dictionary<int, GameObject>();

	public void DestroyModel(int unitDataId, int unitLevel = -1, bool forUi = true) {
		int hash = CalculateHash(unitDataId, unitLevel, forUi);
		if (_models.ContainsKey(hash)) {
			GameObject model = _models[hash];
			_models.Remove(hash);
			DestroyImmediate(model);
		}
	}

	public GameObject GetModel(int unitDataId, int layer, int unitLevel = -1, bool forUi = true) {
		// The cache key ignores the level, so a later request with another level returns the copy
		// built for the first one.
		int hash = CalculateHash(unitDataId, unitLevel, forUi);
		if (!_models.ContainsKey(hash)) {
			if (unitLevel == -1) {
				unitLevel = ServerRequest.account.level;
			}

			// Logs an error and returns null when the spawner lists no unit with this id.
			var spawnUnit = Array.Find(playerSpawnerPrefab.spawnUnits, (Spawner.SpawnUnit pair) => (int)pair.dataId == unitDataId);

			if (spawnUnit == null) {
				Debug.LogError("Not found character model for id=" + unitDataId + " (" + (UnitsTypes.DataType)unitDataId + ")");
				return null;
			}

			Unit modelSource = spawnUnit.unit;
			GameObject clone = (GameObject)Instantiate(modelSource.gameObject);

			// применить апгрейды только если объект предназначен для показа в UI
			if (forUi) {
				var unitData = UnitsDB.Get(unitDataId);
				// UI copies get the account's selected armor and upgrades, applied to a unit at
				// the requested level.
				var unit = new ServerUnit(0, 0, unitData, unitLevel, null, 0);
				GameUtils.ApplyUpgrades(ServerRequest.account.selectedArmor,
					ServerRequest.account.upgrades, unit);
				Unit uni = clone.GetComponent<Unit>();
				uni.SetUnit(unit);
			}

			// деактивировать компоненты
			Behaviour[] cloneBehaviours = clone.GetComponents<Behaviour>();
			// Every behaviour is switched off. UI copies keep their UnitMecanimAnimation, while
			// other copies also switch off its events component.
			foreach (Behaviour cloneBehaviour in cloneBehaviours) {
				if (cloneBehaviour is UnitMecanimAnimation) {
					// отдельно деактивировать запчасти
					if (forUi) {
						continue;
					}
					UnitMecanimAnimation events = (UnitMecanimAnimation)cloneBehaviour;
					events.GetEvents().enabled = false;
				}
				cloneBehaviour.enabled = false;
			}
			clone.collider.enabled = false;

			if (forUi) {
				Utils.ParentTo(clone, transform);
			}
			else {
				clone.transform.parent = transform;
			}
			clone.SetActive(false);

			_models[hash] = clone;
		}

		Utils.SetLayerRecursively(_models[hash], layer);
		return _models[hash];
	}

	private int CalculateHash(int unitDataId, int unitLevel = -1, bool forUi = true) {
		// Example: id 7 gives key 14 for UI and 15 otherwise, so the two purposes never collide.
		return unitDataId * 2 + (forUi ? 0 : 1);
	}

	private IEnumerator SetWeaponDelayed(Action SetWeapon) {
		yield return null;
		SetWeapon();
	}
}
