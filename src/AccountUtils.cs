/*
 * Applies changes to a player account: crafting random cards, picking substitute cards for AI,
 * editing decks, moving card counts, granting rewards, and paying for armor, upgrade slots and
 * mate levels. Two lookup tables of card ids are built from CardsDB on the first craft or AI pick
 * and then reused: one keyed by rarity and craft group, one by armor, type, attack range and
 * level. Each mutating operation has an overload without callbacks and one taking optional db
 * delegates. Each delegate runs after the in-memory AccountData change it reports, so a caller can
 * persist the touched rows. Higher-level operations such as UpgradeCard and UnlockArmor are built
 * from the lower-level card and deck helpers.
 */
using System.Collections.Generic;
using System.Linq;

using SelroVan.Events;
using SelroVan.GameData;


public static class AccountUtils {
	/// <summary>
	/// Tag handed to dbModifyAccountCash so the caller knows why cash changed; this class sends
	/// only DisassembleCard, CompleteMission, UnlockArmor, UnlockUpgradeSlot and MateLevelUp.
	/// </summary>
	public enum CashOperationType {
		UpgradeCards,
		DisassembleCard,
		UnlockUpgradeSlot,
		CraftCard,
		Booster,
		CompleteMission,
		ReviveHero,
		UnlockAddon,
		UnlockArmor,
		CashPurchase,
		ConvertCash,
		MateLevelUp,
		FinishMateRest,
		DailyReward,
		PromoCode
	}

	/// <summary>
	/// Selects which CraftChancesDB entry CreateCard rolls against.
	/// </summary>
	public enum CraftLevel {
		Level1,
		Level2,
		Level3,
		Level4,
		Booster
	}

	/// <summary>
	/// Rarity, then craft group, then ids of level 0 cards with a non-negative craft group; filled
	/// by SortCardByRarity.
	/// </summary>
	private static readonly Dictionary<CardData.Rarity, Dictionary<int, List<int>>> _cardsByRarity = new Dictionary<CardData.Rarity, Dictionary<int, List<int>>>();
	/// <summary>
	/// Armor, then card type, then attack range, then level, then card ids; a card appears once
	/// under every armor it is compatible with.
	/// </summary>
	private static readonly Dictionary<AccountData.ArmorType, Dictionary<CardData.Type, Dictionary<WeaponData.AttackRange, Dictionary<int, List<int>>>>> _cardsByArmor =
		new Dictionary<AccountData.ArmorType, Dictionary<CardData.Type, Dictionary<WeaponData.AttackRange, Dictionary<int, List<int>>>>>();


	/// <summary>
	/// Rolls a rarity, then picks one card uniformly from every card of that rarity in the
	/// account's craft groups. Example: groups A with 3 cards and B with 5 give 8 variants; a roll
	/// of 4 skips A (4 &gt;= 3), leaves 1, and returns B[1].
	/// </summary>
	public static int CreateCard(CraftLevel craftLevel, AccountData account, bool disableCommonGroup = false) {
		CheckCardsAreLoaded();

		CraftChanceData craftChanceData = CraftChancesDB.Get(craftLevel);
		int[] craftChanceCalculatedArray = craftChanceData.ToCalculatedArray();

		// The chance array is read as ascending thresholds; the first index whose threshold
		// exceeds the roll is cast to CardData.Rarity, so its order must match the enum.
		int randomChance = GameUtils.Random(1000);

		int i;
		for (i = 0; i < craftChanceCalculatedArray.Length; i++)	{
			if (randomChance < craftChanceCalculatedArray[i]) {
				break;
			}
		}
		// Callers can bar Common results; a Common roll is promoted to Rare instead of rerolled.
		if (disableCommonGroup && i == (int)CardData.Rarity.Common)	{
			i = (int)CardData.Rarity.Rare;
		}

		Dictionary<int, List<int>> cardsByGroups = _cardsByRarity[(CardData.Rarity)i];
		int variants = 0;
		// Groups with no cards of this rarity are logged and skipped in both passes, so the
		// counting pass and the picking pass walk the same lists.
		foreach (int craftGroup in account.craftGroups)	{
			if (cardsByGroups.ContainsKey(craftGroup) == false)	{
				Log.Error("Craft group contains no cards: " + craftGroup + ", rarity: " + (CardData.Rarity)i);
			}
			else {
				variants += cardsByGroups[craftGroup].Count;
			}
		}

		// Walks the groups in the same order as the count, subtracting each group's size until the
		// number falls inside one.
		int number = GameUtils.Random(variants);
		foreach (int craftGroup in account.craftGroups)	{
			if (cardsByGroups.ContainsKey(craftGroup) == false) {
				continue;
			}
			if (number < cardsByGroups[craftGroup].Count) {
				return cardsByGroups[craftGroup][number];
			}
			number -= cardsByGroups[craftGroup].Count;
		}
		// Reached only when the walk finds no group for the number.
		throw new System.Exception("Something went wrong while crafting card.");
	}

	/// <summary>
	/// Returns a random card that shares armor, type, attack range and level with the given card. A
	/// missing key at any level throws inside the try, and the error path returns the card's own
	/// id, as does an out-of-range roll.
	/// </summary>
	public static int GetRandomCardForAi(AccountData.ArmorType armor, CardData card) {
		CheckCardsAreLoaded();

		try	{
			List<int> cardIds = _cardsByArmor[armor][card.type][card.GetAttackRange()][card.level];
			int random = GameUtils.Random(cardIds.Count);

			if (random >= cardIds.Count) {
				return card.id;
			}
			return cardIds[random];
		}
		catch (System.Exception ex) {
			Log.Error(ex);
			return card.id;
		}

	}

	/// <summary>
	/// Builds both indexes once, under a lock on _cardsByRarity, and treats a non-empty
	/// _cardsByRarity as the loaded marker.
	/// </summary>
	private static void CheckCardsAreLoaded() {
		lock (_cardsByRarity)		{
			if (_cardsByRarity.Count > 0) {
				return;
			}

			foreach (CardData card in CardsDB.Iterator()) {
				SortCardByArmor(card);
				SortCardByRarity(card);
			}
		}
	}

	/// <summary>
	/// Only base cards (level 0) with a craft group take part in crafting.
	/// </summary>
	private static void SortCardByRarity(CardData card) {
		if (card.level > 0 || card.craftGroup < 0) {
			return;
		}

		Dictionary<int, List<int>> cardsByGroup;
		if (_cardsByRarity.ContainsKey(card.rarity)) {
			cardsByGroup = _cardsByRarity[card.rarity];
		} else {
			cardsByGroup = new Dictionary<int, List<int>>();
			_cardsByRarity[card.rarity] = cardsByGroup;
		}

		if (!cardsByGroup.ContainsKey(card.craftGroup)) {
			cardsByGroup[card.craftGroup] = new List<int>();
		}
		cardsByGroup[card.craftGroup].Add(card.id);

	}

	/// <summary>
	/// Only cards available to players are indexed; armorCompatibility is indexed by the ArmorType
	/// value, so its order must match that enum.
	/// </summary>
	private static void SortCardByArmor(CardData card) {
		if (!card.IsAvailableToPlayer()) {
			return;
		}

		for (int i = 0; i < card.armorCompatibility.Length; i++) {
			if (card.armorCompatibility[i]) {
				Dictionary<CardData.Type, Dictionary<WeaponData.AttackRange, Dictionary<int, List<int>>>> armorChunk;
				if (_cardsByArmor.ContainsKey((AccountData.ArmorType)i)) {
					armorChunk = _cardsByArmor[(AccountData.ArmorType)i];
				} else {
					armorChunk = new Dictionary<CardData.Type, Dictionary<WeaponData.AttackRange, Dictionary<int, List<int>>>>();
					_cardsByArmor.Add((AccountData.ArmorType)i, armorChunk);
				}

				Dictionary<WeaponData.AttackRange, Dictionary<int, List<int>>> typeChunk;
				if (armorChunk.ContainsKey(card.type)) {
					typeChunk = armorChunk[card.type];
				} else {
					typeChunk = new Dictionary<WeaponData.AttackRange, Dictionary<int, List<int>>>();
					armorChunk.Add(card.type, typeChunk);
				}

				Dictionary<int, List<int>> attackRangeChunk;
				WeaponData.AttackRange attackRange = card.GetAttackRange();
				if (typeChunk.ContainsKey(attackRange)) {
					attackRangeChunk = typeChunk[attackRange];
				} else {
					attackRangeChunk = new Dictionary<int, List<int>>();
					typeChunk.Add(attackRange, attackRangeChunk);
				}

				List<int> levelChunk;
				if (attackRangeChunk.ContainsKey(card.level)) {
					levelChunk = attackRangeChunk[card.level];
				} else {
					levelChunk = new List<int>();
					attackRangeChunk.Add(card.level, levelChunk);
				}

				levelChunk.Add(card.id);
			}
		}
	}

	/// <summary>
	/// Sets the armor's deck to exactly the given cardId-to-count map.
	/// </summary>
	public static void ModifyDeck(AccountData account, AccountData.ArmorType armorType, Dictionary<int, int> deckCards) {
		ModifyDeck(account, armorType, deckCards, null);
	}

	/// <summary>
	/// Reuses the deck's existing rows by position instead of deleting them. Example: a deck with 3
	/// rows and a map with 2 entries rewrites rows 0 and 1 where they differ and sets row 2's count
	/// to 0. A deck with 1 row and a map with 3 entries reuses row 0 and appends 2 new rows.
	/// </summary>
	public static void ModifyDeck(AccountData account, AccountData.ArmorType armorType, Dictionary<int, int> deckCards, System.Action<AccountData.AccountDeck, AccountData.DeckCard[], AccountData.DeckCard[]> dbDeckAddChangeCards) {
		AccountData.AccountDeck deck = account.GetDeck(armorType);

		List<int> newCards = new List<int>(deckCards.Keys);
		List<AccountData.DeckCard> changedCards = new List<AccountData.DeckCard>();

		int i = 0;
		foreach (KeyValuePair<int, int> deckCard in deckCards) {
			if (deck.cards.Count == i) {
				break;
			}
			// Keys consumed by an existing row are dropped from newCards, so only the surplus keys
			// are appended later.
			newCards.Remove(deckCard.Key);
			AccountData.DeckCard deckDbCard = deck.cards[i++];
			if (deckDbCard.cardId == deckCard.Key && deckDbCard.count == deckCard.Value) {
				continue;
			}
			deckDbCard.cardId = deckCard.Key;
			deckDbCard.count = deckCard.Value;
			changedCards.Add(deckDbCard);
		}

		// Rows beyond the new card count are kept with count 0 rather than removed; rows already
		// at 0 are not reported again.
		while (i < deck.cards.Count) {
			AccountData.DeckCard deckDbCard = deck.cards[i++];
			if (deckDbCard.count == 0) {
				continue;
			}
			deckDbCard.count = 0;
			changedCards.Add(deckDbCard);
		}

		// removedCards holds every rewritten or zeroed row; changedCards is then reused to collect
		// only the appended rows.
		AccountData.DeckCard[] removedCards = changedCards.ToArray();
		changedCards.Clear();
		foreach (int newCard in newCards) {
			AccountData.DeckCard deckCard = new AccountData.DeckCard {cardId = newCard, count = deckCards[newCard]};
			deck.cards.Add(deckCard);
			changedCards.Add(deckCard);
		}


		// Callback order is (deck, appended rows, rewritten or zeroed rows), and it is skipped
		// when nothing changed.
		if (dbDeckAddChangeCards != null && (removedCards.Length > 0 || changedCards.Count > 0)) {
			dbDeckAddChangeCards(deck, changedCards.ToArray(), removedCards);
		}
	}

	public static void UpgradeCard(AccountData account, int cardId, int upgradesCount) {
		UpgradeCard(account, cardId, upgradesCount, null, null, null);
	}

	/// <summary>
	/// Each upgrade consumes two copies and yields one copy of the card's greaterCardId. Example:
	/// upgradesCount 3 removes 6 copies and adds 3 greater cards. RemoveAccountCards throws before
	/// changing anything when too few copies are free.
	/// </summary>
	public static void UpgradeCard(
		AccountData account, int cardId, int upgradesCount,
		System.Action<AccountData.AccountCard> dbModifyAccountCard,
		System.Action<AccountData.AccountCard> dbAddAccountCard,
		System.Action<CashOperationType> dbModifyAccountCash) {

		RemoveAccountCards(account, cardId, 2*upgradesCount, dbModifyAccountCard);
		
		CardData card = CardsDB.Get(cardId);
		AddAccountCard(account, card.greaterCardId, upgradesCount, dbModifyAccountCard, dbAddAccountCard);
	}

	public static void DissasembleCard(AccountData account, int cardId, int cardsCount) {
		DissasembleCard(account, cardId, cardsCount, null, null);
	}

	/// <summary>
	/// Cards are removed before the reward is computed and added, so a failed removal grants no
	/// cash.
	/// </summary>
	public static void DissasembleCard(
		AccountData account, int cardId, int cardsCount,
		System.Action<AccountData.AccountCard> dbModifyAccountCard,
		System.Action<CashOperationType> dbModifyAccountCash) {
		
		RemoveAccountCards(account, cardId, cardsCount, dbModifyAccountCard);

		int[] prices = OperationsCalculator.GetDisassembleReward(cardId, cardsCount);
		account.AddCash(prices);

		if (dbModifyAccountCash != null) {
			dbModifyAccountCash(CashOperationType.DisassembleCard);
		}
	}

	public static void RemoveAccountCards(AccountData account, int cardId, int count) {
		RemoveAccountCards(account, cardId, count, null);
	}

	/// <summary>
	/// The card must already be owned, and copies used in decks cannot be removed. Example: 5 owned
	/// with 3 in decks allows removing 2; removing 3 leaves 2 &lt; 3 and throws.
	/// </summary>
	public static void RemoveAccountCards(AccountData account, int cardId, int count, System.Action<AccountData.AccountCard> dbModifyAccountCard) {
		AccountData.AccountCard accountCard = account.cardsOwned[cardId];
		if (accountCard.count - count < account.HowManyCardsUsed(cardId)) {
			throw new System.Exception("Not enough unused cards!");
		}

		accountCard.count -= count;
		if (dbModifyAccountCard != null) {
			dbModifyAccountCard(accountCard);
		}
	}

	public static void ApplyUpgrades(AccountData account, int[] upgradesIds) {
		ApplyUpgrades(account, upgradesIds, null);
	}

	/// <summary>
	/// Swaps each requested upgrade into its slot, replacing the upgrade currently there. The
	/// callback gets a map of old id to new id; upgrades already in place are not included.
	/// </summary>
	public static void ApplyUpgrades(AccountData account, int[] upgradesIds, System.Action<Dictionary<int, int>> dbReplaceUpgrades) {
		Dictionary<int, int> replacedUpgrades = new Dictionary<int, int>();
		foreach (int upgradeId in upgradesIds)	{
			UpgradeData upgrade = UpgradesDB.Get(upgradeId);
			int currentUpgradeId = account.GetSlotUpgrade( upgrade );
			if (currentUpgradeId == upgradeId)	{
				continue;
			}
			// -1 means the slot has no upgrade yet; it must be unlocked first through
			// UnlockUpgradeSlot or LevelUpMate, which append the slot's first upgrade.
			// Replacements made before the throw stay applied, and the callback is not called.
			if (currentUpgradeId == -1)	{
				throw new System.Exception("Upgrade slot not initialized(no current upgrade)! type=" + upgrade.targetType + ", index=" + upgrade.slotIndex);
			}
			// Replaced in place so the upgrade list keeps its order and length.
			account.upgrades[account.upgrades.IndexOf(currentUpgradeId)] = upgradeId;
			replacedUpgrades[currentUpgradeId] = upgradeId;
		}

		if (dbReplaceUpgrades != null) {
			dbReplaceUpgrades(replacedUpgrades);
		}
	}

	public static void AddAccountCard(AccountData account, int cardId, int count) {
		AddAccountCard(account, cardId, count, null, null);
	}

	/// <summary>
	/// An owned card has its count raised and fires the modify callback; an unowned card gets a new
	/// row and fires the add callback instead.
	/// </summary>
	public static void AddAccountCard(AccountData account, int cardId, int count, System.Action<AccountData.AccountCard> dbModifyAccountCard, System.Action<AccountData.AccountCard> dbAddAccountCard) {
		if (account.cardsOwned.ContainsKey(cardId)) {
			AccountData.AccountCard accountCard = account.cardsOwned[cardId];
			accountCard.count += count;
			if (dbModifyAccountCard != null) {
				dbModifyAccountCard(accountCard);
			}
		} else {
			AccountData.AccountCard accountCard = new AccountData.AccountCard {cardId = cardId, count = count};
			account.cardsOwned[cardId] = accountCard;
			if (dbAddAccountCard != null) {
				dbAddAccountCard(accountCard);
			}
		}
	}

	/// <summary>
	/// Adds cards to account and notifies handler, cards may be changed or added rows
	/// </summary>
	/// <param name="cards">cardId, count</param>
	public static void AddAccountCards(AccountData account, Dictionary<int, int> cards) {
		AddAccountCards(account, cards, null);
	}

	/// <summary>
	/// Batch form of AddAccountCard that reports all new and all raised rows in one callback, which
	/// runs even when both arrays are empty.
	/// </summary>
	public static void AddAccountCards(AccountData account, Dictionary<int, int> cards, System.Action<AccountData.AccountCard[], AccountData.AccountCard[]> dbAddChangeAccountCards) {
		List<AccountData.AccountCard> added = new List<AccountData.AccountCard>();
		List<AccountData.AccountCard> changed = new List<AccountData.AccountCard>();

		foreach (KeyValuePair<int, int> cardKeyValuePair in cards) {
			if (account.cardsOwned.ContainsKey(cardKeyValuePair.Key)) {
				AccountData.AccountCard accountCard = account.cardsOwned[cardKeyValuePair.Key];
				accountCard.count += cardKeyValuePair.Value;
				changed.Add(accountCard);
			} else {
				AccountData.AccountCard accountCard = new AccountData.AccountCard { cardId = cardKeyValuePair.Key, count = cardKeyValuePair.Value };
				account.cardsOwned[cardKeyValuePair.Key] = accountCard;
				added.Add(accountCard);
			}
		}

		if (dbAddChangeAccountCards != null) {
			dbAddChangeAccountCards(added.ToArray(), changed.ToArray());
		}
	}

	public static void GrantReward(AccountData account, GameUtils.CashAndCardsReward reward) {
		GrantReward(account, reward, null, null, null);
	}

	/// <summary>
	/// A null reward grants nothing. Cash is reported as CompleteMission. Each card id adds one
	/// copy, so a repeated id first adds a row and then raises its count.
	/// </summary>
	public static void GrantReward(
		AccountData account, GameUtils.CashAndCardsReward reward,
		System.Action<AccountData.AccountCard> dbModifyAccountCard,
		System.Action<AccountData.AccountCard> dbAddAccountCard,
		System.Action<CashOperationType> dbModifyAccountCash) {

		if (reward == null) {
			return;
		}

		if (reward.cash != null) {
			account.AddCash(reward.cash);
			if (dbModifyAccountCash != null) {
				dbModifyAccountCash(CashOperationType.CompleteMission);
			}
		}
		if (reward.cards != null) {
			foreach (int cardId in reward.cards) {
				AddAccountCard(account, cardId, 1, dbModifyAccountCard, dbAddAccountCard);
			}
		}
	}

	public static void GrantReward(AccountData account, MissionCompletedEvent.Reward reward) {
		GrantReward(account, reward, null, null, null, null, null, null, null);
	}

	/// <summary>
	/// Applies each part of the reward independently, and each part fires its own callback only
	/// when that part is present. reward must not be null. Call CheckAccountLevelUp first, because
	/// it reads the XP before AddExperience runs and may add boosters to reward.cash.
	/// </summary>
	public static void GrantReward(
		AccountData account, MissionCompletedEvent.Reward reward,
		System.Action<AccountData.AccountCard> dbModifyAccountCard,
		System.Action<AccountData.AccountCard> dbAddAccountCard,
		System.Action<CashOperationType> dbModifyAccountCash,
		System.Action dbUpdateXp,
		System.Action<IEnumerable<int>> dbChallengeCompleted,
		System.Action<int> dbRandomMissionUnlocked,
		System.Action dbUpdatePvpRating) {
		
		if (reward.xp != 0) {
			account.AddExperience(reward.xp);
			if (dbUpdateXp != null) {
				dbUpdateXp();
			}
		}
		if (reward.cash != null) {
			account.AddCash(reward.cash);
			if (dbModifyAccountCash != null) {
				dbModifyAccountCash(CashOperationType.CompleteMission);
			}
		}
		if (reward.cards != null) {
			foreach (int cardId in reward.cards) {
				AddAccountCard(account, cardId, 1, dbModifyAccountCard, dbAddAccountCard);
			}
		}
		if (reward.completedChallenges != null) {
			// Completed challenges and unlocked missions are appended without a duplicate check.
			account.completedChallenges.AddRange(reward.completedChallenges);
			if (dbChallengeCompleted != null) {
				dbChallengeCompleted(reward.completedChallenges);
			}
		}
		if (reward.unlockedMissions != null) {
			foreach (int missionId in reward.unlockedMissions) {
				account.randomMissions.Add(missionId);
				if (dbRandomMissionUnlocked != null) {
					dbRandomMissionUnlocked(missionId);
				}
			}
		}
		if (reward.ratingChange != 0) {
			account.pvpRating += reward.ratingChange;
			if (dbUpdatePvpRating != null) {
				dbUpdatePvpRating();
			}
		}
	}

	public static void RetireMates(AccountData account) {
		Log.Debug("Retire mates");
		RetireMates(account, null);
	}

	/// <summary>
	/// Sets each selected mate's rest end to the current time plus a rest time that depends on the
	/// mate's level. The callback has no argument and fires once per selected mate.
	/// </summary>
	public static void RetireMates(AccountData account, System.Action dbMatesTired) {
		foreach (AccountData.PlayerUnits playerUnit in account.selectedMates)	{
			AccountData.MateConfig mateData = account.GetMateData(playerUnit);
			mateData.timeWhenRested = GameUtils.CurrentTime() + OperationsCalculator.GetMateRestTime(mateData.level);

			if (dbMatesTired != null) {
				dbMatesTired();
			}
		}
	}

	public static void UnlockArmor(AccountData account, AccountData.ArmorType armorType) {
		UnlockArmor(account, armorType, null, null, null, null);
	}

	/// <summary>
	/// Charges the unlock price, unlocks the armor and reports its new deck, then grants the free
	/// cards and fills the deck. Cards are granted before ModifyDeck so the deck only refers to
	/// cards the account owns.
	/// </summary>
	public static void UnlockArmor(
		AccountData account, AccountData.ArmorType armorType,
		System.Action<CashOperationType> dbModifyAccountCash,
		System.Action<AccountData.AccountDeck> dbCreateDeck,
		System.Action<AccountData.AccountCard[], AccountData.AccountCard[]> dbAddChangeAccountCards,
		System.Action<AccountData.AccountDeck, AccountData.DeckCard[], AccountData.DeckCard[]> dbDeckAddChangeCards) {

		int[] price = OperationsCalculator.GetArmorUnlockPrice(armorType);
		account.ChargeCash(price);
		if (dbModifyAccountCash != null) {
			dbModifyAccountCash(CashOperationType.UnlockArmor);
		}

		account.SetArmorTypeUnlocked(armorType);
		if (dbCreateDeck != null) {
			dbCreateDeck(account.GetDeck(armorType));
		}

		//initial deck
		Dictionary<int, int> deckContent = DecksDB.GetAsAccountDeck(GameParameters.GetArmorFreeDeckId(armorType));
		Dictionary<int, int> rulesContent = deckContent;
		// PowerArmor, the starting armour, owns the account's free card set, but its deck is still
		// filled from the free deck.
		if (armorType == AccountData.ArmorType.PowerArmor) {
			rulesContent = DecksDB.GetAccountFreeCards();
		}
		AddAccountCards(account, rulesContent, dbAddChangeAccountCards);
		ModifyDeck(account, armorType, deckContent, dbDeckAddChangeCards);
	}

	public static void UnlockUpgradeSlot(AccountData account, UpgradeData.TargetType targetType, int slotIndex, int upgradeId) {
		UnlockUpgradeSlot(account, targetType, slotIndex, upgradeId, null, null);
	}

	/// <summary>
	/// The new upgradeId becomes the slot's current upgrade, which ApplyUpgrades can later replace.
	/// </summary>
	public static void UnlockUpgradeSlot(AccountData account, UpgradeData.TargetType targetType, int slotIndex, int upgradeId, System.Action<CashOperationType> dbModifyAccountCash, System.Action<int> dbAddAccountUpgrade) {
		UpgradeSlotData upgradeSlot = UpgradeSlotsDB.Get(targetType, slotIndex);

		int[] price = OperationsCalculator.GetUpgradeSlotCost(upgradeSlot);
		account.ChargeCash(price);
		if (dbModifyAccountCash != null) {
			dbModifyAccountCash(CashOperationType.UnlockUpgradeSlot);
		}

		account.upgrades.Add(upgradeId);
		if (dbAddAccountUpgrade != null) {
			dbAddAccountUpgrade(upgradeId);
		}
	}

	public static void LevelUpMate(AccountData account, AccountData.Mate mate, int upgradeId) {
		LevelUpMate(account, mate, upgradeId, null, null, null);
	}

	/// <summary>
	/// The max-level check runs before charging, so a mate already at max level costs nothing. An
	/// upgradeId of 0 means the level-up grants no upgrade.
	/// </summary>
	public static void LevelUpMate(AccountData account, AccountData.Mate mate, int upgradeId, System.Action<CashOperationType> dbModifyAccountCash, System.Action<AccountData.Mate> dbMateLevelChanged, System.Action<int> dbAddAccountUpgrade) {

		if (account.GetMateData(mate).level >= GameParameters.mateMaxLevel) {
			throw new System.Exception("Mate: " + mate + " already has max level.");
		}
		int[] price = OperationsCalculator.GetMateLevelUpPrice(account, mate);
		account.ChargeCash(price);
		if (dbModifyAccountCash != null) {
			dbModifyAccountCash(CashOperationType.MateLevelUp);
		}

		account.GetMateData(mate).level += 1;
		if (dbMateLevelChanged != null) {
			dbMateLevelChanged(mate);
		}

		if (upgradeId != 0) {
			account.upgrades.Add(upgradeId);
			if (dbAddAccountUpgrade != null) {
				dbAddAccountUpgrade(upgradeId);
			}
		}
	}

	/// <summary>
	/// Adds level-up boosters to the reward when its XP will raise the account's level; it must run
	/// before GrantReward to take effect.
	/// </summary>
	public static void CheckAccountLevelUp(AccountData account, MissionCompletedEvent.Reward reward) {
		if (account.WillAccountLevelUp(reward.xp)) {
			if (reward.cash == null) {
				reward.cash = OperationsCalculator.CreateCashArray(0, 0, 0, 0, GameParameters.levelUpBoostersCount);
			} else {
				// The null branch builds a fresh array with levelUpBoostersCount as the fifth
				// value; this branch adds the same count at index 4 of the existing array.
				reward.cash[4] += GameParameters.levelUpBoostersCount;
			}
			Log.Debug("Level_up reward added. user_id: " + account.id + "; name: '" + account.name + "'; boosters_added: " + GameParameters.levelUpBoostersCount);
		} else {
			Log.Debug("Level_up reward not set, cause too few XP. user_id: " + account.id + "; name: '" + account.name + "'; current_xp: " + account.heroExperience + "; reward_xp: " + reward.xp + ";");
		}
	}
}
