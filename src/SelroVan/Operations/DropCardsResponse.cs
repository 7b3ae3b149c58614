/*
 * Reply to dropping cards, listing under key 0 the drawn card ids; DropCardsRequest fills it with
 * two draws.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class DropCardsResponse : AbstractResponse
    {
        [Data(code = 0)]
        public int[] cardsDrawed;

        public DropCardsResponse(int[] cardsDrawed)
            : base(OperationCodes.DropCards)
        {
            this.cardsDrawed = cardsDrawed;
        }

        public DropCardsResponse()
            : base(OperationCodes.DropCards)
        {
        }
    }
}
