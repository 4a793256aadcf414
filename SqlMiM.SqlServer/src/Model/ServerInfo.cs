/*
 * Extends the common server model with the activity figures and per-database I/O totals that
 * ServerInfoServices reads; all members are plain properties with backing fields.
 */
using System.Collections.Generic;
using SqlMiM.Common.Model;

namespace SqlMiM.SqlServer.Model
{
    public class ServerInfo : Server
    {
        int activeSessionsCount;
        public int ActiveSessionsCount
        {
            get { return activeSessionsCount; }
            set { activeSessionsCount = value; }
        }

        int userConnections;
        public int UserConnections
        {
            get { return userConnections; }
            set { userConnections = value; }
        }

        int logicalConnections;
        public int LogicalConnections
        {
            get { return logicalConnections; }
            set { logicalConnections = value; }
        }

        int activeTransactionCount;
        public int ActiveTransactionCount
        {
            get { return activeTransactionCount; }
            set { activeTransactionCount = value; }
        }

        int totalServerMemory;
        /// <summary>
        /// Value of the server memory performance counter, in kilobytes as the counter name in the
        /// query states.
        /// </summary>
        public int TotalServerMemory
        {
            get { return totalServerMemory; }
            set { totalServerMemory = value; }
        }
        int databasesCount;

        public int DatabasesCount
        {
            get { return databasesCount; }
            set { databasesCount = value; }

        }

        /// <summary>
        /// One entry per database, in the order the I/O rows were read.
        /// </summary>
        List<ServerInputOutput> inputsOutuputs;
        public List<ServerInputOutput> InputsOutuputs
        {
            get { return inputsOutuputs; }
            set { inputsOutuputs = value; }
        }


        /// <summary>
        /// Starts with an empty list so GetServerInfos can add I/O rows without checking for null.
        /// </summary>
        public ServerInfo()
        {
            InputsOutuputs = new List<ServerInputOutput>();
        }

    }

}
