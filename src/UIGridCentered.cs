/*
 * Lets the base grid lay out its children without animation, then shifts every counted child so
 * the box around their local positions is centred on the grid's origin.
 */
using UnityEngine;

/// <summary>
/// A UIGrid whose laid-out children are centred on the grid's own origin.
/// </summary>
public class UIGridCentered : UIGrid
{
	public void RepositionForce()
	{
		Reposition();
	}

	public override void Reposition()
	{
		bool smooth = animateSmoothly;
		// Smooth animation is turned off for the base layout and then restored, so the positions
		// read below are the ones the layout set.
		animateSmoothly = false;
		base.Reposition();
		animateSmoothly = smooth;

		Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = -min;
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (hideInactive && !c.gameObject.activeSelf)
				continue;
			Vector3 p = c.localPosition;
			min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
			max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
		}
		if (min.x > max.x)
			return;
		// Children at x 0, 100 and 200 shift by 100 to -100, 0 and 100.
		Vector3 shift = new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, 0);
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf)
				c.localPosition -= shift;
		}
	}
}
