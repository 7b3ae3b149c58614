// Writes the game data into src/Resources/Export/ (run from the repo root, or pass the folder):
// every table through its own AddItem/Save, the account through AccountData.Write, each mission's
// level file in the LevelData.Init layout and its events file through QuestEventManager.Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroVan.GameData;
using SelroVan.QuestEvents;

static class MakeData
{
	/// <summary>
	/// Output folder. Main sets it first, and every writer below builds its file path from it.
	/// </summary>
	static string _dir;

	// Card columns: id type selection target hand effort accuracy area range radius move_bonus ammo weapon craft_group action p1 p2 p3 rarity lesser greater
	static readonly int[][] Cards = {
		new[] { 1001, 0, 2, 3, 0, 1, 100, 0, 0, 0, 1, 0, 0, 0, -1, 0, 0, 0, 0, 0, 0 },
		new[] { 1010, 1, 1, 2, 0, 2, 85, 0, 6, 0, 0, 0, 1, 0, 0, 3, 50, 0, 0, 0, 1011 },
		new[] { 1011, 1, 1, 2, 0, 2, 85, 0, 6, 0, 0, 0, 1, 0, 0, 4, 50, 0, 0, 1010, 0 },
		new[] { 1020, 1, 1, 2, 0, 2, 95, 0, 1, 0, 0, 0, 2, 0, 0, 4, 0, 0, 1, 0, 0 },
		new[] { 5030, 1, 0, 1, 0, 1, 100, 0, 0, 0, 0, 0, 0, 0, 3, 4, 0, 0, 2, 0, 0 },
		new[] { 5610, 4, 2, 0, 0, 3, 90, 0, 4, 1, 0, 0, 0, 0, 0, 3, 0, 0, 2, 0, 0 },
		new[] { 191200, 2, 0, 1, 1, 1, 100, 0, 0, 0, 0, 0, 0, 0, 14, 0, 2, 0, 3, 0, 0 },
		new[] { 5620, 5, 0, 1, 0, 1, 100, 0, 0, 0, 0, 0, 0, 0, -1, 0, 0, 0, 3, 0, 0 },
		new[] { 5600, 3, 1, 2, 1, 2, 80, 0, 6, 0, 0, 3, 3, 0, 0, 5, 0, 0, 4, 0, 0 },
		new[] { 2001, 1, 1, 2, 0, 2, 90, 0, 1, 0, 0, 0, 4, -1, 0, 2, 0, 0, 0, 0, 0 },
		new[] { 2002, 1, 1, 2, 0, 2, 75, 0, 5, 0, 0, 0, 5, -1, 0, 2, 0, 0, 0, 0, 0 },
	};
	/// <summary>
	/// Zipped by position with Cards in Main: eleven names for eleven rows. Each name also becomes
	/// the card's image_name as card_ followed by the name.
	/// </summary>
	static readonly string[] CardNames = { "move", "bolter_shot", "bolter_shot_2", "chainsword_strike", "medkit", "frag_grenade",
		"iron_halo", "targeting_auspex", "plasma_pistol", "claws", "autogun" };

	// Cards only the battle rules use (craft group -1: never crafted, dealt or swapped in), same columns: a melta shot
	// ignores barriers, the assault cannon (three attacks) destroys them, the sentry bolter always fires on overwatch, the
	// toxin blade's status replays toxin at each turn start; counter_strike and point_blank are trigger cards.
	static readonly int[][] RuleCards = {
		new[] { 1030, 1, 1, 2, 0, 2, 85, 0, 6, 0, 0, 0, 3, -1, 0, 6, 0, 1, 2, 0, 0 },
		new[] { 1031, 1, 1, 2, 0, 3, 75, 0, 6, 0, 0, 0, 6, -1, 0, 7, 0, 2, 3, 0, 0 },
		new[] { 1032, 3, 1, 2, 0, 2, 100, 0, 4, 0, 0, 2, 1, -1, 0, 5, 100, 0, 2, 0, 0 },
		new[] { 1033, 1, 1, 0, 0, 1, 100, 0, 0, 0, 0, 0, 0, -1, 0, 1, 0, 0, 0, 0, 0 },
		new[] { 1034, 1, 1, 2, 0, 2, 100, 0, 6, 0, 0, 0, 0, -1, 8, 1033, 3, 2, 2, 0, 0 },
		new[] { 1035, 1, 1, 2, 0, 1, 100, 0, 1, 0, 0, 0, 0, -1, 0, 3, 0, 0, 2, 0, 0 },
		new[] { 1036, 1, 1, 2, 0, 1, 100, 0, 6, 0, 0, 0, 0, -1, 0, 3, 0, 0, 2, 0, 0 },
	};
	/// <summary>
	/// Seven names for the seven RuleCards rows. Main concatenates the rows and the names in the
	/// same order, so a count mismatch in either list would shift every rule card onto the wrong
	/// name.
	/// </summary>
	static readonly string[] RuleCardNames = { "melta_shot", "assault_cannon", "sentry_bolter", "toxin", "toxin_blade", "counter_strike", "point_blank" };
	// counter_strike hits an attacker of its holder for 4; point_blank adds 3 to its holder's attack within distance 2.
	static readonly string[] TriggerColumns = ("trigger_condition1_type trigger_condition1_check_when trigger_condition1_param1 " +
		"trigger_condition2_check_when trigger_action_type trigger_action_parameter1 trigger_action_parameter2 trigger_action_parameter3 trigger_action_target").Split(' ');
	/// <summary>
	/// Each value array lines up with TriggerColumns, nine values for nine columns. Card looks a
	/// card up here by id and gives every card not listed zeros in those columns.
	/// </summary>
	static readonly Dictionary<int, int[]> Triggers = new Dictionary<int, int[]> {
		{ 1035, new[] { 12, 1, 0, 1, 0, 4, 0, 0, 1 } }, { 1036, new[] { 1, 0, 2, 0, 4, 1, 0, 3, 0 } } };

	/// <summary>
	/// Main splits this on spaces and each pair on '=', then int.Parse reads the value. A name or
	/// value can't hold a space, and every value must be an integer.
	/// </summary>
	static readonly string Parameters = "min_deck_size=10 max_deck_size=30 prefab_powerarmor=1 prefab_terminator=2 prefab_scout=3 " +
		"mate1_prefab=11 mate2_prefab=12 mate3_prefab=13 mate4_prefab=14 mate5_prefab=15 free_deck_powerarmor=1 free_deck_terminator=2 " +
		"free_deck_scout=3 free_cards_deck_id=4 craft1_cost=50 craft2_cost=100 craft3_cost=200 craft4_cost=400 booster_cards_count=5 " +
		"random_missions_per_chapter=0 boosters_pack1_count=1 boosters_pack2_count=3 boosters_pack3_count=5 boosters_pack4_count=10 " +
		"boosters_pack5_count=20 boosters_pack1_price=100 boosters_pack2_price=280 boosters_pack3_price=450 boosters_pack4_price=850 " +
		"boosters_pack5_price=1600 craft_runes_pack1_count=1 craft_runes_pack2_count=5 craft_runes_pack3_count=10 craft_runes_pack1_price=50 " +
		"craft_runes_pack2_price=220 craft_runes_pack3_price=400 revive_runes_pack1_count=1 revive_runes_pack2_count=5 revive_runes_pack3_count=10 " +
		"revive_runes_pack1_price=50 revive_runes_pack2_price=220 revive_runes_pack3_price=400 tutorial_mission_id=1 disassemble_card_coeff=5 " +
		"upgrade_card_coeff=10 rage_health_percent=50 mate_rest_time_coeff1=60 mate_rest_time_coeff2=120 mate_rest_time_level_coeff1=5 " +
		"armor_unlock_price=500 addon_unlock_price=1000 instant_rest_price_coeff=1 mate_level_up_price_coeff=50 hero_max_level=10 " +
		"mate_max_level=10 account_credits=1000 account_parts=100 account_life_runes=3 account_iron_runes=3 account_boosters=1 account_exp=0 " +
		"mate_card_upgrade_level_coeff=5 mate_card_upgrade_coeff=2 mate_card_upgrade_coeff2=3 rate_us_days_until_prompt=3 " +
		"rate_us_uses_until_prompt=10 rate_us_days_until_remind=2 pvp_turn_time=60 pvp_afk_turn_time=20 promo_site_reward_id=5 " +
		"level_up_boosters_count=1 pvp_max_matchmaking_time=30 pvp_max_groups_range=1 pvp_max_mmr_range=200 pvp_minimum_group_id=2 " +
		"pvp_max_start_waiting_time=30 pvp_max_turns_skip=3 pvp_max_rating_change=30";

	/// <summary>
	/// Writes every table first, then the account, then the two missions, each into its own .bytes
	/// file under _dir.
	/// </summary>
	static void Main(string[] args)
	{
		_dir = args.Length > 0 ? args[0] : Path.Combine("src", "Resources", "Export");
		Directory.CreateDirectory(_dir);

		// Each parameter becomes a two-value row: "min_deck_size=10" gives the name min_deck_size
		// and the value 10.
		Table(new GameParameters(), "name value", Parameters.Split(' ').Select(p => p.Split('='))
			.Select(p => new object[] { p[0], int.Parse(p[1]) }).ToArray());
		// Card rows go in as finished ValuesMaps, so no column list is passed; Table uses a row's
		// map whenever its first item is one.
		Table(new CardsDB(), null, Cards.Concat(RuleCards).Zip(CardNames.Concat(RuleCardNames), (c, name) => new object[] { Card(c, name) }).ToArray());
		// Positional rows: each R gives one value per name in the column string, ten here.
		Table(new WeaponsVisualDB(), "id attack_range damage_type tags ammo_type attacks base_color_id contour_color_id metal_color_id accessories",
			R(1, 2, 1, 0, 1, 1, 1, 2, 3, 0), R(2, 1, 1, 0, 6, 1, 2, 1, 3, 0), R(3, 2, 3, 0, 11, 1, 3, 2, 1, 0),
			R(4, 1, 1, 0, 0, 1, 1, 1, 1, 0), R(5, 2, 1, 0, 1, 1, 2, 2, 2, 0), R(6, 2, 1, 0, 14, 3, 3, 1, 2, 0));
		// card_ids holds expanded ids: Deck(1001, 4, 1010, 4, ...) lists 1001 four times, then
		// 1010 four times, and so on. Deck 4 is the only unshuffled one.
		Table(new DecksDB(), "id is_shuffle card_ids",
			R(1, true, Deck(1001, 4, 1010, 4, 1020, 2, 5030, 2)), R(2, true, Deck(1001, 4, 1020, 4, 5600, 1, 191200, 1, 5030, 2)),
			R(3, true, Deck(1001, 4, 1010, 4, 5610, 2, 5030, 2)), R(4, false, Deck(1001, 1, 1010, 1, 1020, 1)),
			R(10, true, Deck(1001, 3, 1010, 3, 1020, 2)), R(20, true, Deck(1001, 3, 2001, 5)), R(21, true, Deck(1001, 3, 2002, 5)));
		// Heroes carry empty levels, decks and ai_difficulties arrays, while mates and enemies
		// list one value in each.
		var none = new int[0];
		Table(new UnitsDB(), "id name player_unit_type type size health max_health_coeff1 max_health_coeff2 move_points defence_points " +
			"visibility_range death_card equiped_card levels decks ai_difficulties agressive_behavior_type default_prefab_id",
			R(1, "hero_powerarmor", 0, 0, 1, 20, 2, 0, 3, 1, 8, 0, 0, none, none, none, 0, 1),
			R(2, "hero_terminator", 0, 0, 1, 25, 2, 0, 2, 2, 7, 0, 0, none, none, none, 0, 2),
			R(3, "hero_scout", 0, 0, 1, 16, 2, 0, 4, 0, 9, 0, 0, none, none, none, 0, 3),
			R(11, "mate1", 1, 0, 1, 12, 1, 0, 3, 0, 8, 0, 0, I(1), I(10), I(1), 0, 11),
			R(12, "mate2", 2, 0, 1, 12, 1, 0, 3, 0, 8, 0, 0, I(1), I(10), I(1), 0, 12),
			R(13, "mate3", 3, 0, 1, 12, 1, 0, 3, 0, 8, 0, 0, I(1), I(10), I(1), 0, 13),
			R(14, "mate_scout", 4, 0, 1, 10, 1, 0, 4, 0, 9, 0, 0, I(1), I(10), I(1), 0, 14),
			R(15, "mate_termi", 5, 0, 1, 16, 1, 0, 2, 1, 7, 0, 0, I(1), I(10), I(1), 0, 15),
			R(101, "cultist", -1, 0, 1, 8, 1, 0, 3, 0, 8, 0, 0, I(1), I(20), I(1), 0, 101),
			R(102, "cultist_gunner", -1, 0, 1, 6, 1, 0, 3, 0, 8, 0, 0, I(1), I(21), I(1), 0, 102));
		string noLobby = "";
		Table(new MissionsDB(), "id scene_name required_challenge required_challenge2 is_main_mission is_key_mission forced_mate_id " +
			"min_creeps_level max_creeps_level chapter no_mates lobby_index optional_npc_data_id not_available_actions_in_lobby",
			R(1, "0_01_jungle", 0, 0, true, true, 0, 1, 1, 1, false, 0, 0, "Multiplayer"),
			R(2, "1_01_jungle", 1, 0, true, false, 0, 1, 3, 1, false, 0, 0, noLobby));
		// Challenge 3 is the one MedkitChallenge ties its event to; 1 and 2 are the challenge ids
		// Main passes to Mission for the two scenes' victories.
		Table(new ChallengesDB(), "id scene_id name", R(1, 1, "0_01_jungle_victory"), R(2, 2, "1_01_jungle_victory"), R(3, 1, "0_01_jungle_medkit"));
		Table(new CharactersDB(), "id name description portrait default_unit_prefab_id",
			R(1, "hero", "hero_desc", "portrait_hero", 1), R(2, "hero", "hero_desc", "portrait_hero", 2), R(3, "hero", "hero_desc", "portrait_hero", 3),
			R(11, "mate1", "mate1_desc", "portrait_mate1", 11), R(12, "mate2", "mate2_desc", "portrait_mate2", 12),
			R(13, "mate3", "mate3_desc", "portrait_mate3", 13), R(14, "mate_scout", "mate_scout_desc", "portrait_mate_scout", 14),
			R(15, "mate_termi", "mate_termi_desc", "portrait_mate_termi", 15), R(101, "cultist", "cultist_desc", "portrait_cultist", 101));
		Table(new ColorsDB(), "id red green blue color_dodge name cubemap_intensity",
			R(1, 40, 60, 140, false, "blue", 10000), R(2, 200, 170, 60, false, "gold", 15000), R(3, 150, 150, 160, true, "steel", 20000));
		Table(new CraftChancesDB(), "id rarity0_chance rarity1_chance rarity2_chance rarity3_chance rarity4_chance fail_chance",
			R(0, 700, 200, 80, 15, 5, 300), R(1, 500, 300, 150, 40, 10, 200), R(2, 300, 350, 250, 80, 20, 100),
			R(3, 100, 300, 400, 150, 50, 0), R(4, 650, 250, 80, 15, 5, 0));
		Table(new LevelExperienceDB(), "id level experience", R(1, 1, 100), R(2, 2, 150), R(3, 3, 200), R(4, 5, 300));
		Table(new AchievementsDB(), "id str_id max_progress description", R(1, "first_victory", 1, "achievement_first_victory"));
		Table(new AchievementsByStoreDB(), "id str_id store_id sku", R(1, "first_victory", 1, "first_victory"));
		Table(new BuffsDB(), "id condition_type event_type use_type special_type card_id value use_count", R(1, 0, 0, 0, 0, 0, 1, 0));
		Table(new AIDataDB(), "id str_id data", R(1, "default", ""));
		// A quest_id of the form scene_victory matches the reward id Mission gives its victory
		// event. Reward 4 is the starter_pack reward that the suggestion below points to.
		Table(new RewardsDB(), "id reward_id quest_id link_type type value",
			R(1, 1, "0_01_jungle_victory", 0, 2, 100), R(2, 1, "0_01_jungle_victory", 0, 1, 1010),
			R(3, 2, "1_01_jungle_victory", 0, 2, 150), R(4, 2, "1_01_jungle_victory", 0, 0, 0),
			R(5, 3, "base_game", 1, 2, 100), R(7, 4, "starter_pack", 0, 2, 500),
			R(8, 5, "promo_site", 0, 2, 50));
		// Every target gets slot 0 with two choices of extra cards (the only bonus a mate's screen takes); the hero's genetic
		// and armour targets (0-3) get slot 1 too (ids 19-26). The hero's slot 0 opens at level 1, every other slot at level 2.
		// An upgrade's own level is the one its cards count from: 1, which no mate reaches by levelling up (that would grant it).
		Table(new UpgradesDB(), "id target_type slot_index level bonus_type value value2 visual_bonus image_name",
			Enumerable.Range(0, 26).Select(n => R(n + 1, n < 18 ? n / 2 : n / 2 - 9, n < 18 ? 0 : 1, 1, 0, n % 2 == 0 ? 1010 : 1020, 1, -1, "upgrade_cards")).ToArray());
		// Thirteen slots: ids 1-9 are slot 0 of targets 0-8, and ids 10-13 are slot 1 of targets
		// 0-3. For example, n = 3 is target 3, slot 0, level 1, while n = 9 is target 0, slot 1,
		// level 2.
		Table(new UpgradeSlotsDB(), "id target_type slot_index level price",
			Enumerable.Range(0, 13).Select(n => R(n + 1, n < 9 ? n : n - 9, n < 9 ? 0 : 1, n < 4 ? 1 : 2, 100)).ToArray());
		Table(new PvpGroupsDB(), "id group_index subgroup_index required_rating victory_credits",
			R(0, 0, 0, 2000, 100), R(1, 1, 0, 1000, 60), R(2, 2, 0, 0, 30));
		// A paid in-app grants its credits only: the starter pack's (product 5) are all that its offer, reward 4, holds.
		Table(new InappsDB(), "id product product_id credits", Enumerable.Range(0, 6)
			.Select(n => R(n, n, n < 5 ? "credits_pack" + (n + 1) : "starter_pack", new[] { 500, 1200, 2500, 6500, 14000, 500 }[n])).ToArray());
		Table(new DailyRewardsDB(), "id credits parts revive_runes craft_runes boosters required_days expiration_days chance_multiplier",
			R(1, 50, 0, 0, 0, 0, 0, 0, 10), R(2, 0, 20, 0, 0, 0, 0, 0, 5), R(3, 0, 0, 1, 0, 0, 1, 0, 3), R(4, 0, 0, 0, 0, 1, 3, 0, 1));
		// Points at in-app 5, the starter_pack row, and at reward 4.
		Table(new SuggestionsDB(), "id str_id inapp_id discount reward_id", R(1, "suggestion.starter.pack", 5, 50, 4));
		Table(new LanguagesDB(), "id name localized_name", R(1, "English", "English"), R(2, "Russian", "Русский"));

		// Runs after the tables; Account reads the free deck ids and the deck contents through
		// GameParameters and DecksDB.
		Account();
		// Level units: unit data id, i, j.
		Mission("0_01_jungle", 1, MedkitChallenge(), 101, 4, 6);
		// Three enemies: cultists at (2, 6) and (5, 6), and a cultist_gunner at (4, 7).
		Mission("1_01_jungle", 2, null, 101, 2, 6, 101, 5, 6, 102, 4, 7);
	}

	static object[] R(params object[] values) { return values; }

	static int[] I(params int[] values) { return values; }

	// Card id and copies, pairwise.
	static int[] Deck(params int[] pairs)
	{
		// Example: Deck(1001, 1, 1010, 1, 1020, 1) returns [1001, 1010, 1020]. An odd-length
		// argument list throws when the last count is read.
		var ids = new List<int>();
		for (int k = 0; k < pairs.Length; k += 2) ids.AddRange(Enumerable.Repeat(pairs[k], pairs[k + 1]));
		return ids.ToArray();
	}

	/// <summary>
	/// Fills the 21 positional columns from the row, then zero defaults, then the trigger columns.
	/// A trigger value therefore replaces a zero set earlier under the same name, such as
	/// trigger_condition1_type.
	/// </summary>
	static ValuesMap Card(int[] c, string name)
	{
		var map = new ValuesMap { { "name", name }, { "image_name", "card_" + name }, { "trigger_card_remains", false } };
		string[] cols = ("id type selection_type targets_type hand_type effort accuracy area_type range radius move_points_bonus ammo_capacity " +
			"weapon craft_group action_type action_parameter1 action_parameter2 action_parameter3 rarity lesser_card_id greater_card_id").Split(' ');
		for (int k = 0; k < cols.Length; k++) map[cols[k]] = c[k];
		foreach (string col in "second_name_id description_template_id backside_text_id targets_num action_visual_effect additional_action_parameter1 additional_action_parameter2 additional_action_parameter3 additional_action_visual_effect additional_action_target trigger_condition1_type trigger_condition1_check_when trigger_condition2_type trigger_condition2_check_when trigger_condition1_param2 trigger_condition2_param1 trigger_condition2_param2 trigger_action_visual_effect".Split(' '))
			map[col] = 0;
		// Example: 1035 gets 4 in trigger_action_parameter1, the 4 of its hit. Cards with no entry
		// get a zero array the size of TriggerColumns.
		int[] trigger = Triggers.ContainsKey(c[0]) ? Triggers[c[0]] : new int[TriggerColumns.Length];
		for (int k = 0; k < TriggerColumns.Length; k++) map[TriggerColumns[k]] = trigger[k];
		map["additional_action_type"] = -1;
		map["amount_restriction"] = 4;
		// One compatibility flag per armour type, all set to true.
		for (int k = 0; k < AccountData.ARMORS_COUNT; k++) map["armor_type" + k + "_compatible"] = true;
		return map;
	}

	/// <summary>
	/// Clears the database first so only the given rows are saved. A row whose first item is a
	/// ValuesMap is used as is; any other row is mapped by position onto columns, which must then
	/// be non-null and no longer than the row.
	/// </summary>
	static void Table(IDatabase db, string columns, params object[][] rows)
	{
		db.Clear();
		foreach (object[] row in rows)
		{
			var map = row[0] as ValuesMap;
			if (map == null)
			{
				map = new ValuesMap();
				string[] cols = columns.Split(' ');
				for (int k = 0; k < cols.Length; k++) map[cols[k]] = row[k];
			}
			db.AddItem(map);
		}
		// The file name comes from the database's own GetFileName; File.Create overwrites any
		// earlier export of the same table.
		using (var stream = File.Create(Path.Combine(_dir, db.GetFileName() + ".bytes"))) db.Save(stream);
	}

	// Level 1, every armour unlocked with its free deck, five rested mates, two of them selected.
	static void Account()
	{
		// The five cash values equal account_credits, account_parts, account_life_runes,
		// account_iron_runes and account_boosters in Parameters, in that order.
		var account = new AccountData { id = 1, name = "Player", level = 1, cash = new[] { 1000, 100, 3, 3, 1 } };
		// One config per mate, all at level 1.
		account.matesData = Enumerable.Range(0, AccountData.MATES_COUNT).Select(n => new AccountData.MateConfig { level = 1 }).ToArray();
		account.selectedMates = new[] { AccountData.PlayerUnits.Mate1, AccountData.PlayerUnits.Mate2 };
		for (int armor = 0; armor < AccountData.ARMORS_COUNT; armor++)
		{
			var deck = new AccountData.AccountDeck();
			foreach (var card in DecksDB.GetAsAccountDeck(GameParameters.GetArmorFreeDeckId((AccountData.ArmorType)armor)))
			{
				deck.cards.Add(new AccountData.DeckCard { cardId = card.Key, count = card.Value });
				AccountData.AccountCard owned;
				// A card found in several free decks is owned once at its largest single-deck
				// count, not the sum: 4 copies in one deck and 2 in another leave 4 owned.
				if (!account.cardsOwned.TryGetValue(card.Key, out owned))
					account.cardsOwned[card.Key] = owned = new AccountData.AccountCard { cardId = card.Key };
				owned.count = Math.Max(owned.count, card.Value);
			}
			account.decks[armor] = deck;
		}
		using (var stream = File.Create(Path.Combine(_dir, "fake_account_data.bytes"))) account.Write(stream);
	}

	// The tutorial's optional challenge: a player unit (quest object 1) uses a medkit; the hero then speaks.
	static QuestEvent MedkitChallenge()
	{
		var medkit = new QuestEvent("use_medkit", 1, null) { challengeId = 3 };
		medkit.SetTextId("objective_use_medkit");
		var use = new QuestCondition { type = QuestCondition.Type.UnitUseCard };
		use.parameters[QuestCondition.KEY_QUEST_OBJECT_ID] = 1;
		// The card used must be 5030, the medkit row in Cards.
		use.parameters[QuestCondition.KEY_VALUE] = 5030;
		use.SetTextId("objective_use_medkit");
		medkit.AddCondition(use);
		var message = new QuestEffect { type = QuestEffect.Type.GameMessage };
		// Character 1 is the hero row in CharactersDB.
		message.parameters[QuestEffect.KEY_CHARACTER_ID] = 1;
		message.parameters[QuestEffect.KEY_STR_TEXT] = "story_medkit_used";
		medkit.AddEffect(message);
		return medkit;
	}

	// An 8x8 open map linked to its side neighbours, the player spawner in the bottom rows, the enemies
	// (team 1) as level units, and the events: no enemy left wins the mission for team 0, then any extra one.
	static void Mission(string scene, int challengeId, QuestEvent extra, params int[] enemies)
	{
		const int size = 8;
		// The level file is a flat binary layout, so each count written below must match the
		// number of items written right after it.
		using (var w = new BinaryWriter(File.Create(Path.Combine(_dir, scene + ".bytes"))))
		{
			w.Write(LevelData.VERSION);
			w.Write(0);
			w.Write(0);
			w.Write(size);
			w.Write(size);
			// Cell count, 64 for size 8, followed by five bytes per cell starting with its i and
			// j.
			w.Write(size * size);
			for (int i = 0; i < size; i++)
				for (int j = 0; j < size; j++)
					w.Write(new byte[] { (byte)i, (byte)j, 0, 1, 0 });
			// Link count: each cell links down and right when that neighbour is in bounds, giving
			// 8 x 7 vertical plus 8 x 7 horizontal, 112 in all.
			w.Write(2 * size * (size - 1));
			for (int i = 0; i < size; i++)
				for (int j = 0; j < size; j++)
				{
					if (i + 1 < size) w.Write(new byte[] { (byte)i, (byte)j, (byte)(i + 1), (byte)j });
					if (j + 1 < size) w.Write(new byte[] { (byte)i, (byte)j, (byte)i, (byte)(j + 1) });
				}
			w.Write(1);
			foreach (int v in new[] { 0, 1, 0, 6 }) w.Write(v);
			w.Write(true);
			w.Write(true);
			w.Write((byte)0);
			w.Write(6);
			// Six spawner cells: k = 0 to 5 gives i = 2, 3, 4 with j = 0, then the same three with
			// j = 1.
			for (int k = 0; k < 6; k++) w.Write(new byte[] { (byte)(2 + k % 3), (byte)(k / 3), 0 });
			// Player unit ids, the same as the hero and mate rows of UnitsDB.
			int[] squad = { 1, 2, 3, 11, 12, 13, 14, 15 };
			w.Write(squad.Length);
			foreach (int id in squad) w.Write(id);
			// enemies is read in triplets, so 9 values give 3 units.
			w.Write(enemies.Length / 3);
			for (int k = 0; k < enemies.Length; k += 3)
			{
				// Level unit ids count up from 10: the second enemy (k = 3) gets 11.
				w.Write(10 + k / 3);
				// The triplet's i and j are written as single bytes, so they must fit 0-255; on
				// this map they stay within 0-7.
				w.Write(new byte[] { (byte)enemies[k + 1], (byte)enemies[k + 2] });
				w.Write(1);
				w.Write((byte)1);
				w.Write(enemies[k]);
				w.Write(1);
				w.Write((byte)1);
			}
			w.Write(0);
		}

		var victory = new QuestEvent("victory", 0, null) { isShowAsObjective = true, challengeId = challengeId };
		victory.SetTextId("objective_kill_all_enemies");
		// Met when team 1 has no units left on the level.
		var condition = new QuestCondition { type = QuestCondition.Type.UnitsOnLevelLessOrEqual };
		condition.parameters[QuestCondition.KEY_TEAM] = 1;
		condition.parameters[QuestCondition.KEY_COUNT] = 0;
		condition.SetTextId("objective_kill_all_enemies");
		victory.AddCondition(condition);
		var reward = new QuestEffect { type = QuestEffect.Type.Reward };
		// The reward id, such as 0_01_jungle_victory, matches a quest_id in RewardsDB.
		reward.parameters[QuestEffect.KEY_STR_REWARD_ID] = scene + "_victory";
		victory.AddEffect(reward);
		var win = new QuestEffect { type = QuestEffect.Type.WinMission };
		win.parameters[QuestEffect.KEY_VALUE] = 0;
		victory.AddEffect(win);
		var events = new QuestEventManager();
		events.AddEvent(victory);
		// An extra event, when one is given, is added after the victory event.
		if (extra != null)
			events.AddEvent(extra);
		// Events go to a file named after the scene plus _events.bytes, beside the level file.
		using (var stream = File.Create(Path.Combine(_dir, scene + "_events.bytes"))) events.Save(stream);
	}
}
