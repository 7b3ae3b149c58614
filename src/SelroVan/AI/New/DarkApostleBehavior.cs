/*
 * Tries special card 1 first and returns it alone if it is usable. Aggroed units then fall back to
 * the full aggressive logic. Unaggroed ones only defend, equip, reload or discard, and every
 * non-null option is pooled.
 */
using System.Collections.Generic;
namespace SelroVan.AI.New
{
	public class DarkApostleBehavior : AgressiveBehavior
	{
		private int _specialCardId = 1;
		
		#region ABSTRACT_BEHAVIOR
		
		protected override List<Decision> CalculateDecisions ()
		{
			var ret = new List<Decision>();
		
			var useSpecialCardDecision = UseSpecialCard(_specialCardId);
			if (useSpecialCardDecision != null)
			{
				ret.Add(useSpecialCardDecision);
				return ret;
			}
			
			// Only the base call runs BuildDangerousAreas; the passive branch does not.
			if (_level.IsUnitAggred(_unit))
			{
				ret.AddRange(base.CalculateDecisions());
			}
			else
			{
				var defenceDecision = UseDefence(1.1f);
				if (defenceDecision != null)
				{
					ret.Add(defenceDecision);
				}
				
				var equipDecision = EquipSomething(1.1f);
				if (equipDecision != null)
				{
					ret.Add(equipDecision);
				}
				
				var reloadDecision = ReloadSomething(1.2f);
				if (reloadDecision != null)
				{
					ret.Add(reloadDecision);
				}
				
				var discardDecision = DiscardSomeCards(1f);
				if (discardDecision != null)
				{
					ret.Add(discardDecision);
				}
			}
		
			return ret;
		}
		
		#endregion ABSTRACT_BEHAVIOR
	}
}
