/*
 * In-game restart request; executing it calls ServerRequest.OnGameRestarted and returns the
 * default response.
 */
using SelroVan.GameOperations;

namespace SelroVan.Operations
{
    internal class RestartGameRequest : AbstractGameOperation
    {
        public RestartGameRequest()
            : base(OperationCodes.RestartGame)
        {
        }

        protected override void ExecuteImpl()
        {
            ServerRequest.OnGameRestarted();
        }
    }
}
