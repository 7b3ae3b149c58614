using System;
using OnePF;
using SelroVan.GameData;

// The game's billing wrapper over OpenIAB (OnePF). No store answers here: billing stays unavailable and each purchase
// fails unpaid, unless a test's own call sets purchaseHandler.
public static class InAppsManager
{
	public const string BILLING_UNAVAILABLE = "Billing unavailable";

	public static Func<InappData.Product, Purchase> purchaseHandler;

	private static bool _initializing;

	public static bool IsBillingAvailable()
	{
		return purchaseHandler != null;
	}

	// Answers at once; a call made from inside the answer is dropped, so a callback that retries Init can't recurse.
	public static void Init(Action<string> callback)
	{
		if (_initializing || callback == null)
			return;
		_initializing = true;
		try
		{
			callback(IsBillingAvailable() ? null : BILLING_UNAVAILABLE);
		}
		finally
		{
			_initializing = false;
		}
	}

	// Without a store there is no listed price: the details come back blank.
	public static SkuDetails GetProductDetails(InappData.Product product)
	{
		return new SkuDetails { Price = "", PriceValue = "0", CurrencyCode = "" };
	}

	public static void PurchaseProduct(InappData.Product product, Action<bool, Purchase, string> callback)
	{
		var purchase = purchaseHandler != null ? purchaseHandler(product) : null;
		callback(purchase != null, purchase, purchase != null ? null : BILLING_UNAVAILABLE);
	}

	public static void PurchaseProcessed(Purchase purchase)
	{
	}
}
