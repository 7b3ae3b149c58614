using UnityEngine;

/// <summary>
/// Extension-method shortcuts to Utils, UIUtils and LocalizationUtils on GameObjects and text keys.
/// </summary>
public static class Extensions
{
	public static void ParentTo(this GameObject obj, Transform parent)
	{
		Utils.ParentTo(obj, parent);
	}

	public static void SetLayerRecursively(this GameObject obj, int layer)
	{
		Utils.SetLayerRecursively(obj, layer);
	}

	public static int GetDepthSize(this GameObject obj)
	{
		return UIUtils.GetDepthSize(obj);
	}

	public static void IncreaseWidgetDepth(this GameObject obj, int depth)
	{
		UIUtils.IncreaseWidgetDepth(obj, depth);
	}

	public static string LocalizeText(this string key)
	{
		return LocalizationUtils.LocalizeText(key, null);
	}
}
