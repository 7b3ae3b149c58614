using SelroVan.Operations;

namespace SelroVan.GameOperations
{
    /// <summary>
    /// Base of the in-battle requests: each runs against the level's ServerGameLogic, and the
    /// events it raised go back with its response.
    /// </summary>
    public abstract class AbstractGameOperation : AbstractOperation
    {
        protected ServerGameLogic serverLogic;

        [Data(code = KEY_UNIT_TURN_INDEX)] public int unitTurnIndex;

        protected AbstractGameOperation(OperationCodes operationCode)
            : base(operationCode)
        {
        }

        public AbstractResponse Execute(ServerGameLogic logic)
        {
            serverLogic = logic;
            AbstractResponse result = Execute();
            // An abort or restart drops the level, and then there is nothing left to flush.
            if (serverLogic != null && serverLogic.GetLevel() != null)
            {
                result.triggeredEvents = serverLogic.ProcessDelayedEvents();
                serverLogic.ClearDelayedEvents(true);
            }
            return result;
        }
    }
}
