/*
 * Widens the camera's viewport: Awake saves its starting rect and subscribes to screen resizes,
 * each of which calls Update directly; Update applies the width once, then disables itself.
 */
using UnityEngine;

public class ViewportRectAnchor : MonoBehaviour
{
	public enum Side
	{
		Center,
	}

	public Side side;

	private Rect _initialRect;

	void Awake()
	{
		if (camera != null)
		{
			_initialRect = camera.rect;
		}
		
		UICamera.onScreenResize += ScreenSizeChanged;
	}

	void OnDestroy()
	{
		UICamera.onScreenResize -= ScreenSizeChanged;
	}

	void ScreenSizeChanged()
	{
		Update();
	}

	void Update()
	{
		if (camera == null)
		{
			return;
		}
		
		float lineWidth = Mathf.Ceil(Screen.height / 3f * 4f);
		
		float widthDiff = (Screen.width - lineWidth) * 0.5f;

		Rect sideRect = _initialRect;
		// At 1920x1080 the 4:3 width is 1440, half the excess is 240, and 240/1920 adds 0.125 to
		// the rect width.
		widthDiff = Mathf.Clamp01(widthDiff / Screen.width);
		sideRect.width += widthDiff;
		camera.rect = sideRect;
		
		enabled = false;
	}
}
