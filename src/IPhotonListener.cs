using SelroVan.Events;
using SelroVan.Operations;

/// <summary>
/// The listener of PhotonClient: takes the server's responses and events and the client's state
/// changes.
/// </summary>
public interface IPhotonListener
{
	void OnServerResponse(AbstractResponse response);
	void OnServerEvent(AbstractEvent e);
	void OnPhotonStateChanged(PhotonClientState state);
}
