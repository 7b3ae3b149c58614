using System.IO;

namespace SelroVan.GameData
{
    /// <summary>
    /// A table rebuilt from import rows (Clear, then AddItem per row) and cached as binary under
    /// GetFileName().
    /// </summary>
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
