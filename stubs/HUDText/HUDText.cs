// Stand-in for Tasharen's HUD Text add-on for NGUI (plain replacement written from the game's callers): keeps what is added, draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
	public class Entry
	{
		public object text;
		public Color color;
		public float stayDuration;
	}

	public List<Entry> entries = new List<Entry>();

	public void Add(object obj, Color c, float stayDuration)
	{
		entries.Add(new Entry { text = obj, color = c, stayDuration = stayDuration });
	}
}
