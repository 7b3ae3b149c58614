/*
 * Request to set the deck for one armor type, sending the armor under key 0 and an int-to-int deck
 * card map under key 1.
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Utils;

namespace SelroVan.Operations
{
    public class ModifyDeckRequest : AbstractOperation
    {
        [Data(code = 0)]
        public AccountData.ArmorType armorType;

        [Data(code = 1)]
        public Dictionary<int, int> deckCards;

        public ModifyDeckRequest()
            : base(OperationCodes.ModifyDeck)
        {
        }
    }
}
