/*
 * Announces a collected reward. OnCalculate copies RewardId into a slot, and OnUse sends a
 * RewardCollected event carrying that id, then plays the effect on the unit at the target.
 */
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class RewardAction : Action
    {
        public enum RewardActionParam
        {
            RewardId
        }


        private enum RewardParam
        {
            Reward = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            MaxParam
        }


        public RewardAction()
        {
        }



        protected override void OnUse()
        {
            var user = _level.FindUnit(_target);
            // A dead unit still gets the event and the effect; only a missing one is skipped.
            if (user == null)
            {
                return;
            }

            var rewardId = _parameters[(int) RewardParam.Reward];
            _level.SendGameEvent(new GameRewardEvent(GameEventType.RewardCollected, rewardId, -1));
            PlayEffectOn(user);
        }



        protected override void OnSetData()
        {

        }



        protected override void OnCalculate()
        {
            var reward = GetParameter((int) RewardActionParam.RewardId);
            // The id is copied unchanged; no power scaling applies.
            _parameters[(int) RewardParam.Reward] = reward;
        }



        protected override int GetMaxParameter()
        {
            return (int) RewardParam.MaxParam;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
