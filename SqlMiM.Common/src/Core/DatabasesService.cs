/*
 * Lists the server's databases with one parameterized query on sys.databases. The query runs on a
 * fresh connection taken from Context.Current, and each row becomes a Model.Database through its
 * FillFromReader. Errors never reach the caller: they go to Notifier, so callers must check the
 * result for null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SqlMiM.Common.Trace;

namespace SqlMiM.Common.Core
{
    public class DatabasesService
    {
        static DatabasesService current;

        public static DatabasesService Current
        {
            get
            {
                // The instance is created on first use. It keeps no state of its own, so one
                // shared instance is enough.
                if (current == null)
                    current = new DatabasesService();
                return current;
            }
        }

        /// <summary>
        /// The databases of the server by name; the system databases (ids 1 to 4) only when
        /// getSystemDatabases is set. Returns null after a failure, which is notified.
        /// </summary>
        public List<Model.Database> GetDatabases(bool getSystemDatabases)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT database_id, name, create_date, compatibility_level, collation_name, user_access, user_access_desc, ");
            sb.AppendLine("       is_read_only, is_in_standby, is_auto_close_on, is_auto_shrink_on, state, state_desc, ");
            sb.AppendLine("       snapshot_isolation_state, snapshot_isolation_state_desc, recovery_model, recovery_model_desc, ");
            sb.AppendLine("       is_auto_create_stats_on, is_auto_update_stats_on, is_fulltext_enabled ");
            sb.AppendLine("FROM sys.databases ");
            // The bit parameter lets a single statement serve both cases. With 1 every row passes.
            // With 0 only rows with database_id above 4 pass, so master (id 1) is left out while a
            // user database with id 5 is kept.
            sb.AppendLine("WHERE @GetSystemDatabases = 1 OR database_id > 4 ");
            sb.AppendLine("ORDER BY name ");

            try
            {
                // Context.Current throws InvalidOperationException when no Context exists. That
                // exception is inside the try, so it is also notified and gives null.
                using (SqlConnection connection = Context.Current.GetConnection())
                using (SqlCommand command = new SqlCommand(sb.ToString(), connection))
                {
                    // The flag is sent as a typed bit parameter instead of being spliced into the
                    // query text.
                    command.Parameters.Add("@GetSystemDatabases", SqlDbType.Bit).Value = getSystemDatabases;
                    connection.Open();
                    List<Model.Database> databases = new List<Model.Database>();
                    // The reader is disposed before the connection, so the list is complete before
                    // the connection closes.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            databases.Add(Model.Database.FillFromReader(reader));
                    }
                    return databases;
                }
            }
            catch (Exception ex)
            {
                // Notify writes the exception to the trace and raises Notified on this thread
                // before null is returned.
                Notifier.Current.Notify(ex);
            }
            return null;
        }
    }
}
