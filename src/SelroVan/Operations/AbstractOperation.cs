/*
 * Base for client operations: each instance holds an operation code and, except for Authorize, the
 * account prefs when they have changed. ToClientRequest serializes the Data-marked fields into a
 * Photon OperationRequest. ExecuteLocal runs Execute, which installs a default response before
 * ExecuteImpl so that subclasses can replace it.
 */
using ExitGames.Client.Photon;
using SelroVan.Utils;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public abstract class AbstractOperation
    {
        public readonly OperationCodes operationCode;
        protected AbstractResponse response;

        /// <summary>
        /// Shared parameter keys at the top of the byte range, away from the low codes that
        /// subclasses use for their own fields.
        /// </summary>
        public const byte KEY_TRIGGERED_EVENTS = 251;
        public const byte KEY_ACCOUNT_PREFS = 252;
        public const byte KEY_UNIT_TURN_INDEX = 253;

        [Data(code = KEY_ACCOUNT_PREFS, isOptional = true)] public byte[] accountPrefs;

        public AbstractOperation(OperationCodes operationCode)
        {
            this.operationCode = operationCode;
            if (operationCode != OperationCodes.Authorize && ServerRequest.account != null)
            {
                accountPrefs = ServerRequest.account.GetPrefsIfChanged();
                if (accountPrefs != null)
                {
                    // Clone gives this request its own copy of the prefs bytes.
                    accountPrefs = (byte[])accountPrefs.Clone();
                }
            }
        }

        protected AccountData account
        {
            get
            {
                return ServerRequest.account;
            }
        }
        /**
         * выполнить описанную операцию. 
         */

        protected virtual void ExecuteImpl()
        {
        }

        public AbstractResponse ExecuteLocal()
        {
            return Execute();
        }

        public OperationRequest ToClientRequest()
        {
            return new OperationRequest()
            {
                OperationCode = (byte)operationCode,
                Parameters = Serializer.ToData(this)
            };
        }


        protected virtual AbstractResponse Execute()
        {
            // Default reply for operations whose ExecuteImpl does not assign response.
            response = new AbstractResponse(operationCode);
            ExecuteImpl();
            return response;
        }
    }
}
