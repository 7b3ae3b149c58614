using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// Loads every data table once: from the copy the server last sent (SaveData), else from
/// Resources/Export/<file name>.
/// </summary>
public static class GameDataManager
{
	private const string LANGUAGE_KEY = "Language";
	private const string SAVED_PREFIX = "data_";

	// In load order: cards and weapons before CardsDB.Link, cards before decks.
	private static readonly IDatabase[] Tables = {
		new GameParameters(), new CardsDB(), new WeaponsVisualDB(), new DecksDB(), new UnitsDB(), new MissionsDB(),
		new ChallengesDB(), new CharactersDB(), new ColorsDB(), new CraftChancesDB(), new LevelExperienceDB(),
		new AchievementsDB(), new AchievementsByStoreDB(), new BuffsDB(), new AIDataDB(), new RewardsDB(),
		new UpgradesDB(), new UpgradeSlotsDB(), new PvpGroupsDB(), new InappsDB(), new DailyRewardsDB(),
		new SuggestionsDB(), new LanguagesDB()
	};

	private static bool _loaded;

	public static void CheckDataIsLoaded()
	{
		if (_loaded) return;
		foreach (IDatabase table in Tables)
		{
			table.Clear();
			using (Stream stream = OpenData(table.GetFileName()))
			{
				if (stream == null) Log.Error("No data file for table: " + table.GetFileName());
				else table.Load(stream);
			}
			if (table is WeaponsVisualDB) CardsDB.Link();
		}
		_loaded = true;
		Localization.language = PlayerPrefs.GetString(LANGUAGE_KEY, LocalizationUtils.GetDefaultLanguageName());
	}

	// MD5 of each table's current file, by file name.
	public static Dictionary<string, byte[]> GetDataHashes()
	{
		var hashes = new Dictionary<string, byte[]>();
		foreach (IDatabase table in Tables)
		{
			using (Stream stream = OpenData(table.GetFileName()))
			{
				if (stream == null) continue;
				var bytes = new MemoryStream();
				stream.CopyTo(bytes);
				hashes[table.GetFileName()] = GameUtils.CalculateMD5Hash(bytes.ToArray());
			}
		}
		return hashes;
	}

	// Stores the tables the server sent (file name to bytes) and reloads everything.
	public static void SaveData(Dictionary<string, byte[]> data)
	{
		if (data == null || data.Count == 0) return;
		foreach (var pair in data)
		{
			File.WriteAllBytes(Application.persistentDataPath + "/" + SAVED_PREFIX + pair.Key, pair.Value);
		}
		_loaded = false;
		CheckDataIsLoaded();
	}

	public static void SetCurrentLanguage(string language)
	{
		PlayerPrefs.SetString(LANGUAGE_KEY, language);
		PlayerPrefs.Save();
		Localization.language = language;
	}

	private static Stream OpenData(string fileName)
	{
		return Utils.OpenPersistentFileInput(SAVED_PREFIX + fileName) ?? Utils.LoadBinary("Export/" + fileName);
	}
}
