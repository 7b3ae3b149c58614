/*
 * In-game signal that the player is ready for the turn; executing it locally does nothing beyond
 * returning the default response.
 */
using SelroVan.GameOperations;

namespace SelroVan.Operations
{
    internal class PlayerReadyForTurn : AbstractGameOperation
    {
        public PlayerReadyForTurn()
            : base(OperationCodes.PlayerReadyForTurn)
        {
        }

        protected override void ExecuteImpl()
        {
        }
    }
}
