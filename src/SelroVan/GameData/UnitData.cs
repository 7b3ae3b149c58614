namespace SelroVan.GameData
{
    /// <summary>
    /// A unit type: its health, movement, defence and sight, its death and equipped cards, and its
    /// deck and AI by level.
    /// </summary>
    public class UnitData : AbstractData
    {
        [Data(code = 1, name = "name")] public string name;
        [Data(code = 2, name = "player_unit_type")] public AccountData.PlayerUnits playerUnitType;
        [Data(code = 3, name = "type")] public ServerUnit.UnitType type;
        [Data(code = 4, name = "size")] public int size;
        [Data(code = 5, name = "health")] public int health;
        [Data(code = 6, name = "max_health_coeff1")] public int maxHealthCoeff1;
        [Data(code = 7, name = "max_health_coeff2")] public int maxHealthCoeff2;
        [Data(code = 8, name = "move_points")] public int movePoints;
        [Data(code = 9, name = "defence_points")] public int defencePoints;
        [Data(code = 10, name = "visibility_range")] public int visibilityRange;
        [Data(code = 11, name = "death_card")] public int deathCard;
        [Data(code = 12, name = "equiped_card")] public int equipedCard;
        // Parallel arrays: the unit takes the deck and AI difficulty of the highest listed level not above its own.
        [Data(code = 13, name = "levels")] public int[] levels;
        [Data(code = 14, name = "decks")] public int[] decks;
        [Data(code = 15, name = "ai_difficulties")] public int[] aiDifficulties;
        [Data(code = 16, name = "agressive_behavior_type")] public AI.Brain.AgressiveBehaviorType agressiveBehaviorType;
        [Data(code = 17, name = "default_prefab_id")] public int defaultPrefabId;
    }

    public class UnitsDB : AbstractDB<UnitsDB, UnitData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "units"; }
    }
}
