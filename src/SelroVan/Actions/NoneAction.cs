/*
 * An action that does nothing in any phase, uses no slots beyond the system range and returns -1
 * as its status-power index.
 */
namespace SelroVan.Actions
{
    public class NoneAction : Action
    {
        public NoneAction()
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
            
        }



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
