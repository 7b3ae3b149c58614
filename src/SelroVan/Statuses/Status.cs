/*
 * Holds a card-driven effect on a unit, with its event type, power and remaining duration. When
 * the matching event is checked, it replays the card from the unit's own cell through a
 * UseCardProcessor. SetData and SetUnit must both run before CheckAndApply. Duration is counted
 * down externally until IsEnd reports expiry. The comparison methods let callers spot statuses
 * with the same effect and pick the stronger one.
 */
using System;
using SelroVan.Actions;
using SelroVan.GameData;
using SelroVan.Utils;

namespace SelroVan.Statuses
{
	public class Status
	{
		public enum Type
		{
			UnitStartTurn = 0,
			UnitUseCard = 1
		}

		public Int32 id;
		public Type type;
		public Int32 power;
		public Int32 duration;
		public CardData card;

		protected ServerUnit _unit;

		public Int32 userId
		{
			get;
			set;
		}

		public Int32 userTeam
		{
			get;
			set;
		}

		public void SetData(Type type, CardData card, Int32 power, Int32 duration)
		{
			this.type = type;
			this.power = power;
			this.duration = duration;
			this.card = card;
		}

		public void SetUnit(ServerUnit unit)
		{
			_unit = unit;
		}

		/// <summary>
		/// Returns null when the event type differs. Otherwise it throws if SetUnit was never
		/// called or the card is null. The processor is set up on the unit's current cell and
		/// level, and it has already run its Use step when returned.
		/// </summary>
		public UseCardProcessor CheckAndApply(Type type)
		{
			if (this.type != type)
				return null;

			if (_unit == null || card == null)
				throw new Exception("Unit or card missing");

			var processor = new UseCardProcessor();
			processor.Setup(_unit, card, -1, _unit.GetCell(), _unit.GetLevelData(), -1, false);
			// Null means the card's action exposes no parameter for status power. In that case the
			// card runs unmodified.
			Int32[] customModifierParams = GetModifierActionParameters();
			if (customModifierParams != null)
				processor.AddCustomModifierParameters(GetModifierActionParameters());
			processor.Use();
			return processor;
		}

		public void DecreaseDuration()
		{
			duration--;
		}

		public Boolean IsEnd()
		{
			// With a duration of 2, two DecreaseDuration calls reach 0 and end the status. A
			// duration of 0 or less counts as ended at once.
			return duration <= 0;
		}

		public CardData GetCard()
		{
			return card;
		}

		public Boolean IsSameStatusEffect(Status status)
		{
			if (status == null)
				return false;

			// Both cards need a weapon with the same damage type and the same action type. The
			// product test rejects opposite-sign powers: 3 and -2 give -6. A zero power matches
			// either sign.
			return status.GetCard().weapon != null && card.weapon != null &&
					status.GetCard().weapon.damageType == card.weapon.damageType && status.GetCard().actionType == card.actionType &&
					status.power * power >= 0;
		}

		public Boolean IsMorePowerfulThan(Status status)
		{
			if (status == null)
				return true;
			// Needs the same effect and an equal duration, and only a strictly larger absolute
			// power wins: -5 beats 4, but 4 does not beat -4.
			return IsSameStatusEffect(status) && duration == status.duration && Math.Abs(power) > Math.Abs(status.power);
		}

		private Int32[] GetModifierActionParameters()
		{
			var action = ActionFactory.Create(card.actionType, null);
			Int32 paramIndex = action.GetParameterIndexForStatusPower();
			if (paramIndex == -1)
				return null;

			// The parameter index is shifted up by one before the cast, so index 0 becomes
			// ParamName value 1. Replace substitutes this status's power for that parameter.
			return ModifyParamAction.CreateParameters((ModifyParamAction.ParamName)(paramIndex + 1), ModifyParamAction.ModifierType.Replace, power);
		}
	}
}
