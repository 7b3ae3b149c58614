/*
 * Handles an UpdateLegendaryPlace operation that has no input fields, answering with a legendary
 * place drawn from GameUtils.Random(2000).
 */
using System;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UpdateLegendaryPlaceRequest: AbstractOperation
    {
        public UpdateLegendaryPlaceRequest() : base(OperationCodes.UpdateLegendaryPlace) {}

        protected override void ExecuteImpl()
        {
            // Each call draws a new value, so repeated requests need not return the same place.
            response = new UpdateLegendaryPlaceResponse
            {
                legendaryPlace = GameUtils.Random(2000)
            };
        }
    }
}
