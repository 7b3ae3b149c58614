/*
 * Models one unit on the level grid: its health, rage, defence and effort, a card deck with hand
 * and used pile, two equipment slots, statuses, buffs and the map cells it covers. Card flow runs
 * from the deck into the hand through FillHand, then to the used pile when played or dropped. When
 * the deck runs dry, the used pile is shuffled back in. Game events and buff checks fire as state
 * changes, and an optional listener is told of each change. Save writes the state in a fixed order
 * that LoadUnit and Load read back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Utils;
using SelroVan.GameEvents;
using SelroVan.Events;
using SelroVan.Statuses;

namespace SelroVan
{
	public class ServerUnit : GameData.QuestObjectData
	{
		/// <summary>
		/// Also the index offset for equipment: card indexes 0 to 5 address the hand and 6 and up
		/// address equipment slots, as GetCard, CardUsed and ConvertToEquipmentSlot assume.
		/// </summary>
		public const int HAND_SIZE = 6;
		/// <summary>
		/// Caps every FillHand call after the first one, so later refills add at most this many
		/// cards.
		/// </summary>
		private const int MAX_CARDS_FROM_DECK = 2;
		public const int ACTIONS_PER_TURN = 2;
		private const int EQUIPMENT_SIZE = 2;
		/// <summary>
		/// Effort added by EndTurn when no card was used this turn and actions remain.
		/// </summary>
		private const int SKIP_TURN_EFFORT = 4;
		/// <summary>
		/// Effort added by DropCards.
		/// </summary>
		private const int DROP_CARDS_EFFORT = 6;
		public const int DROP_CARDS_COUNT = 2;
		/// <summary>
		/// Marks a deck that does not come from DecksDB: a custom deck, or a unit whose data lists
		/// no deck level at or below its own.
		/// </summary>
		public const int PLAYER_DECK_ID = -1;
		public const int DECK_FROM_LIST_ID = -2;
		
		public enum UnitType
		{
			Unit,
			Barrel,
			Chest,
			Mine,
			Grenade,
			StaticUnit,
			Pet,
			UnitWithAI,
			SemiStatic,
			PowerUp
		};

		public enum Direction
		{
			Up,
			Down,
			Right,
			Left
		};

		/// <summary>
		/// Per-slot equipment state. A slot is empty while card is null. weaponImprovement is only
		/// set on a slot that holds a weapon card.
		/// </summary>
		public class EquipmentSlot
		{
			public CardData card = null;
			public int ammoCapacity = 0;
			public CardData weaponImprovement = null;

			public bool IsBusy()
			{
				return card != null;
			}

			public bool HasAmmo()
			{
				return ammoCapacity > 0;
			}

			public bool HasCard()
			{
				return card != null;
			}

			public bool HasWeaponImprovement()
			{
				return weaponImprovement != null;
			}
		}

		public int id
		{ get; private set; }

		public ServerUnit owner 
		{ get; private set; }

		// keys
		private readonly UnitType _type;

		/// <summary>
		/// Never negative: AddEffort and DecreaseEffort both clamp at zero.
		/// </summary>
		private int _effort;

		// movement
		private CellData _cell;
		/// <summary>
		/// Every cell covered by the unit, size×size of them, with _cell as the corner. Kept so
		/// SetCell can release exactly those cells before moving.
		/// </summary>
		private CellData[] _cells;

		//action cards statuses
		public readonly int maxHealth;
		public int health 
		{ get; private set; }

		private float _rage; // 0..100
		public bool isEnraged = false;
		/// <summary>
		/// Health as a percentage, scaled by MAX_RAGE (100). For example, 30 of 120 health gives
		/// (30/120)×100 = 25.
		/// </summary>
		public int healthPercent
		{
			get
			{
				return (int)((float)health / (float)maxHealth * MAX_RAGE);
			}
		}
		public readonly int movePoints;

		public int defencePoints 
		{ get; private set; } // miss attack on a unit with defence

		/// <summary>
		/// Draw pile. Cards are taken from index 0, so the order set by shuffled inserts decides
		/// draw order.
		/// </summary>
		private List<CardData> _deck;
		/// <summary>
		/// Discard pile, built from played, dropped and unequipped cards. It is fed back into _deck
		/// when _deck is empty.
		/// </summary>
		private List<CardData> _usedCards;
		/// <summary>
		/// Counts cards used since PrepareForTurn. It blocks DropCards once non-zero and decides
		/// the skip-turn effort in EndTurn.
		/// </summary>
		private int _usedCardsInCurrentTurn;

		private List<CardData> _hand;
		/// <summary>
		/// Remaining actions this turn. Reset to ACTIONS_PER_TURN by EndTurn, and set to zero by
		/// DropCards.
		/// </summary>
		private int _actionsCount;

		public int dataId
		{ get; private set; }

		public readonly int size;
		public readonly int team;
		public readonly int visibilityRange;
		public int deckId
		{ get; private set; }
		public int creepGroup;
		public bool isChangeFromAction
		{ get; private set; }
		public int killedByTeam
		{ get; private set; }
		public int unitLevel
		{ get; private set; }
		public const float MAX_RAGE = 100f;
		public const int SPAWNER_GROUP_OFFSET = 100000;
		public const int MAX_DEFENCE_POINTS = 3;

		// management stats
		private EquipmentSlot[] _equipment;
		private List<Status> _statuses;
		private int _statusIdCounter;
		/// <summary>
		/// Set only while CheckAndApplyStatuses runs, so that a kill during a status tick is
		/// credited to that status's userTeam in Damage.
		/// </summary>
		private Status _currentStatus = null;
		private List<Buff> _buffs;

		private readonly LevelData _levelData;
		private UnitEventsListener _listener;

		// administrative info
		public CardData deathCard;
		public int deathCardModifierVal;

		/// <summary>
		/// Lets overwatch fire at most once between PrepareForTurn calls.
		/// </summary>
		private bool _overwatchUsed = false;
		public readonly AccountData.PlayerUnits playerUnitType;
		
		public readonly int aiDifficulty = 100;
		public AI.Brain.BehaviorType aiBehavior = AI.Brain.BehaviorType.None;
		public readonly AI.Brain.AgressiveBehaviorType aiAgressiveBehavior = AI.Brain.AgressiveBehaviorType.None;
	
		public int spawnerUnitIndex;
		
		public Direction direction
		{ get; private set; }

		/// <summary>
		/// Stats come from UnitData, with max health scaled by unit level. When deckId is
		/// DECK_FROM_LIST_ID the deck is picked from the data's level table; any other deckId is
		/// only stored here.
		/// </summary>
		public ServerUnit(int questObjectId, int id, UnitData data, int unitLevel, LevelData levelData, int team, int deckId = DECK_FROM_LIST_ID) : base(questObjectId)
		{
			this.id = id;
			this.team = team;
			this.deckId = deckId;
			this.unitLevel = unitLevel;
			
			_levelData = levelData;
			
			_deck = new List<CardData>();
			_usedCards = new List<CardData>();
			_hand = new List<CardData>();
			
			_equipment = new EquipmentSlot[EQUIPMENT_SIZE];
			
			for (int i = 0; i < _equipment.Length; ++i)
			{
				_equipment[i] = new EquipmentSlot();
			}
			
			_statuses = new List<Status>();
			_buffs = new List<Buff>();
			playerUnitType = data.playerUnitType;

			dataId = data.id;
			_type = data.type;
			size = data.size;
			
			maxHealth = OperationsCalculator.GetUnitHealth(data.health, unitLevel, data.maxHealthCoeff1, data.maxHealthCoeff2);
			health = maxHealth;
			movePoints = data.movePoints;
			defencePoints = data.defencePoints;
			visibilityRange = data.visibilityRange;
			deathCard = CardsDB.Get(data.deathCard);
			
			CardData equipedCard = CardsDB.Get(data.equipedCard);
			if (equipedCard != null)
			{
				Equip(equipedCard, 0);
			}
			
			// Picks the entry with the highest level not above unitLevel. For example, levels [1,
			// 5, 10] with unitLevel 7 select index 1 (level 5), and that index also selects the AI
			// difficulty.
			if (deckId == DECK_FROM_LIST_ID)
			{
				// search deck
				int maxLevelIndex = -1;
				int maxLevel = -1;
				for (int i = 0; i < data.levels.Length; ++i)
				{
					int level = data.levels[i];
					if (level <= unitLevel && level > maxLevel)
					{
						maxLevel = level;
						maxLevelIndex = i;
					}
				}

				if (maxLevelIndex != -1)
				{
					SetDeck(data.decks[maxLevelIndex]);

					aiDifficulty = data.aiDifficulties[maxLevelIndex];

					// Mate units above the chosen deck's level get their cards upgraded by one
					// greater-card step for each whole mateCardUpgradeCoeff levels past it.
					if (AccountData.IsMateType(playerUnitType))
					{
						int levelDif = unitLevel - maxLevel;
						levelDif = GameUtils.Clamp(levelDif, 0, int.MaxValue);

						int upgradeInc = levelDif / GameParameters.mateCardUpgradeCoeff;
						
						if (upgradeInc>0)
						{
							List<CardData> newCards = new List<CardData>();
							
							foreach (CardData cd in this._deck)
							{
								CardData upgradedCard = cd;
								
								// Walks up the greaterCardId chain upgradeInc times, stopping
								// early at a card whose greaterCardId is 0.
								for (int g=upgradeInc; g>0 && upgradedCard.greaterCardId!=0; --g, upgradedCard = CardsDB.Get(upgradedCard.greaterCardId));
									// noop
								
								newCards.Add(upgradedCard);
							}
							
							this._deck.Clear();
							this._deck.AddRange(newCards);
						}
					}
				}
				else
				{
                    // No level entry fits, so no deck is loaded and the unit is marked as using a
                    // player deck.
                    this.deckId = PLAYER_DECK_ID;
				}
			}
			
			aiAgressiveBehavior = data.agressiveBehaviorType;

			killedByTeam = -1;
			_actionsCount = ACTIONS_PER_TURN;
		}

		public void ApplyUserConfig(AccountData.MateConfig config)
		{
			unitLevel = config.level;
		}
		
		public void SetDeathCard(CardData deathCard, int deathCardModifierVal)
		{
			this.deathCard = deathCard;
			this.deathCardModifierVal = deathCardModifierVal;
		}
		
		/// <summary>
		/// Per-turn reset: status durations tick down and overwatch is re-armed. Buffs then react
		/// to the new turn and to rage before the used-card counter is cleared.
		/// </summary>
		public void PrepareForTurn()
		{
			foreach (Status status in _statuses)
			{
				status.DecreaseDuration();
			}

			if (_levelData != null)
			{
				_levelData.SendGameEvent(new GameUnitEvent(GameEventType.UnitPreparedForTurn, this));
			}

			_overwatchUsed = false;

			foreach (Buff buff in _buffs)
			{
				buff.PrepareForTurn();
			}

			CheckAndApplyBuffs(Buff.EventType.UnitTurn);
			CheckAndApplyBuffs(Buff.EventType.RageChanged);

			_usedCardsInCurrentTurn = 0;
		}
		
		public void SetOwner(ServerUnit owner)
		{
			if (CanHasOwner())
			{
				this.owner = owner;
			}
		}
		
		/// <summary>
		/// Replaces the deck and empties the used pile. The deck's cards are added in their listed
		/// order, or at random positions when the deck data asks for shuffling.
		/// </summary>
		public void SetDeck(int deckId)
		{
			this.deckId = deckId;
			
			_deck.Clear();
			_usedCards.Clear();
			
			DeckData deckData = DecksDB.Get(deckId);
			if(!deckData.isShuffle)
			{
				_deck.AddRange(deckData.cards);
			}
			else
			{
				InsertToDeckShuffled(deckData.cards);
			}
		}
		
		public void SetCustomDeck(CardData[] deckCards)
		{
			deckId = PLAYER_DECK_ID;
			
			_deck.Clear();
			_usedCards.Clear();
				
			InsertToDeckShuffled(deckCards);
		}
		
		/// <summary>
		/// Each card goes in at a position drawn by GameUtils.Random from the current deck count,
		/// which spreads the new cards through the existing ones.
		/// </summary>
		public void InsertToDeckShuffled(CardData[] cards)
		{
			// IMPORTANT, only SERVER SIDE
			if (_levelData != null && !_levelData.isServerSide)
				return;
			
			foreach(CardData c in cards)
			{
				_deck.Insert(GameUtils.Random(_deck.Count), c);
			}
		}

		/// <summary>
		/// Upgrades the card one greater-card step for each whole coefficient of levels between
		/// upgradeLevel and unitLevel. A larger coefficient applies once unitLevel reaches
		/// mateCardUpgradeLevelCoeff. It then inserts count copies at random positions.
		/// </summary>
		public void InsertUpgradeCardsToDeckShuffled(int cardId, int count, int upgradeLevel)
		{
			// IMPORTANT, only SERVER SIDE
			if (_levelData != null && !_levelData.isServerSide)
				return;
			
			CardData cardData = CardsDB.Get(cardId);
			
			int levelDif = unitLevel-upgradeLevel;
			levelDif = GameUtils.Clamp(levelDif, 0, int.MaxValue);
			
			int cardUpgradeCoeff = GameParameters.mateCardUpgradeCoeff;
			
			if (unitLevel >= GameParameters.mateCardUpgradeLevelCoeff)
				cardUpgradeCoeff = GameParameters.mateCardUpgradeCoeff2;
			
			int upgradeCoeff = levelDif/cardUpgradeCoeff;
			
			for (int g=upgradeCoeff; g>0 && cardData.greaterCardId!=0; --g, cardData = CardsDB.Get(cardData.greaterCardId));
			
			for(int i=0;i<count;++i)
			{
				_deck.Insert(GameUtils.Random(_deck.Count), cardData);
			}
		}
		
		/// <summary>
		/// True until the first FillHand, so the opening draw may fill the whole hand. Saved and
		/// loaded with the unit.
		/// </summary>
		bool _firstFill = true;

		/// <summary>
		/// Returns the ids of the cards drawn. For example, with 3 cards in hand after the first
		/// fill, need is 3, which is capped to 2; with only 1 card left across deck and used pile,
		/// just 1 is drawn.
		/// </summary>
		public int[] FillHand()
		{
			int needFill = HAND_SIZE - _hand.Count;
			if (needFill <= 0)
				return new int[0];

			// Only the first fill can draw more than MAX_CARDS_FROM_DECK cards.
			if (!_firstFill && needFill > MAX_CARDS_FROM_DECK)
				needFill = MAX_CARDS_FROM_DECK;

			// The used pile counts as available because DrawNextCardFromDeck recycles it when the
			// deck empties.
			int availableFill = _deck.Count + _usedCards.Count;
			if (needFill > availableFill)
				needFill = availableFill;
				
			int[] newCardIds = new int[needFill];
			for (int i = 0; i < needFill; ++i)
			{
				newCardIds[i] = GrabCardFromDeck();
			}

			_firstFill = false;

			return newCardIds;
		}
		
		/// <summary>
		/// Unlike AddCards, this path notifies buffs but not the listener.
		/// </summary>
		public int GrabCardFromDeck()
		{
			CardData card = DrawNextCardFromDeck();
			
			_hand.Add(card);

			CheckAndApplyBuffs(Buff.EventType.HandChanged);
			return card.id;
		}

        /// <summary>
        /// When the deck is empty, the used pile is reinserted at random positions and then cleared
        /// before the top card is taken.
        /// </summary>
        public CardData DrawNextCardFromDeck()
        {
            if (_deck.Count == 0)
            {
                InsertToDeckShuffled(_usedCards.ToArray());
                _usedCards.Clear();
            }

            CardData card = _deck[0];
            _deck.RemoveAt(0);
            return card;
        }
		
		/// <summary>
		/// Hand indexes are read straight from _hand; indexes of HAND_SIZE and above map to
		/// equipment slot index minus HAND_SIZE.
		/// </summary>
		public CardData GetCard(int cardIndex)
		{
			if (_deck == null)
				return null;
			
			if (cardIndex < HAND_SIZE)
			{
				return _hand[cardIndex];
			}
			else
			{
				return GetCardFromEquipment(cardIndex-HAND_SIZE);
			}
		}

		public CardData GetCardFromEquipment(int equipmentSlot)
		{
			if (equipmentSlot < 0 || equipmentSlot >= _equipment.Length)
			{
				return null;
			}
				
			return _equipment[equipmentSlot].card;
		}

		/// <summary>
		/// For example, 7 maps to slot 1, and any hand index (below 6) maps to -1.
		/// </summary>
		public static int ConvertToEquipmentSlot(int cardIndex)
		{
			int slot = cardIndex - HAND_SIZE;
			return slot < 0 ? -1 : slot;
		}

		public bool IsEquiped(CardData card)
		{
			if (card == null)
				return false;

			return Array.FindIndex(_equipment, obj => obj.card == card) != -1;
		}
		
		public EquipmentSlot[] GetEquipment()
		{
			return _equipment;
		}
		
		/// <summary>
		/// Weapon-improvement cards attach to the weapon in the slot; other equip cards take the
		/// slot itself.
		/// </summary>
		public void Equip(CardData card, int equipSlotId)
		{
			if (!CanEquipWithReplace(card, equipSlotId))
			{
				return;
			}

			if (!card.IsEquipOnWeapon())
			{
				EquipNormal(card, equipSlotId);
			}
			else
			{
				EquipWeaponImprovement(card, equipSlotId);
			}
		}

		/// <summary>
		/// The slot's current card goes to the used pile first. Then slots are cleared in order
		/// until CanEquip passes, which frees hands taken by items in other slots. Ammo starts at
		/// the card's full capacity.
		/// </summary>
		private void EquipNormal(CardData card, int equipSlotId)
		{
			if (_equipment [equipSlotId].HasCard ()) {
				RemoveEquipment (equipSlotId);
			}
			
			// For example, a two-handed item in slot 1 blocks a one-handed card for slot 0.
			// Clearing slot 0 does not help, so slot 1 is cleared and the loop stops.
			for(int i=0;!CanEquip(card, equipSlotId) && i<_equipment.Length;i++)
			{
				RemoveEquipment(i);
			}

			EquipmentSlot slot = _equipment[equipSlotId];
			slot.card = card;
			slot.ammoCapacity = card.ammoCapacity;
		}

		private void EquipWeaponImprovement(CardData card, int equipSlotId)
		{
			EquipmentSlot slot = _equipment[equipSlotId];
			slot.weaponImprovement = card;
		}

		/// <summary>
		/// The removed card and any improvement on it both go to the used pile. An empty slot or an
		/// out-of-range index does nothing.
		/// </summary>
		private void RemoveEquipment(int equipSlotId)
		{
			if (equipSlotId < 0 || equipSlotId >= _equipment.Length)
			{
				return;
			}

			EquipmentSlot slot = _equipment[equipSlotId];

			CardData card = slot.card;
			CardData weaponImprovement = slot.weaponImprovement;

			if (card == null)
				return;

			slot.card = null;
			slot.weaponImprovement = null;

			_usedCards.Add(card);
			if (weaponImprovement != null)
			{
				_usedCards.Add(weaponImprovement);
			}
		}

		public void DestroyEquipment()
		{
			for(int i=0;i<_equipment.Length;i++)
			{
				RemoveEquipment(i);
			}
		}
		
		/// <summary>
		/// Counts hands and slots left after the items in every other slot, using handType as the
		/// number of hands a card takes. With two slots, a two-handed item elsewhere leaves 0 free
		/// hands, so any card needing a hand fails.
		/// </summary>
		public bool CanEquip(CardData card, int equipSlotId)
		{
			if (!CanEquipWithReplace(card, equipSlotId))
			{
				return false;
			}
			
			if (card.IsEquipOnWeapon())
				return true;
			
			int freeHands = _equipment.Length;
			int freeSlots = _equipment.Length;
			
			for(int i=0;i<_equipment.Length;i++)
			{
				if (i == equipSlotId)
					continue;
				
				if (_equipment[i].HasCard())
				{
					freeSlots -= 1;
					freeHands -= (int)_equipment[i].card.handType;
				}
			}
			
			// The target slot is skipped in the count because equipping replaces whatever is in
			// it.
			return freeSlots >= 1 && freeHands >= (int)card.handType;
		}
		
		/// <summary>
		/// Checks only the card kind and slot range, and allows replacing the slot content. Hand
		/// limits across slots are checked by CanEquip.
		/// </summary>
		public bool CanEquipWithReplace(CardData card, int equipSlotId)
		{
			return !card.IsEquipOnWeapon() ? CanEquipWithReplaceNormal(card, equipSlotId) : CanEquipWithReplaceWeaponImprovement(card, equipSlotId);
		}

		private bool CanEquipWithReplaceNormal(CardData card, int equipSlotId)
		{
			return !WrongEquipParams(card, equipSlotId)
				&& card.IsEquip()
				&& (int)card.handType <= _equipment.Length;
		}

		/// <summary>
		/// An improvement needs a weapon card already in the target slot.
		/// </summary>
		private bool CanEquipWithReplaceWeaponImprovement(CardData card, int equipSlotId)
		{
			return !WrongEquipParams(card, equipSlotId)
				&& card.IsEquipOnWeapon()
				&& _equipment[equipSlotId].HasCard()
				&& _equipment[equipSlotId].card.IsWeapon();
		}

		/// <summary>
		/// Refills the slot to its card's full ammoCapacity. Invalid requests are logged and leave
		/// the slot unchanged.
		/// </summary>
		public void Reload(CardData card, int equipSlotId)
		{
			if (!CanReload(card, equipSlotId))
			{
				Log.Error("Cant reload weapon!");
				return;
			}
			
			EquipmentSlot slot = _equipment[equipSlotId];
			slot.ammoCapacity = slot.card.ammoCapacity;
			_equipment[equipSlotId] = slot;
		}
		
		/// <summary>
		/// Allowed only when the slot is not already full and both cards have weapon data with the
		/// same ammoType.
		/// </summary>
		public bool CanReload(CardData card, int equipSlotId)
		{
			if (WrongEquipParams(card, equipSlotId) || !_equipment[equipSlotId].HasCard())
			{
				return false;
			}

			CardData cardInSlot = _equipment[equipSlotId].card;
			
			bool can = _equipment[equipSlotId].ammoCapacity != cardInSlot.ammoCapacity;
			can &= card.weapon != null && cardInSlot.weapon != null && card.weapon.ammoType == cardInSlot.weapon.ammoType;

			return can;
		}
		
		private bool WrongEquipParams(CardData card, int equipSlotId)
		{
			if (equipSlotId< 0 || equipSlotId>=_equipment.Length)
			{
				Log.Error("Wrond equip params! slot: "+equipSlotId+", unitId="+id);
				return true;
			}
			return false;
		}
		
		public bool CanUseCards()
		{
			return _actionsCount > 0;
		}
		
		public void AddCards(int[] cards)
		{
			foreach (int cardId in cards)
			{
				_hand.Add(CardsDB.Get(cardId));
			}
			
			if (_listener != null)
			{
				_listener.OnHandChanged(cards.Length);
			}

			CheckAndApplyBuffs(Buff.EventType.HandChanged);
		}

		/// <summary>
		/// A hand card is removed and, unless action is 3, goes to the used pile. An equipment card
		/// stays in its slot and loses one ammo. Either way the card's effort is added, one action
		/// is spent, and buffs see the card and action.
		/// </summary>
		public void CardUsed(int cardIndex, int action)
		{
			CardData card;
			if (cardIndex < HAND_SIZE)
			{
				card = _hand[cardIndex];
				_hand.RemoveAt(cardIndex);

				if(action != 3)
					_usedCards.Add(card);

				CheckAndApplyBuffs(Buff.EventType.HandChanged);
			}
			else
			{
				EquipmentSlot equipmentSlot = _equipment[cardIndex-HAND_SIZE];

                equipmentSlot.ammoCapacity--;
                
                card = equipmentSlot.card;
			}

			AddEffort(card.effort);
			_actionsCount--;
			_usedCardsInCurrentTurn++;

			foreach(Buff buff in _buffs)
			{
				buff.CheckAndApplyCardUsed(card, action);
			}
		}

		public void SendUnitUseCard(int cardId, int action)
		{
			if (_levelData != null)
			{
				_levelData.SendGameEvent(new GameUnitUseCardEvent(GameEventType.UnitUseCard, this, cardId, action));
			}
		}
		
		/// <summary>
		/// Every index is checked before anything changes, so a bad index throws with the hand
		/// untouched. Hand slots are nulled and removed afterwards, so earlier removals do not
		/// shift later indexes.
		/// </summary>
		public void DropCardsFromHand(int[] cardIndexes)
		{
			if (cardIndexes == null || cardIndexes.Length == 0)
				return;
			
			foreach (int index in cardIndexes)
			{
				if (index < 0 || index >= _hand.Count)
				{
					throw new Exception("Invalid drop cards index: " + index + ", handSize=" + _hand.Count);
				}
			}
			
			for (int i = 0; i < cardIndexes.Length; ++i)
			{
				_usedCards.Add(_hand[cardIndexes[i]]);
				_hand[cardIndexes[i]] = null;
			}
			
			_hand.RemoveAll((obj)=>{return obj == null;});

			if (_listener != null)
			{
				_listener.OnHandChanged(-cardIndexes.Length);
			}
		}

		public void DropCardFromHand(int cardIndex)
		{
			if(cardIndex >= 0 && cardIndex < _hand.Count)
			{
				CardData card = _hand[cardIndex];
				_hand.RemoveAt(cardIndex);
				_usedCards.Add(card);
				CheckAndApplyBuffs(Buff.EventType.HandChanged);
			}
		}
		
		/// <summary>
		/// A damage of int.MinValue leaves health unchanged and gives no rage, but still reaches
		/// the listener. Death is reported only on the alive-to-dead transition, so damaging an
		/// already dead unit fires no death events.
		/// </summary>
		public void Damage(int damage, ServerUnit user, CardData card)
		{
			bool wasAlive = !IsDead();
			if (damage != int.MinValue)
			{
				health -= damage;
			}

			bool killed = wasAlive && IsDead();

			if (_listener != null)
			{
				_listener.OnDamageReceived(damage, user, card);

				if (killed)
				{
					_listener.OnDeath();
				}
			}
			
			if (killed && _levelData != null)
			{
				if (user != null)
				{
					// A dead user, such as a unit killed earlier in the same action, passes on its
					// own killedByTeam. A status being applied overrides both.
					killedByTeam = user.IsDead() ? user.killedByTeam : user.team;
					if (_currentStatus != null)
					{
						killedByTeam = _currentStatus.userTeam;
					}
					Log.Debug("Unit : "+id + " killed by team: " + killedByTeam);
				}
				
				_levelData.SendGameEvent(new GameUnitDiedEvent(GameEventType.UnitDied, this, user));
			}

			// Only the main hero gains rage, and only from hits that do not kill it and while rage
			// is not yet full.
			if (!(killed || IsRageFull()) && IsMainHero() && damage != int.MinValue)
			{
				AddRage(OperationsCalculator.GetRage(this, damage));
			}
		}

		/// <summary>
		/// Dead units cannot be healed. Health is clamped to maxHealth, but the listener receives
		/// the requested amount.
		/// </summary>
		public void Heal(int hp, ServerUnit user, CardData card)
		{
			if (IsDead())
				return;

			health += hp;
			health = GameUtils.Clamp(health, 0, maxHealth);

			if (_listener != null)
			{
				_listener.OnHealReceived(hp, user, card);
			}
		}
		
		/// <summary>
		/// Deals exactly the remaining health, so the kill goes through Damage with its death
		/// events and kill attribution.
		/// </summary>
		public void Kill(ServerUnit killer = null)
		{
			Damage(health, killer, null);
		}
		
		/// <summary>
		/// Negative points may reduce actions, with the count clamped at zero. The listener and the
		/// game event get the requested change, not the clamped one.
		/// </summary>
		public void AddActionPoints(int points)
		{
			_actionsCount += points;

			if (_actionsCount < 0)
			{
				_actionsCount = 0;
			}

			if (_listener != null)
			{
				_listener.OnActionPointsChanged(points);
			}

			_levelData.SendGameEvent(new GameEventWithValue(GameEventType.UnitActionPointsAdded, points));
		}


		public bool IsDead()
		{
			return health <= 0;
		}
		
		public void SetListener(UnitEventsListener listener)
		{
			_listener = listener;
		}
		
		/// <summary>
		/// Turning a living, human-team unit not run by AI touches every adjacent occupant that
		/// reacts to touch, which calls Interact on it with this unit as user.
		/// </summary>
		public void SetDirection(Direction d)
		{
			direction = d;

			if (!_levelData.IsHuman(team) || IsDead() || IsControllerByAi())
				return;

			foreach (var neighbour in _cell.neighbours)
			{
				if (neighbour == null || neighbour.occupant == null)
					continue;

				if (!neighbour.occupant.IsReactsOnTouch())
					continue;

				neighbour.occupant.Interact(this);
			}
		}

		/// <summary>
		/// Any interaction destroys the unit, with the user as killer. A grenade also queues a
		/// KillUnitsEvent on the server logic before dying.
		/// </summary>
		public void Interact(ServerUnit user)
		{
			switch(_type)
			{
				case UnitType.Grenade:
				{
					if (_levelData.GetServerLogic() != null)
					{
						_levelData.GetServerLogic().AddTriggeredEvent(new KillUnitsEvent(id, false));
					}
						
					Kill(user);
				}
				break;
				default:
				{
					Kill(user);
				}
				break;
			}
		}
		
		/// <summary>
		/// Restores full health without going through Heal, so a dead unit can be brought back.
		/// </summary>
		public void Revive()
		{
			health = maxHealth;
			
			if (_listener != null)
			{
				_listener.OnRevived();
			}
		}
		
		/// <summary>
		/// Clears occupancy on the old cells, then claims the new ones, but only for cell-blocking
		/// types. Passing null just vacates the old cells.
		/// </summary>
		public void SetCell(CellData cell)
		{
			if (_cell != null && IsBlockingCell())
			{
				foreach (CellData c in _cells)
				{
					// Static units mark the cells they leave as always busy, so those cells stay
					// blocked after the unit is gone.
					c.alwaysBusy |= IsNotRelieveCells();
					c.occupant = null;
				}
			}

			_cell = cell;
			_cells = GetOccupiedCells(cell);

			if (_cell != null && IsBlockingCell())
			{
				foreach (CellData c in _cells)
				{
					c.occupant = this;
				}
			}
		}
		
		public CellData GetCell()
		{
			return _cell;
		}
		
		public CellData[] GetOccupiedCells()
		{
			return _cells;
		}
		
		public CellData[] GetFrontCells()
		{
			return  GetFrontCells(_cell);
		}
		
		/// <summary>
		/// Returns the size cells of the footprint edge that matches the facing. For size 2 at
		/// (i,j): Up gives (i,j+1),(i+1,j+1); Down gives (i,j),(i+1,j); Right gives
		/// (i+1,j),(i+1,j+1); Left gives (i,j),(i,j+1).
		/// </summary>
		public CellData[] GetFrontCells(CellData cell)
		{
			if (size == 1)
			{
				return new CellData[] { cell };
			}

			CellData[] frontCells = new CellData[size];
			
			int di = 0;
			int dj = 0;
			
			int i = cell.i;
			int j = cell.j;
			
			switch(direction)
			{
				case Direction.Up:
					di = 1;
					j = j+size-1;
				break;
				case Direction.Down:
					di = 1;
				break;
				case Direction.Right:
					dj = 1;
					i = i+size-1;
				break;
				case Direction.Left:
					dj = 1;
				break;
			}
			
			for (int k=0; k<size; ++k){
				frontCells[k] = _levelData.map.GetCellData(i,j);
				i += di; j += dj;
			}
			
			return frontCells;
		}
		
		/// <summary>
		/// Lists the footprint row by row from the corner cell. For example, size 2 at (3,4) gives
		/// (3,4),(3,5),(4,4),(4,5). A size of 0 or less is treated as 1.
		/// </summary>
		public CellData[] GetOccupiedCells(CellData cell)
		{
			if (cell == null)
				return null;

			int size = this.size > 0 ? this.size : 1;
			int k = 0;

			CellData[] cells = new CellData[size*size];
			
			for (int i = 0; i < size; ++i)
			{
				for (int j = 0; j < size; ++j)
				{
					cells[k++] = _levelData.map.GetCellData(cell.i + i, cell.j + j);
				}
			}

			return cells;
		}
		
		public List<CardData> GetHand()
		{
			return _hand;
		}
		
		public List<CardData> GetDeck()
		{
			return _deck;
		}
		
		/// <summary>
		/// Each value is applied only if it is in range (health 0..maxHealth, effort ≥ 0, defence
		/// 0..MAX_DEFENCE_POINTS, rage 0..MAX_RAGE), so a negative value keeps the current stat.
		/// </summary>
		public void SetStats(int hp, int effort, int defence, int rage)
		{
			if (hp >= 0 && hp <= maxHealth)
			{
				health = hp;	
			}
			
			if (effort >= 0)
			{
				_effort = effort;
			}
			
			if (defence >= 0 && defence <= MAX_DEFENCE_POINTS)
			{
				defencePoints = defence;	
			}
			
			if (rage >= 0 && rage <= MAX_RAGE)
			{
				_rage = rage;
			}

			if (_listener != null)
			{
				_listener.OnSetStats();
			}
		}
		
		public int GetEffort()
		{
			return _effort;
		}
		
		/// <summary>
		/// Negative values lower effort, but the result never goes below zero. The listener gets
		/// the requested change.
		/// </summary>
		public void AddEffort(int value)
		{
			_effort += value;
			if (_effort < 0)
			{
				_effort = 0;
			}

			if (_listener != null)
			{
				_listener.OnEffortChanged(value);
			}
		}

		public void DecreaseEffort(int value)
		{
			_effort -= value;
			if (_effort < 0)
			{
				_effort = 0;
			}

			if (_listener != null)
			{
				_listener.OnEffortChanged(-value);
			}
		}

		/// <summary>
		/// Discards exactly DROP_CARDS_COUNT distinct hand cards, and only before any card is used
		/// this turn. This costs DROP_CARDS_EFFORT and ends all remaining actions.
		/// </summary>
		public void DropCards(int [] cardsToDrop)
		{
			if (HasUsedCards())
			{
				throw new Exception("Attempt to drop cards after card being used!");
			}

			if (cardsToDrop == null || cardsToDrop.Length != DROP_CARDS_COUNT)
			{
				throw new Exception("Invalid cardsToDrop array: " + cardsToDrop + (cardsToDrop != null ? ", length=" + cardsToDrop.Length : string.Empty));
			}

			foreach (int index in cardsToDrop)
			{
				// A repeated index has different first and last positions in the array, so it is
				// rejected just like an out-of-range index.
				if (index < 0 || index >= _hand.Count || Array.IndexOf(cardsToDrop, index) != Array.LastIndexOf(cardsToDrop, index))
				{
					throw new Exception("Invalid drop cards index: " + index + ", handSize=" + _hand.Count);
				}
			}

			for (int i = 0; i < cardsToDrop.Length; ++i)
			{
				_usedCards.Add(_hand[cardsToDrop[i]]);
				_hand[cardsToDrop[i]] = null;
			}
			
			_hand.RemoveAll((obj)=>{return obj == null;});

			AddEffort(DROP_CARDS_EFFORT);
			_actionsCount = 0;

			CheckAndApplyBuffs(Buff.EventType.HandChanged);
			CheckAndApplyBuffs(Buff.EventType.DropCards);
		}

		/// <summary>
		/// Ending a turn without using a card while actions remain costs SKIP_TURN_EFFORT effort.
		/// Actions are refilled here, not in PrepareForTurn.
		/// </summary>
		public void EndTurn()
		{
			if (_usedCardsInCurrentTurn == 0 && _actionsCount != 0)
			{
				AddEffort(SKIP_TURN_EFFORT);
			}

			_actionsCount = ACTIONS_PER_TURN;

			CheckAndApplyBuffs(Buff.EventType.UnitEndTurn);
		}

		public bool HasUsedCards()
		{
			return _usedCardsInCurrentTurn > 0;
		}

		public int GetActionsCount()
		{
			return _actionsCount;
		}
		
		public int GetActionsPerTurn()
		{
			return ACTIONS_PER_TURN;
		}
		
		/// <summary>
		/// Mirrors DropCards' preconditions, plus the need for at least one remaining action.
		/// </summary>
		public bool CanDropCards()
		{
			return !HasUsedCards() && (_hand.Count >= DROP_CARDS_COUNT) && _actionsCount != 0;
		}
		
		public LevelData GetLevelData()
		{
			return _levelData;
		}
		
		// rage
		public void AddRage(float val)
		{
			// Rage stays clamped to 0..MAX_RAGE. Reaching the cap sets isEnraged, which stays set
			// until IsEnraged reads it or ResetRage runs.
			if (!IsMainHero() || IsRageFull())
				return;

			_rage += val;
			_rage = GameUtils.Clamp(_rage, 0, MAX_RAGE);
			
			if (_listener != null)
			{
				_listener.OnRageChanged(_rage);
			}
			
			if (IsRageFull())
			{
				isEnraged = true;
			}

			CheckAndApplyBuffs(Buff.EventType.RageChanged);
		}
		
		public bool IsRageFull()
		{
			return _rage >= MAX_RAGE;
		}
		
		public bool CanUseRage()
		{
			return IsRageFull() && !HasSpecialBuff(Buff.SpecialType.CantUseRageQte);
		}
		
		public void ResetRage()
		{
			_rage = 0;
			isEnraged = false;

			if (_listener != null)
			{
				_listener.OnRageChanged(_rage);
			}

			CheckAndApplyBuffs(Buff.EventType.RageChanged);
		}

		public float GetRagePercent()
		{
			return _rage;
		}

		/// <summary>
		/// Reading the flag clears it, so only the first call after rage fills returns true.
		/// </summary>
		public bool IsEnraged()
		{
			if (isEnraged == true)
			{
				isEnraged = false;
				return true;
			}
			
			return false;
		}

		public bool HasDefence()
		{
			return defencePoints > 0;
		}
		
		/// <summary>
		/// Negative values are treated as zero and ignored. The result is clamped to
		/// MAX_DEFENCE_POINTS, and the listener still gets val even when the cap absorbs part of
		/// it, for example 3 + 2 stays 3.
		/// </summary>
		public void IncreaseDefence(int val, bool checkBuffs = true)
		{
			val = GameUtils.Clamp(val, 0, int.MaxValue);
			
			if (val == 0)
			{
				return;
			}
			
			defencePoints += val;
			defencePoints = GameUtils.Clamp(defencePoints, 0, MAX_DEFENCE_POINTS);

			if (_listener != null)
			{
				_listener.OnDefenceChange(val);
			}

			if (checkBuffs)
			{
				CheckAndApplyBuffs(Buff.EventType.GainDefence);
			}
		}
		
		/// <summary>
		/// Same as IncreaseDefence in the other direction: clamped at zero, and the listener
		/// receives the requested amount.
		/// </summary>
		public void DecreaseDefence(int val, bool checkBuffs = true)
		{
			val = GameUtils.Clamp(val, 0, int.MaxValue);
			if (val == 0)
			{
				return;
			}
			defencePoints -= val;
			defencePoints = GameUtils.Clamp(defencePoints, 0, MAX_DEFENCE_POINTS);
			
			if (_listener != null)
			{
				_listener.OnDefenceChange(-val);
			}

			if (checkBuffs)
			{
				CheckAndApplyBuffs(Buff.EventType.LoseDefence);
			}
}
		
		public UnitType GetUnitType()
		{
			return _type;
		}
		
		public bool IsMovable()
		{
			return _type == UnitType.Unit || _type == UnitType.Pet || _type == UnitType.UnitWithAI;
		}

		public bool CanInteractWithAI()
		{
			return _type == UnitType.Unit || _type == UnitType.Pet || _type == UnitType.UnitWithAI;
		}

		public bool CanInteractWithTriggerZone()
		{
			return _type == UnitType.Unit || _type == UnitType.UnitWithAI;
		}

		public bool CanVisitTriggerZone()
		{
			return _type != UnitType.Grenade && _type != UnitType.Mine && _type != UnitType.Chest && _type != UnitType.PowerUp;
		}

		/// <summary>
		/// Only these types take map cells in SetCell. Mines, grenades and power-ups leave cells
		/// free for others.
		/// </summary>
		public bool IsBlockingCell()
		{
			return _type == UnitType.Unit
				|| _type == UnitType.Barrel
				|| _type == UnitType.Chest
				|| _type == UnitType.StaticUnit
				|| _type == UnitType.Pet
				|| _type == UnitType.UnitWithAI
				|| _type == UnitType.SemiStatic;
		}

		public bool IsReactsOnStep()
		{
			return _type == UnitType.Mine;
		}

		public bool IsReactOnLastStep()
		{
			return _type == UnitType.PowerUp;
		}

		public bool IsReactsOnSpawnerTurn()
		{
			return _type == UnitType.Grenade;
		}

		public bool IsReactsOnTouch()
		{
			return _type == UnitType.Chest;
		}
		
		public bool IsTargetable()
		{
			return _type == UnitType.Unit
				|| _type == UnitType.Barrel
				|| _type == UnitType.StaticUnit
				|| _type == UnitType.Pet
				|| _type == UnitType.UnitWithAI
				|| _type == UnitType.SemiStatic;
		}

		/// <summary>
		/// Static units leave their cells marked always busy when moved or removed through SetCell.
		/// </summary>
		public bool IsNotRelieveCells()
		{
			return _type == UnitType.StaticUnit;
		}

		public bool DontDestroyModelAfterDeath()
		{
			return _type == UnitType.StaticUnit || _type == UnitType.SemiStatic;
		}

		public bool IsMainHero()
		{
			return playerUnitType == AccountData.PlayerUnits.Hero;
		}

		public bool IsUsingWeapon()
		{
			return _type == UnitType.Unit
				|| _type == UnitType.Pet
				|| _type == UnitType.UnitWithAI;
		}
		
		public bool IsOverwatchUsed()
		{
			return _overwatchUsed;
		}
		
		public bool CanHasOwner()
		{
			return _type == UnitType.Grenade || _type == UnitType.Mine;
		}

		public bool IsControllerByAi()
		{
			return _type == UnitType.UnitWithAI || _type == UnitType.Pet;
		}
		
		public bool IsGrenade()
		{
			return _type == UnitType.Grenade;
		}

		public bool IsPowerUp()
		{
			return _type == UnitType.PowerUp;
		}
		
		public bool IsMine()
		{
			return _type == UnitType.Mine;
		}
		
		public bool IsAlwaysAggred()
		{
			return _type == UnitType.Pet;
		}

		// statuses

		public void AddVisualUpgrade(int accessoryIndex)
		{
			// Forwards only to the listener; no unit state changes.
			if (_listener != null)
			{
				_listener.AccessoryAdded(accessoryIndex);
			}
		}
		
		/// <summary>
		/// Only the first existing status with the same effect is compared. If that status is
		/// stronger, the new one is dropped; otherwise the old one is replaced. Ids come from a
		/// running counter, so they stay unique for this unit.
		/// </summary>
		public void AddStatus(Status status)
		{
			if (status == null || _statuses.Contains(status))
				return;

			bool keepBaseStatus = false;
			foreach (Status baseStatus in _statuses)
			{
				if (baseStatus.IsSameStatusEffect(status))
				{
					if (baseStatus.IsMorePowerfulThan(status))
					{
						keepBaseStatus = true;
					}
					else
					{
						RemoveStatus(baseStatus.id);
					}
					
					// Leaving the loop right after RemoveStatus also avoids continuing a foreach
					// over a list that was just changed.
					break;
				}
			}

			if (keepBaseStatus)
				return;

			status.SetUnit(this);
			status.id = _statusIdCounter;
			_statusIdCounter++;
			_statuses.Add(status);
		}
		
		public void RemoveStatus(int statusId)
		{
			_statuses.Remove(_statuses.Find((Status obj) => { return obj.id == statusId; }));
		}
		
		/// <summary>
		/// Server side only, and skipped for dead units. Each status may produce a card-use
		/// processor and may end. Events are queued after the loop, and ended statuses are removed
		/// after it, so the list is not changed while it is being iterated.
		/// </summary>
		public void CheckAndApplyStatuses(Status.Type type)
		{
			_currentStatus = null;
			if (!_levelData.isServerSide || IsDead())
			{
				return;
			}
			
			List<AbstractGameEvent> triggeredEvents = new List<AbstractGameEvent>();
			List<int> statusesToRemove = new List<int>();
			
			foreach (Status s in _statuses)
			{
				// Exposed to Damage, so a kill caused by this status is credited to its user's
				// team.
				_currentStatus = s;
				UseCardProcessor processor = s.CheckAndApply(type);
				if (processor != null)
				{
					triggeredEvents.Add(new CardUsedEvent(id, s.GetCard().id, _cell.i, _cell.j, processor, (byte)2, -1, -1));
				}
				
				if (s.IsEnd())
				{
					triggeredEvents.Add(new RemoveStatusEvent(id, s.id));
					statusesToRemove.Add(s.id);
				}

				if (IsDead())
				{
					break;
				}
			}
			
			ServerGameLogic serverLogic = _levelData.GetServerLogic();
			triggeredEvents.ForEach(serverLogic.AddTriggeredEvent);
			
			// Removal happens here, after all statuses were applied and their events queued.
			foreach (int statusId in statusesToRemove)
			{
				RemoveStatus(statusId);
			}

			// If the unit died during the loop, _currentStatus still holds the status that was
			// last applied, and its creator gets kill buffs when still alive.
			if (IsDead())
			{
				ServerUnit statusCreator = _levelData.FindUnit(_currentStatus.userId);
				if (statusCreator != null && !statusCreator.IsDead())
				{
					statusCreator.CheckAndApplyKillUnitsBuffs(null, new ServerUnit[] {this}, false, false);
				}
			}
            
            _currentStatus = null;
		}
		
		/// <summary>
		/// Fires at most once per turn, using the first slot in order that has a card, ammo, a
		/// non-zero overwatch chance, a successful roll and a valid attack on the unit. Firing
		/// spends one ammo and queues an overwatch event before the card is used.
		/// </summary>
		public void CheckAndApplyOverwatch(ServerUnit unit)
		{
			if (unit == null)
			{
				throw new ArgumentNullException();
			}
			
			if (_overwatchUsed)
			{
				return;
			}
			
			if (unit.IsDead())
			{
				return;
			}
			
			AbstractGameEvent watchEvent = null;
			
			for (int i=0;i<_equipment.Length; ++i)
			{
				EquipmentSlot slotEquipment =_equipment[i];
				
				if (!slotEquipment.HasCard() || !slotEquipment.HasAmmo())
					continue;

				CardData card = slotEquipment.card;
				
				int overwatchPercent = card.GetOverwatchPercent();

				if (overwatchPercent == 0)
				{
					continue;
				}

				int overwatchPercents = card.GetOverwatchPercent();
				Buff percentBuff = GetSpecialBuff(Buff.SpecialType.IncreaseOverwatchPercent);
				if (percentBuff != null)
				{
					overwatchPercents += percentBuff.GetValue();
				}

				// The buff raises the chance. For example, a card at 30 percent with a +10 buff
				// fires unless the roll exceeds 40.
				if (GameUtils.Random(100) > overwatchPercents)
				{
					continue;
				}
				
				CellData triggeredCell = unit.GetCell();
				// CanAttack may change triggeredCell, and the shot targets the cell it leaves
				// there.
				if (!GameUtils.CanAttack(this, _cell, unit, card, direction, ref triggeredCell))
				{
					continue;
				}
				
				_overwatchUsed = true;
					
				CardUsedEvent cardEvent = new CardUsedEvent(this.id, card.id, triggeredCell.i, triggeredCell.j, null, (byte)2, -1, -1);

				slotEquipment.ammoCapacity--;
				
				watchEvent = new OverwatchUsedEvent(cardEvent, Array.IndexOf(_equipment, slotEquipment), slotEquipment.ammoCapacity);
				_levelData.GetServerLogic().AddTriggeredEvent(watchEvent);

				UseCardProcessor processor = UseCardRequest.UseCard(this, card, -1, triggeredCell, _levelData.GetServerLogic(), -1, true, true, true);
				cardEvent.useCardProcessor = processor;

				break;
			}
		}
		
		public void AddBuff(Buff buff)
		{
			if (buff == null)
			{
				throw new ArgumentNullException();
			}
			
			buff.SetOwner(this);
			_buffs.Add(buff);
		}
		
		public Buff GetSpecialBuff(Buff.SpecialType specialType)
		{
			return _buffs.Find((Buff buff) => { return buff.GetSpecialType() == specialType; });
		}
		
		public bool HasSpecialBuff(Buff.SpecialType specialType)
		{
			return GetSpecialBuff(specialType) != null;
		}
		
		/// <summary>
		/// Fans the event out to every buff in the order they were added.
		/// </summary>
		public void CheckAndApplyBuffs(Buff.EventType eventType)
		{
			foreach (Buff buff in _buffs)
			{
				buff.CheckAndApply(eventType);
			}
		}
		
		public void CheckAndApplyKillUnitsBuffs(CardData card, ServerUnit[] killedUnits, bool killWithRage, bool overwatch)
		{
			foreach (Buff buff in _buffs)
			{
				buff.CheckAndApplyKillUnits(card, killedUnits, killWithRage, overwatch);
			}
		}

		public void CheckAndApplyTriggersUsed(int triggersNum)
		{
			foreach (Buff buff in _buffs)
			{
				buff.CheckAndApplyTriggersUsed(triggersNum);
			}
		}

		/// <summary>
		/// Only buffs whose card for this event is a trigger card contribute.
		/// </summary>
		public List<CardData> GetBuffsTriggerCards(Buff.EventType eventType)
		{
			List<CardData> triggerCards = new List<CardData>();
			foreach (Buff buff in _buffs)
			{
				CardData card = buff.GetCard(eventType);
				if (card == null || !card.isTrigger)
				{
					continue;
				}
				
				triggerCards.Add(card);
			}
			return triggerCards;
		}
		
		public bool IsBuffCard(CardData card)
		{
			return _buffs.Exists((Buff o) => { return o.GetCard() == card; });
		}

		public void StartChangeFromAction()
		{
			isChangeFromAction = true;
		}

		public void EndChangeFromAction()
		{
			isChangeFromAction = false;
		}

		/// <summary>
		/// Reads the header Save writes first, builds the unit from its UnitData, and then lets
		/// Load overwrite the runtime state. The constructor's deck and equipment are replaced by
		/// the saved ones.
		/// </summary>
		public static ServerUnit LoadUnit(BinaryReader reader, LevelData levelData)
		{
			int questObjectId = reader.ReadInt32();
			int unitId = reader.ReadInt32();
			int unitLevel = reader.ReadInt32();
			int team = reader.ReadInt32();
			int deckId = reader.ReadInt32();
			int dataId = reader.ReadInt32();

			UnitData unitData = UnitsDB.Get(dataId);
			
			ServerUnit unit = new ServerUnit(questObjectId, unitId, unitData, unitLevel, levelData, team, deckId);
			unit.Load(reader);
			return unit;
		}

		/// <summary>
		/// Field order must match Save exactly, because the stream has no tags. Any change to one
		/// method needs the same change in the other.
		/// </summary>
		private void Load(BinaryReader reader)
		{
			defencePoints = reader.ReadInt32();
			direction = (Direction)reader.ReadByte();
			// health
			health = reader.ReadInt32();
			health = GameUtils.Clamp(health, 0, maxHealth);
			
			_actionsCount = reader.ReadInt32();
			aiBehavior = (AI.Brain.BehaviorType)reader.ReadByte();
			creepGroup = reader.ReadInt32();
			_effort = reader.ReadInt32();
			
			_firstFill = reader.ReadBoolean();
			isEnraged = reader.ReadBoolean();
			_overwatchUsed = reader.ReadBoolean();
			
			// rage
			_rage = reader.ReadSingle();
			
			_statusIdCounter = reader.ReadInt32();
			
			spawnerUnitIndex = reader.ReadInt32();
			_usedCardsInCurrentTurn = reader.ReadInt32();
			
			{
				int deathCardId = reader.ReadInt32();
				if (deathCardId != -1)
				{
					deathCard = CardsDB.Get(deathCardId);
				}
				deathCardModifierVal = reader.ReadInt32();
				
				// owner
				int ownerId = reader.ReadInt32();
				// 0 means no owner. The owner is looked up by id on the level.
				if (ownerId != 0)
				{
					owner = _levelData.FindUnit(ownerId);
				}
			}


			
			// cell
			{
				// Coordinates are stored as single bytes, so only values 0 to 255 survive a save.
				int i = reader.ReadByte();
				int j = reader.ReadByte();
				CellData cell = _levelData.map.GetCellData(i, j);
				SetCell(cell);
			}
			
			// deck
			int deckSize = reader.ReadInt32();
			// Clears the deck built by the constructor so the saved order replaces it. The used
			// pile and hand are appended to as they are read.
			_deck.Clear();
			for (int i = 0; i < deckSize; ++i)
			{
				_deck.Add(CardsDB.Get(reader.ReadInt32()));
			}
			
			// used cards
			int usedSize = reader.ReadInt32();
			for (int i = 0; i < usedSize; ++i)
			{
				_usedCards.Add(CardsDB.Get(reader.ReadInt32()));
			}
			
			// hand
			int handSize = reader.ReadInt32();
			for (int i = 0; i < handSize; ++i)
			{
				_hand.Add(CardsDB.Get(reader.ReadInt32()));
			}
			
			// equipment
			foreach (EquipmentSlot slot in _equipment)
			{
				int cardId = reader.ReadInt32();
				// A card id of 0 marks an empty slot, and nothing more is read for it. Occupied
				// slots are followed by their ammo and an improvement id, where 0 means no
				// improvement.
				if (cardId == 0)
				{
					slot.card = null;
					slot.ammoCapacity = 0;
					slot.weaponImprovement = null;
					continue;
				}
					
				slot.card = CardsDB.Get(cardId);
				slot.ammoCapacity = reader.ReadInt32();
				int weaponImprovementId = reader.ReadInt32();
				if (weaponImprovementId != 0)
				{
					slot.weaponImprovement = CardsDB.Get(weaponImprovementId);
				}
			}
			
			// statuses
			{
				int statusSize = reader.ReadInt32();
				for (int i = 0; i < statusSize; ++i)
				{
					Status status = new Status();
					
					status.id = reader.ReadInt32();
					Status.Type type = (Status.Type)reader.ReadByte();
					CardData card = CardsDB.Get(reader.ReadInt32());
					int power = reader.ReadInt32();
					int duration = reader.ReadInt32();
					
					status.userId = reader.ReadInt32();
					status.userTeam = reader.ReadInt32();

					status.SetData(type, card, power, duration);
					status.SetUnit(this);

					_statuses.Add(status);
				}
			}

			// buffs
			{
				int buffsCount = reader.ReadInt32();
				for (int i = 0; i < buffsCount; ++i)
				{
					Buff buff = new Buff();
					buff.Load(reader, this);
					AddBuff(buff);
				}
			}
		}
		
		/// <summary>
		/// Writes the header that LoadUnit reads, followed by the state that Load reads, in the
		/// same order. _cell must be set, because its coordinates are written as bytes.
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			writer.Write(questObjectId);
			writer.Write(id);
			writer.Write(unitLevel);
			writer.Write(team);
			writer.Write(deckId);
			writer.Write(dataId);
			
			writer.Write(defencePoints);
			writer.Write((byte)direction);
			writer.Write(health);
			
			writer.Write(_actionsCount);
			writer.Write((byte)aiBehavior);
			writer.Write(creepGroup);
			writer.Write(_effort);
			
			writer.Write(_firstFill);
			writer.Write(isEnraged);
			writer.Write(_overwatchUsed);
			
			writer.Write(_rage);
			
			writer.Write(_statusIdCounter);
			writer.Write(spawnerUnitIndex);
			writer.Write(_usedCardsInCurrentTurn);
			
			{
				if (deathCard != null)
				{
					writer.Write(deathCard.id);
				}
				else
				{
					writer.Write(-1);	
				}
				writer.Write(deathCardModifierVal);
				writer.Write(owner != null ? owner.id : 0);
			}
			
			// Each coordinate is cast to a byte, matching the single bytes Load reads.
			writer.Write((byte)_cell.i);
			writer.Write((byte)_cell.j);
			
			writer.Write(_deck.Count);
			foreach (CardData c in _deck)
			{
				writer.Write(c.id);
			}
			
			writer.Write(_usedCards.Count);
			foreach (CardData c in _usedCards)
			{
				writer.Write(c.id);
			}
			
			writer.Write(_hand.Count);
			foreach (CardData c in _hand)
			{
				writer.Write(c.id);
			}
			
			foreach (EquipmentSlot slot in _equipment)
			{
				writer.Write(slot.card != null ? slot.card.id : 0);
				
				if (slot.card == null)
					continue;
					
				writer.Write(slot.ammoCapacity);
				writer.Write(slot.weaponImprovement != null ? slot.weaponImprovement.id : 0);
			}
			
			writer.Write(_statuses.Count);
			foreach (Status status in _statuses)
			{
				writer.Write(status.id);
				writer.Write((byte)status.type);
				writer.Write(status.card.id);
				writer.Write(status.power);
				writer.Write(status.duration);
				writer.Write(status.userId);
				writer.Write(status.userTeam);
			}
			
			writer.Write(_buffs.Count);
			foreach (Buff buff in _buffs)
			{
				buff.Save(writer);
			}
		}

		/// <summary>
		/// Receives change notifications from the unit. Every call site checks for a null listener,
		/// so a unit may have none.
		/// </summary>
		public interface UnitEventsListener
		{
			void OnDamageReceived(int damage, ServerUnit user, CardData card);
			void OnHealReceived(int damage, ServerUnit user, CardData card);
			void OnDeath();
			void OnActionPointsChanged(int value);
			void OnHandChanged(int value);
			void OnEffortChanged(int value);
			void AccessoryAdded (int accesoryIndex);
			void OnRageChanged(float ragePercent);
			void OnDefenceChange(int defencePonits);
			void OnRevived();
			void OnSetStats();
		}
	}
}
