/*
 * Booster reply listing the generated card ids under key 0; the parameterless constructor leaves
 * the array null.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class OpenBoosterResponse : AbstractResponse
    {
        [Data(code = 0)]
        public int[] cardIds;

        public OpenBoosterResponse(int[] cardIds)
            : base(OperationCodes.OpenBooster)
        {
            this.cardIds = cardIds;
        }

        public OpenBoosterResponse()
            : base(OperationCodes.OpenBooster)
        {
        }
    }
}
