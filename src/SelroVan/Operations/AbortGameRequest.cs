using SelroVan.GameOperations;

namespace SelroVan.Operations
{
    /// <summary>
    /// Abandons the current battle: the local server logic aborts the game and is dropped.
    /// </summary>
    internal class AbortGameRequest : AbstractGameOperation
    {
        public AbortGameRequest()
            : base(OperationCodes.AbortGame)
        {
        }

        protected override void ExecuteImpl()
        {
            ServerRequest.OnGameAborted();
        }
    }
}
