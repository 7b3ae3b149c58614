using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using SelroVan;
using SelroVan.AI;
using SelroVan.Events;
using SelroVan.GameEvents;
using SelroVan.GameOperations;
using SelroVan.Operations;
using SelroVan.GameData;

[RequireComponent(typeof(MissionParams))]
public class GameLogic : SingletonOneScene<GameLogic>, IPhotonListener, SelroVan.GameEvents.IGameEventsListener //unity game logic
{
    public enum Events
    {
        HitSpawnBullet = 0,
        Hit,
        Death,
        TakeDamage,
        Jump,
        HitCollider,
        HitColliderInUnit,
        EndMove,
    }

    [HideInInspector]
    public bool autoPassTurn = true;

    private const float DELAY_TIME = 0.5f;
    private const float MISSION_START_TIME = 1f;
    private const float PVP_START_DELAY = 5.0f;
    private const int CARD_ACTION_MOVE = 1;
    private const int CARD_ACTION_USE = 2;
    private const int CARD_ACTION_EQUIP = 3;
    private const int CARD_ACTION_RELOAD = 4;
    private const int EQUIP_CARD_INDEX_OFFSET = 6;
    private const int FIRST_NON_GAME_OPERATION_CODE = 11;
    private CameraMovement _cameraMovement;
    [HideInInspector]
    public GameUI gameUi;
    private int _team = -1;
    private LevelData _level;
    private List<Unit> _units;
    private Unit _currentUnit;
    private CellMap _map;

    private LogicProcessor _logicProcessor;
    private CardData _card;
    private int _cardIndex;
    private bool _currentLogicCanceled;

    private Spawner[] _spawners;

    private bool _waitingForTurn;
    private bool _gameFinished;
    private List<AbstractEvent> _delayedEvents;
    private List<EventId> _delayableEvents, _lockEvents;
    private float _delayedTimer;
    private bool _eventsLock;

    private bool _isMissionStarting;
    private bool _isMissionStarted;
    private float _missionStartingTimer;

    private Brain _brain;
    private bool _isAiTurn;
    private bool _waitingAiTurnEnd;

    private int _winnerTeam;
    private bool _missionEnded;
    private Unit _diedHero;

    private List<Unit> _unitsHighlightVisibility = new List<Unit>();

    private bool _cameraWasRotatedBySpawner;

    private GameUtils.SavedGameData _savedData;

    private bool _firstUnitTurnArrived;

    public static byte[] savedGame;

    private bool _isWaitingEndTurnResponse;

    public int pvpOldLegendaryLadderPlace
    {
        get; private set;
    }

    void Awake()
    {
        SettingsUI.LoadMuteState();
        Application.targetFrameRate = 60;

        _team = ServerRequest.recievedTeam;

        _logicProcessor = new LogicProcessor();
        _units = new List<Unit>();
        _map = FindObjectOfType(typeof(CellMap)) as CellMap;
        gameUi = FindObjectOfType(typeof(GameUI)) as GameUI;
        _cameraMovement = FindObjectOfType(typeof(CameraMovement)) as CameraMovement;

        _waitingForTurn = true;
        _delayedEvents = new List<AbstractEvent>();
        _delayableEvents = new List<EventId>();
        _delayableEvents.Add(EventId.UnitTurn);
        _delayableEvents.Add(EventId.UnitPassedTurn);
        _delayableEvents.Add(EventId.Spawn);
        _delayableEvents.Add(EventId.CardUsed);
        _delayableEvents.Add(EventId.CardsDropped);
        _delayableEvents.Add(EventId.PlayerReservedQteTime);

        _lockEvents = new List<EventId>();
        _lockEvents.Add(EventId.UnitChangedDirection);

        GameDataManager.CheckDataIsLoaded();
        ServerRequest.CheckLocalGameCreated();

        _level = new LevelData(ServerRequest.account, ServerRequest.missionData);
        _level.SetTeamsHumanity(ServerRequest.recievedTeamsHumanity);

        string dataFile = "/Export/" + ApplicationWrapper.loadedLevelName;
        Stream stream = Utils.LoadBinary(dataFile);
        if (stream == null)
        {
            throw new Exception("No level data found at " + dataFile);
        }

        if (ServerRequest.isOfflinePlay)
        {
            Stream readSave = Utils.OpenPersistentFileInput(ApplicationWrapper.loadedLevelName + "_saved_game");
            if (readSave != null)
            {
                savedGame = new byte[readSave.Length];
                readSave.Read(savedGame, 0, (int) readSave.Length);
                Log.Debug("Saved Game " + readSave.Length);
             }

            ServerRequest.SetPhotonListener(this);
        }

        _level.Init(stream, savedGame != null);
        stream.Close();

        if (savedGame != null)
        {
            Debug.Log("Loading saved game");
            MemoryStream saveStream = new MemoryStream(savedGame);
            _savedData = GameUtils.LoadSavedGame(new BinaryReader(saveStream), _level);
            saveStream.Close();
            savedGame = null;
        }
        else
        {
            // load quest data only for a new game
            Stream qStream = Utils.GetMissionQuestData(ApplicationWrapper.loadedLevelName);

            if (qStream != null)
            {
                _level.questEventManager.Load(qStream);
                qStream.Close();
            }
        }

        CheckLevelData();

        _brain = new Brain(_level);
        _level.AddGameEventsListener(this);
    }

    void Start()
    {
        LinkGameObjects();

        if (_waitingForTurn && gameUi != null)
        {
            SetUnitControlsVisible(false, true);
        }

        ConnectionLogic.SetPhotonListener(this);

        SendGameReadyEvent();

        if (_savedData != null)
        {
            _logicProcessor.SetIsLoading(true);

            bool legacyEventManager = false;
            List<SelroVan.QuestEvents.QuestEvent> events = _level.questEventManager.GetOrderedCompletedEvents();

            if (_level.questEventManager.GetVersion() < 15)
            {
                // saved games before update 104(version 15) had qest events order bugs.
                legacyEventManager = true;
                events = _level.questEventManager.GetEvents();
            }

            foreach (SelroVan.QuestEvents.QuestEvent evt in events)
            {
                if (legacyEventManager && !evt.IsComplete())
                {
                    continue;
                }

                foreach (SelroVan.QuestEvents.QuestEffect questEffect in evt.GetEffects())
                {
                    if (questEffect.type == SelroVan.QuestEvents.QuestEffect.Type.ActivateQuestObject ||
                        questEffect.type == SelroVan.QuestEvents.QuestEffect.Type.DeactivateQuestObject)
                    {
                        questEffect.Apply(_level);
                    }
                }
            }

            _logicProcessor.SetIsLoading(false);
            _logicProcessor.PrepareAfterLoading();

            if (_savedData.currentUnitId != 0)
            {
                _isMissionStarting = true;
                SetCurrentUnit(_savedData.currentUnitId);
            }

            if (_savedData.diedHeroId != 0)
            {
                _diedHero = FindUnit(_savedData.diedHeroId);
                if (_diedHero != null)
                {
                    _diedHero.Invoke("ForceDeathAnim", 0.2F);
                }
            }

            if (_savedData.isHeroRevived)
            {
                SetMainHeroCanRevive(false);
            }

            if (_savedData.isGameEnded)
            {
                _winnerTeam = _savedData.winnerTeam;
                _missionEnded = true;
                CheckGameEnded(true);
            }

            _isMissionStarted = true;
            CheckBattleTheme();

            if (ServerRequest.isPvp && gameUi != null)
            {
                gameUi.StartTimer();
            }
        }

        Spawner spawner = Array.Find(_spawners, o => o.spawnPlayer && o.team == _team);
        if ((spawner != null || _diedHero != null))
        {
            if (_cameraMovement != null)
            {
                if (_diedHero != null) {
                    CenterCameraOnObject(_diedHero.gameObject, true);
                } else if (_savedData == null && spawner != null) {
                    CenterCameraOnObject(spawner.gameObject, true);
                }

                if (ServerRequest.isPvp)
                {
                    _cameraMovement.Rotate(spawner.GetCameraRotationAngle(), false, true);
                    _cameraWasRotatedBySpawner = true;
                }
            }
        }

        Resources.UnloadUnusedAssets();
        InAppsManager.Init(null);

        if (!IsGameFromSave())
        {
            SingletonCrossScene<AnalyticsHelper>.Instance().OnLevelStart(ServerRequest.missionData.isMainMission, ServerRequest.account);
        }

        if (ServerRequest.isPvp && !IsGameFromSave() && gameUi != null)
        {
            gameUi.ShowWaitingOpponentDialog();
        }
    }

    void Update()
    {
        ServerRequest.LocalUpdate();

        if (_gameFinished)
        {
            return;
        }

        if (_isWaitingEndTurnResponse)
        {
            return;
        }

        if (UpdateDelayedEvents())
        {
            return;
        }

        if (UpdateMissionStart())
        {
            return;
        }

        if (ServerRequest.isPvp && !_logicProcessor.IsWorking())
        {
            CheckGameEnded();
        }

        if (UpdateWaitingForTurn())
        {
            return;
        }

        if (_logicProcessor.Update())
        {
            bool needAutoPassTurn = _currentUnit != null && !_currentUnit.IsDead() && _currentUnit.GetActionsLeft() == 0;
            needAutoPassTurn &= autoPassTurn;

            if (gameUi != null && !_currentLogicCanceled)
            {
                gameUi.LogicEnded();
                if (_currentUnit != null && !_currentUnit.IsDead() && !needAutoPassTurn)
                {
                    gameUi.SetControlsVisible(true);
                    gameUi.CardRemoved(_cardIndex);
                }
                _cardIndex = -1;
                _currentLogicCanceled = false;
            }

            CheckGameEnded();
            CheckBattleTheme();

            if (!_gameFinished && needAutoPassTurn)
            {
                PassTurn();
            } else if (!_gameFinished && _currentUnit != null && !_currentLogicCanceled)
            {
                CenterCameraOnObject(_currentUnit.gameObject);
            }
        }
    }

    private bool UpdateWaitingForTurn()
    {
        if (!_waitingForTurn)
        {
            return false;
        }

        bool updateResult = _logicProcessor.Update();
        if (updateResult)
        {
            CheckGameEnded();
            CheckBattleTheme();
            return true;
        }

        if (_logicProcessor.HasGameActions())
        {
            return true;
        }

        if (_isAiTurn && !_waitingAiTurnEnd)
        {
            AbstractGameOperation operation = _brain.Think(false);
            if (operation == null)
            {
                _isAiTurn = false;
                _isWaitingEndTurnResponse = true;
                ServerRequest.EndTurn();
            }
            else
            {
                _waitingAiTurnEnd = true;
                ServerRequest.ExecuteGameOperation(operation);
            }

            return true;
        }

        return true;
    }

    private bool UpdateDelayedEvents()
    {
        if (_logicProcessor.IsWorking())
        {
            return false;
        }

        _eventsLock = false;
        if (_delayedEvents.Count == 0)
        {
            return false;
        }

        _delayedTimer += Time.deltaTime;
        if (_delayedTimer > DELAY_TIME)
        {
            _delayedTimer = 0;

            while (_delayedEvents.Count > 0)
            {
                AbstractEvent ev = _delayedEvents[0];
                if (_eventsLock || _logicProcessor.IsWorking() && _delayableEvents.Contains(ev.id))
                {
                    break;
                }

                _delayedEvents.RemoveAt(0);
                HandleServerEvent(ev);
            }
        }

        return true;
    }

    private bool UpdateMissionStart()
    {
        if (!_isMissionStarting)
        {
            return false;
        }

        bool isStillStarting = true;

        _missionStartingTimer += Time.deltaTime;
        bool needWaitForTimer = _missionStartingTimer > MISSION_START_TIME && _firstUnitTurnArrived;
        bool needPvpStartTimer = needWaitForTimer && ServerRequest.isPvp && !IsGameFromSave();

        if (needPvpStartTimer && gameUi != null && !gameUi.IsPvpStartTimerWasActivated())
        {
            gameUi.ShowPvpStartTimer(PVP_START_DELAY);
        }

        needWaitForTimer &= !ServerRequest.isPvp || _missionStartingTimer > MISSION_START_TIME + PVP_START_DELAY || IsGameFromSave();

        if (needWaitForTimer)
        {
            if (ServerRequest.isPvp && gameUi != null)
            {
                gameUi.HidePvpStartTimer();
            }

            _isMissionStarting = false;
            if (!_logicProcessor.HasGameActions())
            {
                SetUnitControlsVisible(true, false);
            }

            isStillStarting = false;
        }

        return isStillStarting;
    }

    private void UpdateGameMessages()
    {
        if (_level == null || _level.questEventManager == null || gameUi == null || _waitingForTurn || _logicProcessor.IsWorking())
        {
            return;
        }
        gameUi.UpdateGameMessages();
    }

    private void CheckGameEnded(bool isLoading = false)
    {
        if (!_missionEnded)
        {
            return;
        }

        if (_winnerTeam == _team)
        {
            _gameFinished = true;
            gameUi.ShowLevelEnd(true);
            SingletonOneScene<SoundManager>.Instance().PlayVictoryTheme();
        }
        else
        {
            if (_diedHero == null)
            {
                SetMainHeroCanRevive(false);
            }
            _gameFinished = true;
            gameUi.ShowLevelEnd(false);
            SingletonOneScene<SoundManager>.Instance().PlayDefeatTheme();
        }

        if (!isLoading)
        {
            Unit mainHero = _units.Find(o => o.IsMainHero());
            SingletonCrossScene<AnalyticsHelper>.Instance().OnLevelEnd(_winnerTeam == _team, mainHero);
        }
    }

    private void SendGameReadyEvent()
    {
        if (!ServerRequest.isPvp)
        {
            ServerRequest.SendGameReady();
        }
        else
        {
            Utils.RunWhenNoGlitches(this, ServerRequest.SendGameReady);
        }
    }

    public void RemoveUnit(Unit unit)
    {
        if (unit.GetServerUnit().IsMainHero())
        {
            _diedHero = unit;
            return;
        }

        bool destroyModel = !unit.GetServerUnit().DontDestroyModelAfterDeath();
        unit.SetCell(null);
        _level.RemoveUnit(unit.id);
        _units.Remove(unit);
        _unitsHighlightVisibility.Remove(unit);
        if (unit == _currentUnit)
        {
            _currentUnit = null;
            _waitingForTurn = true;
        }
        if (destroyModel)
        {
            Destroy(unit.gameObject);
        }
    }

    public CameraMovement GetCameraMovement()
    {
        return _cameraMovement;
    }

    public LevelData GetLevel()
    {
        return _level;
    }
    
    public Brain GetBrain()
    {
        return _brain;
    }

    public bool IsWaitingForTurn()
    {
        return _waitingForTurn;
    }

    public bool IsMissionStarting()
    {
        return _isMissionStarting;
    }

    public bool IsGameFromSave()
    {
        return _savedData != null;
    }

    public bool NeedShowControls()
    {
        return _currentUnit != null && _currentUnit.team == _team;
    }

    public bool SetUnitControlsVisible(bool visible, bool hideGameSpeedButton = false)
    {
        if (gameUi == null)
        {
            return false;
        }

        if (visible && !NeedShowControls())
        {
            return false;
        }

        return gameUi.SetControlsVisible(visible, hideGameSpeedButton);
    }

    public void SetLockUIInput(bool lockInput)
    {
        if (gameUi == null)
        {
            return;
        }
        gameUi.SetLockInput(lockInput);
    }

    public void UpdateRageProgress(Unit unit)
    {
        if (unit == null || unit.team != _team || gameUi == null)
        {
            return;
        }

        gameUi.SetRageProgress(unit.GetRagePercent());
    }

    public RageBarUI GetRageBar()
    {
        return gameUi == null ? null : gameUi.rageBar;
    }

    public void UseCard(int cardIndex, bool move)
    {
        Unit unit = GetCurrentUnit();
        if (unit != null)
        {
            _card = unit.GetCardFromHand(cardIndex);
            _cardIndex = cardIndex;
            _currentLogicCanceled = false;
            _logicProcessor.Add(GetCurrentUnit(), _card, _cardIndex, -1, move ? CARD_ACTION_MOVE : CARD_ACTION_USE);
        }
    }

    public void UseEquip(int equipSlot)
    {
        Unit unit = GetCurrentUnit();
        if (unit != null)
        {
            _card = unit.GetCardFromEquipment(equipSlot);
            _cardIndex = EQUIP_CARD_INDEX_OFFSET + equipSlot;
            _currentLogicCanceled = false;
            _logicProcessor.Add(GetCurrentUnit(), _card, _cardIndex, -1, CARD_ACTION_USE);
        }
    }

    public void EquipCard(int cardIndex, int slotIndex, bool reload)
    {
        Unit unit = GetCurrentUnit();
        if (unit != null)
        {
            _card = unit.GetCardFromHand(cardIndex);
            _cardIndex = cardIndex;
            _currentLogicCanceled = false;
            _logicProcessor.Add(GetCurrentUnit(), _card, _cardIndex, slotIndex, reload ? CARD_ACTION_RELOAD : CARD_ACTION_EQUIP);
        }
    }

    private void LinkGameObjects()
    {
        //spawners
        var spawners = FindObjectsOfType(typeof(Spawner));
        if (spawners != null)
        {
            _spawners = new Spawner[spawners.Length];
            for (int i = 0; i < spawners.Length; i++)
            {
                _spawners[i] = spawners[i] as Spawner;
            }
        }

        //map
        for (int i = 0; i < _map.cellNumX; i++)
        {
            for (int j = 0; j < _map.cellNumZ; j++) {
                Cell scenCell = _map.GetCell(i, j);

                if (scenCell != null)
                {
                    scenCell.SetData(_level.map.GetCellData(i, j));
                }
            }
        }
        
        //units
        var scenUnits = FindObjectsOfType(typeof(Unit));
        if (_savedData != null)
        {
            SingletonCrossScene<HardwareButtonController>.Instance().Init();
            Debug.Log("Loading saved game...");
            List<ServerUnit> loadedUnitsLeft = new List<ServerUnit>(_level.units);

            // load units who was added to the map initially (like last stand, etc...)
            for (int i = 0; i < scenUnits.Length; i++)
            {
                Unit scenUnit = scenUnits[i] as Unit;
                ServerUnit loadedUnit = loadedUnitsLeft.Find(u => u.id == i + 1);

                if (loadedUnit == null) // destroyed
                {
                    DestroyImmediate(scenUnit.gameObject);
                    continue;
                }

                loadedUnitsLeft.Remove(loadedUnit);
                scenUnit.SetUnit(loadedUnit);
                UnitCreated(scenUnit);
            }

            foreach (ServerUnit loadedUnit in loadedUnitsLeft) // spawn other units from spawners
            {
                int spawnerId = GameUtils.GetSpawnerId(loadedUnit.creepGroup);
                Unit unit = null;

                if (spawnerId >= 0 && spawnerId < _spawners.Length)
                {
                    unit = _spawners[spawnerId].Spawn(loadedUnit.spawnerUnitIndex);
                }
                else
                {
                    unit = SingletonOneScene<UnitsManager>.Instance().GetUnit(loadedUnit.dataId);
                }

                if (unit != null)
                {
                    if (loadedUnit.IsMainHero())
                    {
                        Utils.UpdateUnitsVisualUpgrades(ServerRequest.account, unit.gameObject, ServerRequest.account.GetArmorUpgradeType());
                    }
                    unit.SetUnit(loadedUnit);
                    UnitCreated(unit);
                }
                else
                {
                    Debug.LogError("Cant spawn unit with id=" + loadedUnit.id +
                    ", creepGroup=" + loadedUnit.creepGroup + ", spawnerIndex=" + spawnerId +
                    ", spawnersCount=" + _spawners.Length + " or can't find unit data=" + loadedUnit.dataId);
                }
            }
        }
        else
        {
            // init default units
            for (int i = 0; i < scenUnits.Length; i++)
            {
                Unit scenUnit = scenUnits[i] as Unit;
                ServerUnit serverUnit = _level.units.Find(u => u.id == i + 1);
                if (serverUnit == null) {
                    throw new Exception("Not found scene unit: id=" + (i + 1) + ", object " + scenUnit.name);
                }
                scenUnit.SetUnit(serverUnit);
                UnitCreated(scenUnit);
            }
        }
    }

    /// <returns> True if logic was successfully canceled </returns>
    public bool CancelCurrentLogic()
    {
        bool canceled = false;

        if (_logicProcessor.CanBeCanceled())
        {
            _logicProcessor.Clear();
            canceled = true;
            _cardIndex = -1;
            _currentLogicCanceled = true;
        }

        return canceled;
    }

    public bool LogicProcessorIsWorking()
    {
        return _logicProcessor.HasLogic();
    }

    public LogicProcessor GetLogicProcessor()
    {
        return _logicProcessor;
    }

    public AbstractLogic GetLogic()
    {
        return _logicProcessor.GetLogic();
    }

    public Unit FindUnit(Cell cell)
    {
        if (cell.data.occupant == null)
        {
            return null;
        }
        return FindUnit(cell.data.occupant.id);
    }

    public Unit FindUnit(int id)
    {
        return _units.Find(obj => obj.id == id);
    }

    public List<Unit> GetUnits()
    {
        return _units;
    }

    public Spawner FindSpawner(int questObjectId)
    {
        return Array.Find(_spawners, obj => obj.questObjectId == questObjectId);
    }

    public bool IsOurTeam(int team)
    {
        return _team == team;
    }

    public CellMap Map()
    {
        return _map;
    }

    public Cell GetCellUnderCursor()
    {
        if (_map == null)
        {
            return null;
        }

        Cell cell = null;
        GameObject cellObject = Utils.GetGameObjectUnderCursor(1 << LayerMask.NameToLayer("Cell"));
        if (cellObject != null)
        {
            cell = _map.FindCell(cellObject.transform.position);
        }
        return cell;
    }

    public Unit GetUnitUnderCursor()
    {
        Unit unit = null;
        GameObject unitObject = Utils.GetGameObjectUnderCursor(1 << LayerMask.NameToLayer("Unit"));
        if (unitObject != null)
        {
            unit = unitObject.GetComponent<Unit>();
        }
        return unit;
    }

    public void SetUnitsStatsVisible(bool visible)
    {
        foreach (Unit unit in _units)
        {
            UnitHUD hud = unit.GetHUD();
            if (hud == null || !unit.gameObject.activeSelf)
            {
                continue;
            }

            hud.SetStatsVisible(visible);
        }
    }

    public void SetUnitsHighlightVisible(bool visible)
    {
        if (visible)
        {
            foreach (Unit unit in _unitsHighlightVisibility)
            {
                unit.SetHighlightVisible(true);
            }

            _unitsHighlightVisibility.Clear();
        }
        else
        {
            if (_unitsHighlightVisibility.Count > 0)
            {
                return;
            }

            foreach (Unit unit in _units)
            {
                bool needShow = unit.IsHighlightVisible();
                if (needShow)
                {
                    _unitsHighlightVisibility.Add(unit);
                }
                unit.SetHighlightVisible(false);
            }
        }
    }

    public void SetMainHeroCanRevive(bool canRevive)
    {
        if (gameUi != null)
        {
            gameUi.SetReviveButtonVisible(canRevive);
        }
    }

    public void CenterCameraOnObject(GameObject obj, bool force = false, bool useAction = false, bool insertFirst = false, bool playTurnEffect = false)
    {
        if (force || !useAction)
        {
            _cameraMovement.MoveTo(obj, force, true);
        }
        else
        {
            _logicProcessor.AddGameAction(new CameraGameAction(obj, playTurnEffect), insertFirst ? 0 : -1);
        }
    }

    public void SendEvent(Events eventId, object args = null)
    {
        _logicProcessor.OnEvent(eventId, args);
    }

    #region response

    public void PassTurn()
    {
        _isWaitingEndTurnResponse = true;
        OnEndTurn();
        ServerRequest.EndTurn();
    }

    public void OnServerResponse(SelroVan.Operations.AbstractResponse response)
    {
        if (response.code == OperationCodes.ClientReady
            || response.code == OperationCodes.ReceiveAchievement
            || response.code == OperationCodes.LogEvent
            )
        {
            return;
        }

        if ((int) response.code >= FIRST_NON_GAME_OPERATION_CODE && response.code != OperationCodes.ConvertCash && response.code != OperationCodes.PurchaseCash)
        {
            Debug.LogError("Invalid operation response while in game: " + response.code);
            return;
        }

    if (_waitingForTurn && _isAiTurn && response.code != OperationCodes.ReviveMainHero)
    {
            _waitingAiTurnEnd = false;
            return;
    }


        switch (response.code)
        {
            case OperationCodes.AbortGame:
                break;
            case OperationCodes.PlayerReadyForTurn:
                    gameUi.StartTimer();
            
                break;
            case OperationCodes.RestartGame:
                break;
            case OperationCodes.EndTurn:
                _isWaitingEndTurnResponse = false;
                Debug.Log("OnServerResponse.EndTurn: _waitingForTurn=" + _waitingForTurn);
                break;

            case OperationCodes.DropCards:
                int[] cards = ((DropCardsResponse) response).cardsDrawed;
                _currentUnit.AddCards(cards);
                SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitHandChangedCheckErrors(_currentUnit, "GameLogic:OnServerResponse:DropCards:AddCards");
                if (gameUi != null)
                {
                    gameUi.ResetUnitUI();
                    gameUi.CardsAdded(cards.Length);
                    gameUi.EnableEndTurn();
                }

                break;

            case OperationCodes.ReviveMainHero:
                OnHeroRevived();
                break;

            default:
                if (_logicProcessor.HasLogic())
                {
                    _logicProcessor.OnServerResponse(response);
                }
                else if (response.code != OperationCodes.UseCard)
                {
                    Debug.LogError("No current logic to handle response: " + response.code);
                }
                break;
        }
    }

    private void OnHeroRevived()
    {
        if (_diedHero == null)
        {
            throw new Exception("No hero has died!");
        }

        ServerRequest.account.ChargeCash(OperationsCalculator.GetReviveCost());
        Utils.SaveAccount();

        _diedHero.GetServerUnit().Revive();
        _diedHero = null;
        _missionEnded = false;
        _gameFinished = false;
        
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUseReviveRune();
    }

    public void OnServerEvent(AbstractEvent e)
    {
        if (e.id == SelroVan.Events.EventId.GameInterrupted)
        {
            _delayedEvents.Clear();
        }
        if (ServerRequest.isPvp && e.id != EventId.UnitChangedDirection && _logicProcessor.HasLogicThatWaitingForUnitChangeDirectionEvent())
        {
            _logicProcessor.ForceEndLogicThatWaitingForUnitChangeDirectionEvent();
        }

        if (_isWaitingEndTurnResponse || _eventsLock || _delayedEvents.Count > 0 ||
            _logicProcessor.IsWorking() && _delayableEvents.Contains(e.id))
        {
            _delayedEvents.Add(e);
        }
        else
        {
            HandleServerEvent(e);
        }
    }

    public void OnServerEvent(SelroVan.Events.AbstractEvent e, bool force)
    {
        if (!force)
        {
            OnServerEvent(e);
        }
        else
        {
            HandleServerEvent(e);
        }
    }

    private void HandleServerEvent(AbstractEvent e)
    {
        if (_lockEvents.Contains(e.id))
        {
            _eventsLock = true;
        }

        SingletonOneScene<EffectsManager>.Instance().StopPrepareQteEffectOnObject();

        switch (e.id)
        {
            case EventId.UnitTurn:
                OnUnitTurn((UnitTurnEvent)e);
                break;
            case EventId.UnitPassedTurn:
                OnEndTurn();
                break;
            case EventId.SpawnedUnit:
                OnUnitSpawn((SpawnedUnitEvent)e);
                break;
            case EventId.Spawn:
                OnSpawn((SpawnEvent)e);
                break;
            case EventId.CardUsed:
                OnCardUsed((CardUsedEvent)e);
                break;
            case EventId.CardsDropped:
                OnCardsDropped((CardsDroppedEvent)e);
                break;
            case EventId.MissionCompleted:
                OnMissionComplete((MissionCompletedEvent)e);
                break;
            case EventId.RemoveStatus:
                OnRemoveStatus((RemoveStatusEvent)e);
                break;
            case EventId.GameEnded:
                OnGameEnded((GameEndedEvent)e);
                break;
            case EventId.HeroRevived:
                break;
            case EventId.TurnTimeEnded:
                OnTurnTimeEnded();
                break;
            case EventId.TurnTimerStarted:
                OnTurnTimerStarted();
                break;
            case EventId.PlayerReservedQteTime:
                OnPlayerReservedQteTime();
                break;
            case EventId.UnitChangedDirection:
                OnUnitChangeDirection((UnitChangedDirectionEvent)e);
                break;

            default:
                _logicProcessor.OnServerEvent(e);
                break;
        }
    }

    private void OnUnitChangeDirection(UnitChangedDirectionEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (_logicProcessor.HasLogic())
        {
            _logicProcessor.OnServerEvent(e);
        }
        else if (_currentUnit != null)
        {
            _currentUnit.SetDirection(e.direction);
            _currentUnit.RotateByCurrentDirection();
        }
    }

    private void OnPlayerReservedQteTime()
    {
        if (_currentUnit == null)
        {
            return;
        }
        SingletonOneScene<EffectsManager>.Instance().PlayPrepareQteEffectOnObject(_currentUnit.gameObject);
    }

    private void OnTurnTimeEnded()
    {
        CancelCurrentLogic();
        gameUi.SetLockInput(true);
    }

    private void OnTurnTimerStarted()
    {
        if (ServerRequest.isPvp)
        {
            gameUi.StartTimer();
        }
    }

    private void OnCardsDropped(CardsDroppedEvent e)
    {
        _currentUnit.DropCards(e.cardsDroppedIndexes);
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitHandChangedCheckErrors(_currentUnit, "GameLogic:OnCardsDropped:DropCards");
        _currentUnit.AddCards(e.cardsDrawed);
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitHandChangedCheckErrors(_currentUnit, "GameLogic:OnCardsDropped:AddCards");
    }

    private void OnMissionComplete(MissionCompletedEvent missionCompletedEvent)
    {
        Debug.Log("Reward recieved");

        ConnectionLogic.MarkTutorialPassed();
        if (!ServerRequest.isPvp)
        {
            AccountUtils.RetireMates(ServerRequest.account);
            if (!ServerRequest.missionData.isMainMission && ServerRequest.missionData.id != 0)
            {
                int index = ServerRequest.account.randomMissions.IndexOf(ServerRequest.missionData.id);
                ServerRequest.account.randomMissions.Remove(ServerRequest.missionData.id);
                Utils.UpdateRandomMissions(ServerRequest.account, index);
            }
        }
        AccountUtils.GrantReward(ServerRequest.account, missionCompletedEvent.reward);

        pvpOldLegendaryLadderPlace = missionCompletedEvent.originalLadderPlace;
        ServerRequest.account.legendaryLadderPlace = missionCompletedEvent.legendaryLadderPlace;

        Utils.SaveAccount();
        _level.questEventManager.SetReward(missionCompletedEvent.reward);
    }

    private void OnUnitTurn(UnitTurnEvent e)
    {
        ServerRequest.unitTurnIndex = e.unitTurnIndex;
        if (_currentUnit != null)
        {
            _currentUnit.SetIsCurrentUnit(false);
            _currentUnit = null;
        }
        _logicProcessor.Add(e);
        
        if (!_isMissionStarted)
        {
            _level.StartMission();
        }

        SetCurrentUnit(e.unitId);

        int effortChange = e.effortChange;

        foreach (Unit unit in _units)
        {
            unit.DecreaseEffort(effortChange);
        }

        if (_currentUnit.IsRageFull())
        {
            _currentUnit.DecreaseEffort(_currentUnit.GetEffort());
        }

        _currentUnit.AddCards(e.cardsDrawed);
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitHandChangedCheckErrors(_currentUnit, "GameLogic:OnUnitTurn:AddCards");

        _currentUnit.PrepareForTurn();

        if (ServerRequest.isPvp)
        {
            gameUi.PrepareTimer(e.isAFK);
        }

        if (_currentUnit.team != _team || _currentUnit.IsControllerByAi())
        {
            return;
        }

        CallFuncGameAction delayAction = new CallFuncGameAction(() => SetupCurrentUnitUI(e), 0f);
        delayAction.alwaysLast = true;
        _logicProcessor.AddGameAction(delayAction);
    }

    private void SetCurrentUnit(int unitId)
    {
        _currentUnit = FindUnit(unitId);
        if (_currentUnit == null)
        {
            Debug.LogError("OnUnitTurn: unit with id=" + unitId + " not found");
            return;
        }

        _firstUnitTurnArrived = true;

        _currentUnit.SetIsCurrentUnit(true);
        CenterCameraOnObject(_currentUnit.gameObject, (!ServerRequest.isPvp || IsGameFromSave()) && _isMissionStarting, true, false, ServerRequest.isPvp);
        if (ServerRequest.isPvp && _cameraMovement != null)
        {
            _cameraMovement.SetLockInput(false);
        }

        if (_currentUnit.team != _team || _currentUnit.IsControllerByAi())
        {
            if (!_level.IsHuman(_currentUnit.team) || _currentUnit.IsControllerByAi())
            {
                _brain.SetUnit(_currentUnit.GetServerUnit());
                _isAiTurn = true;
            }
        }
        else
        {
            if (gameUi != null)
            {
                gameUi.SetUnit(_currentUnit);
            }

            _waitingForTurn = false;
            _cardIndex = -1;
            if (_cameraMovement != null)
            {
                _cameraMovement.SetLockInput(false);
            }
        }
    }

    private void SetupCurrentUnitUI(UnitTurnEvent e)
    {
        if (_currentUnit == null || _currentUnit.id != e.unitId)
        {
            return;
        }

        if (_missionEnded)
        {
            return;
        }

        if (gameUi != null)
        {
            gameUi.SetControlsVisible(true);
            gameUi.CardsAdded(e.cardsDrawed.Length);
        }
        ServerRequest.PlayerReadyForTurn();
    }

    private void OnUnitSpawn(SpawnedUnitEvent e)
    {
        Unit unit = SingletonOneScene<UnitsManager>.Instance().GetUnit(e.unitDataId);
        ServerUnit serverUnit = _level.OnSpawnUnit(_currentUnit.GetServerUnit(), e.unitId, e.unitDataId,
            e.cellI, e.cellJ, e.deckId, e.unitLevel, e.team, (ServerUnit.Direction)e.direction, unit);

        if (unit == null)
        {
            throw new Exception("Can't spawn unit for " + e);
        }

        unit.SetUnit(serverUnit);
        UnitHUD hud = unit.GetHUD();
        if (hud != null)
        {
            hud.UpdateCards();
        }
        UnitCreated(unit);
        if (unit.GetAnimation() != null)
        {
            unit.GetAnimation().Spawn();
        }
    }

    private void UnitCreated(Unit unit)
    {
        _units.Add(unit);
        ServerUnit serverUnit = unit.GetServerUnit();

        if (serverUnit.IsMine() && !IsOurTeam(serverUnit.team))
        {
            unit.gameObject.SetActive(false);
        }

        if (ServerRequest.isPvp && unit.IsMainHero() && !IsOurTeam(serverUnit.team))
        {
            unit.EnableEnemyHead(true);
        }

        if (ServerRequest.isPvp && unit.IsEnemy() && unit.IsMainHero())
        {
            unit.SetMainTargetEffect(SingletonOneScene<EffectsManager>.Instance().CreateAndParentMainTargetEffect(unit.gameObject));
        }
    }

    private void OnSpawn(SpawnEvent e)
    {
        Spawner spawner = _spawners[e.spawnerId];

        Unit unit = spawner.Spawn(e.unitIndex, e.cellIndex);

        bool needLoadForAi = spawner.team != _team && ServerRequest.opponentData != null;

        AccountData.ArmorType armor = needLoadForAi ? ServerRequest.opponentData.selectedArmor : ServerRequest.account.selectedArmor;
        IEnumerable<int> upgrades = needLoadForAi ? ServerRequest.opponentData.upgrades : ServerRequest.account.upgrades;
        ServerUnit serverUnit = _level.OnSpawnUnit(e.unitId, e.spawnerId, e.cellIndex,
            e.unitIndex, e.deckId, e.unitLevel, unit, armor, upgrades);

        if (unit == null)
        {
            throw new Exception("Can't spawn unit for " + e);
        }

        unit.SetUnit(serverUnit);
        UnitHUD hud = unit.GetHUD();
        if (hud != null)
        {
            hud.UpdateCards();
        }
        UnitCreated(unit);

        if (spawner.spawnPlayer && spawner.team == _team && !_cameraWasRotatedBySpawner && spawner.HasCameraRotation() && _cameraMovement != null)
        {
            _cameraMovement.Rotate(spawner.GetCameraRotationAngle(), false, true);
            _cameraWasRotatedBySpawner = true;
        }
    }

    private void OnCardUsed(CardUsedEvent e)
    {
        Unit user = _units.Find(u => u.id == e.unitId);
        if (user == null)
        {
            Debug.LogError("Can't find card user unit with id=" + e.unitId);
            return;
        }

        CardData card = CardsDB.Get(e.cardId);

        if (e.cardIndex == -1)
        {
            user.AddEffort(card.effort);
        }
        else
        {
            user.CardUsed(e.cardIndex, e.action);
        }
        _logicProcessor.Add(e);
        if (user.GetServerUnit() != null)
        {
            user.GetServerUnit().SendUnitUseCard(card.id, e.action);
        }
        else
        {
            Log.Error("Server unit is null!");
        }
    }

    private void OnRemoveStatus(RemoveStatusEvent e)
    {
        Unit unit = _units.Find(u => u.id == e.unitId);
        if (unit == null)
        {
            Debug.LogError("Can't find card user unit with id=" + e.unitId);
            return;
        }

        unit.RemoveStatus(e.statusId);
    }

    private void OnGameEnded(GameEndedEvent e)
    {
        _winnerTeam = e.winnerTeamId;
        _missionEnded = true;
        ServerRequest.DeleteSavedGame();
    }

    public Unit GetCurrentUnit()
    {
        return _currentUnit;
    }

    private void OnEndTurn()
    {
        if (_currentUnit != null)
        {
            _currentUnit.EndTurn();
        }
        _isAiTurn = false;
        _waitingForTurn = true;
        gameUi.StopTimer();
        SetUnitControlsVisible(false);
        
        if (_cameraMovement != null)
        {
            _cameraMovement.SetLockInput(true);
        }
    }

    #endregion

    #region server

    #region IGameEventsListener

    public void OnGameEvent(GameEvent e)
    {
        switch (e.id)
        {
            case GameEventType.MissionStart:
                _isMissionStarting = true;
                _isMissionStarted = true;
                break;

            case GameEventType.UnitActionPointsAdded:
                int actionPointsAdded = ((GameEventWithValue) e).value;
                gameUi.UnitRecievedActionPoints(actionPointsAdded);
                break;

            default:
                _logicProcessor.OnGameEvent(e);
                break;
        }
    }

    #endregion

    public void DropCards(int[] cardsToDrop)
    {
        _currentUnit.DropCards(cardsToDrop);
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitHandChangedCheckErrors(_currentUnit, "GameLogic:DropCards:DropCards");
        ServerRequest.DropCards(cardsToDrop);
    }

    #region photon

    public void OnPhotonStateChanged(PhotonClientState state)
    {
        // do nothing
    }

    public void VisitTriggers(ServerUnit unit, SelroVan.GameData.CellData cell, bool isLastStep = false)
    {
        _level.VisitTriggers(unit, cell, isLastStep);
    }

    public bool VisitCell(ServerUnit unit, SelroVan.GameData.CellData cell, bool isLastStep = false)
    {
        return _level.VisitCell(unit, cell, isLastStep);
    }

    #endregion

    #endregion

    /// <summary>
    /// Check and play battle theme based on unit aggro (battle theme has higher priority)
    /// </summary>
    public void CheckBattleTheme()
    {
        if (SingletonOneScene<SoundManager>.Instance() == null || _brain == null || _gameFinished)
        {
            return;
        }

        bool hasAggroedEnemies = _units.FindIndex(unit => unit.IsEnemy() && !unit.IsDead() && _level.IsUnitAggred(unit.GetServerUnit())) != -1;
        if (hasAggroedEnemies)
        {
            SingletonOneScene<SoundManager>.Instance().PlayBattleTheme();
        }
        else
        {
            SingletonOneScene<SoundManager>.Instance().PlayAmbient();
        }
    }

    protected override void OnDestroy()
    {
        ConnectionLogic.SetPhotonListener(null);
    }

    void CheckLevelData()
    {
#if UNITY_EDITOR
        SelroVan.GameData.CellData[,] cellDatas = _level.map.cellData;
        CellMap cellMap = Map();

        if (cellMap.cellNumX != _level.map.width || cellMap.cellNumZ != _level.map.height)
        {
            throw new Exception("Editor Map: (" + cellMap.cellNumX + ", " + cellMap.cellNumZ + "), Server Map: ("
                                + _level.map.width + ", " + _level.map.height + ")");
        }

        for (int i = 0; i < _level.map.width; i++)
        {
            for (int j = 0; j < _level.map.height; j++)
            {
                CellData.Type cellType = cellMap.GetCell(i, j).cellType;
                if (cellType == (CellData.Type) cellDatas[i, j].type)
                {
                    continue;
                }

                throw new Exception("Editor cell type(" + cellType + ") not equal server cell type(" +
                                    cellDatas[i, j].type + ")");
            }
        }
#endif
    }
}
