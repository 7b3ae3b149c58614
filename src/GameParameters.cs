/*
 * Holds tunable integer game settings as public static fields, each tagged with a DataAttribute
 * name that serves as its lookup key. The static constructor uses reflection to build a map from
 * name to field. The IDatabase methods and the static Save and Load then read or write fields by
 * that name, either from name/value rows of the "game_parameters" table or from a binary stream of
 * a count followed by name/value pairs. GetArmorFreeDeckId caches three of the loaded values, and
 * Clear drops that cache so it is rebuilt after a reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelroVan.GameData;

/// <summary>
/// Marks a field for keyed loading. Here only name is read, by the GameParameters static
/// constructor; code and isOptional are set on the reward fields in GameUtils.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DataAttribute : Attribute
{
	public byte code { get; set; }
	public string name { get; set; }
	public bool isOptional { get; set; }
}

public class GameParameters : IDatabase
{

	/// <summary>
	/// Each field stays 0 until a row or stream entry with exactly this name is loaded. A
	/// misspelled key leaves the field at its old value and logs an error.
	/// </summary>
	[Data(name = "min_deck_size")]
	public static int minDeckSize;

	[Data(name = "max_deck_size")]
	public static int maxDeckSize;

	[Data(name = "mate1_prefab")]
	public static int mate1Prefab;

	[Data(name = "mate2_prefab")]
	public static int mate2Prefab;

	[Data(name = "mate3_prefab")]
	public static int mate3Prefab;

	[Data(name = "mate4_prefab")]
	public static int mate4Prefab;

	[Data(name = "mate5_prefab")]
	public static int mate5Prefab;

	[Data(name = "prefab_powerarmor")]
	public static int prefabPowerArmor;

	[Data(name = "prefab_terminator")]
	public static int prefabTerminator;

	[Data(name = "prefab_scout")]
	public static int prefabScout;

	[Data(name = "free_deck_powerarmor")]
	public static int freeDeckPowerArmor;
	
	[Data(name = "free_deck_terminator")]
	public static int freeDeckTerminator;
	
	[Data(name = "free_deck_scout")]
	public static int freeDeckScout;

	[Data(name = "craft1_cost")]
	public static int craft1Cost;

	[Data(name = "craft2_cost")]
	public static int craft2Cost;

	[Data(name = "craft3_cost")]
	public static int craft3Cost;

	[Data(name = "craft4_cost")]
	public static int craft4Cost;

	[Data(name = "booster_cards_count")]
	public static int boosterCardsCount;

	[Data(name = "random_missions_per_chapter")]
	public static int randomMissionsPerChapter;

	[Data(name = "boosters_pack1_count")]
	public static int boostersPack1Count;
	[Data(name = "boosters_pack2_count")]
	public static int boostersPack2Count;
	[Data(name = "boosters_pack3_count")]
	public static int boostersPack3Count;
	[Data(name = "boosters_pack4_count")]
	public static int boostersPack4Count;
	[Data(name = "boosters_pack5_count")]
	public static int boostersPack5Count;

	[Data(name = "craft_runes_pack1_count")]
	public static int craftRunesPack1Size;
	[Data(name = "craft_runes_pack2_count")]
	public static int craftRunesPack2Size;
	[Data(name = "craft_runes_pack3_count")]
	public static int craftRunesPack3Size;

	[Data(name = "revive_runes_pack1_count")]
	public static int reviveRunesPack1Size;
	[Data(name = "revive_runes_pack2_count")]
	public static int reviveRunesPack2Size;
	[Data(name = "revive_runes_pack3_count")]
	public static int reviveRunesPack3Size;

	[Data(name = "boosters_pack1_price")]
	public static int boostersPack1Price;
	[Data(name = "boosters_pack2_price")]
	public static int boostersPack2Price;
	[Data(name = "boosters_pack3_price")]
	public static int boostersPack3Price;
	[Data(name = "boosters_pack4_price")]
	public static int boostersPack4Price;
	[Data(name = "boosters_pack5_price")]
	public static int boostersPack5Price;

	[Data(name = "craft_runes_pack1_price")]
	public static int craftRunesPack1Price;
	[Data(name = "craft_runes_pack2_price")]
	public static int craftRunesPack2Price;
	[Data(name = "craft_runes_pack3_price")]
	public static int craftRunesPack3Price;

	[Data(name = "revive_runes_pack1_price")]
	public static int reviveRunesPack1Price;
	[Data(name = "revive_runes_pack2_price")]
	public static int reviveRunesPack2Price;
	[Data(name = "revive_runes_pack3_price")]
	public static int reviveRunesPack3Price;

	[Data(name = "tutorial_mission_id")]
	public static int tutorialMissionId;

	[Data(name = "disassemble_card_coeff")]
	public static int disassembleCardCoeff;

	[Data(name = "upgrade_card_coeff")]
	public static int upgradeCardCoeff;

	[Data(name = "rage_health_percent")]
	public static int rageHealthPercent;
	
	[Data(name = "mate_rest_time_coeff1")]
	public static int mateRestTimeCoeff1;

	[Data(name = "mate_rest_time_coeff2")]
	public static int mateRestTimeCoeff2;

	[Data(name = "mate_rest_time_level_coeff1")]
	public static int mateRestTimeLevelCoeff1;

	[Data(name = "armor_unlock_price")]
	public static int armorUnlockPrice;

	[Data(name = "addon_unlock_price")]
	public static int addonUnlockPrice;

	[Data(name = "instant_rest_price_coeff")]
	public static int instantRestPricesCoeff;

	[Data(name = "mate_level_up_price_coeff")]
	public static int mateLevelUpPriceCoeff;

	[Data(name = "hero_max_level")]
	public static int heroMaxLevel;

	[Data(name = "mate_max_level")]
	public static int mateMaxLevel;

	/// <summary>
	/// The digit suffix numbers the five account balances 0 to 4, in the order of their keys.
	/// </summary>
	[Data(name = "account_credits")]
	public static int accountCash0;
	[Data(name = "account_parts")]
	public static int accountCash1;
	[Data(name = "account_life_runes")]
	public static int accountCash2;
	[Data(name = "account_iron_runes")]
	public static int accountCash3;
	[Data(name = "account_boosters")]
	public static int accountCash4;
	[Data(name = "account_exp")]
	public static int accountXp;

	[Data(name = "mate_card_upgrade_level_coeff")]
	public static int mateCardUpgradeLevelCoeff;
	[Data(name = "mate_card_upgrade_coeff")]
	public static int mateCardUpgradeCoeff;
	[Data(name = "mate_card_upgrade_coeff2")]
	public static int mateCardUpgradeCoeff2;

	[Data(name = "rate_us_days_until_prompt")]
	public static int DAYS_UNTIL_PROMPT;

	[Data(name = "rate_us_uses_until_prompt")]
	public static int USES_UNTIL_PROMPT;

	[Data(name = "rate_us_days_until_remind")]
	public static int DAYS_BEFORE_REMINDING;

    /// <summary>
    /// Loaded from data, unlike Constants.FREE_CARDS_DECK_ID, which is a compile-time value.
    /// </summary>
    [Data(name = "free_cards_deck_id")]
    public static int freeCardsDeckId;

	[Data(name = "pvp_turn_time")]
	public static int pvpTurnTime;

	[Data(name = "pvp_afk_turn_time")]
	public static int pvpAfkTurnTime;

    [Data(name = "promo_site_reward_id")]
    public static int promoSiteRewardId;

    [Data(name = "level_up_boosters_count")]
    public static int levelUpBoostersCount;

    [Data(name = "pvp_max_matchmaking_time")]
    public static int pvpMaxMatchMakingTime;

	[Data(name = "pvp_max_groups_range")]
	public static int pvpMaxGroupsRange;

	[Data(name = "pvp_max_mmr_range")]
	public static int pvpMaxMmrRange;

	[Data(name = "pvp_minimum_group_id")]
	public static int pvpMinimumGroupId;

	[Data(name = "pvp_max_start_waiting_time")]
	public static int pvpMaxStartWaitingTime;

	[Data(name = "pvp_max_turns_skip")]
	public static int pvpMaxTurnsSkip;

	[Data(name = "pvp_max_rating_change")]
	public static int pvpMaxRatingChange;

	/// <summary>
	/// Built once in the static constructor and only read after that. Its enumeration order sets
	/// the order of entries in Save.
	/// </summary>
	private static readonly Dictionary<string, FieldInfo> _dataFields;
	/// <summary>
	/// Lazily built by GetArmorFreeDeckId and reset to null by Clear.
	/// </summary>
	private static int[] _heroFreeDecks;

	static GameParameters()
	{
		_dataFields = new Dictionary<string, FieldInfo>();
		// GetFields() without flags returns public fields, so the private fields below are never
		// scanned. Each public field here is static, which is why SetValue and GetValue pass null
		// as the target.
		FieldInfo[] fields = typeof(GameParameters).GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			object[] attributes = fieldInfo.GetCustomAttributes(false);
			foreach (var attrib in attributes)
			{
				var dataAttrib = attrib as DataAttribute;
				if (dataAttrib == null)
				{
					continue;
				}
				// The indexer overwrites rather than throws, so if two fields share a name, the
				// later field in reflection order wins.
				_dataFields[dataAttrib.name] = fieldInfo;
			}
		}
	}

	string IDatabase.GetTableName()
	{
		return "game_parameters";
	}

	void IDatabase.Clear()
	{
		_heroFreeDecks = null;
	}

	/// <summary>
	/// The casts unbox directly, so "value" must hold a boxed int. A long or a string there throws
	/// InvalidCastException.
	/// </summary>
	void IDatabase.AddItem(ValuesMap map)
	{
		string name = (string) map["name"];
		int value = (int) map["value"];
		AddItem(name, value);
	}

	void IDatabase.Save(Stream stream)
	{
		Save(stream);
	}

	void IDatabase.Load(Stream stream)
	{
		Load(stream);
	}

	string IDatabase.GetFileName()
	{
		return "GameParameters";
	}

	/// <summary>
	/// Unknown names are logged and skipped rather than thrown, so one stray row or stream entry
	/// does not stop the rest from loading.
	/// </summary>
	private static void AddItem( string name, int value )
	{
		if (!_dataFields.ContainsKey(name))
		{
			Log.Error("Not found field for parameter: " + name);
			return;
		}

		_dataFields[name].SetValue(null, value);
	}

	/// <summary>
	/// Layout: an Int32 count, then for each field a length-prefixed string name and an Int32
	/// value. The writer is not disposed, so the caller's stream stays open. Every tagged field is
	/// an int, which the unboxing cast relies on.
	/// </summary>
	public static void Save(Stream stream)
	{
		var writer = new BinaryWriter(stream);
		writer.Write(_dataFields.Count);
		foreach (var kvp in _dataFields)
		{
			writer.Write(kvp.Key);
			writer.Write((int)kvp.Value.GetValue(null));
		}
	}

	/// <summary>
	/// Reads the layout that Save writes. Because values go through AddItem, unknown names are only
	/// logged, and fields absent from the stream keep their current values. The free-deck cache is
	/// not touched here.
	/// </summary>
	public static void Load(Stream stream)
	{
		var reader = new BinaryReader(stream);
		var count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			AddItem(reader.ReadString(), reader.ReadInt32());
		}
	}

	/// <summary>
	/// On first call, copies the three free-deck fields into an array indexed by armor type: 0
	/// power armor, 1 terminator, 2 scout. An armorType whose int value is 1 returns
	/// freeDeckTerminator. Later changes to those fields are not seen until Clear nulls the cache.
	/// An index outside the array throws IndexOutOfRangeException.
	/// </summary>
	public static int GetArmorFreeDeckId( AccountData.ArmorType armorType )
	{
		if (_heroFreeDecks == null)
		{
			_heroFreeDecks = new int[AccountData.ARMORS_COUNT];
			_heroFreeDecks[0] = freeDeckPowerArmor;
			_heroFreeDecks[1] = freeDeckTerminator;
			_heroFreeDecks[2] = freeDeckScout;
		}

		return _heroFreeDecks[(int) armorType];
	}
}
