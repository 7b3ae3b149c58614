/*
 * Computes a damage attack in OnCalculate and replays it on one unit in OnUse. OnCalculate reads
 * the card's damage, the weapon's attack count, any QTE bonus and the target's defence. It stores
 * a per-hit damage list, the defence points to strip and a death prediction in _parameters. OnUse
 * applies those stored values, then fires TakeDamage buffs and a UnitTakeDamage event.
 * TargetWillDie and IsDealAtLeastOneDamage read the same slots, so they reflect the last
 * OnCalculate.
 */
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class DamageAction: Action
    {
        public enum CardActionParam
        {
            Damage,
            Overwatch,
            DefenceInteraction
        }


        /// <summary>
        /// Slots after the system range. Damage is the first of DamagePerTarget consecutive per-hit
        /// values, which is why GetMaxParameter adds that count to MaxParam.
        /// </summary>
        private enum DamageParam
        {
            DamagePerTarget = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            TargetWillDie,
            RemovedDefencePoints,
            Damage,
            MaxParam
        }


        public DamageAction()
        {
        }



        /// <summary>
        /// Returns false while _parameters is null; otherwise it reads the 1 or 0 flag that
        /// OnCalculate stored.
        /// </summary>
        public override bool TargetWillDie()
        {
            return _parameters != null && _parameters[(int)DamageParam.TargetWillDie] == 1;
        }



        /// <summary>
        /// A hit counts as dealt when its slot is not int.MinValue, the value OnCalculate writes
        /// for a miss, so a landed hit of 0 still returns true.
        /// </summary>
        public override bool IsDealAtLeastOneDamage()
        {
            var dealDamage = false;
            var damagePerTarget = _parameters[(int) DamageParam.DamagePerTarget];
            for (var i = 0; i < damagePerTarget; i++)
            {
                dealDamage |= _parameters[(int) DamageParam.Damage + i] != int.MinValue;
            }
            return dealDamage;
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            // A missing, dead or untargetable unit gets nothing, not even the effect.
            if (target == null || target.IsDead() || !target.IsTargetable())
            {
                return;
            }

            // Strips the points OnCalculate counted when it halved the damage; the value is 0 when
            // no defence applied or every hit missed.
            var removedDefencePoints = _parameters[(int) DamageParam.RemovedDefencePoints];
            if (removedDefencePoints > 0)
            {
                target.DecreaseDefence(removedDefencePoints, true);
            }

            var damagePerTarget = _parameters[(int) DamageParam.DamagePerTarget];
            // Each stored slot goes to target.Damage in order, including slots holding the miss
            // value.
            for (var i = 0; i < damagePerTarget; i++)
            {
                target.Damage(_parameters[(int) DamageParam.Damage + i], _user, _card);
            }

            // Buffs and the event fire only if the unit survived and at least one hit landed; the
            // effect plays either way.
            if (!target.IsDead() && IsDealAtLeastOneDamage())
            {
                target.CheckAndApplyBuffs(Buff.EventType.TakeDamage);
                _level.SendGameEvent(new GameUnitEvent(GameEventType.UnitTakeDamage, target));
            }

            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {

        }



        protected override void OnCalculate()
        {
            var damagePerTarget = GetDamagePerTarget();

            var damage = GetParameter((int)CardActionParam.Damage);

            _parameters[(int)DamageParam.DamagePerTarget] = damagePerTarget;

            // The QTE bonus scales the base damage and truncates: 10 at 50 percent gives 10 + 5 =
            // 15.
            if (HasQtePercent())
            {
                damage += (int)(damage * (_qtePercent / 100f));
            }

            var target = _level.FindUnit(_target);
            var defenceInteraction = GetParameter((int)CardActionParam.DefenceInteraction);
            if (target != null)
            {
                var removedDefencePoints = 0;
                // A barrier halves the whole damage and costs one point, or every point with
                // Destroy. Ignore skips both.
                if (target.HasDefence() && defenceInteraction != (int)CardData.DefenceInteraction.Ignore)
                {
                    removedDefencePoints = 1;
                    if (defenceInteraction == (int)CardData.DefenceInteraction.Destroy)
                    {
                        removedDefencePoints = target.defencePoints;
                    }
                    damage /= 2;
                }

                _parameters[(int)DamageParam.RemovedDefencePoints] = removedDefencePoints;                
            }

            // The remainder of the split goes to one randomly chosen hit. For 7 damage over 3
            // hits, each hit gets 2 and one hit gets the extra 1, for 7 in total. If the chosen
            // hit misses, the remainder is added nowhere.
            var restDamage = damage % damagePerTarget;
            var restDamageTargetIndex = 0;
            if (restDamage > 0)
            {
                restDamageTargetIndex = GameUtils.Random(damagePerTarget);
            }

            damage /= damagePerTarget;

            // A negative card value ends up as 0 per hit.
            if (damage < 0)
            {
                damage = 0;
            }

            var targetWillDie = false;
            var missedShoot = true;
            // Predicts death by subtracting each landed hit from current health; a missed hit
            // stores int.MinValue in place of its damage.
            if (target != null && !target.IsDead())
            {
                var health = target.health;
                for (var i = 0; i < damagePerTarget; i++)
                {
                    var damageToDeal = damage;
                    if (!MissHit(target))
                    {
                        if (restDamage != 0 && i == restDamageTargetIndex)
                        {
                            damageToDeal += restDamage;
                            restDamage = 0;
                        }

                        health -= damageToDeal;

                        missedShoot = false;
                    }
                    else
                    {
                        damageToDeal = int.MinValue;
                    }
                    _parameters[(int)DamageParam.Damage + i] = damageToDeal;
                }
                targetWillDie = health <= 0;
            }

            // With no landed hit, including when there is no live target, no defence is removed.
            if (missedShoot)
            {
                _parameters[(int)DamageParam.RemovedDefencePoints] = 0;
            }

            _parameters[(int)DamageParam.TargetWillDie] = targetWillDie ? 1 : 0;
        }



        /// <summary>
        /// Room for the fixed slots plus one per hit.
        /// </summary>
        protected override int GetMaxParameter()
        {
            return (int) DamageParam.MaxParam + GetDamagePerTarget();
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Damage;
        }



        /// <summary>
        /// This is 1 for additional actions or cards without a weapon, otherwise the weapon's
        /// attack count; it sets how many per-hit slots are filled.
        /// </summary>
        private int GetDamagePerTarget()
        {
            return (_card.weapon != null && !IsAdditionalAction()) ? _card.weapon.attacks : 1;
        }

        
    }
}
