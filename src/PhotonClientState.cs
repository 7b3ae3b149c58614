/// <summary>
/// The connection state that PhotonClient reports to its listener, from connecting through
/// authorized to disconnected or failed.
/// </summary>
public enum PhotonClientState
{
	None,
	Connecting,
	Connected,
	EncryptionEstablished,
	Authorized,
	Disconnected,
	ConnectionError
}
