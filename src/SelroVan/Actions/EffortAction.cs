/*
 * Adds effort to a live, movable unit. OnCalculate stores the card's Effort multiplied by _power,
 * and OnUse passes that stored amount to AddEffort.
 */
namespace SelroVan.Actions
{
    public class EffortAction : Action
    {
        public enum CardActionParam
        {
            Effort
        }


        private enum EffortParam
        {
            Effort = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            MaxParam
        }


        public EffortAction()
        {
        }


        
        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            // Missing, dead or unmovable units are skipped without the effect.
            if (target == null || target.IsDead() || !target.IsMovable())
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
            var effort = GetParameter((int) CardActionParam.Effort);
            // Scaled by _power: Effort 2 at power 3 stores 6.
            _parameters[(int)EffortParam.Effort] = effort * _power;
        }



        protected override int GetMaxParameter()
        {
            return (int) EffortParam.MaxParam;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int) CardActionParam.Effort;
        }
    }
}
