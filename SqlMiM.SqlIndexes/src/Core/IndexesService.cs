/*
 * Reads index diagnostics from SQL Server for one database and turns each row into a model object
 * for the index pages. Each public Get method follows the same path: take a connection for the
 * database name from Context, build the command with its matching internal builder, open the
 * connection, and read every row into a new object stamped with the database id and name. The
 * fragmentation query reads its TOP count and threshold from the IndexOptionsPage configuration on
 * every call. Errors go to Notifier and give null, and an empty result also gives null, because
 * the list is only created when rows exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using SqlMiM.Common;
using SqlMiM.SqlIndexes.Model;
using SqlMiM.SqlIndexes.Options;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlIndexes.Core
{
    public class IndexesService
    {
        #region Properties

        /// <summary>
        /// Holds the shared instance. The service keeps no other state, so one instance serves
        /// every caller.
        /// </summary>
        static IndexesService current;
        public static IndexesService Current
        {
            get
            {
                // The instance is created on the first read of Current and reused afterwards.
                if (current == null)
                {
                    current = new IndexesService();
                }
                return current;
            }
        }

        #endregion

        public List<FragmentedIndex> GetFragmentedIndexes(SqlMiM.Common.Model.Database db)
        {
            // The queries use DB_ID() and unqualified catalog views, so they report on whichever
            // database this connection is set to.
            SqlConnection srvConn = Context.Current.GetConnection(db.Name);
            SqlDataReader rdr = null;
            List<FragmentedIndex> indexes = null;
            try
            {
                SqlCommand sqlCommand = this.GetSelectDatabasesMostFragmentedIndexesCommand();
                sqlCommand.Connection = srvConn;
                srvConn.Open();
                rdr = sqlCommand.ExecuteReader();

                // The list is created only when the reader has rows, so a database with no
                // qualifying index yields null rather than an empty list.
                if (rdr.HasRows)
                {
                    indexes = new List<FragmentedIndex>();

                    while (rdr.Read())
                    {
                        FragmentedIndex index = new FragmentedIndex();
                        // FillFromReader fills the base Index fields from the same row. The lines
                        // below read the columns the fragmentation query adds on top of
                        // sys.indexes.
                        SqlMiM.Common.Model.Index.FillFromReader(rdr, index);

                        index.DatabaseId = db.Id;
                        index.DatabaseName = db.Name;
                        // Each unboxing cast must match the SQL type of its column.
                        // avg_fragmentation_in_percent is float, and page_count, user_seeks and
                        // user_scans are bigint. A NULL becomes 0, or a null DateTime for the date
                        // columns.
                        index.Avg_fragmentation_in_percent = rdr["avg_fragmentation_in_percent"] != DBNull.Value ? (double)rdr["avg_fragmentation_in_percent"] : 0;
                        index.Last_user_seek = rdr["last_user_seek"] == DBNull.Value ? (DateTime?)null : (DateTime?)rdr["last_user_seek"];
                        index.Last_user_scan = rdr["last_user_scan"] == DBNull.Value ? (DateTime?)null : (DateTime?)rdr["last_user_scan"];
                        index.Last_user_update = rdr["last_user_update"] == DBNull.Value ? (DateTime?)null : (DateTime?)rdr["last_user_update"];
                        index.Page_count = rdr["page_count"] != DBNull.Value ? (long)rdr["page_count"] : 0;
                        index.Rows = rdr["rows"] != DBNull.Value ? (int)rdr["rows"] : 0;
                        // size is the integer megabyte figure computed in the query, widened here
                        // to the double Size property. rows is the int column from sysindexes.
                        index.Size = rdr["size"] != DBNull.Value ? (int)rdr["size"] : 0;
                        index.User_scans = rdr["user_scans"] != DBNull.Value ? (long)rdr["user_scans"] : 0;
                        index.User_seeks = rdr["user_seeks"] != DBNull.Value ? (long)rdr["user_seeks"] : 0;

                        indexes.Add(index);
                    }
                    
                }

                // On success the reader and connection are closed before returning. The finally
                // block still runs afterwards and disposes both.
                rdr.Close();

                srvConn.Close();
                 
                return indexes;
            }
            catch (SqlException sqlException)
            {
                // SqlException and any other exception are both passed to Notifier and not
                // rethrown, so control falls through to the cleanup and then to return null.
                Notifier.Current.Notify(sqlException);
            }
            catch (Exception ex)
            {
                Notifier.Current.Notify(ex);
            }
            finally
            {
                // The connection is closed here if the try block left it open, which happens when
                // an exception is thrown after Open.
                if (srvConn.State != ConnectionState.Closed)
                    srvConn.Close();

                if (rdr != null)
                {
                    rdr.Dispose();
                    rdr = null;
                }

                if (srvConn != null)
                {
                    srvConn.Dispose();
                    srvConn = null;
                }
            }
            // This line is reached only after an exception was caught.
            return null;
        }

        public List<PotentialIndex> GetPotentialIndexes(SqlMiM.Common.Model.Database db)
        {

            SqlConnection srvConn = Context.Current.GetConnection(db.Name);
            SqlDataReader rdr = null;
            List<PotentialIndex> indexes = null;
            try
            {
                // This is the only command that takes the database id as a parameter, because the
                // missing-index views hold rows for every database on the server.
                SqlCommand sqlCommand = this.GetSelectDatabasesPotentialIndexesCommand(db.Id);
                sqlCommand.Connection = srvConn;
                srvConn.Open();
                rdr = sqlCommand.ExecuteReader();

                if (rdr.HasRows)
                {
                    indexes = new List<PotentialIndex>();

                    while (rdr.Read())
                    {
                        PotentialIndex index = new PotentialIndex();

                        index.DatabaseId = db.Id;
                        index.DatabaseName = db.Name;
                        // The three text columns are read with as string, so a NULL comes through
                        // as null instead of failing a cast.
                        index.DatabaseSchemaTable = rdr["database_schema_table"] as string;
                        index.IndexedColumns = rdr["indexed_columns"] as string;
                        index.IncludedColumns = rdr["included_columns"] as string;
                        index.PotentialUserSeeks = rdr["potential_user_seeks"] != DBNull.Value ? (long)rdr["potential_user_seeks"] : 0;
                        index.PotentialLastUserSeek = rdr["potential_last_user_seek"] == DBNull.Value ? (DateTime?)null : (DateTime?)rdr["potential_last_user_seek"];
                        index.PotentialUserScans = rdr["potential_user_scans"] != DBNull.Value ? (long)rdr["potential_user_scans"] : 0;
                        index.PotentialLastUserScan = rdr["potential_last_user_scan"] == DBNull.Value ? (DateTime?)null : (DateTime?)rdr["potential_last_user_scan"];
                        // potential_impact is cast to bigint in the query, so the (long) unbox matches
                        // it.
                        index.PotentialImpact = rdr["potential_impact"] != DBNull.Value ? (long)rdr["potential_impact"] : 0;
                        // avg_total_user_cost and avg_user_impact are float in the missing-index
                        // statistics, hence the double unbox.
                        index.PotentialReducedAvgUserCost = rdr["potential_reduced_avg_user_cost"] != DBNull.Value ? (double)rdr["potential_reduced_avg_user_cost"] : 0;
                        index.PotentialPctGainUserImpact = rdr["potential_pct_gain_user_impact"] != DBNull.Value ? (double)rdr["potential_pct_gain_user_impact"] : 0;

                        indexes.Add(index);
                    }

                }

                rdr.Close();

                srvConn.Close();

                return indexes;
            }
            catch (SqlException sqlException)
            {
                Notifier.Current.Notify(sqlException);
            }
            catch (Exception ex)
            {
                Notifier.Current.Notify(ex);
            }
            finally
            {
                if (srvConn.State != ConnectionState.Closed)
                    srvConn.Close();

                if (rdr != null)
                {
                    rdr.Dispose();
                    rdr = null;
                }

                if (srvConn != null)
                {
                    srvConn.Dispose();
                    srvConn = null;
                }
            }
            return null;
        }

        public List<UnusedIndex> GetUnusedIndexes(SqlMiM.Common.Model.Database db)
        {

            SqlConnection srvConn = Context.Current.GetConnection(db.Name);
            SqlDataReader rdr = null;
            List<UnusedIndex> indexes = null;
            try
            {
                SqlCommand sqlCommand = this.GetSelectDatabasesUnusedIndexesCommand();
                sqlCommand.Connection = srvConn;
                srvConn.Open();
                rdr = sqlCommand.ExecuteReader();
                if (rdr.HasRows)
                {
                    indexes = new List<UnusedIndex>();

                    while (rdr.Read())
                    {
                        UnusedIndex index = new UnusedIndex();
                        // UnusedIndex adds no fields of its own, so the row is mapped only through
                        // FillFromReader plus the database id and name.
                        SqlMiM.Common.Model.Index.FillFromReader(rdr, index);
                        index.DatabaseId = db.Id;
                        index.DatabaseName = db.Name;

                        indexes.Add(index);
                    }
                }

                rdr.Close();

                srvConn.Close();

                return indexes;
            }
            catch (SqlException sqlException)
            {
                Notifier.Current.Notify(sqlException);
            }
            catch (Exception ex)
            {
                Notifier.Current.Notify(ex);
            }
            finally
            {
                if (srvConn.State != ConnectionState.Closed)
                    srvConn.Close();

                if (rdr != null)
                {
                    rdr.Dispose();
                    rdr = null;
                }

                if (srvConn != null)
                {
                    srvConn.Dispose();
                    srvConn = null;
                }
            }
            return null;
        }

        internal SqlCommand GetSelectDatabasesMostFragmentedIndexesCommand()
        {
            StringBuilder sb = new StringBuilder();

            // Both settings are read from configuration on every call, so values committed on the
            // options page apply to the next load. The unboxing casts need the stored values to be
            // exactly int and byte.
            var configuration = Context.Current.Configuration[IndexOptionsPage.NAME];
            var maxIndexCount = (int)configuration.GetProperty(IndexOptionsPage.MAX_INDEX_COUNT_PROPERTY, IndexOptionsPage.MAX_INDEX_COUNT_DEFAULT_VALUE);
            var avgPercentFragmentation = (byte)configuration.GetProperty(IndexOptionsPage.AVG_PCT_FRAG_PROPERTY, IndexOptionsPage.AVG_PCT_FRAG_DEFAULT_VALUE);

            // The CTE keeps the N largest indexes of the current database that have a
            // usage-statistics row and at least one data page. size is reserved pages times 8 KB
            // divided by 1024, in whole megabytes. For example, 1280 reserved pages give
            // 8*1280/1024 = 10, and 100 pages give 0 by integer division.
            sb.AppendLine("    WITH ReallyUsedIndexes AS ");
            sb.AppendLine("    ( ");
            sb.AppendLine(string.Format("        SELECT top {0} i.id,i.name,i.indid, ((8* i.reserved)/1024) as size, i.rows, ", maxIndexCount.ToString()));
            sb.AppendLine("              [user_seeks] ,[user_scans] ,[last_user_seek], [last_user_scan], [last_user_update] ");
            sb.AppendLine("        FROM sysindexes i ");
            sb.AppendLine("        Inner Join sys.dm_db_index_usage_stats ius ON i.id = ius.object_id AND i.indid = ius.index_id AND ius.database_id = DB_ID() ");
            sb.AppendLine("        WHERE i.dpages > 0   ");
            sb.AppendLine("       ORDER BY size desc, rows desc ");
            sb.AppendLine("    ) ");

            // The outer query measures physical fragmentation in Detailed mode and keeps only
            // indexes also present in the CTE. This means the TOP limit is applied before the
            // fragmentation filter.
            sb.AppendLine("    SELECT  ");
            sb.AppendLine("          OBJECT_SCHEMA_NAME(SDDIPS.[object_id]) + '.' + OBJECT_NAME(SDDIPS.[object_id]) AS [object_name],  ");
            sb.AppendLine("          SI.*,  ");
            sb.AppendLine("          CAST(INDEXPROPERTY(SI.object_id, SI.name, N'IsPadIndex') AS bit) AS pad_index, ");
            sb.AppendLine("          CAST(INDEXPROPERTY(SI.object_id, SI.name, N'IsFulltextKey') AS bit) AS is_full_text_key, ");
            sb.AppendLine("          SDDIPS.[index_type_desc], SDDIPS.[avg_fragmentation_in_percent], ");
            sb.AppendLine("          ReallyUsedIndexes.size, ReallyUsedIndexes.rows, ");
            sb.AppendLine("          SDDIPS.page_count,  ");
            sb.AppendLine("           ReallyUsedIndexes.[user_seeks] ,ReallyUsedIndexes.[user_scans] , ");
            sb.AppendLine("          ReallyUsedIndexes.[last_user_seek] ,ReallyUsedIndexes.[last_user_scan], ReallyUsedIndexes.[last_user_update] ");
            sb.AppendLine("        FROM sys.[dm_db_index_physical_stats](DB_ID(), NULL, NULL, NULL, 'Detailed') SDDIPS ");
            sb.AppendLine("           inner Join sys.[indexes] SI ON SDDIPS.[object_id] = SI.[object_id]AND SDDIPS.[index_id] = SI.[index_id] ");
            sb.AppendLine("          inner join ReallyUsedIndexes ON ReallyUsedIndexes.id = SI.[object_id]AND ReallyUsedIndexes.indid = SI.[index_id] ");
            sb.AppendLine("        WHERE  ");
            sb.AppendLine("       ( ");
            // The filters keep indexes with more than two pages and index_id above 0, which leaves
            // out heaps. index_level 0 keeps only the leaf-level row of each index.
            sb.AppendLine("               SDDIPS.[page_count] > 2 ");
            sb.AppendLine("               AND SDDIPS.[index_id] > 0 ");
            // The threshold is a strict greater-than. With the default 15, an index at exactly 15
            // percent is left out.
            sb.AppendLine(string.Format("               AND SDDIPS.[avg_fragmentation_in_percent] > {0} ", avgPercentFragmentation.ToString()));
            sb.AppendLine("               AND SDDIPS.index_level = 0 ");
            sb.AppendLine("    ) ");
            // Rows come back with the most fragmented index first.
            sb.AppendLine("    ORDER BY SDDIPS.[avg_fragmentation_in_percent] desc;  ");

            return new SqlCommand()
            {
                CommandType = CommandType.Text,
                CommandText = sb.ToString()
            };
        }

        internal SqlCommand GetSelectDatabasesUnusedIndexesCommand()
        {
            StringBuilder sb = new StringBuilder();


            // The query lists indexes of the current database that have no row in
            // sys.dm_db_index_usage_stats. These are found by the left join together with the
            // d.index_id is null test.
            sb.AppendLine("select  OBJECT_SCHEMA_NAME(i.object_id) + '.' +  OBJECT_NAME(i.object_id) as object_Name, i.*, c.index_columns, ");
            sb.AppendLine("CAST(INDEXPROPERTY(i.object_id, i.name, N'IsPadIndex') AS bit) AS pad_index, ");
            sb.AppendLine("CAST(INDEXPROPERTY(i.object_id, i.name, N'IsFulltextKey') AS bit) AS is_full_text_key ");
            sb.AppendLine("from sys.indexes i   ");
            sb.AppendLine("left outer join sys.dm_db_index_usage_stats d on d.object_id = i.object_id and i.index_id = d.index_id and d.database_id = DB_ID()   ");
            sb.AppendLine("left outer join  ");
            // The derived table gives one row per index, holding its column names joined by
            // commas. FOR XML PATH builds ',A,B', and STUFF removes the first character to give
            // 'A,B'. DISTINCT is needed because sys.index_columns has one row per column.
            sb.AppendLine("	(select distinct object_id, index_id,  ");
            sb.AppendLine("		stuff((SELECT   ','+ col_name(object_id,column_id ) as 'data()'  ");
            sb.AppendLine("		FROM   sys.index_columns t2  where t1.object_id =t2.object_id  and t1.index_id = t2.index_id FOR XML PATH ('')),1,1,'')     ");
            sb.AppendLine("	 as 'index_columns' FROM  sys.index_columns t1  ) c on ");
            sb.AppendLine("c.index_id = i.index_id and c.object_id = i.object_id ");
            sb.AppendLine("where objectproperty(i.object_id, 'IsIndexable') = 1 -- Check if it's a potential Index ");
            sb.AppendLine("and d.index_id is null  ");
            // Heaps and clustered indexes are excluded, so only the other index types are
            // reported.
            sb.AppendLine("and i.type_desc not in ('heap','clustered')  ");
            sb.AppendLine("order by Object_Name     ");    
                    
            return new SqlCommand()
            {
                CommandType = CommandType.Text,
                CommandText = sb.ToString()
            };
        }

        internal SqlCommand GetSelectDatabasesPotentialIndexesCommand(int databaseId)
        {
            StringBuilder sb = new StringBuilder();

            // The query reads the missing-index suggestions SQL Server records, producing one row
            // per suggested index.
            sb.AppendLine("SELECT	mid.statement AS [database_schema_table], ");
            // indexed_columns puts the equality columns first, then the inequality columns. For
            // example, '[A], [B]' and '[C]' give '[A], [B], [C]'. With no equality columns, the
            // first COALESCE yields an empty string, giving '[C]'.
            sb.AppendLine("	    COALESCE(mid.equality_columns + ', ', SPACE(0)) + COALESCE(mid.inequality_columns, SPACE(0)) as indexed_columns,  ");
            sb.AppendLine("	    mid.included_columns,  ");

            sb.AppendLine("	    migs.user_seeks as potential_user_seeks,  ");
            sb.AppendLine("	    migs.last_user_seek as potential_last_user_seek,  ");
            sb.AppendLine("	    migs.user_scans as potential_user_scans,  ");
            sb.AppendLine("	    migs.last_user_scan as potential_last_user_scan,  ");
            // For example, cost 2.5, impact 40, 6 seeks and 4 scans give 2.5 * 40 * 10 = 1000. The
            // cast to bigint drops any fraction.
            sb.AppendLine("	    cast((migs.avg_total_user_cost * migs.avg_user_impact * (migs.user_scans + migs.user_seeks)) as bigint) as potential_impact, ");
            sb.AppendLine("	    migs.avg_total_user_cost as potential_reduced_avg_user_cost,  ");
            sb.AppendLine("	    migs.avg_user_impact as potential_pct_gain_user_impact ");

            sb.AppendLine("FROM		sys.dm_db_missing_index_details AS mid ");
            sb.AppendLine("INNER JOIN	sys.dm_db_missing_index_groups AS mig ON mig.index_handle = mid.index_handle ");
            sb.AppendLine("INNER JOIN	sys.dm_db_missing_index_group_stats  AS migs ON mig.index_group_handle=migs.group_handle ");

            // Filtering by parameter ties the rows to the id passed in, not to the connection's
            // current database.
            sb.AppendLine("WHERE mid.database_id = @DatabaseId ");
            // The order is ascending, so the lowest potential impact comes first.
            sb.AppendLine("ORDER BY potential_impact ");

            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = sb.ToString();

            // database_id in the missing-index view is smallint, so the parameter is declared
            // SmallInt and the id is narrowed to short.
            SqlParameter pDatabaseId = new SqlParameter("@DatabaseId", SqlDbType.SmallInt);
            pDatabaseId.Value = (short)databaseId;
            sqlCommand.Parameters.Add(pDatabaseId);
            
            return sqlCommand;
        }
 
    }
}
