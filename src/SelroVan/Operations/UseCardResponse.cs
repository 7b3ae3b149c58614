/*
 * Card-use reply: the processor is optional and is null unless the action was a use, and the
 * action code is stored in the actions field.
 */
using SelroVan.Utils;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UseCardResponse : AbstractResponse
    {
        [Data(code = 0, isOptional = true)]
        public UseCardProcessor useCardProcessor;

        [Data(code = 1)]
        public int actions;

        public UseCardResponse(UseCardProcessor useCardProcessor, int action)
            : base(OperationCodes.UseCard)
        {
            this.useCardProcessor = useCardProcessor;
            // UseCardRequest passes its action byte cast to int.
            actions = action;
        }

        public UseCardResponse()
            : base(OperationCodes.UseCard)
        {
        }
    }
}
