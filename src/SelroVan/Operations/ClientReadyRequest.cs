/*
 * In-game operation signalling readiness; executing it calls ServerRequest.OnGameReady and returns
 * the default response.
 */
using SelroVan.GameOperations;

namespace SelroVan.Operations
{
    internal class ClientReadyRequest : AbstractGameOperation
    {
        public ClientReadyRequest()
            : base(OperationCodes.ClientReady)
        {
        }

        protected override void ExecuteImpl()
        {
            ServerRequest.OnGameReady();
        }
    }
}
