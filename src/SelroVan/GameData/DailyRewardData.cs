/*
 * Describes a daily reward's amounts of credits, parts, revive runes, craft runes and boosters,
 * together with day counts and a chance multiplier. The five amounts are cached as an array built
 * by OperationsCalculator.CreateCashArray.
 */
namespace SelroVan.GameData
{
    public class DailyRewardData : AbstractData
    {
        [DataAttribute(code = 1, name = "credits")]
        public int credits;
        [DataAttribute(code = 2, name = "parts")]
        public int parts;
        [DataAttribute(code = 3, name = "revive_runes")]
        public int reviveRunes;
        [DataAttribute(code = 4, name = "craft_runes")]
        public int craftRunes;
        [DataAttribute(code = 5, name = "boosters")]
        public int boosters;
        [DataAttribute(code = 6, name = "required_days")]
        public int requiredDays;
        [DataAttribute(code = 7, name = "expiration_days")]
        public int expirationDays;
        [DataAttribute(code = 8, name = "chance_multiplier")]
        public int chanceMultiplier;

        private int[] _cashArray;

        /// <summary>
        /// Built on the first call and reused, so later changes to the amount fields do not reach
        /// the cached array.
        /// </summary>
        public int[] ToCashArray()
        {
            if (this._cashArray == null)
            {
                this._cashArray = OperationsCalculator.CreateCashArray(this.credits, this.parts, this.reviveRunes, this.craftRunes, this.boosters);
            }
            return this._cashArray;
        }
    }
}
