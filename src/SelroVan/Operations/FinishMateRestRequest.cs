/*
 * Request to finish a mate's rest, sending the mate under key 0 and the userPrice array under key
 * 1.
 */
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class FinishMateRestRequest : AbstractOperation
    {
        public FinishMateRestRequest()
            : base(OperationCodes.FinishMateRest)
        {
        }

        [Data(code = 0)]
        public AccountData.PlayerUnits mate;

        [Data(code = 1)]
        public int[] userPrice;
    }
}
