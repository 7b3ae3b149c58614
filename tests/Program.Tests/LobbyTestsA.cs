/*
 * Drives the lobby screens of the offline build without a scene. OfflineLobbyTest sends console
 * output to a log, sets the offline flags and loads the data. Make builds each screen component,
 * and its Wire and Add steps give every unset public field a new object. The tests then call the
 * screens' handlers and run frames, and check the in-memory account and, through Saved, the
 * account file in the persistent folder. The later tests call AccountUtils and local requests
 * directly to check the craft, booster and deck rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroVan.GameData;
using SelroVan.Operations;
using UnityEngine;
using Xunit;

// The offline build's lobby state and the log, shared by the lobby and tutorial tests.
public abstract class OfflineLobbyTest : GameTest, IDisposable
{
	/// <summary>
	/// Collects everything written to the console during the test; NoExceptions scans it for lines
	/// that start with "Exception:".
	/// </summary>
	protected readonly StringWriter _log = new StringWriter();
	/// <summary>
	/// The console writer in place before the test; Dispose puts it back so later output goes there
	/// again.
	/// </summary>
	readonly TextWriter _console = Console.Out;

	protected OfflineLobbyTest()
	{
		Console.SetOut(_log);
		SystemInfo.systemMemorySize = 1024;
		Constants.IS_OFFLINE_BUILD = true;
		ServerRequest.isOfflinePlay = true;
		ServerRequest.isTutorial = ServerRequest.isPvp = false;
		// No account is carried over from an earlier test; the lobby's logic or the test itself
		// loads one.
		ServerRequest.account = null;
		QuietRequests();
		// The base GameTest constructor has already run, so the data folder is set before the data
		// is loaded here.
		GameDataManager.CheckDataIsLoaded();
	}

	protected static void QuietRequests()
	{
		// Drops the one-time response listener and empties the offline request queue, so nothing
		// queued before this point is handled in later frames.
		ServerRequest.SetOneTimeResponseListener(null);
		DelayedRequests().Clear();
	}

	public void Dispose()
	{
		Console.SetOut(_console);
	}

	protected static AccountData Account { get { return ServerRequest.account; } }

	protected static AccountData Saved()
	{
		// A null stream gives null; otherwise the saved account is parsed, so tests can compare
		// what was written to disk with the in-memory account.
		using (Stream file = Utils.OpenPersistentFileInput(Utils.ACCOUNT_FILE_NAME))
			return file == null ? null : new AccountData(file);
	}

	protected void NoExceptions()
	{
		// Distinct "Exception:" lines are joined and compared with an empty string, so a failure
		// message lists each logged exception once.
		Assert.Equal("", string.Join("\n", _log.ToString().Split('\n').Where(l => l.StartsWith("Exception:")).Distinct()));
	}
}

// Lobby jobs, part A: the hub, the missions, decks and the cards screens, crafting and boosters, in the offline build.
public class LobbyTestsA : OfflineLobbyTest
{
	public LobbyTestsA()
	{
		// Discounts are static and would otherwise stay from an earlier test; the start-up test
		// expects them fetched again.
		ServerRequest.currentDiscounts = null;
		// The scenes EngineLoop can load: the loading screen runs SceneLoaderLogic, and the two
		// mission scenes are empty, which is enough for Application.loadedLevelName checks.
		EngineLoop.scenes = new Dictionary<string, Type[]> { { "LoadingScreen", new[] { typeof(SceneLoaderLogic) } }, { "0_01_jungle", new Type[0] }, { "1_01_jungle", new Type[0] } };
	}

	// Stands in for the scene: every unset object field of a component gets a child holding that component, depth levels down.
	internal static T Make<T>(Transform parent = null, string name = null, bool active = false, int depth = 3) where T : Component
	{
		var go = new GameObject(name ?? typeof(T).Name);
		// The object stays inactive while the component is added and wired, so its Awake and
		// OnEnable only see filled fields when it is switched on at the end.
		go.SetActive(false);
		if (parent != null) go.transform.parent = parent;
		T c = (T)Add(go, typeof(T), depth);
		go.SetActive(active);
		return c;
	}

	// Fields the code checks for null stay empty; "prefab" fields hold objects outside the scene, as prefabs are.
	static readonly string[] Unset = { "bigHeader", "normalHeader" };
	static GameObject _prefabs;

	static void Wire(Component c, int depth)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			// Fields already set, fields named in Unset, and every field once depth reaches 0 are
			// skipped. Make passes 3, so the component and three levels of nested components below
			// it get filled.
			if (f.GetValue(c) != null || depth <= 0 || Unset.Contains(f.Name)) continue;
			if (t.IsArray)
			{
				// Arrays become empty arrays instead of null, so loops over them run zero times.
				f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				continue;
			}
			// Only GameObject, Transform and concrete Component fields get a new object; strings,
			// numbers and abstract component types stay as they are.
			if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) continue;
			var go = new GameObject(f.Name);
			// Names containing "prefab" in any letter case go under one shared inactive "prefabs"
			// object instead of the component, keeping them out of its hierarchy as prefab assets
			// are.
			if (!f.Name.ToLower().Contains("prefab")) go.transform.parent = c.transform;
			else
			{
				// Static and created on first use, so every later Make in the process reuses the
				// same inactive holder.
				if (_prefabs == null) (_prefabs = new GameObject("prefabs")).SetActive(false);
				go.transform.parent = _prefabs.transform;
			}
			if (t == typeof(GameObject)) f.SetValue(c, go);
			else if (t == typeof(Transform)) f.SetValue(c, go.transform);
			else
			{
				// A switchable screen's object is inactive before the component is added, so the
				// screen wakes only when a test or the lobby activates it.
				if (typeof(SwitchableScreen).IsAssignableFrom(t)) go.SetActive(false);
				// The child is wired one level shallower, which ends the recursion at depth 0.
				f.SetValue(c, Add(go, t, depth - 1));
			}
		}
	}

	// What the scene adds beside the fields: the parts the code looks up with GetComponent.
	static Component Add(GameObject go, Type t, int depth = 3)
	{
		Component c = go.AddComponent(t);
		Wire(c, depth);
		// Set after Wire, so this separate object with a TweenPosition is the transform the Frame
		// uses for topCeneter.
		if (c is Frame) ((Frame)c).topCeneter = new GameObject("top").AddComponent<TweenPosition>().transform;
		if (c is UIScrollView) go.AddComponent<UIPanel>();
		// The starter pack's sale label sits on its sale badge.
		if (c is StarterPackScreenUI)
			((StarterPackScreenUI)c).SaleLabel.transform.parent = new GameObject("saleBadge") { transform = { parent = go.transform } }.transform;
		if (c is CardsCollectionUI)
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<UIShowHide>().deactivateOnHide = false;
			((CardsCollectionUI)c).selectedCardsRoot.AddComponent<UIShowHide>();
		}
		return c;
	}

	// The lobby scene: its logic (which loads the account) and its UI on the default screen, started and settled.
	internal static LobbyUI Lobby(int frames = 10)
	{
		// A test may create LobbyLogic first, to change the account before the UI starts; the
		// check keeps a second one from being added.
		if (!LobbyLogic.IsExists())
			new GameObject("LobbyLogic").AddComponent<LobbyLogic>();
		LobbyUI ui = Make<LobbyUI>();
		ui.gameObject.AddComponent<UIRoot>();
		// MaterialManager is active at once, while the lobby UI stays inactive until its default
		// screen is switched on.
		Make<MaterialManager>(null, null, true);
		// The default screen is switched on before the root, so it is already active when the
		// lobby UI wakes.
		ui.defaultScreen.gameObject.SetActive(true);
		ui.gameObject.SetActive(true);
		// Ten frames by default let start-up requests queued for LocalUpdate be answered; a caller
		// passing 0 can change the account before any frame runs.
		Frames(frames);
		return ui;
	}

	internal static T[] Many<T>(Component parent, int count) where T : Component
	{
		// Children are named "0" to count-1 by index and made active at once.
		return Enumerable.Range(0, count).Select(n => Make<T>(parent.transform, n.ToString(), true)).ToArray();
	}

	static void Call(object target, string method, params object[] args)
	{
		// Looks up public and non-public instance methods alike, so handlers such as
		// OnDeckCardClick can be invoked by name.
		target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
	}

	static CardContainer Card(int cardId, int count)
	{
		// An active container holding a card and a count, passed to screens as the clicked card.
		CardContainer container = Make<CardContainer>(null, null, true);
		container.SetCard(CardsDB.Get(cardId), count);
		return container;
	}

	static int Owned(AccountData account, int cardId)
	{
		AccountData.AccountCard card;
		// A card missing from cardsOwned counts as 0.
		return account.cardsOwned.TryGetValue(cardId, out card) ? card.count : 0;
	}

	[Fact]
	public void LobbyOpensTheDefaultScreenAndOnlySectionsTheLastMissionAllows()
	{
		LobbyUI ui = Lobby(0);
		// Set before any frame runs; after five frames the asserts expect the lobby to have reset
		// it to 0.
		Account.savedMissionId = 2;
		Frames(5);
		Assert.Equal(0, Account.savedMissionId);
		Assert.Equal(ui.defaultScreen.name, ui.GetCurrentScreenName());

		// The multiplayer click and fade leave the default screen current, while the cards click
		// below does switch screens.
		ui.OnMultiplayerScreenClick();
		ui.OnFadeFinished();
		Assert.Equal(ui.defaultScreen.name, ui.GetCurrentScreenName());

		ui.OnCardsScreenClick();
		ui.OnFadeFinished();
		Frames(3);
		Assert.Equal(ui.screenCards.name, ui.GetCurrentScreenName());
		Assert.True(ui.screenCards.gameObject.activeSelf);
		ui.CloseCurrentScreen();
		ui.OnFadeFinished();
		Assert.Equal(ui.defaultScreen.name, ui.GetCurrentScreenName());
		Assert.False(ui.screenCards.gameObject.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void LobbyStartFetchesDiscountsSuggestionsAndTheLegendaryPlace()
	{
		new GameObject("LobbyLogic").AddComponent<LobbyLogic>();
		// The place starts at -1, so the asserted range 0 to 1999 after Lobby shows it was filled
		// in at start-up.
		Account.pvpRating = 2500;
		Account.legendaryLadderPlace = -1;
		LobbyUI ui = Lobby();
		Assert.Equal(50, ServerRequest.GetDiscount(0));
		Assert.Equal(GameUtils.CurrentDay() + 1, ServerRequest.currentDiscountsEndDay);
		Assert.InRange(Account.legendaryLadderPlace, 0, 1999);
		Assert.Equal("500", ui.screenStarterPack.CreditsLabel.text);
		NoExceptions();
	}

	// The squad setup as the scene holds it: armour buttons whose locks come from a prefab, two mate carousels of buttons.
	static MissionConfigScreenUI MissionConfig(Transform parent)
	{
		// The spawner prefab gets one model per unit, each with Health, a BoxCollider and a Unit,
		// paired with the unit's data type.
		Spawner spawner = Make<CharactersModelsManager>(null, null, true).playerSpawnerPrefab;
		int[] units = { GameParameters.prefabPowerArmor, GameParameters.prefabTerminator, GameParameters.prefabScout };
		// Three armour prefabs, then mates 1 to MATES_COUNT as the account maps them to unit data
		// ids.
		spawner.spawnUnits = units.Concat(Enumerable.Range(1, AccountData.MATES_COUNT).Select(n => Account.GetPlayerUnitDataId((AccountData.PlayerUnits)n))).Select(id =>
		{
			GameObject model = new GameObject("model" + id);
			model.transform.parent = spawner.transform;
			model.AddComponent<Health>();
			model.AddComponent<BoxCollider>();
			return new Spawner.SpawnUnit((UnitsTypes.DataType)id, model.AddComponent<Unit>());
		}).ToArray();
		MissionConfigScreenUI config = Make<MissionConfigScreenUI>(parent);
		// Each armour button's lock prefab gets an ArmorLockUI before the button wakes and
		// instantiates it.
		config.armorButtons = Refs<ArmorClassButtonUI>(config, AccountData.ARMORS_COUNT, b => b.armorLock.prefab.AddComponent<ArmorLockUI>());
		config.matesSlots = Refs<SelectMateUI>(config, 2, slot =>
		{
			slot.armorLocks = new ObjectReference[AccountData.MATES_COUNT];
			// Each slot gets MATES_COUNT + 1 mate buttons, and each button's prefab gets a
			// SelectMatePortraitUI wired one level deep.
			slot.matesButtons = Refs<ButtonReference>(slot.buttonsTable, AccountData.MATES_COUNT + 1, b => Add(b.buttonPrefab.gameObject, typeof(SelectMatePortraitUI), 1));
		});
		return config;
	}

	// Like Many, with the prefabs finished before the objects wake and instantiate them.
	static T[] Refs<T>(Component parent, int count, Action<T> finish) where T : Component
	{
		return Enumerable.Range(0, count).Select(n =>
		{
			// Made inactive and finished before SetActive(true), so finish runs before the
			// component's Awake and OnEnable.
			T c = Make<T>(parent.transform, n.ToString());
			finish(c);
			c.gameObject.SetActive(true);
			return c;
		}).ToArray();
	}

	[Fact]
	public void MissionsMapShowsTheMissionInfoAndTheChosenMissionStarts()
	{
		LobbyUI ui = Lobby();
		MissionsMapScreenUI map = Make<MissionsMapScreenUI>(ui.switchableScreens);
		map.chapterButtons = Many<GameButtonUI>(map, 1);
		map.chapterScreens = new[] { new GameObject("chapter1") };
		// The chapter screen gets a child named MainMissions, as the scene has.
		new GameObject("MainMissions").transform.parent = map.chapterScreens[0].transform;
		map.missionInfoScreen.challenges = Many<ObjectiveUI>(map.missionInfoScreen, 2);
		map.BeginActivation();
		// With challenge 1 completed, the asserts expect mission 2's first challenge shown and its
		// second hidden.
		Account.completedChallenges.Add(1);

		map.OnMissionClick(new GameObject("2"));
		Assert.Equal(2, map.missionInfoScreen.missionId);
		Assert.True(map.missionInfoScreen.gameObject.activeSelf);
		Assert.True(map.missionInfoScreen.challenges[0].gameObject.activeSelf);
		Assert.False(map.missionInfoScreen.challenges[1].gameObject.activeSelf);

		MissionConfigScreenUI config = map.missionConfigScreen = MissionConfig(ui.switchableScreens);
		map.OnMissionSelectClick();
		ui.OnFadeFinished();
		// Scout armour; slot 1 picks button 0 and slot 0 picks button 2, and the account ends with
		// only Mate2 selected.
		config.OnScout();
		config.matesSlots[1].SelectMate(0);
		config.matesSlots[0].SelectMate(2);
		// Sent as a message so the handler is reached whatever its access.
		config.SendMessage("OnPlayClick");
		Frames(5);
		var mates = new[] { AccountData.PlayerUnits.Mate2 };
		Assert.Equal("1_01_jungle", Application.loadedLevelName);
		Assert.Equal(AccountData.ArmorType.Scout, Account.selectedArmor);
		Assert.Equal(mates, Account.selectedMates);
		Assert.Equal(2, Account.savedMissionId);
		NoExceptions();
	}

	// Started from the config screen, each mission plays with its own row of the missions table, also after another one.
	[Fact]
	public void AMissionStartedAfterAnotherPlaysWithItsOwnMissionsRow()
	{
		// Each pass builds a fresh lobby, so mission 2 is started after mission 1 and must still
		// get its own row and scene.
		foreach (int missionId in new[] { 1, 2 })
		{
			LobbyUI ui = Lobby();
			MissionConfigScreenUI config = MissionConfig(ui.switchableScreens);
			config.Setup(missionId);
			ui.ActivateScreen(config);
			ui.OnFadeFinished();
			config.SendMessage("OnPlayClick");
			Frames(5);
			Assert.Equal(MissionsDB.Get(missionId).sceneName, Application.loadedLevelName);
			Assert.Same(MissionsDB.Get(missionId), ServerRequest.missionData);
		}
		NoExceptions();
	}

	[Fact]
	public void DeckEditorSavesTheEditedDeckToTheAccount()
	{
		LobbyUI ui = Lobby();
		DeckCardsEditorUI editor = Make<DeckCardsEditorUI>(ui.switchableScreens);
		editor.sortOptions = new[] { Make<ButtonReference>(editor.transform, "All", true) };
		editor.SetUserAndDeck(Account, AccountData.ArmorType.Scout);
		editor.BeginActivation();
		// Clicking 1001 in the deck removes one copy; the asserts expect 3 left in both the
		// in-memory and the saved account.
		Call(editor, "OnDeckCardClick", editor.GetDeckCard(1001));
		editor.OnBackClick();
		Frames(3);

		foreach (AccountData account in new[] { Account, Saved() })
			Assert.Equal(3, account.GetDeck(AccountData.ArmorType.Scout).cards.First(c => c.cardId == 1001).count);
		Assert.Equal(AccountData.ArmorType.Scout, Account.selectedArmor);
		NoExceptions();
	}

	[Fact]
	public void CardsCollectionPagesThroughTheOwnedCards()
	{
		LobbyUI ui = Lobby();
		CardsScreenUI screen = Make<CardsScreenUI>(ui.switchableScreens);
		CardsCollectionUI table = screen.cardsTable;
		// Two columns by one row gives pages of two cards, so the owned cards here fill four
		// pages.
		table.numCol = 2;
		table.numRow = 1;
		// The page panel slides out and in, the end of its slide calling for the next page; the group view scales open and shut.
		table.gameObject.AddComponent<TweenPosition>().onFinished.Add(new EventDelegate(table, "OnEndDisappearAnim"));
		table.selectedCardsRoot.AddComponent<TweenScale>();
		screen.BeginActivation();
		// Opens the first card's group view and closes it; the 40 frames let its scale tween
		// finish and hide the group.
		table.GetCardLevelContainers()[0].SendMessage("OnContainerClick");
		Assert.True(table.CloseSelectedCard());
		Frames(40);
		Assert.False(table.selectedCardsRoot.activeSelf);
		// Two leftward drags of a fifth of the screen width each turn one page, from 1/4 to 3/4;
		// the 80 frames let both slides finish.
		for (int n = 0; n < 2; n++)
		{
			table.OnPress(true);
			table.OnDrag(new Vector2(-Screen.width * 0.2f, 0f));
			table.OnPress(false);
		}
		Frames(80);
		Assert.Equal("3/4", table.pageNumberLabel.text);
		Assert.Equal(new[] { 5600, 5610 }, table.GetCardLevelContainers().Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetInitialCard().id));
		CardsCollectionData collection = table.GetCollection();
		// Sorting by Move with -1 changes the collection so that its current page holds only card
		// 1001.
		collection.SetSortType(CardsCollectionData.SortType.Move, -1);
		Assert.Equal(new[] { 1001 }, collection.GetCurrentPage().Select(c => c.GetInitialCard().id));
		NoExceptions();
	}

	[Fact]
	public void TheTwitterButtonLogsTwitterAsTheSocialNetwork()
	{
		Make<SettingsUI>().OnTwitterClick();
		IList queue = DelayedRequests();
		// The twitter click queued its log request last; the queued entry's request field holds
		// the LogEventRequest.
		object queued = queue[queue.Count - 1];
		var log = (LogEventRequest)queued.GetType().GetField("request").GetValue(queued);
		Assert.Equal("Twitter", log.parameters["NetworkName"]);
	}

	[Fact]
	public void EvolvingTurnsTwoCopiesIntoTheGreaterCard()
	{
		LobbyUI ui = Lobby();
		// The account starts with 4 of card 1010, so adding 2 makes the 6 the container shows.
		// Evolving takes two, leaving 4 and one 1011.
		AccountUtils.AddAccountCard(Account, 1010, 2);
		CardsScreenUI screen = Make<CardsScreenUI>(ui.switchableScreens);
		screen.upgradePanel.AddComponent<Animation>();
		screen.BeginActivation();
		screen.OnModeClick(screen.upgradeModeButton.gameObject);
		// The upgrade steps are called by hand in order, then the back click saves the account.
		screen.OnCardClick(null, Card(1010, 6));
		screen.OnUpgradeClick();
		screen.OnHideUpgradeSourceCards();
		screen.OnBackClick();
		Frames(3);

		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.Equal(4, Owned(account, 1010));
			Assert.Equal(1, Owned(account, 1011));
		}
		NoExceptions();
	}

	[Fact]
	public void DisassemblingRemovesTheCardAndPaysParts()
	{
		LobbyUI ui = Lobby();
		AccountUtils.AddAccountCard(Account, 1020, 1);
		// The asserts expect cash slot 1 to grow by 10 and the 1020 count to drop by one.
		int parts = Account.cash[1], owned = Owned(Account, 1020);
		CardsScreenUI screen = Make<CardsScreenUI>(ui.switchableScreens);
		screen.disassembleEffectPrefab.AddComponent<MessageSender>();
		screen.BeginActivation();
		screen.OnModeClick(screen.disassembleModeButton.gameObject);
		screen.OnCardClick(null, Card(1020, owned));
		screen.OnDisassembleClick();
		screen.DisassembleDecreaseCardsCount();
		screen.DisassembleShowRewardFlash();
		screen.OnBackClick();
		Frames(3);

		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.Equal(owned - 1, Owned(account, 1020));
			Assert.Equal(parts + 10, account.cash[1]);
		}
		NoExceptions();
	}

	[Fact]
	public void CraftScreenChargesTheCostAndAddsTheCraftedCard()
	{
		LobbyUI ui = Lobby();
		int[] cash = (int[])Account.cash.Clone();
		int owned = Owned(Account, 5030);
		CraftScreen craft = Make<CraftScreen>(ui.switchableScreens);
		// Four level buttons and five progress bars are made as children of the screen's
		// containers before it activates.
		Many<ButtonReference>(craft.craftLevelsButtonsContainer, 4);
		Many<ProgressBarUI>(craft.chanceLabels, 5);
		craft.BeginActivation();
		craft.SendMessage("OnCraftEnhancerClick");
		craft.SendMessage("OnCraftClick");
		Frames(3);

		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.Equal(owned + 1, Owned(account, 5030));
			// Crafting takes 50 from slot 1 and 1 from slot 3; the other slots stay the same.
			Assert.Equal(new[] { cash[0], cash[1] - 50, cash[2], cash[3] - 1, cash[4] }, account.cash);
		}
		NoExceptions();
	}

	[Fact]
	public void OpeningABoosterAddsItsCardsAndTakesTheBooster()
	{
		LobbyUI ui = Lobby();
		int boosters = Account.cash[4], cards = Account.cardsOwned.Values.Sum(c => c.count);
		BoostersScreenUI screen = Make<BoostersScreenUI>(ui.switchableScreens);
		screen.cards = Many<BoosterCardUI>(screen, GameParameters.boosterCardsCount);
		// The list hangs in front of the 3D camera; the booster prefab's collider lies on the list's layer.
		Camera camera = new GameObject("camera3D").AddComponent<Camera>();
		screen.externalObject.transform.parent = camera.transform;
		screen.externalObject.transform.localPosition = new Vector3(0f, 0f, 500f);
		screen.scrollView.transform.parent = screen.externalObject.transform;
		screen.boostersContainer.transform.parent = screen.scrollView.transform;
		screen.boostersContainer.gameObject.layer = LayerMask.NameToLayer("Boosters");
		screen.boosterPrefab.AddComponent<BoxCollider>().size = new Vector3(100f, 100f, 1f);
		screen.openBoosterEffect.AddComponent<TweenPosition>();
		screen.openBoosterEffect.AddComponent<TweenRotation>();
		screen.openBoosterEffect.SetActive(false);
		screen.BeginActivation();
		GameObject booster = screen.boostersContainer.transform.GetChild(0).gameObject;
		// Puts the mouse on the first booster's screen point, so the scroll-view click picks that
		// booster.
		Input.mousePosition = camera.ViewportToScreenPoint(camera.WorldToViewportPoint(booster.transform.position));
		screen.OnScrollViewClick();
		Frames(3);
		// Called by hand after the opening frames to finish the opening.
		screen.BoosterOpened();

		Assert.False(booster.activeSelf);
		Assert.All(screen.cards, c => Assert.NotNull(c.GetCard()));
		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.Equal(boosters - 1, account.cash[4]);
			Assert.Equal(cards + GameParameters.boosterCardsCount, account.cardsOwned.Values.Sum(c => c.count));
		}
		NoExceptions();
	}

	// The rules under the jobs above.

	static int Craft(AccountUtils.CraftLevel level, bool enhancer)
	{
		var request = new CraftCardRequest { craftLevel = level, useCraftEnhancer = enhancer };
		// ExecuteLocal answers without a server; a card id of 0 is the failed craft that the next
		// test counts.
		return ((CraftCardResponse)request.ExecuteLocal()).cardId;
	}

	[Theory]
	[InlineData(false, 5030)]
	[InlineData(true, 191200)]
	public void CraftGivesTheTutorialCardsUntilBothCraftTutorialsAreDone(bool firstDone, int card)
	{
		ServerRequest.account = Utils.LoadAccount();
		// With tutorial 3 done but not 4, the enhanced level 1 craft gives 191200 instead of 5030.
		if (firstDone) GameUtils.SetTutorialCompleted(Account, 3);
		Assert.Equal(card, Craft(AccountUtils.CraftLevel.Level1, true));
	}

	[Fact]
	public void CraftFailsOnlyByItsLevelsOddsAndNeverWithTheEnhancer()
	{
		ServerRequest.account = Utils.LoadAccount();
		GameUtils.SetTutorialCompleted(Account, 3);
		GameUtils.SetTutorialCompleted(Account, 4);
		// Of 100 plain level 1 crafts at least one must fail; with the enhancer, or at level 4,
		// none of 100 may.
		int[] plain = Enumerable.Range(0, 100).Select(n => Craft(AccountUtils.CraftLevel.Level1, false)).ToArray();
		Assert.Contains(0, plain);
		Assert.DoesNotContain(0, Enumerable.Range(0, 100).Select(n => Craft(AccountUtils.CraftLevel.Level1, true)));
		Assert.DoesNotContain(0, Enumerable.Range(0, 100).Select(n => Craft(AccountUtils.CraftLevel.Level4, false)));
		// Crafted cards come from the account's craft groups, at level 0 only.
		Assert.All(plain.Where(id => id != 0), id => Assert.True(CardsDB.Get(id).craftGroup == 0 && CardsDB.Get(id).level == 0));
	}

	[Fact]
	public void BoosterUpgradesItsLastCardFromCommonOnlyAfterFourCommons()
	{
		ServerRequest.account = Utils.LoadAccount();
		// A booster card created with the last argument true must never be Common in 100 tries.
		Assert.DoesNotContain(CardData.Rarity.Common, Enumerable.Range(0, 100)
			.Select(n => CardsDB.Get(AccountUtils.CreateCard(AccountUtils.CraftLevel.Booster, Account, true)).rarity));
		for (int n = 0; n < 100; n++)
		{
			int[] ids = ((OpenBoosterResponse)new OpenBoosterRequest().ExecuteLocal()).cardIds;
			Assert.Equal(GameParameters.boosterCardsCount, ids.Length);
			// Only boosters whose other cards are all Common are checked; for them the last card
			// must not be Common.
			if (ids.Take(ids.Length - 1).All(id => CardsDB.Get(id).rarity == CardData.Rarity.Common))
				Assert.NotEqual(CardData.Rarity.Common, CardsDB.Get(ids.Last()).rarity);
		}
	}

	[Theory]
	[InlineData(3, false)]
	[InlineData(0, true)]
	public void DeckEditorKeepsTheDeckWithinItsSizeLimits(int removed, bool addOverMax)
	{
		LobbyUI ui = Lobby();
		int max = GameParameters.maxDeckSize;
		DeckCardsEditorUI editor = Make<DeckCardsEditorUI>(ui.switchableScreens);
		editor.sortOptions = new[] { Make<ButtonReference>(editor.transform, "All", true) };
		editor.SetUserAndDeck(Account, AccountData.ArmorType.Scout);
		editor.BeginActivation();
		try
		{
			// maxDeckSize is static, so it is lowered to 12 inside try and restored in finally for
			// later tests.
			GameParameters.maxDeckSize = 12;
			// Case (3, false) removes three 1001 and goes under the limit; case (0, true) adds a
			// 1020 and goes over. Either way the back click keeps four 1001 and no 1020, and
			// nothing is saved.
			for (int n = 0; n < removed; n++)
				Call(editor, "OnDeckCardClick", editor.GetDeckCard(1001));
			if (addOverMax)
				editor.OnCardClick(null, Card(1020, 1));
			editor.OnBackClick();
		}
		finally
		{
			GameParameters.maxDeckSize = max;
		}
		Assert.Null(editor.GetDeckCard(1020));
		Assert.Equal(4, Account.GetDeck(AccountData.ArmorType.Scout).cards.First(c => c.cardId == 1001).count);
		Assert.Null(Saved());
	}

	[Fact]
	public void CardsInADeckCannotBeEvolvedOrDisassembled()
	{
		ServerRequest.account = Utils.LoadAccount();
		AccountUtils.AddAccountCard(Account, 1010, 1);
		// With 5 of card 1010 owned, evolving one and disassembling two both throw and leave the
		// counts unchanged, while disassembling one below succeeds.
		Assert.ThrowsAny<Exception>(() => AccountUtils.UpgradeCard(Account, 1010, 1));
		Assert.ThrowsAny<Exception>(() => AccountUtils.DissasembleCard(Account, 1010, 2));
		Assert.Equal(5, Owned(Account, 1010));
		Assert.Equal(0, Owned(Account, 1011));

		AccountUtils.DissasembleCard(Account, 1010, 1);
		Assert.Equal(4, Owned(Account, 1010));
	}

	[Fact]
	public void ModifyDeckZeroesRowsOfAShorterDeckAndAppendsNewCards()
	{
		ServerRequest.account = Utils.LoadAccount();
		// Asking for only 1001 leaves the deck's four rows in place with counts summing to 10.
		AccountUtils.ModifyDeck(Account, AccountData.ArmorType.Scout, new Dictionary<int, int> { { 1001, 10 } });
		AccountData.AccountDeck deck = Account.GetDeck(AccountData.ArmorType.Scout);
		Assert.Equal(10, deck.cards.Sum(c => c.count));
		Assert.Equal(4, deck.cards.Count);

		// The deck's rows then read 1001, 1010, 1020, 5600 and 5610 in that order, summing to
		// 4+1+2+1+3 = 11.
		AccountUtils.ModifyDeck(Account, AccountData.ArmorType.Scout, new Dictionary<int, int> { { 1001, 4 }, { 1010, 1 }, { 1020, 2 }, { 5600, 1 }, { 5610, 3 } });
		Assert.Equal(new[] { 1001, 1010, 1020, 5600, 5610 }, deck.cards.Select(c => c.cardId));
		Assert.Equal(11, deck.cards.Sum(c => c.count));
	}
}
