/*
 * Strips defence points from a unit and heals it in proportion to the points it actually had.
 * OnCalculate stores the requested point count and the heal amount, and OnUse applies both from
 * those slots.
 */
namespace SelroVan.Actions
{
    public class DecreaseDefenceReceiveHealthAction : Action
    {
        public enum CardActionParam
        {
            DefencePoints,
            HealthPerDefence
        }


        /// <summary>
        /// Slots after the system range holding the two values that OnUse applies.
        /// </summary>
        private enum DefenceParam
        {
            DefencePoints = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            Health,
            MaxParam
        }



        public DecreaseDefenceReceiveHealthAction()
        {
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            if (target == null || target.IsDead())
            {
                return;
            }

            // Passes the full requested count even when the unit has fewer points; only the heal
            // is capped.
            target.DecreaseDefence(_parameters[(int)DefenceParam.DefencePoints], true);
            target.Heal(_parameters[(int)DefenceParam.Health], _user, _card);
            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {

        }



        protected override void OnCalculate()
        {
            var defencePoints = GetParameter((int)CardActionParam.DefencePoints);
            _parameters[(int)DefenceParam.DefencePoints] = defencePoints;

            var receiveHealth = 0;
            var target = _level.FindUnit(_target);
            if (target != null && !target.IsDead())
            {
                // The heal follows the points that can actually come off: requesting 3 from a unit
                // with 2, at 5 health per point, gives 10.
                var removedPoints = target.defencePoints >= defencePoints
                    ? defencePoints
                    : target.defencePoints;
                receiveHealth = removedPoints*GetParameter((int) CardActionParam.HealthPerDefence);
            }
            // Stays 0 for a missing or dead unit.
            _parameters[(int)DefenceParam.Health] = receiveHealth;
        }



        protected override int GetMaxParameter()
        {
            return (int) DefenceParam.MaxParam;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.HealthPerDefence;
        }
    }
}
