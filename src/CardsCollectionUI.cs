/*
 * Shows a paged grid of card-level containers backed by a CardsCollectionData, which calls back
 * through IListener when its contents, page or sort order change. Init runs once and takes
 * numCol*numRow containers plus ten selected-card slots from LobbyUI pools. Reposition lays out
 * the current page; later layouts are deferred through repositionNow, which enables the component
 * so Update runs once. Clicking a container opens a selected-cards view whose slots are linked to
 * that container, and closing it restores the grid. Horizontal drags scrub the panel's tweeners
 * and switch page past a threshold; a switch hides the panel, and once OnEndDisappearAnim is
 * called a coroutine relays out and shows it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelroVan.GameData;

public class CardsCollectionUI : MonoBehaviour, CardsCollectionData.IListener
{
	/// <summary>
	/// Normal puts the first cell's center half a cell from the origin; Centered centers the grid
	/// on the origin; CenteredIfFits centers it unless the grid is larger than the panel clip
	/// region, then aligns it to the clip edge.
	/// </summary>
	public enum Alignment
	{
		Normal,
		Centered,
		CenteredIfFits
	}

	/// <summary>
	/// Read only by UpdateModeVisual, which picks frames and limit markers from it.
	/// </summary>
	public enum Mode
	{
		Normal,
		Evolve,
		Disassemble,
	}

	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int numCol = 4;
	public int numRow = 3;

	public Alignment alignment;

	public UILabel pageNumberLabel;
	public ButtonReference prevPageButton;
	public ButtonReference nextPageButton;
	public Vector2 pageColliderRelativeSize = Vector2.zero;

	public GameObject collectionRoot;
	public GameObject selectedCardsRoot;
	public float cardLevelContainerScale = 1f;
	public UIGridCentered selectedCardsGrid;
	public UILabel cardsInDeckLabel;

	bool _initDone = false;
	UIPanel _panel;
	bool _needReposition = false;
	int _itemsPerPage;
	/// <summary>
	/// -1 means no armor filter; any other value is an AccountData.ArmorType cast to int.
	/// </summary>
	int _currentArmorType = -1;

	CardsCollectionData _collecton;
	/// <summary>
	/// Filled once in Init; Reposition never uses more entries than this list holds.
	/// </summary>
	List<CardLevelsContainer> _cardLevelsContainers;
	CardLevelsContainer _selectedCardLevelsContainer;
	/// <summary>
	/// Ten slots that show the cards of the opened container; slots past its card count are hidden.
	/// </summary>
	List<CardContainer> _selectedCardContainers;

	System.Action<CardLevelsContainerData> _onContainerClick;
	System.Action<CardLevelsContainerData, CardContainer> _onCardClick;

	Mode _mode = Mode.Normal;

	/// <summary>
	/// Horizontal drag in units of 5/screen width, so a 100 px drag on a 1000 px screen adds 0.5;
	/// beyond ±0.5 the page switches.
	/// </summary>
	float _dragAmount = 0f;
	/// <summary>
	/// Set after a drag switches page so the rest of that gesture is ignored; cleared on the next
	/// press or release.
	/// </summary>
	bool _ignoreDrag = false;
	bool _dragDisabled = false;

	/// <summary>
	/// Only true is honored: it flags a layout and enables the component so the next Update
	/// performs it.
	/// </summary>
	public bool repositionNow
	{
		get { return _needReposition; }
		set
		{
			if (value)
			{
				_needReposition = true;
				enabled = true;
			}
		}
	}

	void Awake()
	{
		CheckInited();
	}

	/// <summary>
	/// Empties the collection and detaches this listener so the data no longer calls into a
	/// destroyed component.
	/// </summary>
	void OnDestroy()
	{
		if (_collecton != null)
		{
			_collecton.Clear();
			_collecton.SetListener(null);
		}
	}

	public void CheckInited()
	{
		if (!_initDone)
		{
			Init();
		}
	}

	/// <summary>
	/// Returns to the plain grid view: unlinks slots, empties data, hides the selected view, drops
	/// the armor filter, resets tweens and re-enables page buttons. Uses _panel and the container
	/// list, so Init must have run.
	/// </summary>
	public void Clear()
	{
		foreach (CardLevelsContainer container in _cardLevelsContainers)
		{
			container.RemoveLinkedCards();
		}

		_collecton.Clear();

		_selectedCardLevelsContainer = null;
		selectedCardsRoot.gameObject.SetActive(false);
		_currentArmorType = -1;

		UIUtils.ResetTweens(_panel.gameObject, false, false);
		UIUtils.ResetTweens(selectedCardsRoot, true, false);

		UIShowHide showHide = _panel.GetComponent<UIShowHide>();
		showHide.isActivated = true;
		showHide = selectedCardsRoot.GetComponent<UIShowHide>();
		showHide.isActivated = false;

		prevPageButton.instance.SetEnabled(true);
		nextPageButton.instance.SetEnabled(true);

		_ignoreDrag = false;
		_dragDisabled = false;
	}

	public void SetMode(Mode mode)
	{
		if (mode == _mode)
		{
			return;
		}

		_mode = mode;
		UpdateModeVisual();
	}

	public void SetCurrentArmorType(AccountData.ArmorType armorType)
	{
		_currentArmorType = (int) armorType;
	}

	public void SetVisible(bool visible)
	{
		collectionRoot.SetActive(visible);
	}

	/// <summary>
	/// Returns false when no selected view is open.
	/// </summary>
	public bool CloseSelectedCard()
	{
		return OnCloseSelectedCards();
	}

	public void SetContainerClickCallback(System.Action<CardLevelsContainerData> onContainerClick)
	{
		_onContainerClick = onContainerClick;
	}

	public void SetCardClickCallback(System.Action<CardLevelsContainerData, CardContainer> onCardClick)
	{
		_onCardClick = onCardClick;
	}

	public CardsCollectionData GetCollection()
	{
		CheckInited();
		return _collecton;
	}

	public List<CardLevelsContainer> GetCardLevelContainers()
	{
		return _cardLevelsContainers;
	}

	public List<CardContainer> GetSelectedCardContainers()
	{
		return _selectedCardContainers;
	}

	public void SetDragDisabled(bool disabled)
	{
		_dragDisabled = disabled;
	}

	/// <summary>
	/// Does nothing unless the collection advances. The selected view is closed first; if no page
	/// animation is pending, the slide start is forced negative and the panel is hidden, and the
	/// new page is laid out later in UpdateAndRunFadeOutAnimation. If an animation is pending, the
	/// index still advances and the pending coroutine shows the latest page.
	/// </summary>
	public bool NextPage()
	{
		bool result = false;
		if (_collecton.NextPage())
		{
			OnCloseSelectedCards();

			if (!_waitAnimationFinishCallback)
			{
				TweenPosition tweenPosition = _panel.GetComponent<TweenPosition>();
				if (tweenPosition != null)
				{
					tweenPosition.from.x = Mathf.Abs(tweenPosition.from.x) * -1f;
				}

				_waitAnimationFinishCallback = true;
				UIUtils.SetActive(_panel.gameObject, false, false);
			}

			result = true;
		}

		return result;
	}

	/// <summary>
	/// Mirror of NextPage, forcing the slide start to positive x.
	/// </summary>
	public bool PrevPage()
	{
		bool result = false;
		if (_collecton.PrevPage())
		{
			OnCloseSelectedCards();

			if (!_waitAnimationFinishCallback)
			{
				TweenPosition tweenPosition = _panel.GetComponent<TweenPosition>();
				if (tweenPosition != null)
				{
					tweenPosition.from.x = Mathf.Abs(tweenPosition.from.x);
				}

				_waitAnimationFinishCallback = true;
				UIUtils.SetActive(_panel.gameObject, false, false);
			}

			result = true;
		}

		return result;
	}

	/// <summary>
	/// True from a page switch until the panel has been laid out and shown again.
	/// </summary>
	bool _waitAnimationFinishCallback = false;
	/// <summary>
	/// Acts only when the selected view is hidden and a page switch is pending, so other disappear
	/// animations do not trigger a relayout.
	/// </summary>
	public void OnEndDisappearAnim()
	{
		// disappear of fade
		if (!selectedCardsRoot.gameObject.activeSelf && _waitAnimationFinishCallback)
		{
			StartCoroutine(UpdateAndRunFadeOutAnimation());
		}
	}

	/// <summary>
	/// Items per page is recomputed and pushed to the collection on every call, but containers and
	/// slots are created only the first time, so the container list keeps its first size.
	/// </summary>
	protected void Init()
	{
		if (numRow <= 0) numRow = 1;
		if (numCol <= 0) numCol = 1;

		if (_itemsPerPage != (numCol * numRow))
		{
			_itemsPerPage = numCol * numRow;
			if (_collecton != null)
			{
				_collecton.SetItemsPerPage(_itemsPerPage);
			}
		}

		if (_initDone)
		{
			return;
		}

		_initDone = true;
		_panel = NGUITools.FindInParents<UIPanel>(gameObject);

		// Each pooled container is parented here, scaled, and wired to this component's click
		// handlers.
		ObjectsPool<CardLevelsContainer> cardLevelsContainersPool = LobbyUI.GetCardLevelsContainersPool();
		_cardLevelsContainers = new List<CardLevelsContainer>();
		for (int i = 0; i < _itemsPerPage;i++)
		{
			CardLevelsContainer container = cardLevelsContainersPool.Get();
			Utils.ParentTo(container.gameObject, transform);
			container.transform.localScale = new Vector3(cardLevelContainerScale, cardLevelContainerScale, cardLevelContainerScale);
			
			container.SetOnContainerClickCallback(OnContainerClickCallback);
			container.SetOnCardClickCallback(OnCardClickCallback);
			_cardLevelsContainers.Add(container);
		}

		ObjectsPool<CardContainer> cardsPool = LobbyUI.GetCardsPool();
		_selectedCardContainers = new List<CardContainer>();
		// Slot label fonts are fixed at scale 2 for the count and 1 for the card.
		for (int i = 0; i < 10; i++) 
		{
			CardContainer container = cardsPool.Get();
			Utils.ParentTo(container.gameObject, selectedCardsGrid.transform);
			UIUtils.SetFixedFontScaleRecursively(container.cardsNumLabel.gameObject, 2f);
			UIUtils.SetFixedFontScaleRecursively(container.card.gameObject, 1f);
			_selectedCardContainers.Add(container);
		}

		selectedCardsRoot.gameObject.SetActive(false);
		
		_collecton = new CardsCollectionData();
		_collecton.SetListener(this);
		_collecton.SetItemsPerPage(_itemsPerPage);
		
		// The box collider that receives drags covers the grid, or a screen fraction per axis when
		// that fraction is above 0; e.g. 4 columns of 200 give 800 wide, but 0.5 on a 1920-wide
		// screen gives 960.
		if (collider != null)
		{
			BoxCollider boxCollider = GetComponent<BoxCollider>();
			if (boxCollider != null)
			{
				Vector3 pageColliderSize = new Vector3(numCol * cellWidth, numRow * cellHeight, boxCollider.size.z);
				
				Vector2 screenSize = UIUtils.GetScreenSize();
				if (pageColliderRelativeSize.x > 0f)
				{
					pageColliderSize.x = screenSize.x * pageColliderRelativeSize.x;
				}
				
				if (pageColliderRelativeSize.y > 0f)
				{
					pageColliderSize.y = screenSize.y * pageColliderRelativeSize.y;
				}

				boxCollider.size = pageColliderSize;
			}
		}
	}

	/// <summary>
	/// Lays out once and disables itself; Update only runs again after repositionNow is set.
	/// </summary>
	protected void Start () 
	{
		CheckInited();
		Reposition();
		enabled = false;
	}

	protected void Update ()
	{
		if (_needReposition)
		{
			Reposition();
		}
		enabled = false;
	}
	
	/// <summary>
	/// While playing, an active component that has not initialised only flags the layout for later.
	/// Card data listeners and slot links are removed before containers are set up again, then
	/// slots are relinked to the still-selected container.
	/// </summary>
	public void Reposition ()
	{
		if (Application.isPlaying && !_initDone && NGUITools.GetActive(this))	
		{
			_needReposition = true;
			return;
		}

		Init();
		_needReposition = false;

		Transform myTrans = transform;

		_collecton.RemoveCardDataListeners();
		if (_selectedCardLevelsContainer != null)
		{
			foreach (CardLevelsContainer container in _cardLevelsContainers)
			{
				container.RemoveLinkedCards();
			}
		}

		int x = 0;
		int y = 0;
		
		float startPositionX = CalcStartPositionX();
		float startPositionY = CalcStartPositionY();
		
		float offsetX = 0f;
		float offsetY = 0f;

		// Normal alignment offsets by half a cell so cell corners, not centers, start at the
		// origin.
		if (alignment == Alignment.Normal)
		{
			offsetX = cellWidth * 0.5f;
			offsetY = cellHeight * 0.5f;
		}

		List<CardLevelsContainerData> containers = _collecton.GetCurrentPage();
		
		int containerIndex = 0;
		foreach (CardLevelsContainerData data in containers)
		{
			if (containerIndex >= _cardLevelsContainers.Count) break;

			CardLevelsContainer container = _cardLevelsContainers[containerIndex];
			container.Setup(data);
			if (_currentArmorType != -1)
			{
				container.UpdateArmorTypes((AccountData.ArmorType) _currentArmorType);
			}
			
			float zPos = container.transform.localPosition.z;
			// E.g. Normal, 200 px cells, x=1, y=2 gives (0+200+100, -0-400-100) = (300, -500);
			// rows grow downward.
			Vector3 offset = new Vector3(startPositionX + cellWidth * x + offsetX, -startPositionY - cellHeight * y - offsetY, zPos);
			
			container.transform.localPosition = offset;
			
			containerIndex++;
			if (++x >= numCol)
			{
				x = 0;
				++y;
				if (y >= numRow) break;
			}
		}

		// Containers past the page's item count are hidden, which also makes UpdateModeVisual skip
		// them.
		for (int i = 0; i < _cardLevelsContainers.Count; i++)
		{
			_cardLevelsContainers[i].gameObject.SetActive(i < containerIndex);
		}

		if (_selectedCardLevelsContainer != null)
		{
			UpdateSelectedCards(_selectedCardLevelsContainer);
		}

		UpdateModeVisual();

		OnPageChanged();
	}

	/// <summary>
	/// Centered with 4 columns of 200 gives 4*0.5*-200+100 = -300, so centers sit at -300, -100,
	/// 100, 300. In CenteredIfFits, a grid wider than the clip width (Screen.width when the clip
	/// width is 0) starts at the clip's left edge plus half a cell instead.
	/// </summary>
	float CalcStartPositionX()
	{
		if (alignment == Alignment.Normal)
		{
			return 0f;
		}
		
		float itemsOnPageX = numCol;
		float startPositionX = itemsOnPageX * 0.5f * -cellWidth + cellWidth * 0.5f;
		
		if (alignment == Alignment.CenteredIfFits)
		{
			// fits check
			Vector4 clipRegion = _panel.baseClipRegion;
			
			float panelWidth = clipRegion.z == 0f ? Screen.width : clipRegion.z;
			
			if (itemsOnPageX * cellWidth > panelWidth)
			{
				startPositionX = clipRegion.x - (panelWidth * 0.5f) + cellWidth * 0.5f;
			}
		}
		
		return startPositionX;
	}
	
	/// <summary>
	/// Same as CalcStartPositionX for rows; Reposition negates the result, hence the negated clip
	/// center here.
	/// </summary>
	float CalcStartPositionY()
	{
		if (alignment == Alignment.Normal)
		{
			return 0f;
		}
		
		float itemsOnPageY = numRow;
		float startPositionY = itemsOnPageY * 0.5f * -cellHeight + cellHeight * 0.5f;
		
		if (alignment == Alignment.CenteredIfFits)
		{
			// fits check
			Vector4 clipRegion = _panel.baseClipRegion;
			
			float panelHeight = clipRegion.w == 0f ? Screen.height : clipRegion.w;
			
			if (itemsOnPageY * cellHeight > panelHeight)
			{
				startPositionY = -clipRegion.y - (panelHeight * 0.5f) + cellHeight * 0.5f;
			}
		}
		
		return startPositionY;
	}

	/// <summary>
	/// In Evolve a container gets a frame if any of its upgradable cards has at least 2 copies not
	/// used by the account, e.g. 3 owned with 2 used leaves 1, which is under the limit. Open slots
	/// show a limit marker when unused copies fall below 1 in Disassemble, or below 2 (0 for
	/// non-upgradable cards) in Evolve.
	/// </summary>
	void UpdateModeVisual()
	{
		AccountData account = ServerRequest.account;
		foreach (CardLevelsContainer container in _cardLevelsContainers)
		{
			if (!container.gameObject.activeSelf)
			{
				continue;
			}
						
			container.SetUpgradable(false);
			
			CardLevelsContainerData containerData = _collecton.FindContainerByInitialCard(container.GetInitialCard().id);
			
			if (_mode == Mode.Evolve)
			{
				bool showUpgradableFrame = false;
				foreach (KeyValuePair<int, int> pair in containerData.GetCards())
				{
					CardData cardData = CardsDB.Get(pair.Key);

					int limit = cardData.IsUpgradable() ? 2 : 0;
					bool limitReached = (pair.Value - account.HowManyCardsUsed(cardData.id)) < limit;
					
					if (cardData.IsUpgradable() && !limitReached)
					{
						showUpgradableFrame = true;
						break;
					}
				}

				container.SetUpgradable(showUpgradableFrame);
			}
		}

		if (_selectedCardLevelsContainer != null)
		{
			foreach (CardContainer cardContainer in _selectedCardContainers)
			{
				if (!cardContainer.gameObject.activeSelf)
				{
					continue;
				}

				if (_mode != Mode.Normal)
				{
					int limit = _mode == Mode.Disassemble ? 1 : (cardContainer.GetCard().IsUpgradable() ? 2 : 0);
					bool limitReached = (cardContainer.cardsNum - account.HowManyCardsUsed(cardContainer.GetCard().id)) < limit;

					cardContainer.SetLimitCardsVisible(limitReached);
					
					cardContainer.SetUpgradable(false);
					cardContainer.SetDepleted(false);
					
					if (_mode == Mode.Evolve)
					{
						cardContainer.SetUpgradable(cardContainer.GetCard().IsUpgradable() && !limitReached);
					}
				}
				else
				{
					cardContainer.SetLimitCardsVisible(false);
					cardContainer.SetUpgradable(false);
				}
			}
		}
	}

	/// <summary>
	/// A card incompatible with the current armor shows a popup and opens nothing. The selected
	/// view's slide start is set to the clicked container's position in the view's parent space, so
	/// it appears to grow from that cell.
	/// </summary>
	void OnContainerClickCallback(CardLevelsContainer container)
	{
		if (_currentArmorType != -1)
		{
			CardData cardData = container.GetInitialCard();
			if (!cardData.IsCompatibleArmorType((AccountData.ArmorType) _currentArmorType))
			{
				LobbyUI.ShowPopup("popup_card_not_compatible_with_armor", true);
				return;
			}
		}

		CardLevelsContainerData containerData = _collecton.FindContainerByInitialCard(container.GetInitialCard().id);

		TweenPosition tweenPosition = selectedCardsRoot.GetComponent<TweenPosition>();
		if (tweenPosition != null)
		{
			Vector3 position = container.transform.position;
			Transform t = selectedCardsRoot.transform.parent.transform;
			position = t.InverseTransformPoint(position);
			tweenPosition.from = position;
		}
			
		SetCardsCollectionVisible(false);

		UIUtils.SetActive(selectedCardsRoot, true, false);
		
		UpdateSelectedCards(container);
		UpdateModeVisual();

		if (_onContainerClick != null)
		{
			_onContainerClick(containerData);
		}
	}

	/// <summary>
	/// Relinks the container's cards into the slots and shows only as many slots as it has cards,
	/// rotation reset. Page buttons stay disabled while the view is open.
	/// </summary>
	void UpdateSelectedCards(CardLevelsContainer container)
	{
		CardLevelsContainerData containerData = _collecton.FindContainerByInitialCard(container.GetInitialCard().id);

		container.RemoveLinkedCards();
		container.LinkCards(_selectedCardContainers, containerData);

		int numCards = containerData.GetCards().Count;
		for (int i = 0; i < _selectedCardContainers.Count; i++)
		{
			_selectedCardContainers[i].gameObject.SetActive(i < numCards);
			
			_selectedCardContainers[i].SetCanRotate(true);
			_selectedCardContainers[i].ResetRotation();
		}
		
		selectedCardsGrid.RepositionForce();

		_selectedCardLevelsContainer = container;
		UpdateCardsInDeck();

		prevPageButton.instance.SetEnabled(false);
		nextPageButton.instance.SetEnabled(false);
	}

	/// <summary>
	/// The deck label is refreshed after the callback, which may change deck contents.
	/// </summary>
	void OnCardClickCallback(CardLevelsContainer container, CardContainer card)
	{
		if (_onCardClick != null)
		{
			CardLevelsContainerData containerData = _collecton.FindContainerData(container.GetInitialCard().id);

			_onCardClick(containerData, card);
			UpdateCardsInDeck();
		}
	}

	/// <summary>
	/// Returns false unless the view is open with a container; on close the callback receives null
	/// to signal nothing is selected.
	/// </summary>
	bool OnCloseSelectedCards()
	{
		if (!selectedCardsRoot.activeSelf ||
		    _selectedCardLevelsContainer == null)
		{
			return false;
		}

		foreach (CardLevelsContainer container in _cardLevelsContainers)
		{
			container.RemoveLinkedCards();
		}

		_selectedCardLevelsContainer = null;

		UIUtils.SetActive(selectedCardsRoot, false, false);

		SetCardsCollectionVisible(true);

		prevPageButton.instance.SetEnabled(true);
		nextPageButton.instance.SetEnabled(true);

		if (_onContainerClick != null)
		{
			_onContainerClick(null);
		}
		
		return true;
	}

	/// <summary>
	/// Counts cards in deck from the container in deck editor mode, otherwise from account usage,
	/// then builds one coloured glyph per deck slot: the first numCardsInDeck use the first colour
	/// tag, e.g. max 3 with 1 in deck gives one then two.
	/// </summary>
	void UpdateCardsInDeck()
	{
		if (_selectedCardLevelsContainer == null)
		{
			return;
		}

		CardLevelsContainerData containerData = _collecton.FindContainerByInitialCard(_selectedCardLevelsContainer.GetInitialCard().id);
		if (containerData == null)
		{
			return;
		}

		int numCardsInDeck = 0;
		
		if (containerData.IsDeckEditorMode())
		{
			numCardsInDeck = containerData.GetCardsInDeck();
		}
		else
		{
			AccountData account = ServerRequest.account;
			
			foreach (KeyValuePair<int, int> pair in containerData.GetCards())
			{
				numCardsInDeck += account.HowManyCardsUsed(pair.Key);
			}
		}

		string value = LocalizationUtils.LocalizeText("label_in_deck");
		value += ":";
		for (int i = 0; i < containerData.GetMaxCardsNumInDeck(); i++)
		{
			value += " ";
			value += (i < numCardsInDeck) ? "[A98F30]" : "[423712]";
			value += "⅓";
		}

		cardsInDeckLabel.text = value;
	}

	/// <summary>
	/// Waits a frame before laying out, flips the slide start so the panel enters from the side
	/// opposite its exit, shows the panel, then clears the pending flag.
	/// </summary>
	IEnumerator UpdateAndRunFadeOutAnimation()
	{
		yield return null;
			
		Reposition();
		TweenPosition tweenPosition = _panel.GetComponent<TweenPosition>();
		if (tweenPosition != null)
		{
			tweenPosition.from.x = -tweenPosition.from.x;
		}
		
		UIUtils.SetActive(_panel.gameObject, true, false);
		
		_waitAnimationFinishCallback = false;
	}

	void SetCardsCollectionVisible(bool visible)
	{
		TweenAlpha tweenAlpha = _panel.GetComponent<TweenAlpha>();
		UIUtils.PlayTweener(tweenAlpha, visible);
	}

	/// <summary>
	/// Closes the selected view if its container no longer exists in the data.
	/// </summary>
	public void OnCollectionChanged()
	{
		repositionNow = true;

		// check selected card remove
		if (_selectedCardLevelsContainer != null && _selectedCardLevelsContainer.GetInitialCard() != null &&
		    _collecton.FindContainerByInitialCard(_selectedCardLevelsContainer.GetInitialCard().id) == null)
		{
			OnCloseSelectedCards();
		}
	}

	public void OnPageChanged()
	{
		pageNumberLabel.text = _collecton.GetCurrentPageIndex() + "/" + _collecton.GetPagesCount();
	}

	public void OnSortChanged()
	{
		repositionNow = true;

		if (_selectedCardLevelsContainer != null)
		{
			OnCloseSelectedCards();
		}
	}

	/// <summary>
	/// A press starts a new drag measure; a release decides whether to switch page or snap back.
	/// </summary>
	public void OnPress(bool isPressed)
	{
		if (_dragDisabled)
		{
			return;
		}

		if (isPressed)
		{
			_dragAmount = 0f;
		}
		else
		{
			CheckNeedSwitchPage();
		}

		_ignoreDrag = false;
	}

	/// <summary>
	/// Every panel tweener is sampled at 1-|drag|, e.g. 0.3 gives 0.7, so dragging fades and slides
	/// the panel toward its hidden state; the slide start's sign follows the drag direction.
	/// </summary>
	public void OnDrag(Vector2 delta)
	{
		if (delta.x == 0f ||
		    _ignoreDrag || _dragDisabled)
		{
			return;
		}

		float amount = 5f * delta.x / Screen.width;
		
		_dragAmount += amount;

		float sample = Mathf.Clamp01(1f - Mathf.Abs(_dragAmount));

		UITweener[] tweeners = _panel.GetComponents<UITweener>();
		foreach (UITweener tweener in tweeners)
		{
			if (tweener.GetType() == typeof(TweenPosition))
			{
				TweenPosition tweenPosition = (TweenPosition) tweener;

				float xOffset = Mathf.Abs(tweenPosition.from.x);
				if (_dragAmount < 0f)
				{
					xOffset *= -1f;
				}
				tweenPosition.from.x = xOffset;
			}

			tweener.Sample(sample, false);
			tweener.tweenFactor = sample;
		}

		CheckNeedSwitchPage(true);
	}

	/// <summary>
	/// Past ±0.5, a leftward drag goes to the next page and a rightward one to the previous.
	/// Mid-drag below the threshold nothing is reset; on release it snaps tweeners back to 1. After
	/// a successful switch no snap is done because the page animation is running; a failed switch,
	/// as at the first or last page, snaps back.
	/// </summary>
	void CheckNeedSwitchPage(bool checkForDrag = false)
	{
		bool pageUpdated = true;
		if (Mathf.Abs(_dragAmount) > 0.5f)
		{
			if (_dragAmount < 0f)
			{
				pageUpdated = NextPage();
			}
			else
			{
				pageUpdated = PrevPage();
			}

			_dragAmount = 0f;
			_ignoreDrag = true;
		}
		else if (checkForDrag)
		{
			return;
		}

		// reset visual
		if (!_ignoreDrag || !pageUpdated)
		{
			UITweener[] tweeners = _panel.GetComponents<UITweener>();
			foreach (UITweener tweener in tweeners)
			{
				tweener.Sample(1f, false);
			}
		}
	}
}
