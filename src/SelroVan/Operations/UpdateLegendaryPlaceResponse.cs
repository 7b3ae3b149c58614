/*
 * Reply carrying the player's legendary place as an int under required key 0.
 */
using SelroVan.Operations;
using SelroVan.Events;

namespace SelroVan.Operations
{
    public class UpdateLegendaryPlaceResponse : AbstractResponse
    {
        [Data(code = 0)]
        public int legendaryPlace;

        public UpdateLegendaryPlaceResponse()
            : base(OperationCodes.UpdateLegendaryPlace)
        {
        }
    }
}
