/*
 * Reads the connected server's properties with one SELECT of SERVERPROPERTY values, each cast to a
 * fixed SQL type, and passes the row to Model.Server.FillFromReader. The query text is built
 * lazily and cached on a SqlCommand that is never executed itself. GetServer copies that text into
 * a new command bound to the caller's connection. The caller owns the connection, and GetServer
 * opens and closes it only when openConnection asks for it.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SqlMiM.Common.Core
{
    public class ServerServices
    {
        static ServerServices current;

        public static ServerServices Current
        {
            get
            {
                if (current == null)
                    current = new ServerServices();
                return current;
            }
        }

        /// <summary>
        /// This command holds only text and has no connection, so sharing it never ties it to one
        /// caller's connection.
        /// </summary>
        SqlCommand selectServerInfosCommand;

        /// <summary>
        /// Built once; callers run its text on their own command. The columns are the ones
        /// Server.FillFromReader reads, in the types it unboxes.
        /// </summary>
        public SqlCommand SelectServerInfosCommand
        {
            get
            {
                if (selectServerInfosCommand == null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("SELECT CAST(SERVERPROPERTY('BuildClrVersion') AS nvarchar(128)) AS BuildClrVersionString, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('ServerName') AS nvarchar(128)) AS ServerName, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('Collation') AS nvarchar(128)) AS Collation, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) AS Edition, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('EngineEdition') AS int) AS EngineEdition, ");
                    // Case sensitivity is tested by comparing N'a' with N'A' under the collation
                    // in force for the query. If they compare equal the collation ignores case and
                    // the column is 0, otherwise it is 1.
                    sb.AppendLine("       CAST(CASE WHEN N'a' = N'A' THEN 0 ELSE 1 END AS bit) AS IsCaseSensitive, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('IsClustered') AS bit) AS IsClustered, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('IsFullTextInstalled') AS bit) AS IsFullTextInstalled, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('IsSingleUser') AS bit) AS IsSingleUser, ");
                    // @@MAX_PRECISION is cast to tinyint so the reader returns a byte rather than
                    // an int.
                    sb.AppendLine("       CAST(@@MAX_PRECISION AS tinyint) AS MaxPrecision, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('MachineName') AS nvarchar(128)) AS NetName, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('ProductLevel') AS nvarchar(128)) AS ProductLevel, ");
                    // This property is cast to datetime, so the reader gets a DateTime value
                    // rather than text.
                    sb.AppendLine("       CAST(SERVERPROPERTY('ResourceLastUpdateDateTime') AS datetime) AS ResourceLastUpdateDateTime, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('ResourceVersion') AS nvarchar(128)) AS ResourceVersionString, ");
                    sb.AppendLine("       CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) AS VersionString ");
                    // Filled before it is published, so a concurrent first caller never reads it
                    // without its text.
                    selectServerInfosCommand = new SqlCommand() { CommandType = CommandType.Text, CommandText = sb.ToString() };
                }
                return selectServerInfosCommand;
            }
        }

        /// <summary>
        /// Reads the server's properties. With openConnection the connection is opened here and
        /// closed again; otherwise it must be open already. Errors are thrown to the caller.
        /// </summary>
        public Model.Server GetServer(SqlConnection connection, bool openConnection)
        {
            Model.Server server = new Model.Server();
            // A new command is built on each call, so the cached one is never bound to a
            // connection or run.
            SqlCommand command = new SqlCommand(SelectServerInfosCommand.CommandText, connection);
            // The connection is opened before the try. If Open fails, the finally block is not
            // reached and no Close is attempted on a connection that never opened.
            if (openConnection)
                connection.Open();
            try
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // The query returns a single row, so FillFromReader runs once and fills the
                    // server object created above.
                    while (reader.Read())
                        Model.Server.FillFromReader(reader, server);
                }
            }
            finally
            {
                // Close sits in finally, so it also runs when the reader throws. The exception
                // still propagates to the caller afterwards.
                if (openConnection)
                    connection.Close();
            }
            return server;
        }
    }
}
