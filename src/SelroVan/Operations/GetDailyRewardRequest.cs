/*
 * Picks one daily reward by weighted random choice among the rewards the account qualifies for by
 * its days in game.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class GetDailyRewardRequest : AbstractOperation
    {
        public GetDailyRewardRequest()
            : base(OperationCodes.GetDailyReward)
        {
        }

        protected override void ExecuteImpl()
        {
            List<DailyRewardData> availableRewards = new List<DailyRewardData>();
            int totalChance = 0;

            foreach (var rewardData in DailyRewardsDB.Iterator())
            {
                if (rewardData.requiredDays > account.daysInGame)
                {
                    continue;
                }
                // A reward is eligible from requiredDays onward; a positive expirationDays drops
                // it once daysInGame reaches that value, so required 3 with expiration 10 covers
                // days 3 to 9.
                if (rewardData.expirationDays > 0 && rewardData.expirationDays <= account.daysInGame)
                {
                    continue;
                }
                availableRewards.Add(rewardData);
                totalChance += rewardData.chanceMultiplier;
            }
            // An empty pool leaves nothing to choose, so the request fails.
            if (availableRewards.Count == 0)
            {
                throw new Exception("No available daily rewards for account " + account.id + ", name=" + account.name);
            }

            // Cumulative walk: with weights 2, 5 and 3 a roll of 6 passes 2, stops at 7 and wins
            // the second reward; if no total exceeds the roll, the last eligible reward wins.
            int randomValue = GameUtils.Random(totalChance);
            int currentChance = 0;
            DailyRewardData wonReward = null;

            foreach (var availableReward in availableRewards)
            {
                wonReward = availableReward;

                currentChance += availableReward.chanceMultiplier;
                if (randomValue < currentChance)
                {
                    break;
                }
            }

            response = new GetDailyRewardResponse() { rewardId = wonReward.id };
        }
    }
}
