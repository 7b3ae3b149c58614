// Stand-in for the OpenIAB billing plugin (OnePF): no store answers here, so billing is not supported and every
// purchase fails unpaid. Only a test's own call may set `store`, which answers a purchase as a store would.
using System;

namespace OnePF
{
	public static class OpenIAB
	{
		public static Func<string, Purchase> store;

		public static bool billingSupported { get { return store != null; } }

		public static void purchaseProduct(string sku, Action<Purchase, string> done)
		{
			Purchase purchase = store != null ? store(sku) : null;
			done(purchase, purchase != null ? null : "Billing not supported");
		}
	}
}
