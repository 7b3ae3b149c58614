// Stand-in for OpenIAB's (OnePF) Inventory: the details of the products the store is asked for, at one price.
using System.Collections.Generic;

namespace OnePF
{
	public class Inventory
	{
		private readonly Dictionary<string, SkuDetails> _skuMap = new Dictionary<string, SkuDetails>();

		public Inventory(string[] skus)
		{
			foreach (string sku in skus)
				_skuMap[sku] = new SkuDetails { Sku = sku, Price = "$0.99", PriceValue = "0.99", CurrencyCode = "USD" };
		}

		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails details;
			return _skuMap.TryGetValue(sku, out details) ? details : null;
		}
	}
}
