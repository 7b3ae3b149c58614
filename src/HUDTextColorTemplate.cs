using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colours for each popup icon type, read by DamageTextSpawner.SpawnText.GetText.
/// </summary>
public class HUDTextColorTemplate : MonoBehaviour
{
	[Serializable]
	public class ColorTemplate
	{
		public DamageTextSpawner.SpawnText.IconType type;
		public Color iconColor = Color.white;
		public Color textColor = Color.white;
		public Color negativeTextColor = Color.red;
	}

	public List<ColorTemplate> templates = new List<ColorTemplate>();
}
