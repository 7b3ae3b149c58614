/*
 * Serves as the base for database records, storing an integer id under code 0 and delegating map
 * filling and binary save and load of itself to Serializer.
 */
using System.IO;
using SelroVan.Utils;


namespace SelroVan.GameData
{
    public abstract class AbstractData
    {
        /// <summary>
        /// This id is the key AbstractDB uses to store and look up the record.
        /// </summary>
        [Data(code = 0, name = "id")]
        public int id;

        protected AbstractData()
        {
        }

        public void SetData(ValuesMap map)
        {
            Serializer.SetData(this, map);
        }

        public void Save(BinaryWriter writer)
        {
            Serializer.Save(this, writer);
        }

        public void Load(BinaryReader reader)
        {
            Serializer.Load(this, reader);
        }
    }
}
