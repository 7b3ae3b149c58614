namespace SelroVan.GameData
{
    /// <summary>
    /// An upgrade slot of a hero armour or a mate: the level that unlocks it and its price.
    /// </summary>
    public class UpgradeSlotData : AbstractData
    {
        [Data(code = 1, name = "target_type")] public UpgradeData.TargetType targetType;
        [Data(code = 2, name = "slot_index")] public int slotIndex;
        // The target's level needed to unlock the slot.
        [Data(code = 3, name = "level")] public int level;
        // Credits to unlock the slot.
        [Data(code = 4, name = "price")] public int price;
    }

    public class UpgradeSlotsDB : AbstractDB<UpgradeSlotsDB, UpgradeSlotData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "upgrade_slots"; }

        public static UpgradeSlotData Get(UpgradeData upgrade)
        {
            return Get(upgrade.targetType, upgrade.slotIndex);
        }

        // Null when the target has no such slot.
        public static UpgradeSlotData Get(UpgradeData.TargetType targetType, int slotIndex)
        {
            foreach (UpgradeSlotData data in Iterator())
            {
                if (data.targetType == targetType && data.slotIndex == slotIndex) return data;
            }
            return null;
        }
    }
}
