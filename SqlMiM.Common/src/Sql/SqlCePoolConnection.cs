using System;
using System.Data.SqlServerCe;

namespace SqlMiM.Common.Sql
{
    /// <summary>
    /// An open SQL Server Compact connection, with the transaction that commands built on it join.
    /// </summary>
    public class SqlCePoolConnection : IDisposable
    {
        public SqlCePoolConnection(string connectionString)
        {
            SqlCeConnection = new SqlCeConnection(connectionString);
            SqlCeConnection.Open();
        }

        public SqlCeConnection SqlCeConnection { get; private set; }

        public SqlCeTransaction SqlCeTransaction { get; set; }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand() { Connection = SqlCeConnection, Transaction = SqlCeTransaction };
        }

        public void Dispose()
        {
            SqlCeConnection.Dispose();
        }
    }
}
