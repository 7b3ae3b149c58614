/*
 * Registers craft chance rows and lets them be fetched by AccountUtils.CraftLevel, whose numeric
 * value is used as the row id.
 */
using SelroVan.Utils;

namespace SelroVan.GameData
{
    public class CraftChancesDB : AbstractDB<CraftChancesDB, CraftChanceData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "craft_chances";
        }

        public static CraftChanceData Get(AccountUtils.CraftLevel craftLevel)
        {
            return CraftChancesDB.Get((int)craftLevel);
        }
    }
}
