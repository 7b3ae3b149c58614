/*
 * Heals a living target by its effort times the card's HealthPerEffort. The amount is fixed when
 * the action is calculated and applied on use.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
	public class AddHealthForEffortAction : Action
	{
		public enum CardActionParam {
			HealthPerEffort = 0
		}
		
		private enum ActionParam {
			Health = (int) Param.MaxParam,
			MaxParam
		}
				
		protected override void OnUse()
		{
			ServerUnit target = _level.FindUnit(_target);
			if (target == null || target.IsDead())
			{
				return;
			}
			
			target.Heal (_parameters[(int) ActionParam.Health], _user, _card);
			
			PlayEffectOn (target);
		}

		protected override void OnSetData ()
		{
		}

		protected override void OnCalculate ()
		{
			int healthPerEffort = GetParameter((int) CardActionParam.HealthPerEffort);
			
			// A missing or dead target stores 0. Example: effort 3 and 5 per effort store 15.
			int sum = 0;
			ServerUnit target = _level.FindUnit(_target);
			if (target != null && !target.IsDead())
			{
				sum = target.GetEffort() * healthPerEffort;
			}
			
			_parameters[(int)ActionParam.Health] = sum;
		}

		protected override int GetMaxParameter ()
		{
			return (int) ActionParam.MaxParam;
		}

		protected override int GetParameterIndexForModifyByStatusPower ()
		{
			return (int) CardActionParam.HealthPerEffort;
		}
	}
}
