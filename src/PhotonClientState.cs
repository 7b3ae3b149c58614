// The game's own connection state of PhotonClient (missing own type, written from its callers).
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
