/*
 * Provides a generic base for in-memory game data tables. Static fields of a generic class exist
 * once per closed type, so each concrete ThisType has its own static record dictionary keyed by
 * record id. Records come either from ValuesMap rows through AddItem or from a binary stream
 * through Load, which first checks a version header. Save writes the same layout: version, the
 * table's own serialized fields, the record count, then each record. Subclasses supply the version
 * and table name and can hook ItemAdded and OnClear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.Utils;


namespace SelroVan.GameData
{
    public abstract class AbstractDB<ThisType, DataType> : IDatabase
        where ThisType : IDatabase, new()
        where DataType : AbstractData, new()
    {

        public abstract int GetVersion();

        public abstract string GetTableName();

        protected AbstractDB()
        {
        }

        /// <summary>
        /// Shared per ThisType; adding a record whose id already exists replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<int, object> _items = new Dictionary<int, object>();
        private static ThisType _instance;

        public static ThisType Instance()
        {
            if (_instance == null)
            {
                // For a reference type default is null, so a new instance is created; for a value
                // type the default value itself is used.
                _instance = default(ThisType) != null ? default(ThisType) : new ThisType();
            }
            return _instance;
        }



        /// <summary>
        /// Yields untyped records, so callers cast each one to the record type.
        /// </summary>
        public static IEnumerable<object> Iterator()
        {
            return _items.Values;
        }

        public static DataType Get(int id)
        {
            // Throws for an unknown id; call Contains first when absence is expected.
            if (!_items.ContainsKey(id))
            {
                throw new Exception(typeof (DataType) + " not found in DB with id=" + id);
            }
            return (DataType) _items[id];
        }

        public static int Count()
        {
            return _items.Count;
        }

        public static bool Contains(int id)
        {
            return _items.ContainsKey(id);
        }

        public void Save(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(GetVersion());
            Serializer.Save(this, writer);
            // The count is written before the records so Load knows how many to read back.
            writer.Write(_items.Count);
            foreach (var kv in _items)
            {
                ((DataType)kv.Value).Save(writer);
            }
        }

        public void Clear()
        {
            _items.Clear();
            OnClear();
        }
        
        public void AddItem(ValuesMap map)
        {
            DataType item = new DataType();
            item.SetData(map);
            _items[item.id] = item;
            ItemAdded(item);
        }

        /// <summary>
        /// Call after element has been added.
        /// </summary>
        /// <param name="item"></param>
        protected virtual void ItemAdded(DataType item)
        {
        }

        protected virtual void OnClear()
        {
        }

        /// <summary>
        /// The file name is the concrete table's type name.
        /// </summary>
        public static string GetFile()
        {
            return typeof (ThisType).Name;
        }

        public string GetFileName()
        {
            return GetFile();
        }

        public void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // A version mismatch throws before anything is read into the table.
            int version = reader.ReadInt32();
            if (version != GetVersion())
            {
                throw new Exception(typeof (ThisType) + ": data file has wrong version(" + version + "), expected: " + GetVersion());
            }
            Serializer.Load(this, reader);
            int size = reader.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                DataType element = new DataType();
                element.Load(reader);
                // Load does not clear the table first, so records with existing ids replace them
                // and other records are kept.
                _items[element.id] = element;
                ItemAdded(element);
            }
        }
    }
}
