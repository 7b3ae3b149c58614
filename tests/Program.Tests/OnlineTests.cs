/*
 * Builds client scenes and bare UI components by hand, runs them with the GameTest base's Frames,
 * and checks scene changes, PlayerPrefs and static ServerRequest state. The constructor resets
 * that shared static state before each test. RunUntil is the common wait: it advances one frame at
 * a time, optionally answers queued requests locally, and fails the test if its condition never
 * holds. Replies lets the PvP test wait for a particular server answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;
using UnityEngine;
using Xunit;

// Connection, daily reward, settings and PvP search: the client's side of the online jobs, with no game server.
public class OnlineTests : GameTest
{
	/// <summary>
	/// Only response codes are recorded, so a test can wait until a given operation has been
	/// answered; events and state changes are ignored.
	/// </summary>
	class Replies : IPhotonListener
	{
		public readonly List<OperationCodes> codes = new List<OperationCodes>();
		public void OnServerResponse(AbstractResponse response) { codes.Add(response.code); }
		public void OnServerEvent(AbstractEvent e) { }
		public void OnPhotonStateChanged(PhotonClientState state) { }
	}

	/// <summary>
	/// xUnit builds a new instance for every test, so this constructor is where the static state
	/// shared between tests gets reset.
	/// </summary>
	public OnlineTests()
	{
		SystemInfo.systemMemorySize = 1024;
		Constants.IS_OFFLINE_BUILD = false;
		ServerRequest.isOfflinePlay = true;
		ServerRequest.isTutorial = ServerRequest.isPvp = false;
		ServerRequest.SetOneTimeResponseListener(null);
		// Requests that earlier tests left in the offline queue would answer this test's listeners.
		DelayedRequests().Clear();
		// Maps each scene name to the component types created when it loads. Lobby and 0_01_jungle
		// get none, so the tests only check that those scenes were reached.
		EngineLoop.scenes = new Dictionary<string, Type[]> {
			{ "ConnectionScene", new[] { typeof(ConnectionLogic) } }, { "LoadingScreen", new[] { typeof(SceneLoaderLogic) } },
			{ "PvpLoadingScreen", new[] { typeof(SceneLoaderLogic) } }, { "Lobby", new Type[0] }, { "0_01_jungle", new Type[0] } };
		GameDataManager.CheckDataIsLoaded();
		ServerRequest.account = Utils.LoadAccount();
	}

	// Runs frames while the Photon thread serves the peer; answerLocally stands in for the game server with the requests' own rules.
	static void RunUntil(Func<bool> done, bool answerLocally = false)
	{
		// 400 rounds with a 5 ms sleep give the peer about 2000 ms, plus frame time, before the
		// final assert fails.
		for (int i = 0; i < 400 && !done(); i++)
		{
			Frames(1);
			if (answerLocally)
				ServerRequest.LocalUpdate();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	static T Add<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

	[Theory]
	[InlineData(false, "0_01_jungle")]
	[InlineData(true, "ConnectionScene")]
	public void NoServerSendsNewPlayersToTheOfflineTutorialAndOthersToTheFailedDialog(bool tutorialPassed, string level)
	{
		// With the pref at 0 the run ends in the offline tutorial level with isTutorial set and
		// the dialog hidden. With 1 the run stays on ConnectionScene and shows the failed dialog.
		PlayerPrefs.SetInt("tutorial_finished_", tutorialPassed ? 1 : 0);
		ApplicationWrapper.LoadLevel(ConnectionLogic.SCENE_NAME);
		Frames(1);
		var connection = UnityEngine.Object.FindObjectOfType<ConnectionLogic>();
		connection.serverAdress = "127.0.0.1:5055";
		connection.statusLabel = Add<UILabel>("status");
		connection.noSocialDataDialog = new GameObject("noSocialData");
		var failed = connection.connectionFailedDialog = new GameObject("failed");
		failed.SetActive(false);

		// The wait ends on either outcome, so both data rows share one condition.
		RunUntil(() => failed.activeSelf || ApplicationWrapper.loadedLevelName == "0_01_jungle");
		Assert.Equal(level, ApplicationWrapper.loadedLevelName);
		Assert.Equal(tutorialPassed, failed.activeSelf);
		Assert.Equal(!tutorialPassed, ServerRequest.isTutorial);
		// The default of 1 means a 0 here proves the key was written.
		Assert.Equal(0, PlayerPrefs.GetInt("should_login_to_gps", 1));
	}

	[Fact]
	public void DailyRewardRouletteLandsOnTheRolledCashAndGoesOnToTheLobby()
	{
		AccountData account = ServerRequest.account;
		// Cloned so the snapshot does not follow later changes to account.cash.
		int[] before = (int[])account.cash.Clone();
		var logic = Add<DailyRewardLogic>("DailyRewardLogic");
		logic.metalFrame = Add<Frame>("frame");
		var list = logic.rewardsList = Add<DailyRewardsListUI>("rewards");
		list.rewardsGrid = Add<UIGridCentered>("grid");
		list.rewardPanel = Add<UIPanel>("panel");
		list.rewardPanel.gameObject.SetActive(false);
		// Each tile's tween calls back its own tile when it ends.
		var tween = new GameObject("reward").AddComponent<TweenScale>();
		// Kept disabled so the prefab's tween does not play by itself; 0.1 s keeps each tile's
		// animation short.
		tween.enabled = false;
		tween.duration = 0.1f;
		list.containerPrefab = tween.gameObject.AddComponent<DailyRewardContainerUI>();
		list.containerPrefab.rewardText = tween.gameObject.AddComponent<UILabel>();
		tween.onFinished.Add(new EventDelegate(list.containerPrefab, "OnAnimationFinished"));
		list.finalReward = Add<DailyRewardContainerUI>("final");
		list.finalReward.rewardText = list.finalReward.gameObject.AddComponent<UILabel>();
		Frames(1);

		logic.OnGetRewardClick();
		// daysInGame reaching 1 shows the reward request was answered by LocalUpdate.
		RunUntil(() => account.daysInGame == 1, true);
		// Subtracts each currency index separately: before {10,0} and after {60,0} give {50,0}.
		int[] gained = account.cash.Select((c, i) => c - before[i]).ToArray();
		Assert.Contains(DailyRewardsDB.Iterator(), r => r.requiredDays == 0 && r.ToCashArray().SequenceEqual(gained));
		// The panel appears only after the roulette finishes, and the final tile must then hold
		// the same reward that was credited.
		RunUntil(() => list.rewardPanel.gameObject.activeSelf);
		Assert.Equal(gained, DailyRewardsDB.Get(list.finalReward.GetRewardId()).ToCashArray());

		logic.OnCollectRewardClick();
		RunUntil(() => ApplicationWrapper.loadedLevelName == "Lobby");
	}

	[Fact]
	public void SoundAndMusicSwitchesAreKeptInPlayerPrefs()
	{
		PlayerPrefs.SetInt("mute_sound", 1);
		var settings = Add<SettingsUI>("settings");
		settings.soundButton = Add<GameButtonUI>("sound");
		settings.musicButton = Add<GameButtonUI>("music");
		Frames(1);
		Assert.True(SettingsUI.IsMusicMuted());

		// Each click flips its pref, so sound goes from 1 to 0 and the muted music becomes
		// unmuted, which the highlighted button also shows.
		settings.OnSoundClick();
		settings.OnMusicClick();
		Assert.Equal(0, PlayerPrefs.GetInt("mute_sound"));
		Assert.Equal(0, PlayerPrefs.GetInt("mute_music"));
		Assert.True(settings.musicButton.IsHighlight());
	}

	// The settings screen's language list: the chosen language is kept and the screen's labels come back in it.
	[Fact]
	public void ChosenLanguageIsKeptAndRelabelsTheSettings()
	{
		var settings = Add<SettingsUI>("settings");
		var languages = settings.languagesDialog = Add<LanguagesUI>("languages");
		languages.settings = settings.gameObject;
		languages.buttonPrefab = Add<GameButtonUI>("button");
		languages.buttonPrefab.buttonMessage = languages.buttonPrefab.gameObject.AddComponent<UIButtonMessage>();
		languages.buttonsGrid = Add<UIGrid>("grid");
		settings.gameObject.SetActive(false);
		var label = Add<UILabel>("back");
		label.transform.parent = settings.transform;
		label.gameObject.AddComponent<UILocalize>().key = "button_back";
		// Reactivating settings gives the UILocalize label its text, as the "Back" check shows.
		settings.gameObject.SetActive(true);
		Assert.Equal("Back", label.text);

		// Russian goes first, so the loop checks the switch both ways and leaves English in the
		// prefs.
		foreach (string language in new[] { "Russian", "English" })
		{
			settings.OnLanguagesClick();
			// Language buttons are looked up under the grid by their language name.
			languages.OnLanguageClick(languages.buttonsGrid.transform.Find(language).gameObject);
			languages.OnConfirmClick();
			Assert.Equal(language, PlayerPrefs.GetString("Language"));
			Assert.Equal(language == "Russian" ? "Назад" : "Back", label.text);
		}
	}

	[Fact]
	public void PvpSearchSendsItsMatchAndAbortRequestsAndFollowsTheMatchFound()
	{
		ServerRequest.account.savedMissionId = 2;
		Add<LobbyUI>("LobbyUI").enabled = false;
		var screen = new GameObject("search");
		screen.SetActive(false);
		var search = screen.AddComponent<PvpSearchScreenUI>();
		search.Setup(new List<AccountData.PlayerUnits>(), AccountData.ArmorType.PowerArmor);
		screen.SetActive(true);
		// Setting up the search screen clears the saved mission.
		Assert.Equal(0, ServerRequest.account.savedMissionId);

		var replies = new Replies();
		ServerRequest.SetPhotonListener(replies);
		search.OnPlayWithBotClick();
		// Play with bot must send an abort of the matchmaking, seen once its answer comes back.
		RunUntil(() => replies.codes.Contains(OperationCodes.AbortMatchMaking));

		// A match found event is built by hand and fed to both the client and the lobby; the PvP
		// loading screen and isPvp must follow.
		var found = new GameReadyEvent { missionId = 2, opponentData = new GameReadyEvent.OpponentData() };
		PhotonClient.HandleGameReadyEvent(found);
		SingletonOneScene<LobbyLogic>.Instance().OnGameReady(found);
		RunUntil(() => ApplicationWrapper.loadedLevelName == "PvpLoadingScreen");
		Assert.True(ServerRequest.isPvp);
	}
}
