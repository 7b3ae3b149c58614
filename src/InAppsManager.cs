using System;
using OnePF;
using SelroVan.GameData;

/// <summary>
/// The game's billing wrapper over OpenIAB: whether billing is available, a product's details from
/// the store, purchases and their consumption.
/// </summary>
public static class InAppsManager
{
	public const string BILLING_UNAVAILABLE = "Billing unavailable";

	private static bool _initializing;

	public static bool IsBillingAvailable()
	{
		return OpenIAB.billingSupported;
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

	// Null when the store lists no details for the product.
	public static SkuDetails GetProductDetails(InappData.Product product)
	{
		string sku = InappsDB.Get(product).productId;
		SkuDetails details = null;
		OpenIAB.queryInventory(new[] { sku }, (inventory, error) => details = inventory != null ? inventory.GetSkuDetails(sku) : null);
		return details;
	}

	public static void PurchaseProduct(InappData.Product product, Action<bool, Purchase, string> callback)
	{
		OpenIAB.purchaseProduct(InappsDB.Get(product).productId, (purchase, error) => callback(purchase != null, purchase, error));
	}

	public static void PurchaseProcessed(Purchase purchase)
	{
		OpenIAB.consumeProduct(purchase);
	}
}
