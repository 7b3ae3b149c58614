/*
 * Checks the exported table files against what GameDataManager loads. The first test forces a
 * reload and compares the loaded table names with the files in the Export folder. It leaves out
 * each mission's scene and scene "_events" files and the fake account file. It then checks the
 * cards' weapons, and that the offline account written back out matches its shipped file. The
 * second test feeds one table with its first byte changed, expecting no rows, then the intact
 * bytes, expecting some.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroVan;
using SelroVan.GameData;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
	static byte[] Shipped(string file)
	{
		return File.ReadAllBytes(Path.Combine(EngineLoop.dataFolder, "Export", file + ".bytes"));
	}

	[Fact]
	public void ShippedDataLoadsThroughGameDataManager()
	{
		// Sets the private static _loaded flag to false through reflection, so the
		// CheckDataIsLoaded call below sees the data as not yet loaded.
		typeof(GameDataManager).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		GameDataManager.CheckDataIsLoaded();

		// Every table that GameDataManager loads is read from its shipped file, and every shipped table file is loaded.
		var levelFiles = MissionsDB.Iterator().Cast<MissionData>().SelectMany(m => new[] { m.sceneName, m.sceneName + "_events" });
		var tableFiles = Directory.GetFiles(Path.Combine(EngineLoop.dataFolder, "Export")).Select(Path.GetFileNameWithoutExtension)
			.Except(levelFiles).Except(new[] { Constants.FAKE_ACCOUNT_FILE });
		Assert.Equal(tableFiles.OrderBy(f => f), GameDataManager.GetDataHashes().Keys.OrderBy(f => f));
		Assert.True(DecksDB.Contains(GameParameters.GetArmorFreeDeckId(AccountData.ArmorType.Scout)));

		var armed = CardsDB.Iterator().Where(c => c.weaponId != 0).ToList();
		Assert.NotEmpty(armed);
		Assert.All(armed, c => Assert.Equal(c.weaponId, c.weapon.id));

		Constants.IS_OFFLINE_BUILD = true;
		AccountData account = Utils.LoadAccount();
		Assert.All(account.decks[(int)account.selectedArmor].cards, c => Assert.NotNull(CardsDB.Get(c.cardId)));
		Assert.Equal(AccountData.MATES_COUNT, account.matesData.Length);
		var written = new MemoryStream();
		account.Write(written);
		// The account is written out again and must equal the shipped fake account file byte for
		// byte, so reading and writing keep every field as shipped.
		Assert.Equal(Shipped(Constants.FAKE_ACCOUNT_FILE), written.ToArray());
	}

	// AbstractDB tables carry an int version and throw; Cards carries a byte and only logs. Either way no row is taken.
	[Theory]
	[InlineData("MissionsDB")]
	[InlineData("Cards")]
	public void TableOfWrongVersionIsRefused(string file)
	{
		Func<int> rows = () => file == "Cards" ? CardsDB.Iterator().Count() : MissionsDB.Count();
		byte[] good = Shipped(file), bad = (byte[])good.Clone();
		// Changing the first byte alters the stored version. Record.Exception absorbs the throw
		// from the int-versioned table, so both cases reach the row count.
		bad[0]++;
		Record.Exception(() => GameDataManager.SaveData(new Dictionary<string, byte[]> { { file, bad } }));
		Assert.Equal(0, rows());

		GameDataManager.SaveData(new Dictionary<string, byte[]> { { file, good } });
		Assert.True(rows() > 0);
	}
}
