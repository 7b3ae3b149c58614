/*
 * Authorize reply whose fields are all optional. It carries the account, an error code, byte data
 * keyed by string, a daily-reward flag and a game-ready event.
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Operations;
using SelroVan.Events;

namespace SelroVan.Operations
{
    public class AuthorizationResponse : AbstractResponse
    {
        [Data(code = 0, isOptional = true)]
        public AccountData account;

        [Data(code = 1, isOptional = true)]
        public AuthorizationError error;

        [Data(code = 2, isOptional = true)]
        public Dictionary<string, byte[]> dataBytes;

        [Data(code = 3, isOptional = true)]
        public bool isDailyRewardAvailable;

        [Data(code = 4, isOptional = true)]
        public GameReadyEvent gameReadyEvent;

        public AuthorizationResponse()
            : base(OperationCodes.Authorize)
        {
        }

        /// <summary>
        /// None is the no-error value; ClientOutdated is the only other value.
        /// </summary>
        public enum AuthorizationError
        {
            None,
            ClientOutdated
        }
    }
}
