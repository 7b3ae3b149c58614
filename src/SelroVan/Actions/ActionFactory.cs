/*
 * Maps a card action type to a new Action subclass and stamps the type on it. Most types map
 * one-to-one. The conditional defence and draw types share one class each, set up by constructor
 * arguments. These name the unit value to compare (cards in hand, health percent or effort) and
 * whether it must be less or more than a threshold. Both status types share StatusAction.
 */
using System;
using SelroVan.GameData;

namespace SelroVan.Actions
{
	public class ActionFactory
	{
		public ActionFactory()
		{
			
		}
		
		public static Action Create(CardData.ActionType type, LevelData level)
		{
			Action action = null;
			switch (type)
			{
			case CardData.ActionType.None:
				action = new NoneAction();
				break;
			case CardData.ActionType.Damage:
				action = new DamageAction();
				break;
			case CardData.ActionType.Effort:
				action = new EffortAction();
				break;
			// Jump creates no action, so Create returns null and callers must handle that.
			case CardData.ActionType.Jump:
				break;
			case CardData.ActionType.Heal:
				action = new HealAction();
				break;
			case CardData.ActionType.ModifyParam:
				action = new ModifyParamAction();
				break;
			case CardData.ActionType.DropCardsFromHand:
				action = new DropCardsFromHand();
				break;
			case CardData.ActionType.DrawCards:
				action = new DrawCardsAction();
				break;
			case CardData.ActionType.DestroyEquipment:
				action = new DestroyEquipmentAction();
				break;
			case CardData.ActionType.StatusUnitStartTurn:
			case CardData.ActionType.StatusUnitUseCard:
				action = new StatusAction();
				break;
			case CardData.ActionType.SpawnUnit:
				action = new SpawnUnitAction();
				break;
			case CardData.ActionType.ChanceDamage:
				action = new ChanceDamageAction();
				break;
			case CardData.ActionType.ChangeRage:
				action = new ChangeRageAction();
				break;
			case CardData.ActionType.AddActionPoints:
				action = new AddActionPointsAction();
				break;
			case CardData.ActionType.Defence:
				action = new DefenceAction();
				break;
			case CardData.ActionType.AddHealthForEffort:
				action = new AddHealthForEffortAction();
				break;
			case CardData.ActionType.EffortForDefence:
				action = new EffortForDefenceAction();
				break;
			case CardData.ActionType.DecreaseDefenceReceiveHealth:
				action = new DecreaseDefenceReceiveHealthAction();
				break;
			case CardData.ActionType.AddDefenceIfLessCards:
				action = new AddDefenceIfMoreLessParamAction(AddDefenceIfMoreLessParamAction.UnitParam.CardsNum, AddDefenceIfMoreLessParamAction.Operation.Less);
				break;
			case CardData.ActionType.AddDefenceIfMoreCards:
				action = new AddDefenceIfMoreLessParamAction(AddDefenceIfMoreLessParamAction.UnitParam.CardsNum, AddDefenceIfMoreLessParamAction.Operation.More);
				break;
			case CardData.ActionType.AddDefenceIfLessHealthPercent:
				action = new AddDefenceIfMoreLessParamAction(AddDefenceIfMoreLessParamAction.UnitParam.HealthPercent, AddDefenceIfMoreLessParamAction.Operation.Less);
				break;
			case CardData.ActionType.AddDefenceIfMoreHealthPercent:
				action = new AddDefenceIfMoreLessParamAction(AddDefenceIfMoreLessParamAction.UnitParam.HealthPercent, AddDefenceIfMoreLessParamAction.Operation.More);
				break;
			case CardData.ActionType.DrawCardsIfLessHealthPercent:
				action = new DrawCardsAction(DrawCardsAction.UnitParam.HealthPercent, DrawCardsAction.Operation.Less);
				break;
			case CardData.ActionType.DrawCardsIfMoreHealthPercent:
				action = new DrawCardsAction(DrawCardsAction.UnitParam.HealthPercent, DrawCardsAction.Operation.More);
				break;
			case CardData.ActionType.DrawCardsIfLessEffort:
				action = new DrawCardsAction(DrawCardsAction.UnitParam.Effort, DrawCardsAction.Operation.Less);
				break;
			case CardData.ActionType.DrawCardsIfMoreEffort:
				action = new DrawCardsAction(DrawCardsAction.UnitParam.Effort, DrawCardsAction.Operation.More);
				break;
			case CardData.ActionType.Reward:
				action = new RewardAction();
				break;
			// Any type not listed throws, so a new ActionType needs a case here.
			default:
				throw new Exception("Unhandled action type: "+type);
			}
			
			// Only non-null actions get actionType, which the Action base uses to detect
			// ModifyParam.
			if (action != null)
			{
				action.actionType = type;
			}
			
			return action;
		}
	}
}
