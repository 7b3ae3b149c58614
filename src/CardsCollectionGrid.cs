using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardsCollectionGrid : UIGrid
{
	public enum Alignment
	{
		Normal,
		Centered,
		CenteredIfFits
	}

	public Alignment alignment;

	public UIWidget cardsBackground;

	public UIPanel cardsBackgroundPanel;

	private CardLevelsContainer _currentSelectedContainer;

	private List<CardLevelsContainer> _collection = new List<CardLevelsContainer>();

	private Action<CardLevelsContainer> _onContainerClick;

	private bool _lockReposition;

	protected override void Init()
	{
		base.Init();
		if (this.NeedUseCardsPanel())
		{
			// The background covers exactly one full row: maxPerLine cells wide, one cell high.
			int num = (int)((float)maxPerLine * cellWidth);
			int num2 = (int)cellHeight;
			if (this.cardsBackground != null)
			{
				cardsBackground.width = num;
				cardsBackground.height = num2;
			}
			Vector4 baseClipRegion = cardsBackgroundPanel.baseClipRegion;
			baseClipRegion.z = num;
			baseClipRegion.w = num2;
			cardsBackgroundPanel.baseClipRegion = baseClipRegion;
		}
	}

	public void SetCallback(Action<CardLevelsContainer> onContainerClick)
	{
		_onContainerClick = onContainerClick;
	}

	public void AddToCollection(CardLevelsContainer cardLevelsContainer)
	{
		// Null and already added groups are ignored.
		if (!(cardLevelsContainer == null) && !_collection.Contains(cardLevelsContainer))
		{
			_collection.Add(cardLevelsContainer);
			Utils.ParentTo(cardLevelsContainer.gameObject, base.transform);
			// Deactivating and reactivating reruns the enable handlers after reparenting.
			cardLevelsContainer.gameObject.SetActive(false);
			cardLevelsContainer.gameObject.SetActive(true);
			cardLevelsContainer.SetDimmed(dimmed: false);
			cardLevelsContainer.SetOnContainerClickCallback(OnCardLevelsContainerClick);
		}
	}

	public void RemoveFromCollection(CardLevelsContainer cardLevelsContainer, bool reposition = true)
	{
		if (!(cardLevelsContainer == null))
		{
			// Deselecting calls Reposition while the group is still listed; the lock blocks that
			// pass, and repositionNow asks for one later.
			_lockReposition = true;
			if (_currentSelectedContainer == cardLevelsContainer)
			{
				SetCurrentSelected(null);
			}
			_collection.Remove(cardLevelsContainer);
			ClearCardLevelsContainer(cardLevelsContainer);
			_lockReposition = false;
			repositionNow = reposition;
		}
	}

	public void Clear()
	{
		_currentSelectedContainer = null;
		_collection.ForEach(ClearCardLevelsContainer);
		_collection.Clear();
	}

	public void SetCurrentSelected(CardLevelsContainer cardLevelContainer)
	{
		OnCardLevelsContainerClick(cardLevelContainer);
	}

	public override void Reposition()
	{
		if (_lockReposition)
		{
			return;
		}
		// In play mode the layout waits until Init has run.
		if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this))
		{
			mReposition = true;
			return;
		}
		if (!mInitDone)
		{
			Init();
		}
		mReposition = false;
		List<Transform> list = new List<Transform>();
		_collection.ForEach(delegate(CardLevelsContainer o)
		{
			if (o.gameObject.activeSelf)
			{
				list.Add(o.transform);
			}
		});
		if (sorted)
		{
			Sort(list);
		}
		if (_currentSelectedContainer != null)
		{
			// A hidden selected group gives index -1, so its cards go in from the first slot.
			int num = list.IndexOf(_currentSelectedContainer.transform);
			num++;
			_currentSelectedContainer.SetParentForCards(GetCardsParent(), activate: true);
			if (maxPerLine == 0)
			{
				list.InsertRange(num, _currentSelectedContainer.GetCards().ConvertAll((CardContainer o) => o.transform));
			}
			else
			{
				// The selected group's cards start on the next free row. With maxPerLine 4 and the
				// group at index 5: num is 6, num2 is 2 and num3 is 8, the start of the third row.
				int num2 = num % maxPerLine;
				int num3 = ((num2 == 0) ? num : (num + maxPerLine - num2));
				if (num3 > list.Count)
				{
					list.AddRange(Enumerable.Repeat((Transform)null, num3 - list.Count));
				}
				list.InsertRange(num3, _currentSelectedContainer.GetCards().ConvertAll((CardContainer o) => o.transform));
				num3 += _currentSelectedContainer.GetCards().Count;
				// Nulls fill the rest of the card row so later groups start on a new row. Three
				// cards inserted at 8 end at 11, and 11 % 4 = 3 adds one null. Nothing is padded
				// when no groups follow.
				if (list.Count > num3 && num3 % maxPerLine != 0)
				{
					num2 = num3 % maxPerLine;
					list.InsertRange(num3, Enumerable.Repeat((Transform)null, maxPerLine - num2));
				}
			}
		}
		if (this.NeedUseCardsPanel())
		{
			cardsBackgroundPanel.gameObject.SetActive(_currentSelectedContainer != null);
		}
		UIScrollView uIScrollView = NGUITools.FindInParents<UIScrollView>(base.gameObject);
		Bounds bounds = default(Bounds);
		bool flag = true;
		List<GameObject> list2 = null;
		if (uIScrollView != null && _currentSelectedContainer != null)
		{
			list2 = _currentSelectedContainer.GetCards().ConvertAll((CardContainer o) => o.gameObject);
			list2.Add(_currentSelectedContainer.gameObject);
		}
		int num4 = 0;
		int num5 = 0;
		float num6 = ((arrangement == Arrangement.Horizontal) ? CalcStartPositionX(list.Count) : CalcStartPositionY(list.Count));
		foreach (Transform item in list)
		{
			Transform transform = item;
			if (item != null)
			{
				if (!NGUITools.GetActive(transform.gameObject) && hideInactive)
				{
					continue;
				}
				float z = transform.localPosition.z;
				Vector3 vector = ((arrangement == Arrangement.Horizontal) ? new Vector3(num6 + cellWidth * (float)num4, (0f - cellHeight) * (float)num5, z) : new Vector3(cellWidth * (float)num5, (0f - num6) - cellHeight * (float)num4, z));
				if (list2 != null && list2.Contains(transform.gameObject))
				{
					// The item is moved to its target only to measure scroll bounds, then put back
					// so the spring starts from the old position.
					Vector3 localPosition = transform.localPosition;
					transform.localPosition = vector;
					if (flag)
					{
						bounds = NGUIMath.CalculateRelativeWidgetBounds(uIScrollView.transform, transform);
						flag = false;
					}
					else
					{
						bounds.Encapsulate(NGUIMath.CalculateRelativeWidgetBounds(uIScrollView.transform, transform));
					}
					transform.localPosition = localPosition;
				}
				// The arrangement axis is set at once; with animation on, only the other axis is
				// left to the spring.
				Vector3 localPosition2 = transform.localPosition;
				if (arrangement == Arrangement.Horizontal)
				{
					localPosition2.x = vector.x;
				}
				else
				{
					localPosition2.y = vector.y;
				}
				transform.localPosition = localPosition2;
				if (animateSmoothly && Application.isPlaying)
				{
					SpringPosition.Begin(transform.gameObject, vector, 15f).updateScrollView = true;
				}
				else
				{
					transform.localPosition = vector;
				}
			}
			// Null slots still advance the column, so they act as empty cells.
			if (++num4 >= maxPerLine && maxPerLine > 0)
			{
				num4 = 0;
				num5++;
			}
		}
		if (this.NeedUseCardsPanel())
		{
			if (cardsBackground != null)
			{
				cardsBackground.gameObject.SetActive(_currentSelectedContainer != null);
			}
			if (_currentSelectedContainer != null)
			{
				List<CardContainer> cards = _currentSelectedContainer.GetCards();
				if (cards.Count > 0)
				{
					int num7 = list.FindIndex((Transform o) => o == cards[0].transform);
					Vector3 zero = Vector3.zero;
					zero.x = num6 - cellWidth * 0.5f;
					// num7 counts the padding nulls, so num7 / maxPerLine is the card row's grid
					// row. The background's corner sits half a cell up and left of that row's
					// first cell.
					zero.y = (0f - cellHeight) * (float)(num7 / maxPerLine) + cellHeight * 0.5f;
					if (cardsBackground != null)
					{
						cardsBackground.transform.localPosition = zero;
					}
					Vector2 clipOffset = cardsBackgroundPanel.clipOffset;
					clipOffset.x = zero.x + (float)maxPerLine * cellWidth * 0.5f;
					clipOffset.y = zero.y - cellHeight * 0.5f;
					cardsBackgroundPanel.clipOffset = clipOffset;
				}
			}
		}
		if (_currentSelectedContainer != null && uIScrollView != null)
		{
			UIUtils.MakeBoundVisibleInScrollView(uIScrollView, bounds, 10f);
		}
		else if (mPanel != null && keepWithinPanel)
		{
			mPanel.ConstrainTargetToBounds(base.transform, false);
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}

	protected override void Sort(List<Transform> list)
	{
		// A transform without CardLevelsContainer compares equal to everything; sorting is by the
		// initial card id.
		List<CardLevelsContainer> list2 = list.ConvertAll((Transform o) => o.GetComponent<CardLevelsContainer>());
		list2.Sort(delegate(CardLevelsContainer first, CardLevelsContainer second)
		{
			if (first == null || second == null)
			{
				return 0;
			}
			return first.GetInitialCard().id.CompareTo(second.GetInitialCard().id);
		});
		for (int i = 0; i < list2.Count; i++)
		{
			list[i] = list2[i].transform;
		}
	}

	private void OnCardLevelsContainerClick(CardLevelsContainer container)
	{
		Transform cardsParent = GetCardsParent();
		if (_currentSelectedContainer != null)
		{
			_currentSelectedContainer.SetParentForCards(cardsParent);
		}
		// Clicking the selected group or passing null closes the row and undims every group.
		if (_currentSelectedContainer != container && container != null)
		{
			_currentSelectedContainer = container;
			_currentSelectedContainer.SetParentForCards(cardsParent, activate: true);
			foreach (CardLevelsContainer item in _collection)
			{
				item.SetDimmed(item != container);
			}
		}
		else
		{
			_currentSelectedContainer = null;
			foreach (CardLevelsContainer item2 in _collection)
			{
				item2.SetDimmed(dimmed: false);
			}
		}
		Reposition();
		if (_onContainerClick != null)
		{
			_onContainerClick(_currentSelectedContainer);
		}
	}

	private Transform GetCardsParent()
	{
		// Cards go under the background panel only when NeedUseCardsPanel holds.
		return (maxPerLine != 0 && arrangement == Arrangement.Horizontal && cardsBackgroundPanel != null) ? cardsBackgroundPanel.transform : base.transform;
	}

	private bool NeedUseCardsPanel()
	{
		return maxPerLine != 0 && arrangement == Arrangement.Horizontal && cardsBackgroundPanel != null;
	}

	private void ClearCardLevelsContainer(CardLevelsContainer container)
	{
		if (!(container == null))
		{
			container.SetParentForCards(base.transform);
			container.SetOnContainerClickCallback(null);
			container.SetDimmed(dimmed: false);
		}
	}

	private float CalcStartPositionX(int childCount)
	{
		if (alignment == Alignment.Normal)
		{
			return 0f;
		}
		// Width is capped at one row. For 3 cells of width 100 the start is -100, giving -100, 0
		// and 100.
		int num = ((!((float)childCount > (float)maxPerLine) || maxPerLine <= 0) ? childCount : maxPerLine);
		float num2 = (float)num * 0.5f * (0f - cellWidth) + cellWidth * 0.5f;
		if (alignment == Alignment.CenteredIfFits)
		{
			Vector4 baseClipRegion = mPanel.baseClipRegion;
			// A clip width of zero falls back to the screen width; a grid too wide for it is
			// left-aligned.
			float num3 = ((baseClipRegion.z == 0f) ? (float)Screen.width : baseClipRegion.z);
			if ((float)num * cellWidth > num3)
			{
				num2 = baseClipRegion.x - num3 * 0.5f + cellWidth * 0.5f;
			}
		}
		return num2;
	}

	private float CalcStartPositionY(int childCount)
	{
		if (alignment == Alignment.Normal)
		{
			return 0f;
		}
		// Height is capped at one column of maxPerLine cells, and maxPerLine 0 counts as one row.
		float num = ((maxPerLine > 0) ? ((float)Mathf.Min(childCount, maxPerLine)) : 1f);
		float num2 = num * 0.5f * (0f - cellHeight) + cellHeight * 0.5f;
		if (alignment == Alignment.CenteredIfFits)
		{
			Vector4 baseClipRegion = mPanel.baseClipRegion;
			float num3 = ((baseClipRegion.w == 0f) ? ((float)Screen.height) : baseClipRegion.w);
			if (num * cellHeight > num3)
			{
				num2 = 0f - baseClipRegion.y - num3 * 0.5f + cellHeight * 0.5f;
			}
		}
		return num2;
	}
}
