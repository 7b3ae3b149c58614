/*
 * Lays out a set of card-level containers in an NGUI grid and, when one is selected, opens its
 * cards as an extra block of cells just after it, starting on a fresh row when rows are capped.
 * Clicks on a container go through OnCardLevelsContainerClick, which swaps the selection, dims the
 * other containers, relays out and then calls the outside callback. Reposition builds a slot list
 * from the active containers, their sort, the selected cards and null padding cells, then places
 * each slot. A background widget and a clipping panel frame the card row when the grid is
 * horizontal with a row limit.
 */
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

	/// <summary>
	/// Normal starts the first cell at 0, and Centered centres the first row or column on 0.
	/// CenteredIfFits centres only when the content fits the panel's view, and otherwise aligns it
	/// to the view's near edge.
	/// </summary>
	public Alignment alignment;

	/// <summary>
	/// Optional widget sized to one full row and shown behind the selected container's cards.
	/// </summary>
	public UIWidget cardsBackground;

	public UIPanel cardsBackgroundPanel;

	/// <summary>
	/// Null when nothing is open. Reposition inserts this container's cards into the layout.
	/// </summary>
	private CardLevelsContainer _currentSelectedContainer;

	/// <summary>
	/// Layout uses this list, not the transform's children, so only added containers are placed.
	/// </summary>
	private List<CardLevelsContainer> _collection = new List<CardLevelsContainer>();

	private Action<CardLevelsContainer> _onContainerClick;

	/// <summary>
	/// Set while removing so the Reposition inside the deselect call returns early, leaving one
	/// deferred layout instead.
	/// </summary>
	private bool _lockReposition;

	/// <summary>
	/// The background and clip region match exactly one row: maxPerLine cells wide and one cell
	/// high.
	/// </summary>
	protected override void Init()
	{
		base.Init();
		if (this.NeedUseCardsPanel())
		{
			int rowWidth = (int)(maxPerLine * cellWidth);
			int rowHeight = (int)cellHeight;
			if (this.cardsBackground != null)
			{
				cardsBackground.width = rowWidth;
				cardsBackground.height = rowHeight;
			}
			Vector4 baseClipRegion = cardsBackgroundPanel.baseClipRegion;
			baseClipRegion.z = rowWidth;
			baseClipRegion.w = rowHeight;
			cardsBackgroundPanel.baseClipRegion = baseClipRegion;
		}
	}

	public void SetCallback(Action<CardLevelsContainer> onContainerClick)
	{
		_onContainerClick = onContainerClick;
	}

	/// <summary>
	/// Null and already added containers are ignored.
	/// </summary>
	public void AddToCollection(CardLevelsContainer cardLevelsContainer)
	{
		if (!(cardLevelsContainer == null) && !_collection.Contains(cardLevelsContainer))
		{
			_collection.Add(cardLevelsContainer);
			Utils.ParentTo(cardLevelsContainer.gameObject, base.transform);
			// If the object was active, this pair makes Unity run its disable and then enable
			// handlers again.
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
			_lockReposition = true;
			if (_currentSelectedContainer == cardLevelsContainer)
			{
				SetCurrentSelected(null);
			}
			_collection.Remove(cardLevelsContainer);
			ClearCardLevelsContainer(cardLevelsContainer);
			_lockReposition = false;
			// Setting repositionNow to true defers the layout to the grid's next update, while
			// false leaves the layout as it is.
			repositionNow = reposition;
		}
	}

	/// <summary>
	/// Does not relayout or call the click callback, and the cards return to the grid transform.
	/// </summary>
	public void Clear()
	{
		_currentSelectedContainer = null;
		_collection.ForEach(ClearCardLevelsContainer);
		_collection.Clear();
	}

	/// <summary>
	/// Passing null or the container that is already selected clears the selection.
	/// </summary>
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
		// Until Init has run while playing, the layout is only flagged for later.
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
		List<Transform> slots = new List<Transform>();
		// Inactive containers are skipped, so they take no cell.
		_collection.ForEach(delegate(CardLevelsContainer o)
		{
			if (o.gameObject.activeSelf)
			{
				slots.Add(o.transform);
			}
		});
		if (sorted)
		{
			Sort(slots);
		}
		if (_currentSelectedContainer != null)
		{
			int afterSelected = slots.IndexOf(_currentSelectedContainer.transform);
			afterSelected++;
			_currentSelectedContainer.SetParentForCards(GetCardsParent(), activate: true);
			if (maxPerLine == 0)
			{
				// With no row limit everything is on one line, so the cards follow the container
				// directly.
				slots.InsertRange(afterSelected, _currentSelectedContainer.GetCards().ConvertAll((CardContainer o) => o.transform));
			}
			else
			{
				// The selected group's cards start on the next free row. With maxPerLine 4 and the
				// group at index 5: afterSelected is 6, offsetInLine is 2 and insertAt is 8, the
				// start of the third row.
				int offsetInLine = afterSelected % maxPerLine;
				int insertAt = ((offsetInLine == 0) ? afterSelected : (afterSelected + maxPerLine - offsetInLine));
				// If the next row starts past the end of the list, null cells pad the gap.
				if (insertAt > slots.Count)
				{
					slots.AddRange(Enumerable.Repeat((Transform)null, insertAt - slots.Count));
				}
				slots.InsertRange(insertAt, _currentSelectedContainer.GetCards().ConvertAll((CardContainer o) => o.transform));
				insertAt += _currentSelectedContainer.GetCards().Count;
				// When more containers follow and the cards end mid-row, nulls fill that row. With
				// maxPerLine 4, insertAt 8 and 3 cards: insertAt becomes 11 and one null is added,
				// so the next container starts at 12.
				if (slots.Count > insertAt && insertAt % maxPerLine != 0)
				{
					offsetInLine = insertAt % maxPerLine;
					slots.InsertRange(insertAt, Enumerable.Repeat((Transform)null, maxPerLine - offsetInLine));
				}
			}
		}
		if (this.NeedUseCardsPanel())
		{
			cardsBackgroundPanel.gameObject.SetActive(_currentSelectedContainer != null);
		}
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(base.gameObject);
		Bounds bounds = default(Bounds);
		bool firstBounds = true;
		List<GameObject> selectedObjects = null;
		if (scrollView != null && _currentSelectedContainer != null)
		{
			selectedObjects = _currentSelectedContainer.GetCards().ConvertAll((CardContainer o) => o.gameObject);
			selectedObjects.Add(_currentSelectedContainer.gameObject);
		}
		int indexInLine = 0;
		int lineIndex = 0;
		float startOffset = ((arrangement == Arrangement.Horizontal) ? CalcStartPositionX(slots.Count) : CalcStartPositionY(slots.Count));
		foreach (Transform item in slots)
		{
			Transform transform = item;
			if (item != null)
			{
				if (!NGUITools.GetActive(transform.gameObject) && hideInactive)
				{
					continue;
				}
				float z = transform.localPosition.z;
				Vector3 targetPosition = ((arrangement == Arrangement.Horizontal) ? new Vector3(startOffset + cellWidth * indexInLine, (0f - cellHeight) * lineIndex, z) : new Vector3(cellWidth * lineIndex, (0f - startOffset) - cellHeight * indexInLine, z));
				// Selected objects are moved to their target for a moment to measure the bounds
				// the scroll view must show, then put back so any animation starts from the old
				// place.
				if (selectedObjects != null && selectedObjects.Contains(transform.gameObject))
				{
					Vector3 oldPosition = transform.localPosition;
					transform.localPosition = targetPosition;
					if (firstBounds)
					{
						bounds = NGUIMath.CalculateRelativeWidgetBounds(scrollView.transform, transform);
						firstBounds = false;
					}
					else
					{
						bounds.Encapsulate(NGUIMath.CalculateRelativeWidgetBounds(scrollView.transform, transform));
					}
					transform.localPosition = oldPosition;
				}
				// The in-line coordinate changes at once. The row coordinate is sprung (strength
				// 15) in play with animateSmoothly, or set directly otherwise.
				Vector3 position = transform.localPosition;
				if (arrangement == Arrangement.Horizontal)
				{
					position.x = targetPosition.x;
				}
				else
				{
					position.y = targetPosition.y;
				}
				transform.localPosition = position;
				if (animateSmoothly && Application.isPlaying)
				{
					SpringPosition.Begin(transform.gameObject, targetPosition, 15f).updateScrollView = true;
				}
				else
				{
					transform.localPosition = targetPosition;
				}
			}
			// Null padding cells still advance the counters, but hidden inactive items skip this
			// through the continue.
			if (++indexInLine >= maxPerLine && maxPerLine > 0)
			{
				indexInLine = 0;
				lineIndex++;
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
				// With no cards, the background and clip offset keep their previous positions.
				if (cards.Count > 0)
				{
					int firstCardIndex = slots.FindIndex((Transform o) => o == cards[0].transform);
					Vector3 backgroundPosition = Vector3.zero;
					// Left edge of the first column, since cell positions are centres.
					backgroundPosition.x = startOffset - cellWidth * 0.5f;
					// firstCardIndex counts the padding nulls, so firstCardIndex / maxPerLine is the
					// card row's grid row. The background's corner sits half a cell up and left of
					// that row's first cell.
					backgroundPosition.y = (0f - cellHeight) * (firstCardIndex / maxPerLine) + cellHeight * 0.5f;
					if (cardsBackground != null)
					{
						cardsBackground.transform.localPosition = backgroundPosition;
					}
					Vector2 clipOffset = cardsBackgroundPanel.clipOffset;
					// The clip centre is half a row to the right and half a cell down from the
					// background's corner.
					clipOffset.x = backgroundPosition.x + maxPerLine * cellWidth * 0.5f;
					clipOffset.y = backgroundPosition.y - cellHeight * 0.5f;
					cardsBackgroundPanel.clipOffset = clipOffset;
				}
			}
		}
		// Scrolling to the selected bounds, with a margin of 10, takes priority over keeping the
		// grid within its panel.
		if (_currentSelectedContainer != null && scrollView != null)
		{
			UIUtils.MakeBoundVisibleInScrollView(scrollView, bounds, 10f);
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

	/// <summary>
	/// Orders containers by the id of their initial card, and any null pair compares as equal.
	/// </summary>
	protected override void Sort(List<Transform> list)
	{
		List<CardLevelsContainer> containers = list.ConvertAll((Transform o) => o.GetComponent<CardLevelsContainer>());
		containers.Sort(delegate(CardLevelsContainer first, CardLevelsContainer second)
		{
			if (first == null || second == null)
			{
				return 0;
			}
			return first.GetInitialCard().id.CompareTo(second.GetInitialCard().id);
		});
		for (int i = 0; i < containers.Count; i++)
		{
			list[i] = containers[i].transform;
		}
	}

	/// <summary>
	/// Before any change, the cards of the previously selected container are re-parented without
	/// the activate flag. A different, non-null container becomes selected and every other
	/// container is dimmed. The same container or null clears the selection and undims all. The
	/// callback receives the resulting selection, which may be null.
	/// </summary>
	private void OnCardLevelsContainerClick(CardLevelsContainer container)
	{
		Transform cardsParent = GetCardsParent();
		if (_currentSelectedContainer != null)
		{
			_currentSelectedContainer.SetParentForCards(cardsParent);
		}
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
			foreach (CardLevelsContainer item in _collection)
			{
				item.SetDimmed(dimmed: false);
			}
		}
		Reposition();
		if (_onContainerClick != null)
		{
			_onContainerClick(_currentSelectedContainer);
		}
	}

	/// <summary>
	/// Uses the same test as NeedUseCardsPanel, so cards sit under the clipping panel whenever that
	/// panel is in use.
	/// </summary>
	private Transform GetCardsParent()
	{
		return (maxPerLine != 0 && arrangement == Arrangement.Horizontal && cardsBackgroundPanel != null) ? cardsBackgroundPanel.transform : base.transform;
	}

	private bool NeedUseCardsPanel()
	{
		return maxPerLine != 0 && arrangement == Arrangement.Horizontal && cardsBackgroundPanel != null;
	}

	/// <summary>
	/// Reverses what AddToCollection and selection set: it puts the cards back under the grid,
	/// drops the click callback and undims.
	/// </summary>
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
		// childCount is the whole slot count, padding and cards included. It is capped at
		// maxPerLine when a limit exists.
		int columnCount = ((!((float)childCount > maxPerLine) || maxPerLine <= 0) ? childCount : maxPerLine);
		// Gives the first cell's centre so the row is centred on 0. Four cells of width 100 yield
		// -150, then -50, 50 and 150.
		float startX = columnCount * 0.5f * (0f - cellWidth) + cellWidth * 0.5f;
		if (alignment == Alignment.CenteredIfFits)
		{
			Vector4 baseClipRegion = mPanel.baseClipRegion;
			// A clip width of 0 falls back to the screen width.
			float viewWidth = ((baseClipRegion.z == 0f) ? Screen.width : baseClipRegion.z);
			if (columnCount * cellWidth > viewWidth)
			{
				// When the content is too wide, the first cell aligns with the left edge of the
				// clip view.
				startX = baseClipRegion.x - viewWidth * 0.5f + cellWidth * 0.5f;
			}
		}
		return startX;
	}

	private float CalcStartPositionY(int childCount)
	{
		if (alignment == Alignment.Normal)
		{
			return 0f;
		}
		// Height is capped at one column of maxPerLine cells, and maxPerLine 0 counts as one row.
		float rowCount = ((maxPerLine > 0) ? Mathf.Min(childCount, maxPerLine) : 1f);
		float startY = rowCount * 0.5f * (0f - cellHeight) + cellHeight * 0.5f;
		if (alignment == Alignment.CenteredIfFits)
		{
			Vector4 baseClipRegion = mPanel.baseClipRegion;
			float viewHeight = ((baseClipRegion.w == 0f) ? Screen.height : baseClipRegion.w);
			if (rowCount * cellHeight > viewHeight)
			{
				// Vertical layout uses -startOffset, so this places the first cell's centre half a
				// cell below the view's top edge.
				startY = 0f - baseClipRegion.y - viewHeight * 0.5f + cellHeight * 0.5f;
			}
		}
		return startY;
	}
}
