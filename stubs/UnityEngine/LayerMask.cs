// Stand-in for UnityEngine's LayerMask (plain replacement written from the game's callers): Unity's built-in layer names, and each other name gets the next free user layer (8..31) for the run.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		public int value;

		public static int NameToLayer(string layerName)
		{
			if (layerName == null) return -1;
			int layer = _names.IndexOf(layerName);
			if (layer < 0 && _names.Count < 32) { layer = _names.Count; _names.Add(layerName); }
			return layer;
		}

		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}
}
