/*
 * Enumerates the kinds of reward: cards, credits, parts, runes, boosters and craft groups.
 */
namespace SelroVan.GameData
{
    public enum RewardType
    {
        RandomCard,
        SpecificCard,
        Credits,
        Parts,
        ReviveRunes,
        CraftRunes,
        Boosters,
        CraftGroup,
    }
}
