// Stand-in for OpenIAB's (OnePF) Purchase and SkuDetails data classes (plain replacement written from the game's callers).
namespace OnePF
{
	public class Purchase
	{
		public string Sku { get; set; }
		public string OriginalJson { get; set; }
		public string Signature { get; set; }
	}

	public class SkuDetails
	{
		public string Sku { get; set; }
		public string Price { get; set; }
		public string PriceValue { get; set; }
		public string CurrencyCode { get; set; }
	}
}
