/*
 * Screen for a time-limited starter pack offer. OnDataResponse stores the offer state and looks up
 * its suggestion. Show optionally opens the screen through the lobby and fills the countdown
 * timers, reward counts and store price, and Hide closes it. Buying goes through the in-app
 * purchase flow and then asks the server for fresh offer data. Every label and timer is optional
 * and is skipped when not assigned.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public class StarterPackScreenUI : SwitchableScreen
{
	public	UITimer				Timer;
	public	UITimer				LobbyTimer;
	public	UILabel				BoostersLabel;
	public	UILabel				CreditsLabel;
	public	UILabel				RunesLabel;
	public	UILabel				SaleLabel;
	public	UILabel				ActualPriceLabel;
	public	UILabel				OriginalPriceLabel;

	SuggestionState				_suggestionState;
	Suggestion					_suggestion;

	protected override void Prepare()
	{
		base.Prepare();

		windowFrame.SetLeftButtonListener(this.gameObject, BACK_FUNCTION_NAME);
		windowFrame.SetHexBorderVisible(false);
		
		// Attaches the timer's parent object to corner 3 of the window frame.
		if (Timer != null)
			windowFrame.AttachToCorner(3, Timer.transform.parent.gameObject);
	}

	protected override void OnActivated()
	{
		base.OnActivated();
		updatePurchaseButton();
	}


	public void OnBuyButtonClick()
	{
		CreditsUtil.PurchaseCredits((PurchaseCashRequest.CashPack)_suggestion.inappId,
			delegate
			{
                // The one-time listener is registered before the request so that the response
                // reaches the lobby.
                ServerRequest.SetOneTimeResponseListener(
                    SingletonOneScene<LobbyUI>.Instance().OnReceiveSuggestionResponse);
				ServerRequest.RequestSuggestions();
			});
	}



	public void OnDataResponse(SuggestionState data, bool showScreen)
	{
		_suggestionState = data;
		_suggestion = SuggestionsDB.TryGetByStrId(_suggestionState.strId);
		// An unknown id stops here without showing the screen, but _suggestionState has already
		// been replaced.
		if (_suggestion == null)
		{
			Debug.LogWarning(string.Format("Can't find suggestion by strId = {0}", _suggestionState.strId));
			return;
		}

		Show(showScreen);
	}

	public void Show(bool showScreen)
	{
		if(showScreen)
		{
			SingletonOneScene<LobbyUI>.Instance().StartCoroutine( SingletonOneScene<LobbyUI>.Instance().ActivateScreenCoroutine( this ) );
		}

		// Both timers get the same start point, on the same /1000 scale that UITimer reads, with
		// the expiration seconds as the span to count down.
		long currentTime = GameUtils.CurrentTime() / 1000;

		if (Timer != null)
		{
			Timer.Show(currentTime, _suggestionState.expirationTimeSec);
		}

		if (LobbyTimer != null)
		{
			LobbyTimer.Show(currentTime, _suggestionState.expirationTimeSec);
		}

		// Each reward fills the label for its type; other types and unassigned labels are ignored.
		foreach (var item in SuggestionsDB.TryGetRewards(_suggestion))
		{
			if (item.type == RewardType.Boosters && BoostersLabel != null)
			{
				BoostersLabel.text = item.value.ToString();
			}
			else if (item.type == RewardType.Credits && CreditsLabel != null)
			{
				CreditsLabel.text = item.value.ToString();
			}
			else if (item.type == RewardType.CraftRunes && RunesLabel != null)
			{
				RunesLabel.text = item.value.ToString();
			}
		}

		updatePurchaseButton();
	}

	public void Hide()
	{
		if (LobbyTimer != null)
		{
			LobbyTimer.gameObject.SetActive(false);
		}

		// Switches to the default screen only if this screen is the current one.
		if (SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName() == this.name)
		{
			SingletonOneScene<LobbyUI>.Instance().ActivateScreen( SingletonOneScene<LobbyUI>.Instance().defaultScreen );
		}
	}

	void updatePurchaseButton()
	{
		// When billing is not ready, it is initialised and this method runs again from the
		// callback.
		if (!InAppsManager.IsBillingAvailable())
		{
			InAppsManager.Init(s => updatePurchaseButton());
			return;
		}

		var detail = InAppsManager.GetProductDetails( _suggestion.GetProduct() );
		if (detail == null)
		{
			Debug.LogWarning(string.Format("Can't find details for in-app {0}", _suggestion.GetProduct()));
			return;
		}

		// The sale badge and original price are hidden first and shown again only when a discount
		// applies, so a discount from earlier data does not linger.
		if (SaleLabel != null)
			SaleLabel.gameObject.transform.parent.gameObject.SetActive(false);
		if (OriginalPriceLabel != null) 
			OriginalPriceLabel.gameObject.SetActive(false);

		if (_suggestion.discount > 0)
		{
			if (SaleLabel != null)
			{
				SaleLabel.gameObject.transform.parent.gameObject.SetActive(true);
				// A discount of 30 shows as -30%. The original price is struck through with NGUI's
				// [s] tag.
				SaleLabel.text = "-" + _suggestion.discount + "%";
			}

			if (OriginalPriceLabel != null)
			{
				OriginalPriceLabel.gameObject.SetActive(true);
				OriginalPriceLabel.text = "[s]"+ ShopScreenItem.GetOriginalPrice(detail.Price, _suggestion.discount)+ "[/s]";
			}
		}

		if (ActualPriceLabel != null)
		{
			ActualPriceLabel.text = detail.Price;
		}
	}
}
