/*
 * Collects a snapshot of a SQL Server instance for display. GetServerInfos opens one connection
 * from the shared context and runs three queries on it in turn: general server details, then a
 * one-row set of activity statistics, then per-database I/O totals. The two statistics queries are
 * text built once by lazily cached properties on the shared instance returned by Current. Each
 * call wraps that text in fresh SqlCommand objects. Errors go to the notifier rather than being
 * thrown, so callers receive null or a partly filled ServerInfo instead of an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SqlMiM.Common;
using SqlMiM.Common.Model;
using SqlMiM.SqlServer.Model;


namespace SqlMiM.SqlServer.Core
{
    public class ServerInfoServices
    {

        #region Constructor
        public ServerInfoServices()
        {


        }
        #endregion

        #region Singleton
        /// <summary>
        /// Backing field for Current; it stays null until Current is first read, which then creates
        /// the instance and keeps it for every later read.
        /// </summary>
        private static ServerInfoServices current;

        /// <summary>
        /// Current ServerInfoServices
        /// </summary>
        public static ServerInfoServices Current
        {
            get
            {
                if (current == null)
                {
                    current = new ServerInfoServices();
                }
                return current;
            }
        }
        #endregion


        /// <summary>
        /// Returns null when the first query yields no rows or fails before the result object
        /// exists. If a later query fails, the object comes back with only the parts read before
        /// the failure; for example, an error in the I/O query leaves details and statistics filled
        /// and InputsOutuputs empty.
        /// </summary>
        public Model.ServerInfo GetServerInfos()
        {
            Model.ServerInfo res = null;
            SqlConnection conn = SqlMiM.Common.Context.Current.GetConnection();

            SqlDataReader rdr = null;
            try
            {
                // Each call runs its own commands from the cached texts, on its own new
                // connection, so concurrent calls do not overwrite each other's connection.
                SqlCommand selectServerInfos = new SqlCommand(Common.Core.ServerServices.Current.SelectServerInfosCommand.CommandText, conn);
                SqlCommand selectServerStatistics = new SqlCommand(SelectServerStatisticsCommand.CommandText, conn);
                SqlCommand selectServerIO = new SqlCommand(SelectServerIOCommand.CommandText, conn);
                conn.Open();


                // 1st request
                rdr = selectServerInfos.ExecuteReader();
                // Returning here still runs the finally block, which closes and disposes the open
                // reader and connection.
                if (!rdr.HasRows) return null;

                res = new ServerInfo();
                // Every row is handed to FillFromReader with the same ServerInfo, so all rows are
                // applied to one object.
                while (rdr.Read())
                {
                    Common.Model.Server.FillFromReader(rdr, res);

                }
                // A SqlConnection allows only one open data reader at a time by default, so each
                // reader is closed before the next ExecuteReader on the same connection.
                rdr.Close();

                // 2nd request
                rdr = selectServerStatistics.ExecuteReader();
                while (rdr.Read())
                {
                    // Each statistics column comes from a variable declared int or DateTime in the
                    // query, so the casts match. A variable that no SELECT assigned comes back as
                    // DBNull and is replaced by zero, or by the current time for LoginUpTime; for
                    // example, if no counter name matches User Connections, UserConnections
                    // becomes 0.
                    res.LoginUpTime = (rdr["LoginUpTime"] != DBNull.Value) ? (DateTime)rdr["LoginUpTime"] : DateTime.Now;
                    res.ActiveSessionsCount = (rdr["ActiveSessionsCount"] != DBNull.Value) ? (int)rdr["ActiveSessionsCount"] : 0;
                    res.ActiveTransactionCount = (rdr["ActiveTransactionCount"] != DBNull.Value) ? (int)rdr["ActiveTransactionCount"] : 0;
                    res.TotalServerMemory = (rdr["TotalServerMemory"] != DBNull.Value) ? (int)rdr["TotalServerMemory"] : 0;
                    res.UserConnections = (rdr["UserConnections"] != DBNull.Value) ? (int)rdr["UserConnections"] : 0;
                    res.LogicalConnections = (rdr["LogicalConnections"] != DBNull.Value) ? (int)rdr["LogicalConnections"] : 0;
                    res.DatabasesCount = (rdr["DatabasesCount"] != DBNull.Value) ? (int)rdr["DatabasesCount"] : 0;
                }
                rdr.Close();


                // 3rd request
                rdr = selectServerIO.ExecuteReader();
                while (rdr.Read())
                {
                    ServerInputOutput ios = new ServerInputOutput();
                    ios.DatabaseName = rdr["dbname"] as string;
                    // The query sums bigint columns, which yields bigint, hence the long casts;
                    // dbname is never null because the query substitutes a label for a missing
                    // database name.
                    ios.TotalIO = (rdr["total_io"] != DBNull.Value) ? (long)rdr["total_io"] : 0;
                    ios.TotalReads = (rdr["total_logical_reads"] != DBNull.Value) ? (long)rdr["total_logical_reads"] : 0;
                    ios.TotalWrites = (rdr["total_logical_writes"] != DBNull.Value) ? (long)rdr["total_logical_writes"] : 0;

                    // Rows arrive ordered by total I/O from largest to smallest, and the list
                    // keeps that order.
                    res.InputsOutuputs.Add(ios);
                }
                rdr.Close();

                conn.Close();

            }
            catch (SqlException sqlE)
            {
                Common.Trace.Notifier.Current.Notify(sqlE);
            }
            catch (Exception ex)
            {
                Common.Trace.Notifier.Current.Notify(ex);
            }
            finally
            {
                // Covers the early return and any exception, where the explicit Close in the try
                // block was not reached.
                if (conn.State != ConnectionState.Closed)
                    conn.Close();
                if (rdr != null)
                {
                    rdr.Dispose();
                    rdr = null;
                }
                if (conn != null)
                {
                    conn.Dispose();
                    conn = null;
                }
            }
            return res;

        }



        /// <summary>
        /// The command text is built once and reused; each call runs it on its own command.
        /// </summary>
        SqlCommand selectServerStatisticsCommand = null;
        /// <summary>
        /// Declares one variable per figure, fills each with a separate SELECT, then returns them
        /// all as a single row. Server start time is taken as the login time of session 1, a system
        /// session, and memory is the Total Server Memory counter in KB. Counter names are matched
        /// with LIKE and wildcards, so when several counter rows match, the variable ends up
        /// holding the value from one of them.
        /// </summary>
        internal SqlCommand SelectServerStatisticsCommand
        {
            get
            {
                if (selectServerStatisticsCommand == null)
                {
                    StringBuilder cmdText = new StringBuilder();
                    cmdText.AppendLine("    Declare @DatabasesCount int, @LoginUpTime DateTime, @ActiveSessionsCount int, @ActiveTransactionCount int, @TotalServerMemory int, @UserConnections int, @LogicalConnections int; ");
                    cmdText.AppendLine("    select @LoginUpTime = login_time from sys.sysprocesses where spid=1 ");
                    cmdText.AppendLine("    Select @ActiveSessionsCount = COUNT(distinct(s.session_id))  ");
                    cmdText.AppendLine("    from sys.dm_exec_sessions s where s.is_user_process = 1 and s.status='running' ");
                    cmdText.AppendLine("    Select @ActiveTransactionCount = COUNT(at.transaction_id) ");
                    cmdText.AppendLine("    from sys.dm_tran_active_transactions at  ");
                    cmdText.AppendLine("    where at.transaction_state = 2 or ( at.transaction_type = 4 and at.dtc_state = 1) ");
                    cmdText.AppendLine("    Select @TotalServerMemory = cntr_value ");
                    cmdText.AppendLine("    from sys.dm_os_performance_counters at  ");
                    cmdText.AppendLine("    where counter_name like '%Total Server Memory (KB)%' ");
                    cmdText.AppendLine("    Select @UserConnections = cntr_value ");
                    cmdText.AppendLine("    from sys.dm_os_performance_counters at  ");
                    cmdText.AppendLine("    where counter_name like '%User Connections%' ");
                    cmdText.AppendLine("    Select @LogicalConnections = cntr_value ");
                    cmdText.AppendLine("    from sys.dm_os_performance_counters at  ");
                    cmdText.AppendLine("    where counter_name like '%Logical Connections%' ");
                    cmdText.AppendLine("    Select @DatabasesCount = COUNT(*)  from sys.databases where state = 0 ");
                    cmdText.AppendLine("    Select\t@ActiveSessionsCount as ActiveSessionsCount,  ");
                    cmdText.AppendLine("    \t\t@ActiveTransactionCount as ActiveTransactionCount, ");
                    cmdText.AppendLine("    \t\t@TotalServerMemory as TotalServerMemory, ");
                    cmdText.AppendLine("    \t\t@UserConnections as UserConnections, ");
                    cmdText.AppendLine("    \t\t@LogicalConnections as LogicalConnections, ");
                    cmdText.AppendLine("    \t\t@DatabasesCount as DatabasesCount,  ");
                    cmdText.AppendLine("    \t\t@LoginUpTime as LoginUpTime  ");
                    // Filled before it is published, so a concurrent first caller never reads it
                    // without its text.
                    selectServerStatisticsCommand = new SqlCommand() { CommandType = CommandType.Text, CommandText = cmdText.ToString() };
                }
                return selectServerStatisticsCommand;
            }
        }



        /// <summary>
        /// Per-database I/O from the plan cache statistics. Each cached query's logical reads and
        /// writes are attributed to the database of its SQL text, rows with no database are grouped
        /// under one fixed label, and totals are summed per database. Only queries whose statistics
        /// are still cached are counted.
        /// </summary>
        SqlCommand selectServerIOCommand = null;
        internal SqlCommand SelectServerIOCommand
        {
            get
            {
                if (selectServerIOCommand == null)
                {
                    StringBuilder cmdText = new StringBuilder();
                    cmdText.AppendLine("    ;With mystats as (select\t ");
                    cmdText.AppendLine("    \t\ttotal_logical_reads, ");
                    cmdText.AppendLine("    \t\ttotal_logical_writes, ");
                    cmdText.AppendLine("    \t\t(total_logical_reads + total_logical_writes) as  total_io, ");
                    cmdText.AppendLine("    \t\tcase when db_name(dbid) is null then 'Adhoc Queries' else  db_name(dbid) end as dbname ");
                    cmdText.AppendLine("    from sys.dm_exec_query_stats s1  ");
                    cmdText.AppendLine("    cross apply sys.dm_exec_sql_text(sql_handle) as  s2) ");
                    cmdText.AppendLine("    Select\tdbname, ");
                    cmdText.AppendLine("    \t\tSUM(total_logical_reads) as total_logical_reads, ");
                    cmdText.AppendLine("    \t\tSUM(total_logical_writes) as total_logical_writes, ");
                    cmdText.AppendLine("    \t\tSUM(total_io) as total_io ");
                    cmdText.AppendLine("    \t\tfrom mystats ");
                    cmdText.AppendLine("    Group By dbname ");
                    cmdText.AppendLine("    Order By total_io desc ");

                    // Filled before it is published, so a concurrent first caller never reads it
                    // without its text.
                    selectServerIOCommand = new SqlCommand() { CommandType = CommandType.Text, CommandText = cmdText.ToString() };
                }
                return selectServerIOCommand;
            }
        }


    }
}
