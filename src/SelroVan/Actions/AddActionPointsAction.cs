/*
 * Grants action points to a living target. OnCalculate stores the card's ActionPoints times power
 * in slot 4, after the base slots. OnUse adds that amount and plays the effect.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
	public class AddActionPointsAction : Action
	{
		public enum CardActionParam {
			ActionPoints = 0
		}
		
		private enum AddActionPointsParam {
			ActionPoints = (int)Param.MaxParam,
			MaxParam
		}
		
		protected override void OnUse()
		{
			ServerUnit unit = _level.FindUnit(_target);
			if (unit == null || unit.IsDead())
			{
				return;
			}
			unit.AddActionPoints(_parameters[(int)AddActionPointsParam.ActionPoints]);
			
			PlayEffectOn (unit);
		}

		protected override void OnSetData ()
		{
		}

		protected override void OnCalculate ()
		{
			int actionPoints = GetParameter((int) CardActionParam.ActionPoints);
			// Example: 2 points at power 3 stores 6.
			_parameters[(int)AddActionPointsParam.ActionPoints] = actionPoints * _power;
		}

		protected override int GetMaxParameter ()
		{
			return (int) AddActionPointsParam.MaxParam;
		}

		protected override int GetParameterIndexForModifyByStatusPower ()
		{
			return (int) CardActionParam.ActionPoints;
		}
	}
}
