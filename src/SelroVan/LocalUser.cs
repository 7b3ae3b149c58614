using SelroVan.Events;
using SelroVan.GameData;

namespace SelroVan
{
	/// <summary>
	/// The player on this device in offline play: server events go to the client's listener, as
	/// PhotonClient hands them over online.
	/// </summary>
	public class LocalUser : AbstractUser
	{
		public override AccountData GetAccountData()
		{
			return ServerRequest.account;
		}

		public override bool IsAi()
		{
			return false;
		}

		public override void SendServerEvent(AbstractEvent e)
		{
			((IPhotonListener)SingletonCrossScene<ServerRequest>.Instance()).OnServerEvent(e);
		}
	}
}
