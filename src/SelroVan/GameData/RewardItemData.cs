/*
 * Reward rows of the "rewards" table, one item per row, with predicates that sort each item by its
 * RewardType. RewardsDB collects the items of one reward through Find, which scans every row of
 * the table on each call. The lookups by reward id and by quest id throw when nothing matches. The
 * lookup by link type returns an empty array instead. GetCard turns a card item into a card id,
 * either the stored one or a freshly rolled one.
 */
using System;
using System.Linq;

namespace SelroVan.GameData
{
    /// <summary>
    /// One item of a reward; the items sharing a reward_id (or quest_id) make up one reward.
    /// </summary>
    public class RewardItemData : AbstractData
    {
        public enum LinkType { None, BaseGame }

        [Data(code = 1, name = "reward_id")] public int rewardId;
        [Data(code = 2, name = "quest_id")] public string questId;
        [Data(code = 3, name = "link_type")] public LinkType linkType;
        [Data(code = 4, name = "type")] public RewardType type;
        // Cash amount; SpecificCard: card id; RandomCard: the AccountUtils.CraftLevel to roll with.
        [Data(code = 5, name = "value")] public int value;

        public bool IsCard()
        {
            return type == RewardType.RandomCard || type == RewardType.SpecificCard;
        }

        public bool IsCredits()
        {
            return type == RewardType.Credits;
        }

        public bool IsParts()
        {
            return type == RewardType.Parts;
        }

        public bool IsCash()
        {
            // The test relies on the cash types lying together in the enum, from Credits up to
            // Boosters.
            return type >= RewardType.Credits && type <= RewardType.Boosters;
        }

        public int GetCashIndex()
        {
            // Enum subtraction gives the offset from Credits: Credits gives 0 and the next type
            // gives 1. The result only means something when IsCash is true.
            return type - RewardType.Credits;
        }

        public int GetCard(AccountData account)
        {
            // Any type other than SpecificCard is treated as a roll, with value cast to a
            // CraftLevel, so each call for a RandomCard item may give a different card.
            return type == RewardType.SpecificCard ? value : AccountUtils.CreateCard((AccountUtils.CraftLevel)value, account);
        }
    }

    public class RewardsDB : AbstractDB<RewardsDB, RewardItemData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "rewards"; }

        public static RewardItemData[] GetRewards(int rewardId)
        {
            return Found(Find(r => r.rewardId == rewardId), rewardId);
        }

        public static RewardItemData[] GetRewards(string questId)
        {
            return Found(Find(r => r.questId == questId), questId);
        }

        public static RewardItemData[] GetRewards(RewardItemData.LinkType linkType)
        {
            return Find(r => r.linkType == linkType);
        }

        /// <summary>
        /// This throws when the quest has no rows at all, but returns an empty array when it has
        /// rows and none of them is of this type.
        /// </summary>
        public static RewardItemData[] GetRewardsByType(string questId, RewardType type)
        {
            return GetRewards(questId).Where(r => r.type == type).ToArray();
        }

        public static RewardItemData[] Find(Func<RewardItemData, bool> match)
        {
            return Iterator().Cast<RewardItemData>().Where(match).ToArray();
        }

        /// <summary>
        /// The key is an object so that both the int and the string lookups can share this check
        /// and name the key in the message.
        /// </summary>
        private static RewardItemData[] Found(RewardItemData[] items, object key)
        {
            if (items.Length == 0) throw new Exception("Reward not found: " + key);
            return items;
        }
    }
}
