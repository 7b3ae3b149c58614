/*
 * Lets the player pick a target cell from the valid set by clicking. The first click on an allowed
 * cell highlights it, and a second click on the same cell confirms it, which Update signals by
 * returning false. GetTarget then yields the chosen cell.
 */
using UnityEngine;
using SelroVan.GameData;

internal class CellSelectLogic : SelectLogic
{
	private Cell _target;

	///////////////////////////////////////////////////////////////////////////
	//                           Construction
	///////////////////////////////////////////////////////////////////////////
	public CellSelectLogic()
	{
	}

	///////////////////////////////////////////////////////////////////////////
	//                       SelectLogic interface
	///////////////////////////////////////////////////////////////////////////
	override protected void OnPrepaired()
	{
		// Only attack selections switch the range display to the target material here.
		if (_isAttack)
			SetRangeMaterial(Cell.Materials.TargetNormal);
	}

	//-------------------------------------------------------------------------
	override public void Clear()
	{
		ShowSelected(_target, false);
		ShowRange(false);
		_target = null;
	}

	//-------------------------------------------------------------------------
	override public bool Update()
	{
		ShowRange(true);

		if (!SingletonOneScene<InputManager>.Instance().IsClicked())
			return true;

		bool isEnd = false;
		Cell target = SingletonOneScene<GameLogic>.Instance().GetCellUnderCursor();

		if (target != null && _validCells.Contains(target))
		{
			if(CanTargetCell(target))
			{
				if (target != _target) {
					ShowSelected(_target, false);
					ShowSelected(target, true);
					_target = target;
				} else {
					// A repeat click on the already selected cell confirms it, and Update returns
					// false to end the selection.
					isEnd = true;
				}
			}
		}

		return !isEnd;
	}

	//-------------------------------------------------------------------------
	override public Cell GetTarget()
	{
		return _target;
	}

	//-------------------------------------------------------------------------
	private bool CanTargetCell(Cell cell) 
	{
		if (cell == null) return false;

		bool res = false;
		// Attack picks defer to the card's target rule; movement picks need a free cell or the
		// cell the unit itself occupies.
		if(_isAttack)
			res = _card.IsValidTarget(_unit.GetServerUnit(), cell.data);
		else
			res = !cell.isBusy || cell.data.occupant == _unit.GetServerUnit();

		return res;
	}
}
