/*
 * Resolves one use of a card by a unit. It works out the target cells, builds one action per
 * target plus any additional actions, and gathers the trigger cards that react from hands,
 * equipment and buffs. It then drops the used trigger cards from hands and applies the queued
 * parameter modifiers. Last, it runs trigger effects and then actions against the level.
 * Setup(unit, card, …) packs unit, card and target into _parameters. Setup(LevelData) rebuilds
 * them from that array, and when _calculated is already true Use replays the stored actions and
 * triggers instead of recomputing targets. SetActionsPower and AddCustomModifierParameters belong
 * before Use, and IsDealAtLeastOneDamage after it.
 */
using System;
using System.Collections.Generic;

using SelroVan.Actions;
using SelroVan.Areas;
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.Triggers;

using Action = SelroVan.Actions.Action;

namespace SelroVan.Utils
{
	[SendableClass]
	public class UseCardProcessor
	{
		private ServerUnit _unit;
		private CardData _card;
		/// <summary>
		/// Equipment slot derived from the card index; -1 means no slot, which skips the
		/// weapon-improvement trigger check.
		/// </summary>
		private int _equipmentSlot;
		private CellData _target;
		private LevelData _level;
		private int _qtePercent;
		
		[Data(code = 0)]
		private List<Action> _actions = new List<Action>();
		
		[Data(code = 1)]
		private int[] _parameters = new int[(int)Param.MaxParam];

		[Data(code = 2)]
		private bool _calculated = false;
		
		/// <summary>
		/// Guards against dropping trigger cards twice; only Setup(LevelData) resets it, so a
		/// second Use without it throws.
		/// </summary>
		private bool _triggerCardsDropped = false;		
		
		[Data(code = 3)]
		private List<Trigger> _triggers = new List<Trigger>();
		
		/// <summary>
		/// Counts the triggers applied within one CheckTriggerCards call, for
		/// CheckAndApplyTriggersUsed.
		/// </summary>
		private int _triggersUsedCounter = 0;
		
		[Data(code = 4)]
		private List<int> _triggerCardsForDrop = new List<int>();
		
		[Data(code = 5)]
		private List<int> _triggerCards = new List<int>();

		/// <summary>
		/// 0 leaves the power of the created actions unchanged.
		/// </summary>
		private int _actionsPower = 0;

		/// <summary>
		/// Queued modifier arrays, applied and cleared during the first Use only.
		/// </summary>
		private List<int[]> _customModifierParameters = new List<int[]>();
		private bool _shouldCheckTriggerCards = true;

		enum Param
		{
			UnitId,
			CardId,
			TargetCellI,
			TargetCellJ,

			MaxParam
		}

		public UseCardProcessor()
		{
		}

		/// <summary>
		/// Converts the hand or slot index to an equipment slot and packs unit, card and target
		/// into _parameters.
		/// </summary>
		public void Setup(ServerUnit unit, CardData card, int cardIndex, CellData target, LevelData level, int qtePercent = -1, bool shouldCheckTriggerCards = true)
		{
			_unit = unit;
			_card = card;
			_equipmentSlot = ServerUnit.ConvertToEquipmentSlot(cardIndex);
			_target = target;
			_level = level;
			_qtePercent = qtePercent;
			_shouldCheckTriggerCards = shouldCheckTriggerCards;
			ConvertToParameters();
		}

		/// <summary>
		/// Restores unit, card and target from _parameters; the level must contain the unit and
		/// cell they refer to.
		/// </summary>
		public void Setup(LevelData level)
		{
			_level = level;
			ConvertFromParameters(_level);
			_triggerCardsDropped = false;
		}

		/// <summary>
		/// On a replay, targets stays null and each step takes its stored-data branch. Trigger
		/// cards leave hands before any action runs.
		/// </summary>
		public void Use()
		{
			HashSet<CellData> targets = null;
			if (_calculated == false)
			{
				targets = GetTargets(_unit, _card, _target, _level);
				ValidateTargets(targets);
			}
		
			CreateAndPrepareAllActions(targets);
			CreateAndPrepareTriggers(targets);
			DropTriggerCards();
			ApplyCustomModifierActions(targets);
			UseActions();
			_calculated = true;
		}

		/// <summary>
		/// Passes as soon as one target cell has an occupant; an empty or all-empty target set
		/// throws for unit-targeted cards.
		/// </summary>
		private void ValidateTargets(IEnumerable<CellData> targets)
		{
			if (_card.IsUnitTargeted() == false)
			{
				return;
			}

			foreach (var target in targets)
			{
				if (target.occupant != null)
				{
					return;
				}
			}

			throw new Exception("No targets found");
		}

		public bool TargetWillDie()
		{
			for (int i = 0; i < _actions.Count; i++)
			{
				if (_actions[i].TargetWillDie())
				{
					return true;
				}
			}

			return false;
		}

		public List<int> GetTriggerCards()
		{
			return _triggerCards;
		}

		public void AddCustomModifierParameters(int[] parameters)
		{
			if (parameters == null)
			{
				throw new Exception("Wrong parameters");
			}

			_customModifierParameters.Add(parameters);
		}

		public void SetActionsPower(int power)
		{
			if (_calculated)
			{
				throw new Exception("You should set actions power before calculations.");
			}

			_actionsPower = power;
		}

		/// <summary>
		/// Reads only _actions[0], the Normal action for the first target in set order.
		/// </summary>
		public bool IsDealAtLeastOneDamage()
		{
			if (_calculated == false) throw new Exception("You should call this function after use");

			return _actions[0].IsDealAtLeastOneDamage();
		}

		#region Private
		/// <summary>
		/// Each Normal action gets its own mutable data built from the card's action type and
		/// parameters. Additional actions get neither mutable data nor the power override. With 3
		/// targets and SelfAndTargets, this builds 3 + 3 + 1 = 7 actions.
		/// </summary>
		private void CreateAndPrepareAllActions(HashSet<CellData> targets)
		{
			if (_calculated == false)
			{
				foreach (var target in targets)
				{
					var mutableData = new CardActionMutableData(_card, _card.actionType, _card.actionParameters);

					var action = ActionFactory.Create(_card.actionType, _level);
					action.SetData(_unit, _card, Action.DataType.Normal, target, _qtePercent);
					action.SetCardActionMutableData(mutableData);

					_actions.Add(action);

					if (_actionsPower != 0)
					{
						action.SetPower(_actionsPower);
					}
				}

				if (_card.HasAdditionalAction())
				{
					if (_card.additionalActionTargetType == CardData.AdditionActionTargetType.Targets || _card.additionalActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets)
					{
						foreach (var target in targets)
						{
							var action = ActionFactory.Create(_card.additionalActionType, _level);
							action.SetData(_unit, _card, Action.DataType.Additional, target, _qtePercent);
							_actions.Add(action);
						}
					}

					if (_card.additionalActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets || _card.additionalActionTargetType == CardData.AdditionActionTargetType.Self)
					{
						var action = ActionFactory.Create(_card.additionalActionType, _level);
						action.SetData(_unit, _card, Action.DataType.Additional, _unit.GetCell(), _qtePercent);
						_actions.Add(action);
					}
				}
			}
			else
			{
				foreach (var action in _actions)
				{
					action.SetDataFromParameters(_level);
				}
			}
		}

		/// <summary>
		/// Trigger effects are applied to the level before any action is used.
		/// </summary>
		private void UseActions()
		{
			foreach (var trigger in _triggers)
			{
				trigger.ApplyEffect(_level);
			}
			
			foreach (var action in _actions)
			{
				action.Use(_level);
			}
		}

		/// <summary>
		/// First the caster's triggers are checked against all targets. Then each occupied target's
		/// unit has its triggers checked against the caster's cell alone, paired with that target's
		/// Normal action. cnt advances before the empty-cell skip, so it stays aligned with
		/// _actions.
		/// </summary>
		private void CreateAndPrepareTriggers(HashSet<CellData> targets)
		{
			if (_shouldCheckTriggerCards == false)
			{
				return;
			}

			if (_calculated == false)
			{
				var targetsAsArray = new CellData[targets.Count];
				targets.CopyTo(targetsAsArray);
				CheckTriggerCards(_unit, targetsAsArray, _actions.ToArray());
				
				targetsAsArray = new CellData[] { _unit.GetCell() };
				var actions = new Action[1];

				int cnt = -1;
				foreach (var target in targets)
				{
					cnt++;
					var targetUnit = _level.FindUnit(target);
					if (targetUnit == null)
					{
						continue;
					}

					actions[0] = _actions[cnt];
					CheckTriggerCards(targetUnit, targetsAsArray, actions);
				}
			}
			else
			{
				foreach (var trigger in _triggers)
				{
					trigger.SetupFromData(_level);
				}
			}
		}

		/// <summary>
		/// The counter passed to CheckAndApplyTriggersUsed covers hand cards, the used slot's
		/// weapon improvement, equipped trigger cards and the used card itself. Buff triggers are
		/// checked after that call.
		/// </summary>
		private void CheckTriggerCards(ServerUnit unit, CellData[] targets, Action[] actions)
		{
			_triggersUsedCounter = 0;

			foreach (var card in unit.GetHand())
			{
				if ((card.isTrigger == false) || (card.TriggerCanBeUsedFromHand() == false))
				{
					continue;
				}

				CheckTriggerCard(unit, card, targets, actions, true);
			}

			if (_unit == unit && _equipmentSlot != -1)
			{
				var equipmentCard = unit.GetEquipment()[_equipmentSlot].weaponImprovement;
				if (equipmentCard != null)
				{
					CheckTriggerCard(unit, equipmentCard, targets, actions, false);
				}
			}

			foreach (var equipmentSlot in unit.GetEquipment())
			{
				if (equipmentSlot.HasCard() == false || equipmentSlot.card.isTrigger == false)
				{
					continue;
				}

				CheckTriggerCard(unit, equipmentSlot.card, targets, actions, false);
			}

			if (_unit == unit && _card.isTrigger)
			{
				CheckTriggerCard(unit, _card, targets, actions, false);
			}

			unit.CheckAndApplyTriggersUsed(_triggersUsedCounter);

			{
				List<CardData> cards = unit.GetBuffsTriggerCards(Buff.EventType.UnitUseCard);
				foreach (var card in cards)
				{
					CheckTriggerCard(unit, card, targets, actions, false);
				}

				if (unit.CanHasOwner() && unit.owner != null)
				{
					cards = unit.owner.GetBuffsTriggerCards(Buff.EventType.UnitUseCard);
					// _unit is swapped to the owner because CheckTriggerCard passes _unit into
					// Trigger.Setup. It is restored afterwards, because later steps treat _unit as
					// the caster.
					var oldUnit = _unit;
					_unit = unit.owner;
					foreach (var card in cards)
					{
						CheckTriggerCard(unit.owner, card, targets, actions, false);
					}
					_unit = oldUnit;
				}
			}
		}

		/// <summary>
		/// Target i is paired with actions[i]'s mutable data. The trigger is kept if its condition
		/// holds for at least one target.
		/// </summary>
		private void CheckTriggerCard(ServerUnit unit, CardData card, CellData[] targets, Action[] actions, bool needCheckForDrop)
		{
			if (card.isTrigger == false)
			{
				return;
			}

			var trigger = new Trigger();
			trigger.Setup(unit, card, _unit, _card);

			bool needApply = false;
			for (int i = 0; i < targets.Length; i++)
			{
				if (trigger.CheckConditionAndCreateAction(_level, actions[i].GetCardMutableData(), targets[i]))
				{
					needApply = true;
				}
			}
			
			if (needApply)
			{
				_triggers.Add(trigger);

				if (card.isNotDroppableTrigger == false && needCheckForDrop)
				{
					_triggerCardsForDrop.Add(unit.id);
					_triggerCardsForDrop.Add(card.id);
				}

				_triggerCards.Add(unit.id);
				_triggerCards.Add(card.id);

				_triggersUsedCounter++;
			}
		}

		/// <summary>
		/// Walks the pairs two at a time and skips units no longer on the level. The card is
		/// removed at its index in the unit's hand.
		/// </summary>
		private void DropTriggerCards()
		{
			if (_triggerCardsDropped)
			{
				throw new Exception("Double trigger drop!");
			}

			for (int i = 0; i < _triggerCardsForDrop.Count; i += 2)
			{
				ServerUnit unit = _level.FindUnit(_triggerCardsForDrop[i]);
				if (unit == null)
				{
					continue;
				}

				var card = CardsDB.Get(_triggerCardsForDrop[i + 1]);
				unit.DropCardFromHand(unit.GetHand().IndexOf(card));
			}

			_triggerCardsDropped = true;
		}

		/// <summary>
		/// One ModifyParam action is reused. Each queued array is applied to the mutable data of
		/// the first targets.Count actions, which are the Normal ones; for example, 2 arrays and 3
		/// targets give 6 Use calls.
		/// </summary>
		private void ApplyCustomModifierActions(HashSet<CellData> targets)
		{
			if (_calculated)
			{
				return;
			}

			var action = ActionFactory.Create(CardData.ActionType.ModifyParam, null);

			foreach (var parameters in _customModifierParameters)
			{
				for (int i = 0; i < targets.Count; i++)
				{
					action.SetData(null, null, Action.DataType.Normal, null, -1);
					action.SetCardActionParameters(parameters);
					action.SetCardActionMutableData(_actions[i].GetCardMutableData());

					action.Use(_level);
				}
			}

			_customModifierParameters.Clear();
		}
		#endregion

		#region Targets
		/// <summary>
		/// The target counts as in range if its cell, or any cell of its occupant, lies in the area
		/// anchored at any of the unit's front cells. Those areas also supply all-target cells,
		/// then a square of card.radius around each main cell is added. With radius 1 around one
		/// cell, that square covers 9 cells.
		/// </summary>
		private HashSet<CellData> GetTargets(ServerUnit unit, CardData card, CellData target, LevelData level)
		{
			if (unit == null || card == null || target == null || level == null)
			{
				throw new Exception("Wrong parameters !unit: " + (unit == null) + " card: " + (card == null) + " target: " + (target == null) + " level: " + (level == null));
			}

			var targets = new HashSet<CellData>();

			var isInCardRange = false;

			var area = AreaFactory.Create(card.areaType);

			foreach (CellData unitCell in unit.GetFrontCells())
			{
				area.Init(unitCell.i, unitCell.j, unit.direction, card.range);

				if (isInCardRange == false)
				{
					if (area.IsInside(target.i, target.j))
					{
						isInCardRange = true;
					}
					else if (target.occupant != null)
					{
						foreach (var cell in target.occupant.GetOccupiedCells())
						{
							if (area.IsInside(cell.i, cell.j))
							{
								isInCardRange = true;
								break;
							}
						}
					}
				}

				if (card.AffectAllTargets())	
				{
					area.PrepareForIterate();

					int iterateI, iterateJ; // Здесь будут храниться обновленные данные для каждого найденного тайла в фигуре

					while (area.GetNextCell(out iterateI, out iterateJ))
					{
						CellData iterateCell = level.map.GetCellData(iterateI, iterateJ);
						// Skips positions outside the map and the caster's own cells.
						if (iterateCell == null || iterateCell.occupant == unit)
						{
							continue;
						}

						if (card.HasDamage())
						{
							var shootableChecker = new Func<int, int, bool>(level.map.IsShootable);
							// Damaging all-target cards only take cells with a clear trace from
							// the caster's cell.
							if (BulletTracer.Trace(unit.GetCell().i, unit.GetCell().j, iterateCell.i, iterateCell.j, shootableChecker) == false)
							{
								continue;
							}
						}

						targets.Add(iterateCell);
					}
				}
			}

			if (isInCardRange == false)
			{
				throw new Exception("Target:" + target + " out of card range: " + card + " unit position: " + unit.GetCell());
			}

			var splashtargets = new HashSet<CellData>();

			var mainTargets = new CellData[] { target };

			if (card.IsUnitTargeted())
			{
				if (target.occupant == null)
				{
					throw new Exception("No unit in cell for unit-targeted card.");
				}
				
				mainTargets = target.occupant.GetOccupiedCells();
			}

			foreach (var mainTarget in mainTargets)
			{
				for (int i = -card.radius; i <= card.radius; i++)
				{
					for (int j = -card.radius; j <= card.radius; j++)
					{
						CellData cell = level.map.GetCellData(mainTarget.i + i, mainTarget.j + j);
						if (cell == null)
						{
							continue;
						}

						targets.Add(cell);

						if (Array.Exists(mainTargets, o => o.Equals(cell)) == false)
						{
							splashtargets.Add(cell);
						}
					}
				}
			}

			// Every cell must pass IsValidTarget. Splash cells are filtered separately by
			// IsValidRadiusTarget and added back, so a splash cell rejected here can still return.
			targets.RemoveWhere(cell => card.IsValidTarget(unit, cell) == false);

			// Check targets for ally or enemy.
			// For targets - ok. 
			// For splash targets - if it has enemy or ally unit, then killed him.
			splashtargets.RemoveWhere(cell => card.IsValidRadiusTarget(unit, cell) == false);

			foreach (var splashtarget in splashtargets)
			{
				targets.Add(splashtarget);
			}

			// Convert target cells to unit cells.
			var tempList = new List<CellData>(targets);
			targets.Clear();

			// Multi-cell units collapse to their GetCell; a 2×2 unit with 4 collected cells yields
			// one entry. In that branch i is not advanced, relying on the removals to take the
			// current cell out of the list.
			for (int i = 0; i < tempList.Count;)
			{
				var cell = tempList[i];
				if (cell.occupant != null && cell.occupant.GetOccupiedCells().Length > 1)
				{
					foreach (var detachedCell in cell.occupant.GetOccupiedCells())
					{
						tempList.Remove(detachedCell);
					}

					targets.Add(cell.occupant.GetCell());

					continue;
				}

				targets.Add(cell);
				i++;
			}

			return targets;
		}
		#endregion

		#region Send / Receive
		private void ConvertToParameters()
		{
			// Null references are stored as -1.
			_parameters[(int)Param.UnitId] = _unit != null ? _unit.id : -1;
			_parameters[(int)Param.CardId] = _card != null ? _card.id : -1;
			_parameters[(int)Param.TargetCellI] = _target != null ? _target.i : -1;
			_parameters[(int)Param.TargetCellJ] = _target != null ? _target.j : -1;
		}

		private void ConvertFromParameters(LevelData level)
		{
			int id = _parameters[(int)Param.UnitId];
			_unit = level.FindUnit(id);

			id = _parameters[(int)Param.CardId];
			// A card id of -1 restores as null; the unit is looked up by id whatever its value.
			_card = (id != -1) ? CardsDB.Get(id) : null;

			_target = level.map.GetCellData(_parameters[(int)Param.TargetCellI], _parameters[(int)Param.TargetCellJ]);
		}

		#endregion
	}
}
