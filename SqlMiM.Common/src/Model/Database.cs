/*
 * Holds one database's catalog settings as a plain object, built one row at a time from a
 * SqlDataReader by FillFromReader. The byte properties keep the raw codes, and each paired
 * Description string keeps the text form.
 */
using System;
using System.Data.SqlClient;

namespace SqlMiM.Common.Model
{
    public class Database
    {
        public int Id { get; set; }

        public String Name { get; set; }

        public DateTime CreatedDate { get; set; }

        public Byte CompatibilityLevel { get; set; }

        public String CollationName { get; set; }

        public Byte UserAccess { get; set; }

        public String UserAccessDescription { get; set; }

        public Boolean IsReadOnly { get; set; }

        public Boolean IsStandBy { get; set; }

        public Boolean IsAutoClose { get; set; }

        public Boolean IsAutoShrink { get; set; }

        public Boolean IsAutoUpdateStats { get; set; }

        public Boolean IsAutoCreateStats { get; set; }

        public Boolean IsFullTextEnabled { get; set; }

        public Byte State { get; set; }

        public String StateDescription { get; set; }

        public Byte SnapshotIsolationState { get; set; }

        public String SnapshotIsolationStateDescription { get; set; }

        public Byte RecoveryModel { get; set; }

        public String RecoveryModelDescription { get; set; }

        /// <summary>
        /// Reads the row the reader is currently on, so the caller must already have called Read
        /// and got true. The reader is neither advanced nor closed here, so reading several rows
        /// means calling this once per row.
        /// </summary>
        public static Database FillFromReader(SqlDataReader reader)
        {
            // Nulls are handled by column type: string columns go through as and end up null, byte
            // columns fall back to 0, and a null create_date becomes DateTime.Now, the time of
            // reading. The Int32 and Boolean columns are cast directly, so a DBNull there throws
            // InvalidCastException. Each cast also needs the exact CLR type, for example a tinyint
            // column for the byte properties.
            Database database = new Database()
            {
                Name = reader["name"] as String,
                Id = (Int32)reader["database_id"],
                CreatedDate = reader["create_date"]  != DBNull.Value ? (DateTime)reader["create_date"] : DateTime.Now,
                CompatibilityLevel = reader["compatibility_level"]  != DBNull.Value ? (Byte)reader["compatibility_level"] : (Byte)0,
                CollationName = reader["collation_name"] as String,
                UserAccess = reader["user_access"] != DBNull.Value ? (Byte)reader["user_access"] : (Byte)0,
                UserAccessDescription = reader["user_access_desc"] as String,
                IsReadOnly = (Boolean)reader["is_read_only"],
                IsStandBy = (Boolean)reader["is_in_standby"],
                IsAutoClose = (Boolean)reader["is_auto_close_on"],
                IsAutoShrink = (Boolean)reader["is_auto_shrink_on"],
                State = reader["state"] != DBNull.Value ? (Byte)reader["state"] : (Byte)0,
                StateDescription = reader["state_desc"] as String,
                SnapshotIsolationState = reader["snapshot_isolation_state"] != DBNull.Value ? (Byte)reader["snapshot_isolation_state"] : (Byte)0,
                SnapshotIsolationStateDescription = reader["snapshot_isolation_state_desc"] as String,
                RecoveryModel = reader["recovery_model"] != DBNull.Value ? (Byte)reader["recovery_model"] : (Byte)0,
                RecoveryModelDescription = reader["recovery_model_desc"] as String,
                IsAutoCreateStats = (Boolean)reader["is_auto_create_stats_on"],
                IsAutoUpdateStats = (Boolean)reader["is_auto_update_stats_on"],
                IsFullTextEnabled = (Boolean)reader["is_fulltext_enabled"]
            };                                   

            return database;
        }
    }
}
