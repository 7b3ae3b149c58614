/*
 * Reply to an abort-matchmaking request, carrying under key 0 whether matchmaking was aborted.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class AbortMatchMakingResponse : AbstractResponse
    {
        [Data(code = 0)]
        public bool isAborted;

        public AbortMatchMakingResponse()
            : base(OperationCodes.AbortMatchMaking)
        {
        }
    }
}
