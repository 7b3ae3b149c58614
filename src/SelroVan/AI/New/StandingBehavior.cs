/*
 * Offers an idle unit's non-moving options: defence and equip with 1.1, reload with 1.2 and
 * discard with 1. Each is added only when its helper returns a decision, and all found options are
 * returned together.
 */
using System.Collections.Generic;
namespace SelroVan.AI.New
{
	public class StandingBehavior : AbstractBehavior
	{
		
		#region ABSTRACT_BEHAVIOR
		
		protected override List<Decision> CalculateDecisions()
		{
			BuildDangerousAreas();
			var ret = new List<Decision>();
			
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
			
			return ret;
		}
		
		#endregion ABSTRACT_BEHAVIOR
	}
}
