/*
 * Attaches a status to a live, movable unit when used. The status card, power and duration come
 * straight from the parameters, and the user's id and team are stored on the status. Nothing is
 * precomputed, so OnCalculate is empty.
 */
using SelroVan.GameData;
using SelroVan.Statuses;

namespace SelroVan.Actions
{
    public class StatusAction : Action
    {
        public enum CardActionParam
        {
            CardId,
            Power,
            Duration
        }



        public StatusAction()
        {
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            if (target == null || target.IsDead() || !target.IsMovable())
            {
                return;
            }
            var status = new Status();
            // The status type is UnitStartTurn unless the action type is StatusUnitUseCard.
            var t = Status.Type.UnitStartTurn;
            if (actionType == CardData.ActionType.StatusUnitUseCard)
            {
                t = Status.Type.UnitUseCard;
            }
            status.SetData(t, CardsDB.Get(GetParameter((int)CardActionParam.CardId)), GetParameter((int)CardActionParam.Power), GetParameter((int)CardActionParam.Duration));
            status.userId = _user.id;
            status.userTeam = _user.team;
            target.AddStatus(status);
            PlayEffectOn(target);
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
