/*
 * Holds changeable copies of a card's accuracy and action parameters alongside their starting
 * values.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
	public class CardActionMutableData
	{	
		public int accuracy;
		public int initialAccuracy;
		public int[] parameters;
		public int[] initialParameters;
		
		public CardActionMutableData(CardData card, CardData.ActionType actionType, int[] actionParameters)
		{
			// With a null card or null parameters, every field stays at its default: null arrays
			// and accuracy 0.
			if (card == null || actionParameters == null) {
				return;
			}
			accuracy = card.accuracy;
			initialAccuracy = card.accuracy;
			
			parameters = new int[actionParameters.Length];
			initialParameters = new int[actionParameters.Length];
			// Separate arrays mean later edits to parameters leave initialParameters intact.
			actionParameters.CopyTo(parameters, 0);
			actionParameters.CopyTo(initialParameters, 0);
		}
	}
}
