/*
 * Crafts a card at a given level. Unless the enhancer is used, a roll can fail and the result is
 * card id 0. A success yields a fixed card during early tutorial steps, or otherwise a generated
 * one.
 */
using System;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class CraftCardRequest : AbstractOperation
    {
        [Data(code = 0)]
        public AccountUtils.CraftLevel craftLevel;

        [Data(code = 1)]
        public bool useCraftEnhancer;

        public CraftCardRequest()
            : base(OperationCodes.CraftCards)
        {
        }

        protected override void ExecuteImpl()
        {
            CraftChanceData craftChance = CraftChancesDB.Get(craftLevel);
            int resultingCard = 0;
            // The enhancer bypasses the roll; otherwise the roll out of 1000 must reach
            // failChance, so a larger failChance means more failures.
            if (useCraftEnhancer || GameUtils.Random(1000) >= craftChance.failChance)
            {
                resultingCard = GetCard(ServerRequest.account, craftLevel);
            }

            response = new CraftCardResponse(resultingCard);
            Log.Debug("Crafted card " + resultingCard + CardsDB.Get(resultingCard));
        }

        private static int GetCard(AccountData account, AccountUtils.CraftLevel craftLevel)
        {
            // Tutorials 3 and 4 each force a fixed card until completed, checked in that order.
            if (!GameUtils.IsTutorialCompleted(account, 3))
            {
                return 5030;
            }
            if (!GameUtils.IsTutorialCompleted(account, 4))
            {
                return 191200;
            }
            return AccountUtils.CreateCard(craftLevel, account);
        }
    }
}
