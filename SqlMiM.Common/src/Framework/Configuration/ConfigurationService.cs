using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using SqlMiM.Common.Interfaces;
using SqlMiM.Common.Sql;

namespace SqlMiM.Common.Framework.Configuration
{
    /// <summary>
    /// Configuration store in a SQL Server Compact file, one Configurations row per plugin and
    /// property, the value kept as text beside the name of its type.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        private readonly string fileName;
        private readonly Dictionary<string, ConfigurationObject> objects = new Dictionary<string, ConfigurationObject>();
        // Plugin and name of each stored row, with the type and value text stored for it.
        private readonly Dictionary<string, string> storedRows = new Dictionary<string, string>();

        public ConfigurationService(string fileName)
        {
            this.fileName = fileName;
        }

        public string ConfigurationConnectionString
        {
            get { return "Data Source=" + fileName; }
        }

        /// <summary>
        /// A name never stored gives a new, empty object that the next Save writes.
        /// </summary>
        public ConfigurationObject this[string name]
        {
            get
            {
                ConfigurationObject value;
                if (!objects.TryGetValue(name, out value))
                {
                    value = new ConfigurationObject(name);
                    objects[name] = value;
                }
                return value;
            }
            set { objects[name] = value; }
        }

        /// <summary>
        /// Creates the file and its table when they are missing, then reads every row.
        /// </summary>
        public void Load()
        {
            objects.Clear();
            storedRows.Clear();
            using (SqlCePoolConnection connection = Open())
            using (DbDataReader reader = SqlCeCommands.CreateCommand(connection, SqlCeCommands.SELECT_ALL_CONFIGS).ExecuteReader())
            {
                while (reader.Read())
                {
                    string plugin = (string)reader["Plugin"], name = (string)reader["Name"];
                    string type = (string)reader["Type"], text = (string)reader["Value"];
                    this[plugin].SetProperty(name, Convert.ChangeType(text, Type.GetType(type), CultureInfo.InvariantCulture));
                    storedRows[plugin + "\n" + name] = type + "\n" + text;
                }
            }
        }

        /// <summary>
        /// Inserts the properties never stored and updates those whose value or type changed.
        /// </summary>
        public void Save()
        {
            using (SqlCePoolConnection connection = Open())
            {
                foreach (ConfigurationObject configuration in objects.Values)
                {
                    foreach (KeyValuePair<string, object> property in configuration.Properties)
                    {
                        string key = configuration.Name + "\n" + property.Key;
                        string type = property.Value.GetType().FullName;
                        string text = Convert.ToString(property.Value, CultureInfo.InvariantCulture);
                        string stored;
                        if (storedRows.TryGetValue(key, out stored) && stored == type + "\n" + text)
                            continue;
                        string command = stored == null ? SqlCeCommands.INSERT_CONFIG : SqlCeCommands.UPDATE_CONFIG;
                        SqlCeCommands.CreateCommand(connection, command, true, configuration.Name, property.Key, type, text).ExecuteNonQuery();
                        storedRows[key] = type + "\n" + text;
                    }
                }
            }
        }

        private SqlCePoolConnection Open()
        {
            if (!File.Exists(fileName))
                new SqlCeEngine(ConfigurationConnectionString).CreateDatabase();
            SqlCePoolConnection connection = new SqlCePoolConnection(ConfigurationConnectionString);
            if (Convert.ToInt32(SqlCeCommands.CreateCommand(connection, SqlCeCommands.EXIST_CONFIG_TABLE).ExecuteScalar()) == 0)
                SqlCeCommands.CreateCommand(connection, SqlCeCommands.CREATE_CONFIG_TABLE).ExecuteNonQuery();
            return connection;
        }
    }
}
