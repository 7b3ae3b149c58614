// The game server's operation return codes (missing own type, written from PhotonClient's checks).
namespace SelroVan.Operations
{
	public enum ErrorCode : short
	{
		Ok = 0,
		InvalidAuthentication = 1
	}
}
