/*
 * Passes the turn through the server logic.
 */
using SelroVan.Utils;
using SelroVan.Operations;
using OperationType = SelroVan.Operations.OperationCodes;

namespace SelroVan.GameOperations
{
	internal class EndTurnRequest : AbstractGameOperation
    {
		public EndTurnRequest()
            :base(OperationType.EndTurn)
		{
		}

		protected override void ExecuteImpl()
        {
			// In PvP, a request whose turn index differs from the current one returns without
			// passing the turn.
			if(serverLogic.IsPvpGame && serverLogic.UnitTurnIndex!=unitTurnIndex)
            {
				return;
            }
			serverLogic.PassTurn(false);
		}
    }
}
