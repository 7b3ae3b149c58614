// Stand-in for the Photon client's message types (plain replacement written from the game's callers).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class OperationRequest
	{
		public byte OperationCode;
		public Dictionary<byte, object> Parameters;
	}

	public class OperationResponse
	{
		public byte OperationCode;
		public short ReturnCode;
		public string DebugMessage;
		public Dictionary<byte, object> Parameters;
	}

	public class EventData
	{
		public Dictionary<byte, object> Parameters;
	}

	public class Hashtable : Dictionary<object, object> { }
}
