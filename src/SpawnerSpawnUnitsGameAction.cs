/*
 * Replays a batch of spawn events through the game logic. It then shows the new units with a
 * ShowUnitsController if the spawner view asks for a camera track or a spawn animation. OnUpdate
 * runs a small state machine: Spawn runs once and moves to None or UpdateSpawnCamera, and
 * UpdateSpawnCamera keeps unit stats hidden until the controller returns false. The action is
 * marked passable.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;

/// <summary>
/// Действие, вызывающее спавн юнитов.<br/>
/// Дополнительно может воспроизводить камерное движение
/// </summary>
public class SpawnerSpawnUnitsGameAction : AbstractGameAction
{
    /// <summary>
    /// Состояние
    /// </summary>
    private enum State { None, Spawn, UpdateSpawnCamera}
    /// <summary>
    /// События спавна
    /// </summary>
    private List<SpawnEvent> _spawnEvents;
    /// <summary>
    /// Текущее состояние
    /// </summary>
    private State _state;
    /// <summary>
    /// Контроллер показа юнита.<br/>
    /// Инициализирует кинематографичное камерное перемещение и показ спавнящихся юнитов подряд
    /// </summary>
    private ShowUnitsController _showUnitsController;

    /// <summary>
    /// Конструктор
    /// </summary>
    public SpawnerSpawnUnitsGameAction(List<SpawnEvent> spawnEvents)
    {
        _spawnEvents = spawnEvents;
        // A null or empty list leaves the state at its default None, so the first update returns
        // false and nothing is spawned.
        if (_spawnEvents != null && _spawnEvents.Count > 0)
        {
            _state = State.Spawn;
        }
        SetPassable(true);
    }

    /// <summary>
    /// Обновление
    /// </summary>
    protected override bool OnUpdate()
    {
        bool run = true;
        switch (_state)
        {
            case State.None:
                run = false;
                break;

            case State.Spawn:
                // run stays true here, so a spawn with no show still ends one update later, when
                // the state is None.
                SpawnUnits();
                break;

            case State.UpdateSpawnCamera:
                run = _showUnitsController.Update();
                if (!run)
                {
                    // Restores the unit stats that SpawnUnits hid when the show started.
                    SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(true);
                    _state = State.None;
                }
                break;
        }

        return run;
    }

    /// <summary>
    /// Спавн юнитов
    /// </summary>
    private void SpawnUnits()
    {
        List<int> unitsIds = new List<int>();
        LevelData level = SingletonOneScene<GameLogic>.Instance().GetLevel();
        // Only the first event's spawner is looked up, so its view flags decide the show for the
        // whole batch.
        SpawnerData spawner = level.spawners[_spawnEvents[0].spawnerId];
        Spawner spawnerView = SingletonOneScene<GameLogic>.Instance().FindSpawner(spawner.questObjectId);

        foreach (SpawnEvent spawnEvent in _spawnEvents)
        {
            SingletonOneScene<GameLogic>.Instance().OnServerEvent(spawnEvent, true);
            unitsIds.Add(spawnEvent.unitId);
        }

        // Set before the check so the action finishes unless the spawner view requests a track or
        // an animation.
        _state = State.None;

        if((spawnerView.playTrackOnSpawn || spawnerView.playSpawnAnimation))
        {
            _showUnitsController = new ShowUnitsController();
            _showUnitsController.Init(unitsIds, spawnerView.playTrackOnSpawn, spawnerView.playSpawnAnimation);
            SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(false);
            _state = State.UpdateSpawnCamera;
        }
    }
}
