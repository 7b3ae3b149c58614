/*
 * Gathers shared game helpers: random numbers, grid cell occupancy and direction checks, attack
 * range tests, UTC millisecond time, save-game reading and writing, MD5 digests, bit flags for
 * tutorial progress stored in account prefs, reward assembly and applying upgrades to units. The
 * methods share no state apart from one static Random instance. LoadSavedGame must read fields in
 * the same order the save stream was written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SelroVan;
using SelroVan.GameData;

public static class GameUtils
{
	/// <summary>
	/// Plain holder filled by LoadSavedGame with the turn and end-of-game state that follows the
	/// level data.
	/// </summary>
	public class SavedGameData
	{
		public int currentUnitId;
		public int diedHeroId;
		public bool isHeroRevived;
		public bool isGameEnded;
		public int winnerTeam;
		public bool needGenerateGameEndedEvent;
		public bool canUnitTurn;
	}

	/// <summary>
	/// GetReward sets either array only when it has content, so a consumer may see cash, cards or
	/// both as null.
	/// </summary>
	[SendableClassAttribute]
	public class CashAndCardsReward
	{
		[Data(code = 0, isOptional = true)]
		public int[] cash;

		[Data(code = 1, isOptional = true)]
		public int[] cards;
	}

	private static readonly System.Random rnd = new System.Random();

	/// <summary>
	/// Returns a value from 0 to max - 1; a negative max throws ArgumentOutOfRangeException.
	/// RandomRange includes min and excludes max.
	/// </summary>
	public static int Random( int max )
	{
		return rnd.Next(max);
	}

	public static int RandomRange(int min, int max)
	{
		return rnd.Next(min, max);
	}
	
	public static float Random(float max)
	{
		return max * (float)rnd.NextDouble();
	}

	/// <summary>
	/// Checks every cell the unit would cover when placed at cell. A null cell, or one busy with a
	/// different occupant, rejects the placement. Cells the unit already holds pass, so it can
	/// shift in place. The &amp;&amp; binds before the ||.
	/// </summary>
	public static bool CanUnitOccupyCell(CellData cell, ServerUnit unit)
	{
		var cells = unit.GetOccupiedCells(cell);
		foreach (var s in cells)
		{
			if (s == null || s.isBusy && s.occupant != unit)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Rejects only null cells and cells that are busy with no occupant, so cells held by any unit
	/// pass.
	/// </summary>
	public static bool CanUnitOccupyCellIgnoreUnits(CellData cell, ServerUnit unit)
	{
		var cells = unit.GetOccupiedCells(cell);
		// ReSharper disable LoopCanBeConvertedToQuery
		foreach (var s in cells)
		{
			if (s == null || s.isBusy && s.occupant == null)
			{
				return false;
			}
		}
		// ReSharper restore LoopCanBeConvertedToQuery

		return true;
	}
	
	/// <summary>
	/// Picks the dominant axis. When |di| &lt; |dj| the move is vertical; ties go to the horizontal
	/// axis. Example: from (2,2) to (5,3) gives di = -3 and dj = -1, so the move is horizontal, and
	/// to.i &gt; from.i returns Right. The same cell twice returns Up.
	/// </summary>
	public static ServerUnit.Direction GetDirection(CellData from, CellData to)
	{
		int di = from.i - to.i;
		int dj = from.j - to.j;

		if (Math.Abs(di) < Math.Abs(dj))
		{
			di = 0;
		}
		
		if (di == 0)
		{
			if (to.j < from.j)
			{
				return ServerUnit.Direction.Down;
			}
			return ServerUnit.Direction.Up;
		}
		
		if (to.i < from.i)
		{
			return ServerUnit.Direction.Left;
		}
		return ServerUnit.Direction.Right;
	}

	public static T Clamp<T>(T value, T min, T max) where T : IComparable<T> 
	{
		if (value.CompareTo(max) > 0)
		{
			return max;
		}
		if (value.CompareTo(min) < 0)
		{
			return min;
		}

		return value;
	}

	/// <summary>
	/// Uses the axes of GetDirection: Up is j + 1, Right is i + 1. Any other enum value returns
	/// null.
	/// </summary>
	public static CellData GetCellInDirection(CellMapData map, CellData cell, ServerUnit.Direction direction)
	{
		switch (direction)
		{
			case ServerUnit.Direction.Down:
				return map.GetCellData(cell.i, cell.j - 1);
			case ServerUnit.Direction.Up:
				return map.GetCellData(cell.i, cell.j + 1);
			case ServerUnit.Direction.Left:
				return map.GetCellData(cell.i - 1, cell.j);
			case ServerUnit.Direction.Right:
				return map.GetCellData(cell.i + 1, cell.j);
		}
		return null;
	}

	/// <summary>
	/// Places the card's area in front of each front cell in turn. It returns on the first enemy
	/// cell that lies inside the area and has an unobstructed trace by the map's IsShootable. Only
	/// on true is enemyCell overwritten. The one area object is re-initialised for each front cell.
	/// </summary>
	public static bool CanAttack(ServerUnit unit, CellData unitCell, ServerUnit enemy, CardData card, ServerUnit.Direction direction, ref CellData enemyCell)
	{
		var area = SelroVan.Areas.AreaFactory.Create(card.areaType);
		var cells = unit.GetFrontCells(unitCell);
		foreach (var cell in cells)
		{
			area.Init(cell.i, cell.j, direction, card.range);
			var enemyCells = enemy.GetOccupiedCells();
			foreach (var enemyCellData in enemyCells)
			{
				if (!area.IsInside(enemyCellData.i, enemyCellData.j))
				{
					continue;
				}
				if (!BulletTracer.Trace(cell.i, cell.j, enemyCellData.i, enemyCellData.j, unit.GetLevelData().map.IsShootable))
				{
					continue;
				}
				
				enemyCell = enemyCellData;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns 2, or 1 when the mission forces a mate.
	/// </summary>
	public static int GetMissionMatesCount(MissionData missionData)
	{
		return 2 + (missionData.forcedMateId > 0 ? -1 : 0);
	}

	public static long CurrentTime()
	{
		return DateTime.UtcNow.Ticks / TICKS_IN_MILLIS;
	}
	
	/// <summary>
	/// Counts milliseconds to the next UTC day boundary. Example: at 2.5 days, 216,000,000 /
	/// 86,400,000 = 2, then (2 + 1) * 86,400,000 - 216,000,000 = 43,200,000, which is 12 hours.
	/// Exactly on a boundary it returns a full day.
	/// </summary>
	public static long TimeTillNextDay()
	{
		long currentTime = CurrentTime();
		return (currentTime / MILLIS_PER_DAY + 1) * MILLIS_PER_DAY - currentTime;
	}
	
	/// <summary>
	/// GetSpawnerId reverses this offset: spawner 7 becomes group 100007, and 100007 becomes 7
	/// again.
	/// </summary>
	public static int GetCreepGroup(int spawnerId)
	{
		return 100000 + spawnerId;
	}

	public static int GetSpawnerId(int creepGroup)
	{
		return creepGroup - 100000;
	}

	private const int BYTES_PER_TUTORIAL = 3;// 1 bit per phase, 24 phases at max per tutorial
	public const long MILLIS_PER_DAY = 86400000;
	public const int MAX_COMPANIONS_PER_MISSION = 2;
	public const long TICKS_IN_MILLIS = TimeSpan.TicksPerSecond / 1000;

	/// <summary>
	/// The version byte must be read first, because both level.Load and the canUnitTurn field
	/// depend on it. Saves of version 3 or lower have no canUnitTurn byte, so it stays false.
	/// </summary>
	public static SavedGameData LoadSavedGame(BinaryReader reader, LevelData level)
	{
		var saveVersion = reader.ReadByte();
		level.Load(reader, saveVersion);
		var data = new SavedGameData();
		data.currentUnitId = reader.ReadInt32();
		if (saveVersion > 3)
		{
			data.canUnitTurn = reader.ReadBoolean();
		}
		data.diedHeroId = reader.ReadInt32();
		data.isHeroRevived = reader.ReadBoolean();
		data.isGameEnded = reader.ReadBoolean();
		data.winnerTeam = reader.ReadInt32();
		data.needGenerateGameEndedEvent = reader.ReadBoolean();
		return data;
	}

	public static byte[] CreateSaveGame(ServerGameLogic serverLogic)
	{
		var ms = new MemoryStream();
		var writer = new BinaryWriter(ms);
		serverLogic.Save(writer);
		writer.Close();
		return ms.ToArray();
	}

	/// <summary>
	/// Copies into a new array one element longer, so each call is O(n). A null array throws.
	/// </summary>
	public static void AddToArray<T>(T item, ref T[] array)
	{
		T[] newArray = new T[array.Length + 1];
		Array.Copy(array, newArray, array.Length);
		newArray[newArray.Length - 1] = item;
		array = newArray;
	}

	public static byte[] CalculateMD5Hash(byte[] inputBytes)
	{
		MD5 md5 = MD5.Create();
		return md5.ComputeHash(inputBytes);
	}

	/// <summary>
	/// Sums the 16 digest bytes, so the result lies from 0 to 4080.
	/// </summary>
	public static int CalculateMD5HashInt(byte[] inputBytes)
	{
		MD5 md5 = MD5.Create();
		var data = md5.ComputeHash(inputBytes);
		int result = 0;
		foreach (var b in data)
		{
			result += b;
		}
		return result; 
	}

	public static String CalculateMD5HashString(byte[] inputBytes)
	{
		MD5 md5 = MD5.Create();
		byte[] hash = md5.ComputeHash(inputBytes);
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString("X2"));
		}
		return sb.ToString();
	}

    public static void SetTutorialCompleted( AccountData account, int tutorialIndex )
    {
        SetTutorialPhaseCompleted(account, tutorialIndex, -1);
    }

	/// <summary>
	/// Phase -1 marks the whole tutorial. After the +1 shift, each tutorial owns 3 pref bytes.
	/// Example: tutorial 2, phase 9 gives phaseIndex 10, pref 2 * 3 + 10 / 8 = 7, and bit 10 % 8 =
	/// 2, so the mask is 4. Here % binds before &lt;&lt;.
	/// </summary>
	public static void SetTutorialPhaseCompleted(AccountData account, int tutorialIndex, int phaseIndex, bool complete = true)
	{
		phaseIndex += 1;	// vault id starts at 1
		if (tutorialIndex < 0 || tutorialIndex > 16 || phaseIndex < 0 || phaseIndex > 23)
		{
			throw new Exception("Wrong parameters: tutorialIndex=" + tutorialIndex + ", phaseIndex=" + phaseIndex);
		}
		var pref = tutorialIndex * BYTES_PER_TUTORIAL + phaseIndex / 8;
		var bytes = account.GetPref(pref);
		bytes = complete ? (byte)(bytes | (1 << phaseIndex % 8)) : (byte)(bytes & ~(1 << phaseIndex % 8));
		account.SetPref(pref, bytes);
	}

    public static bool IsTutorialCompleted( AccountData account, int tutorialIndex )
    {
        return IsTutorialPhaseCompleted(account, tutorialIndex, -1);
    }

	public static bool IsTutorialPhaseCompleted(AccountData account, int tutorialIndex, int phaseIndex)
	{
		phaseIndex += 1;	// vault id starts at 1
		if (tutorialIndex < 0 || tutorialIndex > 16 || phaseIndex < 0 || phaseIndex > 23)
		{
			throw new Exception("Wrong parameters: tutorialIndex=" + tutorialIndex + ", phaseIndex=" + phaseIndex);
		}
		var pref = tutorialIndex * BYTES_PER_TUTORIAL + phaseIndex / 8;
		var bytes = account.GetPref(pref);
		return (bytes & (1 << phaseIndex % 8)) != 0;
	}

	/// <summary>
	/// Adds up the cash values by index and lists one card per card reward. Returns null when every
	/// cash value is 0 and no card was found. Cash is kept if any value is non-zero, negative
	/// values included.
	/// </summary>
	public static CashAndCardsReward GetReward(int rewardId, AccountData account)
	{
		List<int>	cards = new List<int>();
		int[] cash = OperationsCalculator.CreateCashArray(0, 0, 0, 0, 0);
		bool hasCash = false;
		
		RewardItemData[] rewards = RewardsDB.GetRewards(rewardId);
		foreach (var reward in rewards)
		{
			if (reward.IsCard())
			{
				cards.Add(reward.GetCard(account));
			}
			else if (reward.IsCash())
			{
				var cashIndex = reward.GetCashIndex();
				cash[cashIndex] += reward.value;
				hasCash |= reward.value != 0;
			}
		}
		
		GameUtils.CashAndCardsReward result = null;
		if (hasCash)
		{
			result = new GameUtils.CashAndCardsReward() { cash = cash };
		}
		if (cards.Count > 0)
		{
			if (result == null)
			{
				result = new GameUtils.CashAndCardsReward();
			}
			result.cards = cards.ToArray();
		}
		return result;
	}

	public static int CurrentDay()
	{
		return (int)(CurrentTime() / MILLIS_PER_DAY);
	}

	/// <summary>
	/// Mates get upgrades for their own target type, and then every player unit gets the hero
	/// target pass. Hero and ForcedMate units get only the hero pass; None units get nothing.
	/// </summary>
	public static void ApplyUpgrades(AccountData.ArmorType heroArmor, IEnumerable<int> upgrades, ServerUnit unit)
	{
		if (unit.playerUnitType != AccountData.PlayerUnits.None && unit.playerUnitType != AccountData.PlayerUnits.ForcedMate && unit.playerUnitType != AccountData.PlayerUnits.Hero)
		{
			ApplyUpgrades(heroArmor, upgrades, AccountData.GetUnitTargetType(unit.playerUnitType), unit);
		}

		if (unit.playerUnitType != AccountData.PlayerUnits.None)
		{
			ApplyUpgrades(heroArmor, upgrades, AccountData.GetUnitTargetType(AccountData.PlayerUnits.Hero), unit);
		}
	}

	private static void ApplyUpgrades(AccountData.ArmorType heroArmor, IEnumerable<int> upgrades, UpgradeData.TargetType upgradeType, ServerUnit unit)
	{
		// For a HeroGenetic target, the armor-specific upgrade type is applied first, before the
		// generic pass below.
		if (upgradeType == UpgradeData.TargetType.HeroGenetic)
		{
			ApplyUpgrades(heroArmor, upgrades, AccountData.GetArmorUpgradeType(heroArmor), unit);
		}
		foreach (var upgradeId in upgrades)
		{
			var upgrade = UpgradesDB.Get(upgradeId);
			if (upgrade.IsValidFor(unit, upgradeType))
			{
				upgrade.Apply(unit);
			}
		}
	}
}
