/*
 * Craft reply with the crafted card id under key 0; the parameterless constructor leaves cardId at
 * 0.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class CraftCardResponse : AbstractResponse
    {
        [Data(code = 0)]
        public int cardId;

        public CraftCardResponse(int cardId)
            : base(OperationCodes.CraftCards)
        {
            this.cardId = cardId;
        }

        public CraftCardResponse()
            : base(OperationCodes.CraftCards)
        {
        }
    }
}
