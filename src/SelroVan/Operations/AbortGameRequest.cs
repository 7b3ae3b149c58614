using SelroVan.GameOperations;

namespace SelroVan.Operations
{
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
