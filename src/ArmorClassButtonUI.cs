using UnityEngine;

/// <summary>
/// An armour class button of the mission config screen: its lock and its highlight.
/// </summary>
public class ArmorClassButtonUI : MonoBehaviour
{
	public ObjectReference armorLock;
	public GameObject highlight;

	public void SetHighlight(bool isHighlight)
	{
		UIUtils.SetActive(highlight, isHighlight);
	}
}
