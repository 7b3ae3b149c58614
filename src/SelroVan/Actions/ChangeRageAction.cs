/*
 * Adds the card's Rage value to a living target's rage and plays the effect. Unlike action points,
 * power is not applied here.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
	public class ChangeRageAction : Action
	{
		public enum CardActionParam
		{
			Rage = 0
		}
		private enum ChangeRageParam {
			Rage = (int)Param.MaxParam,
			MaxParam
		}
		
		protected override void OnUse()
		{
			ServerUnit target = _level.FindUnit(_target);
			if (target == null || target.IsDead())
			{
				return;
			}
			int rage = _parameters[(int)ChangeRageParam.Rage];
			target.AddRage(rage);
			
			PlayEffectOn (target);
		}

		protected override void OnSetData ()
		{
		}

		protected override void OnCalculate ()
		{
			int rage = GetParameter((int)CardActionParam.Rage);
			_parameters[(int) ChangeRageParam.Rage] = rage;
		}

		protected override int GetMaxParameter ()
		{
			return (int)ChangeRageParam.MaxParam;
		}

		protected override int GetParameterIndexForModifyByStatusPower ()
		{
			// Rage is the slot reported as the index for status power.
			return (int)CardActionParam.Rage;
		}
	}
}
