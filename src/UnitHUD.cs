/*
 * Passes highlight and stats requests on for the unit beside this component. Each stats call first
 * goes through Stats(), which binds the panel to that unit.
 */
using UnityEngine;

/// <summary>
/// A unit's overlay: the highlight under it and its stats panel.
/// </summary>
public class UnitHUD : MonoBehaviour
{
	public GameObject highlight;
	public UnitStatsUI stats;

	private Unit _unit;

	/// <summary>
	/// Binding waits until first use. Once the Unit is found, SetOwner is not called again, and
	/// UpdateAll relies on _unit being set to call IsEnemy.
	/// </summary>
	private UnitStatsUI Stats()
	{
		if (stats != null && _unit == null)
		{
			_unit = GetComponent<Unit>();
			stats.SetOwner(_unit);
		}
		return stats;
	}

	public void SetHighlightVisible(bool visible)
	{
		if (highlight != null && highlight.renderer != null)
			highlight.renderer.enabled = visible;
	}

	public void SetIsCurrentUnit(bool val)
	{
		if (Stats() != null)
			stats.SetIsCurrentUnit(val);
	}

	public void SetStatsVisible(bool visible)
	{
		if (Stats() != null)
			stats.SetVisible(visible);
	}

	public void UpdateAll()
	{
		if (Stats() == null)
			return;
		stats.SetIsEnemy(_unit.IsEnemy());
		stats.UpdateHealth();
		UpdateEffort();
		UpdateCards();
		UpdateDefence();
	}

	public void UpdateCards()
	{
		if (Stats() != null)
			stats.UpdateCards();
	}

	public void UpdateDefence()
	{
		if (Stats() != null)
			stats.UpdateDefence();
	}

	public void UpdateEffort()
	{
		if (Stats() != null)
			stats.UpdateEffort();
	}
}
