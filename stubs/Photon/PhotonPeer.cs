// Stand-in for the Photon client's PhotonPeer (plain replacement written from the game's callers): no game server answers here.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// No server is ever reached: Connect only queues a failed connect (ExceptionOnConnect over
	/// TCP, TimeoutDisconnect over UDP) and then Disconnect, which the next Service hands to the
	/// listener; OpCustom and EstablishEncryption send nothing and return false.
	/// </summary>
	public enum ConnectionProtocol { Udp, Tcp }

	public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }

	public enum StatusCode
	{
		Connect, Disconnect, ExceptionOnConnect, TimeoutDisconnect, SendError, EncryptionEstablished,
		QueueIncomingReliableWarning, QueueIncomingUnreliableWarning, QueueOutgoingAcksWarning,
		QueueOutgoingReliableWarning, QueueOutgoingUnreliableWarning, QueueSentWarning
	}

	public interface IPhotonPeerListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnOperationResponse(OperationResponse operationResponse);
		void OnStatusChanged(StatusCode statusCode);
		void OnEvent(EventData eventData);
	}

	public class PhotonPeer
	{
		public int DisconnectTimeout;
		public byte ChannelCount = 2;
		public int TimePingInterval = 1000;
		readonly ConnectionProtocol protocol;
		readonly IPhotonPeerListener listener;
		readonly Queue<StatusCode> pending = new Queue<StatusCode>();
		bool connecting;

		public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
		{
			this.listener = listener;
			protocol = protocolType;
		}

		public bool Connect(string serverAddress, string applicationName)
		{
			lock (pending)
			{
				if (connecting)
					return false;
				connecting = true;
				pending.Enqueue(protocol == ConnectionProtocol.Tcp ? StatusCode.ExceptionOnConnect : StatusCode.TimeoutDisconnect);
				pending.Enqueue(StatusCode.Disconnect);
				return true;
			}
		}

		public void Disconnect()
		{
			lock (pending)
			{
				if (!connecting)
					return;
				connecting = false;
				pending.Clear();
				pending.Enqueue(StatusCode.Disconnect);
			}
		}

		public void Service()
		{
			StatusCode[] statuses;
			lock (pending)
			{
				statuses = pending.ToArray();
				pending.Clear();
				if (statuses.Length > 0)
					connecting = false;
			}
			foreach (StatusCode status in statuses)
				listener.OnStatusChanged(status);
		}

		public bool EstablishEncryption()
		{
			return false;
		}

		public bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt)
		{
			return false;
		}
	}
}
