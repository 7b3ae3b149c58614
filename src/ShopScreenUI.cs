/*
 * Runs the shop window with three tabs, whose screens and tab buttons are indexed by the Folders
 * values. The credits tab lists store products and first starts billing if it is not yet
 * available, filling the list from the init callback. Purchase buttons map to pack enums by their
 * position in the button arrays. Promo codes go to the server, and the granted reward is shown in
 * the rewards screen.
 */
using System;
using OnePF;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public class ShopScreenUI : SwitchableScreen
{

  /// <summary>
  /// Values are indexes into screens and folderButtons.
  /// </summary>
  public enum Folders {

		Boosters = 0,
    Runes = 1,
    Credits = 2
  }
  public GameButtonUI[] folderButtons;
  public GameObject[] screens;

  public GameObject billingInitializingPanel;
  public UILabel billingNotAvailableLabel;
  public GameObject creditsTable;
  public GameObject[] conversionButtons;
  public GameObject[] creditsButtons;

  public GameObject promoCodePanel;
  public UIInput promoCodeInput;
  public GameObject promoCodeDialog;

  public RewardsScreenUI rewardsScreen;

  /// <summary>
  /// Set while the promo reward view is open, so that OnBackClick closes it first.
  /// </summary>
  private bool _isPromoRewardsShown = false;

  public ShopSaleLeftTime saleLeftTime;

  protected override void Prepare() {
    windowFrame.SetLeftButtonListener( gameObject, BACK_FUNCTION_NAME );
    windowFrame.AttachToCorner( Corner.RightTop, promoCodePanel );
    OnBoostersFolderClick();
  }
  
  /// <summary>
  /// Conversion button i shows pack i's size and cost, refreshed on each activation.
  /// </summary>
  protected override void OnActivated() {
    for ( int i = 0; i < conversionButtons.Length; i++ ) {
      ShopScreenItem item = conversionButtons[ i ].GetComponent<ShopScreenItem>();
      ConvertCashRequest.CashConversionPack pack = ( ConvertCashRequest.CashConversionPack ) i;
      LocalizationUtils.LocalizeLabelText( item.nameLabel, OperationsCalculator.GetCashConversionPackSize( pack ) );
      item.priceLabel.text = Utils.CashToString( OperationsCalculator.GetCashConversionPackCost( pack ) );
    }
  }

  public void OnBoostersFolderClick() {
    SetScreenActive( Folders.Boosters );
  }

  public void OnRunesFolderClick() {
    SetScreenActive( Folders.Runes );
  }

  public void OnCreditsFolderClick()
  {
    SetScreenActive( Folders.Credits );
  }

  /// <summary>
  /// Shows only the chosen screen and highlights its tab; folderButtons needs at least as many
  /// entries as screens.
  /// </summary>
  public void SetScreenActive( Folders folder ) {
    for ( int i = 0; i < screens.Length; i++ ) {
      UIUtils.SetActive( screens[ i ], i == ( int ) folder, false );
      folderButtons[ i ].SetHighlight( i == ( int ) folder );
    }

    if ( folder == Folders.Credits ) {
      if ( InAppsManager.IsBillingAvailable() ) {
        UpdateCreditsList();
      } else {
        UIUtils.SetActive( creditsTable, false, false );
        UIUtils.SetActive( billingNotAvailableLabel.gameObject, false, false );
        UIUtils.SetActive( billingInitializingPanel, true, false );
        // The initializing panel stays up until OnBillingInitialization reports back.
        InAppsManager.Init( OnBillingInitialization );
      }
      // The sale countdown shows only while discounts end after today.
      saleLeftTime.SetSaleEndDay( ServerRequest.currentDiscountsEndDay );
    }
  }

  private void UpdateCreditsList()
  {
    UIUtils.SetActive( creditsTable, true, false );
    UIUtils.SetActive( billingNotAvailableLabel.gameObject, false, false );
    UIUtils.SetActive( billingInitializingPanel, false, false );

    // Button i, cash pack i and store product i are the same item. Buttons whose product has no
    // store details are hidden; the others get the store price string with the server discount for
    // that index.
    for ( int i = 0; i < creditsButtons.Length; i++ )
    {
      ShopScreenItem item = creditsButtons[ i ].GetComponent<ShopScreenItem>();
      PurchaseCashRequest.CashPack cashPack = ( PurchaseCashRequest.CashPack ) i;

      SkuDetails details = InAppsManager.GetProductDetails( ( InappData.Product ) i );
      Debug.Log( "product=" + cashPack + ", details=" + details );
      if ( details == null ) {
        creditsButtons[ i ].SetActive( false );
        continue;
      }

      item.nameLabel.text = OperationsCalculator.GetCredits( OperationsCalculator.GetCashPack( cashPack ) ).ToString();
      
      int discount = ServerRequest.GetDiscount( i );
      item.SetPrice( details.Price, discount );
    }
  }

  /// <summary>
  /// A null error means billing started; any other value is shown as the reason.
  /// </summary>
  private void OnBillingInitialization(string error)
  {
    if (error == null)
    {
      UIUtils.SetActive(creditsTable, true, false);
      UIUtils.SetActive(billingNotAvailableLabel.gameObject, false, false);
      UIUtils.SetActive(billingInitializingPanel, false, false);

      UpdateCreditsList();
    }
    else
    {
      billingNotAvailableLabel.text = error;
      UIUtils.SetActive(billingNotAvailableLabel.gameObject, true, false);
      UIUtils.SetActive(billingInitializingPanel, false, false);
    }
  }

  /// <summary>
  /// The button's position in conversionButtons is the pack value.
  /// </summary>
  public void OnConversionPackClick( GameObject button ) {
    ConvertCashRequest.CashConversionPack cashPack = ( ConvertCashRequest.CashConversionPack ) Array.IndexOf( conversionButtons, button );
    CreditsUtil.PurchaseCash( cashPack );
  }

  public void OnCreditsClick( GameObject button )
  {
    PurchaseCashRequest.CashPack cashPack = ( PurchaseCashRequest.CashPack )Array.IndexOf(creditsButtons, button);
    CreditsUtil.PurchaseCredits( cashPack );
  }

  public void OnPromoCodeClick() {
    UIUtils.SetActive( promoCodeDialog, true, false );
    promoCodeInput.isSelected = true;
    HardwareButtonController.Instance().Subscribe(promoCodeDialog);
  }

  public void OnCancelPromoCodeClick() {
    UIUtils.SetActive( promoCodeDialog, false, false );
  }

  /// <summary>
  /// Codes are upper-cased and rejected locally if empty, shorter than 8 characters, or equal to
  /// the input's localized placeholder text.
  /// </summary>
  public void OnPromoCodeSubmitClick() {
    String promoCode = promoCodeInput.label.text.ToUpperInvariant();
    String toberemoved = promoCodeInput.GetComponent<UILocalize>().key;
    if ( String.IsNullOrEmpty( promoCode ) || promoCode.Length < 8 ||
         promoCode.Equals(Localization.Get( toberemoved ) ) ) {
      MessageBox.ShowMessage( "dialog_text_invalid_promo_code",
                              "button_ok" );
      return;
    }
    UIUtils.SetActive( promoCodeDialog, false, false );
    ProgressDialogUI.ShowProgress( "label_status_connecting", true );

    Debug.Log( "PromoCode=" + promoCode );

    // The listener is registered before the request so that the response reaches
    // OnRedeemPromoCodeResponse.
    ServerRequest.SetOneTimeResponseListener( OnRedeemPromoCodeResponse );
    ServerRequest.RedeemPromoCode( promoCode );

    promoCodeInput.value = string.Empty;
  }

  /// <summary>
  /// An invalid code only shows a message. A valid one grants the reward, saves the account and
  /// opens the reward view, with the shop and help buttons hidden until back is pressed.
  /// </summary>
  public void OnRedeemPromoCodeResponse( AbstractResponse response ) {
    ProgressDialogUI.Hide();
    RedeemPromoCodeResponse promoResponse = ( RedeemPromoCodeResponse ) response;
    if ( !promoResponse.isValid ) {
      MessageBox.ShowMessage( "dialog_text_invalid_promo_code",
                              "button_ok" );
      return;
    }

    AccountUtils.GrantReward( ServerRequest.account, promoResponse.reward );
    Utils.SaveAccount();

    rewardsScreen.Show( promoResponse.reward );
    
    windowFrame.SetShopButtonVisible( false );
    windowFrame.SetHelpButtonVisible( false );
    _isPromoRewardsShown = true;
    Debug.Log( "promo" );
  }

  /// <summary>
  /// Back closes the promo reward view first, then the promo dialog, and only then leaves the
  /// screen.
  /// </summary>
  public override void OnBackClick() {
    if ( _isPromoRewardsShown ) {
      _isPromoRewardsShown = false;
      windowFrame.SetShopButtonVisible( true );
      windowFrame.SetHelpButtonVisible( true );
      rewardsScreen.Close();
      return;
    }

    if ( promoCodeDialog.activeSelf ) {
      UIUtils.SetActive( promoCodeDialog, false, false );
      return;
    }
    base.OnBackClick();
  }
}
