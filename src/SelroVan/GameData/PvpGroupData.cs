namespace SelroVan.GameData
{
    /// <summary>
    /// A PvP rating group: the rating it needs and the credits a victory in it brings. Ids run from
    /// 0 (the top group) downwards in rating; id - 1 is the next group up.
    /// </summary>
    public class PvpGroupData : AbstractData
    {
        [Data(code = 1, name = "group_index")] public int groupIndex;
        [Data(code = 2, name = "subgroup_index")] public int subgroupIndex;
        [Data(code = 3, name = "required_rating")] public int requiredRating;
        [Data(code = 4, name = "victory_credits")] public int victoryCredits;

        public int[] victoryCreditsReward
        {
            get { return OperationsCalculator.CreateCashArray(victoryCredits); }
        }
    }

    public class PvpGroupsDB : AbstractDB<PvpGroupsDB, PvpGroupData>
    {
        public override int GetVersion() { return 1; }

        public override string GetTableName() { return "pvp_groups"; }
    }
}
