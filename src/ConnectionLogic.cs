/*
 * Drives start-up networking as the Photon listener. It picks a login (the social id, or a stored
 * device id when social sign-in fails or is turned off) and connects to a login server. On a
 * successful login reply it disconnects on purpose, then connects to the returned game server and
 * authorizes there. Flags steer the state callbacks: _isConnectingToGameServer chooses Login or
 * Authorize once encryption is up, and _waitingForDisconnectToAuthorize marks a disconnect as
 * planned. Most state is static and the object survives scene loads, while server events are held
 * in a queue until a GameLogic registers.
 */
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;

public class ConnectionLogic : MonoBehaviour, IPhotonListener
{
    public static string serverConnectionAdress;

    public const string SCENE_NAME = "ConnectionScene";
    public static bool shouldClearAccount;

    public static bool isUserAuthorized;

    /// <summary>
    /// Events that arrive while no GameLogic is registered; once anything is queued, later events
    /// are queued too, so order is kept until Update drains them.
    /// </summary>
    private static Queue<AbstractEvent> _eventsStack = new Queue<AbstractEvent>();

    /// <summary>
    /// False while talking to the login server (set in Connect), true once ConnectToGameServer
    /// runs; LoginOrAuthorize reads it to choose Login or Authorize.
    /// </summary>
    private static bool _isConnectingToGameServer;
    private static string _login;
    private static string _deviceId;
    private static string _userName;

    /// <summary>
    /// Game server address from the login reply. Null means none was sent, which, with the tutorial
    /// unfinished, leads to the intro and offline tutorial. ActivateDialog clears it for the
    /// connection-failed and disconnected dialogs.
    /// </summary>
    private static string _gameServerAdress;
    private static GameObject _instance;
    private static GameLogic _gameLogicListener;

    public string serverAdress;
    public UILabel statusLabel;
    public GameObject deauthorizedDialog, connectionFailedDialog, socialStatusDialog, noSocialDataDialog, statusScreen, statusDialog;
    public GameObject wrongBuildDialog, serversUnavailableDialog, disconnectedFromServerDialog;
    public GameObject loadingScreen;

    public GameObject moviePlayer;
    public UITexture moviePlayerTexture;
    public AudioSource movieAudio;
    public GameObject loadingInterface;

    private GameObject _currentDialog;
    /// <summary>
    /// Set before a planned Disconnect, so the Disconnected callback continues the flow instead of
    /// showing the disconnected dialog.
    /// </summary>
    private bool _waitingForDisconnectToAuthorize;
    private bool _isReconnecting;
    /// <summary>
    /// Counts ConnectionError callbacks outside this scene and is reset on Connected. Above 1 while
    /// reconnecting adds a 4 second wait before the game-server connect; above 3 gives up and
    /// reloads this scene.
    /// </summary>
    private int _reconnectionAtempt;
    /// <summary>
    /// Set when a login is rejected, so the Disconnected callback caused by that forced disconnect
    /// is swallowed once and the error dialog stays up.
    /// </summary>
    private bool _isLoginFailed;

    void IPhotonListener.OnServerEvent(AbstractEvent e)
    {
        Debug.Log("OnServerEvent: " + e.id);

        lock (_eventsStack)
        {
            // The count check keeps order: while older events still wait, a new one must not jump
            // ahead by going straight to the listener.
            if (_gameLogicListener == null || _eventsStack.Count > 0)
            {
                _eventsStack.Enqueue(e);
                Debug.LogError("No listener to handle event: " + e);
                return;
            }
        }

        _gameLogicListener.OnServerEvent(e);
    }

    void IPhotonListener.OnServerResponse(AbstractResponse response)
    {
        switch (response.code)
        {
            // Login and Authorize replies stay here, and ReconnectGame loads the saved game; every
            // other reply goes to the registered GameLogic and is dropped if none is set.
            case OperationCodes.Login:
                HandleLoginResponse((LoginResponse) response);
                return;
            case OperationCodes.Authorize:
                HandleAuthorizationResponse((AuthorizationResponse) response);
                return;
            case OperationCodes.ReconnectGame:
                HandleReconnectGameResponse((ReconnectGameResponse) response);
                break;
            default:
                if (_gameLogicListener == null) return;
                _gameLogicListener.OnServerResponse(response);
                break;
        }
    }

    void IPhotonListener.OnPhotonStateChanged(PhotonClientState state)
    {
        if (statusLabel != null)
            statusLabel.text += "\n" + state;

        if (state == PhotonClientState.Connected)
        {
            _reconnectionAtempt = 0;
            return;
        }

        if (state == PhotonClientState.Disconnected)
        {
            // The disconnect right after a rejected login: consume the flag and leave the error
            // dialog showing.
            if (_isLoginFailed)
            {
                _isLoginFailed = false;
                return;
            }

            // Planned disconnect after login. With no game server address and the tutorial
            // unfinished, the intro movie plays and then LoadTutorial; a pending PvP flag reloads
            // this scene; otherwise connect to the game server, waiting first when reconnecting
            // after more than one error.
            if (_waitingForDisconnectToAuthorize)
            {
                _waitingForDisconnectToAuthorize = false;
                if (_gameServerAdress == null && !IsTutorialPassed())
                {
                    AnalyticsHelper.Instance().OnFirstIntroStart();
                    StartCoroutine(Utils.PlayIntroMovie(false, moviePlayerTexture, movieAudio, moviePlayer, loadingInterface, LoadTutorial));
                }
                else if (ServerRequest.isPvp)
                {
                    ServerRequest.isPvp = false;
                    _isReconnecting = false;
                    ApplicationWrapper.LoadLevel(SCENE_NAME);
                }
                else
                    StartCoroutine(ConnectToGameServer(_isReconnecting && _reconnectionAtempt > 1));
            }
            else
            {
                // Any other disconnect is treated as lost and shown to the player.
                ActivateDialog(disconnectedFromServerDialog);
            }
        }
        else if (state == PhotonClientState.ConnectionError)
        {
            // Outside this scene an error means a live session dropped. Example: the first error
            // gives attempt 1 and a retry with no delay; the second gives 2 and a retry after 4
            // seconds; the fourth gives 4 and reloads this scene. PvP reloads at once.
            if (ApplicationWrapper.loadedLevelName != SCENE_NAME)
            {
                _reconnectionAtempt++;
                if ((_isReconnecting && _reconnectionAtempt > 3) || ServerRequest.isPvp)
                {
                    _reconnectionAtempt = 0;
                    _isReconnecting = false;
                    ApplicationWrapper.LoadLevel(SCENE_NAME);
                }
                else
                {
                    AnalyticsHelper.isConnectionLostHandled = true;
                    _isReconnecting = true;
                    _waitingForDisconnectToAuthorize = true;
                    ServerRequest.Disconnect();
                }
            }
            else
            {
                // In this scene a failure offers the retry dialog only once the tutorial is
                // passed; otherwise a freshly made LoginResponse goes through the normal
                // login-reply handling.
                if (IsTutorialPassed())
                {
                    if (statusLabel != null)
                        statusLabel.text = "Couldn't connect to server";

                    ActivateDialog(connectionFailedDialog);
                }
                else
                {
                    var response = new LoginResponse();
                    HandleLoginResponse(response);
                }
            }
        }
        else if (state == PhotonClientState.EncryptionEstablished)
        {
            // With the encrypted channel up, send Login or Authorize depending on which server
            // this connection is for.
            LoginOrAuthorize();
        }
    }

    public void Awake()
    {
        // Registers Play Games as the Social platform, so Social.localUser.Authenticate in
        // AuthorizeSocial goes through it.
        PlayGamesPlatform.Activate();
    }

    public void Start()
    {
        try
        {
            // Facebook init errors are only logged, so start-up continues without it.
            FB.Init(delegate
            {
                FB.ActivateApp();
            });
        }
        catch(System.Exception e)
        {
            Debug.LogError(e.ToString());
        }

        if (shouldClearAccount)
        {
            shouldClearAccount = false;
            ServerRequest.account = null;
        }

        // An instance kept from an earlier visit to this scene is destroyed, so only one survives
        // scene loads.
        if (_instance != null)
        {
            DestroyImmediate(_instance);
        }

        _instance = gameObject;
        DontDestroyOnLoad(gameObject);
        SettingsUI.LoadMuteState();
        GameDataManager.CheckDataIsLoaded();
        Application.targetFrameRate = 60;

        // An address already set in the static field wins; the inspector value is only the
        // default.
        if (string.IsNullOrEmpty(serverConnectionAdress))
        {
            serverConnectionAdress = serverAdress;
        }

        statusLabel.text += "\nServer address: " + serverConnectionAdress;
        // Still connected but not authorized: wait on the deauthorized dialog instead of starting
        // a new sign-in.
        if (ServerRequest.IsConnected() && !ServerRequest.IsAuthorized())
        {
            ServerRequest.SetPhotonListener(this);
            ActivateDialog(deauthorizedDialog);
            return;
        }
        AuthorizeSocial();
    }

    private void AuthorizeSocial(bool skipSocialAuthorization = false)
    {
        // Clears the previous identity; isUserAuthorized turns true only after a successful social
        // sign-in.
        _userName = null;
        isUserAuthorized = false;
        ActivateDialog(socialStatusDialog);

        // use device id for authorization if player has disabled Play Games
        _deviceId = PlayerPrefs.GetString("device_id_login", null);
        // The device id is stored once in PlayerPrefs, so later runs reuse the same fallback
        // login.
        if (string.IsNullOrEmpty(_deviceId))
        {
            _deviceId = SystemInfo.deviceUniqueIdentifier;
            PlayerPrefs.SetString("device_id_login", _deviceId);
            PlayerPrefs.Save();
        }

        // should_login_to_gps defaults to 1 and is set to 0 after a failed social sign-in, so
        // later starts go straight to the device-id login.
        if (!skipSocialAuthorization && PlayerPrefs.GetInt("should_login_to_gps", 1) == 1)
        {
            Social.localUser.Authenticate(SocialUserAuthorized);
        }
        else
        {
            _login = _deviceId;
            Connect();
        }
    }

    private void SocialUserAuthorized(bool isSuccess)
    {
        // A late callback is ignored when noSocialDataDialog is null or the session is already
        // authorized, so the flow is not restarted.
        if (noSocialDataDialog == null || ServerRequest.IsAuthorized()) return;

        AnalyticsHelper.Instance().OnGameCenterAuth(isSuccess);

        if (!isSuccess || Social.localUser.id == null || !Social.localUser.authenticated)
        {
            // On failure, retry with the device id and switch social sign-in off for future
            // starts.
            AuthorizeSocial(true);
            PlayerPrefs.SetInt("should_login_to_gps", 0);
        }
        else
        {
            isUserAuthorized = true;
            _login = Social.localUser.id;
            _userName = Social.localUser.userName;
            Connect();
        }
    }

    public void OnReloginClick()
    {
        AuthorizeSocial();
    }

    private void Connect()
    {
        ActivateDialog(statusDialog);
        // Back to login-server mode; ConnectToGameServer sets it to true again.
        _isConnectingToGameServer = false;
        ServerRequest.ConnectToServer(serverConnectionAdress, this, false);
    }


    public void Update()
    {
        ServerRequest.Update();

        // Delivers queued events in arrival order once a GameLogic has registered.
        lock (_eventsStack)
        {
            if (_eventsStack.Count > 0 && _gameLogicListener != null)
            {
                foreach (var evt in _eventsStack)
                {
                    _gameLogicListener.OnServerEvent(evt);
                }
                _eventsStack.Clear();
            }
        }
    }

    public void ReconectClicked()
    {
        Connect();
    }

    private void HandleLoginResponse(LoginResponse response)
    {
        // Any login error shows a dialog, marks the login as failed so the next Disconnected is
        // ignored, and drops the connection.
        if (response.error != LoginResponse.LoginError.None)
        {
            switch (response.error)
            {
                case LoginResponse.LoginError.ClientOutdated:
                    ActivateDialog(wrongBuildDialog);
                    break;
                case LoginResponse.LoginError.Maintenance:
                    ActivateDialog(serversUnavailableDialog);
                    break;
                default:
                    Log.Error("Unknown authorization error: " + response.error);
                    ActivateDialog(serversUnavailableDialog);
                    break;
            }
            _isLoginFailed = true;
            ServerRequest.Disconnect();
            return;
        }

        // On success, leave the login server on purpose; the Disconnected callback then picks the
        // tutorial or the game server. A returned address also marks the tutorial as passed.
        _waitingForDisconnectToAuthorize = true;
        _gameServerAdress = response.gameServerAdress;
        if (_gameServerAdress != null)
        {
            MarkTutorialPassed();
        }
        ServerRequest.Disconnect();
    }

    private void HandleAuthorizationResponse(AuthorizationResponse response)
    {
        // Stores the received game data and account, then opens the daily reward scene if one is
        // offered, or else goes on to the lobby or saved game.
        Notifications.Instance().DropAllLocalNotifications();
        SaveAuthorizationData(response);
        if (response.isDailyRewardAvailable)
        {
            ApplicationWrapper.LoadLevel(DailyRewardLogic.SCENE_NAME);
        }
        else
        {
            LoadLobbyOrGame();
        }
    }

    public static void LoadLobbyOrGame()
    {
        // A nonzero saved mission asks the server to resume it; the reply is handled in
        // HandleReconnectGameResponse.
        if (ServerRequest.account.savedMissionId != 0)
        {
            ServerRequest.ReconnectGame();
        }
        else
        {
            SceneLoaderLogic.LoadScene("Lobby");
        }
    }

    private void SaveAuthorizationData(AuthorizationResponse response)
    {
        GameDataManager.SaveData(response.dataBytes);
        SelroVan.GameData.AccountData account = response.account;
        ServerRequest.isPlayingFromLobby = true;
        ServerRequest.account = account;
        Utils.SaveAccount();
        if (response.gameReadyEvent != null)
        {
            PhotonClient.HandleGameReadyEvent(response.gameReadyEvent);
        }
    }

    public static bool IsTutorialPassed()
    {
        // Reads the same PlayerPrefs key MarkTutorialPassed writes; any nonzero value counts as
        // passed.
        const string titorialFinishedKey = "tutorial_finished_";
        return PlayerPrefs.GetInt(titorialFinishedKey, 0) != 0;
    }

    private IEnumerator ConnectToGameServer(bool waitDelay)
    {
        // A missing address is only logged; the connect attempt still goes ahead.
        if (string.IsNullOrEmpty(_gameServerAdress))
        {
            Debug.LogError("ConnectionLogic.ConnectToGameServer(): No game server adress!");
        }

        if (waitDelay)
        {
            yield return new WaitForSeconds(4);
        }

        _isConnectingToGameServer = true;
        ServerRequest.ConnectToServer(_gameServerAdress, this, true);
    }

    private void LoadTutorial()
    {
        // The tutorial runs offline with the account loaded by Utils.LoadAccount.
        ServerRequest.isOfflinePlay = true;
        ServerRequest.isTutorial = true;
        ServerRequest.account = Utils.LoadAccount();
        if (statusLabel != null)
            statusLabel.text += "\nLoading tutorial...";

        SceneLoaderLogic.LoadScene(MissionsDB.Get(GameParameters.tutorialMissionId).sceneName);
    }

    private void ActivateDialog(GameObject dialog)
    {
        if (dialog == null) return;
        // Only one dialog is shown at a time; the loading screen appears whenever the new dialog
        // isn't active in the hierarchy.
        UIUtils.SetActive(_currentDialog, false);
        UIUtils.SetActive(dialog, true);
        _currentDialog = dialog;
        UIUtils.SetActive(loadingScreen, !_currentDialog.activeInHierarchy);

        // These two dialogs lead back to a fresh login, so the old game server address is dropped.
        if (dialog == connectionFailedDialog || dialog == disconnectedFromServerDialog)
        {
            _gameServerAdress = null;
        }
    }

    private void LoginOrAuthorize()
    {
        ServerRequest.isOfflinePlay = false;
        // The game server expects Authorize, which also carries the reconnect flag; the login
        // server expects Login, which also says whether the tutorial is still ahead.
        if (_isConnectingToGameServer)
        {
            Debug.Log("Authorizing");
            ServerRequest.Authorize(_login, _deviceId, _userName, _isReconnecting);
        }
        else
        {
            Debug.Log("Logging in");
            ServerRequest.Login(_login, _deviceId, !IsTutorialPassed());
        }
    }

    public void OnReconnectClick()
    {
        // Connected but not authorized means the link is up, so only the request is resent;
        // otherwise start over from the login server.
        if (ServerRequest.IsConnected() && !ServerRequest.IsAuthorized())
        {
            LoginOrAuthorize();
        }
        else
        {
            Connect();
        }
    }

    private void HandleReconnectGameResponse(ReconnectGameResponse response)
    {
        if (statusLabel != null)
            statusLabel.text += "\nLoading saved game";

        GameLogic.savedGame = response.savedGame;
        ServerRequest.isPvp = response.isPvp;
        ServerRequest.unitTurnIndex = response.turnIndex;
        // Sets the start so the turn appears already running: start = now - turn time + remaining.
        // Example: with a turn time of 60 and 20 remaining, start is now minus 40. Zero leaves the
        // timer untouched.
        if(response.timeRemaining != 0)
            GameUI.timerStartTime = GameUtils.CurrentTime() - GameParameters.pvpTurnTime + response.timeRemaining;
        SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
    }

    public void OnDestroy()
    {
        // Unregisters so the client stops calling back into a destroyed object.
        ServerRequest.SetPhotonListener(null);
    }

    public static void MarkTutorialPassed()
    {
        const string titorialFinishedKey = "tutorial_finished_";
        PlayerPrefs.SetInt(titorialFinishedKey, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Once a GameLogic registers here, Update flushes the events queued before it.
    /// </summary>
    public static void SetPhotonListener(GameLogic gameLogic)
    {
        _gameLogicListener = gameLogic;
    }
}
