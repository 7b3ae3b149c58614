/*
 * Runs lobby jobs against an offline account, each through the handler its screen calls, and
 * checks the results. The constructor builds the lobby with its message box and lets one frame
 * pass, so every test starts with no pending requests. The helpers build each component inactive,
 * fill its fields, then activate it, so it wakes with those fields already set. Screen, Shop,
 * MateUpgrades and HeroUpgrades build screens from these parts. Each test calls a handler, presses
 * the dialog's confirm, advances frames so requests finish, then compares the live Account with
 * Saved().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan;
using SelroVan.GameData;
using SelroVan.Operations;
using UnityEngine;
using Xunit;

// Lobby jobs, part B: cash conversion, purchases, promo codes, mates, armour, upgrades and the lobby tutorials, each from its screen's handler.
public class LobbyTestsB : OfflineLobbyTest
{
	readonly LobbyUI _lobby;
	readonly MessageBox _box;

	public LobbyTestsB()
	{
		// With no store handler set, a purchase comes back unpaid. Tests that need a paid purchase
		// set a handler and reset it to null before asserting.
		OnePF.OpenIAB.store = null;
		// Created first, so the lobby logic already exists when LobbyUI wakes at the end of Make.
		new GameObject("LobbyLogic").AddComponent<LobbyLogic>();
		_box = Box("messageBox");
		// LobbyUI itself is active, but its popup, card prefabs and default screen are made
		// inactive, as prefabs and hidden screens are.
		_lobby = Make<LobbyUI>("LobbyUI", u =>
		{
			u.messageBox = _box;
			u.popupMessage = Make<PopupMessageUI>("popup", p => p.textLabel = Label(), null, false);
			u.cardContainerPrefab = Make<CardContainer>("card", null, null, false);
			u.cardLevelsContainerPrefab = Make<CardLevelsContainer>("cardLevels", null, null, false);
			u.switchableScreens = new GameObject("screens").transform;
			u.defaultScreen = Make<SwitchableScreen>("mainScreen", null, null, false);
		});
		// One frame lets the lobby finish starting before its own request is quieted.
		Frames(1);
		// Only the lobby's own discounts request is pending now; the jobs below start from a quiet lobby.
		QuietRequests();
	}

	// Made inactive and wired before it wakes, as a scene's serialized fields are.
	static T Make<T>(string name, Action<T> wire = null, Component parent = null, bool active = true) where T : Component
	{
		// Deactivating before AddComponent holds back Awake and OnEnable until SetActive(active)
		// below, after wire has run; with active false the component stays unwoken until something
		// activates it.
		var go = new GameObject(name);
		go.SetActive(false);
		// The parent is set before the component is added, so it is already in place when the
		// component wakes.
		if (parent != null)
			go.transform.parent = parent.transform;
		var c = go.AddComponent<T>();
		if (wire != null)
			wire(c);
		go.SetActive(active);
		return c;
	}

	static UILabel Label(string key = "label")
	{
		var label = Make<UILabel>(key);
		// The label's localization key matches its object name. Tests pass keys such as
		// "mate_name_1" so the screens find text for them.
		label.gameObject.AddComponent<UILocalize>().key = key;
		return label;
	}

	static MessageBox Box(string name)
	{
		// One button prefab serves all three button references.
		var prefab = Make<GameButtonUI>("button");
		return Make<MessageBox>(name, b =>
		{
			b.textLabel = Label();
			b.leftButton = Make<ButtonReference>("left", r => r.buttonPrefab = prefab, b);
			b.middleButton = Make<ButtonReference>("middle", r => r.buttonPrefab = prefab, b);
			b.rightButton = Make<ButtonReference>("right", r => r.buttonPrefab = prefab, b);
		}, null, false);
	}

	// A lobby screen with its window frame, as the scene wires them.
	static T Screen<T>(Action<T> wire = null, bool active = true) where T : SwitchableScreen
	{
		var frame = Make<Frame>("frame", f =>
		{
			f.topCeneter = Make<TweenAlpha>("top", null, f).transform;
			f.leftButton = Make<ButtonReference>("back", null, f);
			f.cashOverlay = Make<UIWidget>("cash", null, f).gameObject;
			// One cash label per currency slot, CASH_SIZE in all; the conversion test reads slot
			// 4's label through the frame instance.
			f.cashLabels = Enumerable.Range(0, OperationsCalculator.CASH_SIZE).Select(n => Make<UILabel>("cash" + n, null, f.cashOverlay.transform)).ToArray();
		}, null, false);
		// The frame stays inactive as a prefab, and each screen receives its own instance of it.
		return Make<T>(typeof(T).Name, s =>
		{
			s.windowFramePrefab = frame;
			if (wire != null)
				wire(s);
		}, null, active);
	}

	static ShopScreenUI Shop(bool active = true)
	{
		return Screen<ShopScreenUI>(s =>
		{
			s.screens = new GameObject[0];
			s.folderButtons = new GameButtonUI[0];
			// Tests index these arrays by (int) of a CashPack or CashConversionPack, so each array
			// must be longer than the largest enum value used.
			s.creditsButtons = Enumerable.Range(0, 6).Select(n => new GameObject("credits" + n)).ToArray();
			s.conversionButtons = Enumerable.Range(0, 11).Select(n =>
				Make<ShopScreenItem>("pack" + n, i => { i.nameLabel = Label(); i.priceLabel = Label(); }).gameObject).ToArray();
			s.promoCodeDialog = new GameObject("promoCodeDialog");
			s.promoCodeInput = Make<UIInput>("promoCodeInput", i => { i.label = Label(); i.gameObject.AddComponent<UILocalize>().key = "label_promo_code"; });
			s.rewardsScreen = Make<RewardsScreenUI>("rewards", null, null, false);
		}, active);
	}

	// Pressing the current dialog's left button, the confirm in every dialog these jobs open.
	void Confirm(MessageBox box = null)
	{
		box = box ?? _box;
		// Fails here if the handler opened no dialog, rather than pressing a hidden box.
		Assert.True(box.gameObject.activeSelf);
		box.OnButtonClick(box.leftButton.gameObject);
	}

	[Fact]
	public void ConvertingCashChargesCreditsForTheBoostersAndSavesIt()
	{
		// Built inactive and opened through the lobby, so the fade's end activates it with its
		// window frame.
		ShopScreenUI shop = Shop(false);
		_lobby.ActivateScreen(shop);
		_lobby.OnFadeFinished();
		Frames(3);
		shop.OnConversionPackClick(shop.conversionButtons[(int)ConvertCashRequest.CashConversionPack.BoosterPack2]);
		Confirm();
		Frames(3);
		// BoosterPack2 turns 280 credits into 3 boosters: credits 1000 - 280 = 720 and slot 4 goes
		// from 1 to 4, the rest unchanged.
		int[] cash = { 720, 100, 3, 3, 4 };
		Assert.Equal(cash, Account.cash);
		Assert.Equal(cash, Saved().cash);
		// The frame prints the amount with a leading space.
		Assert.Equal(" 4", shop.GetFrameInstance().cashLabels[4].text);
		Assert.False(_box.gameObject.activeSelf);
		NoExceptions();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BuyingCreditsGrantsThePackOnlyWhenTheStoreReportsItPaid(bool paid)
	{
		// The billing stand-in answers unpaid; only this test's own handler makes the store pay.
		var purchase = new OnePF.Purchase { OriginalJson = "{}", Signature = "s" };
		if (paid)
			OnePF.OpenIAB.store = sku => { purchase.Sku = sku; return purchase; };
		ShopScreenUI shop = Shop();
		shop.OnCreditsClick(shop.creditsButtons[(int)PurchaseCashRequest.CashPack.Pack2]);
		Frames(3);
		OnePF.OpenIAB.store = null;
		// A granted purchase is consumed at the store.
		Assert.DoesNotContain(purchase, OnePF.OpenIAB.owned);
		// Pack2 adds 1200 credits, 1000 + 1200 = 2200. When unpaid nothing changes, nothing is
		// saved and the box shows the failure.
		int[] cash = { paid ? 2200 : 1000, 100, 3, 3, 1 };
		Assert.Equal(cash, Account.cash);
		Assert.Equal(paid ? cash : null, Saved()?.cash);
		Assert.Equal(!paid, _box.gameObject.activeSelf);
		NoExceptions();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheStarterPackGrantsTheCreditsItsOfferShowsOnlyWhenTheStoreReportsItPaid(bool paid)
	{
		var pack = _lobby.screenStarterPack = Screen<StarterPackScreenUI>(s =>
		{
			s.Timer = Make<UITimer>("timer", t => t.label = Label(), new GameObject("timerRoot").transform);
			s.CreditsLabel = Label();
			s.ActualPriceLabel = Label();
		}, false);
		// The suggestion response fills the price and credit labels. The price shown is "$0.99".
		pack.OnDataResponse(new SuggestionState { strId = "suggestion.starter.pack", expirationTimeSec = 60 }, false);
		Assert.Equal("$0.99", pack.ActualPriceLabel.text);
		if (paid)
			OnePF.OpenIAB.store = sku => new OnePF.Purchase { Sku = sku, OriginalJson = "{}", Signature = "s" };
		pack.OnBuyButtonClick();
		Frames(3);
		OnePF.OpenIAB.store = null;
		// The credits added are whatever the offer's label shows, parsed back to an int.
		int[] cash = { paid ? 1000 + int.Parse(pack.CreditsLabel.text) : 1000, 100, 3, 3, 1 };
		Assert.Equal(cash, Account.cash);
		Assert.Equal(paid ? cash : null, Saved()?.cash);
		Assert.Equal(!paid, _box.gameObject.activeSelf);
		NoExceptions();
	}

	[Theory]
	[InlineData("short")]
	[InlineData("abcd1234")]
	public void APromoCodeOfEightCharactersGrantsTheFixedRewardAndSavesIt(string code)
	{
		// "short" has 5 characters and is rejected before any reward. "abcd1234" has exactly 8 and
		// passes.
		bool valid = code.Length >= 8;
		ShopScreenUI shop = Shop();
		shop.promoCodeInput.value = code;
		shop.OnPromoCodeSubmitClick();
		Frames(3);
		// The reward adds 500 credits, 100 to slot 1, 2 to slot 2 and 1 to slot 3, plus one card
		// 5620.
		int[] cash = valid ? new[] { 1500, 200, 5, 4, 1 } : new[] { 1000, 100, 3, 3, 1 };
		Assert.Equal(cash, Account.cash);
		Assert.Equal(valid ? 1 : 0, Account.cardsOwned.ContainsKey(5620) ? Account.cardsOwned[5620].count : 0);
		Assert.Equal(valid ? cash : null, Saved()?.cash);
		// A valid code opens the rewards screen; a rejected one shows the message box instead.
		Assert.Equal(valid, shop.rewardsScreen.gameObject.activeSelf);
		Assert.Equal(!valid, _box.gameObject.activeSelf);
		NoExceptions();
	}

	// Mate2's row on the squad screen, level 3 with 2.5 hours of rest left.
	SquadScreenMateUI RestingMate2()
	{
		AccountData.MateConfig mate = Account.GetMateData(AccountData.Mate.Mate2);
		mate.level = 3;
		// Times are in milliseconds: 150 × 60000 is 2.5 hours from now.
		mate.timeWhenRested = GameUtils.CurrentTime() + 150 * 60000L;
		var row = Make<SquadScreenMateUI>("mate2", m =>
		{
			m.mateNameLabel = Label("mate_name_1");
			m.mateLevelLabel = Label();
			m.restTimePanel = new GameObject("restTime");
			m.restTimeLabel = Label();
			m.restTimeIcon = Make<UISprite>("restIcon");
			m.armorLock = Make<ObjectReference>("armorLock", r => r.prefab = Make<ArmorLockUI>("lock", null, null, false).gameObject);
		});
		// Setup reads the mate's level and rest time, so the rest panel is shown.
		row.Setup(null, AccountData.Mate.Mate2);
		return row;
	}

	[Fact]
	public void FinishingAMatesRestClearsItsTimerAndChargesCreditsPerStartedHourAndLevel()
	{
		AccountData.MateConfig mate = Account.GetMateData(AccountData.Mate.Mate2);
		SquadScreenMateUI row = RestingMate2();
		row.OnFinishClick();
		Confirm();
		Frames(3);
		// 2.5 hours left start 3 hours, times level 3.
		Assert.Equal(991, Account.cash[0]);
		Assert.Equal(0, mate.timeWhenRested);
		AccountData saved = Saved();
		Assert.Equal(991, saved.cash[0]);
		Assert.Equal(0, saved.GetMateData(AccountData.Mate.Mate2).timeWhenRested);
		Assert.False(row.restTimePanel.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void ShortOfCreditsAMatesRestOffersTheStoresPackWhoseUnpaidPurchaseChargesAndGrantsNothing()
	{
		// Five credits against a price of 9 leaves 4 short, the amount named in the offer.
		Account.cash[0] = 5;
		SquadScreenMateUI row = RestingMate2();
		row.OnFinishClick();
		Confirm();
		Assert.Equal("Not enough: ¾ 4. Buy ¾ 500 for $0.99?", _box.textLabel.text);
		// The second confirm accepts the offer. With no store handler set, the purchase comes back
		// unpaid, so no credits arrive, the rest is not finished and nothing is saved.
		Confirm();
		Frames(3);
		Assert.Equal("Purchase failed: Payment was not made", _box.textLabel.text);
		Assert.Equal(new[] { 5, 100, 3, 3, 1 }, Account.cash);
		Assert.NotEqual(0, Account.GetMateData(AccountData.Mate.Mate2).timeWhenRested);
		Assert.Null(Saved());
		Assert.True(row.restTimePanel.activeSelf);
		NoExceptions();
	}

	static UpgradeContainerUI UpgradeSlot()
	{
		// Both slot buttons come from one inactive prefab with no sprites.
		var button = Make<UpgradeButtonUI>("upgradeButton", b => b.sprites = new UISprite[0], null, false);
		return Make<UpgradeContainerUI>("slot0", c =>
		{
			c.slot1 = Make<ButtonReference>("slot1", r => r.buttonPrefab = button, c);
			c.slot2 = Make<ButtonReference>("slot2", r => r.buttonPrefab = button, c);
			c.labelLevelRequirement = Label();
		});
	}

	// Unity gives unset serialized arrays and lists as empty ones.
	static CardUI Card(string name)
	{
		return Make<CardUI>(name, c =>
		{
			c.actionTypes = new List<CardUI.ActionTypeUI>();
			c.armorTypes = new UISprite[0];
			c.levelIcons = c.levelDisabledIcons = new GameObject[0];
			c.descriptionTypeDamage = c.descriptionTypeDamageAndText = new UILabel[0];
			c.descriptionHints = new CardHintUI[0];
		});
	}

	// The squad screen opens this for a mate (SquadScreenUI.OnMateUpgradesClick).
	static SquadUpgradeScreenUI MateUpgrades(AccountData.Mate mate)
	{
		// The models manager's spawner has no units to spawn, so the upgrade screen can show a
		// mate without loading any models.
		Make<CharactersModelsManager>("models", m => m.playerSpawnerPrefab = Make<Spawner>("spawner", s => s.spawnUnits = new Spawner.SpawnUnit[0], null, false));
		var screen = Screen<SquadUpgradeScreenUI>(s =>
		{
			s.charactersCamera = new GameObject("charactersCamera");
			s.backDecorations = new GameObject("backDecorations");
			s.mateNameLabel = Label("mate_name_0");
			s.levelUpButton = Make<GameButtonUI>("levelUp");
			s.cardsHolder = new GameObject("cardsHolder");
			s.firstCard = Card("firstCard");
			s.secondCard = Card("secondCard");
			s.cardsNumLabel = Label();
			s.upgradeStatsRoot = new GameObject("stats");
			s.currentHP = Label();
			s.levelUpHP = Label();
			s.upgradeSlots = new[] { UpgradeSlot() };
			s.infoImage = Make<UISprite>("infoImage");
			s.infoHeader = Label("upgrade_name_0");
			s.infoText = Label("upgrade_text_0");
			s.infoWhenNoUpgrade = new GameObject("noUpgrade");
			s.unitLevelLabel = Label();
		});
		// Setup chooses which mate the screen shows. It is called only after the screen has woken.
		screen.Setup(mate);
		return screen;
	}

	[Fact]
	public void LevellingUpAMateChargesByLevelAndLeavesItsUpgradeSlotLocked()
	{
		SquadUpgradeScreenUI screen = MateUpgrades(AccountData.Mate.Mate1);
		screen.OnLevelUpClick();
		Confirm();
		// Three frames let the charge and the save complete before the account is read.
		Frames(3);
		// Level 1 costs 50 credits; no upgrade comes with level 2, whose slot is unlocked for its own price.
		foreach (AccountData account in new[] { Account, Saved() })
		{
			// Mate1 goes from level 1 to level 2, paying 1000 - 50 = 950.
			Assert.Equal(2, account.GetMateData(AccountData.Mate.Mate1).level);
			Assert.Equal(950, account.cash[0]);
			Assert.Empty(account.upgrades);
		}
		NoExceptions();
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void AnUpgradeSlotUnlocksFromTheMatesSlotLevelAndTheChoiceIsSavedOnBack(int mateLevel)
	{
		// Level 1 is below the slot's level 2, so unlocking shows the popup "Needs level 2." and
		// opens no dialog to confirm.
		bool suitable = mateLevel >= 2;
		Account.GetMateData(AccountData.Mate.Mate1).level = mateLevel;
		SquadUpgradeScreenUI screen = MateUpgrades(AccountData.Mate.Mate1);
		UpgradeContainerUI slot = screen.upgradeSlots[0];
		screen.OnUnlockSlot(slot);
		if (suitable)
			Confirm();
		// Mate1's slot 0 offers upgrades 9 and 10 (cards 1010 and 1020); unlocking takes 9, choosing the second swaps it for 10.
		screen.OnSelectSlot(slot, false);
		// The second card is 1020 at either level. Only the unlock decides whether upgrade 10 is
		// kept on back.
		Assert.Equal(1020, screen.secondCard.GetCard().id);
		screen.OnBackClick();
		Frames(3);
		Assert.Equal(suitable ? new[] { 10 } : new int[0], Account.upgrades);
		// The unlock costs 100 (1000 - 100 = 900). A refused unlock charges nothing.
		Assert.Equal(suitable ? 900 : 1000, Account.cash[0]);
		Assert.Equal(suitable ? new[] { 10 } : null, Saved()?.upgrades);
		// When the unlock succeeds, the popup is never filled and its text stays empty.
		Assert.Equal(suitable ? "" : "Needs level 2.", _lobby.popupMessage.textLabel.text);
		Assert.Equal(!suitable, _lobby.popupMessage.gameObject.activeSelf);
		NoExceptions();
	}

	// The armoury's hub opens these for the hero, as the scene holds them: inactive, with two tiers each.
	static T HeroUpgrades<T>() where T : UpgradeScreenUI
	{
		return Make<T>(typeof(T).Name, s =>
		{
			s.upgradeSlots = new[] { UpgradeSlot(), UpgradeSlot() };
			s.infoImage = Make<UISprite>("infoImage");
			s.infoHeader = Label("upgrade_name_0");
			s.infoText = Label("upgrade_text_0");
			s.infoWhenNoUpgrade = new GameObject("noUpgrade");
			s.unitLevelLabel = Label();
		}, null, false);
	}

	[Fact]
	public void TheHerosGeneAndArmourScreensUnlockATierAndKeepTheChosenUpgrade()
	{
		var gene = HeroUpgrades<GeneUpgradeScreenUI>();
		var armour = HeroUpgrades<ArmorUpgradeScreenUI>();
		var hub = Screen<UpgradesAndBonusesScreenUI>(h => { h.geneUpgradeScreen = gene; h.armorUpgradeScreen = armour; });
		// Each pair holds the hub's open handler and the screen it opens. Both are driven through
		// the same unlock, select and back sequence.
		foreach (var (open, screen) in new (Action, UpgradeScreenUI)[] { (hub.OnOpenGeneUpgrade, gene), (hub.OnOpenArmorUpgrade, armour) })
		{
			open();
			// Ending the fade activates the screen that was just opened. The second call, after
			// back, returns to the hub.
			_lobby.OnFadeFinished();
			screen.OnUnlockSlot(screen.upgradeSlots[0]);
			Confirm();
			screen.OnSelectSlot(screen.upgradeSlots[0], false);
			screen.OnBackClick();
			_lobby.OnFadeFinished();
		}
		Frames(3);
		// Tier 0 offers upgrades 1 and 2 for the genes, 3 and 4 for the selected power armour; each unlock costs 100.
		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.Equal(new[] { 2, 4 }, account.upgrades);
			// Two tier unlocks at 100 each: 1000 - 200 = 800.
			Assert.Equal(800, account.cash[0]);
		}
		NoExceptions();
	}

	[Fact]
	public void UnlockingTheScoutChargesItsPriceAndGivesItTheFreeDeck()
	{
		// With its deck cleared, the Scout counts as locked.
		Account.decks[(int)AccountData.ArmorType.Scout] = null;
		_lobby.unlockScoutDialog = Box("unlockScout");
		var tile = Make<DeckUI>("scoutDeck", d =>
		{
			d.deckName = Label("deck_name_0");
			d.icons = new[] { new GameObject("i0"), new GameObject("i1"), new GameObject("i2") };
			d.armorLock = Make<ObjectReference>("armorLock", r => r.prefab = Make<ArmorLockUI>("lock", null, null, false).gameObject);
		});
		tile.Prepare(null, AccountData.ArmorType.Scout);
		tile.OnClick();
		Confirm(_lobby.unlockScoutDialog);
		// Forty frames give the unlock, the deck grant and the save time to finish before
		// checking.
		Frames(40);
		foreach (AccountData account in new[] { Account, Saved() })
		{
			// The Scout costs 500 credits and comes with a 12-card deck holding four copies of
			// card 5610.
			Assert.Equal(500, account.cash[0]);
			Assert.Equal(12, account.GetDeck(AccountData.ArmorType.Scout).GetCardsCount());
			Assert.Equal(4, account.cardsOwned[5610].count);
		}
		// The tile's lock overlay hides once the armour is unlocked.
		Assert.False(tile.armorLock.instance.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void FinishingTheCraftTutorialMarksItInTheAccountPrefsAndSavesThem()
	{
		var enter = new GameObject("enterCraft");
		var blocker = new GameObject("blocker");
		blocker.SetActive(false);
		var craft = Make<CraftScreen>("craftScreen", c =>
		{
			// Only its visibility, craft button and blocker are read by the tutorial.
			c.enabled = false;
			c.craftButton = Make<GameButtonUI>("craftButton");
			c.controlsBlocker = blocker;
		}, null, false);
		var tutorial = Make<CraftTutorial>("craftTutorial", t => { t.enterCraftScreenButton = enter; t.craftScreen = craft; });
		var manager = Make<TutorialManager>("tutorials", m =>
		{
			m.hintWindow = Make<HintUI>("hint", h => { h.label = Label(); h.closeCollider = Make<BoxCollider>("close", null, h); });
			m.sequences.Add(new TutorialManager.TutorialSequence { tutorialIndex = TutorialManager.TutorialSequence.TutorialIndex.Tutorial3, tutorials = { tutorial } });
		});
		// Two frames let the manager start the Tutorial3 sequence and show its first step.
		Frames(2);
		// Part 1: open the craft screen, press craft, close the last hint.
		UICamera.Notify(enter, "OnClick", null);
		// The craft screen is shown directly, with its component disabled, as the tutorial reads
		// only its visibility.
		craft.gameObject.SetActive(true);
		Frames(1);
		UICamera.Notify(craft.craftButton.gameObject, "OnClick", null);
		Frames(1);
		UICamera.Notify(manager.hintWindow.closeCollider.gameObject, "OnClick", null);
		Frames(2);
		Assert.True(tutorial.IsEnded);
		// Completion shows in the live prefs and, through Saved(), in the stored account.
		Assert.True(Utils.IsTutorialCompleted(3));
		Assert.True(GameUtils.IsTutorialCompleted(Saved(), 3));
		// Once the tutorial ends, the generic UI handler is cleared again.
		Assert.Null(UICamera.genericEventHandler);
		NoExceptions();
	}

	// The rules those jobs rest on.

	[Theory]
	[InlineData(0, 100, true, null)]
	[InlineData(0, 1500, false, "Not enough: ")]
	[InlineData(3, 5, false, "Buy 1 craft rune for ")]
	[InlineData(1, 500, false, null)]
	public void TooLittleCashRunsNothingAndOffersOnlyWhatTheShortCurrencyCanBeBoughtWith(int slot, int amount, bool runs, string offer)
	{
		// Exactly one currency slot is priced. The account holds {1000, 100, 3, 3, 1}.
		int[] price = new int[OperationsCalculator.CASH_SIZE];
		price[slot] = amount;
		// The credits offer names the price that the store lists.
		bool ran = false;
		// Whatever the outcome, CheckEnoughCash only checks or offers, so cash stays unchanged.
		// The action runs only when the price is covered, as in the first row. Slot 1 short by 400
		// gets neither the action nor an offer.
		CreditsUtil.CheckEnoughCash(price, () => ran = true);
		Assert.Equal(runs, ran);
		Assert.Equal(offer != null, _box.gameObject.activeSelf);
		if (offer != null)
			Assert.StartsWith(offer, _box.textLabel.text);
		Assert.Equal(new[] { 1000, 100, 3, 3, 1 }, Account.cash);
	}

	[Theory]
	[InlineData(1400, PurchaseCashRequest.CashPack.Pack1, 500)]
	[InlineData(1600, PurchaseCashRequest.CashPack.Pack2, 1200)]
	[InlineData(30000, PurchaseCashRequest.CashPack.Pack1, 500)]
	public void ShortOfCreditsTheOfferBuysTheFirstPackThatCoversTheShortfallThenGoesOn(int price, PurchaseCashRequest.CashPack pack, int credits)
	{
		var bought = new List<string>();
		// This handler records each product bought and returns a purchase for it.
		OnePF.OpenIAB.store = sku => { bought.Add(sku); return new OnePF.Purchase { Sku = sku }; };
		bool ran = false;
		// The shortfall is the price minus 1000: 400 is covered by Pack1 (500), 600 needs Pack2
		// (1200), and 29000 exceeds both, so Pack1 is still bought.
		CreditsUtil.CheckEnoughCash(OperationsCalculator.CreateCashArray(price), () => ran = true);
		Confirm();
		Frames(3);
		OnePF.OpenIAB.store = null;
		Assert.Equal(new[] { InappsDB.Get(PurchaseCashRequest.GetProduct(pack)).productId }, bought);
		// Checking does not charge, so credits only grow by the pack bought. The action runs after
		// the purchase even when 1500 is still below 30000.
		Assert.Equal(1000 + credits, Account.cash[0]);
		Assert.Equal(1000 + credits, Saved().cash[0]);
		Assert.True(ran);
	}

	[Theory]
	[InlineData("armour")]
	[InlineData("slot")]
	[InlineData("maxLevel")]
	public void AccountRulesRefuseWhatTheAccountCannotPayOrAlreadyHas(string rule)
	{
		AccountData account = Account;
		account.decks[(int)AccountData.ArmorType.Scout] = null;
		// Level 10 is the max level, so the level-up is refused. The 50 credits set for the other
		// rules are below the Scout's 500 and the slot's 100.
		account.GetMateData(AccountData.Mate.Mate1).level = 10;
		if (rule != "maxLevel")
			account.cash[0] = 50;
		Action act = rule == "armour" ? () => AccountUtils.UnlockArmor(account, AccountData.ArmorType.Scout)
			: rule == "slot" ? () => AccountUtils.UnlockUpgradeSlot(account, UpgradeData.TargetType.Mate1, 0, 9)
			: (Action)(() => AccountUtils.LevelUpMate(account, AccountData.Mate.Mate1, 9));
		// Every rule throws, and the checks below confirm none of them changed the account part.
		Assert.ThrowsAny<Exception>(act);
		Assert.False(account.IsArmorUnlocked(AccountData.ArmorType.Scout));
		Assert.Empty(account.upgrades);
		Assert.Equal(10, account.GetMateData(AccountData.Mate.Mate1).level);
		// A mate at max level is refused before it is charged.
		if (rule == "maxLevel")
			Assert.Equal(1000, account.cash[0]);
	}

	[Theory]
	[InlineData(4, 240)]
	[InlineData(5, 600)]
	public void AfterAMissionTheSelectedMatesRestLongerPerLevelFromTheCoefficientLevelOn(int level, int seconds)
	{
		// The rest time grows with the mate's level: 240 s at level 4, 600 s at level 5.
		Account.GetMateData(AccountData.PlayerUnits.Mate1).level = level;
		long before = GameUtils.CurrentTime();
		AccountUtils.RetireMates(Account);
		// The range allows up to one second between reading the clock and retiring.
		Assert.InRange(Account.GetMateData(AccountData.PlayerUnits.Mate1).timeWhenRested - before, seconds * 1000L, seconds * 1000L + 1000);
		// Mate3 is not resting, so its rest time stays 0.
		Assert.Equal(0, Account.GetMateData(AccountData.PlayerUnits.Mate3).timeWhenRested);
	}
}
