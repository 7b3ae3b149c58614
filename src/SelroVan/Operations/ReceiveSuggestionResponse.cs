/*
 * Reply carrying the suggestion list under key 0; one constructor takes the list, and the other
 * leaves it null.
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class ReceiveSuggestionResponse : AbstractResponse
    {
        [Data(code = 0)]
        public List<SuggestionState> suggestions;

        public ReceiveSuggestionResponse()
            : base(OperationCodes.ReceiveSuggestion)
        {
        }

        public ReceiveSuggestionResponse(List<SuggestionState> suggestions)
            : base(OperationCodes.ReceiveSuggestion)
        {
            this.suggestions = suggestions;
        }
    }
}
