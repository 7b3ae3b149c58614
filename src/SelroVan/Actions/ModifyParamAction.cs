/*
 * Changes one value on _cardMutableData, its accuracy or one of three parameters, during
 * OnCalculate; OnUse does nothing. ModifyValue applies Add, Sub, AddPercent, SubPercent or Replace
 * using Val scaled by _power. Percent changes are taken of the initial value, not the current one.
 * CreateParameters builds the three-entry array in the Param, Modifier, Val order this class
 * reads.
 */
namespace SelroVan.Actions
{
    public class ModifyParamAction : Action
    {
        public enum ParamName
        {
            Accuracy,
            Param1,
            Param2,
            Param3
        }


        public enum ModifierType
        {
            Add,
            Sub,
            AddPercent,
            SubPercent,
            Replace
        }


        public enum CardActionParam
        {
            Param,
            Modifier,
            Val
        }


        public ModifyParamAction()
        {
        }



        protected override void OnUse()
        {
            
        }



        protected override void OnSetData()
        {
            
        }



        protected override void OnCalculate()
        {
            // Without mutable card data there is nothing to change.
            if (_cardMutableData == null)
            {
                return;
            }
            var param = (ParamName)GetParameter((int) CardActionParam.Param);
            switch (param)
            {
                case ParamName.Accuracy:
                    _cardMutableData.accuracy = ModifyValue(_cardMutableData.accuracy, _cardMutableData.initialAccuracy);
                    // Accuracy is kept at 0 or above; the parameters get no clamp.
                    _cardMutableData.accuracy = GameUtils.Clamp(_cardMutableData.accuracy, 0, int.MaxValue);
                    break;

                case ParamName.Param1:
                case ParamName.Param2:
                case ParamName.Param3:
                    // Param1 to Param3 are enum values 1 to 3, so they map to array entries 0 to
                    // 2.
                    var index = (int) param - 1;
                    _cardMutableData.parameters[index] = ModifyValue(_cardMutableData.parameters[index], _cardMutableData.initialParameters[index]);
                    break;
            }
        }



        protected override int GetMaxParameter()
        {
            return ActionState.MAX_SYSTEM_PARAMETER_INDEX;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }



        private int ModifyValue(int val, int initialVal)
        {
            float newValue = val;
            // Val 10 at power 2 gives 20; with AddPercent and an initial value of 50, that adds
            // 10.
            var modifierVal = GetParameter((int) CardActionParam.Val)*(float) _power;
            switch ((ModifierType)GetParameter((int) CardActionParam.Modifier))
            {
                case ModifierType.Add:
                    newValue += modifierVal;
                    break;
                case ModifierType.Sub:
                    newValue -= modifierVal;
                    break;
                case ModifierType.AddPercent:
                    newValue += initialVal*(modifierVal/100);
                    break;
                case ModifierType.SubPercent:
                    newValue -= initialVal * (modifierVal / 100);
                    break;
                case ModifierType.Replace:
                    newValue = modifierVal;
                    break;
            }
            // The cast truncates toward zero: 7.5 becomes 7 and -7.5 becomes -7.
            return (int)newValue;
        }


        /// <summary>
        /// Builds card parameters in the order CardActionParam reads them.
        /// </summary>
        public static int[] CreateParameters(ParamName param, ModifierType modifier, int val)
        {
            var parameters = new int[3];
            parameters[0] = (int) param;
            parameters[1] = (int) modifier;
            parameters[2] = val;
            return parameters;
        }
    }
}
