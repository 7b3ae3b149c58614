/*
 * Base for purchase operations. Receipt, json and signature travel under keys 255, 254 and 253,
 * and local execution returns a PaidOperationResponse instead of the plain default.
 */
using ExitGames.Client.Photon;
using SelroVan.Operations;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public abstract class AbstractPaidOperation : AbstractOperation
    {
        [Data(code = 255, isOptional = true)]
        public string receipt;

        [Data(code = 254, isOptional = true)]
        public string json;

        [Data(code = 253, isOptional = true)]
        public string signature;

        protected AbstractPaidOperation(OperationCodes operationCode)
            : base(operationCode)
        {
        }

        protected override void ExecuteImpl()
        {
            response = new PaidOperationResponse(operationCode);
        }
    }
}
