/*
 * Runs one card use as a state machine driven by Update. A local use picks a target (a self card
 * takes the user's own cell) and waits for the server's UseCard response. A use announced by the
 * server goes straight to the attack. The attack starts the weapon, turn and attack animation and
 * hands the targets to UseEffectsController, whose hit callback applies the server's
 * UseCardProcessor once. After that, the logic waits for the animations or a time cap before
 * marking itself finished, and Clear releases the selection, effects, weapon and quick-time event.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;
using SelroVan.Utils;

/// <summary>
/// Use or attack with a card: pick the target, send UseCard, then play the attack and apply the
/// card's effect to the client level on the hit (or after a pause when no hit event comes). A
/// weapon card used with usable rage first runs the quick-time event, whose result goes with
/// UseCard.
/// </summary>
public class UseLogic : AbstractLogic, QuickTimeEventManager.IListener
{
	private const float HIT_WAIT_TIME = 1.5f;
	private const float MAX_ANIMATION_TIME = 3f;

	private enum State { SelectTarget, Qte, WaitingConfirm, Attack, WaitingAnimationFinish }

	private State _state;
	private SelectLogic _select;
	private Cell _target;
	private UseCardProcessor _processor;
	private UseEffectsController _effects = new UseEffectsController();
	private List<Unit> _targets = new List<Unit>();
	private bool _applied;
	private bool _weaponUsed;
	private QuickTimeEventManager _qte;
	private float _timer;

	public override void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
	{
		base.Prepare(unit, card, cardIndex, isMainLogic);
		// A logic that base.Prepare already ended, or that lacks a unit or card, ends at once, and
		// Update then does nothing.
		if (IsEnd() || unit == null || card == null)
		{
			_isEnd = true;
			return;
		}
		// A server-announced use stops here, because Prepare(CardUsedEvent) sets the target and
		// starts the attack itself.
		if (_prepareFromServerEvent)
			return;
		if (card.selectionType == CardData.SelectionType.Self)
		{
			_target = unit.cell;
			SendUse();
			return;
		}
		_select = SelectLogicFactory.Create(card.selectionType);
		_select.Init(unit);
		_select.PrepareCellMaterials(Cell.Materials.TargetNormal, Cell.Materials.TargetSelected, Cell.Materials.TargetNormal, Cell.Materials.None);
		_select.PrepareShowRange(card, card.range, true, false);
		_state = State.SelectTarget;
	}

	public override void Prepare(CardUsedEvent e, bool isMainLogic)
	{
		GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
		Unit unit = gameLogic.FindUnit(e.unitId);
		CardData card = CardsDB.Get(e.cardId);
		// This must be set before the call below, so that no target selection is created.
		_prepareFromServerEvent = true;
		Prepare(unit, card, e.cardIndex, isMainLogic);
		if (IsEnd())
			return;
		_target = gameLogic.Map() == null ? null : gameLogic.Map().GetCell(e.targetI, e.targetJ);
		AddUsedCard(card, e.cardIndex == -1, !gameLogic.IsOurTeam(unit.team), true);
		// A QTE use spent the unit's rage on the server.
		if (e.qtePercent != -1)
			unit.ResetRage();
		StartAttack(e.useCardProcessor);
	}

	private void SendUse()
	{
		if (_select != null)
			_select.Clear();
		SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
		// StartQte is tried last, so it is only attempted for a weapon card whose unit can use
		// rage.
		if (_card.IsWeapon() && _unit.GetServerUnit().CanUseRage() && SingletonOneScene<QuickTimeEventManager>.Instance().StartQte())
		{
			_qte = SingletonOneScene<QuickTimeEventManager>.Instance();
			_qte.SetListener(this);
			ServerRequest.ReserveQteTime();
			_unit.ResetRage();
			_state = State.Qte;
			return;
		}
		_state = State.WaitingConfirm;
		ServerRequest.UseCard(_cardIndex, _target.i, _target.j);
	}

	public void OnQuickTimeEventEnd(float finalPercent)
	{
		// A late or repeated end is dropped, so UseCard is sent at most once. A finalPercent of
		// 87.6 is sent as 88.
		if (_state != State.Qte)
			return;
		_state = State.WaitingConfirm;
		ServerRequest.UseCard(_cardIndex, _target.i, _target.j, false, Mathf.RoundToInt(finalPercent));
	}

	private void StartAttack(UseCardProcessor processor)
	{
		_processor = processor;
		_state = State.Attack;
		if (_qte != null)
			_qte.Unpause();
		_timer = 0f;
		Unit targetUnit = _target == null ? null : SingletonOneScene<GameLogic>.Instance().FindUnit(_target);
		// A card aimed at the user's own cell leaves _targets empty, so the effects get that cell
		// instead.
		if (targetUnit != null && targetUnit != _unit)
			_targets.Add(targetUnit);

		if (_card.weapon != null && _unit.GetWeaponHolder() != null)
		{
			_unit.UseWeapon(_card);
			_weaponUsed = true;
		}
		if (_target != null && _target != _unit.cell && _unit.GetAnimation() != null)
			_unit.Rotate(_target.transform.position, true);
		if (_unit.GetAnimation() != null && _card.IsWeapon())
			_unit.GetAnimation().Attack();

		Weapon weapon = _unit.GetWeapon();
		UseEffectsController.Type type = weapon != null && weapon.bullets != null && weapon.bullets.Count > 0
			? UseEffectsController.Type.BulletsHit : UseEffectsController.Type.Hit;
		// With neither a target unit nor a cell, the effects are never initialised, and Apply
		// comes only from the timeout in Update.
		if (_targets.Count > 0)
			_effects.Init(type, _unit, _targets, Apply);
		else if (_target != null)
			_effects.Init(type, _unit, new List<Cell> { _target }, Apply);
	}

	private void Apply()
	{
		// Both the effects callback and Update's timeout reach here, and this guard makes the card
		// apply once.
		if (_applied)
			return;
		_applied = true;
		if (_processor == null)
			return;
		_processor.Setup(SingletonOneScene<GameLogic>.Instance().GetLevel());
		_processor.Use();
	}

	public override void Update()
	{
		if (IsEnd())
			return;
		switch (_state)
		{
			case State.SelectTarget:
				if (!_select.Update())
				{
					_target = _select.GetTarget();
					// If selection ends without a target, the state stays SelectTarget and the
					// selection keeps being updated.
					if (_target != null)
						SendUse();
				}
				break;
			case State.Attack:
				_effects.Update();
				_timer += Time.deltaTime;
				if (_applied || _timer > HIT_WAIT_TIME)
				{
					Apply();
					_state = State.WaitingAnimationFinish;
					// The timer restarts for the next state, so the caps add up: at most 1.5 s to
					// apply, then 3 s of animation.
					_timer = 0f;
				}
				break;
			case State.WaitingAnimationFinish:
				_effects.Update();
				_timer += Time.deltaTime;
				if (!IsAnimating() || _timer > MAX_ANIMATION_TIME)
					_isEnd = true;
				break;
		}
	}

	private bool IsAnimating()
	{
		UnitAnimation anim = _unit.GetAnimation();
		if (anim != null && anim.IsAttack())
			return true;
		foreach (Unit unit in _targets)
		{
			anim = unit.GetAnimation();
			// A dying target counts as animating until IsAfterDeath turns true, so the use waits
			// for the fall.
			if (anim != null && (anim.IsTakeDamage() || (anim.IsDeath() && !anim.IsAfterDeath())))
				return true;
		}
		return false;
	}

	public override void OnEvent(GameLogic.Events eventId, object args)
	{
		// Hit events go to the effects only once the attack has begun.
		if (_state == State.Attack || _state == State.WaitingAnimationFinish)
			_effects.OnHitEvent(eventId, args as Unit);
	}

	public override bool CanBeCanceled()
	{
		// Once UseCard has been sent or a QTE is running, a cancel request is refused.
		return _state == State.SelectTarget;
	}

	public override void Clear()
	{
		base.Clear();
		if (_select != null)
			_select.Clear();
		_effects.Clear();
		// Each UseWeapon from StartAttack is paired with one EndUseWeapon.
		if (_weaponUsed)
			_unit.EndUseWeapon();
		_weaponUsed = false;
		if (_qte != null)
		{
			// The listener is detached first, so an end arriving during teardown cannot send
			// UseCard.
			_qte.SetListener(null);
			_qte.Unpause();
			_qte.RestoreScreenEffects(false);
			_qte = null;
		}
	}

	public override void OnServerResponse(AbstractResponse response)
	{
		// Only a response that arrives while waiting is taken, so a duplicate cannot restart the
		// attack.
		if (response.code == OperationCodes.UseCard && _state == State.WaitingConfirm)
			StartAttack(((UseCardResponse)response).useCardProcessor);
	}

	public override void OnServerEvent(AbstractEvent e)
	{
	}
}
