namespace SelroVan.GameData
{
    /// <summary>
    /// One in-app product of the store: its store product id and the credits it grants. The row id
    /// is (int)product, which is also the PurchaseCashRequest.CashPack value.
    /// </summary>
    public class InappData : AbstractData
    {
        public enum Product { Pack1, Pack2, Pack3, Pack4, Pack5, StarterPack }

        [Data(code = 1, name = "product")] public Product product;
        [Data(code = 2, name = "product_id")] public string productId;
        [Data(code = 3, name = "credits")] public int credits;
    }

    public class InappsDB : AbstractDB<InappsDB, InappData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "inapps"; }

        public static InappData Get(InappData.Product product)
        {
            return Get((int)product);
        }
    }
}
