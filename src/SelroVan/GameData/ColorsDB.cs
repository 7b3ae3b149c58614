/*
 * Registers color records under the colors table with version 1.
 */
namespace SelroVan.GameData
{
    public class ColorsDB : AbstractDB<ColorsDB, ColorData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "colors";
        }
    }
}
