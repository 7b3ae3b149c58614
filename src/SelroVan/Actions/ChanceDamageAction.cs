/*
 * Deals a card's damage only when a roll succeeds. OnCalculate rolls once and stores the damage
 * and whether it would kill. On a failed roll the Damage slot stays 0, so OnUse does nothing.
 * After a hit that leaves the target alive, take-damage buffs are checked and an event is sent.
 */
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
	public class ChanceDamageAction : Action
	{
		public enum CardActionParam
		{
			Damage = 0,
			Chance = 1
		}
		
		private enum DamageParam {
			TargetWillDie = (int)Param.MaxParam,
			Damage,
			MaxParam
		}
		
		public override bool TargetWillDie ()
		{
			return _parameters != null && _parameters[(int)DamageParam.TargetWillDie] == 1;
		}
		
		protected override void OnUse()
		{
			ServerUnit target = _level.FindUnit(_target);
			if (target == null || target.IsDead() || target.IsTargetable() == false)
			{
				return;
			}
			int damage = _parameters[(int)DamageParam.Damage];
			if (damage == 0)
			{
				return;
			}
			target.Damage(damage, _user, _card);
			if (!target.IsDead() && IsDealAtLeastOneDamage())
			{
				target.CheckAndApplyBuffs(Buff.EventType.TakeDamage);
				_level.SendGameEvent(new GameUnitEvent(GameEventType.UnitTakeDamage, target));
			}
			
			PlayEffectOn (target);
		}

		public override bool IsDealAtLeastOneDamage ()
		{
			int damage = _parameters[(int)DamageParam.Damage];
			// Zero and int.MinValue both count as no damage.
			return (damage != 0 ) && ( damage != int.MinValue );
		}
		
		protected override void OnSetData ()
		{
		}

		protected override void OnCalculate ()
		{
			int damage = GetParameter((int)CardActionParam.Damage);
			int chanceToDealDamage = GetParameter((int)CardActionParam.Chance);
			bool isLethal = false;
			
			ServerUnit target = _level.FindUnit(_target);
			// Hits when the roll from GameUtils.Random(100) is below Chance; for example, Chance
			// 30 with a roll of 12 hits.
			if (target != null && !target.IsDead() && GameUtils.Random(100) < chanceToDealDamage)
			{
				_parameters[(int)DamageParam.Damage] = damage;
				// Example: health 10 and damage 10 count as lethal, since a result of 0 qualifies.
				isLethal = target.health - damage <= 0;
			}
			
			_parameters[(int)DamageParam.TargetWillDie] = isLethal ? 1 : 0;
		}

		protected override int GetMaxParameter ()
		{
			return (int)DamageParam.MaxParam;
		}

		protected override int GetParameterIndexForModifyByStatusPower ()
		{
			return (int)CardActionParam.Damage;
		}
	}
}
