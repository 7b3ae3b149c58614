// Stand-in for the OpenIAB billing plugin (OnePF): a store that is there but is never paid. Billing is supported and
// the store's inventory lists every product the game asks for at one price; a purchase fails unpaid. Only a test's own
// call may set `store`, which answers a purchase as a paying store would.
using System;
using System.Collections.Generic;

namespace OnePF
{
	public static class OpenIAB
	{
		public static Func<string, Purchase> store;

		// Purchases the store has paid and the game has not consumed yet.
		public static readonly List<Purchase> owned = new List<Purchase>();

		public static bool billingSupported { get { return true; } }

		public static void queryInventory(string[] skus, Action<Inventory, string> done)
		{
			done(new Inventory(skus), null);
		}

		public static void purchaseProduct(string sku, Action<Purchase, string> done)
		{
			Purchase purchase = store != null ? store(sku) : null;
			if (purchase != null)
				owned.Add(purchase);
			done(purchase, purchase != null ? null : "Payment was not made");
		}

		public static void consumeProduct(Purchase purchase)
		{
			owned.Remove(purchase);
		}
	}
}
