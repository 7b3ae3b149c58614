using System.Collections.Generic;
using System.Linq;

namespace SelroVan.GameData
{
    /// <summary>
    /// The daily rewards table, one row per day of the series.
    /// </summary>
    public class DailyRewardsDB : AbstractDB<DailyRewardsDB, DailyRewardData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "daily_rewards"; }

        public static new IEnumerable<DailyRewardData> Iterator()
        {
            return AbstractDB<DailyRewardsDB, DailyRewardData>.Iterator().Cast<DailyRewardData>();
        }
    }
}
