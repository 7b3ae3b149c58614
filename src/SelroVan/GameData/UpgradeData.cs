using SelroVan.Buffs;

namespace SelroVan.GameData
{
    /// <summary>
    /// An upgrade for a slot of a hero armour or a mate: the level it needs, the cards or buff it
    /// grants and its visual bonus.
    /// </summary>
    public class UpgradeData : AbstractData
    {
        // The order is fixed: AccountData maps mates to 4 + (int)mate.
        public enum TargetType { HeroGenetic, HeroPowerArmor, HeroTerminator, HeroScout, Mate1, Mate2, Mate3, Mate4, Mate5 }

        public enum BonusTypes { AddCards, AddBuff, AddHeroBuffOnMates }

        public enum SlotType { Genetic, Armor, Mate }

        [Data(code = 1, name = "target_type")] public TargetType targetType;
        [Data(code = 2, name = "slot_index")] public int slotIndex;
        [Data(code = 3, name = "level")] public int level;
        [Data(code = 4, name = "bonus_type")] public BonusTypes bonusType;
        // AddCards: card id and count; AddBuff/AddHeroBuffOnMates: buff id.
        [Data(code = 5, name = "value")] public int value;
        [Data(code = 6, name = "value2")] public int value2;
        // Accessory type, or -1 for none.
        [Data(code = 7, name = "visual_bonus")] public int visualBonus;
        [Data(code = 8, name = "image_name")] public string imageName;

        public SlotType slotType
        {
            get
            {
                if (targetType == TargetType.HeroGenetic) return SlotType.Genetic;
                return targetType <= TargetType.HeroScout ? SlotType.Armor : SlotType.Mate;
            }
        }

        public AccountData.ArmorType ToArmorType
        {
            get { return slotType == SlotType.Armor ? (AccountData.ArmorType)(targetType - TargetType.HeroPowerArmor) : AccountData.ArmorType.PowerArmor; }
        }

        // Hero-targeted upgrades reach the hero, except AddHeroBuffOnMates, which reaches the other squad units.
        public bool IsValidFor(ServerUnit unit, TargetType type)
        {
            if (targetType != type) return false;
            if (slotType == SlotType.Mate) return true;
            bool isHero = unit.playerUnitType == AccountData.PlayerUnits.Hero;
            return bonusType == BonusTypes.AddHeroBuffOnMates ? !isHero : isHero;
        }

        public void Apply(ServerUnit unit)
        {
            if (bonusType == BonusTypes.AddCards)
            {
                unit.InsertUpgradeCardsToDeckShuffled(value, value2, level);
            }
            else
            {
                Buff buff = new Buff();
                buff.Setup(BuffsDB.Get(value));
                unit.AddBuff(buff);
            }
            if (visualBonus != -1)
            {
                unit.AddVisualUpgrade(visualBonus);
            }
        }
    }

    public class UpgradesDB : AbstractDB<UpgradesDB, UpgradeData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "upgrades"; }

        // The upgrade a target gains on reaching the level, or null.
        public static UpgradeData Get(UpgradeData.TargetType targetType, int level)
        {
            foreach (UpgradeData data in Iterator())
            {
                if (data.targetType == targetType && data.level == level) return data;
            }
            return null;
        }

        // The other choice in the same slot, or -1.
        public static int GetPairedUpgrade(int upgradeId)
        {
            UpgradeData upgrade = Get(upgradeId);
            foreach (UpgradeData data in Iterator())
            {
                if (data.id != upgradeId && data.targetType == upgrade.targetType && data.slotIndex == upgrade.slotIndex) return data.id;
            }
            return -1;
        }
    }
}
