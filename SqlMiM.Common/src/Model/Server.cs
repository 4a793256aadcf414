/*
 * Holds instance-level properties of a SQL Server as a plain data object. FillFromReader fills all
 * of them in one pass from the current row of a SqlDataReader whose column names equal the
 * property names.
 */
namespace SqlMiM.Common.Model {
    using Microsoft.SqlServer.Management.Smo;
    using System;
    using System.Data.SqlClient;

    public class Server {
        public System.Boolean IsCaseSensitive { get; set; }

        public System.Boolean IsFullTextInstalled { get; set; }

        public System.Byte MaxPrecision { get; set; }

        public System.String VersionString { get; set; }

        public System.String ServerName { get; set; }

        public System.String Edition { get; set; }

        public System.String ProductLevel { get; set; }

        public System.Boolean IsClustered { get; set; }

        public System.Boolean IsSingleUser { get; set; }

        public System.Int32 EngineEdition { get; set; }

        public System.String ResourceVersionString { get; set; }

        public System.DateTime ResourceLastUpdateDateTime { get; set; }

        public System.DateTime LoginUpTime { get; set; }

        public System.String BuildClrVersionString { get; set; }

        public System.String Collation { get; set; }

        public System.String NetName { get; set; }

        /// <summary>
        /// Reads the reader's current row, so the caller must have advanced it with Read() first.
        /// String columns use 'as string', so DBNull becomes null; the other columns check for
        /// DBNull and fall back to 0 or false. A column missing from the result set throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void FillFromReader(SqlDataReader reader, Server server) {
            server.BuildClrVersionString = reader["BuildClrVersionString"] as string;
            server.ServerName = reader["ServerName"] as string;
            server.Collation = reader["Collation"] as string;
            server.Edition = reader["Edition"] as string;
            // The direct casts require exact column types: EngineEdition must arrive as int and
            // MaxPrecision as a tinyint (byte); any other numeric type throws
            // InvalidCastException.
            server.EngineEdition = reader["EngineEdition"] != DBNull.Value ? (int)reader["EngineEdition"] : 0;
            server.IsCaseSensitive = reader["IsCaseSensitive"] != DBNull.Value ? (bool)reader["IsCaseSensitive"] : false;
            server.IsClustered = reader["IsClustered"] != DBNull.Value ? (bool)reader["IsClustered"] : false;
            server.IsFullTextInstalled = reader["IsFullTextInstalled"] != DBNull.Value ? (bool)reader["IsFullTextInstalled"] : false;
            server.IsSingleUser = reader["IsSingleUser"] != DBNull.Value ? (bool)reader["IsSingleUser"] : false;
            server.MaxPrecision = reader["MaxPrecision"] != DBNull.Value ? (byte)reader["MaxPrecision"] : (byte)0;
            server.NetName = reader["NetName"] as string;
            server.ProductLevel = reader["ProductLevel"] as string;
            // A NULL update time is replaced by the local clock at fill time, not by a value from
            // the server.
            server.ResourceLastUpdateDateTime = reader["ResourceLastUpdateDateTime"] != DBNull.Value ? (DateTime)reader["ResourceLastUpdateDateTime"] : DateTime.Now;
            server.ResourceVersionString = reader["ResourceVersionString"] as string;
            server.VersionString = reader["VersionString"] as string;
        }
    }
}
