/*
 * Request to disassemble count copies of card cardId, sent under keys 0 and 1; there is no local
 * execution.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class DisassembleCardRequest : AbstractOperation
    {
        [Data(code = 0)]
        public int cardId;

        [Data(code = 1)]
        public int count;

        public DisassembleCardRequest()
            : base(OperationCodes.DisassembleCard)
        {
        }
    }
}
