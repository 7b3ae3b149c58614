/*
 * Shows a shop sale countdown that is visible only before the sale's end day and rewrites its
 * label every frame.
 */
using UnityEngine;

public class ShopSaleLeftTime : MonoBehaviour {

  public UILabel leftTimeCounter;
  public UILabel leftTimeLabel;

  public void SetSaleEndDay( int day ) {
    UIUtils.SetActive( gameObject, day > GameUtils.CurrentDay(), false );
  }

  public void Update()
  {
    // Milliseconds left: the whole days after today up to the end day, plus the rest of today.
    // Example: an end day three days away gives two days plus the rest of today.
    long time = 86400000L * ( ServerRequest.currentDiscountsEndDay - GameUtils.CurrentDay() - 1 );
    leftTimeCounter.text = _getLeftTimeLabel( time + GameUtils.TimeTillNextDay() );
  }

  /// <summary>
  /// Shows only the largest nonzero unit, truncated: 2 days 5 hours reads as 2 days.
  /// </summary>
  private string _getLeftTimeLabel( long time )
  {
    time /= 1000; // millis to seconds
    long days = time / 60 / 60 / 24;
    if ( days > 0 )
    {
      return days + LocalizationUtils.LocalizeText( "sale_days_left" );
    }

    time -= days * 60 * 60 * 24; // days to seconds
    long hours = time / 60 / 60;
    if ( hours > 0 )
    {
      return hours + LocalizationUtils.LocalizeText( "sale_hours_left" );
    }

    time -= hours * 60 * 60; // hours to seconds
    long minutes = time / 60;
    if ( minutes > 0 )
    {
      return minutes + LocalizationUtils.LocalizeText( "sale_minutes_left" );
    }

    time -= minutes * 60; // minutes to seconds
    return time + LocalizationUtils.LocalizeText( "sale_seconds_left" );
  }
}
