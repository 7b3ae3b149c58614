/*
 * Asks to convert cash into one pack, chosen from CashConversionPack and sent under key 0; nothing
 * runs locally.
 */
using SelroVan.GameData;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class ConvertCashRequest : AbstractOperation
    {
        public ConvertCashRequest()
            : base(OperationCodes.ConvertCash)
        {
        }

        /// <summary>
        /// Five booster packs, then three craft-rune packs and three revive-rune packs.
        /// </summary>
        public enum CashConversionPack
        {
            BoosterPack1,
            BoosterPack2,
            BoosterPack3,
            BoosterPack4,
            BoosterPack5,
            CraftRunesPack1,
            CraftRunesPack2,
            CraftRunesPack3,
            ReviveRunesPack1,
            ReviveRunesPack2,
            ReviveRunesPack3
        }

        [Data(code = 0)]
        public CashConversionPack conversionPack;
    }
}
