/*
 * Describes an UpgradeCards operation naming a card id (data code 0) and a count (data code 1).
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UpgradeCardsRequest: AbstractOperation
    {
        [Data(code = 0)]
        public int cardId;
        [Data(code = 1)]
        public int count;

        public UpgradeCardsRequest() : base(OperationCodes.UpgradeCards) {}
    }
}
