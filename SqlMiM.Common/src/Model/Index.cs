using System;
using System.Data.SqlClient;

namespace SqlMiM.Common.Model
{
    /// <summary>
    /// One index of a database, as sys.indexes describes it.
    /// </summary>
    public class Index
    {
        public int DatabaseId { get; set; }

        public String DatabaseName { get; set; }

        public String ObjectName { get; set; }

        public String Name { get; set; }

        public String TypeDescription { get; set; }

        public Boolean IsUnique { get; set; }

        public Boolean IsPrimaryKey { get; set; }

        public Boolean PadIndex { get; set; }

        public Boolean IsFullTextKey { get; set; }

        /// <summary>
        /// Reads the current row's object_name, sys.indexes columns, pad_index and
        /// is_full_text_key. NULL text gives null and NULL flags give false.
        /// </summary>
        public static void FillFromReader(SqlDataReader reader, Index index)
        {
            index.ObjectName = reader["object_name"] as String;
            index.Name = reader["name"] as String;
            index.TypeDescription = reader["type_desc"] as String;
            index.IsUnique = reader["is_unique"] != DBNull.Value ? (bool)reader["is_unique"] : false;
            index.IsPrimaryKey = reader["is_primary_key"] != DBNull.Value ? (bool)reader["is_primary_key"] : false;
            index.PadIndex = reader["pad_index"] != DBNull.Value ? (bool)reader["pad_index"] : false;
            index.IsFullTextKey = reader["is_full_text_key"] != DBNull.Value ? (bool)reader["is_full_text_key"] : false;
        }
    }
}
