/*
 * Request carrying only the UnlockAddon code, with no fields or local behaviour.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UnlockAddonRequest : AbstractOperation
    {
        public UnlockAddonRequest()
            : base(OperationCodes.UnlockAddon)
        {
        }
    }
}
