// The game's own listener of PhotonClient (missing own type, written from its implementers).
using SelroVan.Events;
using SelroVan.Operations;

public interface IPhotonListener
{
	void OnServerResponse(AbstractResponse response);
	void OnServerEvent(AbstractEvent e);
	void OnPhotonStateChanged(PhotonClientState state);
}
