/*
 * Static gateway between the game code and the server. Each public request method builds an
 * operation and passes it to Execute. Online, Execute sends it through the Photon client; in
 * offline play it queues the operation with a short delay. LocalUpdate drains that queue, rebuilds
 * each operation from its request parameters, runs it against the local ServerGameLogic or
 * ExecuteLocal, and feeds the result into HandleServerResponse, the same path real server
 * responses take. Responses go to a pending one-time callback if there is one, otherwise to the
 * registered IPhotonListener. The account, mission, team and discount data are static fields
 * shared by all callers, and offline game operations need CheckLocalGameCreated to have built the
 * local game first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using UnityEngine;
using ExitGames.Client.Photon;
using OperationCode = SelroVan.Operations.OperationCodes;
using AccountData = SelroVan.GameData.AccountData;
using MissionData = SelroVan.GameData.MissionData;
using MissionsDB = SelroVan.GameData.MissionsDB;
using LocalUser = SelroVan.LocalUser;
using ServerGameLogic = SelroVan.ServerGameLogic;
using ServerUnit = SelroVan.ServerUnit;
using LoginRequest = SelroVan.Operations.LoginRequest;
using LoginResponse = SelroVan.Operations.LoginResponse;
using AuthorizationRequest = SelroVan.Operations.AuthorizationRequest;
using AuthorizationResponse = SelroVan.Operations.AuthorizationResponse;
using UseCardRequest = SelroVan.GameOperations.UseCardRequest;
using DropCardsRequest = SelroVan.GameOperations.DropCardsRequest;
using EndTurnRequest = SelroVan.GameOperations.EndTurnRequest;
using ChangeUnitDirectionRequest = SelroVan.GameOperations.ChangeUnitDirectionRequest;
using GameReadyEvent = SelroVan.Events.GameReadyEvent;
using AbstractEvent = SelroVan.Events.AbstractEvent;
using ModifyDeckRequest = SelroVan.Operations.ModifyDeckRequest;
using UnlockUpgradeSlotRequest = SelroVan.Operations.UnlockUpgradeSlotRequest;
using AbstractOperation = SelroVan.Operations.AbstractOperation;
using AbstractResponse = SelroVan.Operations.AbstractResponse;
using OpenBoosterRequest = SelroVan.Operations.OpenBoosterRequest;
using SelectUpgradesRequest = SelroVan.Operations.SelectUpgradesRequest;
using DisassembleCardRequest = SelroVan.Operations.DisassembleCardRequest;
using UpgradeCardsRequest = SelroVan.Operations.UpgradeCardsRequest;
using CraftCardRequest = SelroVan.Operations.CraftCardRequest;
using PurchaseCashRequest = SelroVan.Operations.PurchaseCashRequest;
using StartGameRequest = SelroVan.Operations.StartGameRequest;
using ReconnectGameRequest = SelroVan.Operations.ReconnectGameRequest;
using UnlockArmorRequest = SelroVan.Operations.UnlockArmorRequest;
using UnlockAddonRequest = SelroVan.Operations.UnlockAddonRequest;
using FinishMateRestRequest = SelroVan.Operations.FinishMateRestRequest;
using ConvertCashRequest = SelroVan.Operations.ConvertCashRequest;
using UpgradeMateRequest = SelroVan.Operations.UpgradeMateRequest;
using RedeemPromoCodeRequest = SelroVan.Operations.RedeemPromoCodeRequest;
using GetDailyRewardRequest = SelroVan.Operations.GetDailyRewardRequest;
using AbortMatchMakingRequest = SelroVan.Operations.AbortMatchMakingRequest;
using AbortGameRequest = SelroVan.Operations.AbortGameRequest;
using RestartGameRequest = SelroVan.Operations.RestartGameRequest;
using ReviveMainHeroRequest = SelroVan.Operations.ReviveMainHeroRequest;
using ClientReadyRequest = SelroVan.Operations.ClientReadyRequest;
using PlayerReadyForTurn = SelroVan.Operations.PlayerReadyForTurn;
using ReserveQteTimeRequest = SelroVan.GameOperations.ReserveQteTimeRequest;
using UpdateLegendaryPlaceRequest = SelroVan.Operations.UpdateLegendaryPlaceRequest;
using UpdateLegendaryPlaceResponse = SelroVan.Operations.UpdateLegendaryPlaceResponse;
using AbstractGameOperation = SelroVan.GameOperations.AbstractGameOperation;
using UpdateDiscountsRequest = SelroVan.Operations.UpdateDiscountsRequest;
using ReceiveSuggestionRequest = SelroVan.Operations.ReceiveSuggestionRequest;
using ShowSuggestionRequest = SelroVan.Operations.ShowSuggestionRequest;
using LogEventRequest = SelroVan.Operations.LogEventRequest;

using SelroVan.Utils;

/// <summary>
/// The singleton instance is the object ConnectToServer registers on the PhotonClient, so all
/// client callbacks arrive through the explicit IPhotonListener methods below.
/// </summary>
public class ServerRequest : SingletonCrossScene<ServerRequest>, IPhotonListener
{
    public static bool isPlayingFromLobby = false;
    /// <summary>
    /// While true, Execute queues requests locally; when false it sends through _photonClient, so
    /// ConnectToServer must have created the client before any request is made.
    /// </summary>
    public static bool isOfflinePlay = true;
    public static bool isTutorial = false;
    /// <summary>
    /// Created lazily by the first ConnectToServer call and reused by every later connect.
    /// </summary>
    static PhotonClient _photonClient = null;
    
    /// <summary>
    /// Set to 0 by CheckLocalGameCreated for the offline game.
    /// </summary>
    public static int recievedTeam = 0;
    /// <summary>
    /// Gates PlayerReadyForTurn and ReserveQteTime; StartGame's isPvp parameter is a separate value
    /// and does not set this field.
    /// </summary>
    public static bool isPvp = false;
    /// <summary>
    /// Team number mapped to its humanity flag, taken from the local game logic in
    /// CheckLocalGameCreated.
    /// </summary>
    public static Dictionary<int, bool> recievedTeamsHumanity = null;
    public static AccountData account = null;
    public static GameReadyEvent.OpponentData opponentData = null;
    public static MissionData missionData = null;

    /// <summary>
    /// Copied into every game operation by ExecuteGameOperation at send time.
    /// </summary>
    public static int unitTurnIndex = 0;
    
    /// <summary>
    /// Discount per id; ids missing from the map count as 0 in GetDiscount.
    /// </summary>
    public static Dictionary<int, int> currentDiscounts = null;
    public static int currentDiscountsEndDay = 0;

    /// <summary>
    /// Local game used for offline play: built in CheckLocalGameCreated, run by game operations in
    /// LocalUpdate, and released in OnGameAborted and OnGameRestarted.
    /// </summary>
    static ServerGameLogic _serverGameLogic = null;
    static IPhotonListener _photonListener = null;
    /// <summary>
    /// Started at most once, by the first ConnectToServer call, and never replaced.
    /// </summary>
    static Thread _updaterThread = null;
    /// <summary>
    /// Receives only the next routed response and is cleared before it is invoked.
    /// </summary>
    static Action<AbstractResponse> _oneTimeResponseCallback = null;
    /// <summary>
    /// Updated only on a non-reconnecting Authorize, so a reconnect sends the time of the last
    /// fresh authorization, or 0 if there was none.
    /// </summary>
    static long _lastAuthorizationTime = 0;

    /// <summary>
    /// Offline requests waiting for their delay to run out; LocalUpdate removes each entry as it
    /// executes it.
    /// </summary>
    static List<DelayedRequest> _delayedRequests = new List<DelayedRequest>();

    /// <summary>
    /// Holds an offline operation together with its remaining delay in seconds, which LocalUpdate
    /// counts down by RealTime.deltaTime.
    /// </summary>
    class DelayedRequest
    {
        public float time;
        public AbstractOperation request;
        public DelayedRequest(AbstractOperation request, float time)
        {
            this.request = request;
            this.time = time;
        }
    }
    
    /// <summary>
    /// Server events are passed on unchanged; with no listener set they are dropped.
    /// </summary>
    void IPhotonListener.OnServerEvent(AbstractEvent e)
    {
        if (_photonListener != null)
        {
            _photonListener.OnServerEvent(e);
        }
    }

    /// <summary>
    /// Uses the same routing as the offline path, so a one-time callback takes priority over the
    /// listener here too.
    /// </summary>
    void IPhotonListener.OnServerResponse(AbstractResponse response)
    {
        Debug.Log("OnServerResponse: " + response.code + ", listener=" + _oneTimeResponseCallback);
        HandleServerResponse(response);
    }

    /// <summary>
    /// Without a registered listener the state change is only logged.
    /// </summary>
    void IPhotonListener.OnPhotonStateChanged(PhotonClientState state)
    {
        Debug.Log("OnPhotonStateChanged: " + state);
        if (_photonListener == null)
        {
            Debug.Log("No listener to handle status change");
            return;
        }
        _photonListener.OnPhotonStateChanged(state);
    }

    /// <summary>
    /// Passing null clears the pending callback. Setting a new callback while one is still waiting
    /// logs an error but replaces it anyway, so the earlier callback is never called.
    /// </summary>
    public static void SetOneTimeResponseListener(Action<AbstractResponse> callback)
    {
        if (_oneTimeResponseCallback != null && callback != null)
        {
            Debug.LogError("Previous listener is not null(not yet recieved response), listener=" + _oneTimeResponseCallback + ", callback=" + callback);
        }
        _oneTimeResponseCallback = callback;
    }

    /// <summary>
    /// For example, with currentDiscounts = {5: 20}, GetDiscount(5) returns 20, while
    /// GetDiscount(7) returns 0, as does any id before UpdateDiscounts has filled the map.
    /// </summary>
    public static int GetDiscount(int id)
    {
        if (currentDiscounts == null || !currentDiscounts.ContainsKey(id))
        {
            return 0;
        }
        return currentDiscounts[id];
    }

    /// <summary>
    /// On pause an offline battle outside the tutorial is saved, unless it has ended. The rest acts
    /// only when a Photon client exists and outside the tutorial. On pause the flag is set. On
    /// resume it stays true for five more seconds, and the timer restarts if it was already
    /// running. StopCoroutine by name works here because the coroutine is started by name.
    /// </summary>
    public new void OnApplicationPause(bool paused)
    {
        Debug.Log("OnApplicationPause " + paused);
        if (paused && isOfflinePlay && !isTutorial && SingletonOneScene<GameLogic>.IsExists() && !_serverGameLogic.IsGameEnded())
        {
            SaveGame();
        }
        if (_photonClient != null && !ServerRequest.isTutorial)
        {
            DeviceInfo.deviceWakeupFromSleep = paused;
            if (!paused)
            {
                StopCoroutine("DeviceWakeupFromSleepTimer");
                DeviceInfo.deviceWakeupFromSleep = true;
                StartCoroutine("DeviceWakeupFromSleepTimer");
            }
        }
    }
    
    /// <summary>
    /// Counts scaled frame time until five seconds have passed, yielding once per frame, then
    /// clears the flag; at 60 frames per second that is about 300 frames.
    /// </summary>
    IEnumerator DeviceWakeupFromSleepTimer()
    {
        float timer = 0;
        while (timer < 5f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        DeviceInfo.deviceWakeupFromSleep = false;
    }

    /// <summary>
    /// Closes the Photon connection on exit; nothing happens if the client was never created.
    /// </summary>
    public new void OnApplicationQuit()
    {
        Disconnect();
    }


    /// <summary>
    /// Shared routing for online and offline responses: a pending one-time callback takes the
    /// response first, and the listener gets it only when no callback is waiting.
    /// </summary>
    static void HandleServerResponse(AbstractResponse response)
    {
        // Returning before the callback check keeps a LogEvent response from consuming a one-time
        // callback that is waiting for another response, such as the one UpdateLegendaryPlace
        // sets.
        if (response.code == OperationCode.LogEvent)
        {
            return; // no one cares about log event response!
        }
        
        if (_oneTimeResponseCallback != null)
        {
            // Clearing the field before the call lets the callback register a new one-time
            // listener without it being wiped out afterwards.
            Action<AbstractResponse> callback = _oneTimeResponseCallback;
            _oneTimeResponseCallback = null;
            callback(response);
        }
        else if (_photonListener != null)
        {
            _photonListener.OnServerResponse(response);
        }
    }

    /// <summary>
    /// Reports None until ConnectToServer has created a client.
    /// </summary>
    public static PhotonClientState GetConnectionState()
    {
        if (_photonClient == null)
        {
            return PhotonClientState.None;
        }
        return _photonClient.GetState();
    }

    /// <summary>
    /// Reports 0 until ConnectToServer has created a client.
    /// </summary>
    public static int GetPing()
    {
        if (_photonClient == null)
        {
            return 0;
        }
        return _photonClient.GetPing();
    }

    /// <summary>
    /// Writes the local game to a persistent file named after the current level plus "_saved_game";
    /// CheckLocalGameCreated reads the same name back and DeleteSavedGame removes it.
    /// </summary>
    public static void SaveGame()
    {
        if (_serverGameLogic == null)
        {
            Debug.LogError("Not in local game!");
            return;
        }
        Stream file = Utils.OpenPersistentFileOutput(ApplicationWrapper.loadedLevelName + "_saved_game");
        BinaryWriter writer = new BinaryWriter(file);
        _serverGameLogic.Save(writer);
        // Closing the BinaryWriter also closes the underlying file stream.
        writer.Close();
        Debug.Log("Game saved: " + ApplicationWrapper.loadedLevelName + "_saved_game");
    }

    /// <summary>
    /// Opens the file only to test whether it exists, closing it again before deleting by name;
    /// with no file it just logs and returns.
    /// </summary>
    public static void DeleteSavedGame()
    {
        Stream file = Utils.OpenPersistentFileInput(ApplicationWrapper.loadedLevelName + "_saved_game");
        if (file == null)
        {
            Debug.Log("No saved game for level: " + ApplicationWrapper.loadedLevelName);
            return;
        }
        file.Close();
        Utils.DeletePersistentFile(ApplicationWrapper.loadedLevelName + "_saved_game");
        Debug.Log("Saved game deleted: " + ApplicationWrapper.loadedLevelName + "_saved_game");
    }

    /// <summary>
    /// Does nothing if no client has been created yet.
    /// </summary>
    public static void Disconnect()
    {
        if (_photonClient != null)
        {
            _photonClient.Disconnect();
        }
    }

    /// <summary>
    /// Updates the cached account before sending, so account must already be set; savedMissionId is
    /// what ReconnectGame later uses to look up the mission.
    /// </summary>
    public static void StartGame(int missionId, AccountData.PlayerUnits[] selectedMates, AccountData.ArmorType selectedArmor, bool isPvp = false)
    {
        account.selectedMates = selectedMates;
        account.selectedArmor = selectedArmor;
        account.savedMissionId = missionId;
        
        StartGameRequest request = new StartGameRequest()
        {
            missionId = missionId,
            isPvp = isPvp,
            selectedMates = selectedMates,
            selectedArmor = selectedArmor,
        };
        
        Execute(request);        
    }

    /// <summary>
    /// Builds the local game for offline play and does nothing online. Mission and account data
    /// already present are kept; otherwise they are filled from the MissionParams component on the
    /// GameLogic object.
    /// </summary>
    public static void CheckLocalGameCreated()
    {
        if (!isOfflinePlay)
        {
            return;
        }

        // Needs a GameLogic in the scene carrying MissionParams, because both fallbacks below read
        // test values from it.
        MissionParams backupParams = SingletonOneScene<GameLogic>.Instance().GetComponent<MissionParams>();
        if (missionData == null)
        {
            missionData = new MissionData()
            {
                sceneName = ApplicationWrapper.loadedLevelName,
            };
            missionData.forcedMateId = (int)backupParams.forcedMateId;
            missionData.id = backupParams.sceneIdReadOnly;
            missionData.isMainMission = true;
            missionData.minCreepsLevel = backupParams.minCreepsLevel;
            missionData.maxCreepsLevel = backupParams.maxCreepsLevel;
        }

        // The account is loaded from persistent storage and given the test armor and mates from
        // MissionParams.
        if (account == null)
        {
            account = Utils.LoadAccount();
            account.selectedArmor = backupParams.testHeroArmor;
            
            List<AccountData.PlayerUnits> selectedMates = new List<AccountData.PlayerUnits>();
            int mateCount = 0;
            // A test mate is added only when its value is above zero; the second is also checked
            // against GameUtils.GetMissionMatesCount(missionData), which is why missionData is
            // filled in before this block.
            if (backupParams.testMate1 > 0)
            {
                selectedMates.Add(backupParams.testMate1);
            }
            if (backupParams.testMate2 > 0 && mateCount < GameUtils.GetMissionMatesCount(missionData))
            {
                selectedMates.Add(backupParams.testMate2);
            }
            account.selectedMates = selectedMates.ToArray();
        }

        // Users are registered and registration ended before Init loads the level data.
        _serverGameLogic = new ServerGameLogic(missionData, false);

        _serverGameLogic.RegisterUser(new LocalUser(), true);
        _serverGameLogic.RegisterUser(new LocalUser(), false);
        _serverGameLogic.EndRegistration();
        // Level data comes from /Export/<level>, with an optional "_events" file and the optional
        // saved battle; absent files reach Init as null, so only those two are null-checked before
        // closing.
        string levelFilePath = "/Export/" + ApplicationWrapper.loadedLevelName;
        Stream gameFile = Utils.LoadBinary(levelFilePath);
        Stream eventsFile = Utils.LoadBinary(levelFilePath + "_events");
        Stream battleFile = Utils.OpenPersistentFileInput(ApplicationWrapper.loadedLevelName + "_saved_game");
        _serverGameLogic.Init(gameFile, eventsFile, battleFile);
        gameFile.Close();
        if (eventsFile != null)
        {
            eventsFile.Close();
        }
        if (battleFile != null)
        {
            battleFile.Close();
        }
        recievedTeam = 0;
        recievedTeamsHumanity = _serverGameLogic.GetTeamsHumanity();
    }

    public static void SendGameReady()
    {
        // Sent as a game operation, so it carries the current unitTurnIndex like every other game
        // operation.
        ClientReadyRequest request = new ClientReadyRequest();
        ExecuteGameOperation(request);
    }

    /// <summary>
    /// Sets no target cell: reload chooses ACTION_RELOAD, otherwise ACTION_EQUIP into equipSlot.
    /// </summary>
    public static void EquipCard(int cardIndex, int equipSlot, bool reload)
    {
        ExecuteGameOperation(new UseCardRequest() 
        { 
            cardIndex = cardIndex, 
            equipSlot = equipSlot,
            action = reload ? UseCardRequest.ACTION_RELOAD : UseCardRequest.ACTION_EQUIP,
        });
    }

    /// <summary>
    /// The cell is (i, j), and asMove switches the action from ACTION_USE to ACTION_MOVE;
    /// qtePercent stays -1 unless the caller passes a value.
    /// </summary>
    public static void UseCard(int cardIndex, int i, int j, bool asMove = false, int qtePercent = -1)
    {
        ExecuteGameOperation(new UseCardRequest()
        {
            cardIndex = cardIndex,
            targetCellI = i,
            targetCellJ = j,
            action = asMove ? UseCardRequest.ACTION_MOVE : UseCardRequest.ACTION_USE,
            qtePercent = qtePercent,
        });
    }

    /// <summary>
    /// Same as UseCard with asMove set, plus the move direction sent as its integer value.
    /// </summary>
    public static void UseCardAsMove(int cardIndex, int i, int j, ServerUnit.Direction direction)
    {
        ExecuteGameOperation(new UseCardRequest()
        {
            cardIndex = cardIndex,
            targetCellI = i,
            targetCellJ = j,
            action = UseCardRequest.ACTION_MOVE,
            qtePercent = -1,
            moveDirection = (int)direction,
        });
    }

    public static void SetUnitDirection(ServerUnit.Direction direction)
    {
        ChangeUnitDirectionRequest request = new ChangeUnitDirectionRequest()
        {
            direction = direction,
        };
        ExecuteGameOperation(request);
    }

    public static void EndTurn()
    {
        EndTurnRequest request = new EndTurnRequest();
        ExecuteGameOperation(request);
    }

    /// <summary>
    /// The only place unitTurnIndex is stamped on an operation, so game operations should be sent
    /// through here rather than through Execute directly.
    /// </summary>
    public static void ExecuteGameOperation(AbstractGameOperation request)
    {
        request.unitTurnIndex = unitTurnIndex;
        Execute(request);
    }

    /// <summary>
    /// Offline, the operation waits 0.05 seconds in _delayedRequests and runs only when LocalUpdate
    /// is called; online it goes straight to the Photon client.
    /// </summary>
    static void Execute(AbstractOperation operation)
    {
        if (isOfflinePlay)
        {
            // Имитируем лаг
            DelayedRequest delayed = new DelayedRequest(operation, 0.05f);
            _delayedRequests.Add(delayed);
        }
        else
        {
            _photonClient.ExecuteRequest(operation);
        }        
    }

    /// <summary>
    /// Pumps the client on the calling thread; RunPhotonUpdateLoop separately calls Service on the
    /// background thread.
    /// </summary>
    public static void Update()
    {
        if (_photonClient != null)
        {
            _photonClient.Update();
        }
    }

    /// <summary>
    /// Must be called every frame during offline play, or queued operations never run. Removing at
    /// i and then decrementing i keeps the next entry from being skipped: with [A 0.01, B 0.05] and
    /// a 0.02 s frame, A runs and is removed, i returns to 0, and B is left with 0.03.
    /// </summary>
    public static void LocalUpdate()
    {
        if (_delayedRequests.Count > 0)
        {
            // The loop rereads Count on every pass, so requests queued by a response handler
            // during this pass are reached in the same frame and already lose that frame's
            // deltaTime.
            for (int i = 0; i < _delayedRequests.Count; i++)
            {
                DelayedRequest request = _delayedRequests[i];
                request.time -= RealTime.deltaTime;
                if (request.time <= 0)
                {
                    _delayedRequests.RemoveAt(i);
                    i--;                    
                    // Маршалинг и Демаршалинг запроса для проверки входящих данных
                    OperationRequest clientRequest = request.request.ToClientRequest();
                    // Activator.CreateInstance needs a public parameterless constructor on every
                    // operation type, and only values that survive Serializer.FromData reach
                    // execution.
                    AbstractOperation operation = (AbstractOperation)Activator.CreateInstance(request.request.GetType());
                    Serializer.FromData(clientRequest.Parameters, operation);
                    request.request = operation;
                    // Эмуляция ответа сервера
                    AbstractResponse response;
                    // Game operations run against the local ServerGameLogic, so
                    // CheckLocalGameCreated must have run; every other operation produces its own
                    // response through ExecuteLocal.
                    if (request.request is AbstractGameOperation)
                    {
                        response = ((AbstractGameOperation)request.request).Execute(_serverGameLogic);
                    }
                    else
                    {
                        response = request.request.ExecuteLocal();
                    }
                    // Обработка ответа
                    HandleServerResponse(response);
                }
            }
        }
    }

    public static void DropCards(int[] cardsToDrop)
    {
        // The card array is passed as given, without checks.
        DropCardsRequest request = new DropCardsRequest()
        {
            cardsToDrop = cardsToDrop,
        };
        ExecuteGameOperation(request);
    }

    /// <summary>
    /// Pending offline requests are discarded so they cannot run after the abort; only the abort
    /// itself is queued. The level's saved game goes with it.
    /// </summary>
    public static void AbortGame()
    {        
        DeleteSavedGame();
        _delayedRequests.Clear();
        ExecuteGameOperation(new AbortGameRequest());
    }

    /// <summary>
    /// As in AbortGame, the saved game and the queued offline requests are discarded first.
    /// </summary>
    public static void RestartGame()
    {
        DeleteSavedGame();
        _delayedRequests.Clear();
        ExecuteGameOperation(new RestartGameRequest());
    }

    public static void ReviveMainHero()
    {
        // OnMainHeroRevived is the matching method that revives the hero in the local game.
        ExecuteGameOperation(new ReviveMainHeroRequest());
    }

    /// <summary>
    /// Does nothing when there is no local game; otherwise the game is aborted and the reference
    /// dropped, so a later offline game needs CheckLocalGameCreated again.
    /// </summary>
    public static void OnGameAborted()
    {
        if (_serverGameLogic != null)
        {
            _serverGameLogic.AbortGame();
            _serverGameLogic = null;
        }
    }

    /// <summary>
    /// Releases the local game like OnGameAborted, then reloads the current level by name.
    /// </summary>
    public static void OnGameRestarted()
    {
        if (_serverGameLogic != null)
        {
            _serverGameLogic.AbortGame();
            _serverGameLogic = null;
        }
        string sceneName = ApplicationWrapper.loadedLevelName;
        SceneLoaderLogic.LoadScene(sceneName);
    }

    public static void OnGameReady()
    {
        // Needs the local game from CheckLocalGameCreated, because the field is used without a
        // null check.
        _serverGameLogic.Start();
    }

    public static void OnMainHeroRevived()
    {
        // Like OnGameReady, this needs the local game to exist.
        _serverGameLogic.ReviveHero();
    }

    public static bool IsConnected()
    { 
        // False while no client exists.
        return _photonClient != null && _photonClient.IsConnected();
    }

    public static bool IsAuthorized()
    {
        // False while no client exists.
        return _photonClient != null && _photonClient.IsAuthorized();
    }

    /// <summary>
    /// The client and the update thread are each created only once, but the external listener is
    /// replaced and Connect is called on every call.
    /// </summary>
    public static void ConnectToServer(string connectionString, IPhotonListener listener, bool isTcp)
    {
        if (_photonClient == null)
        {
            _photonClient = new PhotonClient();
            // The ServerRequest singleton is registered rather than the caller's listener, so
            // responses pass through HandleServerResponse and one-time callbacks work.
            _photonClient.SetListener(SingletonCrossScene<ServerRequest>.Instance());
        }
        SetPhotonListener(listener);
        _photonClient.Connect(connectionString, isTcp);
        if (_updaterThread == null)
        {
            _updaterThread = new Thread(RunPhotonUpdateLoop);
            _updaterThread.Priority = System.Threading.ThreadPriority.Highest;
            // As a background thread it does not keep the process alive on exit, since the loop
            // below never ends.
            _updaterThread.IsBackground = true;
            _updaterThread.Start();
        }
    }

    /// <summary>
    /// Every 50 ms calls Service on the client if one exists; exceptions thrown by Thread.Sleep are
    /// ignored so the loop keeps running.
    /// </summary>
    static void RunPhotonUpdateLoop()
    {
        while (true)
        {
            try
            {
                Thread.Sleep(50);
            }
            catch (Exception){}
            
            if (_photonClient != null)
            {
                _photonClient.Service();
            }
        }
    }

    public static void Login(string login, string deviceId, bool tutorialStarting)
    {
        // The request carries the login, device id and tutorial flag, along with a fixed client
        // version string.
        LoginRequest request = new LoginRequest()
        {
            login = login,
            deviceId = deviceId,
            isTutorialStarting = tutorialStarting,
            clientVersion = "1.1.2",
        };
        Execute(request);
    }

    /// <summary>
    /// A fresh authorization records the current time, while a reconnect resends the stored time.
    /// Game data is loaded before its hashes are read, since CheckDataIsLoaded runs ahead of
    /// GetDataHashes.
    /// </summary>
    public static void Authorize(string login, string deviceId, string userName, bool isReconnecting)
    {
        if (!isReconnecting)
        {
            _lastAuthorizationTime = GameUtils.CurrentTime();
        }
        AuthorizationRequest request = new AuthorizationRequest()
        {
            login = login,
            deviceId = deviceId,
            userName = userName,
            isRecconecting = isReconnecting,
            lastAuthorizationTime = _lastAuthorizationTime,
            deviceModel = SystemInfo.deviceModel,
            provider = Utils.GetPlatformProvider(),
        };
        GameDataManager.CheckDataIsLoaded();
        request.dataHashes = GameDataManager.GetDataHashes();
        Execute(request);
    }

    /// <summary>
    /// Replaces the listener used for events, state changes and unclaimed responses; passing null
    /// makes them be dropped.
    /// </summary>
    public static void SetPhotonListener(IPhotonListener listener)
    {
        _photonListener = listener;
    }

    /// <summary>
    /// The deck is sent as the card-id-to-count map the caller gives, for the chosen armor.
    /// </summary>
    public static void ModifyDeck(AccountData.ArmorType armorType, Dictionary<int, int> deckCards)
    {
        ModifyDeckRequest request = new ModifyDeckRequest()
        {
            armorType = armorType,
            deckCards = deckCards,
        };
        Execute(request);
    }

    /// <summary>
    /// The slot index, target type and upgrade id are sent as given.
    /// </summary>
    public static void UnlockUpgradeSlot(int slotIndex, SelroVan.GameData.UpgradeData.TargetType targetType, int upgradeId)
    {
        UnlockUpgradeSlotRequest request = new UnlockUpgradeSlotRequest()
        {
            slotIndex = slotIndex,
            targetType = targetType,
            upgradeId = upgradeId,
        };
        Execute(request);
    }

    public static void ApplyUpgrades(int[] upgradesIds)
    {
        SelectUpgradesRequest request = new SelectUpgradesRequest()
        {
            upgradesIds = upgradesIds,
        };
        Execute(request);
    }

    /// <summary>
    /// count is the number of copies of cardId to disassemble.
    /// </summary>
    public static void DisassembleCard(int cardId, int cardsCount)
    {
        DisassembleCardRequest request = new DisassembleCardRequest()
        {
            cardId = cardId,
            count = cardsCount,
        };
        Execute(request);
    }

    public static void UpgradeCard(int cardId, int upgradesCount)
    {
        UpgradeCardsRequest request = new UpgradeCardsRequest()
        {
            cardId = cardId,
            count = upgradesCount,
        };
        Execute(request);
    }

    /// <summary>
    /// useCraftEnhancer is sent as a plain flag with the chosen craft level.
    /// </summary>
    public static void CraftCard(AccountUtils.CraftLevel craftLevel, bool useCraftEnhancer)
    {
        CraftCardRequest request = new CraftCardRequest()
        {
            craftLevel = craftLevel,
            useCraftEnhancer = useCraftEnhancer,
        };
        Execute(request);
    }    

    public static void OpenBooster()
    {
        OpenBoosterRequest request = new OpenBoosterRequest();
        Execute(request);
    }

    /// <summary>
    /// This overload sends a single receipt string for the pack.
    /// </summary>
    public static void PurchaseCash(PurchaseCashRequest.CashPack pack, string receipt)
    {
        PurchaseCashRequest request = new PurchaseCashRequest()
        {
            selectedPack = pack,
            receipt = receipt,
        };
        Execute(request);
    }

    /// <summary>
    /// This overload sends JSON and a signature for the pack instead of a receipt.
    /// </summary>
    public static void PurchaseCash(PurchaseCashRequest.CashPack pack, string json, string signature)
    {
        PurchaseCashRequest request = new PurchaseCashRequest()
        {
            selectedPack = pack,
            json = json,
            signature = signature,
        };
        Execute(request);
    }

    public static void UnlockArmor(AccountData.ArmorType armorType)
    {
        UnlockArmorRequest request = new UnlockArmorRequest()
        {
            armorType = armorType,
        };
        Execute(request);
    }

    public static void UnlockAddon()
    {
        UnlockAddonRequest request = new UnlockAddonRequest();
        Execute(request);
    }

    public static void ReconnectGame()
    {
        // The mission is looked up again from account.savedMissionId, as set by StartGame, so
        // account must be set before reconnecting.
        missionData = SelroVan.GameData.AbstractDB<MissionsDB, MissionData>.Get(account.savedMissionId);
        ReconnectGameRequest request = new ReconnectGameRequest();
        Execute(request);
    }

    public static void FinishMateRest(AccountData.PlayerUnits mate, int[] price)
    {
        // The rest is applied to the local account first, with the time reset, the price charged
        // and the account saved, and only then is the request sent carrying the same price.
        AccountData.MateConfig mateData = account.GetMateData(mate);
        mateData.timeWhenRested = 0;
        account.ChargeCash(price);
        Utils.SaveAccount();

        FinishMateRestRequest request = new FinishMateRestRequest()
        {
            mate = mate,
            userPrice = price,
        };
        Execute(request);
    }

    public static void ConvertCash(ConvertCashRequest.CashConversionPack pack)
    {
        ConvertCashRequest request = new ConvertCashRequest()
        {
            conversionPack = pack,
        };
        Execute(request);        
    }

    public static void UpgradeMate(AccountData.Mate mate, int upgradeId)
    {
        UpgradeMateRequest request = new UpgradeMateRequest()
        {
            mate = mate,
            upgradeId = upgradeId,
        };
        Execute(request);
    }

    public static void RedeemPromoCode(string promoCode)
    {
        RedeemPromoCodeRequest request = new RedeemPromoCodeRequest()
        {
            promoCode = promoCode,
        };
        Execute(request);
    }

    /// <summary>
    /// Only one request is sent: if both flags are true, only the first promo type is used, and if
    /// neither is true, nothing is sent.
    /// </summary>
    public static void RedeemPromoSite(bool facebook, bool twitter)
    {
        if (facebook)
        {
            RedeemPromoCodeRequest request = new RedeemPromoCodeRequest()
            {
                promoType = RedeemPromoCodeRequest.PromoType.Facebook,
            };
            Execute(request);
        }
        else if (twitter)
        {
            RedeemPromoCodeRequest request = new RedeemPromoCodeRequest()
            {
                promoType = RedeemPromoCodeRequest.PromoType.Twitter,
            };
            Execute(request);
        }
    }

    public static void GetDailyReward()
    {
        GetDailyRewardRequest request = new GetDailyRewardRequest();
        Execute(request);
    }

    /// <summary>
    /// playWithBot defaults to false, so the caller must ask for a bot match explicitly.
    /// </summary>
    public static void AbortMatchMaking(bool playWithBot = false)
    {
        AbortMatchMakingRequest request = new AbortMatchMakingRequest()
        {
            playWithBot = playWithBot,
        };
        Execute(request);
    }
    
    public static void PlayerReadyForTurn()
    {
        // Outside PvP this request is not sent at all.
        if (!isPvp)
        {
            return;
        }
        PlayerReadyForTurn request = new PlayerReadyForTurn();
        Execute(request);
    }

    public static void ReserveQteTime()
    {
        // Outside PvP this request is not sent at all.
        if (!isPvp)
        {
            return;
        }
        ReserveQteTimeRequest request = new ReserveQteTimeRequest();
        Execute(request);
    }

    public static void UpdateLegendaryPlace()
    {
        // Skipped without an account or when the rating is below the required rating of PvP group
        // 0.
        if (account == null || account.pvpRating < SelroVan.GameData.AbstractDB<SelroVan.GameData.PvpGroupsDB, SelroVan.GameData.PvpGroupData>.Get(0).requiredRating)
        {
            return;
        }
        // The callback is registered before sending and casts the response without checking its
        // type, so it relies on this request's response being the next one routed.
        SetOneTimeResponseListener(delegate(AbstractResponse response)
        {
            
            account.legendaryLadderPlace = ((UpdateLegendaryPlaceResponse)response).legendaryPlace;
        });
        UpdateLegendaryPlaceRequest request = new UpdateLegendaryPlaceRequest();
        Execute(request);
    }

    public static void UpdateDiscounts()
    {
        // The store is identified by the platform provider; the answer is expected to fill the
        // discount fields.
        UpdateDiscountsRequest request = new UpdateDiscountsRequest()
        {
            clientStore = Utils.GetPlatformProvider(),
        };
        Execute(request);
    }

    public static void RequestSuggestions()
    {
        ReceiveSuggestionRequest request = new ReceiveSuggestionRequest();
        Execute(request);
    }

    public static void ReportShowedSuggestion(string strId)
    {
        // strId is sent as given.
        ShowSuggestionRequest request = new ShowSuggestionRequest()
        {
            strId = strId,
        };
        Execute(request);
    }

    public static void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        // HandleServerResponse ignores LogEvent responses, so this request never reaches a
        // callback or listener.
        LogEventRequest request = new LogEventRequest()
        {
            eventName = eventName,
            parameters = parameters,
        };
        Execute(request);
    }
}
