/*
 * Tells a live target unit to destroy its equipment and plays the action's effect on it. Nothing
 * of its own is stored in _parameters, so OnSetData and OnCalculate do nothing.
 */
namespace SelroVan.Actions
{
    public class DestroyEquipmentAction : Action
    {
        public DestroyEquipmentAction()
        {
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            if (target == null || target.IsDead())
            {
                return;
            }

            target.DestroyEquipment();
            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {
            
        }



        protected override void OnCalculate()
        {
            
        }



        /// <summary>
        /// No slots beyond the system range are used.
        /// </summary>
        protected override int GetMaxParameter()
        {
            return ActionState.MAX_SYSTEM_PARAMETER_INDEX;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
