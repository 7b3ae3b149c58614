/*
 * Reserves QTE time for the player through the server logic, then broadcasts a
 * PlayerReservedQteTimeEvent to users.
 */
using SelroVan.Utils;
using SelroVan.Events;
using OperationType = SelroVan.Operations.OperationCodes;
using SelroVan.Operations;

namespace SelroVan.GameOperations
{
	public class ReserveQteTimeRequest : AbstractGameOperation
    {
		public ReserveQteTimeRequest()
            :base(OperationType.ReserveQteTime)
		{
		}

		protected override void ExecuteImpl()
        {
			serverLogic.PlayerReserverQteTime();
			serverLogic.BroadcastUserEvent(new PlayerReservedQteTimeEvent());
		}
    }
}
