/*
 * Holds a database table of AI configuration strings, each stored under an integer id and a text
 * id.
 */
using System;


namespace SelroVan.GameData
{
    public class AIData : AbstractData
    {
        [Data(code = 1, name = "str_id")]
        public readonly string strId;
        [Data(code = 2, name = "data")]
        public readonly string data;
    }

    public class AIDataDB : AbstractDB<AIDataDB, AIData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "ai_data";
        }

        /// <summary>
        /// Scans every record linearly with a case-insensitive ordinal comparison and returns the
        /// data of a match, or null when none matches.
        /// </summary>
        public static string TryGetByStrId(string strId)
        {
            foreach (AIData cur in Iterator())
                if (cur.strId.Equals(strId, StringComparison.OrdinalIgnoreCase))
                    return cur.data;
            return null;
        }
    }
}
