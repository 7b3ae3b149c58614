// Stand-in for NGUI's layout and scrolling (UIGrid, UIScrollView, UIWrapContent, UICenterOnChild...; plain replacement written from the game's callers).
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }
	public delegate void OnReposition();

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f, cellHeight = 200f;
	public bool animateSmoothly, sorted, keepWithinPanel, hideInactive = true;
	public OnReposition onReposition;
	protected UIPanel mPanel;
	protected bool mReposition, mInitDone;

	public bool repositionNow { get => mReposition; set { if (value) { mReposition = true; enabled = true; } } }

	protected virtual void Init()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
	}

	protected virtual void Start()
	{
		if (!mInitDone) Init();
		Reposition();
	}

	protected virtual void Update()
	{
		if (mReposition) Reposition();
	}

	protected virtual void Sort(List<Transform> list) => list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

	public virtual void Reposition()
	{
		if (!mInitDone) Init();
		mReposition = false;
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf) list.Add(c);
		}
		if (sorted) Sort(list);
		int x = 0, y = 0;
		foreach (Transform c in list)
		{
			float z = c.localPosition.z;
			Vector3 pos = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (animateSmoothly && Application.isPlaying) SpringPosition.Begin(c.gameObject, pos, 15f);
			else c.localPosition = pos;
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; y++; }
		}
		if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(t, true);
		onReposition?.Invoke();
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public bool canMoveHorizontally = true, canMoveVertically = true;
	/// <summary>
	/// Nothing here invokes these callbacks. NGUI's UIScrollView calls them when a drag starts or
	/// ends and when scrolling settles.
	/// </summary>
	public OnDragNotification onDragStarted, onDragFinished, onScrollFinished;
	UIPanel mPanel;
	Vector3 mStartPos;
	bool mInited;

	public UIPanel panel { get { CheckInited(); return mPanel; } }

	void Awake() => CheckInited();

	public void CheckInited()
	{
		if (mInited) return;
		mInited = true;
		mPanel = GetComponent<UIPanel>();
		mStartPos = transform.localPosition;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	public void ResetPosition()
	{
		CheckInited();
		MoveRelative(mStartPos - transform.localPosition);
	}

	public bool RestrictWithinBounds(bool instant)
	{
		UIPanel p = panel;
		if (p == null) return false;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		Vector3 c = p.CalculateConstrainOffset(b.min, b.max);
		if (!canMoveHorizontally) c.x = 0f;
		if (!canMoveVertically) c.y = 0f;
		if (c.sqrMagnitude < 1e-4f) return false;
		if (instant) MoveRelative(c);
		else SpringPanel.Begin(gameObject, transform.localPosition + c, 13f, 0f);
		return true;
	}
}

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100, maxIndex;

	// Lays the children out in name order, itemSize apart along the scroll view's axis.
	public void SortAlphabetically()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
		list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		bool vertical = sv != null && sv.canMoveVertically && !sv.canMoveHorizontally;
		for (int i = 0; i < list.Count; i++)
			list[i].localPosition = vertical ? new Vector3(0f, -i * itemSize, 0f) : new Vector3(i * itemSize, 0f, 0f);
	}

	// Every item stays where SortAlphabetically put it: there is nothing to recycle without a moving view.
	public void WrapContent() { }
}

/// <summary>
/// This component has no behaviour here. NGUI's version springs the scroll view onto the nearest
/// child and then calls onFinished.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
	public SpringPanel.OnFinished onFinished;
}

/// <summary>
/// This component is empty here. In NGUI it passes drags on its object to the scroll view.
/// </summary>
public class UIDragScrollView : MonoBehaviour { }
