/*
 * Lets the player edit the card deck for one armor type by moving copies between a collection
 * table and a deck grid, keeping counts on both sides. SetUserAndDeck has to run before the screen
 * activates. OnActivated then fills the collection from the account's owned cards and the deck
 * from the account's saved deck, and OnDeactivated returns the deck containers to their pool.
 * Clicking a collection card goes through AddCardToDeck, and clicking a deck card moves one copy
 * back; both flag the deck as modified and refresh the size label. Leaving with changes either
 * saves, or asks whether to leave without saving if the size is out of range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class DeckCardsEditorUI : SwitchableScreen
{
		public CardsCollectionUI cardsTable = null;
		public DeckGrid deckTable = null;
		public UIScrollView deckScrollView = null;
		public CardContainer cardInDeckPrefab = null;
		public CardUI detailedDeckCard = null;
		public GameObject detailedDeckCardRoot = null;
		public UILabel cardsNum = null;
		public GameObject[] classIcons = null;
		public ButtonReference[] sortOptions = null;
		public GameObject cardToDeckEffectPrefab = null;
		public GameObject cardFromDeckEffectPrefab = null;
		
		private List<CardLevelsContainer> _userCards = null;
		/// <summary>
		/// Deck contents keyed by card id. Each container's cardsNum is the number of copies in the
		/// deck, and an entry is removed when that number reaches zero.
		/// </summary>
		private Dictionary<int,CardContainer> _deckCards = null;
		private AccountData _account = null;
		/// <summary>
		/// Casting -1 marks that no armor has been chosen yet. SetUserAndDeck stores a real value
		/// only when the account passes its checks.
		/// </summary>
		private AccountData.ArmorType _armorType = (AccountData.ArmorType)(-1);
		/// <summary>
		/// Only player clicks set this flag. OnActivated clears it after filling, so loading the
		/// saved deck does not count as a change.
		/// </summary>
		private bool _deckWasModified = false;
		private Dictionary<int,int> _convertedUserDeck = null;
		private CardsCollectionData.SortType _currentSortType = CardsCollectionData.SortType.All;
		private GameButtonUI _currentSortTypeButton = null;
		/// <summary>
		/// Reusable deck containers. Prepare creates the pool, AddCardToDeck takes from it, and
		/// removal and OnDeactivated give containers back.
		/// </summary>
		private ObjectsPool<CardContainer> _cardsInDeckPool = null;
		/// <summary>
		/// Local y of the deck panel's top visible edge. OnDeckCardHold uses it to keep the
		/// detailed card inside the panel.
		/// </summary>
		private Vector3 _deckStartPosition = Vector3.zero;
		/// <summary>
		/// A zero size means the bounds have not been measured yet; OnActivated measures them once.
		/// </summary>
		private Bounds _detailedCardBound = new Bounds();

		/// <summary>
		/// Returns null when the id is not in the deck, or before Prepare has created the
		/// dictionary.
		/// </summary>
		public CardContainer GetDeckCard(int cardId)
		{
				CardContainer container = null;
				if (_deckCards != null) _deckCards.TryGetValue(cardId, out container);
				return container;
		}

		//--------------------- OVERRIDE ---------------------------

		protected override void Prepare()
		{
				windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
				
				_userCards = new List<CardLevelsContainer>();
				_deckCards = new Dictionary<int, CardContainer>();
				
				windowFrame.AttachToCorner(Corner.RightDown, cardsNum.transform.parent.gameObject);
				
				windowFrame.SwitchToVariant2();
				
				// Fifteen deck containers are created up front from cardInDeckPrefab.
				_cardsInDeckPool = new ObjectsPool<CardContainer>(transform, 15, cardInDeckPrefab);
				
				cardsTable.SetContainerClickCallback(OnContainerClick);
				cardsTable.SetCardClickCallback(OnCardClick);
				
				// The effects shown when cards are added to or removed from the deck come from
				// these two pools of ten each.
				SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(cardToDeckEffectPrefab, 10);
				SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(cardFromDeckEffectPrefab, 10);
				
				detailedDeckCard.SetUseBigHeader(false);

                detailedDeckCard.SetDescriptionHintsVisible(false);

                detailedDeckCard.SetCanRotate(false);

                // The top edge is half the clip height minus the soft edge. For example, a clip
                // height of 600 with softness 20 gives y = 300 - 20 = 280.
                UIPanel panel = deckScrollView.GetComponent<UIPanel>();
				
				// NGUI padding is ignored
				_deckStartPosition = new Vector3(0f, panel.finalClipRegion.w * 0.5f - panel.clipSoftness.y, 0f);
		}

		protected override void OnActivated()
		{
				// Relies on SetUserAndDeck having already stored the account and armor type.
				cardsTable.SetCurrentArmorType(_armorType);

                // Owned cards with zero copies are skipped. The rest go into the collection before
                // the deck is built, because AddCardToDeck takes its copies out of the collection.
                foreach (AccountData.AccountCard card in _account.cardsOwned.Values)
                {
                    if (card.count == 0) continue;
						
				    AddCard(card.cardId, card.count);
                }

				cardsTable.GetCollection().PrepareForUseInDeckEditor();
				
				foreach (AccountData.DeckCard card in _account.GetDeck(_armorType).cards)
				{
                        if (card.count == 0) continue;
						
						// Saved deck cards are added in initialization mode, which skips scrolling
						// and grid repositioning for each card. The grid is repositioned once
						// below. A card that fails any of AddCardToDeck's checks is left out.
						AddCardToDeck(card.cardId, card.count, true);
				}

				UpdateCardsNum();
				
				gameObject.SetActive(true);

                if (detailedDeckCardRoot != null)
				{
						if (_detailedCardBound.size.Equals(Vector3.zero))
						{
								// Bounds of the detailed card relative to its root. Only the
								// height is used later, when placing the card.
								_detailedCardBound = NGUIMath.CalculateRelativeWidgetBounds(detailedDeckCardRoot.transform, detailedDeckCard.transform);
						}
						detailedDeckCardRoot.SetActive(false);
				}
				
				cardsTable.Reposition();
				
				UIUtils.ForceGridReposition(deckTable);
				
				// Clears a flag that may still be set from the previous time the screen was open.
				_deckWasModified = false;
				
				ResetScrollView(deckScrollView);
				
				// An invalid sort type gets past SortCards' same-type check, so the All option is
				// highlighted and applied on every activation.
				_currentSortType = (CardsCollectionData.SortType)(-1);
				SortCards(CardsCollectionData.SortType.All);
		}

		protected override void OnDeactivated()
		{
				ResetScrollView(deckScrollView);

                // Every deck container goes back to the pool before the dictionary is cleared, so
                // the next activation starts with an empty deck.
                foreach (KeyValuePair<int, CardContainer> pair in _deckCards)
                {
                    _cardsInDeckPool.Return(pair.Value);
                }
				_deckCards.Clear();
				
				cardsTable.Clear();
				
				// Card Levels Containers
				ObjectsPool<CardLevelsContainer> cardLevelsContainersPool = LobbyUI.GetCardLevelsContainersPool();
				_userCards.ForEach(card =>
				{
						card.Clear();
						cardLevelsContainersPool.Return(card);
				});
				_userCards.Clear();
		}


		//---------------------- DATA -----------------------------
		
		private void AddCard(int cardId, int cardsCount)
		{
				CardsCollectionData cardsCollection = cardsTable.GetCollection();
				
				cardsCollection.AddToCollection(cardId, cardsCount);
		}

		/// <summary>
		/// Clears any pending converted deck. If the account is null, has no owned cards, or the
		/// armor is locked, the previous account and armor type are kept.
		/// </summary>
		public void SetUserAndDeck(AccountData account, AccountData.ArmorType armorType)
		{
				_convertedUserDeck = null;
				if (account == null || account.cardsOwned == null || !account.IsArmorUnlocked(armorType))
				{
						return;
				}

				_account = account;
				_armorType = armorType;

				// class icons
				for (int i = 0; i < classIcons.Length; ++i)
				{
						// Only the icon whose index equals the armor type's integer value is
						// active.
						UIUtils.SetActive(classIcons[i], i == ((int)armorType));
				}
		}

		//----------------------- INPUT ---------------------------

		public void OnBackClick()
		{
				// If a collection card is selected, back only closes that card and goes no
				// further.
				if (!cardsTable.CloseSelectedCard())
				{
						if (!_deckWasModified)
						{
								base.OnBackClick();
						}
						else
						{
								// An unchanged deck leaves straight away. A changed deck of valid
								// size is saved, and Save also closes the screen.
								int cardsNumInDeck = GetCardsNumInDeck();

								if (cardsNumInDeck < GameParameters.minDeckSize || cardsNumInDeck > GameParameters.maxDeckSize)
								{
										// When the size is out of range, the revert button leaves
										// without saving and cancel keeps the editor open.
										MessageBox.ShowMessage(
												"dialog_text_invalid_deck_return_or_revert",
												null,
												null
												, "button_revert", delegate
												                   {
												                   		base.OnBackClick();
												                   }
												, "button_cancel", null);
										
								}
								else
								{
										Save();
								}
						}
				}
		}
		
		private void OnContainerClick(CardLevelsContainerData cardLevelsContainer)
		{
				// Deck cards that are not in the clicked level container are dimmed. A null
				// container undims all of them.
				foreach (KeyValuePair<int,CardContainer> pair in _deckCards)
				{
						pair.Value.SetDimmed(cardLevelsContainer != null && !cardLevelsContainer.Contains(pair.Key));
				}
				
				if (cardLevelsContainer != null)
				{
						// Deck entries for the clicked container's cards are gathered and scrolled
						// into view together, with a margin of 10.
						List<GameObject> visibleCards = new List<GameObject>();
						foreach (KeyValuePair<int,int> pair in cardLevelsContainer.GetCards())
						{
								CardContainer tempContainer = null;
								if (_deckCards.TryGetValue(pair.Key, out tempContainer))
								{
										visibleCards.Add(tempContainer.gameObject);
								}
						}
						if (visibleCards.Count > 0)
						{
								UIUtils.MakeObjectsVisibleInScrollView(deckScrollView, visibleCards, 10f);
						}
				}
		}
		
		public void OnCardClick(CardLevelsContainerData cardLevelsContainer, CardContainer cardContainer)
		{
				// Moves one copy. The effect, the modified flag and the label update happen only
				// if AddCardToDeck accepts the copy.
				if (AddCardToDeck(cardContainer.GetCard().id, 1))
				{
						ShowEffectOnContainer(cardContainer.gameObject, cardToDeckEffectPrefab);
						_deckWasModified = true;

						UpdateCardsNum();
				}
				
		}

		private bool AddCardToDeck(int cardId, int cardsCount, bool initialization = false)
		{
				// Checks run in this order: deck full, level container exists, card fits the
				// armor, enough copies in the collection. Any failure returns false before the
				// deck changes.
				if (GetCardsNumInDeck() >= GameParameters.maxDeckSize)
				{
						LobbyUI.ShowPopup("popup_deck_limit_reached");
						return false;
				}
				
				// get level container data
				CardLevelsContainerData levelsContainerData = FindContainer(cardId);
				if (levelsContainerData == null)
				{
						Debug.LogError("No card container found for cardInDeck " + cardId + "(" + CardsDB.Get(cardId) + ")");
						return false;
				}
				
				// check if in class
				if (!levelsContainerData.GetInitialCard().IsCompatibleArmorType(_armorType))
				{
						Debug.LogError("Card : " + CardsDB.Get(cardId) + " not for armor: " + _armorType);
						return false;
				}
				
				// decrease from collection
				if (!levelsContainerData.DecreaseCardsNum(cardId, cardsCount))
				{
						// DecreaseCardsNum refuses when the collection cannot give the copies. The
						// limit popup appears only if some copies are left, so a card with none
						// left fails with no popup.
						if(levelsContainerData.GetCardsNum(cardId) != 0)
						{
								LobbyUI.ShowPopup("popup_card_in_deck_limit_reached");
						}
						return false;
				}
				
				// add to deck
				if (_deckCards.ContainsKey(cardId))
				{
						_deckCards[cardId].SetCardsNum(_deckCards[cardId].cardsNum + cardsCount);
						
						if (!initialization)
						{
								UIUtils.MakeObjectVisibleInScrollView(deckScrollView, _deckCards[cardId].gameObject, 10f);
						}
						
						return true;
				}
				
				// A new entry takes a pooled container, with click and hold listeners for removing
				// and previewing the card.
				CardContainer cardContainerInDeck = _cardsInDeckPool.Get();
                
				cardContainerInDeck.SetListener(OnDeckCardClick);
				cardContainerInDeck.SetHoldListener(OnDeckCardHold);
				cardContainerInDeck.SetCard(CardsDB.Get(cardId), cardsCount);
				
				cardContainerInDeck.SetDimmed(false);
				
				Utils.ParentTo(cardContainerInDeck.gameObject, deckTable.transform);
				
				// Deactivating and reactivating after reparenting re-runs the container's disable
				// and enable callbacks.
				cardContainerInDeck.gameObject.SetActive(false);
				cardContainerInDeck.gameObject.SetActive(true);
				
				_deckCards[cardId] = cardContainerInDeck;
				
				// Outside initialization, the grid is repositioned at once and scrolls to the new
				// entry. During initialization, OnActivated does both once at the end.
				if (!initialization)
				{
						deckTable.Reposition();

						UIUtils.MakeObjectVisibleInScrollView(deckScrollView, cardContainerInDeck.gameObject, 10f);
				}

				return true;
		}
		
		private void OnDeckCardClick(CardContainer cardContainer)
		{
				if (cardContainer == null || cardContainer.cardsNum == 0)
				{
						return;
				}
				
				// Get card
				CardData cardData = cardContainer.GetCard();
				if (cardData == null)
				{
						Debug.LogError("Container has null card!");
						return;
				}
				
				// Get corresponding level container from deck
				CardLevelsContainerData levelsContainerData = FindContainer(cardData.id);
				if (levelsContainerData == null)
				{
						return;
				}

				// Add to collection, remove from deck
				cardsTable.GetCollection().AddToCollection(cardData.id, 1);
				
				ShowEffectOnContainer(cardContainer.gameObject, cardFromDeckEffectPrefab);

				cardContainer.DecreaseCardsNum();
				// At zero copies the entry leaves the dictionary, returns to the pool, and the
				// grid closes the gap.
				if (cardContainer.cardsNum == 0)
				{
                        _deckCards.Remove(cardData.id);
                        _cardsInDeckPool.Return(cardContainer);
                        deckTable.Reposition();
				}
				
				_deckWasModified = true;
				
				UpdateCardsNum();
		}
		
		private void OnDeckCardHold(CardContainer cardContainer, bool isHold)
		{
				if (detailedDeckCardRoot == null)
				{
						Debug.LogError("detailedDeckCardRoot is null!");
						return;
				}
				
				// Releasing the hold hides the detailed card. Holding shows it beside the held
				// deck card.
				if (!isHold)
				{
						detailedDeckCardRoot.SetActive(false);
						return;
				}

				if (cardContainer == null)
				{
						Debug.LogError("Container is null!");
						return;
				}
				
				CardData cardData = cardContainer.GetCard();
				if (cardData == null)
				{
						Debug.LogError("Container has null card!");
						return;
				}
				
				detailedDeckCard.SetCard(cardData);
				
				// Set position of detailed card
				Transform relatTrans = detailedDeckCardRoot.transform.parent;
				// The held card's world position is converted into the root parent's space, and
				// only its y is copied onto the detailed card.
				Vector3 pos = relatTrans.InverseTransformPoint(cardContainer.transform.position);
				Vector3 p = detailedDeckCardRoot.transform.localPosition;

				p.y = pos.y;

				// h is half the detailed card's scaled height. The two checks keep its top below
				// the deck's top edge and its bottom above the mirrored bottom edge, offset by the
				// parent's y. For example, with a top edge of 280, h of 100 and the card at y 250,
				// 350 > 280, so p.y becomes 180.
				float h = _detailedCardBound.size.y * detailedDeckCardRoot.transform.localScale.y * 0.5f;

				if (p.y + h > _deckStartPosition.y)
				{
						p.y = _deckStartPosition.y - h;
				}
				if (p.y - h < -_deckStartPosition.y - relatTrans.localPosition.y)
				{
						p.y = -_deckStartPosition.y - relatTrans.localPosition.y + h;
				}
				
				detailedDeckCardRoot.transform.localPosition = p;
				
				detailedDeckCardRoot.SetActive(true);
		}
		
		private void Save()
		{
            if (!_deckWasModified) return;
				
				// Copies each entry's count into a map from card id to count. It is written into
				// the account and saved locally, the screen closes, and then the same map is sent
				// to the server.
				_convertedUserDeck = new Dictionary<int, int>();
                foreach (KeyValuePair<int, CardContainer> pair in _deckCards)
                {
						_convertedUserDeck[pair.Key] = pair.Value.cardsNum;
				}
				
				if (_convertedUserDeck != null)
				{
						// save offline
						AccountUtils.ModifyDeck(_account, _armorType, _convertedUserDeck);
						Utils.SaveAccount();
				}

				MessageBox.HideMessage();
				CloseScreen();
				
				// save online
				ServerRequest.ModifyDeck(_armorType, _convertedUserDeck);
				_convertedUserDeck = null;
				
				// The edited armor becomes the selected one, and the model for the account's hero
				// unit is destroyed.
				_account.selectedArmor = _armorType;
				
				SingletonOneScene<CharactersModelsManager>.Instance().DestroyModel(_account.GetPlayerUnitDataId(AccountData.PlayerUnits.Hero), -1, true);
		}
		
		private void UpdateCardsNum()
		{
				if (cardsNum == null)
				{
						return;
				}
				
				int cardsNumInDeck = GetCardsNumInDeck();

				string cardsNumText = cardsNumInDeck.ToString();
				// Counts outside the allowed range are wrapped in NGUI colour markup. For example,
				// 12 cards with limits of 20 and 30 show a marked 12 followed by /30.
				if (cardsNumInDeck < GameParameters.minDeckSize || cardsNumInDeck > GameParameters.maxDeckSize)
				{
						cardsNumText = "[FF0000]" + cardsNumText + "[-]";
				}

				cardsNum.text = cardsNumText + "/" + GameParameters.maxDeckSize;
		}
		
		private int GetCardsNumInDeck()
		{
				// Sums the copies across all entries, so two copies each of three cards count as
				// six.
				int cardsNumInDeck = 0;
               
                foreach (KeyValuePair<int, CardContainer> pair in _deckCards)
                {
						cardsNumInDeck += pair.Value.cardsNum;
				}

				return cardsNumInDeck;
		}

		private void ResetScrollView(UIScrollView scrollView)
		{
				if (scrollView != null)
				{
						scrollView.ResetPosition();
				}
		}
		
		private void SortCards(CardsCollectionData.SortType type)
		{
				// If the type is unchanged, nothing happens. Otherwise the highlight moves to the
				// button whose name matches the enum name, and the collection is re-sorted for
				// this armor.
				if (type == _currentSortType) return;
				
				_currentSortType = type;
				
				if (_currentSortTypeButton != null)
				{
						_currentSortTypeButton.SetHighlight(false);
				}
				
				string buttonName = type.ToString();
				_currentSortTypeButton = Array.Find<ButtonReference>(sortOptions, obj => obj.name == buttonName).instance;
				
				_currentSortTypeButton.SetHighlight(true);
				
				cardsTable.GetCollection().SetSortType(type, (int)_armorType);
		}

		private void OnSortOptionClick(GameObject obj)
		{
				// The clicked object's name must match a SortType member name, because Enum.Parse
				// throws otherwise.
				CardsCollectionData.SortType type = (CardsCollectionData.SortType)Enum.Parse(typeof (CardsCollectionData.SortType), obj.name);
				if (type == _currentSortType) return;
				
				SortCards(type);
		}
		
		//---------------------- UTIL -----------------------------

		private CardLevelsContainerData FindContainer(int cardId)
		{
				return cardsTable.GetCollection().FindContainerData(cardId);
		}
		
		private void ShowEffectOnContainer(GameObject container, GameObject effect)
		{
				if (container == null || effect == null) return;
				
				// The effect is parented to the container and then moved under this screen's
				// transform, so it is not left as a child of the card container.
				GameObject effectObject = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(effect);
				Utils.ParentTo(effectObject, container.transform);
				effectObject.transform.parent = transform;
		}
}
