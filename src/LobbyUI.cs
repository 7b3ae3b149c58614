/*
 * Runs the lobby scene: it switches between lobby screens through a background fade, remembers
 * which screen each one was opened from so it can go back, and keeps polling the server for
 * discounts and suggestions on timers. A screen switch takes two steps. ActivateScreen starts
 * deactivating the current screen, shows the fade and stores the target in _nextScreen. When
 * OnFadeFinished is called, it swaps screens and backgrounds and begins activation. Start begins a
 * request chain: each discount response schedules the next discount request and asks for
 * suggestions, and each suggestion response schedules the next suggestion request. Static helpers
 * reach the scene singleton for popups, dialogs, card pools and the mission-based action gate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SelroVan.GameData;
using SelroVan.Operations;

public class LobbyUI : SingletonOneScene<LobbyUI> {
	public MessageBox messageBox;
	public PopupMessageUI popupMessage;
	public ProgressDialogUI progressDialog;
	public MessageBox unlockScoutDialog;
	public MessageBox unlockTerminatorDialog;
	public EventMessageBox eventInfoDialog;
	
	public GameObject loadingScreen;
	public UILabel statusLabel;
	public SwitchableScreen defaultScreen;
	public GameObject defaultBackground;
	public GameObject backgroundFade;
	/// <summary>
	/// Background object now shown; OnFadeFinished hides it before showing the next screen's
	/// background.
	/// </summary>
	private GameObject _currentBackground;
	public SwitchableScreen screenSquad;
	public SwitchableScreen screenMateUpgrades;
	public SwitchableScreen screenTechmarine;
	public SwitchableScreen screenWolfPriest;
	public SwitchableScreen screenDeckEditor;
	public SwitchableScreen screenMissionsMap;
	public SwitchableScreen screenCards;
	public ShopScreenUI screenShop;
	public BoostersScreenUI screenBoosters;
	public RewardScreenContainerUI screenRewards;
	public SwitchableScreen screenPvpConfig;
	public PvpSearchScreenUI screenPvpSearch;
	public StarterPackScreenUI screenStarterPack;
	public Transform switchableScreens;
	private SwitchableScreen _currentScreen;
	/// <summary>
	/// Pending target of a switch, set by ActivateScreen and cleared by OnFadeFinished; while it is
	/// null, OnFadeFinished does nothing.
	/// </summary>
	private SwitchableScreen _nextScreen;

    public CardContainer cardContainerPrefab;
    public CardLevelsContainer cardLevelsContainerPrefab;
	private ObjectsPool<CardContainer> _cardsPool;
	private ObjectsPool<CardLevelsContainer> _cardLevelsPool;

	/// <summary>
	/// Maps each screen to the screen that was current when it was last opened forward;
	/// CloseCurrentScreen reads it to go back.
	/// </summary>
	private Dictionary<SwitchableScreen, SwitchableScreen> _previousScreens;

	private RateUs _rateUs;

    public HintUI enterMissionHintWindow;
    
	/// <summary>
	/// ActivateScreen calls BeginDeactivation on the current screen, so a screen has to be set here
	/// before the first switch.
	/// </summary>
	public void Init (SwitchableScreen initialScreen) {
		_currentScreen = initialScreen;
	}

	public void Start () {
		_rateUs = FindObjectOfType<RateUs>();

		// Entering the lobby clears the saved mission and the PvP flag on the shared request
		// state.
		ServerRequest.account.savedMissionId = 0;
		ServerRequest.isPvp = false;

		// Registering the scene's dialogs as static instances lets static ShowMessage-style calls
		// from anywhere reach them.
		MessageBox.SetInstance(messageBox);
		ProgressDialogUI.SetInstance(progressDialog);

		// Both pools are parented to this object, start at 20 items, and are handed out through
		// GetCardsPool and GetCardLevelsContainersPool.
		_cardsPool = new ObjectsPool<CardContainer>(transform, 20, cardContainerPrefab);
		_cardLevelsPool = new ObjectsPool<CardLevelsContainer>(transform, 20, cardLevelsContainerPrefab);

		_previousScreens = new Dictionary<SwitchableScreen, SwitchableScreen>();

		// Every direct child of switchableScreens must carry a SwitchableScreen component, because
		// GetComponent's result is used without a check.
		foreach (Transform screen in switchableScreens) {
			screen.GetComponent<SwitchableScreen>().CheckPrepared();
		}

		// The first screen is opened as a "previous" activation, so no back link is recorded for
		// it.
		Utils.RunWhenNoGlitches(this, () => {
			ActivateScreen(defaultScreen, true);
		});

        if (enterMissionHintWindow != null) {
            enterMissionHintWindow.SetEnabled(false);
        }

		// Starts the polling chain; OnUpdateDiscountsResponse keeps it going.
		ServerRequest.SetOneTimeResponseListener((response) => OnUpdateDiscountsResponse(response));
		ServerRequest.UpdateDiscounts();

        SingletonCrossScene<HardwareButtonController>.Instance().Reset();
	}

    IEnumerator DelayedUpdateDiscounts() {
		// TimeTillNextDay is divided by 1000, so it is treated as milliseconds: with 3,600,000
		// remaining, the wait is 5 + 3600 = 3605 s, just after the day changes.
		yield return new WaitForSeconds(5f + GameUtils.TimeTillNextDay()/1000f);
		ServerRequest.SetOneTimeResponseListener((response) => OnUpdateDiscountsResponse(response));
		ServerRequest.UpdateDiscounts();
	}

	void OnUpdateDiscountsResponse(AbstractResponse response) {
		var discountsData = ((UpdateDiscountsResponse) response).discountsData;
		if (discountsData != null) {
			ServerRequest.currentDiscountsEndDay = discountsData.currentDiscountsEndDay;
			ServerRequest.currentDiscounts = null;
			// Discounts are kept only while their end day is later than today: with end day 120
			// and today 120, currentDiscounts stays null.
			if (discountsData.currentDiscountsEndDay > GameUtils.CurrentDay()) {
				ServerRequest.currentDiscounts = discountsData.currentDiscounts;

				// The sale dialog appears at most once per day; the stored day is written even
				// when the dialog was skipped.
				if (discountsData.titleTextId != null && ConnectionLogic.IsTutorialPassed()) {
					if (!PlayerPrefs.HasKey("sale_dialog_day") || PlayerPrefs.GetInt("sale_dialog_day") != GameUtils.CurrentDay()) {
						ShowEventInfoDialog(discountsData.titleTextId, discountsData.contentTextId, discountsData.imageUrl);
					}
					PlayerPrefs.SetInt("sale_dialog_day", GameUtils.CurrentDay());
				}
			}
		} else {
			ServerRequest.currentDiscountsEndDay = 0;
			ServerRequest.currentDiscounts = null;
		}

		// Every discount response schedules one more delayed discount request and fires one
		// suggestion request.
		StartCoroutine(DelayedUpdateDiscounts());

		ServerRequest.SetOneTimeResponseListener((resp) => OnReceiveSuggestionResponse(resp));
		ServerRequest.RequestSuggestions();
	}

	public void OnReceiveSuggestionResponse(AbstractResponse response) {
		ReceiveSuggestionResponse resp = (ReceiveSuggestionResponse)response;

		SuggestionState showedStarterPack = null;
		// Stays true only when no starter-pack suggestion arrives, in which case the starter pack
		// screen is hidden below.
		bool hideStarterPack = true;
		foreach (SuggestionState suggestion in resp.suggestions) {
			if (suggestion.strId == "suggestion.starter.pack") {
				if (suggestion.canShowImmediately) {
					showedStarterPack = suggestion;
				}
				// The starter pack screen gets the data even when it cannot show right away; only
				// an immediate show is reported to the server.
				screenStarterPack.OnDataResponse(suggestion, suggestion.canShowImmediately);
				hideStarterPack = false;
			} else if (suggestion.strId == "suggestion.rate.us") {
				// The rate dialog needs a RateUs found at Start that is the main instance and says
				// it is time to rate.
				if (_rateUs != null && _rateUs.isMainInstance && RateUs.IsTimeToRate()) {
					_rateUs.OpenRateAppDialog();
				}
			} else {
				Debug.LogWarning(string.Format("Unknown suggestion with strId={0}", suggestion.strId));
			}
		}

		StartCoroutine(DelayedUpdateSuggestions(resp));

		if (showedStarterPack != null) {
			ServerRequest.ReportShowedSuggestion(showedStarterPack.strId);
		}

		if (hideStarterPack) {
			screenStarterPack.Hide();
		}

		ServerRequest.UpdateLegendaryPlace();
	}

	IEnumerator DelayedUpdateSuggestions(ReceiveSuggestionResponse response) {
		// The next poll waits for the earliest of every suggestion's expiration and impression
		// delay. For example, (600, 120) and (300, 900) give 120, so the wait is 125 s; an empty
		// list falls back to 180, so the wait is 185 s.
		var expirationTime = int.MaxValue;
		foreach (SuggestionState suggestion in response.suggestions) {
			expirationTime = Math.Min(expirationTime, Math.Min(suggestion.expirationTimeSec, suggestion.impressDelaySec));
		}
		if (expirationTime == int.MaxValue) {
			expirationTime = 180;
		}
		yield return new WaitForSeconds(5f + expirationTime);
		ServerRequest.SetOneTimeResponseListener((resp) => OnReceiveSuggestionResponse(resp));
		ServerRequest.RequestSuggestions();
	}

	public void SetStatusText(string text) {
		statusLabel.text = text;
	}

	public void ActivateScreen(SwitchableScreen screen) {
		ActivateScreen(screen, false);
	}

	public string GetCurrentScreenName() {
		return _currentScreen != null ? _currentScreen.name : string.Empty;
	}

	/// <summary>
	/// Polls every 0.05 s until the lobby is on the default screen or already on the target, and
	/// gives up once the wait passes 300 s; activating the target while it is current only
	/// re-enables it.
	/// </summary>
	public IEnumerator ActivateScreenCoroutine(SwitchableScreen screen) {
		float waitTime = 0;
		while (SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName() != defaultScreen.name &&
		       SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName() != screen.name)
		{
			yield return new WaitForSeconds(0.05f);
			waitTime += 0.05f;
			if (waitTime > 300f) 
				yield break;
		}
		ActivateScreen(screen);
	}

	/// <summary>
	/// Core of a switch. A null target means the default screen, and the same screen is just
	/// re-enabled without a fade. A forward switch records the current screen as the target's back
	/// link, while going back skips this, so back and forth don't overwrite each other.
	/// </summary>
	private void ActivateScreen(SwitchableScreen screen, bool isActivatingPrevious) {
		if (screen == null) {
			screen = defaultScreen;
		}
		if (_currentScreen == screen) {
			_currentScreen.OnEnable();
			return;
		}
		_nextScreen = screen;
		if (!isActivatingPrevious) {
			_previousScreens[screen] = _currentScreen;
		}
		_currentScreen.BeginDeactivation();
		UIUtils.SetActive(backgroundFade, true);
		if (_nextScreen != null) {
			SingletonCrossScene<AnalyticsHelper>.Instance().OnOpenLobbyScreen(_nextScreen.name);
		}
	}

	public void CloseCurrentScreen() {
		SwitchableScreen previousScreen;
		// When no back link exists, previousScreen stays null and ActivateScreen falls back to
		// defaultScreen.
		_previousScreens.TryGetValue(_currentScreen, out previousScreen);
		ActivateScreen(previousScreen, true);
	}

	/// <summary>
	/// Order matters: hide the old background, deactivate the old screen, then choose the next
	/// screen's own background or the default one, show it and begin activation; the fade is
	/// removed only in ActivateCurrentScreen, after RunWhenNoGlitches.
	/// </summary>
	public void OnFadeFinished() {
		if (_nextScreen == null) {
			return;
		}
		if (_currentBackground != null) {
			UIUtils.SetActive(_currentBackground, false);
		}
		if (_currentScreen != null) {
			_currentScreen.Deactivate();
		}
		_currentBackground = defaultBackground;
		if (_nextScreen.screenBackground != null) {
			_currentBackground = _nextScreen.screenBackground;
		}
		_currentScreen = _nextScreen;
		_nextScreen = null;
		UIUtils.SetActive(_currentBackground, true);
		_currentScreen.BeginActivation();
		Utils.RunWhenNoGlitches(this, ActivateCurrentScreen);
	}

	private void ActivateCurrentScreen() {
		_currentScreen.Activate();
		UIUtils.SetActive(backgroundFade, false);
	}
		
	public void OnMissionsScreenClick() {
		ActivateScreen(screenMissionsMap);
        if (enterMissionHintWindow != null && enterMissionHintWindow.IsEnabled()) {
            enterMissionHintWindow.SetEnabled(false);
        }
	}

	public void OnSquadScreenClick() {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Squad)) {
			ActivateScreen(screenSquad);
		}
	}

	public void OnCardsScreenClick() {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Cards)) {
			ActivateScreen(screenCards);
		}
	}

	public void OnDeckScreenClick() {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Decks)) {
			ActivateScreen(screenDeckEditor);
		}
	}

	public void OnTechmarineScreenClick() {
		// Techmarine is gated by the Cards action, the same as the cards screen.
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Cards)) {
			ActivateScreen(screenTechmarine);
		}
	}

	public void OnWolfpriestScreenClick() {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Armory)) {
			ActivateScreen(screenWolfPriest);
		}
	}

	public void OnShopScreenClick() {
        if (IsLobbyActionAvailable(MissionData.LobbyActions.Shop)) {
            ActivateScreen(screenShop);
        }
    }

	public void OnMultiplayerScreenClick() {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Multiplayer)) {
			ActivateScreen(screenPvpConfig);
		}
	}

	public void OnBoostersScreenClick() {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Boosters)) {
			ActivateScreen(screenBoosters);
		}
	}

	/// <summary>
	/// The starter pack screen opens without the mission gate.
	/// </summary>
	public void OnStarterPackScreenClick() {
		ActivateScreen(screenStarterPack);
	}

	public void OpenStore(ShopScreenUI.Folders folder = ShopScreenUI.Folders.Credits) {
		if (IsLobbyActionAvailable(MissionData.LobbyActions.Shop)) {
			// The folder is chosen before activation so the shop opens on it; Credits is the
			// default.
			screenShop.SetScreenActive(folder);
			ActivateScreen(screenShop);
		}
	}

	public void OpenRewardsScreen(GameUtils.CashAndCardsReward reward, Action onCloseCallback) {
		screenRewards.Setup(reward, onCloseCallback);
		ActivateScreen(screenRewards);
	}

    public static void ShowPopup(string message, bool doLocalize = true) {
        SingletonOneScene<LobbyUI>.Instance().popupMessage.ShowDialog(doLocalize, message);
    }

	public static ObjectsPool<CardContainer> GetCardsPool() {
		return SingletonOneScene<LobbyUI>.Instance()._cardsPool;
	}
	public static ObjectsPool<CardLevelsContainer> GetCardLevelsContainersPool() {
		return SingletonOneScene<LobbyUI>.Instance()._cardLevelsPool;
	}

	/// <summary>
	/// The price caption comes from the unlock price. Only Scout and Terminator have dialogs; for
	/// any other armor type nothing is shown and this method never passes the callback on.
	/// </summary>
	public static void ShowArmorUnlockDialog(AccountData.ArmorType armorType, Action callback) {
		string priceCaption = Utils.CashToString(OperationsCalculator.GetArmorUnlockPrice(armorType));
		if (armorType == AccountData.ArmorType.Scout) {
			SingletonOneScene<LobbyUI>.Instance().unlockScoutDialog.Show(false, null, null, null, priceCaption, callback);
		} else if (armorType == AccountData.ArmorType.Terminator) {
			SingletonOneScene<LobbyUI>.Instance().unlockTerminatorDialog.Show(false, null, null, null, priceCaption, callback);
		}
	}

	public static void ShowEventInfoDialog(string caption, string message, string imageUrl, bool immediately = true, bool doLocalize = true) {
		SingletonOneScene<LobbyUI>.Instance().eventInfoDialog.Show(doLocalize, caption, message, imageUrl, immediately);
	}

    // ответ true позволяет перейти дальше, false - остаться в текущем окне
    public static bool IsLobbyActionAvailable(MissionData.LobbyActions action) {
        var account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();
        // Without a loaded account, every action is allowed.
        if (account == null) {
            return true;
        }

        // The account's last mission decides the rule; a refusal shows a popup whose text id ends
        // with that mission id.
        var lastMissionId = Utils.FindLastMission(account);
        var lastMission = MissionsDB.Get(lastMissionId);

        bool isAvailable = lastMission.IsLobbyActionAvailable(action);

        if (!isAvailable) {
            ShowPopup("popup_lobby_mission_restriction_" + lastMissionId);

            LobbyUI ui = SingletonOneScene<LobbyUI>.Instance();
            // For one specific mission, while the default screen is active, a refusal also starts
            // the enter-mission hint once, with its close collider hidden so it can't be dismissed
            // by tapping.
            if (ui.defaultScreen != null && ui.defaultScreen.gameObject.activeSelf && lastMissionId == 27) {
                if (!ui.enterMissionHintWindow.IsEnabled()) {
                    ui.enterMissionHintWindow.StartAnimateAlpha();
                    ui.enterMissionHintWindow.SetEnabled(true);
                    ui.enterMissionHintWindow.SetArrowVisible(HintUI.Arrow.LeftDown);
                    ui.enterMissionHintWindow.closeCollider.gameObject.SetActive(false);
                }
            }
        }
        return isAvailable;
    }
}
