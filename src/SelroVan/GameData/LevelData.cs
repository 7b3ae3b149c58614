/*
 * Holds the live state of one tactical level: the cell graph, units, land mines, spawners and
 * trigger zones. Init builds it from a versioned binary level stream, then spawner calls or Load
 * from a save fill it with units. Units enter through UnitCreated, which registers them, runs
 * trigger and aggro checks and broadcasts an event to the listeners; RemoveUnit undoes that
 * registration. Movement code reports steps through VisitCell and VisitTriggers, which fire mines,
 * trigger zones and aggro. SendGameEvent also counts turns from UnitPreparedForTurn events of the
 * team that StartMission picks, so SetTeamsHumanity must be called before StartMission or Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroVan.AI;
using SelroVan.Events;
using SelroVan.GameEvents;

namespace SelroVan.GameData {
	public class LevelData {
		/// <summary>
		/// Format version the binary level stream must start with; Init rejects any other value.
		/// </summary>
		public const byte VERSION = 8;
		public const int FIRST_TURN = 1;

		public readonly List<ServerUnit> units;
		public readonly List<ServerUnit> landMines;
		public readonly List<SpawnerData> spawners;
		public readonly List<TriggerZoneData> triggerZones;
		public readonly CellMapData map;
		public readonly QuestEvents.QuestEventManager questEventManager;
		/// <summary>
		/// Starts at FIRST_TURN and is raised only by SendGameEvent, once every tracked unit of the
		/// turn-counting team has prepared for a turn.
		/// </summary>
		public int currentTurn { get; private set; }
		/// <summary>
		/// questObjectId of the spawner chosen for team 0's player units; set by SpawnUnits or
		/// OnSpawnUnit, and kept across Save and Load.
		/// </summary>
		public int mainPlayerSpawnerQuestId { get; private set; }
		/// <summary>
		/// True only when a ServerGameLogic was passed in; SpawnUnit(ServerUnit, ...) depends on
		/// that logic being present.
		/// </summary>
		public readonly bool isServerSide;

		/// <summary>
		/// Next id handed out by CreateUnit; it only grows and is saved, so ids from CreateUnit
		/// stay unique across Save and Load.
		/// </summary>
		private int _createUnitIndex;
		public const int UNIT_UNITQ_ID_START = 1;
		private ServerGameLogic _serverLogic;
		private List<IGameEventsListener> _listeners;
		/// <summary>
		/// Level given to creeps from level data and non-player spawners: the account level clamped
		/// by the constructor into the mission's min/max range.
		/// </summary>
		private int _creepsLevel;
		/// <summary>
		/// Maps team number to whether a human controls it; supplied by SetTeamsHumanity or Load,
		/// and null until then.
		/// </summary>
		private Dictionary<int, bool> _teamsHumanity;
		/// <summary>
		/// Spawned units that react on their spawner's turn; CheckGrenades fires them and drops
		/// them from this list.
		/// </summary>
		private readonly List<ServerUnit> _grenades;
		/// <summary>
		/// Per-unit flag for the turn-counting team: true once that unit has prepared for the
		/// current turn.
		/// </summary>
		private Dictionary<int, bool> _unitTurnFlags;
		/// <summary>
		/// Team whose units drive the turn counter; int.MaxValue until StartMission picks the
		/// lowest team number, so UnitCreated tracks no unit before then.
		/// </summary>
		private int _teamForTurnCounter;
		private readonly HashSet<int> _aggredUnits;
		private readonly HashSet<int> _aggredGroups;

		public LevelData (AccountData account, MissionData missionData, ServerGameLogic serverLogic = null){
			// Clamps the creeps level, where a bound of 0 means no bound. Example: account level 3
			// with min 5 gives 5; account level 9 with max 6 gives 6.
			_creepsLevel = account.level;
			if (missionData != null){
				if (missionData.minCreepsLevel != 0 && missionData.minCreepsLevel > _creepsLevel){
					_creepsLevel = missionData.minCreepsLevel;
				}
				if (missionData.maxCreepsLevel != 0 && missionData.maxCreepsLevel < _creepsLevel){
					_creepsLevel = missionData.maxCreepsLevel;
				}
			}
			_serverLogic = serverLogic;
			isServerSide = serverLogic != null;
			units = new List<ServerUnit>();
			landMines = new List<ServerUnit>();
			spawners = new List<SpawnerData>();
			triggerZones = new List<TriggerZoneData>();
			map = new CellMapData();
			questEventManager = new QuestEvents.QuestEventManager(account, this);
			_aggredUnits = new HashSet<int>();
			_aggredGroups = new HashSet<int>();
			_listeners = new List<IGameEventsListener>();
			_grenades = new List<ServerUnit>();
			_createUnitIndex = UNIT_UNITQ_ID_START;
			_unitTurnFlags = new Dictionary<int, bool>();
			currentTurn = FIRST_TURN;
			_teamForTurnCounter = int.MaxValue;
			// Listeners are called in insertion order, so quest events are notified before server
			// logic; on the client _serverLogic is null and AddGameEventsListener skips it.
			this.AddGameEventsListener(this.questEventManager);
			AddGameEventsListener(_serverLogic);
		}
		
		/// <summary>
		/// Reads the exported level in a fixed field order that must match the exporter byte for
		/// byte: header, cells, links, spawners, level units, trigger zones.
		/// </summary>
		public void Init (Stream stream, bool isSavedGame = false){
			BinaryReader reader = new BinaryReader(stream);
			byte version = reader.ReadByte();
			if (version != VERSION){
				throw new IOException("You need to reexport level. Binary level data has wrong version: " + version + ". Expected: " + VERSION);
			}
			// Two header ints are read and discarded only to advance the stream.
			reader.ReadInt32();
			reader.ReadInt32 ();
			int width = reader.ReadInt32();
			int height = reader.ReadInt32();
			map.Build(width, height);
			int cellsCount = reader.ReadInt32();
			List<CellData> cells = new List<CellData>();
			for (int i = 0; i < cellsCount; i++) {
				CellData cell = new CellData();
				// Cell coordinates are single bytes, so cells beyond index 255 on either axis
				// cannot be addressed.
				cell.i = reader.ReadByte();
				cell.j = reader.ReadByte();
				cell.isBusy = reader.ReadBoolean();
				cell.isShootable = reader.ReadBoolean();
				cell.canJumpOver = reader.ReadBoolean();
				map.AddCellData(cell);
				cells.Add(cell);
			}
			// Each link is stored once and added in both directions, so the neighbour graph is
			// undirected.
			int linksCount = reader.ReadInt32();
			List<CellData>[,] neighbours = new List<CellData>[width, height];
			for (int j = 0; j < linksCount; j++) {
				int cellI = reader.ReadByte();
				int cellJ = reader.ReadByte();
				if (neighbours[cellI, cellJ] == null) {
					neighbours[cellI, cellJ] = new List<CellData>();
				}
				int neighbourI = reader.ReadByte();
				int neighbourJ = reader.ReadByte();
				if (neighbours[neighbourI, neighbourJ] == null) {
					neighbours[neighbourI, neighbourJ] = new List<CellData>();
				}
				neighbours[cellI, cellJ].Add(map.GetCellData(neighbourI, neighbourJ));
				neighbours[neighbourI, neighbourJ].Add(map.GetCellData(cellI, cellJ));
			}
			// A cell with no links gets an empty neighbour array rather than null.
			foreach (CellData cell in cells){
				if (neighbours[cell.i, cell.j] == null) {
					cell.neighbours = new CellData[0];
				} else {
					cell.neighbours = neighbours[cell.i, cell.j].ToArray();
				}
			}
			int spawnersCount = reader.ReadInt32();
			for (int k = 0; k < spawnersCount; k++) {
				int storyMessageId = reader.ReadInt32();
				int questObjectId = reader.ReadInt32();
				int team = reader.ReadInt32();
				int spawnUnitsCount = reader.ReadInt32();
				bool isPlayerSpawn = reader.ReadBoolean();
				bool spawnOnStart = reader.ReadBoolean();
				AI.Brain.BehaviorType behaviorType = (AI.Brain.BehaviorType)reader.ReadByte();
				// The loop index k becomes the spawner id, so a spawner's id equals its position
				// in spawners; OnSpawnUnit relies on this when it indexes spawners by spawnerId.
				SpawnerData spawnerData = new SpawnerData(k, questObjectId, team, spawnUnitsCount, isPlayerSpawn, spawnOnStart, storyMessageId, behaviorType);
				// cells and directions are filled in parallel, so index l of each describes the
				// same spawn slot.
				int spawnCellsCount = reader.ReadInt32();
				for (int l = 0; l < spawnCellsCount; l++) {
					int cellI = reader.ReadByte();
					int cellJ = reader.ReadByte();
					ServerUnit.Direction direction = (ServerUnit.Direction)reader.ReadByte();
					spawnerData.cells.Add(map.GetCellData(cellI, cellJ));
					spawnerData.directions.Add(direction);
				}
				int spawnerUnitsCount = reader.ReadInt32();
				for (int m = 0; m < spawnerUnitsCount; m++) {
					int unitDataId = reader.ReadInt32();
					spawnerData.units.Add(unitDataId);
				}
				spawners.Add(spawnerData);
			}
			int levelUnitsCount = reader.ReadInt32();
			for (int n = 0; n < levelUnitsCount; n++) {
				int questObjectId = reader.ReadInt32();
				int cellI = reader.ReadByte();
				int cellJ = reader.ReadByte();
				int team = reader.ReadInt32();
				ServerUnit.Direction direction = (ServerUnit.Direction)reader.ReadByte();
				int unitDataId = reader.ReadInt32();
				int creepGroup = reader.ReadInt32();
				AI.Brain.BehaviorType aiBehavior = (AI.Brain.BehaviorType)reader.ReadByte();
				// For saved games the fields above are still consumed to keep the reader aligned,
				// but the units themselves come from Load.
				if (!isSavedGame) {
					ServerUnit serverUnit = CreateUnit(questObjectId, unitDataId, team, _creepsLevel);
					serverUnit.creepGroup = creepGroup;
					serverUnit.aiBehavior = aiBehavior;
					serverUnit.SetCell(map.GetCellData(cellI, cellJ));
					serverUnit.SetDirection(direction);
					UnitCreated(serverUnit);
				}
			}
			int triggerZonesCount = reader.ReadInt32();
			for (int zoneIndex = 0; zoneIndex < triggerZonesCount; zoneIndex++) {
				int storyMessageId = reader.ReadInt32();
				bool destroyAfterFirstVisit = false;
				if (version > 5) {
					destroyAfterFirstVisit = reader.ReadBoolean();
				}
				TriggerZoneData triggerZoneData = new TriggerZoneData(storyMessageId, destroyAfterFirstVisit);
				int zoneCellsCount = reader.ReadInt32();
				for (int cellIndex = 0; cellIndex < zoneCellsCount; cellIndex++) {
					byte cellI = reader.ReadByte();
					byte cellJ = reader.ReadByte();
					triggerZoneData.cells.Add(map.GetCellData(cellI, cellJ));
				}
				triggerZones.Add(triggerZoneData);
			}
		}

		/// <summary>
		/// Single registration point for every new or loaded unit. It adds the unit to units, to
		/// landMines if it reacts to steps, and to turn tracking if it is movable and on the
		/// turn-counting team. It then runs trigger and aggro checks from the unit's cell before
		/// broadcasting UnitCreated. The ContainsKey guard stops Load from adding a flag already
		/// restored from the save.
		/// </summary>
		void UnitCreated(ServerUnit unit){
			units.Add(unit);
			if (unit.IsReactsOnStep() || unit.IsReactOnLastStep()) {
				landMines.Add(unit);
			}
			if (unit.IsMovable() && unit.team == _teamForTurnCounter && !_unitTurnFlags.ContainsKey(unit.id)) {
				_unitTurnFlags.Add(unit.id, false);
			}
			VisitTriggers(unit, unit.GetCell());
			SendGameEvent(new GameUnitEvent(GameEventType.UnitCreated, unit));
		}

		/// <summary>
		/// Needs _teamsHumanity set. It picks the lowest team number as the turn-counting team
		/// (teams {1, 0} give team 0) and tracks that team's movable units. It then resets the turn
		/// and runs trigger and aggro checks for all units before broadcasting MissionStart.
		/// </summary>
		public void StartMission (){
			_teamForTurnCounter = int.MaxValue;
			foreach(KeyValuePair<int,bool> pair in _teamsHumanity){
				if (pair.Key < _teamForTurnCounter){
					_teamForTurnCounter = pair.Key;
				}
			}
			foreach (ServerUnit unit in this.units) {
				if (unit.team == _teamForTurnCounter && unit.IsMovable()) {
					_unitTurnFlags.Add(unit.id, false);
				}
			}
			currentTurn = FIRST_TURN;
			foreach (ServerUnit unit in units) {
				VisitTriggers(unit, unit.GetCell());
			}
			SendGameEvent(new GameEvent(GameEventType.MissionStart));
		}

		/// <summary>
		/// Player spawners are grouped by team and one is chosen at random per team; only human
		/// teams get units, spawned from that team's account in users. Non-player spawners spawn
		/// only if spawnOnStart is set. Team 0's chosen spawner is recorded even when no human
		/// plays it.
		/// </summary>
		public List<SpawnEvent> SpawnUnits (Dictionary<int, AbstractUser> users, MissionData missionData){
			List<SpawnEvent> result = new List<SpawnEvent>();
			Dictionary<int, List<SpawnerData>> playerSpawners = new Dictionary<int, List<SpawnerData>>();
			foreach(SpawnerData spawner in spawners){
				if (spawner.isPlayerSpawn){
					List<SpawnerData> teamSpawners;
					if (playerSpawners.TryGetValue(spawner.team, out teamSpawners)){
						teamSpawners.Add(spawner);
					} else {
						teamSpawners = new List<SpawnerData>();
						teamSpawners.Add(spawner);
						playerSpawners[spawner.team] = teamSpawners;
					}
				} else {
					if (spawner.spawnOnStart == false) continue;
					result.AddRange(SpawnUnits(spawner));
				}
			}
			foreach (KeyValuePair<int, List<SpawnerData>> pair in playerSpawners){
				SpawnerData chosen = pair.Value[GameUtils.Random(pair.Value.Count)];
				if (IsHuman(chosen.team)){
					result.AddRange(SpawnPlayer(users[chosen.team].GetAccountData(), chosen, missionData));
				}
				if (chosen.team == 0){
					mainPlayerSpawnerQuestId = chosen.questObjectId;
				}
			}
			return result;
		}

		/// <summary>
		/// Spawns from the spawner with this questObjectId and throws if none matches.
		/// </summary>
		public List<SpawnEvent> SpawnUnits(int spawnerQuestObjectId) {
			SpawnerData s = spawners.Find((SpawnerData obj) => obj.questObjectId == spawnerQuestObjectId);
			if (s == null) {
				throw new Exception("Can't spawn units from questObjectId: " + spawnerQuestObjectId + ". Spawner is null");
			}
			return SpawnUnits(s);
		}

		/// <summary>
		/// Draws cells and unit slots at random without replacement until spawnUnitsCount units are
		/// placed or either pool runs out. A busy cell is discarded without using up a unit slot.
		/// Example: 3 cells, 2 unit slots and spawnUnitsCount 5 yield at most 2 units.
		/// </summary>
		List<SpawnEvent> SpawnUnits (SpawnerData spawner){
			if (spawner == null) {
				return null;
			}
			if (spawner.isPlayerSpawn){
				throw new Exception("Spawn player should be on level start!");
			}
			List<int> freeCells = new List<int>();
			freeCells.AddRange(System.Linq.Enumerable.Range(0, spawner.cells.Count));
			List<int> freeUnits = new List<int>();
			freeUnits.AddRange(System.Linq.Enumerable.Range(0, spawner.units.Count));
			List<SpawnEvent> result = new List<SpawnEvent>();
			int remaining = spawner.spawnUnitsCount;
			while (remaining > 0 && freeCells.Count > 0 && freeUnits.Count > 0) {
				int index = GameUtils.Random(freeCells.Count);
				int cellIndex = freeCells[index];
				freeCells.RemoveAt(index);
				if (!spawner.cells[cellIndex].isBusy) {
					index = GameUtils.Random(freeUnits.Count);
					int unitIndex = freeUnits[index];
					freeUnits.RemoveAt(index);
					result.Add(SpawnUnit(spawner, cellIndex, unitIndex, _creepsLevel));
					remaining--;
				}
			}
			return result;
		}

		public bool IsPvp(){
			return ServerRequest.isPvp;
		}

		/// <summary>
		/// Teams missing from the map count as non-human.
		/// </summary>
		public bool IsHuman(int team){
			if (!_teamsHumanity.ContainsKey(team)) {
				return false;
			}
			return _teamsHumanity[team];
		}

		/// <summary>
		/// Fills spawner cells in order: the hero at cell 0 at the account level, then an optional
		/// forced mate at creeps level, then selected mates until the cells run out. Unit slots are
		/// found by data id with IndexOf.
		/// </summary>
		List<SpawnEvent> SpawnPlayer(AccountData account, SpawnerData spawner, MissionData missionData){
			if (account == null){
				Log.Error("User account is null, team=" + spawner.team);
				return null;
			}
			List<SpawnEvent> list = new List<SpawnEvent>();
			int cellI = 0;
			list.Add(SpawnUnit(spawner, cellI++, spawner.units.IndexOf(account.GetPlayerUnitDataId(AccountData.PlayerUnits.Hero)), account.level, account));
			int forcedMateId = missionData == null ? 0 : missionData.forcedMateId;
			if (forcedMateId > 0){
				int mateIndex = spawner.units.IndexOf(forcedMateId);
				if (mateIndex == -1){
					throw new Exception("Forced mate prefab not found in spawner! UnitDataId=" + forcedMateId);
				}
				list.Add(SpawnUnit(spawner, cellI++, mateIndex, _creepsLevel, account));
			}
			foreach(AccountData.PlayerUnits mate in account.selectedMates) {
				if (spawner.cells.Count == cellI) {
					break;
				}
				// matesData is indexed by the mate enum value minus one, so its first entry
				// belongs to enum value 1.
				list.Add(SpawnUnit(spawner, cellI, spawner.units.IndexOf(account.GetPlayerUnitDataId(mate)), account.matesData[(int)mate - 1].level, account));
				cellI++;
			}
			return list;
		}

		/// <summary>
		/// Fires each grenade owned by unit, or whose owner is no longer in units, and drops it; i
		/// is stepped back after RemoveAt so the next element is not skipped.
		/// </summary>
		public void CheckGrenades(ServerUnit unit){
			for (int i = 0; i < _grenades.Count; i++) {
				ServerUnit grenade = _grenades[i];
				if (grenade.owner == unit || !units.Contains(grenade.owner)){
					grenade.Interact(unit);
					_grenades.RemoveAt(i);
					i--;
				}
			}
		}

		/// <summary>
		/// Links a spawned unit to the unit that created it. Units that react on their spawner's
		/// turn are queued for CheckGrenades, and always-aggroed units mark themselves and their
		/// creep group as aggroed.
		/// </summary>
		public void UnitSpawnedSomeone(ServerUnit user, ServerUnit unit){
			if (unit.IsReactsOnSpawnerTurn()){
				_grenades.Add(unit);
			}
			unit.SetOwner(user);
			if (unit.IsAlwaysAggred()){
				_aggredUnits.Add(unit.id);
				_aggredGroups.Add(unit.creepGroup);
			}
		}

		/// <summary>
		/// Ids come from _createUnitIndex, which grows by one per call; this method always passes
		/// deck id -2.
		/// </summary>
		private ServerUnit CreateUnit(int questObjectId, int unitDataId, int team, int unitLevel){
			UnitData data = UnitsDB.Get(unitDataId);
			ServerUnit serverUnit = new ServerUnit(questObjectId, _createUnitIndex++, data, unitLevel, this, team, -2);
			return serverUnit;
		}

		/// <summary>
		/// Creates a unit during play on behalf of user, with questObjectId 0; units that cannot
		/// move always face Up. The spawn is queued on _serverLogic, so this needs the server-side
		/// instance.
		/// </summary>
		public ServerUnit SpawnUnit (ServerUnit user, int unitDataId, int team, CellData cell, ServerUnit.Direction direction, int unitLevel = 1){
			ServerUnit serverUnit = CreateUnit(0, unitDataId, team, unitLevel);
			serverUnit.SetCell(cell);
			if (serverUnit.IsMovable() == false) {
				direction = ServerUnit.Direction.Up;
			}
			serverUnit.SetDirection(direction);
			UnitCreated(serverUnit);
			UnitSpawnedSomeone(user, serverUnit);
			SelroVan.Events.SpawnedUnitEvent evt = new SelroVan.Events.SpawnedUnitEvent(serverUnit.id, serverUnit.deckId, serverUnit.unitLevel, serverUnit.dataId, serverUnit.GetCell(), serverUnit.team, (int) serverUnit.direction);
			_serverLogic.AddTriggeredEvent(evt);
			return serverUnit;
		}

		/// <summary>
		/// Rebuilds a spawner-made unit from spawn data, using the caller's id and deck id instead
		/// of _createUnitIndex. spawnerId indexes spawners directly, matching the ids Init assigns,
		/// and cellIndex and unitIndex match the fields of SpawnEvent.
		/// </summary>
		public ServerUnit OnSpawnUnit (int unitId, int spawnerId, int cellIndex, int unitIndex, int deckId, int unitLevel, ServerUnit.UnitEventsListener listener, AccountData.ArmorType heroArmor, IEnumerable<int> upgrades){
			SpawnerData spawnerData = this.spawners[spawnerId];
			int unitDataId = spawnerData.units[unitIndex];
			UnitData data = UnitsDB.Get(unitDataId);
			ServerUnit serverUnit = new ServerUnit(spawnerData.unitsQuestObjectId, unitId, data, unitLevel, this, spawnerData.team, deckId);
			serverUnit.creepGroup = GameUtils.GetCreepGroup(spawnerId);
			serverUnit.aiBehavior = spawnerData.aiBehavior;
			serverUnit.SetListener(listener);
			serverUnit.SetCell(spawnerData.cells[cellIndex]);
			serverUnit.SetDirection(spawnerData.directions[cellIndex]);
			GameUtils.ApplyUpgrades(heroArmor, upgrades, serverUnit);
			UnitCreated(serverUnit);
			if (spawnerData.isPlayerSpawn && spawnerData.team == 0) {
				mainPlayerSpawnerQuestId = spawnerData.questObjectId;
			}
			return serverUnit;
		}

		/// <summary>
		/// Counterpart of SpawnUnit(ServerUnit, ...) with a caller-supplied id and deck id; it
		/// keeps the given direction and queues no triggered event.
		/// </summary>
		public ServerUnit OnSpawnUnit(ServerUnit user, int unitId, int unitDataId, int cellI, int cellJ, int deckId, int unitLevel, int team, ServerUnit.Direction direction, ServerUnit.UnitEventsListener listener = null) {
			UnitData data = UnitsDB.Get(unitDataId);
			ServerUnit serverUnit = new ServerUnit(0, unitId, data, unitLevel, this, team, deckId);
			serverUnit.SetListener(listener);
			serverUnit.SetCell(map.GetCellData(cellI, cellJ));
			serverUnit.SetDirection(direction);
			UnitCreated(serverUnit);
			UnitSpawnedSomeone(user, serverUnit);
			return serverUnit;
		}

		/// <summary>
		/// Places spawner slot unitIndex on spawner cell cellIndex. With an account, a hero gets
		/// that account's active deck, and every unit gets the account's armor and upgrades. The
		/// returned SpawnEvent carries the spawner id and the cell and unit indices, so OnSpawnUnit
		/// can rebuild the same unit.
		/// </summary>
		SpawnEvent SpawnUnit (SpawnerData s, int cellIndex, int unitIndex, int unitLevel, AccountData account = null){
			ServerUnit serverUnit = CreateUnit(s.unitsQuestObjectId, s.units[unitIndex], s.team, unitLevel);
			serverUnit.spawnerUnitIndex = unitIndex;
			serverUnit.creepGroup = GameUtils.GetCreepGroup(s.id);
			serverUnit.aiBehavior = s.aiBehavior;
			serverUnit.SetCell(s.cells[cellIndex]);
			serverUnit.SetDirection(s.directions[cellIndex]);
			if (serverUnit.playerUnitType == AccountData.PlayerUnits.Hero && account != null){
				serverUnit.SetCustomDeck(account.GetActiveDeck().ToCardsList());
			}
			if (account != null) {
				GameUtils.ApplyUpgrades(account.selectedArmor, account.upgrades, serverUnit);
			}
			UnitCreated(serverUnit);
			return new SpawnEvent(serverUnit.id, serverUnit.deckId, unitLevel, s.id, cellIndex, unitIndex);
		}

		public ServerUnit FindUnit(int unitId){
			return units.Find((ServerUnit obj) => obj.id == unitId);
		}

		public ServerUnit FindUnitByQuestObjectId(int questObjectId) {
			return units.Find((ServerUnit obj) => obj.questObjectId == questObjectId);
		}

		/// <summary>
		/// Looks up the unit through cell occupancy instead of scanning units.
		/// </summary>
		public ServerUnit FindUnit (CellData cell){
			if (cell == null) return null;
			return cell.occupant;
		}

		/// <summary>
		/// Creep group 0 counts as no group, so such a unit is aggroed only through its own id.
		/// </summary>
		public bool IsUnitAggred (ServerUnit u){
			return _aggredUnits.Contains(u.id) || u.creepGroup != 0 && _aggredGroups.Contains(u.creepGroup);
		}

		public void AddAggredGroup(int groupId) {
			_aggredGroups.Add(groupId);
		}

		/// <summary>
		/// Fires trigger zones for units that can visit them, then updates aggro. For each living
		/// enemy that interacts with AI, it takes the shortest distance between any cell the moved
		/// unit would occupy at cell and any cell of the enemy. Each side becomes aggroed, with its
		/// creep group, when that distance is within its own visibility range. Example: distance 3,
		/// enemy range 4 and mover range 2 aggro only the enemy.
		/// </summary>
		public void VisitTriggers (ServerUnit movedUnit, CellData cell, bool isLastStep = false){
			if (movedUnit.CanVisitTriggerZone()){
				foreach (TriggerZoneData triggerZone in triggerZones) {
					triggerZone.Visit(movedUnit, cell, isLastStep);
				}
			}
			if (movedUnit.CanInteractWithAI() == false) {
				return;
			}
			foreach (ServerUnit unit in units){
				if (unit.IsDead() || unit == movedUnit || unit.team == movedUnit.team || !unit.CanInteractWithAI()){
					continue;
				}
				// Stays at int.MaxValue if either unit occupies no cells, so no aggro follows.
				int minDistance = 2147483647;
				foreach (CellData movedCell in movedUnit.GetOccupiedCells(cell)){
					foreach (CellData unitCell in unit.GetOccupiedCells()){
						int distance = AIUtils.Distance(movedCell, unitCell);
						if (distance < minDistance){
							minDistance = distance;
						}
					}
				}
				if (_aggredUnits.Contains(unit.id) == false && minDistance <= unit.visibilityRange){
					_aggredUnits.Add(unit.id);
					_aggredGroups.Add(unit.creepGroup);
				}
				if (_aggredUnits.Contains(movedUnit.id) == false && minDistance <= movedUnit.visibilityRange){
					_aggredUnits.Add(movedUnit.id);
					_aggredGroups.Add(movedUnit.creepGroup);
				}
			}
		}

		/// <summary>
		/// Step mines fire when any cell the moved unit would occupy at cell is the mine's cell.
		/// Last-step mines fire only on the final step or when a step mine fired. The break limits
		/// each mine to one interaction per call. Returns whether a step mine fired.
		/// </summary>
		public bool VisitCell(ServerUnit movedUnit, CellData cell, bool isLastStep = false) {
			bool triggered = false;
			foreach (ServerUnit mine in this.landMines) {
				if (mine == movedUnit || !mine.IsReactsOnStep()) {
					continue;
				}
				CellData[] occupiedCells = movedUnit.GetOccupiedCells(cell);
				for (int i = 0; i < occupiedCells.Length; i++) {
					CellData cellData = occupiedCells[i];
					if (cellData == mine.GetCell()) {
						triggered = true;
						mine.Interact(movedUnit);
						break;
					}
				}
			}
			if (isLastStep || triggered) {
				foreach (ServerUnit mine in this.landMines) {
					if (mine == movedUnit || !mine.IsReactOnLastStep()) {
						continue;
					}
					CellData[] occupiedCells = movedUnit.GetOccupiedCells(cell);
					for (int j = 0; j < occupiedCells.Length; j++) {
						CellData cellData = occupiedCells[j];
						if (cellData == mine.GetCell()) {
							mine.Interact(movedUnit);
							break;
						}
					}
				}
			}
			return triggered;
		}

		/// <summary>
		/// Listeners see each event before turn counting. For UnitPreparedForTurn of a tracked
		/// unit, a new turn begins if every flag is already true: all flags reset, this unit's flag
		/// is set, currentTurn rises and NewTurn is sent through this method. Example with units A
		/// and B: A then B prepare in turn 1; when A prepares again no flag is false, so turn 2
		/// starts with only A marked.
		/// </summary>
		public void SendGameEvent(GameEvent e){
			foreach (IGameEventsListener listener in _listeners) {
				listener.OnGameEvent(e);
			}
			if (e.id == GameEventType.UnitPreparedForTurn){
				ServerUnit serverUnit = ((GameUnitEvent)e).unit;
				bool newTurn = false;
				if (_unitTurnFlags.ContainsKey(serverUnit.id)){
					if (!_unitTurnFlags.ContainsValue(false)){
						newTurn = true;
						List<int> keys = new List<int>(_unitTurnFlags.Keys);
						foreach(int key in keys){
							_unitTurnFlags[key] = false;
						}
					}
					_unitTurnFlags[serverUnit.id] = true;
				}
				if (newTurn){
					currentTurn++;
					SendGameEvent(new GameTurnEvent(GameEventType.NewTurn, currentTurn));
				}
			}
		}

		/// <summary>
		/// Ignores null and duplicates, so each listener is called once per event.
		/// </summary>
		public void AddGameEventsListener(IGameEventsListener listener){
			if (listener == null || _listeners.Contains(listener)){
				return;
			}
			_listeners.Add(listener);
		}

		public void RemoveGameEventsListener (IGameEventsListener listener){
			_listeners.Remove(listener);
		}

		/// <summary>
		/// Undoes the UnitCreated registration and frees the unit's cell; the unit's creep group
		/// stays aggroed.
		/// </summary>
		public void RemoveUnit (int unitId){
			ServerUnit serverUnit = FindUnit(unitId);
			if (serverUnit != null){
				units.Remove(serverUnit);
				serverUnit.SetCell(null);
				landMines.Remove(serverUnit);
				_aggredUnits.Remove(serverUnit.id);
				if (_unitTurnFlags.ContainsKey(serverUnit.id)){
					_unitTurnFlags.Remove(serverUnit.id);
				}
				foreach (TriggerZoneData zone in triggerZones){
					zone.RemoveUnit(serverUnit);
				}
			}
		}

		/// <summary>
		/// Cells outside the map or without data count as shootable.
		/// </summary>
		public bool IsShootable(int i, int j) {
			if (map == null || map.OutOfMap(i, j)) {
				return true;
			}
			CellData cellData = map.GetCellData(i, j);
			return cellData == null || cellData.isShootable;
		}

		public bool IsPlayerUnit(ServerUnit unit) {
			return unit != null && IsHuman(unit.team);
		}

		public void SetTeamsHumanity (Dictionary<int, bool> teamsHumanity){
			_teamsHumanity = teamsHumanity;
		}

		public Dictionary<int, bool> GetTeamsHumanity(){
			return _teamsHumanity;
		}

		public ServerGameLogic GetServerLogic(){
			return _serverLogic;
		}

		/// <summary>
		/// Writes counters, turn flags, units, grenades by id, aggroed groups and units, team
		/// humanity, the main player spawner id and quest state, in the exact order Load reads
		/// them. Needs _teamsHumanity set.
		/// </summary>
		public void Save (BinaryWriter writer){
			writer.Write(currentTurn);
			writer.Write(_createUnitIndex);
			writer.Write(_teamForTurnCounter);
			writer.Write(_unitTurnFlags.Count);
			foreach (KeyValuePair<int, bool> flag in _unitTurnFlags) {
				writer.Write(flag.Key);
				writer.Write(flag.Value);
			}
			writer.Write(units.Count);
			foreach (ServerUnit unit in units) {
				unit.Save(writer);
			}
			writer.Write(_grenades.Count);
			foreach (ServerUnit grenade in _grenades) {
				writer.Write(grenade.id);
			}
			writer.Write(_aggredGroups.Count);
			foreach (int groupId in _aggredGroups) {
				writer.Write(groupId);
			}
			writer.Write(_aggredUnits.Count);
			foreach (int aggredUnitId in _aggredUnits) {
				writer.Write(aggredUnitId);
			}
			writer.Write(_teamsHumanity.Count);
			foreach (KeyValuePair<int, bool> team in _teamsHumanity) {
				writer.Write(team.Key);
				writer.Write(team.Value);
			}
			writer.Write(mainPlayerSpawnerQuestId);
			questEventManager.Save(writer.BaseStream);
		}

		/// <summary>
		/// Reads what Save wrote, with version gating fields that older saves lack: turn flags from
		/// version 3 and mainPlayerSpawnerQuestId from version 2. Turn flags are read before units
		/// so UnitCreated does not add them again. Units come before grenades because grenades are
		/// stored as ids and resolved with FindUnit.
		/// </summary>
		public void Load (BinaryReader reader, byte version){
			currentTurn = reader.ReadInt32();
			_createUnitIndex = reader.ReadInt32();
			_teamForTurnCounter = reader.ReadInt32();
			if (version > 2) {
				int flagsCount = reader.ReadInt32();
				for (int i = 0; i < flagsCount; i++) {
					_unitTurnFlags.Add(reader.ReadInt32(), reader.ReadBoolean());
				}
			}
			int unitsCount = reader.ReadInt32();
			for (int j = 0; j < unitsCount; j++) {
				// Besides registering each loaded unit, UnitCreated runs its trigger and aggro
				// checks and broadcasts UnitCreated.
				UnitCreated(ServerUnit.LoadUnit(reader, this));
			}
			int grenadesCount = reader.ReadInt32();
			for (int k = 0; k < grenadesCount; k++) {
				int unitId = reader.ReadInt32();
				ServerUnit grenade = FindUnit(unitId);
				_grenades.Add(grenade);
			}
			int groupsCount = reader.ReadInt32();
			for (int l = 0; l < groupsCount; l++) {
				int groupId = reader.ReadInt32();
				_aggredGroups.Add(groupId);
			}
			int aggredUnitsCount = reader.ReadInt32();
			for (int m = 0; m < aggredUnitsCount; m++) {
				int aggredUnitId = reader.ReadInt32();
				_aggredUnits.Add(aggredUnitId);
			}
			int teamsCount = reader.ReadInt32();
			_teamsHumanity = new Dictionary<int, bool>(teamsCount);
			for (int n = 0; n < teamsCount; n++) {
				_teamsHumanity[reader.ReadInt32()] = reader.ReadBoolean();
			}
			if (version > 1) {
				mainPlayerSpawnerQuestId = reader.ReadInt32();
			}
			questEventManager.Load(reader.BaseStream);
		}
	}
}
