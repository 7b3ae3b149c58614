// Stand-in for the OpenIAB billing plugin (OnePF): no store answers here, so billing is not supported and every
// purchase fails unpaid. Only a test's own call may set `store`, which answers a purchase as a store would. The store's
// inventory lists no product details while no store is set; a set store lists every product at one test price.
using System;
using System.Collections.Generic;

namespace OnePF
{
	public static class OpenIAB
	{
		public static Func<string, Purchase> store;

		// Purchases the store has paid and the game has not consumed yet.
		public static readonly List<Purchase> owned = new List<Purchase>();

		public static bool billingSupported { get { return store != null; } }

		public static void queryInventory(string[] skus, Action<Inventory, string> done)
		{
			Inventory inventory = store != null ? new Inventory(skus) : null;
			done(inventory, inventory != null ? null : "Billing not supported");
		}

		public static void purchaseProduct(string sku, Action<Purchase, string> done)
		{
			Purchase purchase = store != null ? store(sku) : null;
			if (purchase != null)
				owned.Add(purchase);
			done(purchase, purchase != null ? null : "Billing not supported");
		}

		public static void consumeProduct(Purchase purchase)
		{
			owned.Remove(purchase);
		}
	}
}
