/*
 * Reports an achievement by string id with its new value under keys 0 and 1; there is no local
 * execution.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class ReceiveAchievementRequest : AbstractOperation
    {
        public ReceiveAchievementRequest()
            : base(OperationCodes.ReceiveAchievement)
        {
        }

        [Data(code = 0)]
        public string strId;

        [Data(code = 1)]
        public int newValue;
    }
}
