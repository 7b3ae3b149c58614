/*
 * Wraps a Photon peer so that network callbacks are not handled where they arrive but queued as
 * actions, and Update runs one queued action per call. Connection state moves through Connecting,
 * Connected, EncryptionEstablished and Authorized, and SetState reports each change to the
 * registered listener. ExecuteRequest sends operations and remembers the last one not flagged as
 * Login or Authorize, so a SendError can resend it up to three times. A request issued while
 * disconnected or reconnecting is parked and replayed once a reconnecting authorization succeeds.
 * Server events are deserialized; some are consumed here and the rest are passed to the listener.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;
using SelroVan.QuestEvents;
using SelroVan.Utils;

public class PhotonClient : IPhotonPeerListener
{
	/// <summary>
	/// Changed through SetState everywhere except the EncryptionEstablished event in HandleEvent,
	/// which assigns it directly and so notifies no listener.
	/// </summary>
	private PhotonClientState _state;
	private PhotonPeer _peer;
	private IPhotonListener _listener;
	/// <summary>
	/// Set by Disconnect so that the next status change that is not retried counts as an
	/// intentional Disconnected and not as a ConnectionError.
	/// </summary>
	private bool _disconnectedByRequest;

	/// <summary>
	/// Shared between the peer callbacks and Update, so every access takes a lock on it; actions
	/// run in the order they were enqueued.
	/// </summary>
	private readonly Queue<Action> _actionsStack = new Queue<Action>();
	/// <summary>
	/// Holds at most one server message that could not be shown yet; a newer one overwrites it, and
	/// Update retries it every call.
	/// </summary>
	private MessageFromServerEvent _messageFromServer;

	/// <summary>
	/// True from sending a reconnecting Authorize until its response arrives; while it is true,
	/// ExecuteRequest parks requests instead of sending them.
	/// </summary>
	private bool _isReconnecting;
	/// <summary>
	/// The last sent request that is still waiting for an answer; any operation response clears it.
	/// </summary>
	private AbstractOperation _lastRequest;
	private int _sendRequestAttempts;
	/// <summary>
	/// The single request to replay after a successful reconnecting authorization.
	/// </summary>
	private AbstractOperation _failedRequest;
	/// <summary>
	/// Set when an operation fails, so that the next connection-error status loads ConnectionScene.
	/// </summary>
	private bool _shouldLoadConnectionScene;

	public PhotonClient()
	{
		// A default TCP peer, so Service, Disconnect and GetPing have a peer to use before Connect
		// is called.
		_peer = new PhotonPeer(this, ConnectionProtocol.Tcp);
		_peer.DisconnectTimeout = 10000; // 10 sec
	}

	void IPhotonPeerListener.OnEvent(EventData data)
	{
		lock (_actionsStack)
		{
			_actionsStack.Enqueue(() =>{ HandleEvent(data); });
		}
	}

	void IPhotonPeerListener.OnOperationResponse(OperationResponse response)
	{
	    // Any answer from the server ends the retry cycle for the outstanding request.
	    _lastRequest = null;
	    _sendRequestAttempts = 0;

		// A reconnecting Authorize response is handled right here: it is neither queued nor
		// forwarded to the listener.
		if (_isReconnecting && response.OperationCode == (byte)OperationCodes.Authorize)
		{
			_isReconnecting = false;
			if (response.ReturnCode == (short)ErrorCode.InvalidAuthentication)
			{
				_failedRequest = null;
			}
			else if (_failedRequest != null)
			{
				// The field is cleared before the replay; otherwise ExecuteRequest, if still
				// disconnected, would find it occupied and call Disconnect.
				AbstractOperation failedRequest = _failedRequest;
				_failedRequest = null;
				ExecuteRequest(failedRequest);
			}
			
			// Opening the daily reward scene is queued, so the scene load happens inside Update.
			AuthorizationResponse authResponse = CreateOperationResponse(response) as AuthorizationResponse;
			if (authResponse.isDailyRewardAvailable)
			{
				lock (_actionsStack)
				{
					_actionsStack.Enqueue(() => { OpenDailyRewardScene(); });
				}
			}
			return;
		}

		lock (_actionsStack)
		{
			_actionsStack.Enqueue(() =>
				{
					HandleOperationResponse(response);
				});
		}
	}


	void IPhotonPeerListener.DebugReturn(DebugLevel level, string message)
	{
		Debug.LogWarning("DebugReturn: " + message);
	}

	void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode)
	{
		Debug.Log("PhotonClient.OnStatusChanged: " + statusCode);
		lock (_actionsStack)
		{
			_actionsStack.Enqueue(() => { HandleStatusChanged(statusCode); });
		}
	}

	public void SetListener(IPhotonListener listener)
	{
		_listener = listener;
	}

	public void Connect(string serverAdress, bool isTcp)
	{
        // Returns early only when Connected or Authorized; in any other state a new peer replaces
        // the current one.
        if (_state == PhotonClientState.Connected || _state == PhotonClientState.Authorized)
        {
            return;
        }

        if (string.IsNullOrEmpty(serverAdress))
        {
            Debug.LogError("Invalid server adress: " + serverAdress);
            SetState(PhotonClientState.ConnectionError);
            return;
        }

		_peer = new PhotonPeer(this, isTcp ? ConnectionProtocol.Tcp : ConnectionProtocol.Udp);
		SetState(PhotonClientState.Connecting);

		try
		{
			Debug.Log("Server adress: " + serverAdress + ", isTCP:" + isTcp);
			_peer = new PhotonPeer(this, isTcp ? ConnectionProtocol.Tcp : ConnectionProtocol.Udp);
			_peer.DisconnectTimeout = 10000; // 10 sec
            // One channel is enough, because ExecuteRequest always sends on channel 0.
            _peer.ChannelCount = (byte)1;
            // TCP and UDP connections target different server applications, chosen by the second
            // argument.
            _peer.Connect(serverAdress, isTcp ? "WarhammerServer" : "WarhammerLoginServer");
		}
		catch (Exception e)
		{
			Debug.LogError(e);
			SetState(PhotonClientState.ConnectionError);
		}
	}

    public void ExecuteRequest(AbstractOperation request)
	{
	    // This flag goes to OpCustom's last argument, and flagged requests are never stored in
	    // _lastRequest, so Login and Authorize are not resent on SendError.
	    var isGoingToBeUnencrypted =
	        request.operationCode == OperationCodes.Login || request.operationCode == OperationCodes.Authorize;

        // The first request made while offline is parked. A second one goes unsent: request A
        // stays parked, B is dropped, and the peer is disconnected.
        if (_isReconnecting || !IsConnected())
        {
	        if (_failedRequest == null)
	        {
				_failedRequest = request;
	        }
	        else
	        {
				_isReconnecting = false;
				Disconnect();
	        }
            return;
        }

		if (request.operationCode == OperationCodes.Authorize)
		{
			// A reconnecting Authorize tells the server whether the lobby was on the PvP search
			// screen. _isReconnecting is set after the check above, so this request itself still
			// gets sent.
			if (((AuthorizationRequest)request).isRecconecting)
			{
				((AuthorizationRequest)request).continueMatchMaking = SingletonOneScene<LobbyUI>.IsExists()
					&& (SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName().Equals(SingletonOneScene<LobbyUI>.Instance().screenPvpSearch.name));
				_isReconnecting = true;
			}
			else
			{
				// A fresh authorization drops any pending retry or replay.
				_lastRequest = null;
				_failedRequest = null;
			}
		}

        // Sent reliably on channel 0.
        _peer.OpCustom(request.ToClientRequest(), true, 0, isGoingToBeUnencrypted);
	    
        if (!isGoingToBeUnencrypted)
        {
            _lastRequest = request;
        }
	}

	public bool IsConnected()
	{
		// EncryptionEstablished already counts as connected; Connecting does not.
		return _state == PhotonClientState.Connected || 
               _state == PhotonClientState.EncryptionEstablished || 
               _state == PhotonClientState.Authorized;
	}

	public void Disconnect()
	{
		// The flag is set before the peer disconnects, so the status change that follows is
		// classified as requested.
		_disconnectedByRequest = true;
		_peer.Disconnect();
	}

	private void HandleEvent(EventData data)
	{
	    // Serializer builds the concrete event subtype, and the casts below rely on the id
	    // matching that type.
	    var gameEvent = (AbstractEvent) Serializer.DeserializeValue(typeof (AbstractEvent), data.Parameters);

        if (gameEvent.id == EventId.EncryptionEstablished)
		{
			_state = PhotonClientState.EncryptionEstablished;
			
            ConnectionLogic.shouldClearAccount = true;
            ApplicationWrapper.LoadLevel("ConnectionScene");

			return;
		}
		
		// GameReady data is stored in ServerRequest first, so the lobby or the loaded mission
		// scene can read it. This event is not forwarded to the listener.
		if (gameEvent.id == EventId.GameReady)
		{
			var ev = (GameReadyEvent)gameEvent;
			HandleGameReadyEvent(ev);
		    if (SingletonOneScene<LobbyLogic>.IsExists())
		    {
                SingletonOneScene<LobbyLogic>.Instance().OnGameReady(ev);
		    }
		    else
		    {
                SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
		    }
            return;
		}

		if (gameEvent.id == EventId.AchievementEvent)
		{
			HandleAchievementEvent((AchievementEvent)gameEvent);
			return;
		}

		// There is no return here, so after a server message is shown or deferred, it also reaches
		// the listener.
		if (gameEvent.id == EventId.MessageFromServer)
		{
			UnityEngine.Debug.Log("MessageFromServer received: type=" + ((MessageFromServerEvent)gameEvent).messageType
				+ ", data=" + ((MessageFromServerEvent)gameEvent).data);
			this.ShowServerMessage((MessageFromServerEvent)gameEvent);
		}

		if (_listener == null)
		{
			Debug.LogError("PhotonClient: no listener to handle server event: " + gameEvent.id);
		    return;
		}

	    _listener.OnServerEvent(gameEvent);
	}

    private void HandleAchievementEvent(AchievementEvent e)
    {
        // Achievements are reported only when Google Play is authenticated; otherwise the event is
        // dropped.
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            HandleAchievementEventGooglePlay(e);
        }
    }

    private void HandleAchievementEventGooglePlay(AchievementEvent e)
    {
        foreach (var achievement in e.achievements)
        {
            string achievementId = achievement.strId;
            var sku = AchievementsByStoreDB.TryGetSku(achievementId, Store.GooglePlay);
            if (string.IsNullOrEmpty(sku))
            {
                UnityEngine.Debug.LogError(string.Format("Can't find achievement [{0}] in GooglePlay", achievement.strId));
                continue;
            }

            // A one-step achievement is unlocked by reporting 100%. Others are incremented by the
            // delta: old 3 and new 5 add 2 steps.
            if (achievement.maxProgress == 1)
            {
                // achievementId and sku are declared inside the loop, so each callback captures
                // its own values.
                PlayGamesPlatform.Instance.ReportProgress(sku, 100.0f, (bool success) => OnGooglePlayAchiementCallback(success, achievementId, sku, false));
            }
            else
            {
                int addValue = achievement.newProgress - achievement.oldProgress;
                PlayGamesPlatform.Instance.IncrementAchievement(sku, addValue, (bool success) => OnGooglePlayAchiementCallback(success, achievementId, sku, true)); 
            }
        }
    }

    private void OnGooglePlayAchiementCallback(bool success, string achievementId, string sku, bool isIncremental)
    {
        // On success, the value read back from the platform (current steps, or 1/0 for unlocked)
        // is sent to the server, not the event's newProgress.
        if (success)
        {
            int value;
            if (isIncremental)
            {
                value = PlayGamesPlatform.Instance.GetAchievement(sku).CurrentSteps;
            }
            else
            {
                value = PlayGamesPlatform.Instance.GetAchievement(sku).IsUnlocked ? 1 : 0;
            }

            var request = new ReceiveAchievementRequest() {strId = achievementId, newValue = value};
            ExecuteRequest(request);
            UnityEngine.Debug.Log(string.Format("Player set value [{0}] to achievement [{1}]", value, achievementId));
        }
        else
        {
            UnityEngine.Debug.LogWarning(string.Format("GooglePlay return failure on achiviemnt [{0}] increment", achievementId));
        }
    }

    public static void HandleGameReadyEvent(GameReadyEvent gameReady)
    {
        ServerRequest.recievedTeam = gameReady.team;
        ServerRequest.recievedTeamsHumanity = gameReady.teamsHumanity;
        ServerRequest.missionData = MissionsDB.Get(gameReady.missionId);
        ServerRequest.opponentData = gameReady.opponentData;
        // isPvp is only ever set to true here; a null opponent leaves the earlier value unchanged.
        if (gameReady.opponentData != null)
        {
            ServerRequest.isPvp = true;
        }
        Debug.LogWarning("HandleGameReadyEvent. ServerRequest.opponentData=" + ServerRequest.opponentData);
    }

	private void ShowServerMessage(MessageFromServerEvent e)
	{
		// No message box, or one already showing, means the message waits in _messageFromServer
		// for a later Update.
		if (!MessageBox.IsExists() || MessageBox.IsShowing())
		{
			this._messageFromServer = e;
			return;
		}

		// Clearing it stops Update from showing the same message again.
		this._messageFromServer = null;

		string message;
		switch (e.messageType)
		{
			case MessageFromServerEvent.MessageType.ServerMaintenance:
				message = LocalizationUtils.LocalizeText("server_message_maintenance_soon", e.data);
				SingletonCrossScene<AnalyticsHelper>.Instance().OnReceiveServerMaintenanceMessage();
				break;
			case MessageFromServerEvent.MessageType.SystemMessage:
				message = e.systemMessage;
				break;
			// Unknown types are still shown, with their raw fields as the text.
			default:
				message = "Unhandled server message: " + e.messageType + ", data=" + e.data + ", systemMessage=" + e.systemMessage;
				UnityEngine.Debug.LogError(message);
				break;
		}
        MessageBox.ShowMessage(false, message, "button_ok");
		UnityEngine.Debug.Log("ServerMessage: type=" + e.messageType + ", data=" + e.data);
	}

	private void OpenDailyRewardScene()
	{
		// Short-circuiting skips the LobbyUI lookups when Lobby is not loaded. Inside the lobby,
		// the scene opens only from the default or PvP search screen.
		if (!"Lobby".Equals(ApplicationWrapper.loadedLevelName) || 
            SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName().Equals(SingletonOneScene<LobbyUI>.Instance().defaultScreen.name) ||
            SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName().Equals(SingletonOneScene<LobbyUI>.Instance().screenPvpSearch.name))
		{	
			ServerRequest.SetOneTimeResponseListener(null);
			ApplicationWrapper.LoadLevel("DailyRewardScene");
		}
	}

	private void HandleOperationResponse(OperationResponse response)
	{
		// Any non-Ok return code ends the session: the one-time listener is cleared,
		// ConnectionScene is requested, and the response never reaches the listener.
		if (response.ReturnCode != (short) ErrorCode.Ok)
		{
            ServerRequest.SetOneTimeResponseListener(null);
            Debug.LogError("Operation " + (OperationCodes) response.OperationCode + " failed: " + response.DebugMessage);
            _shouldLoadConnectionScene = true;
            Disconnect();
			return;
		}

        if (response.OperationCode == (byte)OperationCodes.Authorize)
		{
			// The state is set to Authorized before the listener sees the response.
			SetState(PhotonClientState.Authorized);
		}

	    try
	    {
	        AbstractResponse operationResponse = CreateOperationResponse(response);
	        _listener.OnServerResponse(operationResponse);
	    }
	    catch (Exception ex)
	    {
	        Debug.LogError(ex);
            _shouldLoadConnectionScene = true;
            Disconnect();
	    }
	}

	/// <summary>
	/// Maps an operation code to its response subtype. Unlisted codes get a base AbstractResponse
	/// carrying the code, and only PurchaseCash uses PaidOperationResponse.
	/// </summary>
	private AbstractResponse CreateOperationResponse(OperationResponse response)
	{
		AbstractResponse operationResponse;
		switch ((OperationCodes) response.OperationCode)
		{
            case OperationCodes.AbortMatchMaking:
		        operationResponse = new AbortMatchMakingResponse();
		        break;
            case OperationCodes.Authorize:
		        operationResponse = new AuthorizationResponse();
		        break;
            case OperationCodes.CraftCards:
				operationResponse = new CraftCardResponse();
				break;
			case OperationCodes.DropCards:
				operationResponse = new DropCardsResponse();
				break;
            case OperationCodes.GetDailyReward:
				operationResponse = new GetDailyRewardResponse();
				break;
			case OperationCodes.Login:
				operationResponse = new LoginResponse();
				break;
            case OperationCodes.OpenBooster:
				operationResponse = new OpenBoosterResponse();
				break;
			case OperationCodes.PurchaseCash:
				operationResponse = new PaidOperationResponse((OperationCodes)response.OperationCode);
				break;
            case OperationCodes.ReconnectGame:
				operationResponse = new ReconnectGameResponse();
				break;
            case OperationCodes.RedeemPromoCode:
				operationResponse = new RedeemPromoCodeResponse();
			    break;
            case OperationCodes.UpdateLegendaryPlace:
				operationResponse = new UpdateLegendaryPlaceResponse();
				break;
			case OperationCodes.UseCard:
				operationResponse = new UseCardResponse();
				break;
            case OperationCodes.UpdateDiscounts:
				operationResponse = new UpdateDiscountsResponse();
				break;
            case OperationCodes.ReceiveSuggestion:
				operationResponse = new ReceiveSuggestionResponse();
				break;
			default:
				operationResponse = new AbstractResponse((OperationCodes)response.OperationCode);
			    break;
		}

		// Fields are filled only from a non-empty byte-keyed dictionary; otherwise the response
		// keeps its default values.
		if (response.Parameters as Dictionary<byte, object> != null && ((Dictionary<byte, object>)response.Parameters).Count > 0)
		{
            Serializer.FromData((Dictionary<byte, object>) response.Parameters, operationResponse);
	    }

	    return operationResponse;
	}

	private void HandleStatusChanged(StatusCode statusCode)
	{
		Debug.Log("PhotonClient status changed: " + statusCode);

		if (statusCode == StatusCode.Connect)
		{
			SetState(PhotonClientState.Connected);
			// Once connected, the encryption handshake starts; its completion comes back as
			// EncryptionEstablished.
			_peer.EstablishEncryption();

			return;
		}

		if (statusCode == StatusCode.EncryptionEstablished)
		{
			SetState(PhotonClientState.EncryptionEstablished);
			return;
		}

		if (statusCode == StatusCode.QueueIncomingReliableWarning ||
		    
			statusCode == StatusCode.QueueIncomingUnreliableWarning || 
			
			statusCode == StatusCode.QueueOutgoingAcksWarning ||

			statusCode == StatusCode.QueueOutgoingReliableWarning || 

			statusCode == StatusCode.QueueOutgoingUnreliableWarning || 

			statusCode == StatusCode.QueueSentWarning)
		{
			Debug.LogWarning("Photon warning recieved: " + statusCode);
			return;
		}

		// SendError resends the outstanding request while attempts are 0, 1 or 2. A fourth
		// consecutive SendError falls through to the error handling below.
		if (statusCode == StatusCode.SendError && _lastRequest != null && _sendRequestAttempts < 3)
		{
		    if (_lastRequest != null)
		    {
			    _sendRequestAttempts++;
				ExecuteRequest(_lastRequest);
		    }
		    return;
		}

		if (_lastRequest != null)
		{
			// For any other status, the outstanding request is kept for replay after a reconnect.
			_failedRequest = _lastRequest;
			_lastRequest = null;
		}

		var needToSendMetric = false;
		// Captured before SetState, so the metric records the state the connection was lost from.
		PhotonClientState previousState = _state;

		if (_disconnectedByRequest)
		{
			SetState(PhotonClientState.Disconnected);
			_disconnectedByRequest = false;
		}
		else if (statusCode != StatusCode.Disconnect || _state != PhotonClientState.ConnectionError)
		{
            AnalyticsHelper.isConnectionLostHandled = false;
			needToSendMetric = true;
			SetState(PhotonClientState.ConnectionError);
		}

		if (needToSendMetric)
		{
			SingletonCrossScene<AnalyticsHelper>.Instance().OnConnectionLost(statusCode.ToString(), previousState.ToString());
		}

		// ConnectionScene is loaded once per failure flag, and not at all if it is already the
		// loaded level.
		if (_shouldLoadConnectionScene && ApplicationWrapper.loadedLevelName != "ConnectionScene")
		{
            _shouldLoadConnectionScene = false;
			ApplicationWrapper.LoadLevel("ConnectionScene");
		}
	}

	private void SetState(PhotonClientState state)
	{
		// Setting the same state is a no-op, so the listener hears only real changes.
		if (state == _state)
		{
			return;
		}
		_state = state;

		if (state == PhotonClientState.ConnectionError)
		{
			Debug.LogError("Connection state: " + state);
		}

		if (_listener == null)
		{
			Debug.LogError("PhotonClient: no listener to handle status change: " + state);
		    return;
		}

	    _listener.OnPhotonStateChanged(_state);
	}

	public void Service()
	{
		// Must be called regularly, or the peer neither sends nor receives.
		_peer.Service();
	}

	public void Update()
	{
		// Only one queued action runs per call, so five callbacks need five Update calls.
		Action action = null;

		lock (_actionsStack)
		{
			if (_actionsStack.Count > 0)
			{
				action = _actionsStack.Dequeue();
			}
		}

		if (action != null)
		{
			action();
		}

		if (_messageFromServer != null)
		{
			this.ShowServerMessage(this._messageFromServer);
		}
	}

	public bool IsAuthorized()
	{
		return _state == PhotonClientState.Authorized;
	}

	public PhotonClientState GetState()
	{
		return _state;
	}

	public int GetPing()
	{
		// Returns the peer's TimePingInterval setting.
		return _peer.TimePingInterval;
	}
}
