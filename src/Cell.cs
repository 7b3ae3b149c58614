/*
 * Links a scene cell to its CellData by registering itself as the data's listener and copying its
 * busy flag. It shows the cell's current role by swapping its renderer's material.
 */
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// One map cell in the scene: the view of a CellData, tinted by the material of its current role.
/// </summary>
public class Cell : MonoBehaviour, CellData.IListener
{
	public enum Materials { None, MoveNormal, MoveSelected, MoveEnd, TargetNormal, TargetSelected, ArrowUp, ArrowDown, ArrowLeft, ArrowRight }

	public int i;
	public int j;
	public float size = 2f;
	public Material[] materials;

	public CellData data { get; private set; }
	public bool isBusy { get; private set; }
	public Materials material { get; private set; }
	public Vector3 position { get { return transform.position; } }

	public void SetData(CellData cellData)
	{
		data = cellData;
		if (data == null) return;
		data.listener = this;
		isBusy = data.isBusy;
	}

	public void SetBusy(bool busy)
	{
		isBusy = busy;
	}

	public void SetMaterial(Materials mat)
	{
		material = mat;
		Renderer r = renderer;
		if (r == null) return;
		// None hides the renderer; a role with no material in the array keeps the previous
		// material.
		r.enabled = mat != Materials.None;
		if (materials != null && (int)mat < materials.Length && materials[(int)mat] != null)
			r.sharedMaterial = materials[(int)mat];
	}

	public bool IsInside(Vector3 point)
	{
		Vector3 d = point - transform.position;
		// Tests only x and z, in a square of side size centered on the cell; height is ignored.
		return Mathf.Abs(d.x) <= size * 0.5f && Mathf.Abs(d.z) <= size * 0.5f;
	}
}
