/*
 * Applies a client-chosen facing direction to the current unit through the server logic, then
 * broadcasts the change to users as an event.
 */
using SelroVan.Utils;
using SelroVan.Events;
using SelroVan.Operations;
using OperationType = SelroVan.Operations.OperationCodes;

namespace SelroVan.GameOperations
{
	internal class ChangeUnitDirectionRequest : AbstractGameOperation
    {
		[Data(code = 0)]public ServerUnit.Direction direction;

		public ChangeUnitDirectionRequest()
            :base(OperationType.ChangeUnitDirection)
		{
		}

		protected override void ExecuteImpl()
        {
			serverLogic.ChangeUnitDirecton(direction);
			serverLogic.BroadcastUserEvent(new UnitChangedDirectionEvent(direction));
		}
    }
}
