/*
 * Registers character records under the characters_view table with version 1, inheriting all
 * loading and lookup from AbstractDB.
 */
namespace SelroVan.GameData
{
    public class CharactersDB : AbstractDB<CharactersDB, CharacterData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "characters_view";
        }
    }
}
