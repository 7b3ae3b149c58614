/*
 * Login reply carrying a LoginError under required key 0 and an optional game server address under
 * key 1; the errors are None, ClientOutdated and Maintenance.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class LoginResponse : AbstractResponse
    {
        [Data(code = 0)]
        public LoginError error;

        [Data(code = 1, isOptional = true)]
        public string gameServerAdress;

        public LoginResponse()
            : base(OperationCodes.Login)
        {
        }

        public enum LoginError
        {
            None,
            ClientOutdated,
            Maintenance
        }
    }
}
