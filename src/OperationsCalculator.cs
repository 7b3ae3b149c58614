/*
 * Helpers that build cash arrays and derive prices, rewards, rest times, rage and health from
 * GameParameters and the data tables. Most prices and rewards are a fresh five-slot array with the
 * value in a single slot, so callers can add or compare arrays slot by slot.
 */
using System;
using SelroVan;
using SelroVan.GameData;
using SelroVan.Operations;

/// <summary>
/// Prices, rewards and unit stats. Cash arrays always have 5 slots: credits, parts, revive runes,
/// craft runes, boosters.
/// </summary>
public static class OperationsCalculator
{
	public const int CASH_SIZE = 5;
	private const int CREDITS = 0, PARTS = 1, REVIVE_RUNES = 2, CRAFT_RUNES = 3, BOOSTERS = 4;

	/// <summary>
	/// Copies at most CASH_SIZE values and leaves the rest zero: (10, 2) gives [10, 2, 0, 0, 0];
	/// extra values are dropped.
	/// </summary>
	public static int[] CreateCashArray(params int[] values)
	{
		int[] cash = new int[CASH_SIZE];
		Array.Copy(values, cash, Math.Min(values.Length, CASH_SIZE));
		return cash;
	}

	private static int[] Cash(int slot, int value)
	{
		int[] cash = new int[CASH_SIZE];
		cash[slot] = value;
		return cash;
	}

	public static int GetCredits(int[] cash) { return cash[CREDITS]; }
	public static int GetParts(int[] cash) { return cash[PARTS]; }
	public static int GetReviveRunes(int[] cash) { return cash[REVIVE_RUNES]; }
	public static int GetCraftRunes(int[] cash) { return cash[CRAFT_RUNES]; }
	public static int GetBoosters(int[] cash) { return cash[BOOSTERS]; }

	public static int GetHeroXpToNextLevel(int level)
	{
		return LevelExperienceDB.GetExperienceToLevelUp(level);
	}

	// Base health plus coeff1 per level above 1 and coeff2 percent of a point per squared level above 1.
	public static int GetUnitHealth(int baseHealth, int level, int coeff1, int coeff2)
	{
		int levels = Math.Max(level - 1, 0);
		// Integer maths: base 100, level 3, coeff1 10, coeff2 50 gives 2 levels and 100 + 20 + 4 *
		// 50 / 100 = 122; level 1 or lower gives the base.
		return baseHealth + levels * coeff1 + levels * levels * coeff2 / 100;
	}

	// Damage worth rage_health_percent of the unit's max health fills the rage bar.
	public static float GetRage(ServerUnit unit, int damage)
	{
		float fullRageDamage = unit.maxHealth * GameParameters.rageHealthPercent / 100f;
		// With max health 200 and a 25 percent parameter, 50 damage fills the bar and 10 damage
		// gives a fifth of MAX_RAGE; a zero threshold gives no rage.
		return fullRageDamage > 0 ? damage * ServerUnit.MAX_RAGE / fullRageDamage : 0f;
	}

	public static int[] GetDisassembleReward(int cardId, int count)
	{
		CardData card = CardsDB.Get(cardId);
		// Parts scale with the rarity's enum value plus one: coefficient 5, rarity value 2 and 3
		// cards give 5 * 3 * 3 = 45 parts.
		return Cash(PARTS, GameParameters.disassembleCardCoeff * ((int)card.rarity + 1) * count);
	}

	// In milliseconds, like GameUtils.CurrentTime; the second coefficient applies from mate_rest_time_level_coeff1 on.
	public static long GetMateRestTime(int level)
	{
		// The chosen coefficient applies to the whole level, not only to the levels past the
		// threshold.
		int secondsPerLevel = level >= GameParameters.mateRestTimeLevelCoeff1 ? GameParameters.mateRestTimeCoeff2 : GameParameters.mateRestTimeCoeff1;
		return 1000L * secondsPerLevel * level;
	}

	// Credits per started hour of rest left, times the mate's level.
	public static int[] GetInstantRestPrice(int level, long timeWhenRested)
	{
		long left = Math.Max(timeWhenRested - GameUtils.CurrentTime(), 0L);
		// Rounds up to whole hours: 3,600,001 ms left counts as 2 hours; a rest already over costs
		// nothing.
		int hours = (int)((left + 3599999L) / 3600000L);
		return Cash(CREDITS, hours * level * GameParameters.instantRestPricesCoeff);
	}

	public static int[] GetArmorUnlockPrice(AccountData.ArmorType armorType)
	{
		return Cash(CREDITS, GameParameters.armorUnlockPrice);
	}

	public static int[] GetUpgradeSlotCost(UpgradeSlotData slot)
	{
		return Cash(CREDITS, slot.price);
	}

	public static int[] GetMateLevelUpPrice(AccountData account, AccountData.Mate mate)
	{
		return Cash(CREDITS, account.GetMateData(mate).level * GameParameters.mateLevelUpPriceCoeff);
	}

	public static int[] GetReviveCost()
	{
		return Cash(REVIVE_RUNES, 1);
	}

	public static int[] GetOpenBoosterPrice()
	{
		return Cash(BOOSTERS, 1);
	}

	public static int[] GetCraftEnhancePrice()
	{
		return Cash(CRAFT_RUNES, 1);
	}

	// Parts by craft level; an enhanced craft also takes the enhance price.
	public static int[] GetCraftCost(AccountUtils.CraftLevel level, bool enhanced)
	{
		// Indexed by the CraftLevel's enum value; value 4 costs no parts.
		int[] parts = { GameParameters.craft1Cost, GameParameters.craft2Cost, GameParameters.craft3Cost, GameParameters.craft4Cost, 0 };
		int[] cost = Cash(PARTS, parts[(int)level]);
		if (enhanced) cost[CRAFT_RUNES] += GetCraftEnhancePrice()[CRAFT_RUNES];
		return cost;
	}

	public static int[] GetCashPack(PurchaseCashRequest.CashPack pack)
	{
		return Cash(CREDITS, InappsDB.Get((int)pack).credits);
	}

	public static int GetCashConversionPackSize(ConvertCashRequest.CashConversionPack pack)
	{
		// The sizes and prices tables follow the CashConversionPack enum order: five booster
		// packs, then three craft rune and three revive rune packs.
		int[] sizes = {
			GameParameters.boostersPack1Count, GameParameters.boostersPack2Count, GameParameters.boostersPack3Count, GameParameters.boostersPack4Count, GameParameters.boostersPack5Count,
			GameParameters.craftRunesPack1Size, GameParameters.craftRunesPack2Size, GameParameters.craftRunesPack3Size,
			GameParameters.reviveRunesPack1Size, GameParameters.reviveRunesPack2Size, GameParameters.reviveRunesPack3Size };
		return sizes[(int)pack];
	}

	public static int[] GetCashConversionPackCost(ConvertCashRequest.CashConversionPack pack)
	{
		int[] prices = {
			GameParameters.boostersPack1Price, GameParameters.boostersPack2Price, GameParameters.boostersPack3Price, GameParameters.boostersPack4Price, GameParameters.boostersPack5Price,
			GameParameters.craftRunesPack1Price, GameParameters.craftRunesPack2Price, GameParameters.craftRunesPack3Price,
			GameParameters.reviveRunesPack1Price, GameParameters.reviveRunesPack2Price, GameParameters.reviveRunesPack3Price };
		return Cash(CREDITS, prices[(int)pack]);
	}

	// The change a conversion makes when charged: its price, less the pack itself (a negative charge).
	public static int[] GetCashConversionPack(ConvertCashRequest.CashConversionPack pack)
	{
		int[] cash = GetCashConversionPackCost(pack);
		// The slot comes from where the pack sits in the enum: before CraftRunesPack1 is boosters,
		// before ReviveRunesPack1 craft runes, else revive runes. A craft rune pack priced 100
		// with size 3 gives [100, 0, 0, -3, 0].
		int slot = pack < ConvertCashRequest.CashConversionPack.CraftRunesPack1 ? BOOSTERS
			: pack < ConvertCashRequest.CashConversionPack.ReviveRunesPack1 ? CRAFT_RUNES : REVIVE_RUNES;
		cash[slot] -= GetCashConversionPackSize(pack);
		return cash;
	}
}
