/*
 * Builds SqlCeCommand objects for a Configurations table (Plugin, Name, Type, Value) in a SQL
 * Server Compact database, and keeps each one in a static dictionary keyed by command name or
 * script text. A name constant selects a built-in command, whose @-parameters SetParameters
 * declares once on first creation; later calls reuse that instance and only rebind the connection,
 * transaction and parameter values from args. CreateAllCommands splits a resource script on GO
 * lines and passes each piece through the same cache as raw text. Because commands are shared, two
 * calls with the same key return the same object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;

namespace SqlMiM.Common.Sql
{
    /// <summary>
    /// Cache all SqlCommands used for Sql Ce (SqlServer Ce)
    /// </summary>
    public class SqlCeCommands
    {
        /// <summary>
        /// Each constant is the cache key and the switch label that picks a builder method when
        /// isRessource is true; the string values themselves never reach SQL.
        /// </summary>
        public const string INSERT_CONFIG = "InsertConfig";
        public const string UPDATE_CONFIG = "UpdateConfig";
        public const string DELETE_CONFIG = "DeleteConfig";
        public const string SELECT_ALL_CONFIGS = "SelectAllConfigs";
        public const string SELECT_CONFIG = "SelectConfig";
        public const string CREATE_CONFIG_TABLE = "CreateConfigTable";
        public const string EXIST_CONFIG_TABLE = "ExistConfigTable";

        //Cache all commands per command script
        static Dictionary<string, SqlCeCommand> cachedCommands = new Dictionary<string, SqlCeCommand>(20);

        /// <summary>
        /// Create a command from a string of a command 
        /// </summary>
        /// <param name="commandScript"></param>
        /// <param name="isRessource">Indicate the script is in the assembly as a string resource</param>
        /// <returns></returns>
        public static SqlCeCommand CreateCommand(SqlCePoolConnection sqlCePoolConnection, string commandScript, bool isRessource, params object[] args)
        {
            // Commands are cached by script text or command name and reused, so each call only
            // swaps the connection, its transaction and the parameter values on the shared instance.
            SqlCeCommand command = null;

            //Look if the command is cached
            if (!cachedCommands.TryGetValue(commandScript, out command))
            {
                //Is Resource
                if(isRessource)
                {
                    // Names map one-to-one onto the builder methods below; the built commands
                    // carry no connection yet, which is attached after caching.
                    switch(commandScript)
                    {
                        case CREATE_CONFIG_TABLE:
                            command = GetCreateConfigTableCommand();
                            break;
                        case EXIST_CONFIG_TABLE:
                            command = GetExistConfigTableCommand();
                            break;
                        case SELECT_ALL_CONFIGS:
                            command = GetSelectAllConfigurationsCommand();
                            break;
                        case SELECT_CONFIG:
                            command = GetSelectConfigurationCommand();
                            break;
                        case INSERT_CONFIG:
                            command = GetInsertConfigurationsCommand();
                            break;
                        case UPDATE_CONFIG:
                            command = GetUpdateConfigurationsCommand();
                            break;
                        case DELETE_CONFIG:
                            command = GetDeleteConfigurationsCommand();
                            break;
                    }
                }
                else
                {
                    // With isRessource false the argument is the SQL text itself, so identical
                    // text from different callers shares one cached command.
                    command = sqlCePoolConnection.CreateCommand();
                    command.CommandType = CommandType.Text;
                    command.CommandText = commandScript;
                }

                // Parameters are declared only here, at first creation, so a cached command keeps
                // the parameter list it was built with. Raw script text matches no case and gets
                // no parameters.
                SetParameters(commandScript, ref command, args);

                cachedCommands.Add(commandScript, command);
            }

            // Connection and transaction are reassigned on every call because the cached command
            // may last have been bound to another pooled connection.
            command.Connection = sqlCePoolConnection.SqlCeConnection;
            //Pass the connection's current transaction, or none
            command.Transaction = sqlCePoolConnection.SqlCeTransaction;
            //Set the value of parameters
            for (int i = 0; i < command.Parameters.Count; i++)
            {
                // Values are matched to parameters by position, so args must follow the
                // declaration order in SetParameters: for INSERT_CONFIG, Plugin, Name, Type,
                // Value. A command with no parameters never reads args, so null is accepted there.
                command.Parameters[i].Value = args[i];
            }

            return command;
        }

        public static SqlCeCommand CreateCommand(SqlCePoolConnection conn, string commandScript, bool isRessource)
        {
            // Passes a null args array, which is only usable for commands that declare no
            // parameters, such as SELECT_ALL_CONFIGS, EXIST_CONFIG_TABLE or raw script text.
            return SqlCeCommands.CreateCommand(conn, commandScript, isRessource, null);
        }

        public static SqlCeCommand CreateCommand(SqlCePoolConnection conn, string commandName)
        {
            // Treats the string as a built-in command name, never as SQL text.
            return CreateCommand(conn, commandName, true, null);
        }

        public static List<SqlCeCommand> CreateAllCommands(SqlCePoolConnection conn, string commandScriptsName)
        {
            // The name refers to a string resource holding a whole script; a missing or empty
            // resource raises ApplicationException.
            string scriptsCommand = Properties.Resources.ResourceManager.GetString(commandScriptsName);

            if (string.IsNullOrEmpty(scriptsCommand))
                throw new ApplicationException(string.Format("In proc. Sql Scripts {0} doesn't exists", commandScriptsName));

            string[] arrayCommands = ParseScriptToCommands(scriptsCommand);
            if (arrayCommands == null || arrayCommands.Length == 0)
                return null;

            List<SqlCeCommand> lstCommands = new List<SqlCeCommand>();

            foreach (string command in arrayCommands)
            {
                // Each piece is cached by its own text and gets no parameters; the commands are
                // only built here, not executed.
                lstCommands.Add(CreateCommand(conn, command, false));
            }

            return lstCommands;
        }

        static string[] ParseScriptToCommands(string strScript)
        {
            // IgnoreCase also accepts "go" or "Go" as the separator. Example: "A\r\nGO\r\nB" gives
            // "A" and "B"; with LF-only line endings nothing matches, and the whole script becomes
            // one command.
            return System.Text.RegularExpressions.Regex.Split(strScript, @"\r\nGO\r\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        #region Parameters for commands

        /// <summary>
        /// Set the correct parameters
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="command"></param>
        private static void SetParameters(string commandName, ref SqlCeCommand command, params object[] args)
        {
            // Checks the args count before declaring anything, so a wrong count throws before the
            // command is cached; names not listed get no parameters.
            SqlCeParameter param = null;
            switch (commandName)
            {
                // Insert and update share four NVarChar parameters whose names match the
                // @-placeholders in both SQL texts, in the order that CreateCommand fills by
                // position.
                case INSERT_CONFIG:
                case UPDATE_CONFIG:
                    if (args.Length != 4)
                        throw new ApplicationException(string.Format("{0} command must have 4 parameters", INSERT_CONFIG));
                    //@Plugin
                    param = new SqlCeParameter("@Plugin", SqlDbType.NVarChar);
                    command.Parameters.Add(param);
                    //@Name
                    param = new SqlCeParameter("@Name", SqlDbType.NVarChar);
                    command.Parameters.Add(param);
                    //@Type
                    param = new SqlCeParameter("@Type", SqlDbType.NVarChar);
                    command.Parameters.Add(param);
                    //@Value
                    param = new SqlCeParameter("@Value", SqlDbType.NVarChar);
                    command.Parameters.Add(param);
                    break;
                case DELETE_CONFIG:
                case SELECT_CONFIG:
                    if (args.Length != 2)
                        throw new ApplicationException(string.Format("{0} command must have 2 parameters", SELECT_CONFIG));
                    //@Plugin
                    param = new SqlCeParameter("@Plugin", SqlDbType.NVarChar);
                    command.Parameters.Add(param);
                    //@Name
                    param = new SqlCeParameter("@Name", SqlDbType.NVarChar);
                    command.Parameters.Add(param);
                    break;
            };
        }

        #endregion

        #region 'Commands' methods

        /// <summary>
        /// Builder methods create unbound Text commands; called directly, they return commands with
        /// no connection and no parameters.
        /// </summary>
        public static SqlCeCommand GetInsertConfigurationsCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            StringBuilder sb = new StringBuilder();

            // Inserting an existing Plugin and Name pair violates PK_Plugin_Name and fails at
            // execution.
            sb.AppendLine("Insert into Configurations (Plugin, Name, Type, Value) Values (@Plugin, @Name, @Type, @Value) ");


            command.CommandType = CommandType.Text;
            command.CommandText = sb.ToString();

            return command;
        }

        public static SqlCeCommand GetUpdateConfigurationsCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            StringBuilder sb = new StringBuilder();

            // Matches at most one row because Plugin and Name form the primary key; a missing row
            // updates nothing rather than inserting.
            sb.AppendLine(" Update Configurations Set Value=@Value, Type=@Type Where Plugin=@Plugin and Name=@Name ");


            command.CommandType = CommandType.Text;
            command.CommandText = sb.ToString();

            return command;
        }

        public static SqlCeCommand GetDeleteConfigurationsCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(" Delete Configurations Where Plugin=@Plugin and Name=@Name ");


            command.CommandType = CommandType.Text;
            command.CommandText = sb.ToString();

            return command;
        }

        static SqlCeCommand GetSelectAllConfigurationsCommand()
        {
            SqlCeCommand command = new SqlCeCommand();

            command.CommandType = CommandType.Text;

            command.CommandText = "Select * from Configurations order by Plugin, Name";

            return command;
        }

        static SqlCeCommand GetSelectConfigurationCommand()
        {
            SqlCeCommand command = new SqlCeCommand();

            command.CommandType = CommandType.Text;

            command.CommandText = "Select * from Configurations Where Plugin=@Plugin and Name=@Name";

            return command;
        }

        static SqlCeCommand GetCreateConfigTableCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            command.CommandType = CommandType.Text;

            StringBuilder sb = new StringBuilder();

            // All four columns are NOT NULL, so a null value fails on insert; Plugin allows 100
            // characters and the others 255. The composite key makes each Plugin and Name pair
            // unique.
            sb.AppendLine("CREATE TABLE [Configurations]( ");
            sb.AppendLine("[Plugin] [nvarchar](100) NOT NULL, ");
            sb.AppendLine("[Name] [nvarchar](255) NOT NULL, ");
            sb.AppendLine("[Type] [nvarchar](255) NOT NULL, ");
            sb.AppendLine("[Value] [nvarchar](255) NOT NULL, ");
            sb.AppendLine("Constraint PK_Plugin_Name Primary Key ([Plugin], [Name])) ");

            command.CommandText = sb.ToString();

            return command;
        }
        static SqlCeCommand GetExistConfigTableCommand()
        {
            SqlCeCommand command = new SqlCeCommand();

            command.CommandType = CommandType.Text;

            // Returns a single count, where a value above zero means the Configurations table
            // exists.
            command.CommandText = "Select count(*) from INFORMATION_SCHEMA.TABLES Where TABLE_NAME = 'Configurations'";

            return command;
        }
        #endregion

    }
}
