/*
 * Reply to a paid operation, optionally flagging under key 0 that it was already processed.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class PaidOperationResponse : AbstractResponse
    {
        
        [Data(code = 0, isOptional = true)]
        public bool alreadyProcessed;

        public PaidOperationResponse(OperationCodes code)
            : base(code)
        {
        }
    }
}
