// Stand-in for UnityEngine's LayerMask (plain replacement written from the game's callers; only Unity's built-in layer names are known).
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] _builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public int value;

		public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(_builtIn, layerName);

		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}
}
