/*
 * Runs one tutorial step through a fixed lifecycle. TryStart starts it at most once, when
 * NeedStartTutorial holds, and calls OnPrepare. Process calls OnProcess and ends the step once
 * NeedEndTutorial holds. End runs once, hiding the hint and highlight before OnEnd. Init must be
 * called with the owner first: the start check fails without one, and the message helpers read the
 * owner's hint window. The base NeedEndTutorial returns true, so a step that does not override it
 * ends on its first Process.
 */
using System;
using System.Collections.Generic;
using SelroVan;
using SelroVan.GameData;
using UnityEngine;

/// <summary>
/// One step of a TutorialManager sequence: starts when NeedStartTutorial holds, then OnProcess runs
/// each frame until NeedEndTutorial.
/// </summary>
public abstract class AbstractTutorial : MonoBehaviour
{
	public string[] messages;
	public Vector3 messageOffset;
	public GameObject highlight;

	protected TutorialManager _owner;

	public bool IsStarted { get; private set; }
	public bool IsEnded { get; private set; }

	public void Init(TutorialManager owner)
	{
		_owner = owner;
	}

	public bool TryStart()
	{
		if (IsStarted || !NeedStartTutorial())
			return false;
		IsStarted = true;
		OnPrepare();
		return true;
	}

	public void Process()
	{
		if (!IsStarted || IsEnded)
			return;
		OnProcess();
		if (!IsEnded && NeedEndTutorial())
			End();
	}

	public void End()
	{
		if (IsEnded)
			return;
		IsEnded = true;
		HideCurrentMessage();
		if (highlight != null)
			highlight.SetActive(false);
		OnEnd();
	}

	// In a battle a tutorial starts only while the player has the controls, so EffortTutorial re-arms between turns.
	protected virtual bool NeedStartTutorial()
	{
		// Outside a battle (no GameLogic), the step needs only an owner, not being ended, and a
		// loaded account.
		return _owner != null && !IsEnded && ServerRequest.account != null && (!GameLogic.IsExists() || PlayerHasControls());
	}

	private static bool PlayerHasControls()
	{
		var game = GameLogic.Instance();
		return game.gameUi != null && game.gameUi.IsUnitControlsVisible() && !game.LogicProcessorIsWorking();
	}

	protected virtual void OnPrepare() { }
	protected virtual void OnProcess() { }
	protected virtual bool NeedEndTutorial() { return true; }
	protected virtual void OnEnd() { }

	protected void ShowMessage(int index)
	{
		var hint = _owner.GetHintWindow();
		if (hint == null)
			return;
		// An index outside messages, or no messages at all, gives null, which HintUI.SetText shows
		// as an empty text.
		hint.SetText(messages != null && index >= 0 && index < messages.Length ? messages[index] : null);
		// Each new message hides the close collider; EnableMessageCollider shows it again and
		// ignores its index.
		hint.closeCollider.gameObject.SetActive(false);
		hint.SetEnabled(true);
	}

	protected void EnableMessageCollider(int index)
	{
		var hint = _owner.GetHintWindow();
		if (hint != null)
			hint.closeCollider.gameObject.SetActive(true);
	}

	protected void HideCurrentMessage()
	{
		var hint = _owner != null ? _owner.GetHintWindow() : null;
		if (hint != null)
			hint.SetEnabled(false);
	}

	protected GameObject GetButtonGameObject(GameObject button)
	{
		var collider = button.GetComponentInChildren<Collider>();
		// The highlight goes on the first child collider if there is one, else on the button
		// itself.
		var target = collider != null ? collider.gameObject : button;
		SetHighlightPosition(target.transform.position);
		return target;
	}

	protected void SetHighlightPosition(Vector3 position)
	{
		if (highlight == null)
			return;
		highlight.transform.position = position;
		highlight.SetActive(true);
	}

	protected void SetMessagePositionWithOffsetFromHighlight(Vector3 position)
	{
		var hint = _owner.GetHintWindow();
		if (hint != null)
			hint.transform.position = position + messageOffset;
	}

	// The current unit's first weapon that hits an aggroed foe from its cell, facing its way or, with anyDirection, any way.
	protected bool CanAttackSomeone(List<CardData> weapons, bool anyDirection, out CardData weapon, out ServerUnit target)
	{
		var unit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit().GetServerUnit();
		var level = unit.GetLevelData();
		var directions = anyDirection ? (ServerUnit.Direction[])Enum.GetValues(typeof(ServerUnit.Direction)) : new[] { unit.direction };
		foreach (var card in weapons)
			foreach (ServerUnit foe in level.units)
			{
				if (foe.team == unit.team || !foe.IsMovable() || !level.IsUnitAggred(foe))
					continue;
				foreach (var direction in directions)
				{
					// The cell is re-read for each direction because CanAttack takes it by ref and
					// may change it.
					CellData cell = foe.GetCell();
					if (GameUtils.CanAttack(unit, unit.GetCell(), foe, card, direction, ref cell))
					{
						weapon = card;
						target = foe;
						return true;
					}
				}
			}
		weapon = null;
		target = null;
		return false;
	}
}
