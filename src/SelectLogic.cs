/*
 * Holds the picking unit and fills two cell lists per card: valid cells that can be targeted and,
 * for moves, extended cells within plain grid distance that the unit cannot reach. The order of
 * use is Init, PrepareShowRange, then ShowRange and ShowSelected, which paint with the materials
 * set by PrepareCellMaterials.
 */
using System.Collections.Generic;
using SelroVan;
using SelroVan.Areas;
using SelroVan.GameData;
using SelroVan.PathFind;

/// <summary>
/// Base of the target pickers: works out the cells in a card's range and paints them.
/// </summary>
public abstract class SelectLogic
{
	protected Unit _unit;
	protected CardData _card;
	protected bool _isAttack;
	protected List<Cell> _validCells = new List<Cell>();

	private List<Cell> _extendedCells = new List<Cell>();
	private Cell.Materials _rangeMaterial = Cell.Materials.MoveNormal;
	private Cell.Materials _selectedMaterial = Cell.Materials.MoveSelected;
	private Cell.Materials _extendedMaterial = Cell.Materials.MoveNormal;
	private Cell.Materials _hiddenMaterial = Cell.Materials.None;
	private bool _showExtendedRange;
	/// <summary>
	/// Tracks what is painted, so ShowRange repaints only on a change.
	/// </summary>
	private bool _rangeShown;

	public void Init(Unit unit)
	{
		_unit = unit;
		OnInit();
	}

	public void PrepareCellMaterials(Cell.Materials normal, Cell.Materials selected, Cell.Materials extended, Cell.Materials hidden)
	{
		_rangeMaterial = normal;
		_selectedMaterial = selected;
		_extendedMaterial = extended;
		_hiddenMaterial = hidden;
	}

	public void SetShowExtendedRange(bool show)
	{
		_showExtendedRange = show;
	}

	public void PrepareShowRange(CardData card, int range, bool isAttack, bool isJump)
	{
		_card = card;
		_isAttack = isAttack;
		_validCells.Clear();
		_extendedCells.Clear();
		GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
		CellMap map = gameLogic.Map();
		ServerUnit unit = _unit == null ? null : _unit.GetServerUnit();
		// Without a map, server unit, its cell or a card, both lists stay empty and OnPrepaired is
		// not called.
		if (map == null || unit == null || unit.GetCell() == null || card == null)
			return;

		LevelData level = gameLogic.GetLevel();
		CellData start = unit.GetCell();
		for (int i = 0; i < map.cellNumX; i++)
		{
			for (int j = 0; j < map.cellNumZ; j++)
			{
				Cell cell = map.GetCell(i, j);
				if (cell == null || cell.data == null)
					continue;
				bool valid = isAttack ? IsInAttackRange(level, unit, cell.data, range) : IsReachable(level, unit, start, cell.data, range, isJump);
				// An unreachable move cell within range by grid distance is kept as extended: from
				// (3, 3) with range 2, a blocked (4, 4) is extended and (5, 5), at distance 4, is
				// neither.
				if (valid)
					_validCells.Add(cell);
				else if (!isAttack && System.Math.Abs(i - start.i) + System.Math.Abs(j - start.j) <= range)
					_extendedCells.Add(cell);
			}
		}
		OnPrepaired();
	}

	private bool IsReachable(LevelData level, ServerUnit unit, CellData start, CellData target, int range, bool isJump)
	{
		// The unit's own cell is always valid; a cell held by another unit never is, and a jump
		// must also pass TraceNullAndJumpOver before the path cost is checked against range.
		if (target == start)
			return true;
		if (target.isBusy && target.occupant != unit)
			return false;
		if (isJump && !BulletTracer.TraceNullAndJumpOver(start.i, start.j, target.i, target.j, level.map.IsExistAndCanJumpOver))
			return false;
		CellPath path = PathFinder.FindPath(level, unit, start, target, isJump, range);
		return path != null && path.TotalCost <= range;
	}

	private bool IsInAttackRange(LevelData level, ServerUnit unit, CellData target, int range)
	{
		if (!_card.IsValidTarget(unit, target))
			return false;
		if (_card.NeedCheckShootable() && !BulletTracer.Trace(unit.GetCell().i, unit.GetCell().j, target.i, target.j, level.map.IsShootable))
			return false;
		Area area = AreaFactory.Create(_card.areaType);
		// The card's area is laid from each front cell in the unit's facing; the target counts if
		// any of them covers it.
		foreach (CellData front in unit.GetFrontCells())
		{
			area.Init(front.i, front.j, unit.direction, range);
			if (area.IsInside(target.i, target.j))
				return true;
		}
		return false;
	}

	protected void SetRangeMaterial(Cell.Materials material)
	{
		_rangeMaterial = material;
	}

	protected void ShowRange(bool show)
	{
		if (_rangeShown == show)
			return;
		_rangeShown = show;
		foreach (Cell c in _validCells)
			c.SetMaterial(show ? _rangeMaterial : _hiddenMaterial);
		if (_showExtendedRange)
			foreach (Cell c in _extendedCells)
				c.SetMaterial(show ? _extendedMaterial : _hiddenMaterial);
	}

	protected void ShowSelected(Cell cell, bool selected)
	{
		if (cell == null)
			return;
		// Deselecting restores the range material only for a shown valid cell; any other cell,
		// extended ones included, goes to the hidden material.
		if (selected)
			cell.SetMaterial(_selectedMaterial);
		else
			cell.SetMaterial(_rangeShown && _validCells.Contains(cell) ? _rangeMaterial : _hiddenMaterial);
	}

	protected virtual void OnInit()
	{
	}

	protected virtual void OnPrepaired()
	{
	}

	public abstract void Clear();

	// True while the player is still choosing.
	public abstract bool Update();

	public abstract Cell GetTarget();
}

/// <summary>
/// Makes the target picker for a card's selection type: units or cells.
/// </summary>
public static class SelectLogicFactory
{
	public static SelectLogic Create(CardData.SelectionType type)
	{
		// Any selection type other than Unit gets a cell picker.
		if (type == CardData.SelectionType.Unit)
			return new UnitSelectLogic();
		return new CellSelectLogic();
	}

	public static SelectLogic CreateDirectionSelectLogic()
	{
		return new DirectionSelectLogic();
	}
}
