using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SqlMiM.Common.Interfaces;

namespace SqlMiM.Common
{
    /// <summary>
    /// The session the user logged in to: its connection string, the configuration store and the
    /// options pages that the plugin groups register.
    /// </summary>
    public class Context
    {
        static Context current;

        private readonly string connectionString;

        /// <summary>
        /// Each construction replaces the current context.
        /// </summary>
        public Context(string connectionString, IConfigurationService configuration)
        {
            this.connectionString = connectionString;
            Configuration = configuration;
            Options = new List<IOptionsPage>();
            current = this;
        }

        public static Context Current
        {
            get
            {
                if (current == null)
                    throw new InvalidOperationException("No Context created");
                return current;
            }
        }

        public IConfigurationService Configuration { get; private set; }

        public List<IOptionsPage> Options { get; private set; }

        /// <summary>
        /// A new, closed connection on the login's database.
        /// </summary>
        public SqlConnection GetConnection()
        {
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// A new, closed connection on the given database.
        /// </summary>
        public SqlConnection GetConnection(string databaseName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            builder.InitialCatalog = databaseName;
            return new SqlConnection(builder.ToString());
        }
    }
}
