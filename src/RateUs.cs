/*
 * Tracks launches and rating-prompt state in PlayerPrefs and shows a native rate dialog. Awake
 * counts a launch once per process through a static flag. It records the first and current launch
 * times and a use counter, and resets all rate state when the stored tracking version differs from
 * the constant one. IsTimeToRate reads those keys and returns true only when every time, count,
 * decline, rated and reminder check passes. OpenRateAppDialog shows the dialog, and OnDialogEvent
 * writes the user's choice back to the same keys so later IsTimeToRate calls see it.
 */
using UnityEngine;
using System;

public class RateUs : MonoBehaviour
{
	private const string REVIEW_URL = "";

	private const string PREF_TRACKING_VERSION = "RateApp_tracking_version";
	private const string PREF_FIRST_LAUNCH = "RateApp_first_launch";
	private const string PREF_CURR_LAUNCH = "RateApp_curr_launch";
	private const string PREF_USE_COUNT = "RateApp_use_count";
	private const string PREF_IS_THIS_VERSION_RATED = "RateApp_is_version_rated";
	private const string PREF_IS_USED_DECLINED = "RateApp_is_user_declined";
	private const string PREF_REMINDER_DATE = "RateApp_reminder_date";

	/// <summary>
	/// Static, so the launch is counted once per process, even when several RateUs components wake
	/// or a scene reloads.
	/// </summary>
	private static bool _isCheckedThisLaunch = false;

	public bool isMainInstance = false;
	public string appleAppId;
	public string androidAppUrl;

	public void Awake()
	{
		IncreaceLaunchCount();
	}

	/// <summary>
	/// Builds the dialog from five localized strings, passes both store identifiers, and subscribes
	/// OnDialogEvent to its "complete" event before Start shows it.
	/// </summary>
	public void OpenRateAppDialog()
	{
		MobileNativeRateUs rateUs = new MobileNativeRateUs(Localization.Get("rate_us_header"), 
		                                                   Localization.Get("rate_us_text"), 
		                                                   Localization.Get("rate_us_button_rate"), 
		                                                   Localization.Get("rate_us_button_later"), 
		                                                   Localization.Get("rate_us_button_no"));
		rateUs.SetAppleId(appleAppId);
		rateUs.SetAndroidAppUrl(androidAppUrl);
		rateUs.addEventListener("complete", new DataEventHandlerFunction(OnDialogEvent));
		rateUs.Start();
	}

	public void OnDialogEvent (CEvent e) 
	{
		Debug.Log(e);
		// The event data is expected to be an MNDialogResult; any result other than the three
		// handled ones changes no key but is still reported to analytics and saved.
		MNDialogResult result = (MNDialogResult)e.data;
		switch(result) 
		{
		case MNDialogResult.RATED:
			PlayerPrefs.SetInt(PREF_IS_THIS_VERSION_RATED, 1);
			break;
		case MNDialogResult.REMIND:
			// Storing the current time restarts the DAYS_BEFORE_REMINDING wait that IsTimeToRate
			// checks.
			PlayerPrefs.SetString(PREF_REMINDER_DATE, GameUtils.CurrentTime() + "");
			break;
		case MNDialogResult.DECLINED:
			PlayerPrefs.SetInt(PREF_IS_USED_DECLINED, 1);
			break;
		}
		SingletonCrossScene<AnalyticsHelper>.Instance().OnRateUs(result);
		PlayerPrefs.Save();
	}

	private static void IncreaceLaunchCount()
	{
		if (_isCheckedThisLaunch)
			return;

		_isCheckedThisLaunch = true;
		// A null default tells a first-ever run (no key stored) apart from a stored version.
		string trackingVersion = PlayerPrefs.GetString(PREF_TRACKING_VERSION, null);
		if (trackingVersion == null)
		{
			PlayerPrefs.SetString(PREF_TRACKING_VERSION, "1.1.2");
			trackingVersion = "1.1.2";
		}
		if (trackingVersion.Equals("1.1.2"))
		{
			// Same version as the tracked one
			long firstLaunch = Int64.Parse(PlayerPrefs.GetString(PREF_FIRST_LAUNCH, "0"));
			// A stored 0 means no first launch is recorded yet, so the current time is written
			// once and then kept on later launches.
			if (firstLaunch == 0)
			{
				firstLaunch = GameUtils.CurrentTime();
				PlayerPrefs.SetString(PREF_FIRST_LAUNCH, firstLaunch.ToString());
			}

			// Increment launch counter
			int useCount = PlayerPrefs.GetInt(PREF_USE_COUNT, 0);
			useCount ++;
			PlayerPrefs.SetInt(PREF_USE_COUNT, useCount);
			Debug.Log("RateApp: Use count: " + useCount);
		}
		else
		{
			// Save version for new launches 
			PlayerPrefs.SetString(PREF_TRACKING_VERSION, "1.1.2");
			// Any other stored version restarts tracking: the use count becomes 1 and the rated,
			// declined and reminder values are cleared, so the new version can be prompted again.
			PlayerPrefs.SetString(PREF_FIRST_LAUNCH, GameUtils.CurrentTime() + "");
			PlayerPrefs.SetInt(PREF_USE_COUNT, 1);
			PlayerPrefs.SetInt(PREF_IS_THIS_VERSION_RATED, 0);
			PlayerPrefs.SetInt(PREF_IS_USED_DECLINED, 0);
			PlayerPrefs.SetString(PREF_REMINDER_DATE, "0");
		}

		// Written on every counted launch so IsTimeToRate can hold the prompt back right after
		// start.
		PlayerPrefs.SetString(PREF_CURR_LAUNCH, GameUtils.CurrentTime() + "");
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Each check returns false early, and thresholds are built in milliseconds; with
	/// DAYS_UNTIL_PROMPT of 3 the first-launch threshold is 1000*60*60*24*3 = 259200000. Stored
	/// times go through Int64.Parse, which throws on a non-numeric value.
	/// </summary>
	public static bool IsTimeToRate()
	{
		// Don't show rate within five minutes of the current launch
		long currLaunch = Int64.Parse(PlayerPrefs.GetString(PREF_CURR_LAUNCH, "0"));
		int fiveMin = (5 * 60 * 1000);
		if (GameUtils.CurrentTime() - currLaunch < fiveMin)
			return false;

		// Check if enough time has passed since first launch
		long firstLaunch = Int64.Parse(PlayerPrefs.GetString(PREF_FIRST_LAUNCH, "0"));
		int threeDays = 1000 * 60 * 60 * 24 * GameParameters.DAYS_UNTIL_PROMPT;
		long timeDiff = (GameUtils.CurrentTime() - firstLaunch);
		if ( timeDiff < threeDays)
			return false;

		// Check if enough app launches have passed
		int useCount = PlayerPrefs.GetInt( PREF_USE_COUNT );
		if(useCount < GameParameters.USES_UNTIL_PROMPT)
			return false;

		// Check if the user has declined to leave a rating
		int isDeclined = PlayerPrefs.GetInt( PREF_IS_USED_DECLINED, 0 );
		if(isDeclined != 0)
			return false;

		// Check if the user has already rated this version
		int isRatedVersion = PlayerPrefs.GetInt( PREF_IS_THIS_VERSION_RATED, 0 );
		if(isRatedVersion != 0)
			return false;

		// Check if enough time has passed since the last reminder
		long reminderDate = Int64.Parse(PlayerPrefs.GetString(PREF_REMINDER_DATE, "0"));
		long reminderDiff = (GameUtils.CurrentTime() - reminderDate);
		int twoDays = 1000 * 60 * 60 * 24 * GameParameters.DAYS_BEFORE_REMINDING;

		if (reminderDiff < twoDays)
			return false;

		// OK! Lets show the prompt!
		return true;
	}
}
