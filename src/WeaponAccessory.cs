/*
 * Shows or hides one weapon accessory object together with the objects it links to, and holds
 * child names that Weapon toggles on a character mesh while the accessory is visible.
 */
using System.Collections.Generic;

using UnityEngine;

public class WeaponAccessory : MonoBehaviour {
    public WeaponAccessoryTypes type;
	public List<GameObject> turnOnList;
	public List<GameObject> turnOffList;
	public string[] turnOnMesh;
	public string[] turnOffMesh;

	public void SetVisible(bool visible) {
		// The linked lists change only when visibility actually changes.
		if (visible == gameObject.activeSelf) {
			return;
		}
		gameObject.SetActive(visible);
		SetObjectsVisible(turnOnList, visible);
		SetObjectsVisible(turnOffList, !visible);
	}

	public bool IsVisible() {
		return gameObject.activeSelf;
	}

	private void SetObjectsVisible(List<GameObject> objects, bool visible) {
		if (objects == null) {
			return;
		}
		foreach (GameObject go in objects) {
			go.SetActive(visible);
		}
	}
}
