/*
 * Opens a booster by generating GameParameters.boosterCardsCount cards at booster craft level for
 * the account and returning their ids.
 */
using SelroVan.GameOperations;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class OpenBoosterRequest : AbstractOperation
    {
        public OpenBoosterRequest()
            : base(OperationCodes.OpenBooster)
        {
        }

        protected override void ExecuteImpl()
        {
            int[] cardIds = new int[GameParameters.boosterCardsCount];
            bool isAllCommon = true;
            bool allowUncommonReplace1 = false;
            for (int i = 0; i < cardIds.Length; i++)
            {
                // Only the last card may be an uncommon replacement, and only when every earlier
                // card came out common; with five cards, four commons first enable it for the
                // fifth.
                if (i == cardIds.Length - 1 && isAllCommon) allowUncommonReplace1 = true;

                cardIds[i] = AccountUtils.CreateCard(AccountUtils.CraftLevel.Booster,
                    ServerRequest.account, allowUncommonReplace1);
                CardData card = CardsDB.Get(cardIds[i]);
                isAllCommon &= card.rarity == CardData.Rarity.Common;
            }
            response = new OpenBoosterResponse(cardIds);
        }
    }
}
