using System.Linq;

namespace SelroVan.GameData
{
    /// <summary>
    /// A suggestion's state for one account, as the server sends it.
    /// </summary>
    [SendableClass]
    public class SuggestionState
    {
        [Data(code = 0)] public string strId;
        [Data(code = 1)] public int rewardId;
        [Data(code = 2)] public int expirationTimeSec;
        [Data(code = 3)] public int impressDelaySec;
        [Data(code = 4)] public bool canShowImmediately;
    }

    /// <summary>
    /// A store offer such as the starter pack: its in-app product, discount and reward.
    /// </summary>
    public class Suggestion : AbstractData
    {
        [Data(code = 1, name = "str_id")] public string strId;
        [Data(code = 2, name = "inapp_id")] public int inappId;
        [Data(code = 3, name = "discount")] public int discount;
        [Data(code = 4, name = "reward_id")] public int rewardId;

        public InappData.Product GetProduct()
        {
            return (InappData.Product)inappId;
        }
    }

    public class SuggestionsDB : AbstractDB<SuggestionsDB, Suggestion>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "suggestions"; }

        public static Suggestion TryGetByStrId(string strId)
        {
            return Iterator().Cast<Suggestion>().FirstOrDefault(s => s.strId == strId);
        }

        // Empty when the suggestion has no reward rows.
        public static RewardItemData[] TryGetRewards(Suggestion suggestion)
        {
            return RewardsDB.Find(r => r.rewardId == suggestion.rewardId);
        }
    }
}
