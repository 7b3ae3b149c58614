/*
 * Drives the lobby and battle tutorials through test scenes. Each test builds the screens a
 * tutorial needs, registers the tutorial in a TutorialManager under a sequence index, and then
 * plays the player's part with Click. Click reads the object that UICamera.fixedInputHandler
 * points to, checks it against the expected one, sends it OnClick and runs the button's own
 * handler before frames pass. Each test ends by checking that the tutorial ended and that its
 * index reads as completed on both the live Account and the Saved() copy. It also checks that the
 * account changed as the tutorial requires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroVan.GameData;
using UnityEngine;
using Xunit;
using static LobbyTestsA;

// The lobby tutorials and the battle's effort tutorial, each run by a TutorialManager and advanced by the player's clicks on what it highlights.
public class TutorialTests : OfflineLobbyTest
{
	/// <summary>
	/// UICamera's handlers are static, so without this reset a highlight left by an earlier test
	/// would be what this test's first Click reads.
	/// </summary>
	public TutorialTests()
	{
		UICamera.genericEventHandler = UICamera.fixedInputHandler = null;
	}

	/// <summary>
	/// Creates the manager with a single sequence that holds the given tutorials in order. The
	/// index is cast to the TutorialIndex enum and is the same number each test later passes to
	/// GameUtils.IsTutorialCompleted.
	/// </summary>
	static TutorialManager Manager(int index, params AbstractTutorial[] tutorials)
	{
		var manager = Make<TutorialManager>(null, "tutorials", true);
		manager.sequences.Add(new TutorialManager.TutorialSequence { tutorialIndex = (TutorialManager.TutorialSequence.TutorialIndex)index, tutorials = tutorials.ToList() });
		return manager;
	}

	// The player clicks what the tutorial highlights (under it, or it itself); the scene's button then runs its handler.
	static void Click(Component expected, Action handler = null)
	{
		Click(expected.gameObject, handler);
	}

	static void Click(GameObject expected, Action handler = null)
	{
		// The tutorial puts the object it wants clicked in fixedInputHandler; null here means no
		// step is waiting for a click, and the test fails.
		GameObject target = UICamera.fixedInputHandler;
		Assert.NotNull(target);
		Assert.True(target == expected || target.transform.IsChildOf(expected.transform), target.name + " is highlighted, not " + expected.name);
		// The notification goes to target rather than to expected, so a highlighted child gets the
		// click just as it would on screen.
		UICamera.Notify(target, "OnClick", null);
		if (handler != null)
			handler();
		// Fifteen frames give the tutorial time to move to its next step, so the next Click reads
		// the new highlight.
		Frames(15);
	}

	[Fact]
	public void TheDeckEditorTutorialSwapsTheCardsThroughTheDeckScreensAndMarksItsEnd()
	{
		LobbyUI ui = Lobby();
		DeckCardsEditorUI editor = Make<DeckCardsEditorUI>(ui.switchableScreens);
		editor.sortOptions = new[] { Make<ButtonReference>(editor.transform, "All", true) };
		DecksScreenUI decks = Make<DecksScreenUI>(ui.switchableScreens);
		decks.deckCardsEditor = editor;
		// One deck tile per armour type, each with one icon per armour type, so the
		// ArmorType.Scout index below always finds a tile.
		decks.decks = Many<DeckUI>(decks, AccountData.ARMORS_COUNT);
		foreach (DeckUI tile in decks.decks)
		{
			tile.icons = Enumerable.Range(0, AccountData.ARMORS_COUNT).Select(n => new GameObject("icon")).ToArray();
			tile.armorLock.prefab.AddComponent<ArmorLockUI>();
		}
		ui.screenDeckEditor = decks;
		var enter = new GameObject("enterDecks");
		// The enter button starts inactive, and the tutorial must not start until it is shown,
		// which the check after two frames confirms.
		enter.SetActive(false);
		var tutorial = new GameObject("deckTutorial").AddComponent<DeckEditorTutorial>();
		tutorial.enterScreenButton = enter;
		tutorial.firstScreen = decks;
		tutorial.screen = editor;
		// The highlighted deck is the Scout tile, the same deck whose cards are checked at the
		// end.
		tutorial.deckButton = decks.decks[(int)AccountData.ArmorType.Scout].gameObject;
		// The tutorial is set to swap one copy of 1001 out of the deck and one copy of 1020 in.
		tutorial.cardToAddId = 1020;
		tutorial.cardToRemoveId = 1001;
		TutorialManager manager = Manager(5, tutorial);
		Frames(2);
		Assert.False(tutorial.IsStarted);
		enter.SetActive(true);
		Frames(1);
		// A click beside the highlighted button is ignored.
		UICamera.Notify(decks.gameObject, "OnClick", null);

		// Each step clicks what the tutorial highlights, in this order: the enter button, the hint
		// close, the deck tile, the hint close, the deck's 1001 card, the first card group, the
		// 1020 card, then back twice. A step out of order fails Click's highlight check.
		Click(enter, () => { ui.OnDeckScreenClick(); ui.OnFadeFinished(); });
		Click(manager.hintWindow.closeCollider);
		Click(tutorial.deckButton, ui.OnFadeFinished);
		Click(manager.hintWindow.closeCollider);
		Click(editor.GetDeckCard(1001), editor.GetDeckCard(1001).OnCardClick);
		Click(editor.cardsTable.GetCardLevelContainers()[0], () => editor.cardsTable.GetCardLevelContainers()[0].SendMessage("OnContainerClick"));
		// Containers without a card are skipped before the id test, so GetCard().id is never read
		// on null.
		CardContainer card = editor.cardsTable.GetSelectedCardContainers().First(c => c.GetCard() != null && c.GetCard().id == 1020);
		Click(card, card.OnCardClick);
		Click(editor.GetFrameInstance().leftButton, editor.OnBackClick);
		Click(decks.GetFrameInstance().leftButton, () => { decks.OnBackClick(); ui.OnFadeFinished(); });

		Assert.True(tutorial.IsEnded);
		// Both the live Account and the one Saved() returns must show the swap, so the change
		// reached what Saved() reads and is not only in memory.
		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.True(GameUtils.IsTutorialCompleted(account, 5));
			Assert.Equal(3, account.GetDeck(AccountData.ArmorType.Scout).cards.First(c => c.cardId == 1001).count);
			Assert.Equal(1, account.GetDeck(AccountData.ArmorType.Scout).cards.First(c => c.cardId == 1020).count);
		}
		// A null genericEventHandler shows that the tutorial released its hold on input when it
		// ended.
		Assert.Null(UICamera.genericEventHandler);
		NoExceptions();
	}

	/// <summary>
	/// Returns 0 when cardsOwned has no entry for the id, so the checks below still work after
	/// every copy of a card is used up.
	/// </summary>
	static int Owned(AccountData account, int cardId) => account.cardsOwned.TryGetValue(cardId, out var card) ? card.count : 0;

	// Disassemble: mode, group, card, a disassemble per copy shown, confirm, back. Evolve: group, card, evolve, confirm, back.
	[Theory]
	[InlineData(DisassembleEvolveTutorial.TutorialPart.Disassemble, 5620, 2, 40)]
	[InlineData(DisassembleEvolveTutorial.TutorialPart.Evolve, 1010, 2, 0)]
	public void TheDisassembleAndEvolveTutorialsLeadThroughTheCardsScreenAndMarkTheirEnd(DisassembleEvolveTutorial.TutorialPart part, int cardId, int added, int partsPaid)
	{
		bool disassemble = part == DisassembleEvolveTutorial.TutorialPart.Disassemble;
		LobbyUI ui = Lobby();
		// Two copies are added first so the tutorial has copies to consume: either both are
		// disassembled or the pair is evolved into one card of the next id.
		AccountUtils.AddAccountCard(Account, cardId, added);
		// owned and parts are read after the copies are added, so the closing checks measure only
		// what the tutorial did; cash[1] is the balance the parts check compares.
		int owned = Owned(Account, cardId), parts = Account.cash[1];
		CardsScreenUI screen = Make<CardsScreenUI>(ui.switchableScreens);
		screen.disassembleEffectPrefab.AddComponent<MessageSender>();
		screen.upgradePanel.AddComponent<Animation>();
		ui.screenCards = screen;
		var tutorial = new GameObject("cardsTutorial").AddComponent<DisassembleEvolveTutorial>();
		tutorial.tutorialPart = part;
		tutorial.enterScreenButton = new GameObject("enterCards");
		tutorial.screen = screen;
		tutorial.evolveButton = new GameObject("evolve");
		tutorial.cardId = cardId;
		Manager(6, tutorial);
		Frames(2);

		Click(tutorial.enterScreenButton, () => { ui.OnCardsScreenClick(); ui.OnFadeFinished(); });
		if (disassemble)
			Click(screen.disassembleModeButton, () => screen.OnModeClick(screen.disassembleModeButton.gameObject));
		CardLevelsContainer group = screen.cardsTable.GetCardLevelContainers()[0];
		Click(group, () => group.SendMessage("OnContainerClick"));
		CardContainer card = screen.cardsTable.GetSelectedCardContainers()[0];
		Click(card, card.OnCardClick);
		// Runs added times, and only in disassemble mode. With added 2 there are two disassemble
		// clicks, each also calling the decrease and reward-flash steps directly.
		for (int n = 0; disassemble && n < added; n++)
			Click(screen.disassembleButton, () => { screen.OnDisassembleClick(); screen.DisassembleDecreaseCardsCount(); screen.DisassembleShowRewardFlash(); });
		if (!disassemble)
			Click(tutorial.evolveButton, () => { screen.OnUpgradeClick(); screen.OnHideUpgradeSourceCards(); });
		// Two back clicks; only the second also finishes the lobby fade.
		Click(screen.GetFrameInstance().leftButton, screen.OnBackClick);
		Click(screen.GetFrameInstance().leftButton, () => { screen.OnBackClick(); ui.OnFadeFinished(); });

		Assert.True(tutorial.IsEnded);
		foreach (AccountData account in new[] { Account, Saved() })
		{
			Assert.True(GameUtils.IsTutorialCompleted(account, 6));
			Assert.Equal(owned - 2, Owned(account, cardId));
			// cardId + 1 is the next card up: evolving 1010 must leave one 1011 owned, and
			// disassembling 5620 must leave no 5621.
			Assert.Equal(disassemble ? 0 : 1, Owned(account, cardId + 1));
			// partsPaid is the expected parts gain: 40 for disassembling two copies of 5620, and 0
			// for evolving.
			Assert.Equal(parts + partsPaid, account.cash[1]);
		}
		NoExceptions();
	}

	// In a battle: once a foe has spent more effort than a weapon in the current unit's hand costs, the effort
	// tutorial points at that weapon; it starts only on a turn the player controls.
	[Fact]
	public void TheEffortTutorialPointsAtTheCheaperWeaponOnThePlayersTurnAndMarksItsEnd()
	{
		ServerRequest.account = Utils.LoadAccount();
		// The selected armour's deck is ten copies of 1010, so whichever hand card the tutorial
		// picks has that id, as checked below.
		ServerRequest.account.decks[(int)ServerRequest.account.selectedArmor].cards = new List<AccountData.DeckCard> { new AccountData.DeckCard { cardId = 1010, count = 10 } };
		GameLogic.savedGame = null;
		GameLogic game = BattleTests.Start(2);
		// The scene builder's own slips are BattleTests' concern; from here on the log must stay clean.
		_log.GetStringBuilder().Clear();
		var effort = new GameObject("effortTutorial").AddComponent<EffortTutorial>();
		var choose = new GameObject("chooseCardTutorial").AddComponent<ChooseCardTutorial>();
		Manager(7, effort, choose);
		// Runs frames until the choose-card tutorial starts, setting the foes' stats again on
		// every frame. The 3000-frame cap makes a tutorial that never starts fail the checks below
		// instead of hanging the test.
		for (int i = 0; i < 3000 && !choose.IsStarted; i++)
		{
			Frames(1);
			foreach (SelroVan.ServerUnit foe in game.GetLevel().units.Where(u => u.team != 0))
				foe.SetStats(-1, 3, -1, -1);
		}
		// The effort tutorial comes first in the sequence, so it must have ended by the time the
		// next one has started.
		Assert.True(effort.IsEnded);
		Assert.Equal(0, game.GetCurrentUnit().team);
		Assert.Equal(1010, game.GetCurrentUnit().GetHand()[choose.cardIndex].id);

		// cardIndex, already checked against the unit's hand, also picks the UI card that Click
		// expects to see highlighted.
		SmallCardContainer card = game.gameUi.GetCardsUI()[choose.cardIndex];
		Click(card, () => game.gameUi.OnCardClick(card));
		Assert.True(choose.IsEnded);
		Assert.True(GameUtils.IsTutorialCompleted(Account, 7));
		Assert.True(GameUtils.IsTutorialCompleted(Saved(), 7));
		Assert.Null(UICamera.genericEventHandler);
		NoExceptions();
	}
}
