/*
 * Handles an UpdateDiscounts operation by building its response on the spot. The response holds a
 * discount map with one entry, key 0 with value 50, which ends the day after
 * GameUtils.CurrentDay().
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UpdateDiscountsRequest: AbstractOperation
    {
        [Data(code = 0, isOptional = true)]
        public Store clientStore;

        public UpdateDiscountsRequest() : base(OperationCodes.UpdateDiscounts) {}

        protected override void ExecuteImpl()
        {
            response = new UpdateDiscountsResponse
            {
                discountsData = new UpdateDiscountsResponse.DiscountsData
                {
                    currentDiscounts = new Dictionary<int, int>(),
                    currentDiscountsEndDay = GameUtils.CurrentDay() + 1
                }
            };

            ((UpdateDiscountsResponse)response).discountsData.currentDiscounts.Add(0, 50);
        }
    }
}
