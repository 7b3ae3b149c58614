/*
 * Base reply tagged with its operation code; events triggered during the operation can be sent
 * with it under the shared optional key 251.
 */
using SelroVan.Events;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class AbstractResponse
    {
        public readonly OperationCodes code;

        [Data(code = AbstractOperation.KEY_TRIGGERED_EVENTS, isOptional = true)]
        public AbstractGameEvent[] triggeredEvents;

        public AbstractResponse(OperationCodes code)
        {
            this.code = code;
        }
    }
}
