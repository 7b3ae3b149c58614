/*
 * Heals a live unit by the card's Heal value. OnCalculate copies the value into a slot, and OnUse
 * passes that slot to Heal along with the user and the card.
 */
namespace SelroVan.Actions
{
    public class HealAction : Action
    {
        public enum CardActionParam
        {
            Heal
        }


        private enum HealParam
        {
            Heal = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            MaxParam
        }


        public HealAction()
        {
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            // Missing or dead units get no heal and no effect.
            if (target == null || target.IsDead())
            {
                return;
            }

            target.Heal(_parameters[(int) HealParam.Heal], _user, _card);
            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {
        
        }



        protected override void OnCalculate()
        {
            var heal = GetParameter((int) CardActionParam.Heal);
            _parameters[(int) HealParam.Heal] = heal;
        }



        protected override int GetMaxParameter()
        {
            return (int) HealParam.MaxParam;
        }



        /// <summary>
        /// Points status-power modification at the Heal value.
        /// </summary>
        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int) CardActionParam.Heal;
        }
    }
}
