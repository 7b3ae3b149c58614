/*
 * Daily reward reply carrying the id of the won reward under key 0.
 */
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class GetDailyRewardResponse : AbstractResponse
    {
        [Data(code = 0)]
        public int rewardId;

        public GetDailyRewardResponse()
            : base(OperationCodes.GetDailyReward)
        {
        }
    }
}
