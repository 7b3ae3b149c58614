/*
 * Builds the grid lazily on the first lookup, sizing it from the largest i and j among child
 * Cells, inactive ones included.
 */
using UnityEngine;

/// <summary>
/// The scene's grid of Cells, found among its children by their i, j.
/// </summary>
public class CellMap : MonoBehaviour
{
	public int cellNumX;
	public int cellNumZ;

	private Cell[,] _cells;

	private void Build()
	{
		Cell[] cells = GetComponentsInChildren<Cell>(true);
		foreach (Cell c in cells)
		{
			// Sizes only grow from the inspector values, so a larger preset cellNumX or cellNumZ
			// leaves null slots.
			cellNumX = Mathf.Max(cellNumX, c.i + 1);
			cellNumZ = Mathf.Max(cellNumZ, c.j + 1);
		}
		_cells = new Cell[cellNumX, cellNumZ];
		foreach (Cell c in cells)
			_cells[c.i, c.j] = c;
	}

	public Cell GetCell(int i, int j)
	{
		if (_cells == null) Build();
		return i < 0 || j < 0 || i >= _cells.GetLength(0) || j >= _cells.GetLength(1) ? null : _cells[i, j];
	}

	public Cell FindCell(Vector3 position)
	{
		if (_cells == null) Build();
		foreach (Cell c in _cells)
			if (c != null && c.IsInside(position)) return c;
		return null;
	}

	public Vector3 CalculateUnitPosition(Unit unit, Cell cell)
	{
		Vector3 pos = cell.transform.position;
		if (unit != null && unit.size > 1)
		{
			// A unit bigger than one cell is shifted toward the center of its footprint; size 2
			// with cell size 2 shifts x and z by 1.
			float offset = (unit.size - 1) * cell.size * 0.5f;
			pos += new Vector3(offset, 0f, offset);
		}
		return pos;
	}
}
