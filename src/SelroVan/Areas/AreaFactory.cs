using SelroVan.GameData;

namespace SelroVan.Areas
{
    public class AreaFactory
    {
        /// <summary>
        /// Returns a new area on each call, before Init. An unknown type is logged and returns
        /// null, and calling Init on that result would fail.
        /// </summary>
        public static Area Create(CardData.AreaType type)
        {
            Area result = null;
            switch (type)
            {
                case CardData.AreaType.Round:
                    result = new AreaRound();
                    break;
                case CardData.AreaType.Sector:
                    result = new AreaSector();
                    break;
                case CardData.AreaType.Flamer:
                    result = new AreaFlamer();
                    break;
                case CardData.AreaType.Line:
                    result = new AreaLine();
                    break;
                case CardData.AreaType.RangedLine:
                    result = new AreaRangedLine();
                    break;
                default:
                    Log.Error("AreaFactory: Unknown area type : " + type);
                    break;
            }
            return result;
        }
    }
}
