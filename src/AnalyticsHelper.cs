/*
 * Turns game, store, tutorial and network happenings into named analytics events with optional
 * string properties, and every event leaves through the private static LogEvent pair to
 * ServerRequest.LogEvent. Unity callbacks log a session start on Awake and then a scene event on
 * Start and on each later level load. Many event names and properties embed
 * ApplicationWrapper.loadedLevelName, so they depend on that value being current when the hook is
 * called. Connection loss logs a snapshot at once and may start a coroutine that logs a second
 * event when an internet check finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections;
using SelroVan.GameData;
using SelroVan;
using SelroVan.Operations;
using OnePF;


public class AnalyticsHelper : SingletonCrossScene<AnalyticsHelper>
{
    //events
#region EventsSection

    const int MAX_TAPS_PER_SECOND = 4;

    /// <summary>
    /// Shared by all instances; when false, OnConnectionLost starts the follow-up internet check,
    /// and every OnConnectionLost call leaves it false again, so a true set elsewhere affects only
    /// the next call.
    /// </summary>
    public static bool isConnectionLostHandled = false;

    /// <summary>
    /// Time.time of the most recent scene change, written by OnSceneChange.
    /// </summary>
    float _lastLevelStartTime;

    float _tapCounterResetTime;
    int _tapCounter;
    int _tapCounterForceSend;

    Dictionary<string, string> _adjustEventsMap = new Dictionary<string, string>();

    /// <summary>
    /// Awake runs before Start, so StartSession is always logged before the first scene event.
    /// </summary>
    void Awake()
    {
        LogEvent("StartSession");
    }

    void Start()
    {
        // Start covers the scene the object is created in; OnLevelWasLoaded covers each level
        // loaded afterwards.
        OnSceneChange();
    }

    void OnLevelWasLoaded()
    {
        OnSceneChange();
    }

    public void OnOpenLobbyScreen(string screenName)
    {
        LogEvent("Open_" + screenName);
    }

    public void OnUnitDied(Unit unit)
    {

        // The team is read from the server unit, so units without one produce no event.
        if (unit == null || unit.GetServerUnit() == null)
        {
            return;
        }

        string mapPrefix = "LD:" + ApplicationWrapper.loadedLevelName + ":";

        string resultName = mapPrefix;
        // Enemy-team units log "Death" and all others "Kill"; in a level named "Forest" an enemy
        // unit gives "LD:Forest:Death".
        resultName += (unit.GetServerUnit().team == TeamType.Enemy) ? "Death" : "Kill";

        LogEvent(resultName);
    }

    /// <summary>
    /// The account is dereferenced without a check and must not be null; one property set is sent
    /// with both the per-level event and the main or optional aggregate event.
    /// </summary>
    public void OnLevelStart(bool isMainMission, AccountData account)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("Level", ApplicationWrapper.loadedLevelName);
        properites.Add("HeroLevel", account.level.ToString());
        properites.Add("PlayerArmor", account.selectedArmor.ToString());

        if (account.selectedMates != null)
        {
            for (int mateIndex = 0; mateIndex < account.selectedMates.Length; mateIndex++)
            {
                // Keys follow the array index, so two mates give "Mate0" and "Mate1" and never
                // collide in Dictionary.Add.
                properites.Add("Mate" + mateIndex, account.selectedMates[mateIndex].ToString());
            }
        }

        LogEvent("Mission_Start_" + ApplicationWrapper.loadedLevelName, properites);

        if (isMainMission)
        {
            LogEvent("Mission_Main_Start", properites);
        }
        else
        {
            LogEvent("Mission_Optional_Start", properites);
        }
    }

    public void OnLevelEnd(bool victory, Unit mainHero)
    {

        string mapPrefix = "LD:" + ApplicationWrapper.loadedLevelName + ":";

        string resultName = mapPrefix;
        resultName += (victory) ? "Victory" : "Defeat";

        // The same Level and Victory properties go with three events: Mission_End, then Victory or
        // Defeat, then the per-level Mission_End_<level>.
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("Level", ApplicationWrapper.loadedLevelName);
        properites.Add("Victory", victory.ToString());


        LogEvent("Mission_End", properites);

        if (victory)
        {
            LogEvent("Victory", properites);
        }
        else
        {
            LogEvent("Defeat", properites);
        }
         
        LogEvent("Mission_End_" + ApplicationWrapper.loadedLevelName, properites);
    }

    public void OnUseRage(int percent)
    {
         Dictionary<string, string> properties = new Dictionary<string, string>();
         properties.Add("Percent", percent.ToString());
         LogEvent("UseRage", properties);
    }
    
    /// <summary>
    /// Reports a hand that grew too large, tagged with the caller's name; a null unit, server unit
    /// or hand, or an empty function name skips the check.
    /// </summary>
    public void OnUnitHandChangedCheckErrors(Unit unit, string functionName)
    {
        if (unit == null || unit.GetServerUnit() == null || unit.GetHand() == null || string.IsNullOrEmpty(functionName))
            return;

        List<CardData> unitHand = unit.GetHand();

        // Seven or more cards trigger the event; six is still accepted.
        if (unitHand.Count > 6)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("Function", functionName);
            
            LogEvent("UnitHandOverflow", properties);
        }
    }

    public void OnProductPurchased(PurchaseCashRequest.CashPack pack)
    {
        string localCurrency = string.Empty;
        int localPrice = 0;

        PurchaseCashRequest.CashPack product = pack;
        // The pack is cast through int into InappData.Product, so both enums must use the same
        // numeric values for the same pack.
        SkuDetails productDetails = InAppsManager.GetProductDetails((InappData.Product)(int)pack);
        Debug.Log("product=" + product + " ,details=" + productDetails + " localPrice=" + productDetails.PriceValue + " ,currencyCode=" + productDetails.CurrencyCode);

        float priceValue = 0f;
        // A price string that float.TryParse cannot read under the current culture falls back to
        // 0.
        if (!float.TryParse(productDetails.PriceValue, out priceValue))
            priceValue = 0f;

        // Converts to hundredths with the fraction dropped, so "2.5" gives 250.
        localPrice = (int)(priceValue * 100);

        localCurrency = productDetails.CurrencyCode;


        // The event name carries the numeric pack value, so pack value 3 gives
        // "IAP_BuyCreditsPack_3".
        string eventName = "IAP_BuyCreditsPack_" + (int)pack;
        LogEvent(eventName);
    }

    public void OnPurchaseCashConversionPack(ConvertCashRequest.CashConversionPack pack)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("Pack", pack.ToString());

        LogEvent("BuyShopPack", properites);
    }

    public void OnUnlockArmor(AccountData.ArmorType armorType)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("Armor", armorType.ToString());

        LogEvent("BuyArmor", properites);
    }

    public void OnUnlcokHeroUpgrade(AccountData account, UpgradeData.TargetType targetType, int upgradeIndex)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("HeroLevel", account.level.ToString());
        properites.Add("UpgradeTarget", targetType.ToString());
        properites.Add("UpgradeSlotIndex", upgradeIndex.ToString());

        LogEvent("BuyArmorHeroUpgrade", properites);
    }

    public void OnPurchaseInstantMateRest(AccountData.PlayerUnits mate, int[] price)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("Mate", mate.ToString());

        LogEvent("BuyInstantRest", properites);
    }

    public void OnPurchaseMateLevelUp(AccountData account, AccountData.PlayerUnits mate, int level)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("HeroLevel", account.level.ToString());
        properites.Add("Mate", mate.ToString());
        properites.Add("MateLevel", level.ToString());

        LogEvent("BuyMateLevelUp", properites);
    }

    public void OnCardCrafted(AccountUtils.CraftLevel craftLevel, bool isEnhancedCraft)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("CraftLevel", craftLevel.ToString());
        properites.Add("UseRune", isEnhancedCraft.ToString());
        // Joins both values into one property, such as "<level>, True", so they can be grouped
        // together.
        properites.Add("CraftLevelWithRune", craftLevel + ", " + isEnhancedCraft);

        LogEvent("CraftCard", properites);
    }

    public void OnReceiveDailyReward(int rewardId)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("RewardId", rewardId.ToString());

        LogEvent("ReceiveDailyReward", properites);
    }

    public void OnUseReviveRune()
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("Level", ApplicationWrapper.loadedLevelName);

        LogEvent("UseReviveRune", properites);
    }

    /// <summary>
    /// The first event uses the values DeviceInfo already holds; each *Ex key joins the status code
    /// with more context in one string, so a status "S" while offline gives StatusCodeEx "S,
    /// False".
    /// </summary>
    public void OnConnectionLost(string statusCode, string currentState)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("IsOnline", (DeviceInfo.IsConnectedToInternet()).ToString());
        parameters.Add("StatusCode", statusCode);
        parameters.Add("StatusCodeEx",  statusCode + ", " + DeviceInfo.IsConnectedToInternet());
        parameters.Add("StatusCodeInternetCodeEx", statusCode + ", " + DeviceInfo.currentInternetStatus);

        parameters.Add("StatusCodeWithState",  statusCode + ", " + currentState);
        
        parameters.Add("StatusCodeSuperEx", statusCode + ", " + DeviceInfo.currentInternetStatus + ", "
                                             + DeviceInfo.deviceWakeupFromSleep + ", " + currentState);

        LogEvent("ConnectionLost", parameters);

        if (!isConnectionLostHandled)
        {
            // Read before the coroutine starts, so the follow-up event reports the sleep state at
            // the moment of loss, not when the check ends.
            var wasSleeping = DeviceInfo.deviceWakeupFromSleep;
            // StartCoroutine needs this component's object to be active; the callback runs later,
            // when the internet check reports a status.
            StartCoroutine(DeviceInfo.CheckInternetConnection((status, error) =>
            {
                Dictionary<string, string> parametersEx = new Dictionary<string, string>();

                // Only the WiFi and cellular statuses count as online; any other status is logged
                // as offline.
                bool isDeviceOnline = status == DeviceInfo.InternetStatus.InternetByWiFi || status == DeviceInfo.InternetStatus.InternetByCellular;
                parametersEx.Add("IsOnline", isDeviceOnline.ToString());
                parametersEx.Add("StatusCode", statusCode);
                parametersEx.Add("StatusCodeEx", statusCode + ", " + isDeviceOnline);
                parametersEx.Add("StatusCodeInternetCodeEx", statusCode + ", " + status);
                
                parametersEx.Add("StatusCodeWithState", statusCode + ", " + currentState);
                
                parametersEx.Add("StatusCodeSuperEx", statusCode + ", " + status + ", "
                                      + wasSleeping + ", " + currentState);

                LogEvent("ConnectionLostEx", parametersEx);
            }));
        }

        isConnectionLostHandled = false;
    }

    public void OnUnsupportedDevice()
    {
        LogEvent("OldDevice");
    }

    public void OnGameCenterAuth(bool success)
    {
        if(success)
            LogEvent("GameCenter_Success");
        else
            LogEvent("GameCenter_Failed");
    }

    public void OnFirstIntroStart()
    {
        LogEvent("FirstIntroStart");
    }
    
    public void OnAppLaunch()
    {
        // A missing key reads as 0, so the first call on a device logs First_AppLaunch and stores
        // 1; later calls log AppLaunch until the preferences are cleared.
        int isFirstLaunch = PlayerPrefs.GetInt("first_app_launch", 0);
        if(isFirstLaunch == 0)
        {
            LogEvent("First_AppLaunch");
            PlayerPrefs.SetInt("first_app_launch", 1);
        }
        else
        {
            LogEvent("AppLaunch");
        }
    }

    public void OnTutorialStart(TutorialManager.TutorialSequence.TutorialIndex tutorialIndex, int sequenceIndex)
    {
        string eventName = "TutorialStart_";

        // None stands for the mission 0 sequence, so sequence 2 gives "TutorialStart_Mission0_2";
        // other indices use the enum name, such as "TutorialStart_<name>".
        if (tutorialIndex == TutorialManager.TutorialSequence.TutorialIndex.None)
        {
            eventName += "Mission0_" + sequenceIndex;
        }
        else
        {
            eventName += tutorialIndex.ToString();
        }

        LogEvent(eventName);
    }
    
    public void OnTutorialComplete(TutorialManager.TutorialSequence.TutorialIndex tutorialIndex, int sequenceIndex)
    {
        string eventName = "TutorialComplete_";

        // Builds names the same way as OnTutorialStart, with the "TutorialComplete_" prefix.
        if (tutorialIndex == TutorialManager.TutorialSequence.TutorialIndex.None)
        {
            eventName += "Mission0_" + sequenceIndex;
        }
        else
        {
            eventName += tutorialIndex.ToString();
        }

        LogEvent(eventName);
    }

    public void OnReceiveServerMaintenanceMessage()
    {
        LogEvent("ReceiveServerShotdownMessage");
    }

    /// <summary>
    /// Logged by enum name as the NetworkName property of TapSocial.
    /// </summary>
    public enum SocialNetworks
    {
        Facebook,
        Twitter
    }

    public void OnOpenSocialNetwork(SocialNetworks network)
    {
        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("NetworkName", network.ToString());

        LogEvent("TapSocial", properites);
    }

    public void OnRateUs(MNDialogResult result)
    {
        string evName = "RateUs";

        Dictionary<string, string> properites = new Dictionary<string, string>();
        properites.Add("result", result.ToString());

        LogEvent(evName, properites);
    }

    /// <summary>
    /// Each scene logs "Scene:&lt;level name&gt;" and resets the level start time.
    /// </summary>
    private void OnSceneChange()
    {
        LogEvent("Scene:" + ApplicationWrapper.loadedLevelName);
        _lastLevelStartTime = Time.time;
    }

    /// <summary>
    /// Shorthand for events that have no properties; it passes null as the parameters.
    /// </summary>
    static void LogEvent(string eventName)
    {
        LogEvent(eventName, null);
    }

    /// <summary>
    /// The one exit point for every event in this class; the property dictionary is passed to
    /// ServerRequest.LogEvent unchanged.
    /// </summary>
    static void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        ServerRequest.LogEvent(eventName, parameters);
    }

#endregion //EventsSection
}
