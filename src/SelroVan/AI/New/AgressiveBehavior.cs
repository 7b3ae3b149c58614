/*
 * Builds an aggressive unit's candidate decisions in tiers and returns the first tier that yields
 * anything. Outside the two training levels it may first skip the turn. A first-pass attack
 * weighted above 80 wins outright. Otherwise attacks, repositioning, defence, area buffs and
 * power-ups are pooled, then equip, reload and approach, and discarding comes last. Dangerous
 * areas are rebuilt first so the later helpers can use them.
 */
using System.Collections.Generic;
namespace SelroVan.AI.New
{
	public class AgressiveBehavior : AbstractBehavior
	{
		
		#region ABSTRACT_BEHAVIOR
		
		protected override List<Decision> CalculateDecisions ()
		{
			BuildDangerousAreas();
			var ret = new List<Decision>();
			
			// The two level names below count as training: turn skipping is disabled there and any
			// attacks found are returned alone.
			bool isTraining = false;
			if (ApplicationWrapper.loadedLevelName.Equals("0_01_jungle") || ApplicationWrapper.loadedLevelName.Equals("1_01_jungle")) {
				isTraining = true;
			}
			if (!isTraining) {
				if (CanSkipTurn()) 
				{
					return ret;
				}
				
				var useEffortCardToSkipTurnDecision = CanSkipTurnByUseEffortCard(1);
				// The random skip fires when the roll is below 10; a human-controlled team always
				// qualifies.
				bool weCanSkip = GameUtils.Random (100) < 10;
				weCanSkip |= _level.IsHuman(_unit.team);
				if (useEffortCardToSkipTurnDecision != null && weCanSkip) 
				{
					ret.Add (useEffortCardToSkipTurnDecision);
					return ret;
				}
			}

			// Units with more than one action get the MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF
			// multiplier; all others use 1.
			float mainHeroPvpOrTrainingMultiplier = _unit.GetActionsCount() > 1 ? MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF : 1f;
			ret.AddRange (AttackSomeone(mainHeroPvpOrTrainingMultiplier, 0, 0, 0));
			
			// Any first-pass attack weighted above 80 ends the search, and the whole first-pass
			// list is returned.
			bool hasVeryLikeWinDecision = false;
			foreach (var decision in ret) {
				if (decision.weight > 80) {
					hasVeryLikeWinDecision = true;
					break;
				}
			}
			
			if (hasVeryLikeWinDecision) {
				return ret;
			}

			// The first-pass attacks are dropped so the second pass, called with different
			// arguments, does not duplicate them.
			ret.Clear();

			float randomMove = 0.1f;
			// Non-human units drop the 0.1 random-move value half of the time.
			if (!IsHuman() && GameUtils.Random(100) < 50) {
				randomMove = 0.0f;
			}
			ret.AddRange (AttackSomeone(mainHeroPvpOrTrainingMultiplier, isTraining ? 0 : 1, randomMove, 1));

			if (isTraining && ret.Count > 0)
			{
				return ret;
			}
			
			// Repositioning to attack is added when the unit has two or more actions, or when no
			// direct attack was found.
			if (_unit.GetActionsCount() >= 2 || ret.Count == 0) {
				ret.AddRange (RunSomewhereToAttack(1, isTraining ? 0 : 1, randomMove, 1));
			}

			var defenceDecision = UseDefence(1.4f);
			if (defenceDecision != null) {
				ret.Add (defenceDecision);
			}
			
			ret.AddRange(UseAoeBuffsDebuffs(50f));
			
			ret.AddRange (RunToPowerUp(2f));
			
			if (ret.Count > 0)
			{
				return ret;
			}
			
			var equipDecision = EquipSomething(2f);
			if (equipDecision != null) {
				ret.Add (equipDecision);
			}

			var reloadDecision = ReloadSomething(2.1f);
			if (reloadDecision != null) {
				ret.Add (reloadDecision);
			}


			ret.AddRange (RunToEnemy (GetMeanAttackDistance (_unit)));
			
			if (ret.Count > 0)
			{
				return ret;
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
