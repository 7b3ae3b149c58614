/*
 * Lets the player choose one of four facing directions by spawning temporary copies of the unit's
 * cell, one step to each side, and clicking them. OnInit builds the copies, and Update shows them
 * as fading-in arrows before handling clicks. One click picks an arrow, and a second click on the
 * same arrow makes Update return false to finish. Clear destroys the copies, so OnInit has to run
 * again before any reuse.
 */
using UnityEngine;
using System.Collections;
using System;

public class DirectionSelectLogic : SelectLogic
{
	/// <summary>
	/// Copies are moved to this layer so the cursor raycast in Update, masked with 1 &lt;&lt; 16,
	/// hits only them and not the board's cells.
	/// </summary>
	private const int DIRECTION_LAYER = 16;

	private bool	_showDirections;
	private Cell	_target;
	private Cell[]	_directions = new Cell[4];

	///////////////////////////////////////////////////////////////////////////
	//                           Construction
	///////////////////////////////////////////////////////////////////////////
	public DirectionSelectLogic()
	{
	}

	///////////////////////////////////////////////////////////////////////////
	//                        SelectLogic overrided
	///////////////////////////////////////////////////////////////////////////
	override protected void OnInit()
	{
		if (_unit == null || _unit.cell == null)
			return;

		Cell cell = _unit.cell;
		for (int i = 0; i < _directions.Length; ++i)
		{
			// Each copy is cloned from the unit's cell, then shifted one cell size with a matching
			// i or j offset: index 0 goes left with i-1, 1 goes forward with j+1, 2 goes right
			// with i+1 and 3 goes back with j-1.
			Cell direction = (Cell)UnityEngine.Object.Instantiate(cell);
			direction.gameObject.layer = DIRECTION_LAYER;
			_directions[i] = direction;

			switch (i) {
			case 0:
				direction.transform.position -= cell.size * Vector3.right;
				direction.i--;
				break;
			case 1:
				direction.transform.position += cell.size * Vector3.forward;
				direction.j++;
				break;
			case 2:
				direction.transform.position += cell.size * Vector3.right;
				direction.i++;
				break;
			case 3:
				direction.transform.position -= cell.size * Vector3.forward;
				direction.j--;
				break;
			}

			// Each copy gets a fresh CellData holding only the shifted i and j, in place of the
			// source cell's data.
			SelroVan.GameData.CellData cellData = new SelroVan.GameData.CellData();
			cellData.i = direction.i;
			cellData.j = direction.j;

			direction.SetData(cellData);
		}
	}

	//-------------------------------------------------------------------------
	override public void Clear()
	{
		ShowDirections(false);
		for (int i = 0; i < _directions.Length; ++i)
		{
			if (_directions[i] == null)
				continue;

			// The fade coroutine runs on the first copy, so it is stopped before the objects are
			// destroyed.
			_directions[i].StopAllCoroutines();
			UnityEngine.Object.Destroy(_directions[i].gameObject);
			_directions[i] = null;
		}
		_target = null;
	}

	//-------------------------------------------------------------------------
	override public bool Update()
	{
		if (_unit == null || _unit.cell == null) {
			return true;
		}

		ShowDirections(true);

		if (!SingletonOneScene<InputManager>.Instance().IsClicked())
			return true;

		bool isEnd = false;
		GameObject target = Utils.GetGameObjectUnderCursor(1 << DIRECTION_LAYER);
		if (target != null)
		{
			Cell cell = target.GetComponent<Cell>();
			// Only clicks on this selection's own copies count; any other hit on the layer is
			// ignored.
			if (cell != null && Array.Exists(_directions, c => (c == cell)))
			{
				if (cell != _target) {
					if(_target != null)
						_target.SetMaterial(GetNormalMaterial(_target));
					cell.SetMaterial(GetSelectedMaterial(cell));
					_target = cell;
				}
				else {
					isEnd = true;
				}
			}
		}

		return !isEnd;
	}

	//-------------------------------------------------------------------------
	override public Cell GetTarget() {
		return _target;
	}

	//-------------------------------------------------------------------------
	public Cell[] GetDirections() {
		return _directions;
	}

	///////////////////////////////////////////////////////////////////////////
	//                          Private methods
	///////////////////////////////////////////////////////////////////////////
	private void ShowDirections(bool show)
	{
		// Update calls this every frame, so this check keeps the materials from being reset and
		// the fade from restarting on every frame.
		if (_showDirections == show)
			return;

		if (_unit == null || _unit.cell == null)
			return;

		foreach(Cell dir in _directions) {
			dir.SetMaterial(show ? GetNormalMaterial(dir) : Cell.Materials.None);
		}

		_showDirections = show;
		if (show)
			_directions[0].StartCoroutine(BlinkArrows(_directions));
	}

	/// <summary>
	/// Raises the alpha of all arrows' material from near 0 toward 1 over 0.2 seconds along the
	/// ease-in curve, one step per frame, then ends.
	/// </summary>
	private IEnumerator BlinkArrows(Cell[] cells)
	{
		float timer = 0.0f;
		const float time = 0.2f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			float progress = (float)Quint.EaseIn(timer, 0, 1, time);
			foreach (Cell c in cells) {
				Color color = c.renderer.sharedMaterial.color;
				color.a = progress;
				c.renderer.sharedMaterial.color = color;
			}
			yield return null;
		}
	}

	private Cell.Materials GetNormalMaterial(Cell cell)
	{
		if (cell == null || _unit == null || _unit.cell == null)
			return Cell.Materials.None;

		Cell unitCell = _unit.cell;

		// Picks the arrow from the copy's offset to the unit's cell, checking i before j; a copy
		// with the same i and j gets None. For example, the index 1 copy has j one higher and an
		// equal i, so it gets ArrowUp.
		if (cell.i < unitCell.i)
			return Cell.Materials.ArrowLeft;
		else if (cell.i > unitCell.i)
			return Cell.Materials.ArrowRight;
		else if (cell.j > unitCell.j)
			return Cell.Materials.ArrowUp;
		else if (cell.j < unitCell.j)
			return Cell.Materials.ArrowDown;

		return Cell.Materials.None;
	}

	private Cell.Materials GetSelectedMaterial(Cell cell)
	{
		if (cell == null || _unit == null || _unit.cell == null)
			return Cell.Materials.None;

		Cell unitCell = _unit.cell;

		if (cell.i < unitCell.i)
			return Cell.Materials.ArrowLeft;
		else if (cell.i > unitCell.i)
			return Cell.Materials.ArrowRight;
		else if (cell.j > unitCell.j)
			return Cell.Materials.ArrowUp;
		else if (cell.j < unitCell.j)
			return Cell.Materials.ArrowDown;

		return Cell.Materials.None;
	}
}
