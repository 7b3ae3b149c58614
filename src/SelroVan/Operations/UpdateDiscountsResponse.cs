/*
 * Reply with optional discount data. Its nested DiscountsData has only optional fields: an
 * int-to-int discount map, an end day, title and content text ids and an image URL, marked
 * SendableClass so it can travel as a field value.
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class UpdateDiscountsResponse : AbstractResponse
    {
        [Data(code = 0, isOptional = true)]
        public DiscountsData discountsData;

        public UpdateDiscountsResponse()
            : base(OperationCodes.UpdateDiscounts)
        {
        }
    
        [SendableClass]
        public class DiscountsData
        {
            [Data(code = 0, isOptional = true)]
            public Dictionary<int, int> currentDiscounts;

            [Data(code = 1, isOptional = true)]
            public int currentDiscountsEndDay;

            [Data(code = 2, isOptional = true)]
            public string titleTextId;

            [Data(code = 3, isOptional = true)]
            public string contentTextId;

            [Data(code = 4, isOptional = true)]
            public string imageUrl;
        }
    }
}
