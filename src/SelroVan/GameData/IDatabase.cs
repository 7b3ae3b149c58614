using System.IO;

namespace SelroVan.GameData
{
    // A table rebuilt from import rows (Clear, then AddItem per row) and cached as binary under GetFileName().
    public interface IDatabase
    {
        string GetTableName();
        void Clear();
        void AddItem(ValuesMap map);
        void Save(Stream stream);
        void Load(Stream stream);
        string GetFileName();
    }
}
