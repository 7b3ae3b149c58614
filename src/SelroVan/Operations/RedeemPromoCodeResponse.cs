/*
 * Promo reply: a required validity flag and an optional cash-and-cards reward, which the local
 * handler always fills.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class RedeemPromoCodeResponse : AbstractResponse
    {
        [Data(code = 0)]
        public bool isValid;

        [Data(code = 1, isOptional = true)]
        public GameUtils.CashAndCardsReward reward;

        public RedeemPromoCodeResponse()
            : base(OperationCodes.RedeemPromoCode)
        {
        }
    }
}
