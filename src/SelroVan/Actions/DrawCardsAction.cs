/*
 * Draws cards from a unit's deck into its hand. OnCalculate picks the count, Num by default or
 * AltNum when a chosen unit stat (health percent or effort) is strictly below or above Value. It
 * clamps the count to the free room in the hand, draws the cards at once and stores their ids;
 * OnUse hands those ids to the unit. The stat and the comparison come only from the two-argument
 * constructor; the parameterless one leaves them at None and Less, so Num is used.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DrawCardsAction : Action
    {
        public enum UnitParam
        {
            None,
            HealthPercent,
            Effort
        }


        public enum Operation
        {
            Less,
            More
        }


        private enum CardActionParam
        {
            Num,
            AltNum,
            Value
        }


        private enum DrawParam
        {
            Num = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            CardId,
            MaxParam
        }

        private Operation _operation;
        private UnitParam _unitParam;



        public DrawCardsAction(UnitParam unitParam, Operation operation)
        {
            _unitParam = unitParam;
            _operation = operation;
        }

        public DrawCardsAction()
        {
        }
        


        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            if (target == null || target.IsDead())
            {
                return;
            }

            var cardsNum = _parameters[(int)DrawParam.Num];
            // Copies the ids drawn during OnCalculate; the deck is not touched again here.
            var cardsToDraw = new int[cardsNum];
            for (var i = 0; i < cardsNum; i++)
            {
                cardsToDraw[i] = _parameters[(int)DrawParam.CardId + i];
            }
            target.AddCards(cardsToDraw);
            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {
            
        }



        protected override void OnCalculate()
        {
            var target = _level.FindUnit(_target);

            var cardsNum = 0;
            if (target != null && !target.IsDead())
            {
                cardsNum = GetParameter((int) CardActionParam.Num);
                var targetParamValue = 0;
                var targetRequireValue = GetParameter((int)CardActionParam.Value);
                switch (_unitParam)
                {
                    case UnitParam.HealthPercent:
                        targetParamValue = target.healthPercent;
                        break;
                    case UnitParam.Effort:
                        targetParamValue = target.GetEffort();
                        break;
                }

                // Example: HealthPercent with Less and Value 50 gives AltNum to a unit at 30
                // percent and Num to one at 50 or above.
                if (_unitParam != UnitParam.None)
                {
                    if ((_operation == Operation.Less && targetParamValue < targetRequireValue) ||
                        (_operation == Operation.More && targetParamValue > targetRequireValue))
                    {
                        cardsNum = GetParameter((int)CardActionParam.AltNum);
                    }
                }                
                // The hand is treated as holding at most 6 cards: a unit with 4 cards and a count
                // of 3 draws only 2.
                var freeSlotsInHand = 6 - target.GetHand().Count;
                cardsNum = GameUtils.Clamp(cardsNum, 0, freeSlotsInHand);
                for (var i = 0; i < cardsNum; i++)
                {
                    // Cards leave the deck during calculation, before OnUse adds them to the hand.
                    var card = target.DrawNextCardFromDeck();
                    _parameters[(int) DrawParam.CardId + i] = card.id;
                }
            }

            // The stored count stays 0 for a missing or dead unit.
            _parameters[(int)DrawParam.Num] = cardsNum;
        }



        /// <summary>
        /// Room is reserved for the larger of Num and AltNum card ids after MaxParam.
        /// </summary>
        protected override int GetMaxParameter()
        {
            // Sized before any condition is checked, so whichever count is chosen fits.
            return (int) DrawParam.MaxParam + System.Math.Max(GetParameter((int) CardActionParam.Num),
                GetParameter((int) CardActionParam.AltNum));
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int) CardActionParam.Num;
        }
    }
}
