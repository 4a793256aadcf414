// Stand-in for System.Data.SqlServerCe (SQL Server Compact is native Windows code and is not
// served): the classes and members this program calls, handing the work on to SQLite through
// Microsoft.Data.Sqlite. The one SQL Server Compact catalog view the program reads,
// INFORMATION_SCHEMA.TABLES, is answered from the file's own tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Creates the database file; it must not exist yet.</summary>
        public void CreateDatabase()
        {
            var builder = new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWriteCreate };
            if (IO.File.Exists(builder.DataSource))
                throw new InvalidOperationException("The database file already exists: " + builder.DataSource);
            using (var connection = new SqliteConnection(builder.ToString()))
            {
                connection.Open();
            }
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            // Like SQL Server Compact, opening never creates the file: SqlCeEngine does.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadWrite }.ToString());
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }
    }

    /// <summary>Only named by the program (it never begins one), so it holds nothing.</summary>
    public class SqlCeTransaction
    {
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        readonly List<SqlCeParameter> parameters = new List<SqlCeParameter>();

        public int Count { get { return parameters.Count; } }

        public SqlCeParameter this[int index] { get { return parameters[index]; } }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            parameters.Add(parameter);
            return parameter;
        }

        internal IEnumerable<SqlCeParameter> Items { get { return parameters; } }
    }

    public class SqlCeCommand
    {
        public SqlCeCommand()
        {
            Parameters = new SqlCeParameterCollection();
        }

        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeTransaction Transaction { get; set; }
        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Build())
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = Build())
                return command.ExecuteScalar();
        }

        public DbDataReader ExecuteReader()
        {
            return Build().ExecuteReader();
        }

        /// <summary>
        /// The command is built at each execution, because callers swap the connection and the
        /// parameter values of a cached instance between calls.
        /// </summary>
        SqliteCommand Build()
        {
            if (Connection == null)
                throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            SqliteCommand command = Connection.Inner.CreateCommand();
            command.CommandText = CommandText.Replace("INFORMATION_SCHEMA.TABLES",
                "(Select name as TABLE_NAME from sqlite_master where type = 'table')");
            foreach (SqlCeParameter parameter in Parameters.Items)
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            return command;
        }
    }
}
