/*
 * Sends a suggestion string id under key 0 with the ShowSuggestion code; there is no local
 * behaviour.
 */
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class ShowSuggestionRequest : AbstractOperation
    {
        public ShowSuggestionRequest()
            : base(OperationCodes.ShowSuggestion)
        {
        }
      
        [Data(code = 0)]
        public string strId;
    }
}
