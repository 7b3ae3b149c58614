/*
 * Holds one player's persistent account state and converts it to and from a versioned binary
 * stream. That state covers level and experience, currency slots, mate configs, owned cards, one
 * deck per armor, upgrades, challenges, preferences and craft groups. The stream constructor must
 * read sections in exactly the order Write emits them, and it branches on the stored version to
 * accept older layouts. Many helpers turn enum values into array indices or upgrade target types
 * by fixed offsets, so the numeric order of the nested enums matters. The same file also declares
 * table rows and databases for achievements, per-store achievement SKUs and buffs.
 */
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.QuestEvents;

namespace SelroVan.GameData
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// The binary pair of the stream constructor and Write is separate from the DataAttribute
	/// codes. It does not carry savedMissionId, daysInGame, lastVisit, pvpRating, the two visited
	/// flags or legendaryLadderPlace.
	/// </summary>
	[SendableClass]
	public class AccountData
	{
		/// <summary>
		/// Fixed length of prefs. The reader ignores stored bytes beyond it, and any bytes it does
		/// not get stay zero.
		/// </summary>
		public const int PREFS_SIZE = 48;

		private const int COMPANIONS_COUNT = 5;
		/// <summary>
		/// Written first by Write. The reader tests the stored value against 7 and 8 to decide
		/// which sections exist, so a layout change needs a new value and a matching branch in the
		/// reader.
		/// </summary>
		private const int                 VERSION             = 9;

		/// <summary>
		/// Number of ArmorType members, which is three. It sizes decks so that each armor's deck
		/// sits at its enum value.
		/// </summary>
		public static readonly int ARMORS_COUNT = Enum.GetNames( typeof(ArmorType) ).Length;
		public static readonly int MATES_COUNT  = Enum.GetNames( typeof(Mate) ).Length;


		#region Account's equipment, properties, etc

		[DataAttribute( code = 0 )] public         int               id;
		[DataAttribute( code = 1 )] public         string            name;
		[DataAttribute( code = 2 )] public         int               level;
		[DataAttribute( code = 3 )] public         int               heroExperience;
		[DataAttribute( code = 4 )] public         bool              isNecronAddonPurchased;
		[DataAttribute( code = 5 )] public         int               savedMissionId;
		[DataAttribute( code = 6 )] public         int[]             cash;
		/// <summary>
		/// Indexed by (int)Mate. GetMateData(PlayerUnits) subtracts 1 and GetLevelOf subtracts 4
		/// from the target type to reach the same slot.
		/// </summary>
		[DataAttribute( code = 7 )] public         MateConfig[]      matesData;
		[DataAttribute( code = 8 )] public         List<int>        completedChallenges = new List<int>();
		[DataAttribute( code = 9 )] public         List<int>        upgrades            = new List<int>();
		/// <summary>
		/// Keyed by cardId. Each value carries how many copies of that card the account owns.
		/// </summary>
		[DataAttribute( code = 10 )] public         Dictionary<int, AccountCard> cardsOwned = new Dictionary<int, AccountCard>();
		/// <summary>
		/// Indexed by (int)ArmorType. A null slot means that armor is locked, as IsArmorUnlocked
		/// and SetArmorTypeUnlocked read and write it.
		/// </summary>
		[DataAttribute( code = 11 )] public         AccountDeck[]   decks               = new AccountDeck[ARMORS_COUNT];
		[DataAttribute( code = 12 )] public         List<int>       randomMissions      = new List<int>();
		[DataAttribute( code = 13 )] public         byte[]          prefs               = new byte[PREFS_SIZE];
		[DataAttribute( code = 14 )] public         PlayerUnits[]    selectedMates       = new PlayerUnits[0];
		[DataAttribute( code = 15 )] public         ArmorType        selectedArmor;
		[DataAttribute( code = 16 )] public         bool             facebookVisited;
		[DataAttribute( code = 17 )] public         bool             twitterVisited;
		[DataAttribute( code = 18 )] public         int              daysInGame;
		[DataAttribute( code = 19 )] public         int              lastVisit;
		[DataAttribute( code = 20 )] public         int              pvpRating; // пвп рейтинг
		     /// <summary>
		     /// Starts with one entry of 0. The reader replaces it only when a version 9 or later
		     /// stream holds at least one group.
		     /// </summary>
		     public          List<int>      craftGroups = new List<int>(new int[1]);
		     public          int            legendaryLadderPlace;

		/// <summary>
		/// Set by SetPref only when a byte actually changes, and cleared by GetPrefsIfChanged.
		/// </summary>
		private          bool            _isPrefsChanged;
		/// <summary>
		/// Cache for the instance GetPvpGroup. It is checked against pvpRating on every call.
		/// </summary>
		private          PvpGroupData    pvpGroup;
		/// <summary>
		/// Static and filled on the first Hero lookup, so every instance shares it. It is indexed
		/// by ArmorType value.
		/// </summary>
		private          static   int[]  _heroPrefabs;

		#endregion


		public AccountData()
		{
		}


		/// <summary>
		/// The reader is never disposed here, so the stream stays open for the caller. Any mismatch
		/// in order or width with Write shifts every later field.
		/// </summary>
		public AccountData( Stream stream )
		{
			BinaryReader reader = new BinaryReader( stream );

			int version = reader.ReadInt32();

			id = reader.ReadInt32();
			name = reader.ReadString();
			level = reader.ReadInt32();
			heroExperience = reader.ReadInt32();
			// Stored as a single byte, matching Write.
			selectedArmor = (ArmorType)reader.ReadByte();

			isNecronAddonPurchased = reader.ReadBoolean();
			// Sized by CASH_SIZE, not by the stored count. For example, five stored values read
			// into a size-3 array keep the first three, and a shorter stored list leaves the rest
			// at 0.
			cash = new int[OperationsCalculator.CASH_SIZE];
			for( int i = 0, cashCount = reader.ReadInt32(); i < cashCount; i++ ) {
				int cashValue = reader.ReadInt32();
				if( i < cash.Length ) {
					cash[i] = cashValue;
				}
			}

			List<MateConfig> mates = new List<MateConfig>();
			for( int i = 0, matesCount = reader.ReadInt32(); i < matesCount; i++ ) {
				MateConfig mateConfig = new MateConfig();
				mateConfig.Read( reader );
				mates.Add( mateConfig );
				// Streams older than version 7 carry one extra boolean per mate. It is read and
				// dropped only to stay aligned.
				if( version < 7 ) {
					reader.ReadBoolean();
				}
			}
			matesData = mates.ToArray();

			for( int i = 0, cCount = reader.ReadInt32(); i < cCount; i++ ) {
				completedChallenges.Add( reader.ReadInt32() );
			}

			for( int i = 0, uCount = reader.ReadInt32(); i < uCount; i++ ) {
				upgrades.Add( reader.ReadInt32() );
			}

			int cardsCount = reader.ReadInt32();
			// Keeps old-format card ids in read order, because old deck entries are indices into
			// this list.
			List<int> cards = new List<int>();
			for( int i = 0; i < cardsCount; ++i ) {
				// Before version 7 each entry is a bare card id, passed to
				// AccountUtils.AddAccountCard with a count of 1.
				if( version < 7 ) {
					int cardId = reader.ReadInt32();
					cards.Add( cardId );
					AccountUtils.AddAccountCard( this, cardId, 1 );
				} else {
					AccountCard accountCard = new AccountCard {
						cardId = reader.ReadInt32(),
						count = reader.ReadInt32()
					};
					// Assigned by key, so a repeated cardId keeps the count of the last entry
					// read.
					cardsOwned[accountCard.cardId] = accountCard;
				}
			}

			int decksCount = reader.ReadInt32();
			for( int d = 0; d < decksCount; d++ ) {
				// Each deck is prefixed by a validity flag. False leaves decks[d] null, which
				// marks the armor as locked.
				bool isDeckValid = reader.ReadBoolean();
				if( !isDeckValid ) {
					continue;
				}

				AccountDeck accountDeck = new AccountDeck();
				for( int i = 0, cardsInDeckCount = reader.ReadInt32(); i < cardsInDeckCount; i++ ) {
					if( version < 7 ) {
						// Old decks hold indices into cards, and out-of-range indices are skipped.
						// Repeated ids merge into one DeckCard: indices 0, 0, 2 over cards [10,
						// 11, 12] give 10 with count 2 and 12 with count 1.
						int cardIndex = reader.ReadInt32();
						if( cardIndex < 0 || cardIndex >= cards.Count ) {
							continue;
						}
						DeckCard card = accountDeck.cards.Find( c => c.cardId == cards[cardIndex] );
						if( card == null ) {
							card = new DeckCard {
								cardId = cards[cardIndex],
								count = 1
							};
							accountDeck.cards.Add( card );
						} else {
							card.count++;
						}
					} else {
						// From version 7 on, entries are appended exactly as stored, with no
						// merging of equal ids.
						DeckCard card = new DeckCard {
							cardId = reader.ReadInt32(),
							count = reader.ReadInt32()
						};
						accountDeck.cards.Add( card );
					}
				}

				// Decks beyond ARMORS_COUNT are still read in full to keep alignment, then
				// dropped.
				if( d < decks.Length ) {
					decks[d] = accountDeck;
				}
			}

			List<PlayerUnits> units = new List<PlayerUnits>();
			for (int i = 0, unitsCount = reader.ReadInt32(); i < unitsCount; i++)
			{
				// Each unit is one byte, matching the cast in Write.
				units.Add( (PlayerUnits)reader.ReadByte() );
			}
			selectedMates = units.ToArray();
			
			// unlocked upgrade slots count, not used
			reader.ReadInt32();
			for( int i = 0, missionsCount = reader.ReadInt32(); i < missionsCount; i++ ) {
				randomMissions.Add( reader.ReadInt32() );
			}
			// prefs
			if( version > 7 ) {
				// Bytes are copied only while both the stored count and the prefs length allow.
				// Write stores exactly prefs.Length bytes.
				for( int k = 0, prefsSize = reader.ReadInt32(); k < prefsSize && k < prefs.Length; k++ ) {
					prefs[k] = reader.ReadByte();
				}
			}
			// craft groups
			if( version > 8 ) {
				int groupsCnt = reader.ReadInt32();
				// A stored count of zero keeps the default single-entry list rather than emptying
				// it.
				if( groupsCnt > 0 ) {
					craftGroups.Clear();
					for( int i = 0; i < groupsCnt; ++i ) {
						craftGroups.Add( reader.ReadInt32() );
					}
				}
			}
		}


		/// <summary>
		/// Always writes the current layout: cards as id/count pairs, with prefs and craft groups
		/// included. The writer is not disposed, so the stream stays open. cash, matesData, name,
		/// decks and the lists must be non-null, because each is dereferenced or written directly.
		/// </summary>
		public void Write( Stream output )
		{
			BinaryWriter writer = new BinaryWriter( output );

			writer.Write( VERSION );
			writer.Write( id );
			// BinaryWriter writes a length-prefixed string and throws ArgumentNullException on
			// null.
			writer.Write( name );
			writer.Write( level );
			writer.Write( heroExperience );
			writer.Write( (byte)selectedArmor );

			writer.Write( isNecronAddonPurchased );
			writer.Write( cash.Length );
			foreach( int c in cash ) {
				writer.Write( c );
			}

			writer.Write( matesData.Length );
			foreach( MateConfig config in matesData ) {
				config.Write( writer );
			}

			writer.Write( completedChallenges.Count );
			foreach( int chap in completedChallenges ) {
				writer.Write( chap );
			}

			writer.Write( upgrades.Count );
			foreach( int upg in upgrades ) {
				writer.Write( upg );
			}
			
			// Entries come out in dictionary enumeration order. The reader rebuilds the map by
			// key, so that order does not matter.
			writer.Write( cardsOwned.Count );
			foreach( AccountCard card in cardsOwned.Values ) {
				writer.Write( card.cardId );
				writer.Write( card.count );
			}

			writer.Write( decks.Length );
			foreach( AccountDeck deck in decks ) {
				// A locked armor is written as a false flag, so later decks keep their positions
				// on reload.
				if( deck == null ) {
					writer.Write( false );
				} else {
					writer.Write( true );
					writer.Write( deck.cards.Count );
					foreach( DeckCard card in deck.cards ) {
						writer.Write( card.cardId );
						writer.Write( card.count );
					}
				}
			}

			writer.Write( selectedMates.Length );
			foreach (PlayerUnits unit in selectedMates)
				writer.Write((byte)unit);
			
			// Always 0. The reader reads and discards this int, so removing it would misalign
			// every following section.
			int unlockedUpgradesCount = 0;
			writer.Write( unlockedUpgradesCount );
			writer.Write( randomMissions.Count );
			foreach( int missionId in randomMissions ) {
				writer.Write( missionId );
			}
			// preferences
			writer.Write( prefs.Length );
			foreach( byte pref in prefs ) {
				writer.Write( pref );
			}
			// craft groups
			writer.Write( craftGroups.Count );
			foreach( int craftGroup in craftGroups ) {
				writer.Write( craftGroup );
			}
		}


		/// <summary>
		/// One owned card id and how many copies the account holds. It is stored in cardsOwned
		/// under its cardId.
		/// </summary>
		[SendableClass]
		public class AccountCard
		{
			[DataAttribute( code = 0 )]
			public int cardId;

			[DataAttribute( code = 1 )]
			public int count;

			public AccountCard()
			{
			}
		}


		/// <summary>
		/// Cards for one armor, kept as id/count pairs. The conversion methods expand each pair
		/// into one entry per copy.
		/// </summary>
		[SendableClass]
		public class AccountDeck
		{
			[DataAttribute( code = 0 )]
			public List<DeckCard> cards = new List<DeckCard>();

			public AccountDeck()
			{
			}

			/// <summary>
			/// Sum of copies, not of entries: 10 with count 2 and 12 with count 1 give 3.
			/// </summary>
			public int GetCardsCount()
			{
				int count = 0;
				foreach( DeckCard card in cards ) {
					count += card.count;
				}

				return count;
			}

			/// <summary>
			/// Allocated with GetCardsCount and filled with one CardsDB.Get result per copy, in
			/// list order.
			/// </summary>
			public CardData[] ToCardsList()
			{
				CardData[] list = new CardData[GetCardsCount()];
				int index = 0;
				foreach( DeckCard card in cards ) {
					for( int j = 0; j < card.count; j++ ) {
						list[index++] = CardsDB.Get( card.cardId );
					}
				}

				return list;
			}
			/// <summary>
			/// The same expansion with ids only and no lookup: 10 with count 2 and 12 with count 1
			/// give [10, 10, 12].
			/// </summary>
			public int[] ToCardsIdsList()
			{
				int[] list = new int[GetCardsCount()];
				int index = 0;
				foreach( DeckCard card in cards ) {
					for( int j = 0; j < card.count; j++ ) {
						list[index++] = card.cardId;
					}
				}

				return list;
			}
		}


		/// <summary>
		/// One card id and its copy count inside an AccountDeck.
		/// </summary>
		[SendableClass]
		public class DeckCard
		{
			[DataAttribute( code = 0 )]
			public int cardId;

			[DataAttribute( code = 1 )]
			public int count;

			public DeckCard()
			{
			}
		}


		/// <summary>
		/// Level and rest deadline for one mate. Read and Write use a fixed 4-byte plus 8-byte
		/// layout inside the account stream.
		/// </summary>
		[SendableClass]
		public class MateConfig
		{
			[DataAttribute( code = 0 )]
			public int level;
			[DataAttribute( code = 1 )]
			public long timeWhenRested;

			public MateConfig()
			{
			}

			public void Read( BinaryReader reader )
			{
				level = reader.ReadInt32();
				timeWhenRested = reader.ReadInt64();
			}


			public void Write( BinaryWriter writer )
			{
				writer.Write( level );
				writer.Write( timeWhenRested );
			}


			/// <summary>
			/// The comparison is strict, so a time equal to timeWhenRested still counts as not
			/// rested.
			/// </summary>
			public bool IsRested()
			{
				return GameUtils.CurrentTime() > timeWhenRested;
			}


			public bool IsMaxLevelReached()
			{
				return level >= GameParameters.mateMaxLevel;
			}
		}


		/// <summary>
		/// Mate1 through Termi (1 to 5) sit one above the matching Mate values, and
		/// MateToPlayerUnit and GetMateData(PlayerUnits) depend on that. Hero, Squad and the
		/// negative members are not mate types for IsMateType.
		/// </summary>
		public enum PlayerUnits
		{
			ForcedMate = -2,
			None = -1,
			Hero = 0,
			Mate1,
			Mate2,
			Mate3,
			Scout,
			Termi,
			Squad
		};


		/// <summary>
		/// The order matches the matesData slots. MateToTarget adds 4 to these values to get
		/// upgrade target types.
		/// </summary>
		public enum Mate
		{
			Mate1,
			Mate2,
			Mate3,
			Scout,
			Termi
		};


		/// <summary>
		/// Values index decks and _heroPrefabs, and are stored as one byte.
		/// </summary>
		public enum ArmorType
		{
			PowerArmor = 0,
			Terminator,
			Scout
		}


		/// <summary>
		/// Subtracts element by element over cash.Length, so the argument needs at least that many
		/// entries. If a slot ends up negative it throws after the subtraction has been applied and
		/// without firing the change event. For example, [5, 2] charged [3, 3] becomes [2, -1] and
		/// throws for Cash1. HasEnoughCash tests the same condition without changing anything.
		/// </summary>
		public void ChargeCash( int[] cashAmmount )
		{
			for( int i = 0; i < cash.Length; i++ ) {
				cash[i] -= cashAmmount[i];
			}

			for( int i = 0; i < cash.Length; i++ ) {
				if( cash[i] < 0 ) {
					throw new Exception( "Cash" + i + " became negative after operation!" );
				}
			}

			CashChanged();
		}


		/// <summary>
		/// Adds over cash.Length entries, so the argument needs at least that many. It then fires
		/// the change event.
		/// </summary>
		public void AddCash( int[] cashAmmount )
		{
			for( int i = 0; i < cash.Length; i++ ) {
				cash[i] += cashAmmount[i];
			}

			CashChanged();
		}


		public void SetCash( int[] cashAmmount )
		{
			for( int i = 0; i < cash.Length; i++ ) {
				cash[i] = cashAmmount[i];
			}

			CashChanged();
		}


		/// <summary>
		/// Notifies the lobby only while its singleton exists, so changes made outside that scene
		/// raise no event.
		/// </summary>
		private void CashChanged()
		{
			if( SingletonOneScene<LobbyLogic>.IsExists() ) {
				SingletonOneScene<LobbyLogic>.Instance().FireAccountCashChanged();
			}
		}


		/// <summary>
		/// True only if every slot covers its cost: [5, 2] against [3, 3] fails at index 1.
		/// </summary>
		public bool HasEnoughCash( int[] cashAmmount )
		{
			for( int i = 0; i < cash.Length; i++ ) {
				if( cash[i] < cashAmmount[i] ) {
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Returns null when the selected armor is locked.
		/// </summary>
		public AccountDeck GetActiveDeck()
		{
			return GetDeck( selectedArmor );
		}


		/// <summary>
		/// Returns the largest count of the card in any single deck, not the sum. Two copies in one
		/// deck and three in another give 3. Find looks only at the first matching entry of each
		/// deck.
		/// </summary>
		public int HowManyCardsUsed( int cardId )
		{
			int max = 0;
			foreach( AccountDeck deck in decks ) {
				if( deck == null ) {
					continue;
				}

				DeckCard card = deck.cards.Find( c => c.cardId == cardId );
				if( card == null ) {
					continue;
				}

				if( card.count > max ) {
					max = card.count;
				}
			}

			return max;
		}


		/// <summary>
		/// Hero resolves through the selected armor. Squad, None and ForcedMate return -1.
		/// </summary>
		public int GetPlayerUnitDataId( PlayerUnits unit )
		{
			switch( unit ) {
				case PlayerUnits.Hero:
					if( _heroPrefabs == null ) {
						_heroPrefabs = new int[] { GameParameters.prefabPowerArmor, GameParameters.prefabTerminator, GameParameters.prefabScout };
					}
					return _heroPrefabs[(int)selectedArmor];

					// Mates
				case PlayerUnits.Mate1:
					return GameParameters.mate1Prefab;
				case PlayerUnits.Mate2:
					return GameParameters.mate2Prefab;
				case PlayerUnits.Mate3:
					return GameParameters.mate3Prefab;
				case PlayerUnits.Scout:
					return GameParameters.mate4Prefab;
				case PlayerUnits.Termi:
					return GameParameters.mate5Prefab;

				default:
					return -1;
			}
		}


		/// <summary>
		/// Unlike GetPlayerUnitDataId, any unit without a mapping throws instead of returning a
		/// sentinel.
		/// </summary>
		public static UpgradeData.TargetType GetUnitTargetType( PlayerUnits unit )
		{
			switch( unit ) {
				case PlayerUnits.Hero:
					return UpgradeData.TargetType.HeroGenetic;

					// Mates
				case PlayerUnits.Mate1:
					return UpgradeData.TargetType.Mate1;
				case PlayerUnits.Mate2:
					return UpgradeData.TargetType.Mate2;
				case PlayerUnits.Mate3:
					return UpgradeData.TargetType.Mate3;
				case PlayerUnits.Scout:
					return UpgradeData.TargetType.Mate4;
				case PlayerUnits.Termi:
					return UpgradeData.TargetType.Mate5;

				default:
					throw new Exception( "Unhandled player unit type: " + unit );
			}
		}


		public UpgradeData.TargetType GetArmorUpgradeType()
		{
			return GetArmorUpgradeType( selectedArmor );
		}


		public static UpgradeData.TargetType GetArmorUpgradeType( ArmorType selectedArmor )
		{
			switch( selectedArmor ) {
				case ArmorType.PowerArmor:
					return UpgradeData.TargetType.HeroPowerArmor;
				case ArmorType.Terminator:
					return UpgradeData.TargetType.HeroTerminator;
				case ArmorType.Scout:
					return UpgradeData.TargetType.HeroScout;
				default:
					throw new Exception( "Unhandled armor type: " + selectedArmor );
			}
		}


		/// <summary>
		/// Looks up each owned upgrade in UpgradesDB and returns the id of the first one in the
		/// same slot and target. It returns -1 if none matches.
		/// </summary>
		public int GetSlotUpgrade( UpgradeData upgradeData )
		{
			foreach( int upgradeId in upgrades ) {
				UpgradeData data = UpgradesDB.Get( upgradeId );
				if( data.slotIndex == upgradeData.slotIndex && data.targetType == upgradeData.targetType ) {
					return data.id;
				}
			}

			return -1;
		}


		/// <summary>
		/// Every hero target type returns the account level. Any other type is treated as a mate
		/// target, and type - 4 undoes MateToTarget: Mate.Scout maps to target 7 and back to
		/// matesData[3].
		/// </summary>
		public int GetLevelOf( UpgradeData.TargetType type )
		{
			if( type == UpgradeData.TargetType.HeroGenetic || type == UpgradeData.TargetType.HeroPowerArmor || type == UpgradeData.TargetType.HeroTerminator || type == UpgradeData.TargetType.HeroScout ) {
				return level;
			}
			int index = (int)type - 4;
			return matesData[index].level;
		}


		public int GetMaxLevelOf( UpgradeData.TargetType type )
		{
			if( type == UpgradeData.TargetType.HeroGenetic || type == UpgradeData.TargetType.HeroPowerArmor || type == UpgradeData.TargetType.HeroTerminator || type == UpgradeData.TargetType.HeroScout ) {
				return GameParameters.heroMaxLevel;
			}
			return GameParameters.mateMaxLevel;
		}


		/// <summary>
		/// A slot is suitable once the target's current level reaches the slot's required level.
		/// </summary>
		public bool IsSuitable( UpgradeSlotData slotData, UpgradeData.TargetType targetType )
		{
			return GetLevelOf( targetType ) >= slotData.level;
		}


		/// <summary>
		/// A slot counts as unlocked if either the upgrade or its paired upgrade is owned.
		/// </summary>
		public bool IsUpgradeSlotUnlocked( int upgradeId )
		{
			int paired = UpgradesDB.GetPairedUpgrade( upgradeId );
			return upgrades.Contains( upgradeId ) || upgrades.Contains( paired );
		}


		/// <summary>
		/// Only challenge quests that are not victory quests can count as completed. Every other
		/// quest returns false.
		/// </summary>
		public bool IsChallengeCompleted( QuestEvent quest )
		{
			if( quest.IsChallenge() && !quest.IsVictoryQuest() ) {
				return IsChallengeCompleted( quest.challengeId );
			}

			return false;
		}


		public bool IsChallengeCompleted( int challengeId )
		{
			return completedChallenges.Contains( challengeId );
		}


		/// <summary>
		/// At max level the experience is dropped entirely. Otherwise the surplus carries over and
		/// can cross several levels: at level 1 with 0 XP, gaining 250 against thresholds of 100
		/// and then 120 ends at level 3 with 30 XP. The loop ends only if each threshold is above
		/// zero.
		/// </summary>
		public void AddExperience( int xp )
		{
			int oldXP = heroExperience;
			int oldLevel = level;
			if( IsHeroReachedMaxLevel() ) {
				return;
			}

			heroExperience += xp;
			int xpNeeded = OperationsCalculator.GetHeroXpToNextLevel( level );
			if( heroExperience < xpNeeded ) {
				return;
			}

			while( heroExperience >= xpNeeded ) {
				heroExperience -= xpNeeded;
				level++;
				xpNeeded = OperationsCalculator.GetHeroXpToNextLevel( level );
			}

			int levelDelta = level - oldLevel;
			// Logged only when at least one level was gained, because the early return above skips
			// it otherwise.
			Log.Debug( "Player level up. user_id:" + id + "; name: '" + ( name != null ? name : string.Empty ) + "'; Old_level: " + oldLevel + "; Level_delta: " + levelDelta + "; New_level: " + level + "; Old_XP: " + oldXP + "; XP_delta: " + xp + "; New_XP: " + heroExperience );
		}


		/// <summary>
		/// Checks only the next threshold, so it says whether one level-up happens, not how many.
		/// </summary>
		public bool WillAccountLevelUp( int xpAdded )
		{
			if( xpAdded == 0 || IsHeroReachedMaxLevel() ) {
				return false;
			}

			int xpNeeded = OperationsCalculator.GetHeroXpToNextLevel( level );
			return heroExperience + xpAdded >= xpNeeded;
		}


		public bool IsHeroReachedMaxLevel()
		{
			return level >= GameParameters.heroMaxLevel;
		}


		/// <summary>
		/// An armor is unlocked exactly when its deck slot is non-null.
		/// </summary>
		public bool IsArmorUnlocked( ArmorType type )
		{
			return ( decks[(int)type] != null );
		}


		/// <summary>
		/// Always installs a new empty deck, so calling it for an armor that is already unlocked
		/// discards that deck's cards.
		/// </summary>
		public void SetArmorTypeUnlocked( ArmorType type )
		{
			decks[(int)type] = new AccountDeck();
		}


		/// <summary>
		/// Valid only for Mate1 through Termi, because PlayerUnits sits one above the matesData
		/// index.
		/// </summary>
		public MateConfig GetMateData( PlayerUnits selectedMate )
		{
			return matesData[(int)selectedMate - 1];
		}


		public MateConfig GetMateData( Mate mate )
		{
			return matesData[(int)mate];
		}


		/// <summary>
		/// A requirement of 0 means none. Both requirements must be satisfied.
		/// </summary>
		public bool IsMissionAvailable( MissionData missionData )
		{
			return ( missionData.requiredChallenge == 0 || IsChallengeCompleted( missionData.requiredChallenge ) ) && ( missionData.requiredChallenge2 == 0 || IsChallengeCompleted( missionData.requiredChallenge2 ) );
		}


		public AccountDeck GetDeck( ArmorType armorType )
		{
			return decks[(int)armorType];
		}


		public bool IsUpgradeSelected( int upgradeId )
		{
			return upgrades.Contains( upgradeId );
		}


		public static bool IsMateType( PlayerUnits type )
		{
			return ( type == PlayerUnits.Mate1 || type == PlayerUnits.Mate2 || type == PlayerUnits.Mate3 || type == PlayerUnits.Scout || type == PlayerUnits.Termi );
		}


		/// <summary>
		/// A mate is available once the armor it belongs to is unlocked.
		/// </summary>
		public bool IsMateUnlocked( Mate mate )
		{
			return IsArmorUnlocked( GetMateArmorType( mate ) );
		}


		public bool IsMateUnlocked( PlayerUnits mate )
		{
			return IsArmorUnlocked( GetMateArmorType( mate ) );
		}


		public static ArmorType GetMateArmorType( Mate mate )
		{
			return GetMateArmorType( MateToPlayerUnit( mate ) );
		}


		/// <summary>
		/// Scout maps to Scout armor and Termi maps to Terminator. Every other value, Hero and
		/// Squad included, falls to PowerArmor.
		/// </summary>
		public static ArmorType GetMateArmorType( PlayerUnits mate )
		{
			if( mate == PlayerUnits.Scout ) {
				return ArmorType.Scout;
			}

			if( mate == PlayerUnits.Termi ) {
				return ArmorType.Terminator;
			}

			return ArmorType.PowerArmor;
		}


		/// <summary>
		/// Offset of 4: Mate.Mate3 (2) becomes target value 6.
		/// </summary>
		public static UpgradeData.TargetType MateToTarget( Mate mate )
		{
			return (UpgradeData.TargetType)( 4 + (int)mate );
		}


		/// <summary>
		/// Offset of 1: Mate.Termi (4) becomes PlayerUnits.Termi (5).
		/// </summary>
		public static PlayerUnits MateToPlayerUnit( Mate mate )
		{
			return (PlayerUnits)( 1 + (int)mate );
		}


		public bool HasAvailableUpgradeSlots( UpgradeData.TargetType targetType )
		{
			return HasAvailableUpgradeSlots( upgrade => upgrade.targetType == targetType );
		}
		
		/// <summary>
		/// Scans every upgrade in UpgradesDB and skips those already owned, directly or through
		/// their pair, as well as those the predicate rejects. It returns true at the first
		/// remaining upgrade whose slot level the target already meets.
		/// </summary>
		public bool HasAvailableUpgradeSlots( Predicate<UpgradeData> match )
		{
			foreach( UpgradeData upgrade in UpgradesDB.Iterator() ) {
				if( IsUpgradeSlotUnlocked( upgrade.id ) || !match( upgrade ) ) {
					continue;
				}

				UpgradeSlotData slotData = UpgradeSlotsDB.Get( upgrade );
				if( IsSuitable( slotData, upgrade.targetType ) ) {
					return true;
				}
			}

			return false;
		}


		
		#region Prefs operations

		/// <summary>
		/// The key must lie within prefs, 0 to 47 by default. Writing the same value leaves the
		/// changed flag alone.
		/// </summary>
		public void SetPref( int key, byte value )
		{
			if( prefs[key] == value ) {
				return;
			}

			prefs[key] = value;
			_isPrefsChanged = true;
		}


		/// <summary>
		/// Returns the prefs array itself, not a copy, and clears the flag. Later calls return null
		/// until another SetPref changes a byte.
		/// </summary>
		public byte[] GetPrefsIfChanged()
		{
			if( _isPrefsChanged ) {
				_isPrefsChanged = false;
				return prefs;
			}

			return null;
		}


		public byte GetPref( int key )
		{
			return prefs[key];
		}

		#endregion
		
		#region Pvp group

		public PvpGroupData GetPvpGroup()
		{
			// The cached group stays valid while the rating sits between its own requiredRating
			// and that of group id - 1, the next group up. The upper check needs that neighbour, so
			// it runs only for ids above 0.
			if( pvpGroup != null ) {
				// Example: cached group 3 requires 1000 and group 2 requires 1500. A rating of
				// 1200 keeps the cache, while 900 or 1600 drops it and triggers a fresh lookup.
				if( pvpRating < pvpGroup.requiredRating || ( pvpGroup.id > 0 && pvpRating > PvpGroupsDB.Get( pvpGroup.id - 1 ).requiredRating ) ) {
					pvpGroup = null;
				}
			}

			if( pvpGroup == null ) {
				pvpGroup = GetPvpGroup( pvpRating );
			}

			return pvpGroup;
		}


		/// <summary>
		/// Returns the first group in iteration order whose requirement the rating reaches, so the
		/// groups must iterate from highest requirement down. When none matches it logs an error
		/// and returns a new default PvpGroupData instead of null.
		/// </summary>
		public static PvpGroupData GetPvpGroup( int pvpRating )
		{
			foreach( PvpGroupData pvp in PvpGroupsDB.Iterator() ) {
				if( pvpRating >= pvp.requiredRating ) {
					return pvp;
				}
			}

			Log.Error( "Not found pvp group for rating: " + pvpRating + ", groups count=" + PvpGroupsDB.Count() );
			return new PvpGroupData();
		}


		/// <summary>
		/// Width of the rating band: the next group's requirement minus this group's, for example
		/// 1500 - 1000 = 500. It returns -1 when no group id - 1 exists.
		/// </summary>
		public static int GetPvpGroupRatingScoresCount( int pvpRating )
		{
			PvpGroupData group = GetPvpGroup( pvpRating );
			if( group == null ) {
				return 0;
			}

			if( !PvpGroupsDB.Contains( group.id - 1 ) ) {
				return -1;
			}

			PvpGroupData nextPvpGroup = PvpGroupsDB.Get( group.id - 1 );
			return nextPvpGroup.requiredRating - group.requiredRating;
		}


		/// <summary>
		/// True when the rating is at or below the requirement of the group named by
		/// pvpMinimumGroupId.
		/// </summary>
		public static bool IsLowPvpGroup( int pvpRating )
		{
			return pvpRating <= PvpGroupsDB.Get( GameParameters.pvpMinimumGroupId ).requiredRating;
		}

		#endregion
		

		#region Nested classes

		/// <summary>
		/// A target type stored as one byte followed by a slot index stored as an int.
		/// </summary>
		[SendableClass]
		public class UnlockedUpgradeSlot
		{
			[DataAttribute( code = 0 )]
			public UpgradeData.TargetType targetType;
			[DataAttribute( code = 1 )]
			public int slotIndex;

			public UnlockedUpgradeSlot()
			{
			}


			public void Read( BinaryReader reader )
			{
				targetType = (UpgradeData.TargetType)reader.ReadByte();
				slotIndex = reader.ReadInt32();
			}


			public void Write( BinaryWriter writer )
			{
				writer.Write( (byte)targetType );
				writer.Write( slotIndex );
			}
		}

		#endregion
	}


	/// <summary>
	/// One row of the achievements table. The DataAttribute names give the column each field is
	/// loaded from.
	/// </summary>
	public class Achievement : AbstractData
	{
		[DataAttribute( code = 1, name = "str_id" )]       public readonly string strId;
		[DataAttribute( code = 2, name = "max_progress" )] public readonly int    maxProgress;
		[DataAttribute( code = 3, name = "description" )]  public readonly string description;
	}


	/// <summary>
	/// Supplies the table name and schema version to AbstractDB, which loads the rows.
	/// </summary>
	public class AchievementsDB : AbstractDB<AchievementsDB, Achievement>
	{
		public override int GetVersion()
		{
			return 1;
		}


		public override string GetTableName()
		{
			return "achievements";
		}


		/// <summary>
		/// Linear, case-insensitive scan that returns the first match, or null when no row matches.
		/// </summary>
		public static Achievement TryGetByStrId( string strId )
		{
			foreach( Achievement achievement in Iterator() ) {
				if( achievement.strId.Equals( strId, StringComparison.OrdinalIgnoreCase ) ) {
					return achievement;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Links an achievement's string id and a store to that store's SKU.
	/// </summary>
	public class AchievementByStore : AbstractData
	{
		[DataAttribute(code = 1, name = "str_id")]      public readonly string strId;
		[DataAttribute(code = 2, name = "store_id")]    public readonly int    storeId;
		[DataAttribute(code = 3, name = "sku")]         public readonly string sku;
	}

	public class AchievementsByStoreDB : AbstractDB<AchievementsByStoreDB, AchievementByStore>
	{
		public override int GetVersion()
		{
			return 1;
		}


		public override string GetTableName()
		{
			return "achievements_by_store";
		}


		/// <summary>
		/// The string id and the store must both match, with the store compared by its int value.
		/// It returns null when there is no such row.
		/// </summary>
		public static string TryGetSku( string strId, Store store )
		{
			foreach( AchievementByStore achievement in Iterator() ) {
				if( achievement.strId.Equals(strId, StringComparison.OrdinalIgnoreCase)  &&  achievement.storeId == (int)store ) {
					return achievement.sku;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// A progress snapshot for one achievement, with the value before and after an update.
	/// </summary>
	[SendableClass]
	public class AchievementState
	{
		[DataAttribute( code = 0 )] public string strId;
		[DataAttribute( code = 1 )] public int    maxProgress;
		[DataAttribute( code = 2 )] public int    oldProgress;
		[DataAttribute( code = 3 )] public int    newProgress;
	}


	/// <summary>
	/// One row of the buffs table. The enum columns are cast from their stored values.
	/// </summary>
	public class BuffData : AbstractData
	{
		[DataAttribute( code = 1, name = "condition_type" )] public readonly Buff.ConditionType conditionType;
		[DataAttribute( code = 2, name = "event_type" )]     public readonly Buff.EventType     eventType;
		[DataAttribute( code = 3, name = "use_type" )]       public readonly Buff.UseType       useType;
		[DataAttribute( code = 4, name = "special_type" )]   public readonly Buff.SpecialType   specialType;
		[DataAttribute( code = 5, name = "card_id" )]        public readonly int                cardId;
		[DataAttribute( code = 6, name = "value" )]          public readonly int                value;
		[DataAttribute( code = 7, name = "use_count" )]      public readonly int                useCount;
	}


	/// <summary>
	/// Names the buffs table and its schema version for AbstractDB.
	/// </summary>
	public class BuffsDB : AbstractDB<BuffsDB, BuffData>
	{
		public override int GetVersion()
		{
			return 1;
		}


		public override string GetTableName()
		{
			return "buffs";
		}
	}
}
