/*
 * Gathers the distinct units on the valid cells, then shows the range and target icons on the
 * first Update. Targets are picked from icon presses or clicks, but only units in that list count.
 * A first pick highlights the unit's cell and moves the icon selection. Picking the same unit
 * again confirms it, and Update then returns false so the selection ends. Clear removes the
 * highlights and icons and resets the pick state.
 */
using System.Collections.Generic;

/// <summary>
/// Picks a target unit among those in range, by the target icons of GameUI or by a click on the
/// unit; picking the same unit again confirms it.
/// </summary>
public class UnitSelectLogic : SelectLogic
{
	private List<Unit> _targets = new List<Unit>();
	private Unit _selected;
	private bool _confirmed;
	private bool _shown;

	protected override void OnPrepaired()
	{
		SetRangeMaterial(Cell.Materials.TargetNormal);
		_targets.Clear();
		foreach (Cell cell in _validCells)
		{
			Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(cell);
			// A unit covering several valid cells is listed once, so icon indices match list
			// positions.
			if (unit != null && !_targets.Contains(unit))
				_targets.Add(unit);
		}
	}

	public void UnitSelected(int index)
	{
		// An index out of range becomes null, which Select ignores.
		Select(index >= 0 && index < _targets.Count ? _targets[index] : null);
	}

	private void Select(Unit unit)
	{
		if (unit == null || !_targets.Contains(unit))
			return;
		if (unit == _selected)
		{
			_confirmed = true;
			return;
		}
		if (_selected != null)
			ShowSelected(_selected.cell, false);
		_selected = unit;
		ShowSelected(unit.cell, true);
		GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
		if (gameUi != null && gameUi.targetsIcons != null)
			gameUi.TargetSelected(_targets.IndexOf(unit));
	}

	public override bool Update()
	{
		if (!_shown)
		{
			_shown = true;
			ShowRange(true);
			SetTargetsUI(_targets.ToArray());
		}
		if (SingletonOneScene<InputManager>.Instance().IsClicked())
			Select(SingletonOneScene<GameLogic>.Instance().GetUnitUnderCursor());
		return !_confirmed;
	}

	public override Cell GetTarget()
	{
		return _selected == null ? null : _selected.cell;
	}

	public override void Clear()
	{
		if (_selected != null)
			ShowSelected(_selected.cell, false);
		ShowRange(false);
		// The icons are reset only if they were shown.
		if (_shown)
			SetTargetsUI(new Unit[0]);
		_selected = null;
		_confirmed = false;
		_shown = false;
	}

	private void SetTargetsUI(Unit[] targets)
	{
		GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
		if (gameUi != null && gameUi.targetsIcons != null)
			gameUi.SetTargets(targets, this);
	}
}
