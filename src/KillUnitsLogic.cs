using System.Collections.Generic;
using SelroVan;
using SelroVan.Events;

/// <summary>
/// Логика смертей юнитов
/// </summary>
public class KillUnitsLogic : AbstractLogic {
    /** Необходимо ли вернуть указатель камеры воизначальное положение после убийства юнитов */
    public bool needRestoreCameraPosition;

    /// <summary>
    /// States advance in declaration order, from GoToUnit through RestoreCamera. None is only the
    /// value before Prepare.
    /// </summary>
    public enum State { None, GoToUnit, KillUnits, WaitEndAllAnimations, RestoreCamera };

    State _state=State.None;
    /// <summary>
    /// Юниты, которых нужно убить
    /// </summary>
    List<Unit> _units = new List<Unit>();
    /// <summary>
    /// Юниты, которым пришло сообщение о нанесении урона
    /// </summary>
    List<Unit> _damagedUnits = new List<Unit>();
    /** ИД оружия, которым был причинен урон */
    int _weaponId = -1;
    /// <summary>
    ///  Флаг, показывающий, что приняли хоть одно сообщение с сервера
    /// </summary>
    bool _confirmed;
 
    /// <summary>
    /// Не используется
    /// </summary>
    public override void Prepare(Unit unit, SelroVan.GameData.CardData card, int cardIndex, bool isMainLogic)
    {
        throw new System.Exception("You should use Prepare(KillUnitsEvent e, bool isMainLogic) method!");
    }

    /// <summary>
    /// Не используется
    /// </summary>
    public override void Prepare(CardUsedEvent e, bool isMainLogic)
    {
        throw new System.Exception("You should use Prepare(KillUnitsEvent e, bool isMainLogic) method!");
    }

    /// <summary>
    /// Загрузка данных. Считываются из сервеного ивента.
    /// Также, если это главная логика испольнители на клиенте, то инициализируется камера для наведения на юнита.
    /// <param name="e">Серверных ивент убийства юнитов</param>
    /// <param name="isMainLogic">Признак, что текущий игрок является владельцем логики</param>>
    /// </summary>
    public void Prepare(KillUnitsEvent e, bool isMainLogic)
    {
        if(e == null)
        {
            // A null event finishes the logic at once, and the base Prepare is not run.
            _isEnd = true;
            return;
        }

        base.Prepare(null, null, -1, true);

        foreach(int unitId in e.unitIds)
        {
            _units.Add(SingletonOneScene<GameLogic>.Instance().FindUnit(unitId)); 
        }

        // The camera target is the first non-enemy movable unit. Otherwise it is the last movable
        // unit, otherwise the first unit. For the list enemy-movable A, ally-immobile B,
        // ally-movable C, the target is C.
        if(_units.Count > 0)
        {
            _unit = _units[0];
            foreach(Unit unit in _units)
            {
                if(!unit.IsEnemy() && unit.IsMovable())
                {
                    _unit = unit;
                    break;
                }
                else if(unit.IsMovable())
                {
                    _unit = unit;
                }
            }
        }

        _prepareFromServerEvent = true;
        _isMainLogic = isMainLogic;

        // An empty unit list ends the logic at once.
        _isEnd = _units.Count == 0;
        // The logic waits until at least one Death or TakeDamage event arrives.
        _confirmed = false;

        _state = State.GoToUnit;
    }

    /// <summary>  
    /// Задаёт ИД оружия для передачи в аниматор.<br/>
    /// Если был нанесён урон не атакой и им был убит юнит, то в аниматоре определяется анимация смерти.<br/>
    /// Если пользователю передано заданное оружие-кровь, то переключение аниматора происходит в состояние DeathByBlood.<br/>
    /// Иначе - в состояние DeathByParticles
    /// </summary>
    public void SetDamageWeaponId(int weaponId)
    {
        _weaponId = weaponId;
    }
    
    /** @see AbstractLogic::Clear */
    public override void Clear()
    {
        base.Clear();
        SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(true);
        if(IsMainLogic())
        {
            SetUnitsStatsVisible(true, false);
        }
    }

    public override void Update()
    {
        if (IsEnd())
        {
            return;
        }

        // While the main logic's camera is moving, the state machine pauses, so killing starts
        // only after the camera reaches the unit.
        if (IsMainLogic() && IsCameraMoveToPosition())
			return;

        switch (_state)
        {
            case State.GoToUnit:    // Перевод камеры на юнита

                if(IsMainLogic())
                {
                    MoveCameraToPosition(_unit.gameObject.transform.position);
                    // Controls, stats and input are changed only for the main logic. Input is
                    // unlocked again in RestoreCamera, and stats are shown again in Clear.
                    SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
                    SetUnitsStatsVisible(false, false);
                    SetLockInput(true);
                }

                // Highlights are hidden for every logic and are shown again in Clear.
                SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(false);
                _state = State.KillUnits;

                break;
            case State.KillUnits:   // Анимация смерти юнита
                // The weapon is fetched once for all units. _weaponId stays -1 unless
                // SetDamageWeaponId was called.
                Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(_weaponId);

                foreach(Unit unit in _units)
                {
                    ServerUnit serverUnit = unit.GetServerUnit();

                    Unit currentUnit = SingletonOneScene<GameLogic>.Instance().FindUnit(serverUnit.id);
                    if(currentUnit != null && currentUnit.GetAnimation() != null)
                    {
                        // The weapon is set before Kill, which starts the death animation, so the
                        // animator sees it when choosing the death state.
                        currentUnit.GetAnimation().SetDamageWeapon(weapon); 
                    }
                    
                    serverUnit.Kill(serverUnit); //здесь происходит вызов анимации смерти

                    if(currentUnit != null && currentUnit.GetHealth() != null)
                    {
                        currentUnit.GetHealth().ClearDamageQueue();
                    }

                    if (!serverUnit.IsMainHero())
                    {
                        // The main hero keeps its cell, and every other killed unit is removed
                        // from its cell.
                        serverUnit.SetCell(null);
                    }
                }

                _state = State.WaitEndAllAnimations;

                break;
            case State.WaitEndAllAnimations: 
                // Units whose animation is gone or no longer taking damage or dying are dropped.
                // The index steps back after RemoveAt so the next unit is not skipped.
                for (int i = 0; i < _damagedUnits.Count; i++)
                {
                    Unit damagedUnit = _damagedUnits[i];
                    UnitAnimation animation = damagedUnit.GetAnimation();
                    if (animation == null || (!animation.IsTakeDamage() && !animation.IsDeath()))
                    {
                        _damagedUnits.RemoveAt(i);
                        i--;
                    }
                }

                // At least one Death or TakeDamage event is required. The camera is sent back only
                // when needRestoreCameraPosition is set.
                if (_confirmed && _damagedUnits.Count == 0)
                {
                    if (IsMainLogic() && needRestoreCameraPosition)
                    {
                        RevertCameraToStartPosition();
                    }
                     
                    _state = State.RestoreCamera;
                }
			break;
            case State.RestoreCamera:   // Камера возвращаетяс на начальную позицию

                // Input is unlocked and the logic ends only when a camera movement exists and is
                // no longer moving.
                if (_cameraMovement != null && !_cameraMovement.IsMove())
                {
                    SetLockInput(false);
                    _isEnd = true;
                }

                break;
        }
    }

	public override void OnEvent(GameLogic.Events eventId, object args) 
	{
		switch (eventId)
		{  		
			case GameLogic.Events.Death:
                _confirmed = true;
            break;
			case GameLogic.Events.TakeDamage:
	            Unit unit = (Unit)args;
                _confirmed = true;

                // Only the main logic tracks damaged units, and each unit only once. For other
                // logic the wait depends only on confirmation.
                if (_isMainLogic && unit != null && !_damagedUnits.Contains(unit))
                {
                    _damagedUnits.Add(unit);
                }
                break;
		}
	}


	public override bool CanBeCanceled()
	{
		// A kill sequence cannot be cancelled once started.
		return false;
	}

	public override void OnServerResponse (SelroVan.Operations.AbstractResponse response)
	{
	}

    public override void OnServerEvent(AbstractEvent e)
    {
    }
}
