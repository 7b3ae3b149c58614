/*
 * Authorize payload: login and the flags under keys 3 and 4 are required. User name, data hashes,
 * last authorization time, device id, device model and store provider are optional. Because the
 * code is Authorize, the base constructor attaches no account prefs.
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class AuthorizationRequest : AbstractOperation
    {
        [Data(code = 0)]
        public string login;

        [Data(code = 1, isOptional = true)]
        public string userName;

        [Data(code = 2, isOptional = true)]
        public Dictionary<string, byte[]> dataHashes;

        [Data(code = 3)]
        public bool isRecconecting;

        [Data(code = 4)]
        public bool continueMatchMaking;

        [Data(code = 5, isOptional = true)]
        public long lastAuthorizationTime;

        [Data(code = 6, isOptional = true)]
        public string deviceId;

        [Data(code = 7, isOptional = true)]
        public string deviceModel;

        [Data(code = 8, isOptional = true)]
        public Store provider;

        public AuthorizationRequest()
            : base(OperationCodes.Authorize)
        {
        }
    }
}
