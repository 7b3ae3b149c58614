namespace SelroVan.Operations
{
	/// <summary>
	/// The game server's return codes for an operation.
	/// </summary>
	public enum ErrorCode : short
	{
		Ok = 0,
		InvalidAuthentication = 1
	}
}
