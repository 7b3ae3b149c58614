/*
 * Discards the given card indices from the current unit and draws exactly two replacements from
 * its deck. It returns the drawn ids in the response and broadcasts both lists.
 */
using System;
using SelroVan.Events;
using SelroVan.Operations;
using OperationType = SelroVan.Operations.OperationCodes;

namespace SelroVan.GameOperations
{
	internal class DropCardsRequest : AbstractGameOperation
    {
		[Data(code = 0)]
        public int[] cardsToDrop;

		public DropCardsRequest()
            :base(OperationType.DropCards)
		{
		}

		protected override void ExecuteImpl()
        {
			ServerUnit unit = serverLogic.GetCurrentUnit();
			// Without a current unit the request fails before any card state changes.
			if (unit == null) throw new Exception("No current unit");

			unit.DropCards(cardsToDrop);
			int[] cardsDrawed = new int[2];
            for (int i = 0; i < 2; i++)
            {
				cardsDrawed[i] = unit.GrabCardFromDeck();
			}

			response = new DropCardsResponse(cardsDrawed);
			serverLogic.BroadcastUserEvent(new CardsDroppedEvent(cardsToDrop, cardsDrawed));
		}
    }
}
