/*
 * Request to cancel matchmaking; playWithBot is sent under key 0, and nothing runs locally.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    internal class AbortMatchMakingRequest : AbstractOperation
    {
        [Data(code = 0)]
        public bool playWithBot;

        public AbortMatchMakingRequest()
            : base(OperationCodes.AbortMatchMaking)
        {
        }
    }
}
