/*
 * Reads SQL Server file statistics through ADO.NET and turns each result row into a model object
 * for the views. One shared instance, created on first read of Current, keeps three query
 * commands, each built once on first access. The two Get methods copy a command's text into a new
 * command on a fresh connection per call, read every row, and close everything in finally. Both
 * return null when the query yields no rows, and caught exceptions go to the notifier instead of
 * being rethrown, so callers must test for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SqlMiM.Common;
using System.Data.SqlClient;
using SqlMiM.Common.Trace;
using System.Data;
using SqlMiM.Common.Model;
using SqlMiM.SqlServer.Model;

namespace SqlMiM.SqlServer.Core
{
    public class SpaceManagementServices
    {
        #region static
        static SpaceManagementServices current;
        /// <summary>
        /// Creates the shared instance on first read; later reads return that same object.
        /// </summary>
        public static SpaceManagementServices Current
        {
            get
            {
                if( current == null )
                {
                    current = new SpaceManagementServices( );
                }
                return current;
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// Each of these stays null until its property below is first read, and only its
        /// CommandText (plus, for the data-files command, one parameter) is ever set.
        /// </summary>
        SqlCommand selectFileUsagesCommand;

        SqlCommand selectFileGroupsCommand;

        SqlCommand selectDataFilesCommand;
        #endregion
        #region ctors
        public SpaceManagementServices()
        {

        }

        #endregion
        #region Sql methods
        /// <summary>
        /// Runs the file usage query on the default connection and maps each row to a FilesStat. A
        /// DBNull counter becomes 0, but DatabaseName and DatabaseId are read without a DBNull
        /// test. For example, 300 reads and 200 writes summed over a database's files give Reads
        /// 300, Writes 200 and TotalIo 500.
        /// </summary>
        public List<FilesStat> GetFilesStatistics( )
        {
            List<FilesStat> results = null;
            // Each call gets its own connection, which is disposed in finally.
            SqlConnection cnx = Context.Current.GetConnection();
            SqlDataReader rd = null;
            try
            {
                // Each call runs its own command from the cached text, so concurrent callers of
                // the same instance do not overwrite each other's connection.
                SqlCommand command = new SqlCommand( SelectFileUsagesCommand.CommandText, cnx );
                cnx.Open( );
                rd = command.ExecuteReader( );
                // With no rows the list is never created, so the method returns null rather than
                // an empty list.
                if( rd.HasRows )
                {                    
                    results = new List<FilesStat>( );

                    while( rd.Read( ) )
                    {                        
                        FilesStat filesStat = new FilesStat( );
                        filesStat.DatabaseName = rd["DatabaseName"] as string;
                        // The query casts database_id to int so that this unboxing cast matches.
                        // The counts arrive as bigint sums and unbox as long, and the megabyte
                        // figures arrive as float, which maps to double.
                        filesStat.DatabaseId = (int)rd["DatabaseId"];
                        filesStat.Reads = rd["Reads"] != DBNull.Value ? (long)rd["Reads"] : 0;
                        filesStat.ReadsMo = rd["ReadsMo"] != DBNull.Value ? (double)rd["ReadsMo"] : 0;

                        filesStat.Writes = rd["Writes"] != DBNull.Value ? (long)rd["Writes"] : 0;
                        filesStat.WritesMo = rd["WritesMo"] != DBNull.Value ? (double)rd["WritesMo"] : 0;

                        filesStat.TotalIo = rd["TotalIo"] != DBNull.Value ? (long)rd["TotalIo"] : 0;
                        filesStat.TotalIoMo = rd["TotalIoMo"] != DBNull.Value ? (double)rd["TotalIoMo"] : 0;

                        results.Add( filesStat );  
                    }
                }
                // On success these lines release the reader and the connection. The finally block
                // repeats the close and disposal for the path where an exception skipped them.
                rd.Close();
                cnx.Close( );
            }
            catch (SqlException sex)
            {
                // Exceptions are reported and swallowed. The method then returns null, or the rows
                // read before the failure if the list was already created.
                Notifier.Current.Notify( sex );
            }
            catch( Exception ex )
            {
                Notifier.Current.Notify( ex );
            }
            finally
            {
                if( cnx.State != ConnectionState.Closed )
                    cnx.Close( );

                if( rd != null )
                {
                    rd.Dispose( );
                    rd = null;
                }

                if( cnx != null )
                {
                    cnx.Dispose( );
                    cnx = null;
                }

            }
            return results;
        }

        /// <summary>
        /// Connects to db's own database, because sys.database_files and FILEPROPERTY report on the
        /// database the connection is in. Each row becomes a FileGroup labelled with db.Name.
        /// </summary>
        public List<FileGroup> GetFileGroupsStatistics( Database db )
        {
            List<FileGroup> results = null;
            SqlConnection cnx = Context.Current.GetConnection(db.Name);
            SqlDataReader rd = null;
            try
            {
                SqlCommand command = new SqlCommand( SelectFileGroupsCommand.CommandText, cnx );
                cnx.Open();
                rd = command.ExecuteReader();
                if( rd.HasRows )
                {
                    results = new List<FileGroup>( );
                    
                    while(rd.Read())
                    {
                        FileGroup fileg = new FileGroup();                        
                        fileg.DatabaseName = db.Name;
                        fileg.FileGroupName = rd["FgName"] as string;
                        fileg.FilesCount = rd["NbFiles"] != System.DBNull.Value ? (int)rd["NbFiles"] : 0 ;
                        fileg.CurrentSize = rd["CurrentSizeMB"] != System.DBNull.Value ? (double)rd["CurrentSizeMB"] : 0;
                        fileg.FreeSpace = rd["FreeSpaceMB"] != System.DBNull.Value ? (double)rd["FreeSpaceMB"] : 0;
                        fileg.SpaceUsed = rd["SpaceUsed"] != System.DBNull.Value ? (double)rd["SpaceUsed"] : 0;

                        // Filegroups whose files total zero size are left out. If every row is
                        // zero, the method returns an empty list rather than null.
                        if( fileg.CurrentSize > 0)
                            results.Add( fileg );
                    }
                    
                }
                rd.Close();
                cnx.Close();
            }
            catch (SqlException sex)
            {
                Notifier.Current.Notify( sex );
            }
            catch( Exception ex )
            {
                Notifier.Current.Notify( ex );
            }
            finally
            {                
                if(cnx.State != ConnectionState.Closed)
                    cnx.Close();

                if(rd!= null)
                {
                    rd.Dispose();
                    rd=null;
                }

                if(cnx != null)
                {
                    cnx.Dispose();
                    cnx=null;
                }

            }
            return results;
        }

        internal SqlCommand SelectFileUsagesCommand
        {
            get
            {
                if (selectFileUsagesCommand == null)
                {
                    StringBuilder sb = new StringBuilder();
                                       
                    sb.AppendLine( "    Declare @OneMo float; Set @OneMo = cast ((1024 * 1024) as float); " );                  
                    sb.AppendLine( "    SELECT  vfs.sample_ms  as EllapsedTimeMs "  );
                    sb.AppendLine( "    , db_name(vfs.database_id) as DatabaseName  "  );
                    sb.AppendLine( "    , Cast(vfs.database_id as int) as DatabaseId  "  );                    
                    sb.AppendLine( "    , sum(vfs.num_of_bytes_read / @OneMo) as [ReadsMo] "  );
                    sb.AppendLine( "    , sum(vfs.num_of_reads) as [Reads] "  );
                    sb.AppendLine( "    , sum(vfs.num_of_bytes_written / @OneMo) as [WritesMo] "  );
                    sb.AppendLine( "    , sum(vfs.num_of_writes) as [Writes] "  );
                    sb.AppendLine( "    , sum(vfs.num_of_bytes_read + vfs.num_of_bytes_written) / @OneMo as [TotalIoMo] "  );
                    sb.AppendLine( "    , sum(vfs.num_of_writes + vfs.num_of_reads) as [TotalIo] "  );
                    sb.AppendLine( "    From sys.dm_io_virtual_file_stats(null, null) vfs "  );
                    // Leaves out files whose sys.master_files entry for the same database has type
                    // 1, and rows with a database_id of 4 or less.
                    sb.AppendLine("    Where vfs.file_id not in (Select mf.file_id from sys.master_files mf where mf.type = 1 and mf.database_id = vfs.database_id) " );                 
                    sb.AppendLine( "    And vfs.database_id > 4 "  );
                    sb.AppendLine( "    Group by vfs.sample_ms, vfs.database_id "  );
                    sb.AppendLine( "    Order By DatabaseName asc"  );

                    // Filled before it is published, so a concurrent first caller never reads it
                    // without its text.
                    selectFileUsagesCommand = new SqlCommand() { CommandType = CommandType.Text, CommandText = sb.ToString() };
                }
                return selectFileUsagesCommand;
            }
        }

        /// <summary>
        /// sys.database_files gives size in 8 KB pages and FILEPROPERTY 'SpaceUsed' also counts
        /// pages, so dividing by 128 gives megabytes. A file of 12,800 pages with 2,560 used
        /// reports CurrentSizeMB 100, SpaceUsed 20 and FreeSpaceMB 80, summed over each filegroup's
        /// files.
        /// </summary>
        internal SqlCommand SelectFileGroupsCommand
        {
            get
            {
                if( selectFileGroupsCommand == null )
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("    SELECT fg.name AS FgName, " );
                    sb.AppendLine("    count(f.name) AS NbFiles,  " );
                    sb.AppendLine("    sum(f.size/cast(128 as float)) AS CurrentSizeMB, " );
                    sb.AppendLine("    sum(CAST(FILEPROPERTY(f.name, 'SpaceUsed') AS float)/cast(128 as float)) as SpaceUsed, " );
                    sb.AppendLine("    sum(f.size/cast(128 as float)-CAST(FILEPROPERTY(f.name, 'SpaceUsed') AS float)/cast(128 as float)) AS FreeSpaceMB " );
                    sb.AppendLine("    FROM sys.database_files f " );
                    sb.AppendLine("    inner join sys.filegroups fg on fg.data_space_id = f.data_space_id " );
                    sb.AppendLine("    group by fg.name " );

                    // Filled before it is published, so a concurrent first caller never reads it
                    // without its text.
                    selectFileGroupsCommand = new SqlCommand( ) { CommandType = CommandType.Text, CommandText = sb.ToString( ) };
                }
                return selectFileGroupsCommand;
            }
        }


        internal SqlCommand SelectDataFilesCommand
        {
            get
            {
                if( selectDataFilesCommand == null )
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine( "    Select " );
                    // Percentage growth is returned as the raw percent. Otherwise growth in pages
                    // becomes megabytes, so 1,280 pages gives 10.
                    sb.AppendLine( "    CAST(CASE f.is_percent_growth WHEN 1 THEN f.growth ELSE f.growth / cast(128 as float) END AS float) AS growth, " );
                    // growthType is is_percent_growth unless growth is 0. In that case it is 0 for
                    // type 2 files and 99 for any other type.
                    sb.AppendLine( "    CAST(CASE when f.growth=0 THEN (CASE WHEN f.type = 2 THEN 0 ELSE 99 END) ELSE f.is_percent_growth END AS int) AS growthType, " );
                    sb.AppendLine( "    f.name,  " );
                    sb.AppendLine( "    f.type,  " );
                    // A max_size of -1 is passed through as -1 instead of being divided by 128.
                    sb.AppendLine( "    CAST(CASE when f.max_size=-1 then -1 else f.max_size / cast(128 as float) END as float ) AS maxSizeMB, " );
                    sb.AppendLine( "    f.size / cast(128 as float) as sizeMB, " );
                    sb.AppendLine( "    f.size/ cast(128 as float) -CAST(FILEPROPERTY(f.name, 'SpaceUsed') AS float)/ cast(128 as float) AS freeSpaceMB , " );
                    sb.AppendLine( "    CAST(FILEPROPERTY(f.name, 'SpaceUsed') AS float) / cast(128 as float) as spaceUsed " );
                    sb.AppendLine( "    from sys.database_files AS f " );
                    sb.AppendLine( "    inner join sys.filegroups fg on fg.data_space_id = f.data_space_id " );
                    sb.AppendLine( "    where fg.name = @fgName" );
                    sb.AppendLine( "    order by f.type, f.name " );
                    
                    selectDataFilesCommand = new SqlCommand( );
                    selectDataFilesCommand.CommandType = CommandType.Text;
                    selectDataFilesCommand.CommandText = sb.ToString( );

                    // The VarChar parameter is added without a value, so code that executes this
                    // command has to set @fgName first.
                    SqlParameter p = new SqlParameter();
                    p.SqlDbType = System.Data.SqlDbType.VarChar;
                    p.ParameterName = "@fgName";

                    selectDataFilesCommand.Parameters.Add( p );
                    
                }
                return selectDataFilesCommand;
            }
        }
        #endregion
    }
}
