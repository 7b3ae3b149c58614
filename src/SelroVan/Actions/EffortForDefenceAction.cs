/*
 * Grants a unit effort in proportion to its current defence points. OnCalculate multiplies the
 * target's points by EffortPerDefence and stores the result, and OnUse adds that stored amount.
 */
namespace SelroVan.Actions
{
    public class EffortForDefenceAction : Action
    {
        public enum CardActionParam
        {
            EffortPerDefence
        }


        private enum EffortParam
        {
            Effort = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            MaxParam
        }


        public EffortForDefenceAction()
        {
        }


        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            if (target == null || target.IsDead())
            {
                return;
            }

            target.AddEffort(_parameters[(int)EffortParam.Effort]);
            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {

        }



        protected override void OnCalculate()
        {
            var effortPerDefence = GetParameter((int) CardActionParam.EffortPerDefence);
            var effort = 0;
            var target = _level.FindUnit(_target);
            if (target != null && !target.IsDead())
            {
                // Points are read at calculation time and are not removed: 3 points at 2 effort
                // each store 6.
                effort = target.defencePoints*effortPerDefence;
            }
            // Stores 0 when the unit is missing or dead.
            _parameters[(int) EffortParam.Effort] = effort;
        }



        protected override int GetMaxParameter()
        {
            return (int) EffortParam.MaxParam;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.EffortPerDefence;
        }
    }
}
