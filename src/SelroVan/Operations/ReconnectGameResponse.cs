/*
 * Reconnect reply with the saved game bytes, a PvP flag, the current turn index and the time
 * remaining, all required.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class ReconnectGameResponse : AbstractResponse
    {
        [Data(code = 0)]
        public byte[] savedGame;

        [Data(code = 1)] 
        public bool isPvp;   
        [Data(code = 2)] 
        public int turnIndex;
        [Data(code = 3)] 
        public int timeRemaining;	

        public ReconnectGameResponse()
            : base(OperationCodes.ReconnectGame)
        {
        }
    }
}
