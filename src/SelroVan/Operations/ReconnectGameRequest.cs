/*
 * In-game reconnect request; it adds no fields or local behaviour to its base.
 */
using SelroVan.GameOperations;

namespace SelroVan.Operations
{
    internal class ReconnectGameRequest : AbstractGameOperation
    {
        public ReconnectGameRequest()
            : base(OperationCodes.ReconnectGame)
        {
        }
    }
}
