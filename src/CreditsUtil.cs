/*
 * Spends and tops up in-game currency. It checks a price array against the account's cash and, for
 * the first currency that falls short, offers either a real-money credits pack or a cash
 * conversion pack. Store purchases are sent to the server for validation before the account is
 * credited. Purchases reported outside a user-started flow go into a queue guarded by
 * _isPurchaseProcessing, so only one is validated at a time. The flag starts true, so these
 * purchases wait until InappsInitialized calls PurchaseProcessEnded, which then handles the queue
 * one purchase per server round trip.
 */
using System;
using System.Collections.Generic;
using OnePF;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public static class CreditsUtil
{
	/// <summary>
	/// True while a purchase is being validated, and before store initialization. It is written
	/// only under the lock on _successfullPurchases.
	/// </summary>
	private static bool _isPurchaseProcessing;

	/// <summary>
	/// Holds purchases reported while another one is in progress. It also serves as the lock object
	/// for the processing flag.
	/// </summary>
	private static Queue<Purchase> _successfullPurchases;

	static CreditsUtil()
	{
		// Starting true holds back reported purchases until InappsInitialized runs.
		_isPurchaseProcessing = true;
		_successfullPurchases = new Queue<Purchase>();
	}

	public static bool HasEnoughCash(int[] price)
	{
		return ServerRequest.account.HasEnoughCash(price);
	}

	/// <summary>
	/// When the account can pay, callback runs at once. Otherwise only the first of the 5 slots
	/// that is short starts an offer, and callback runs only if that purchase completes. Example:
	/// price {0,0,5,0,0} with cash[2]=2 gives OfferToBuyCash(2, 3, callback).
	/// </summary>
	public static void CheckEnoughCash(int[] price, Action callback)
	{
		if (ServerRequest.account.HasEnoughCash(price))
		{
			callback();
		}
		else
		{
			for (int i = 0; i < 5; i++)
			{
				if (price[i] > 0 && ServerRequest.account.cash[i] < price[i])
				{
					OfferToBuyCash(i, price[i] - ServerRequest.account.cash[i], callback);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only slots 0, 2 and 3 have an offer; for any other slot nothing is shown and the callback is
	/// dropped. For slots 2 and 3 the shortfall is not used, and the first pack of that kind is
	/// offered.
	/// </summary>
	private static void OfferToBuyCash(int cashIndex, int cashAmmount, Action callback)
	{
		if (cashIndex == 0)
		{
			string priceText;
			// Picks the smallest pack that covers the shortfall and also returns the store's price
			// text.
			var pack = FindCreditsPack(cashAmmount, out priceText);
			string text = Utils.CashToString(cashAmmount, cashIndex);
			string arg = Utils.CashToString(OperationsCalculator.GetCredits(OperationsCalculator.GetCashPack(pack)), cashIndex);
			string text2 = LocalizationUtils.LocalizeText("dialog_text_insufficient_founds", text, priceText, arg);
			MessageBox.ShowMessage(text2, null, null, "button_ok", delegate
			{
				// The store purchase starts only after the player confirms.
				PurchaseCredits(pack, callback);
			}, "button_cancel", null);
		}
		else if (cashIndex == 3)
		{
			PurchaseCash(ConvertCashRequest.CashConversionPack.CraftRunesPack1, callback);
		}
		else if (cashIndex == 2)
		{
			PurchaseCash(ConvertCashRequest.CashConversionPack.ReviveRunesPack1, callback);
		}
	}

	public static void PurchaseCash(ConvertCashRequest.CashConversionPack pack)
	{
		PurchaseCash(pack, null);
	}

	/// <summary>
	/// Shows a confirmation with the cost as the confirm button's label. On confirm, PurchasePack
	/// checks the cost again, which may first lead into a credits offer.
	/// </summary>
	public static void PurchaseCash(ConvertCashRequest.CashConversionPack pack, Action callback)
	{
		int cashConversionPackSize = OperationsCalculator.GetCashConversionPackSize(pack);
		string text = Utils.CashToString(OperationsCalculator.GetCashConversionPackCost(pack));
		string countTextId = GetCountTextId(pack);
		string text2 = LocalizationUtils.LocalizeText(countTextId, cashConversionPackSize);
		string text3 = LocalizationUtils.LocalizeText("dialog_text_confirm_convert_cash", text2, text);
		MessageBox.ShowMessage(false, text3, null, null, text, delegate
		{
			PurchasePack(pack, callback);
		}, "button_cancel", null);
	}

	/// <summary>
	/// Relies on enum order: booster packs first, then craft rune packs from CraftRunesPack1, then
	/// revive rune packs from ReviveRunesPack1. The first pack of each group gets a singular text
	/// id.
	/// </summary>
	private static string GetCountTextId(ConvertCashRequest.CashConversionPack pack)
	{
		if (pack == ConvertCashRequest.CashConversionPack.BoosterPack1)
		{
			return "booster_pack_one";
		}
		if (pack < ConvertCashRequest.CashConversionPack.CraftRunesPack1)
		{
			return "booster_pack_count";
		}
		if (pack == ConvertCashRequest.CashConversionPack.CraftRunesPack1)
		{
			return "craft_rune_one_pack_name";
		}
		if (pack < ConvertCashRequest.CashConversionPack.ReviveRunesPack1)
		{
			return "craft_runes_pack_name";
		}
		if (pack == ConvertCashRequest.CashConversionPack.ReviveRunesPack1)
		{
			return "revive_rune_one_pack_name";
		}
		return "revive_runes_pack_name";
	}

	private static void PurchasePack(ConvertCashRequest.CashConversionPack pack, Action callback)
	{
		CheckEnoughCash(OperationsCalculator.GetCashConversionPack(pack), delegate
		{
			PurchasePackConfirmed(pack, callback);
		});
	}

	private static void PurchasePackConfirmed(ConvertCashRequest.CashConversionPack pack, Action callback)
	{
		// The cost is charged and saved locally before the server request, and the callback runs
		// without waiting for a server reply.
		ServerRequest.account.ChargeCash(OperationsCalculator.GetCashConversionPack(pack));
		Utils.SaveAccount();
		ServerRequest.ConvertCash(pack);
		if (callback != null)
		{
			callback();
		}
		SingletonCrossScene<AnalyticsHelper>.Instance().OnPurchaseCashConversionPack(pack);
	}

	private static PurchaseCashRequest.CashPack FindCreditsPack(int creditsRequired, out string priceText)
	{
		PurchaseCashRequest.CashPack result = PurchaseCashRequest.CashPack.Pack1;
		// Enum.GetValues returns values in ascending order, so the first pack with enough credits
		// wins. If none is large enough, Pack1 is kept.
		PurchaseCashRequest.CashPack[] array = (PurchaseCashRequest.CashPack[])Enum.GetValues(typeof(PurchaseCashRequest.CashPack));
		foreach (PurchaseCashRequest.CashPack cashPack in array)
		{
			if (OperationsCalculator.GetCredits(OperationsCalculator.GetCashPack(cashPack)) >= creditsRequired)
			{
				result = cashPack;
				break;
			}
		}
		// This cast relies on CashPack and InappData.Product sharing numeric values.
		SkuDetails productDetails = InAppsManager.GetProductDetails((InappData.Product)result);
		priceText = productDetails.Price;
		return result;
	}

	/// <summary>
	/// Maps a store SKU back to a pack, matching either the product id or the product enum's name.
	/// The matching entry's id is used as the CashPack value, and an exception is thrown when
	/// nothing matches.
	/// </summary>
	private static PurchaseCashRequest.CashPack FindCreditsPack(Purchase purchase)
	{
		foreach (InappData item in AbstractDB<InappsDB, InappData>.Iterator())
		{
			if (item.productId == purchase.Sku || item.product.ToString() == purchase.Sku)
			{
				return (PurchaseCashRequest.CashPack)item.id;
			}
		}
		throw new Exception("Cash pack not found for purchase: " + purchase);
	}

	public static void PurchaseCredits(PurchaseCashRequest.CashPack pack)
	{
		PurchaseCredits(pack, null);
	}

	public static void PurchaseCredits(PurchaseCashRequest.CashPack pack, Action callback)
	{
		ProgressDialogUI.ShowProgress("dialog_text_processing_inapp", true);
		InappData.Product product = (InappData.Product)pack;
		lock (_successfullPurchases)
		{
			// Setting the flag makes purchases reported during this flow wait in the queue instead
			// of being validated alongside it.
			_isPurchaseProcessing = true;
		}
		InAppsManager.PurchaseProduct(product, delegate(bool isSuccess, Purchase purchase, string error)
		{
			OnPaymentResult(pack, isSuccess, purchase, error, callback);
		});
	}

	/// <summary>
	/// Handles a purchase reported by the store outside PurchaseCredits. It is queued if another
	/// purchase is in progress, otherwise handled at once with no callback.
	/// </summary>
	public static void OnPaymentResult(Purchase purchase)
	{
		lock (_successfullPurchases)
		{
			if (_isPurchaseProcessing)
			{
				_successfullPurchases.Enqueue(purchase);
				return;
			}
			_isPurchaseProcessing = true;
			HandlePurchase(purchase);
		}
	}

	private static void HandlePurchase(Purchase purchase)
	{
		PurchaseCashRequest.CashPack pack = FindCreditsPack(purchase);
		ProgressDialogUI.ShowProgress("dialog_text_processing_inapp", true);
		OnPaymentResult(pack, true, purchase, null, null);
	}

	private static void OnPaymentResult(PurchaseCashRequest.CashPack pack, bool isSuccess, Purchase purchase, string error, Action callback)
	{
		if (isSuccess)
		{
			// The listener is registered before the request is sent, so the server's reply reaches
			// PurchaseSuccessfull.
			ServerRequest.SetOneTimeResponseListener(delegate(AbstractResponse response)
			{
				PurchaseSuccessfull(response, pack, callback, purchase);
			});
			ServerRequest.PurchaseCash(pack, purchase.OriginalJson, purchase.Signature);
			return;
		}
		ProgressDialogUI.Hide();
		// A user cancel shows nothing. Any other error shows a message whose OK button ends the
		// process, which lets queued purchases continue.
		if (!error.Contains("User canceled"))
		{
			string text = LocalizationUtils.LocalizeText("dialog_text_failed_inapp", error);
			MessageBox.ShowMessage(text, "button_ok", PurchaseProcessEnded, null, null, null, null);
			MessageBox.SetAlertIconVisible(true);
		}
	}

	private static void PurchaseSuccessfull(AbstractResponse response, PurchaseCashRequest.CashPack pack, Action callback, Purchase purchase)
	{
		// Reported to the store before the server result is checked, so this also happens for
		// receipts the server had already processed.
		InAppsManager.PurchaseProcessed(purchase);
		// alreadyProcessed stops the same receipt from crediting the account twice.
		if (!((PaidOperationResponse)response).alreadyProcessed)
		{
			int[] cashPack = OperationsCalculator.GetCashPack(pack);
			ServerRequest.account.AddCash(cashPack);
			Utils.SaveAccount();
			if (callback != null)
			{
				callback();
			}
			SingletonCrossScene<AnalyticsHelper>.Instance().OnProductPurchased(pack);
		}
		// Always called here, so the next queued purchase starts.
		PurchaseProcessEnded();
	}

	public static void InappsInitialized()
	{
		PurchaseProcessEnded();
	}

	private static void PurchaseProcessEnded()
	{
		// Read before the lock to decide whether a progress dialog needs hiding. When a queued
		// purchase is dequeued, the flag stays true and the dialog stays up for it.
		bool isPurchaseProcessing = _isPurchaseProcessing;
		lock (_successfullPurchases)
		{
			if (_successfullPurchases.Count > 0)
			{
				HandlePurchase(_successfullPurchases.Dequeue());
				return;
			}
			_isPurchaseProcessing = false;
		}
		if (isPurchaseProcessing)
		{
			ProgressDialogUI.Hide();
		}
	}
}
