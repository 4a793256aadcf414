// Stand-in for SQL Server (it can't run here): starts TdsServer on 127.0.0.1.
// Usage: mono SqlServerStandIn.exe --port N --data FILE
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // Without --port, port 0 lets the system pick a free port, not SQL Server's usual
                // 1433.
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
            }
            if (data == null)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn --port N --data FILE");
                return 2;
            }
            TdsServer server = new TdsServer(port, data);
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
