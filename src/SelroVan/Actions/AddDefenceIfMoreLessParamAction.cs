/*
 * Adds defence to a living target, choosing between two card values. OnCalculate stores
 * DefencePoints first. It swaps in AltDefencePoints when the target's hand size or health percent
 * is less or more than the card's Value, as set by the factory's constructor arguments. OnUse
 * applies the stored amount.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
	public class AddDefenceIfMoreLessParamAction : Action
	{
		public enum CardActionParam {
			Value = 0,
			DefencePoints = 1,
			AltDefencePoints = 2
		}
		
		private enum ActionParam {
			DefencePoints = (int) Param.MaxParam,
			MaxParam
		}
		
		public enum Operation
		{
			Less,
			More
		}
		
		public enum UnitParam
		{
			CardsNum,
			HealthPercent
		}
		
		/// <summary>
		/// With the parameterless constructor, both fields default to their first members, Less and
		/// CardsNum.
		/// </summary>
		private Operation _operation;
		private UnitParam _unitParam;
		
		public AddDefenceIfMoreLessParamAction()
		{
		}
		
		public AddDefenceIfMoreLessParamAction(UnitParam unitParam, Operation operation)
		{
			_unitParam = unitParam;
			_operation = operation;
		}
		
		protected override void OnUse ()
		{
			ServerUnit target = _level.FindUnit(_target);
			if (target == null || target.IsDead())
			{
				return;
			}
			int defencePoints = _parameters[(int)ActionParam.DefencePoints];
			target.IncreaseDefence (defencePoints, true);
			
			PlayEffectOn (target);
		}

		protected override void OnSetData ()
		{
		}

		protected override void OnCalculate ()
		{
			_parameters[(int)ActionParam.DefencePoints] = GetParameter((int) CardActionParam.DefencePoints);
			
			ServerUnit target = _level.FindUnit(_target);
			if (target != null && !target.IsDead())
			{
				int unitParamValue = 0;
				int value = GetParameter((int) CardActionParam.Value);
				switch (_unitParam)
				{
				case UnitParam.CardsNum:
					unitParamValue = target.GetHand().Count;
					break;
				case UnitParam.HealthPercent:
					unitParamValue = target.healthPercent;
					break;
				}
				
				// Example: CardsNum with Less and a Value of 3. A target holding 2 cards gets
				// AltDefencePoints; one holding 3 keeps DefencePoints, since the comparison is
				// strict.
				if ((_operation == Operation.Less && unitParamValue < value) || (_operation == Operation.More && unitParamValue > value))
				{
					_parameters[(int)ActionParam.DefencePoints] = GetParameter((int) CardActionParam.AltDefencePoints);
				}
			}
		}

		protected override int GetMaxParameter ()
		{
			return (int) ActionParam.MaxParam;
		}

		protected override int GetParameterIndexForModifyByStatusPower ()
		{
			return (int) CardActionParam.DefencePoints;
		}
	}
}
