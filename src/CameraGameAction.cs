using UnityEngine;

/// <summary>
/// Камерное действие. <br/>
/// Возможные действия: <br/>
/// - перемещение камеры в точку
/// - перемещение камерой по кастомному трэку
/// </summary>
public class CameraGameAction : AbstractGameAction
{
    /// <summary>
    /// Состояния действия
    /// </summary>
    private enum State {
        /// <summary>
        /// None ends the action on its next update. The constructor leaves the state at None when
        /// no camera movement is found, so the action then finishes at once without moving
        /// anything.
        /// </summary>
        None, 
        Prepare,
        WaitEnd,
        WaitRestore
    };

    /// <summary>
    /// Тип действия
    /// </summary>
    private enum Type {
        /** Перемещение камеры в точку */
        MoveToPosition, 
        /** Перемещение камерой по кастомному трэку */
        PlayTrack
    };

    /** Камера */
    private CameraMovement _cameraMovement;
    /** Тип действия */
    private Type _type;
    /** Позиция, в которую необходимо переместится (если действие типа MoveToPosition) */
    private Vector3 _position;
    /** Transform для камеры, по которой необходимо переместится (если действие типа PlayTrack) */
	private Transform _transform;
    /** ИД сохранённого трэка, по которому необходимо переместится (если действие типа PlayTrack) */
    private int _trackId;
    /** Флаг необходимости скрыть UI в процесе выполнения камерного перемещения */
    private bool _hideUI;
    /** Флаг необходимости скрыть панели статов юнитов в процесе выполнения камерного перемещения */
    private bool _hideStats;
    /** Состояние действия */
    private State _state;
    /** Флаг необходимости проигрывания эффекта действия игрока после камерного перемещения */
    private bool _playTurnEffect;

    /// <summary>
    /// Конструктор
    /// </summary>
    private CameraGameAction(Type type, bool playTurnEffect = false)
    {
        _cameraMovement = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
        _type = type;
        _playTurnEffect = playTurnEffect;
        // The action starts in Prepare only when a camera movement exists. Otherwise the state
        // keeps its default value, None.
        if(_cameraMovement != null)
        {
            _state = State.Prepare;
        }
    }

    /// <summary>
    /// Конструктор
    /// <param name="obj">GameObject, в позицию которого нужно переместить камеру</param> 
    /// </summary>
    public CameraGameAction(GameObject obj, bool playTurnEffect = false) : this(Type.MoveToPosition, playTurnEffect)
    {
        // The position is captured at construction, so later movement of obj is not followed.
        _position = obj.transform.position;
    }

    /// <summary>
    /// Конструктор
    /// <param name="position">Позиция, в которую нужно переместить камеру</param> 
    /// </summary>
    public CameraGameAction(Vector3 position) : this(Type.MoveToPosition)
    {
        _position = position;
    }

    /// <summary>
    /// Конструктор
    /// <param name="transform">Вейпоинт, по которому перемещается камера</param>
    /// <param name="trackId">ИД сохраннёного трека, по которому необходимо переместить камеру</param> 
    /// </summary>
    public CameraGameAction(Transform transform, int trackId) : this(Type.PlayTrack)
    {
        _transform = transform;
        _trackId = trackId;
    }

    /// <summary>
    /// Задаёт признак необходимости скрытия UI на время кинематографичного перемещения
    /// </summary>
    public void SetHideUI(bool val)
    {
        _hideUI = val;
    }

    /// <summary>
    /// Задаёт признак необходимости скрытия панелей статов юнитов на время кинематографичного перемещения
    /// </summary>
    public void SetHideStats(bool val)
    {
        _hideStats = val;
    }

    /// <summary>
    /// States run in the order Prepare, WaitEnd, then WaitRestore for tracks only, then None. Each
    /// step takes at least one update, so even an instant move lasts several frames.
    /// </summary>
    protected override bool OnUpdate()
    {
        bool run = true;
        switch (_state)
        {
            case State.None:
                run = false;
                break;

            case State.Prepare:
                Prepare();
                break;

            case State.WaitEnd:
                // Prepare only starts the move. Its completion is detected by polling IsMove on
                // later updates.
                if(!_cameraMovement.IsMove())
                {
                    if(_type == Type.PlayTrack)
                    {
                        // After a track the camera is returned with RestoreTransform. The action
                        // also waits for that move before finishing.
                        _cameraMovement.RestoreTransform(true);
                        _state = State.WaitRestore;
                    } 
                    else
                    {
                        Finish();
                        run = false;
                    }
                }
                break;

            case State.WaitRestore:
                if(!_cameraMovement.IsMove())
                {
                    Finish();
                    run = false;
                }             
                break;
        }

        return run;
    }

    /// <summary>
    /// Подготовка действия
    /// </summary>
    private void Prepare()
    {
        switch (_type)
        {
            case Type.MoveToPosition:
                _cameraMovement.MoveTo(_position, false, true);
                break;

            case Type.PlayTrack:
                // The track is played over a one-element waypoint array built from _transform.
                _cameraMovement.StartTrackMove(new Transform[] { _transform }, _trackId);
                break;
        }

        if (_hideUI)
        {
            // _hideUI is overwritten with the result of the call. Finish shows the controls again
            // only if this call returned true.
            _hideUI = SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
        }

        if (_hideStats)
        {
            SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(false);
        }

        // Set after the move has started, so the next update polls its completion.
        _state = State.WaitEnd;
    }

    /// <summary>
    /// Завершение действия
    /// </summary>
    private void Finish()
    {
        // The state is reset first, so any further update ends the action.
        _state = State.None;

        // The turn effect is shown only when both the game UI and the current unit exist.
        // Otherwise it is skipped.
        if (_playTurnEffect
            && SingletonOneScene<GameLogic>.Instance().gameUi != null
            && SingletonOneScene<GameLogic>.Instance().GetCurrentUnit() != null)
        {
            SingletonOneScene<GameLogic>.Instance().gameUi.ShowPopupTeamTurnFx(SingletonOneScene<GameLogic>.Instance().GetCurrentUnit().team);
        }

        if(_hideUI)
        {
            SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(true, false);
        }

        if(_hideStats)
        {
            SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(true);
        }
    }
}
