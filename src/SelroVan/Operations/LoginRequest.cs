/*
 * Login request with a required login and tutorial-starting flag, plus an optional client version
 * and device id.
 */
using SelroVan.Operations;
namespace SelroVan.Operations
{
    public class LoginRequest : AbstractOperation
    {
        public LoginRequest()
            : base(OperationCodes.Login)
        {
        }

        [Data(code = 0)]
        public string login;

        [Data(code = 1)]
        public bool isTutorialStarting;

        [Data(code = 2, isOptional = true)]
        public string clientVersion;

        [Data(code = 3, isOptional = true)]
        public string deviceId;
    }
}
