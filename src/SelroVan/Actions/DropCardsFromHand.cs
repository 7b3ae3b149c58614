/*
 * Discards cards from a unit's hand. OnCalculate collects the hand positions of cards matching the
 * Type parameter, never including a card whose id is 1, shuffles them and keeps at most Num. It
 * stores the count and the indices, and OnUse copies the indices back out and passes them to the
 * unit's DropCardsFromHand. The indices are positions in the hand as it was at calculation time.
 */
using System.Linq;
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DropCardsFromHand : Action
    {
        /// <summary>
        /// CardIndex is the first of CardsNum consecutive hand indices.
        /// </summary>
        private enum DropParam
        {
            CardsNum = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            CardIndex,
            MaxParam
        }


        private enum CardType
        {
            Any,
            Equip,
            Use,
            Move,
            Weapon
        }


        private enum CardActionParam
        {
            Type,
            Num
        }


        public DropCardsFromHand()
        {
        }



        protected override void OnUse()
        {
            var target = _level.FindUnit(_target);
            // A missing, dead or unmovable unit drops nothing and gets no effect.
            if (target == null || target.IsDead() || !target.IsMovable())
            {
                return;
            }

            var cardsToDrop = _parameters[(int) DropParam.CardsNum];
            // With zero indices nothing is copied, but the effect still plays.
            if (cardsToDrop != 0)
            {
                var indices = new int[cardsToDrop];
                System.Array.Copy(_parameters, (int)DropParam.CardIndex, indices, 0, cardsToDrop);
                target.DropCardsFromHand(indices);
            }
            PlayEffectOn(target);
        }



        protected override void OnSetData()
        {
            
        }



        protected override void OnCalculate()
        {
            var target = _level.FindUnit(_target);

            var cardIndices = new System.Collections.Generic.List<int>();
            var cardsToDrop = GetParameter((int) CardActionParam.Num);
            // With no target, or a Num of 0 or less, the list stays empty and 0 is stored.
            if (target != null && cardsToDrop > 0)
            {
                var cardsType = (CardType)GetParameter((int)CardActionParam.Type);
                // An unseeded System.Random, so which cards are chosen varies between runs.
                var rnd = new System.Random();
                var index = 0;
                target.GetHand().ForEach(card =>
                {
                    if (NeedDropThisCard(cardsType, card))
                    {
                        cardIndices.Add(index);
                    }
                    index++;
                });

                // Ordering by random keys shuffles the candidates, and the first Num are kept: 5
                // matching cards with Num 2 keep 2 random positions.
                cardIndices = cardIndices.OrderBy(x => rnd.Next()).ToList();
                if (cardsToDrop < cardIndices.Count)
                {
                    cardIndices.RemoveRange(cardsToDrop, cardIndices.Count - cardsToDrop);
                }

            }
            _parameters[(int) DropParam.CardsNum] = cardIndices.Count;
            // Fills consecutive slots from CardIndex. The list never holds more than Num entries,
            // which is the count GetMaxParameter reserves.
            cardIndices.CopyTo(_parameters, (int)DropParam.CardIndex);
        }



        protected override int GetMaxParameter()
        {
            return (int) DropParam.MaxParam + GetParameter((int) CardActionParam.Num);
        }



        /// <summary>
        /// Matches by card kind. A card with id 1 is excluded whatever the type, and a type outside
        /// the enum matches nothing.
        /// </summary>
        private bool NeedDropThisCard(CardType type, CardData card)
        {
            var needDrop = false;
            switch (type)
            {
                case CardType.Any:
                    needDrop = true;
                    break;
                case CardType.Equip:
                    needDrop = card.IsEquip();
                    break;
                case CardType.Use:
                    needDrop = card.IsUse();
                    break;
                case CardType.Move:
                    needDrop = card.IsMove();
                    break;
                case CardType.Weapon:
                    needDrop = card.IsWeapon();
                    break;
            }

            if (card.id == 1)
            {
                needDrop = false;
            }
            return needDrop;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int) CardActionParam.Num;
        }
    }
}
