using System.Collections.Generic;

namespace SelroVan.GameData
{
    /// <summary>
    /// Server side of a level's spawner: its team, the units it spawns, the cells and directions
    /// they appear on, and when.
    /// </summary>
    public class SpawnerData : QuestObjectData
    {
        public readonly int id;
        public readonly int team;
        public readonly int spawnUnitsCount;
        public readonly bool isPlayerSpawn;
        public readonly bool spawnOnStart;
        public readonly int storyMessageId;
        public readonly AI.Brain.BehaviorType aiBehavior;
        // Spawned units carry the spawner's id, so quest effects on that id reach them.
        public readonly int unitsQuestObjectId;
        // cells[i] and directions[i] make one spawn place.
        public readonly List<CellData> cells = new List<CellData>();
        public readonly List<ServerUnit.Direction> directions = new List<ServerUnit.Direction>();
        // Unit data ids.
        public readonly List<int> units = new List<int>();

        public SpawnerData(int id, int questObjectId, int team, int spawnUnitsCount, bool isPlayerSpawn, bool spawnOnStart, int storyMessageId, AI.Brain.BehaviorType aiBehavior)
            : base(questObjectId)
        {
            this.id = id;
            this.team = team;
            this.spawnUnitsCount = spawnUnitsCount;
            this.isPlayerSpawn = isPlayerSpawn;
            this.spawnOnStart = spawnOnStart;
            this.storyMessageId = storyMessageId;
            this.aiBehavior = aiBehavior;
            unitsQuestObjectId = questObjectId;
        }
    }
}
