/*
 * Redeems a promo of a given type with an optional code. Local execution ignores both fields and
 * always answers valid with the same three card ids and a cash array built by
 * OperationsCalculator.CreateCashArray from five fixed amounts.
 */
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class RedeemPromoCodeRequest : AbstractOperation
    {
        [Data(code = 0, isOptional = true)]
        public PromoType promoType;

        [Data(code = 1, isOptional = true)]
        public string promoCode;

        public RedeemPromoCodeRequest()
            : base(OperationCodes.RedeemPromoCode)
        {
        }

        protected override void ExecuteImpl()
        {
            response = new RedeemPromoCodeResponse()
            {
                isValid = true,
                reward = new GameUtils.CashAndCardsReward()
                {
                    cards = new int[] {5600, 5610, 5620},
                    cash = OperationsCalculator.CreateCashArray(500, 100, 2, 1, 0)
                }
            };
        }

        public enum PromoType
        {
            PromoCode,
            Facebook,
            Twitter,
        }

    }
}
