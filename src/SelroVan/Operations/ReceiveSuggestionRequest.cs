/*
 * Local execution answers with a constant one-entry suggestion list, so every call returns the
 * same suggestion id, reward id, expiration and impression delay.
 */
using SelroVan.Operations;
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class ReceiveSuggestionRequest : AbstractOperation
    {
        public ReceiveSuggestionRequest()
            : base(OperationCodes.ReceiveSuggestion)
        {
        }

        protected override void ExecuteImpl()
        {
            List<SuggestionState> suggestions = new List<SuggestionState>()
            {
                new SuggestionState()
                {
                    expirationTimeSec = 60,
                    rewardId = 2000,
                    strId = "suggestion.starter.pack",
                    impressDelaySec = 1000
                }
            };

            // The freshly built list is handed to the response as is.
            response = new ReceiveSuggestionResponse(suggestions);
        }
    }
}
