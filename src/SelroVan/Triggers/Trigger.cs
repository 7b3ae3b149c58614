/*
 * Evaluates two conditions read from a trigger card and, when both pass, builds actions of the
 * card's trigger action type. Setup must run first: it clears the conditions, records the card
 * owner and the card user, and reads the four trigger parameters. CheckConditionAndCreateAction
 * adds the built actions to _actions. ApplyEffect then uses all of them and marks the trigger
 * calculated, after which building more actions throws. SetupFromData rebuilds each stored
 * action's data for a given level.
 */
using System;
using System.Collections.Generic;
using SelroVan.Actions;
using SelroVan.GameData;
using SelroVan.Utils;
using Action = SelroVan.Actions.Action;

namespace SelroVan.Triggers
{
	[SendableClass]
	public class Trigger
	{
		/// <summary>
		/// The meaning of param1 and param2 depends on type. checkWhenType restricts the condition
		/// to the case where the owner uses the card or the case where the card is used on the
		/// owner.
		/// </summary>
		public struct Condition
		{
			public enum Type
			{
				None = 0,
				AttackOnLesserDistance,
				AttackOnGreaterDistance,
				AttackOnRangeDistance,
				AlwaysTrue,
				WeaponType,
				Chance,
				HealthPercentLessEqual,
				HealthPercentGreaterEqual,
				HasDefence,
				WeaponHandType,
				IsMelee,
				IsAttack,
				IsOverwatch,
				UnitsNumLessEqual,
				UnitsNumGreaterEqual,
				CheckWeaponTag,
				IsRageFull,
				ForEachUnitNear
			}

			public enum CheckWhenType
			{
				WhenWeUse = 0,
				WhenUseOnUs
			}

			public Type type;
			public CheckWhenType checkWhenType;
			public Int32 param1;
			public Int32 param2;

			/// <summary>
			/// Resets type and parameters but leaves checkWhenType as it was.
			/// </summary>
			public void Clear()
			{
				type = Type.None;
				param1 = param2 = 0;
			}

			public bool IsWhenWeUse()
			{
				return checkWhenType == CheckWhenType.WhenWeUse;
			}

			public bool IsWhenUseOnUs()
			{
				return checkWhenType == CheckWhenType.WhenUseOnUs;
			}
		}

		#region Private_Members

		[Data(code = 0)]
		private List<Action> _actions = new List<Action>();
		private Condition _firstCondition;
		private Condition _secondCondition;

		private ServerUnit _user;
		private CardData _userCard;
		private CardData _card;
		private ServerUnit _cardOwner;
		private Boolean _isTarget;
		private LevelData _level;

		/// <summary>
		/// Set after the action at the owner's own cell is built. No method here clears it, so that
		/// action is made at most once per instance.
		/// </summary>
		private Boolean _actionForSelfUseCreated;

		[Data(code = 1)]
		private Boolean _calculated;

		/// <summary>
		/// Starts at 1 and is reset to 1 by Setup. ForEachUnitNear replaces it with the neighbour
		/// count, and every action built afterwards takes this power.
		/// </summary>
		private Int32 _power = 1;

		private CardData.AdditionActionTargetType _triggerActionTargetType;

		#endregion

		public Trigger()
		{
		}

		public void Setup(ServerUnit cardOwner, CardData card, ServerUnit user, CardData userCard)
		{
			_firstCondition.Clear();
			_secondCondition.Clear();

			_card = card;
			_cardOwner = cardOwner;
			_user = user;
			_userCard = userCard;
			// True when someone other than the card's owner is the one using a card.
			_isTarget = (_cardOwner != _user);
			_power = 1;
			GetParametersFromCard();
			// A ModifyParam trigger action always aims at Targets, whatever target type the card
			// sets.
			_triggerActionTargetType = _card.triggerAction == CardData.ActionType.ModifyParam ? CardData.AdditionActionTargetType.Targets : _card.triggerActionTargetType;
		}

		public void SetupFromData(LevelData level)
		{
			_level = level;
			foreach (var act in _actions)
				act.SetDataFromParameters(level);
		}

		public Boolean CheckCondition(LevelData level, CellData targetCell)
		{
			_level = level;
			if (!_card.isTrigger)
				return false;

			// Both conditions must pass. The second runs only if the first passes, which matters
			// because Chance draws a random number and ForEachUnitNear changes _power.
			return CheckCondition(_firstCondition, _user, _userCard, targetCell) && CheckCondition(_secondCondition, _user, _userCard, targetCell);
		}

		public Boolean CheckConditionAndCreateAction(LevelData level, CardActionMutableData cardMutableData, CellData targetCell)
		{
			if (_calculated)
				throw new Exception("Dont' call this method for calculated trigger!");

			_level = level;
			// A Self trigger stops firing once its single self action exists.
			if (!_card.isTrigger || (_triggerActionTargetType == CardData.AdditionActionTargetType.Self && _actionForSelfUseCreated))
				return false;

			if (CheckCondition(_firstCondition, _user, _userCard, targetCell) && CheckCondition(_secondCondition, _user, _userCard, targetCell))
			{
				CellData actTargetCell = null;
				actTargetCell = targetCell;

				if (_triggerActionTargetType == CardData.AdditionActionTargetType.Targets || 
					_triggerActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets)
				{
					// When the owner is the target, the action is aimed at the user's cell instead
					// of the cell that was hit.
					if (_isTarget)
						actTargetCell = _user.GetCell();
				}

				if (!_actionForSelfUseCreated && 
					(_triggerActionTargetType == CardData.AdditionActionTargetType.Self || 
					_triggerActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets))
				{
					CreateAndAddAction(_cardOwner.GetCell(), cardMutableData);
					_actionForSelfUseCreated = true;
				}

				// Skips a second action on the owner's own cell. With SelfAndTargets, used by the
				// owner on another unit, two actions result: one at the owner's cell and one at
				// the target cell.
				if (actTargetCell != _cardOwner.GetCell() && _triggerActionTargetType != CardData.AdditionActionTargetType.Self)
					CreateAndAddAction(actTargetCell, cardMutableData);

				// Returns true even when no new action was added, as with SelfAndTargets after the
				// self action exists and the target is the owner's cell.
				return true;
			}

			return false;
		}

		public void ApplyEffect(LevelData level)
		{
			_level = level;

			foreach (var act in _actions)
				act.Use(_level);

			// Set after every action has run, so any later CheckConditionAndCreateAction call
			// throws.
			_calculated = true;
		}

		#region Private_methods

		private Boolean CheckCondition(Condition condition, ServerUnit user, CardData userCard, CellData targetCell)
		{
			// The role check comes before the None check, so even an empty condition fails when
			// checkWhenType does not fit the owner's role.
			if (condition.IsWhenWeUse() && _isTarget || condition.IsWhenUseOnUs() && !_isTarget)
				return false;

			if (condition.type == Condition.Type.None)
				return true;

			LevelData level = user.GetLevelData();
			// Every typed condition fails when no unit stands on the target cell, including
			// AlwaysTrue.
			ServerUnit friendly = level.FindUnit(targetCell);
			if (friendly == null)
				return false;

			Boolean isTrigger = false;
			switch (condition.type)
			{
				case Condition.Type.AttackOnLesserDistance:
				case Condition.Type.AttackOnGreaterDistance:
				case Condition.Type.AttackOnRangeDistance:
					if (userCard.IsWeapon())
					{
						// Distance is the larger of the row and column gaps: from (2,3) to (5,4)
						// it is 3. A null cell gives 0.
						Int32 dist = GetDistance(user.GetCell(), targetCell);
						if ((condition.type == Condition.Type.AttackOnLesserDistance && dist <= condition.param1) ||
							(condition.type == Condition.Type.AttackOnGreaterDistance && dist >= condition.param1) ||
							(condition.type == Condition.Type.AttackOnRangeDistance && dist >= condition.param1 && dist <= condition.param2))
						{
							isTrigger = true;
						}
					}
					break;
				case Condition.Type.AlwaysTrue:
					isTrigger = true;
					break;
				case Condition.Type.WeaponType:
					isTrigger = userCard.weapon != null && userCard.weapon.id == condition.param1;
					break;
				case Condition.Type.Chance:
					{
						Int32 rnd = GameUtils.Random(100);
						isTrigger = (rnd < condition.param1);
					}
					break;
				case Condition.Type.HealthPercentLessEqual:
				case Condition.Type.HealthPercentGreaterEqual:
					{
						// param2 of 0 reads the owner's health. Any other value reads the health
						// of the unit on the target cell.
						Int32 healthPercent = condition.param2 == 0 ? _cardOwner.healthPercent : friendly.healthPercent;
						isTrigger = ((condition.type == Condition.Type.HealthPercentLessEqual && healthPercent <= condition.param1) ||
							(condition.type == Condition.Type.HealthPercentGreaterEqual && healthPercent >= condition.param1));
					}
					break;
				case Condition.Type.HasDefence:
					isTrigger = friendly.HasDefence();
					break;
				case Condition.Type.WeaponHandType:
					isTrigger = userCard.handType == (CardData.HandType)condition.param1 && userCard.IsWeapon();
					break;
				case Condition.Type.IsMelee:
					// param1 of 1 requires a melee weapon and 0 a non-melee one. Any other value
					// never passes.
					isTrigger = userCard.IsWeapon() && userCard.weapon != null && ((userCard.weapon.attackRange == WeaponData.AttackRange.Melee && condition.param1 == 1) || ((userCard.weapon.attackRange != WeaponData.AttackRange.Melee) && condition.param1 == 0));
					break;
				case Condition.Type.IsAttack:
					isTrigger = userCard.IsWeapon();
					break;
				case Condition.Type.IsOverwatch:
					isTrigger = userCard.IsWeapon() && userCard.GetOverwatchPercent() > 0 && user.IsOverwatchUsed();
					break;
				case Condition.Type.UnitsNumLessEqual:
				case Condition.Type.UnitsNumGreaterEqual:
					{
						Int32 num = 0;
						// Counts living units on the owner's team, excluding the owner, whose unit
						// type equals param1, then compares that count with param2. This reads the
						// _level field set by the public callers, not the local level.
						foreach (var unit in _level.units)
						{
							if (unit.IsDead() || unit.team != _cardOwner.team || unit == _cardOwner || (Int32)unit.GetUnitType() != condition.param1)
								continue;

							num++;
						}
						isTrigger = ((condition.type == Condition.Type.UnitsNumLessEqual && num <= condition.param2) ||
								(condition.type == Condition.Type.UnitsNumGreaterEqual && num >= condition.param2));
					}
					break;
				case Condition.Type.CheckWeaponTag:
					if (userCard.weapon != null)
					{
						// A tag parameter of 0 is ignored. A match on either tag passes.
						Boolean fitThisTag = condition.param1 != 0 && userCard.weapon.HasTag((WeaponData.Tags)condition.param1);
						Boolean fitThatTag = condition.param2 != 0 && userCard.weapon.HasTag((WeaponData.Tags)condition.param2);
						isTrigger = fitThisTag || fitThatTag;
					}
					break;
				case Condition.Type.IsRageFull:
					isTrigger = _cardOwner.IsRageFull();
					break;
				case Condition.Type.ForEachUnitNear:
					{
						Int32 num = 0;
						Boolean isOurTeam = condition.param1 == 1;
						foreach (var cell in _cardOwner.GetCell().neighbours)
						{
							// param1 of 1 counts only the owner's team. Any other value skips
							// the owner's team and counts other teams. Empty and
							// non-movable cells never count.
							if (cell == null || cell.occupant == null || !cell.occupant.IsMovable() || 
								(!isOurTeam && cell.occupant.team == _cardOwner.team 
								|| isOurTeam && cell.occupant.team != _cardOwner.team))
								continue;

							num++;
						}
						// With no counted neighbours the condition fails and _power keeps its
						// earlier value.
						if (num > 0)
						{
							isTrigger = true;
							_power = num;
						}
					}
					break;
			}

			return isTrigger;
		}

		private void CreateAndAddAction(CellData targetCell, CardActionMutableData cardMutableData)
		{
			Action action = ActionFactory.Create(_card.triggerAction, _level);
			action.SetData(_cardOwner, _card, Action.DataType.Trigger, targetCell, -1);
			action.SetCardActionMutableData(cardMutableData);
			// Three counted neighbours under ForEachUnitNear give this action a power of 3.
			action.SetPower(_power);
			_actions.Add(action);
		}

		private Int32 GetDistance(CellData src, CellData dst)
		{
			if (src == null || dst == null)
				return 0;

			Int32 deltaI = Math.Abs(dst.i - src.i);
			Int32 deltaJ = Math.Abs(dst.j - src.j);
			return deltaI > deltaJ ? deltaI : deltaJ;
		}

		private void GetParametersFromCard()
		{
			// Non-trigger cards keep the cleared None conditions. Otherwise triggerParameters
			// indices 0 and 1 feed the first condition and indices 2 and 3 the second.
			if (_card == null || !_card.isTrigger)
				return;

			_firstCondition.type = _card.firstTriggerCondition;
			_firstCondition.checkWhenType = _card.firstTriggerCheckType;
			_firstCondition.param1 = _card.triggerParameters[0];
			_firstCondition.param2 = _card.triggerParameters[1];

			_secondCondition.type = _card.secondTriggerCondition;
			_secondCondition.checkWhenType = _card.secondTriggerCheckType;
			_secondCondition.param1 = _card.triggerParameters[2];
			_secondCondition.param2 = _card.triggerParameters[3];
		}
		#endregion
	}
}
