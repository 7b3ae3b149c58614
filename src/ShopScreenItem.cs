/*
 * Displays a shop item's price and, under a discount, a sale badge with the original price struck
 * through. The original price is rebuilt from the discounted price string by parsing its number,
 * undoing the percentage and writing it back in the same format.
 */
using System;
using System.Text;
using UnityEngine;

public class ShopScreenItem : MonoBehaviour {

	public UILabel priceLabel;
  public UILabel salePriceLabel;
  public UILabel nameLabel;
  public GameObject saleImage;
  public UILabel discountLabel;
  public GameObject saleGlowEffect;
  public GameObject salePriceStrikeThrough;

  public void SetPrice( String price, int discount ) {
    if ( discount != 0 ) {
      discountLabel.text = "-" + discount + "%";
      UIUtils.SetActive( saleImage, true, false );
      UIUtils.SetActive( saleGlowEffect, true, false );
      salePriceLabel.text = price;
      UIUtils.SetActive( salePriceLabel.gameObject, true, false );
      // The [s] tags strike the text through in the label markup.
      priceLabel.text = "[s]" + GetOriginalPrice( price, discount ) + "[/s]";
    } else {
      UIUtils.SetActive( saleImage, false, false );
      UIUtils.SetActive( saleGlowEffect, false, false );
      priceLabel.text = price;
    }
  }

  /// <summary>
  /// Takes the span from the first to the last digit; its last non-digit, non-space character is
  /// the decimal separator, and spaces are thousand groups. Example: "$1 200,00" at 20% parses to
  /// 1200, becomes 1200 * 100 / 80 = 1500, is written "1500,00" and regrouped to "$1 500,00".
  /// Returns empty if there is no digit or separator, or if either side of the separator is empty.
  /// </summary>
  public static string GetOriginalPrice( string price, int discount ) {
    int start = -1, end = -1;
    for ( int i = 0; i < price.Length; ++i ) {
      if ( char.IsDigit( price[i] ) ) {
        if ( start == -1 )
          start = i;
        end = i;
      }
    }

    if ( start == -1 ) {
      Debug.LogError( "Price " + price + " don't contain digits" );
      return string.Empty;
    }

    String numberToProcess = price.Substring( start, end - start + 1 );
    char separator = ' ';
    bool shouldProcessWhiteSpaces = false;
    foreach ( char c in numberToProcess ) {
      if ( !char.IsDigit( c ) && !char.IsWhiteSpace(c) ) {
        separator = c;
      }
      shouldProcessWhiteSpaces |= char.IsWhiteSpace( c );
    }
    if ( separator == ' ' ) {
      Debug.LogError( "Price " + price + " don't contain separator" );
      return string.Empty;
    }
    String integerPart = _removeWhiteSpaces( numberToProcess.Substring( 0, numberToProcess.IndexOf( separator ) ) );
    String fractionalPart = _removeWhiteSpaces( numberToProcess.Substring( numberToProcess.IndexOf( separator ) + 1 ) );

    if ( integerPart.Length == 0 || fractionalPart.Length == 0 ) {
      Debug.LogError( "Price " + price + " has bad integer or fractional part" );
      return string.Empty;
    }

    int intPart = 0;
    int fractPart = 0;
    Int32.TryParse( integerPart, out intPart );
    Int32.TryParse( fractionalPart, out fractPart );
    double intendedPrice = intPart + fractPart / Math.Pow( 10, fractionalPart.Length );
    intendedPrice = intendedPrice * 100 / ( 100 - discount );
    String strPrice = String.Format( "{0:0.00}", intendedPrice ).Replace( '.', separator );
    if ( shouldProcessWhiteSpaces ) {
      // Walks left from the separator and inserts a space before every third digit of the integer
      // part.
      int tmp = strPrice.IndexOf( separator ) - 1;
      int count = 0;
      while ( tmp >= 0 ) {
        if ( count > 0 && count % 3 == 0 ) {
          strPrice = strPrice.Insert( tmp + 1, " " );
        }
        --tmp;
        ++count;
      }
    }
    return price.Replace( numberToProcess, strPrice );
  }

  private static String _removeWhiteSpaces( String s ) {
    StringBuilder res = new StringBuilder();
    foreach ( char c in s ) {
      if ( !char.IsWhiteSpace( c ) ) {
        res.Append( c );
      }
    }
    return res.ToString();
  }
}
