using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    /**
     * Used when a player buys cash with real money-
     */
    public class PurchaseCashRequest : AbstractPaidOperation
    {
        public PurchaseCashRequest()
            : base(OperationCodes.PurchaseCash)
        {
        }

        /**
		 * There enums describe a set of cash a player buys
		 */
        public enum CashPack
        {
            Pack1,
            Pack2,
            Pack3,
            Pack4,
            Pack5,
            StarterPack,
        }

        [Data(code = 0)]
        public CashPack selectedPack;

        /// <summary>
        /// The cast maps by number, so CashPack members must keep the same order as the matching
        /// InappData.Product values.
        /// </summary>
        public static InappData.Product GetProduct(CashPack pack)
        {
            return (InappData.Product) pack;
        }

        public string GetPurchaseStoreId(CashPack pack)
        {
            return InappsDB.Get(GetProduct(pack)).productId;
        }
    }
}
