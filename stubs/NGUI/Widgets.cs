// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UISprite, UITexture, UILabel, UIPanel...; plain replacement written from the game's callers).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Widgets and panels here only hold values: nothing is drawn and no draw calls are built, unlike
/// NGUI.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
	public Transform cachedTransform => transform;
	public GameObject cachedGameObject => gameObject;
	public abstract Vector3[] worldCorners { get; }

	protected Vector3[] Corners(float cx, float cy, float w, float h)
	{
		float x0 = cx - w * 0.5f, x1 = cx + w * 0.5f, y0 = cy - h * 0.5f, y1 = cy + h * 0.5f;
		Transform t = transform;
		return new[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)), t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
	}
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100, height = 100, depth;
	public Texture mainTexture;

	public override float alpha { get => color.a; set => color.a = value; }
	/// <summary>
	/// Corners are taken around the transform's origin, as NGUI's default centre pivot gives; this
	/// stub has no pivot to shift them.
	/// </summary>
	public override Vector3[] worldCorners => Corners(0f, 0f, width, height);
}

public class UIBasicSprite : UIWidget
{
	float mFill = 1f;
	public float fillAmount { get => mFill; set => mFill = Mathf.Clamp01(value); }
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIBasicSprite { }

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public string text = "";
	public Overflow overflowMethod;
	public float fixedFontScale = 1f;

	public static void SetFixedFontScale(UILabel label, float scale) { if (label != null) label.fixedFontScale = scale; }
}

public class UIAtlas : MonoBehaviour { }

public class UIDrawCall
{
	public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	public UIDrawCall.Clipping clipping;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset, clipSoftness;

	public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }

	public Vector4 finalClipRegion
	{
		get
		{
			if (clipping == UIDrawCall.Clipping.None) return new Vector4(0f, 0f, Screen.width, Screen.height);
			return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
		}
	}

	public float width => finalClipRegion.z;
	public float height => finalClipRegion.w;
	public override Vector3[] worldCorners { get { Vector4 r = finalClipRegion; return Corners(r.x, r.y, r.z, r.w); } }

	// The offset that moves the [min, max] box inside the clip area (or lines it up with the area's low edge when larger).
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 r = finalClipRegion;
		float sx = clipping == UIDrawCall.Clipping.SoftClip ? clipSoftness.x : 0f, sy = clipping == UIDrawCall.Clipping.SoftClip ? clipSoftness.y : 0f;
		return new Vector3(Fit(min.x, max.x, r.x - r.z * 0.5f + sx, r.x + r.z * 0.5f - sx), Fit(min.y, max.y, r.y - r.w * 0.5f + sy, r.y + r.w * 0.5f - sy), 0f);
	}

	static float Fit(float c0, float c1, float a0, float a1)
	{
		if (c1 - c0 > a1 - a0) return c0 > a0 ? a0 - c0 : c1 < a1 ? a1 - c1 : 0f;
		return c0 < a0 ? a0 - c0 : c1 > a1 ? a1 - c1 : 0f;
	}

	public bool ConstrainTargetToBounds(Transform target, bool immediate)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, target);
		Vector3 offset = CalculateConstrainOffset(b.min, b.max);
		if (offset.sqrMagnitude <= 0f) return false;
		if (immediate) target.localPosition += offset;
		else SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
		return true;
	}
}

public class UIRoot : MonoBehaviour
{
	public int activeHeight = 720;
	public float pixelSizeAdjustment => Screen.height > 0 ? (float)activeHeight / Screen.height : 1f;
}

public class UIAnchor : MonoBehaviour { }

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public bool isSelected;

	void Awake() { if (label == null) label = GetComponentInChildren<UILabel>(); }

	public string value
	{
		get => label != null ? label.text : "";
		set { if (label != null) label.text = value ?? ""; }
	}
}

public class UIProgressBar : UIWidgetContainer
{
	float mValue;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get => mValue;
		set { float v = Mathf.Clamp01(value); if (v == mValue) return; mValue = v; EventDelegate.Execute(onChange); }
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;

	void OnEnable() => OnLocalize();

	public void OnLocalize()
	{
		UILabel lbl = GetComponent<UILabel>();
		if (lbl != null && !string.IsNullOrEmpty(key)) lbl.text = Localization.Get(key);
	}
}
