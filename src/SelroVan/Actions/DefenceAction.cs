/*
 * Raises or lowers a unit's defence points by a card-set amount, or removes all of them with
 * Destroy. OnCalculate stores the point count and replaces it with the target's current points for
 * Destroy. OnUse calls IncreaseDefence or DecreaseDefence according to the Operation parameter,
 * passing the buff-check flag.
 */
namespace SelroVan.Actions
{
    public class DefenceAction: Action
    {
        /// <summary>
        /// A nonzero DontCheckBuffs makes OnUse pass false as the buff-check argument.
        /// </summary>
        public enum CardActionParam
        {
            Operation,
            DefencePoints,
            DontCheckBuffs,
        }


        private enum DefenceParam
        {
            DefencePoints = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            MaxParam
        }


        public enum OperationType
        {
            Increase,
            Decrease,
            Destroy
        }


        public DefenceAction()
        {
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            if (target == null || target.IsDead())
            {
                return;
            }

            var checkBuffs = GetParameter((int) CardActionParam.DontCheckBuffs) == 0;
            var defencePoints = _parameters[(int) DefenceParam.DefencePoints];
            switch ((OperationType) GetParameter((int) CardActionParam.Operation))
            {
                case OperationType.Increase:
                    target.IncreaseDefence(defencePoints, checkBuffs);
                    break;
                // Destroy shares the Decrease path, because its stored amount already equals the
                // unit's full defence as read in OnCalculate.
                case OperationType.Decrease:
                case OperationType.Destroy:
                    target.DecreaseDefence(defencePoints, checkBuffs);
                    break;
            }

            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {
            
        }



        protected override void OnCalculate()
        {
            _parameters[(int)DefenceParam.DefencePoints] = GetParameter((int) CardActionParam.DefencePoints);
            var target = _level.FindUnit(_target);
            if (target != null)
            {
                // For Destroy the amount is fixed from the target's points at calculation time,
                // not at use.
                if (GetParameter((int) CardActionParam.Operation) == (int) OperationType.Destroy)
                {
                    _parameters[(int) DefenceParam.DefencePoints] = target.defencePoints;
                }
            }
        }



        protected override int GetMaxParameter()
        {
            return (int)DefenceParam.MaxParam;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int) CardActionParam.DefencePoints;
        }


    }
}
