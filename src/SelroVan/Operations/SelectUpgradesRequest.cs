/*
 * Sends the chosen upgrade ids under key 0; the operation has no local execution of its own.
 */
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class SelectUpgradesRequest : AbstractOperation
    {
        [Data(code = 0)]
        public int[] upgradesIds;

        public SelectUpgradesRequest()
        : base(OperationCodes.SelectUpgrades)
        {
        }
    }
}
